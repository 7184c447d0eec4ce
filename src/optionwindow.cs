/*
 * Options window that shows the XPostUser's newline and footer flags as two checkboxes. done
 * copies the checkbox states back to the user and saves to the save file, both when Done is
 * clicked and when the window is destroyed.
 */
using System;
using Gtk;

namespace XPost {

    public class OptionWindow : Window {

	XPostUser xpu;
        CheckButton newlines;
        CheckButton footer;

        public OptionWindow(XPostUser xpu) : base ("Options") {
	    this.xpu = xpu;
            WidthRequest = 300;
            HeightRequest = 100;

            initialize();

            ShowAll();
        }

        void initialize() {
            // A homogeneous 6 by 6 grid: checkboxes sit in column 0 of rows 0 and 1, their labels
            // span columns 1 to 5, and Done covers the lower right.
            Table sizer = new Table (6,6,true);

            Label label;
            
            /* Setup the two options in the window */
            
            label = new Label ("Convert Newlines to <br />");
            label.Justify = Justification.Left;
            sizer.Attach (label, 1, 5, 0, 1);
            
            label = new Label ("Add XPost footer to posts");
            label.Justify = Justification.Left;
            sizer.Attach (label, 1, 5, 1, 2);

            newlines = new CheckButton();
            newlines.Active = xpu.replaceNewlines;
            sizer.Attach (newlines, 0, 1, 0, 1);

            footer = new CheckButton();
            footer.Active = xpu.showFooter;
            sizer.Attach (footer, 0, 1, 1, 2);
            
            Button doneButton = new Button ("Done");
            doneButton.Clicked += done;

            sizer.Attach (doneButton, 3, 6, 4, 6);
            
             // Closing the window also runs done, so the choices are saved even without pressing
             // Done.
             Destroyed += done;
            
            Add (sizer);
            
        }

        void done (object o, EventArgs ea) {
            xpu.replaceNewlines = newlines.Active;
            xpu.showFooter = footer.Active;
            xpu.save (Util.getSaveLoadFile());
            // Called from Destroyed, the sender is the window itself, so Destroy is skipped.
            // Called from the button, Destroy closes the window, which raises Destroyed and runs
            // this handler again.
            if (o != this) Destroy();
        }

    }
}
