/*
 * Collects a username, a password and, when asked, a submit URL for one new account, then checks
 * them with the account's own authenticate before the account can be added. Adding appends the
 * account to xpu.blogUsers, refreshes the management window that opened this one, saves, and
 * closes the window.
 */
using System;
using Gtk;

namespace XPost
{
	public class AddAccountWindow : Gtk.Window
	{
		bool addrBar;
		XPostUser xpu;
		AccountManagementWindow amw;
		BlogUser blogUser;
		Entry usernamebox;
		Entry passwordbox;
		Entry urlbox;
		Button addbutton;
		
		public AddAccountWindow (BlogUser blogUser, XPostUser xpu, bool showAddrBar, AccountManagementWindow amw) : 
				base (String.Concat ("Add ",blogUser.blogTypeName (),
						       " Account"))
		{
			// addrBar decides both whether initialize builds the URL row and whether the height is
			// enlarged, so it must be set before initialize runs.
			addrBar = showAddrBar;
			this.blogUser = blogUser;
			this.amw = amw;
			this.xpu = xpu;
			
			initialize ();
			
			if (addrBar)
			{
				HeightRequest = HeightRequest * 4 / 3;
			}
		}
		
		void initialize ()
		{
			Table t = new Table (5, 4, false);
			
			Label l = new Label ("Username");
			t.Attach (l, 0, 1, 0, 1);
			
			l = new Label ("Password");
			t.Attach (l, 0, 1, 1, 2);
			
			if (addrBar)
			{
				l = new Label ("Submit URL");
				t.Attach (l, 0, 1, 2, 3);
			}
			
			usernamebox = new Entry ();
			t.Attach (usernamebox, 1, 5, 0, 1);
			
			passwordbox = new Entry ();
			passwordbox.Visibility = false;
			t.Attach (passwordbox, 1, 5, 1, 2);
			
			if (addrBar)
			{
				urlbox = new Entry ();
				t.Attach (urlbox, 1, 5, 2, 3);
			}
			
			Button validate = new Button ("Validate");
			validate.Clicked += new EventHandler (authClicked);
			t.Attach (validate, 0, 1, 3, 4);
			
			addbutton = new Button ("Add Account");
			// Add stays disabled until a Validate succeeds.
			addbutton.Sensitive = false;
			addbutton.Clicked += new EventHandler (addaccount);
			t.Attach (addbutton, 1, 3, 3, 4);
			
			Button cancelbutton = new Button ("Cancel");
			t.Attach (cancelbutton, 3, 4, 3, 4);
			cancelbutton.Clicked += new EventHandler (cancel);
			
			Add (t);
		}
		
		void authClicked (object o, EventArgs ae)
		{
			// The fields are copied only here. Text changed after a successful Validate is not
			// stored in the added account unless Validate is pressed again.
			blogUser.username = usernamebox.Text;
			blogUser.password = passwordbox.Text;
			// Disabled before the check, so a failed re-validation leaves Add unavailable.
			addbutton.Sensitive = false;
			
			if (addrBar)
			{
				blogUser.setSubmitAddress (urlbox.Text);
			}
			
			if (blogUser.authenticate ())
			{
				System.Console.WriteLine ("Authentication successful");
				addbutton.Sensitive = true;
			}
		}
		
		void addaccount (object o, EventArgs ae)
		{
			// The same blogUser object that was validated is stored; amw.refresh also refreshes
			// the BlogList.
			xpu.blogUsers.Add (blogUser);
			amw.refresh ();
			xpu.save (Util.getSaveLoadFile ());
			this.Destroy ();
		}
		
		void cancel (object o, EventArgs ae)
		{
			this.Destroy ();
		}
	}
}
