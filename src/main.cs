/*
 * Starts the application. It installs the certificate policy and checks whether the save file
 * exists. It then passes that path, or null when the file is absent, to the main window and runs
 * the Gtk loop until the program quits.
 */
using System;

/* This is the main class-- It starts up the app. */
namespace XPost {
    class MainClass {
        public static void Main (string[] args) {

// This is set before any web request is made, so every HTTPS connection in the program uses this
// policy.
System.Net.ServicePointManager.CertificatePolicy = new ValidCertificatesPolicy();

            string loadfile = Util.getSaveLoadFile();
            Console.WriteLine ("Looking for save file: \t" + loadfile);
            if (!System.IO.File.Exists (loadfile)) {
                loadfile = null;
                Console.WriteLine ("Save file doesn't exist");
            } else {
                Console.WriteLine ("Save file found");
            }
            // Init must run before any widget is created.
            Gtk.Application.Init();
            MainWindow win = new MainWindow (loadfile);
            win.Show();
            Gtk.Application.Run();
        }
    }

}
