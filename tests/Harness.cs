/*
 * Provides the setup and widget-driving helpers that the fixtures inherit. Before each test, Begin
 * deletes the save file so the test starts without accounts. On its first run it also initialises
 * GTK, installs a certificate policy and routes GLib's unhandled exceptions into a static field.
 * The helpers find widgets by walking the widget tree or by the type of a visible top-level, so
 * they depend on window layouts such as Table rows and label text. End runs after each test and is
 * also called mid-test to act as a restart; it closes windows and fails the test if a handler
 * threw.
 */
using System;
using System.IO;
using System.Collections;
using Gtk;
using NUnit.Framework;

namespace XPost.Tests
{
	// Drives the program's windows as a person does, against the services'
	// stand-in (stubs/with-services sets HOME, http_proxy and STUBS_DIR).
	public class Harness
	{
		/// <summary>
		/// This is static so that the process-wide setup runs once across all fixture instances.
		/// </summary>
		static bool initialized;
		/// <summary>
		/// Holds the last exception from a signal handler; it is static because the GLib handler is
		/// registered only once.
		/// </summary>
		static Exception thrown;
		protected MainWindow win;

		[SetUp]
		public void Begin ()
		{
			if (!initialized)
			{
				Application.Init ();
				System.Net.ServicePointManager.CertificatePolicy = new ValidCertificatesPolicy ();
				GLib.ExceptionManager.UnhandledException += delegate (GLib.UnhandledExceptionArgs args) {
					// Keeping the application running lets the test continue, so End reports the
					// exception instead of the process exiting.
					args.ExitApplication = false;
					thrown = (Exception) args.ExceptionObject;
				};
				initialized = true;
			}
			// Each test starts as a first start; tests that need accounts write a file with Save
			// before Open.
			File.Delete (Util.getSaveLoadFile ());
			thrown = null;
		}

		[TearDown]
		public void End ()
		{
			// The main window is only hidden, while other top-levels are destroyed, so Opened
			// finds no leftover visible windows afterwards.
			foreach (Window w in Window.ListToplevels ())
			{
				if (w is MainWindow)
					w.Hide ();
				else
					w.Destroy ();
			}
			Assert.IsNull (thrown, "a button's handler threw");
		}

		// opens the main window the way MainClass.Main does
		protected MainWindow Open ()
		{
			string loadfile = Util.getSaveLoadFile ();
			// A missing file is passed as null, as on a first start.
			win = new MainWindow (File.Exists (loadfile) ? loadfile : null);
			return win;
		}

		protected static void Save (string contents)
		{
			File.WriteAllText (Util.getSaveLoadFile (), contents);
		}

		protected static string Saved ()
		{
			return File.ReadAllText (Util.getSaveLoadFile ());
		}

		protected static ArrayList Find (Widget w, Type t)
		{
			ArrayList found = new ArrayList ();
			// The walk is depth-first with the parent before its children, so index 0 is the first
			// match in tree order; Subject, Body and Rows rely on this.
			if (t.IsInstanceOfType (w))
				found.Add (w);
			if (w is Container)
				foreach (Widget child in ((Container) w).Children)
					found.AddRange (Find (child, t));
			return found;
		}

		protected static Button ButtonOf (Widget w, string label)
		{
			// Matches the exact label text and returns null when no button matches.
			foreach (Button b in Find (w, typeof (Button)))
				if (b.Label == label)
					return b;
			return null;
		}

		protected static Window Opened (Type t)
		{
			// Hidden windows are skipped, so a window closed by Hide counts as not open.
			foreach (Window w in Window.ListToplevels ())
				if (t.IsInstanceOfType (w) && w.Visible)
					return w;
			return null;
		}

		protected Entry Subject
		{
			// The first Entry in the main window is taken as the subject field, and the first
			// TextView as the body.
			get { return (Entry) Find (win, typeof (Entry))[0]; }
		}

		protected TextView Body
		{
			get { return (TextView) Find (win, typeof (TextView))[0]; }
		}

		protected Label Status
		{
			get
			{
				// Only the direct children of the main window's top container are searched, taking
				// the first Label whose text is not the subject caption.
				foreach (Widget w in ((Container) win.Child).Children)
					if (w is Label && ((Label) w).Text != "Subject: ")
						return (Label) w;
				return null;
			}
		}

		protected static ArrayList Rows (Widget w, int column)
		{
			TreeView tv = (TreeView) Find (w, typeof (TreeView))[0];
			ArrayList rows = new ArrayList ();
			TreeIter iter;
			// Walks the model's rows in order and collects one column's value per row.
			if (tv.Model.GetIterFirst (out iter))
				do
					rows.Add (tv.Model.GetValue (iter, column));
				while (tv.Model.IterNext (ref iter));
			return rows;
		}

		protected ArrayList BlogNames ()
		{
			// Column 2 of the main window's list holds the "blog (username)" names.
			return Rows (win, 2);
		}

		// ticks a blog in the main window's list, as a click on its check box
		protected void Tick (string name)
		{
			TreeView tv = (TreeView) Find (win, typeof (TreeView))[0];
			// The row index is used as the TreePath string, which works because the list is flat;
			// a missing name gives "-1".
			string path = BlogNames ().IndexOf (name).ToString ();
			Assert.AreNotEqual ("-1", path, name + " is not in the blog list");
			// Emitting toggled on the first column's renderer runs the same handler that a click
			// on the check box would.
			GLib.Signal.Emit (tv.Columns[0].CellRenderers[0], "toggled", path);
		}

		protected string Submit (string subject, string body)
		{
			Subject.Text = subject;
			Body.Buffer.Text = body;
			ButtonOf (win, "Submit").Click ();
			// The status is read right after the click, so the submit handler is expected to have
			// finished by then.
			return Status.Text;
		}

		// what the stand-in kept: a line a post, "address\tblog\tsubject\tbody"
		protected static ArrayList Posts ()
		{
			string file = Path.Combine (Environment.GetEnvironmentVariable ("STUBS_DIR"), "posts.txt");
			return new ArrayList (File.Exists (file) ? File.ReadAllLines (file) : new string[0]);
		}

		// Edit Accounts, the type's button, the fields, then Validate
		protected AddAccountWindow Validate (string type, string username, string password, string url)
		{
			if (Opened (typeof (AccountManagementWindow)) == null)
				ButtonOf (win, "Edit Accounts").Click ();
			ButtonOf (Opened (typeof (AccountManagementWindow)), type).Click ();
			return Validate ((AddAccountWindow) Opened (typeof (AddAccountWindow)), username, password, url);
		}

		// the fields of an open Add Account window, then Validate
		protected AddAccountWindow Validate (AddAccountWindow aaw, string username, string password, string url)
		{
			string[] fields = {username, password, url};
			foreach (Entry e in Find (aaw, typeof (Entry)))
				e.Text = fields[((Table.TableChild) ((Table) aaw.Child)[e]).TopAttach];
			ButtonOf (aaw, "Validate").Click ();
			return aaw;
		}
	}
}
