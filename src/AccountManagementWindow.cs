/*
 * Shows a window listing every saved blog account with its icon, username and type, lets the user
 * remove the selected account, and opens an add-account window for a chosen service. The rows are
 * rebuilt from xpu.blogUsers by refresh. Each change also refreshes the shared BlogList and is
 * written to disk with xpu.save. BlogList opens this window and keeps a reference to it; the
 * destroy handler clears that reference so BlogList can open a new one later.
 */
using System;
using Gtk;

namespace XPost
{
	public class AccountManagementWindow : Gtk.Window
	{
		/// <summary>
		/// Account holder whose blogUsers list is both the source of the rows and the list edited
		/// on removal.
		/// </summary>
		XPostUser xpu;
		ListStore users;
		TreeView view;
		BlogList blogList;
		Button removeButton;
		
		public AccountManagementWindow (XPostUser xpu, BlogList bl) : 
				base ("Edit/Add Accounts")
		{
			this.xpu = xpu;
			
			Resize (600, 400);
			
			initialize ();
			
			ShowAll ();
			
			// blogList is set after initialize and ShowAll, but it has to be set before refresh,
			// because refresh calls blogList.refresh.
			blogList = bl;
			
			Destroyed += new EventHandler (ondestroy);
			
			refresh ();
		}
		
		void initialize ()
		{
			// 30 by 30 grid: the account list fills rows 0 to 20 across every column, and the
			// remove and add buttons sit in the rows below it.
			Table t = new Table (30, 30, false);
			
			// set up the listStore and connect it to the treeview
			Type[] columntypes = {typeof (Gdk.Pixbuf), typeof (string), typeof (string), typeof (BlogUser)};
			// Column 3 holds the BlogUser itself; it is not displayed, but removeSelectedBlog
			// reads it to know which account to drop.
			users = new ListStore (columntypes);
			
			view = new TreeView (users);
			
			view.AppendColumn ("Icon", new CellRendererPixbuf (), "pixbuf", 0);
			view.AppendColumn ("Username", new CellRendererText (), "text", 1);
			view.AppendColumn ("Acct Type", new CellRendererText (), "text", 2);
			
			view.HeadersVisible = true;
			
			// The subscription is guarded so that an exception here is only logged and the window
			// is still built; without this handler the remove button would never become sensitive.
			try
			{
				view.Selection.Changed += new EventHandler (selectionChanged);
			}
			catch (Exception)
			{
				System.Console.WriteLine ("The windows gtk# implementation crashes here");
			}
			
			ScrolledWindow scroller = new ScrolledWindow ();
			scroller.Add (view);
			scroller.BorderWidth = 3;
			
			t.Attach (scroller, 0, 30, 0, 20);
			
			removeButton = new Button ("Remove Blog");
			// Stays disabled until a row is selected, and is disabled again after each removal.
			removeButton.Sensitive = false;
			removeButton.Clicked += new EventHandler (removeSelectedBlog);
			
			t.Attach (removeButton, 28, 30, 20, 22);
			
			addAddAccountButtons (t);
			
			Add (t);
		}
		
		void selectionChanged (object o, EventArgs ea)
		{
			removeButton.Sensitive = true;
		}
		
		void removeSelectedBlog (object o, EventArgs ea)
		{
			TreeSelection selection = view.Selection;
			TreeIter iter;
			TreeModel model;
			
			// With no selection nothing is removed, but the list is still rebuilt and saved below.
			if (selection.GetSelected (out model, out iter))
			{
				BlogUser bu = (BlogUser) users.GetValue (iter, 3);
				xpu.blogUsers.Remove (bu);
				users.Remove (ref iter);
			}
			
			// refresh rebuilds the rows from xpu.blogUsers and itself calls blogList.refresh, so
			// the blog list is refreshed twice here.
			refresh ();
			blogList.refresh ();
			
			removeButton.Sensitive = false;
			
			// Saved at once so the removal survives a restart.
			xpu.save (Util.getSaveLoadFile ());
		}
		
		void addAddAccountButtons (Table t)
		{
			Label l = new Label ("Add Account");
			t.Attach (l, 0, 4, 20, 22);
			
			Button b = new Button ("Livejournal");
			t.Attach (b, 0, 3, 22, 24);
			b.Clicked += new EventHandler (newLJAccount);
			b.BorderWidth = 4;
			
			b = new Button ("Xanga");
			t.Attach (b, 3, 6, 22, 24);
			b.Clicked += new EventHandler (newXangaAccount);
			b.BorderWidth = 4;
			
			b = new Button ("Blogger");
			t.Attach (b, 0, 3, 24, 26);
			b.Clicked += new EventHandler (newBloggerAccount);
			b.BorderWidth = 4;
			
			b = new Button ("Metaweblog");
			t.Attach (b, 3, 6, 24, 26);
			b.Clicked += new EventHandler (newMetaweblogAccount);
			b.BorderWidth = 4;
			
			b = new Button ("Wordpress");
			t.Attach (b, 6, 9, 22, 24);
			b.Clicked += new EventHandler (newWordpressAccount);
			b.BorderWidth = 4;
			
			b = new Button ("MySpace");
			t.Attach (b, 6, 9, 24, 26);
			b.Clicked += new EventHandler (newMyspaceAccount);
			// The MySpace button is shown but insensitive, so its handler cannot be reached from
			// this window.
			b.Sensitive = false;
			b.BorderWidth = 4;
			
			b = new Button ("Windows Live");
			t.Attach (b, 0, 3, 26, 28);
			b.Clicked += new EventHandler (newWindowsLiveAccount);
			b.BorderWidth = 4;
		}
		
		/// <summary>
		/// Each add handler passes a fresh user object with empty credentials; the bool asks
		/// AddAccountWindow for a submit URL field, which only the Metaweblog and Wordpress
		/// handlers request.
		/// </summary>
		void newWindowsLiveAccount (object o, EventArgs ea)
		{
			AddAccountWindow aaw = new AddAccountWindow (new LivespacesUser ("", ""), xpu, false, this);
			aaw.ShowAll ();
		}
		
		/// <summary>
		/// Clearing BlogList's reference is what lets BlogList.editaccounts open a new management
		/// window later.
		/// </summary>
		void ondestroy (object o, EventArgs ea)
		{
			blogList.refresh ();
			blogList.accountManagement = null;
		}
		
		void newMyspaceAccount (object o, EventArgs ea)
		{
			AddAccountWindow aaw = new AddAccountWindow (new MyspaceUser ("", ""), xpu, false, this);
			aaw.ShowAll ();
		}
		
		void newBloggerAccount (object o, EventArgs ea)
		{
			AddAccountWindow aaw = new AddAccountWindow (new BloggerUser ("", ""), xpu, false, this);
			aaw.ShowAll ();
		}
		
		void newMetaweblogAccount (object o, EventArgs ea)
		{
			AddAccountWindow aaw = new AddAccountWindow (new MetaweblogUser ("", "", ""), xpu, true, this);
			aaw.ShowAll ();
		}
		
		void newWordpressAccount (object o, EventArgs ea)
		{
			AddAccountWindow aaw = new AddAccountWindow (new WordpressUser ("", "", ""), xpu, true, this);
			aaw.ShowAll ();
		}
		
		void newXangaAccount (object o, EventArgs ea)
		{
			AddAccountWindow aaw = new AddAccountWindow (new XangaUser ("", ""), xpu, false, this);
			aaw.ShowAll ();
		}
		
		void newLJAccount (object o, EventArgs ea)
		{
			AddAccountWindow aaw = new AddAccountWindow (new LivejournalUser ("", ""), xpu, false, this);
			aaw.ShowAll ();
		}
		
		public void refresh ()
		{
			// Clearing first keeps the store an exact mirror of blogUsers, with no rows left over
			// from earlier calls.
			users.Clear ();
			
			for (int x = 0; x < xpu.blogUsers.Count ; x++)
			{
				BlogUser bu = (BlogUser) xpu.blogUsers[x];
				// A Pixbuf is loaded from the account's image file for every row on every refresh.
				object[] o = {new Gdk.Pixbuf (bu.imageFilename), bu.username, bu.blogTypeName (), bu};
				users.AppendValues (o);
			}
			
			blogList.refresh ();
		}
	}
}
