/*
 * Side panel that lists every blog from xpu.getBlogs with a checkbox, an icon and a name, plus a
 * button that opens the account management window. refresh rebuilds the rows. activatedBlogs
 * returns the Blog objects whose checkbox is set, so a caller can post to just those. Only one
 * management window is opened at a time; it is tracked in accountManagement.
 */
using System;
using System.Collections;
using Gtk;

namespace XPost
{
	public class BlogList : Gtk.Table
	{
		ListStore selectedBlogs;
		XPostUser xpu;
		/// <summary>
		/// Set by editaccounts and reset to null by the management window's destroy handler; while
		/// it is non-null, Edit Accounts does nothing.
		/// </summary>
		public AccountManagementWindow accountManagement;
		
		public BlogList (XPostUser xpu) : 
				base (10, 1, true)
		{
			this.xpu = xpu;
			initialize ();
			refresh ();
		}
		
		public void initialize ()
		{
			// Column 0 holds the checkbox state and column 3 holds the Blog object that
			// activatedBlogs returns.
			Type[] columntypes = {typeof (bool), typeof (Gdk.Pixbuf), typeof (string), typeof (Blog)};
			selectedBlogs = new ListStore (columntypes);
			
			TreeView tv = new TreeView (selectedBlogs);
			
			CellRendererToggle okToggle = new CellRendererToggle ();
			
			okToggle.Activatable = true;
			okToggle.Toggled += new ToggledHandler (blogtoggled);
			
			tv.AppendColumn ("Selected", okToggle, "active", 0);
			
			CellRendererText nameText = new CellRendererText ();
			nameText.Editable = false;
			
			tv.AppendColumn ("Icon", new CellRendererPixbuf (), "pixbuf", 1);
			tv.AppendColumn ("Blog Name", nameText, "text", 2);
			
			tv.HeadersVisible = false;
			
			ScrolledWindow scroller = new ScrolledWindow ();
			scroller.Add (tv);
			
			Frame frame = new Frame ();
			frame.Add (scroller);
			frame.Shadow = ShadowType.In;
			
			// In this homogeneous 10-row table the list takes rows 0 to 9 and the button takes the
			// last row.
			Attach (frame, 0, 1, 0, 9);
			
			Button accts = new Button ("Edit Accounts");
			accts.BorderWidth = 4;
			
			Attach (accts, 0, 1, 9, 10);
			
			accts.Clicked += new EventHandler (editaccounts);
		}
		
		public void updateBlogs ()
		{
			// Unlike refresh, this appends to the existing rows without clearing them first.
			ArrayList blogs = xpu.getBlogs ();
			for (int x = 0; x < blogs.Count ; x++)
			{
				Blog b = (Blog) blogs[x];
				object[] o = {false, new Gdk.Pixbuf (b.imageFilename), b.shortName (), b};
				selectedBlogs.AppendValues (o);
			}
		}
		
		public void editaccounts (object o, EventArgs ea)
		{
			if (accountManagement == null)
			{
				accountManagement = new AccountManagementWindow (xpu, this);
				
				accountManagement.ShowAll ();
			}
		}
		
		public void refresh ()
		{
			ArrayList blogs = xpu.getBlogs ();
			// Rebuilding sets every checkbox back to false, so selections are lost on each
			// refresh.
			selectedBlogs.Clear ();
			
			for (int x = 0; x < blogs.Count ; x++)
			{
				Blog b = (Blog) blogs[x];
				object[] o = {false, new Gdk.Pixbuf (b.imageFilename), b.shortName (), b};
				selectedBlogs.AppendValues (o);
			}
		}
		
		public void blogtoggled (object o, ToggledArgs t)
		{
			TreeIter iter;
			
			// t.Path is the row path string from the renderer; the bool is flipped in the store,
			// and the toggle cell displays it from there.
			if (selectedBlogs.GetIter (out iter, new TreePath (t.Path)))
			{
				bool b = (bool) selectedBlogs.GetValue (iter, 0);
				selectedBlogs.SetValue (iter, 0, !b);
			}
		}
		
		public ArrayList activatedBlogs ()
		{
			TreeIter iter;
			bool hasRows = selectedBlogs.GetIterFirst(out iter);
			
			ArrayList al = new ArrayList();
			
			// An empty store gives an empty list, since GetIterFirst fails.
			if (!hasRows)
				return al;
			
			do
			{
				if ((bool) selectedBlogs.GetValue (iter, 0))
				{
					al.Add (selectedBlogs.GetValue (iter, 3));
				}
			}
			while (selectedBlogs.IterNext(ref iter));
			
			return al;
		}
	}
}
