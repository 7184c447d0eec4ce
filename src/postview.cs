/*
 * The main editing pane, laid out on a 20 by 30 homogeneous table. It holds a subject entry, a
 * word-wrapped body in a framed scroller, buttons, a status label and, on the right, the BlogList.
 * Submit loops over the checked blogs and builds each body with Util.getPostBody; the status label
 * then shows success or failure for each blog. Preview swaps the text view for a read-only HTML
 * widget in the same scroller and back, and the button label records which one is showing.
 */
using System;
using Gtk;
using System.Collections;

namespace XPost {
        public class PostView : Table 
        {
            XPostUser associatedUser;
            BlogList bl;
            Entry subjectline;
            TextView body;
            Label status;
            ScrolledWindow bodyscroll;
            Button previewButton;
            /// <summary>
            /// A new HTML widget is created on each showPreview.
            /// </summary>
            HTML preview;

            public PostView (XPostUser xpu) : base (20,30,true) {
                associatedUser = xpu;
                initialize();
            }

            public void refresh() {
                bl.refresh();
            }

            void initialize() {
                Attach (new Label ("Subject: "), 0, 2, 0, 1);
                subjectline = new Entry();
                Attach (subjectline, 2, 15, 0, 1);
            
                /* Create Middle Section */
                body = new TextView();
                body.WrapMode = WrapMode.Word;
                Frame scrolledFrame = new Frame();
                bodyscroll = new ScrolledWindow();
                bodyscroll.Add (body);
                scrolledFrame.Shadow = ShadowType.In;
                scrolledFrame.Add (bodyscroll);
                scrolledFrame.BorderWidth = 4;
                Attach (scrolledFrame, 0, 20, 1, 17);
            
                Button postButton = new Button ("Submit");
                postButton.BorderWidth = 4;
                postButton.Clicked += postSubmit;
            
                Attach (postButton, 0, 5, 17, 19);
        
                previewButton = new Button ("Preview");
                previewButton.BorderWidth = 3;
                previewButton.Clicked += previewClicked;
                
				// Constructing a throwaway HTML widget checks whether it works here; if it throws,
				// the preview button is never attached.
				try {
					new HTML();
                	Attach (previewButton, 0, 3, 19, 20);
                } catch (Exception) {
					System.Console.WriteLine ("Not rendering the preview button. Pressing it will only lead to suffering on this platform.");
                }
                
                Button clearButton = new Button ("Clear");
                clearButton.BorderWidth = 3;
                clearButton.Clicked += clearForms;
                
                Attach (clearButton, 3, 5, 19 , 20);
            
                Button optionsButton = new Button ("Config");
                optionsButton.BorderWidth = 2;
                optionsButton.Clicked += showOptions;
                Attach (optionsButton, 5, 7, 17, 20);
            
                bl = new BlogList(associatedUser);
                bl.WidthRequest = 3;
                bl.BorderWidth = 4;
                Attach (bl, 20, 30, 0, 20);
            
                status = new Label ("");
                Attach (status, 7, 17, 17, 20);

                Visible = true;

                // Fills the blog list when the pane is first built.
                refresh();
            }

            void showOptions (object o, EventArgs ea) {
                new OptionWindow (associatedUser);
            }

            /// <summary>
            /// The button label doubles as the mode flag. On any exception the label returns to
            /// "Preview", and the body is put back if it was detached, so the editor stays
            /// reachable.
            /// </summary>
            void previewClicked (object o, EventArgs ea) {
                try {
                    if (previewButton.Label == "Preview") {
			    previewButton.Label = "Edit";
			    showPreview();
		    } else {
			    previewButton.Label = "Preview";
			    hidePreview();
		    }
                } catch (Exception e) {
                    Console.WriteLine ("The current Windows version of Gtk# will crash here.");       
                    Console.WriteLine (e.ToString());
                    previewButton.Label = "Preview";
                    if (body.Parent == null) bodyscroll.Add (body);
                }
            }

            void showPreview() {
		// A ScrolledWindow holds one child, so the body must be removed before the preview is
		// added.
		bodyscroll.Remove (body);
		preview = new HTML();
		preview.Editable = false;

		HTMLStream hs = preview.Begin();
		hs.Write ("<html><head><title>No title</title></head><body>");
		string previewbody = Util.getPostBody (associatedUser, body.Buffer.Text);
		if (previewbody.Length > 0) hs.Write (previewbody);
		hs.Write ("</body></html>");
		preview.End (hs, HTMLStreamStatus.Ok);
		preview.ShowAll();
		bodyscroll.Add (preview);

            }

            /// <summary>
            /// Assumes the preview is showing; previewClicked only calls it when the label reads
            /// "Edit".
            /// </summary>
            void hidePreview() {
		bodyscroll.Remove (preview);
		bodyscroll.Add (body);
            }

            void clearForms (object o, EventArgs ea) {
                subjectline.Text = "";
                body.Buffer.Clear();
                status.Text = "";
            }
            
            void postSubmit (object o, EventArgs ea) {
                Console.WriteLine ("Doing a post");
                // If no blog is checked, the loop does nothing and the status is simply cleared.
                ArrayList blogs = bl.activatedBlogs();
                status.Text = "";
                for (int i=0;i<blogs.Count;i++) {
                    Blog cblog = (Blog) blogs[i];
                    // The subject is filled once, on the first blog, and later blogs reuse it.
                    // Parts are not zero-padded, so a time of 9:05:03 appears as 9:5:3.
                    if (subjectline.Text.Equals ("")) {
                        DateTime tm = DateTime.Now;
                        subjectline.Text = tm.Year.ToString() + "." + tm.Month.ToString() + "."
                            + tm.Day.ToString() + " " + tm.Hour.ToString() + ":" + tm.Minute.ToString() +
                            ":" + tm.Second.ToString();
                    }
                    bool result = false;
                    string postbody = Util.getPostBody (associatedUser, body.Buffer.Text);
                    // Any exception from doPost counts as failure, so the remaining blogs are
                    // still posted.
                    try {
                        result = cblog.doPost (subjectline.Text, postbody);
                    } catch (Exception) {
                        Console.WriteLine ("Failed to updated blog: " + cblog.shortName());
                        result = false;
                    }
                    // Each entry starts with a newline, so the status text begins with an empty
                    // line.
                    status.Text += "\n" + (result?"Success: ":"Failure: ") + cblog.shortName();
                }
            }
        } 
}
