/*
 * Checks the main window and its side windows against prepared save files. It covers starting with
 * and without a file, listing and removing accounts, submitting with an empty subject, previewing,
 * clearing and the Config options. SaveFile builds the XML the program reads at start. Option,
 * Options and SetOptions drive the Config window, opening it through its button when it is not
 * already visible. Tests that restart call End and then Open, so only what was written to the save
 * file carries over.
 */
using System;
using System.Collections;
using Gtk;
using NUnit.Framework;

namespace XPost.Tests
{
	[TestFixture]
	public class WindowTests : Harness
	{
		/// <summary>
		/// The passwords are entity-escaped in the file, so the program must unescape them to sign
		/// in; they match the passwords AccountTests types.
		/// </summary>
		const string metaweblog = "<user><type>Metaweblog</type><username>mwriter</username><password>m&lt;&amp;secret</password>"
			+ "<posturl>http://mt.example.org/mt-xmlrpc.cgi</posturl></user>";
		const string livejournal = "<user><type>Livejournal</type><username>ljwriter</username><password>lj&lt;&amp;secret</password></user>";

		static string SaveFile (bool newlines, bool footer, string users)
		{
			// bool.ToString gives "True" or "False", which is lowered to match the file's "true"
			// and "false".
			return "<xpostuser><options><convertnewlines>" + newlines.ToString ().ToLower () + "</convertnewlines><writefooter>"
				+ footer.ToString ().ToLower () + "</writefooter></options>" + users + "</xpostuser>";
		}

		// a check box of the Config window: row 0 converts newlines, row 1 adds the footer
		CheckButton Option (int row)
		{
			// Config is opened only when it is not already visible, so repeated Option calls reuse
			// one window.
			if (Opened (typeof (OptionWindow)) == null)
				ButtonOf (win, "Config").Click ();
			Window ow = Opened (typeof (OptionWindow));
			// The check box is picked by its Table row, not by its label.
			foreach (CheckButton b in Find (ow, typeof (CheckButton)))
				if (((Table.TableChild) ((Table) ow.Child)[b]).TopAttach == row)
					return b;
			return null;
		}

		bool[] Options ()
		{
			return new bool[] {Option (0).Active, Option (1).Active};
		}

		void SetOptions (bool newlines, bool footer)
		{
			Option (0).Active = newlines;
			Option (1).Active = footer;
			// Done is expected to close the window and save the options, which
			// ConfigIsSavedAndReadBackAtTheNextStart checks.
			ButtonOf (Opened (typeof (OptionWindow)), "Done").Click ();
		}

		[Test]
		public void StartsWithNoSaveFile ()
		{
			Open ();
			Assert.IsTrue (win.Visible);
			Assert.AreEqual ("XPost", win.Title);
			Assert.IsNotNull (win.Icon);
			foreach (string label in new string[] {"Submit", "Preview", "Clear", "Config", "Edit Accounts"})
				Assert.IsNotNull (ButtonOf (win, label), label);
			Assert.AreEqual ("", Subject.Text);
			Assert.AreEqual ("", Body.Buffer.Text);
			Assert.IsEmpty (BlogNames ());
		}

		[Test]
		public void StartsWithSaveFile ()
		{
			Save (SaveFile (true, false, livejournal + metaweblog));
			Open ();
			CollectionAssert.AreEquivalent (new string[] {"ljcommunity (ljwriter)", "ljfriends (ljwriter)",
				"ljwriter (ljwriter)", "Movable Notes (mwriter)"}, BlogNames ());
			// The options must match the file's convertnewlines true and writefooter false.
			Assert.AreEqual (new bool[] {true, false}, Options ());
		}

		[Test]
		public void EditAccountsListsAndRemoves ()
		{
			Save (SaveFile (false, true, livejournal + metaweblog));
			Open ();
			ButtonOf (win, "Edit Accounts").Click ();
			AccountManagementWindow amw = (AccountManagementWindow) Opened (typeof (AccountManagementWindow));
			// Accounts appear in save-file order: column 1 holds the username, column 2 the type
			// and column 0 an icon pixbuf.
			Assert.AreEqual (new string[] {"ljwriter", "mwriter"}, Rows (amw, 1).ToArray ());
			Assert.AreEqual (new string[] {"Livejournal", "Metaweblog"}, Rows (amw, 2).ToArray ());
			Assert.IsInstanceOf (typeof (Gdk.Pixbuf), Rows (amw, 0)[0]);

			TreeView tv = (TreeView) Find (amw, typeof (TreeView))[0];
			// Path 1 selects the second account, mwriter.
			tv.Selection.SelectPath (new TreePath ("1"));
			ButtonOf (amw, "Remove Blog").Click ();
			Assert.AreEqual (new string[] {"ljwriter"}, Rows (amw, 1).ToArray ());
			// Removal must rewrite the save file at once and also drop that account's blogs from
			// the main window.
			StringAssert.DoesNotContain ("mwriter", Saved ());
			StringAssert.Contains ("ljwriter", Saved ());
			CollectionAssert.DoesNotContain (BlogNames (), "Movable Notes (mwriter)");

			// Clicking again after the destroy checks that the button makes a working window
			// rather than reusing the destroyed one.
			amw.Destroy ();
			ButtonOf (win, "Edit Accounts").Click ();
			Assert.IsNotNull (Opened (typeof (AccountManagementWindow)));
		}

		[Test]
		public void EmptySubjectBecomesDateAndTime ()
		{
			Save (SaveFile (false, false, metaweblog));
			Open ();
			Tick ("Movable Notes (mwriter)");
			// With the footer off, the status is exactly one success line and the body is sent
			// unchanged.
			Assert.AreEqual ("\nSuccess: Movable Notes (mwriter)", Submit ("", "Untitled " + DateTime.Now.Ticks));
			// An empty subject is replaced in the field with the submit time: a four-digit year,
			// then month and day separated by dots, a space, and hours, minutes and seconds of one
			// or two digits each.
			StringAssert.IsMatch (@"^\d{4}\.\d{1,2}\.\d{1,2} \d{1,2}:\d{1,2}:\d{1,2}$", Subject.Text);
			// The recorded post carries that filled-in subject.
			CollectionAssert.Contains (Posts (), "http://mt.example.org/mt-xmlrpc.cgi\t7\t" + Subject.Text + "\t" + Body.Buffer.Text);
		}

		[Test]
		public void PreviewShowsThePostBodyAndEditGoesBack ()
		{
			Open ();
			TextView body = Body;
			Button preview = ButtonOf (win, "Preview");
			// The default options keep newlines as they are and add the footer, so the first
			// preview keeps the \n and ends with the footer's link.
			body.Buffer.Text = "one\ntwo";
			preview.Click ();
			Assert.AreEqual ("Edit", preview.Label);
			// HTML shows the markup written to it as its text, so the page can be compared as a
			// string.
			string page = "<html><head><title>No title</title></head><body>{0}</body></html>";
			Assert.AreEqual (String.Format (page, "one\ntwo<br /><br />Published by <a href='http://xpost.example'>XPost</a>"),
				((HTML) Find (win, typeof (HTML))[0]).Buffer.Text);
			// Clicking again must put the same TextView back and remove the HTML widget.
			preview.Click ();
			Assert.AreEqual ("Preview", preview.Label);
			Assert.AreSame (body, Find (win, typeof (TextView))[0]);
			Assert.IsEmpty (Find (win, typeof (HTML)));

			// With newlines converted and the footer off, \n becomes <br /> and no footer is
			// added.
			SetOptions (true, false);
			preview.Click ();
			Assert.AreEqual (String.Format (page, "one<br />two"), ((HTML) Find (win, typeof (HTML))[0]).Buffer.Text);
		}

		[Test]
		public void ClearEmptiesTheForm ()
		{
			Save (SaveFile (false, true, metaweblog));
			Open ();
			Tick ("Movable Notes (mwriter)");
			Submit ("To be cleared", "Some text");
			// The status must be non-empty first so that clearing it can be observed.
			Assert.AreNotEqual ("", Status.Text);
			ButtonOf (win, "Clear").Click ();
			Assert.AreEqual ("", Subject.Text);
			Assert.AreEqual ("", Body.Buffer.Text);
			Assert.AreEqual ("", Status.Text);
		}

		[Test]
		public void ConfigIsSavedAndReadBackAtTheNextStart ()
		{
			Open ();
			// A fresh start defaults to no newline conversion and the footer on.
			Assert.AreEqual (new bool[] {false, true}, Options ());
			SetOptions (true, false);
			Assert.IsNull (Opened (typeof (OptionWindow)));
			StringAssert.Contains ("<convertnewlines>true</convertnewlines><writefooter>false</writefooter>", Saved ());

			End ();
			Open ();
			Assert.AreEqual (new bool[] {true, false}, Options ());
		}
	}
}
