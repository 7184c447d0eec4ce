/*
 * Top-level window that builds an XPostUser, either loaded from the given save file or new when
 * there is no path. It shows a PostView for that user and quits the application when the window is
 * destroyed.
 */
using System;
using Gtk;

namespace XPost 
{
    public class MainWindow : Window 
    {
            public MainWindow (string filename) : base ("XPost") {

                XPostUser xpu;
                if (filename == null || filename.Equals ("")) {
                    xpu = new XPostUser();
                } else {
                    xpu = XPostUser.load (filename);
                }

                PostView postView = new PostView (xpu);
                Add (postView);

            	Icon = new Gdk.Pixbuf (null, "xposticon32.ico");

                // Without this handler, closing the window would leave Gtk.Application.Run running
                // with no window.
                Destroyed += new EventHandler (OnDeleteEvent);
                Title = "XPost";
                Visible = true;
                
                ShowAll();
            }

            protected void OnDeleteEvent (object sender, EventArgs a) {
                Application.Quit();
            }
    }

}
