/*
 * Checks adding accounts end to end: each blog type is validated and added through the Edit
 * Accounts and Add Account windows. The test then checks the save file and the blog list, reopens
 * the program from that file and posts to every blog of the account. AddAndPost holds that shared
 * path for the six service tests. The remaining tests cover refused sign-ins, validating again in
 * the same window, and how a WordPress address becomes its XML-RPC endpoint. Everything runs
 * through Harness, whose setup deletes the save file before each test.
 */
using System;
using System.Collections;
using Gtk;
using NUnit.Framework;

namespace XPost.Tests
{
	[TestFixture]
	public class AccountTests : Harness
	{
		// adds a good account from the Edit Accounts window, then posts to each of its blogs
		void AddAndPost (string type, string username, string password, string url, string[] blogs, string address, string[] ids)
		{
			Open ();
			AddAccountWindow aaw = Validate (type, username, password, url);
			Button add = ButtonOf (aaw, "Add Account");
			// This ties Add Account's sensitivity to the validation just run; BadSignInsAreRefused
			// checks the refused case.
			Assert.IsTrue (add.Sensitive, "Validate should enable Add Account");
			add.Click ();
			// The saved XML must already name the user right after the click, before any restart.
			StringAssert.Contains ("<username>" + username + "</username>", Saved ());
			// Each blog shows as "blog (username)", one row per blog the service reports.
			CollectionAssert.AreEquivalent (blogs, BlogNames ());
			// Column 1 of the account window's list holds usernames, as
			// EditAccountsListsAndRemoves also reads.
			CollectionAssert.Contains (Rows (Opened (typeof (AccountManagementWindow)), 1), username);

			// the password's markup characters are saved so that the next start reads them back
			End ();
			// Open builds a fresh MainWindow from the save file alone, so the blog list can only
			// match again if the account was read back.
			Open ();
			CollectionAssert.AreEquivalent (blogs, BlogNames ());

			// The ticks keep each run's subject distinct, and the & must appear literally in the
			// recorded post.
			string subject = type + " news & views " + DateTime.Now.Ticks;
			foreach (string blog in blogs)
				Tick (blog);
			string status = Submit (subject, "Hello & welcome, " + type);
			// Xanga posts are expected to be recorded with an empty subject field.
			string subjectSent = type == "Xanga" ? "" : subject;
			foreach (string id in ids)
				CollectionAssert.Contains (Posts (), address.Replace ("{0}", id) + "\t" + id + "\t" + subjectSent + "\tHello & welcome, " + type + Util.getFooter ());
			// The status text has one "\nSuccess: " line per ticked blog.
			foreach (string blog in blogs)
				StringAssert.Contains ("\nSuccess: " + blog, status);
		}

		[Test]
		public void LivejournalAccountPostsToJournalAndCommunities ()
		{
			AddAndPost ("Livejournal", "ljwriter", "lj<&secret", null,
				new string[] {"ljcommunity (ljwriter)", "ljfriends (ljwriter)", "ljwriter (ljwriter)"},
				"http://www.livejournal.com/interface/xmlrpc", new string[] {"ljcommunity", "ljfriends", "ljwriter"});
		}

		[Test]
		public void BloggerAccountPostsToEachBlogOfTheFeed ()
		{
			AddAndPost ("Blogger", "writer@gmail.example", "g<&secret", null,
				new string[] {"Morning Notes (writer@gmail.example)", "Evening Notes (writer@gmail.example)"},
				"https://www.blogger.com/feeds/{0}/posts/default", new string[] {"1001", "1002"});
		}

		[Test]
		public void XangaAccountPosts ()
		{
			AddAndPost ("Xanga", "xwriter", "x<&secret", null, new string[] {"Xanga (xwriter)"},
				"http://www.xanga.com/private/xtools/xtoolsclassic.aspx?plain=1", new string[] {"xwriter"});
		}

		[Test]
		public void MetaweblogAccountPosts ()
		{
			// Metaweblog posts are expected to go to the typed url exactly.
			AddAndPost ("Metaweblog", "mwriter", "m<&secret", "http://mt.example.org/mt-xmlrpc.cgi",
				new string[] {"Movable Notes (mwriter)"}, "http://mt.example.org/mt-xmlrpc.cgi", new string[] {"7"});
		}

		[Test]
		public void WordpressAccountPostsThroughXmlrpcPhp ()
		{
			// A WordPress blog root is expected to post to xmlrpc.php beneath it.
			AddAndPost ("Wordpress", "wwriter", "w<&secret", "http://wp.example.org/blog/",
				new string[] {"Press Notes (wwriter)"}, "http://wp.example.org/blog/xmlrpc.php", new string[] {"1"});
		}

		[Test]
		public void WindowsLiveAccountPostsOverHttps ()
		{
			AddAndPost ("Windows Live", "livewriter", "s<&secret", null, new string[] {"Live Notes (livewriter)"},
				"https://storage.msn.com/storageservice/MetaWeblog.rpc", new string[] {"MyBlog"});
		}

		[Test]
		public void BadSignInsAreRefused ()
		{
			Open ();
			// Each row holds type, username, password and url: three wrong passwords, then a
			// Metaweblog account with the right password but an empty url, and one with an address
			// other than the account's.
			string[,] refused = {
				{"Livejournal", "ljwriter", "wrong", null},
				{"Blogger", "writer@gmail.example", "wrong", null},
				{"Xanga", "xwriter", "wrong", null},
				{"Metaweblog", "mwriter", "wrong", "http://mt.example.org/mt-xmlrpc.cgi"},
				{"Metaweblog", "mwriter", "m<&secret", ""},
				{"Metaweblog", "mwriter", "m<&secret", "http://offline.example.org/xmlrpc.php"}};
			for (int i = 0; i < refused.GetLength (0); i++)
			{
				AddAccountWindow aaw = Validate (refused[i, 0], refused[i, 1], refused[i, 2], refused[i, 3]);
				Assert.IsFalse (ButtonOf (aaw, "Add Account").Sensitive, refused[i, 0] + " " + refused[i, 2]);
				// Cancel is clicked so that the next row's lookup of a visible Add Account window
				// finds a new one rather than this one.
				ButtonOf (aaw, "Cancel").Click ();
			}
		}

		[Test]
		public void ValidatingAgainChecksTheNewDetails ()
		{
			Open ();
			AddAccountWindow aaw = Validate ("Blogger", "other@gmail.example", "o<&secret", null);
			// This overload refills the same window, so an earlier accepted sign-in must not keep
			// Add Account sensitive once new details are refused.
			Validate (aaw, "writer@gmail.example", "wrong", null);
			Assert.IsFalse (ButtonOf (aaw, "Add Account").Sensitive, "a refused sign-in after an accepted one");
			Validate (aaw, "writer@gmail.example", "g<&secret", null);
			ButtonOf (aaw, "Add Account").Click ();
			// Only the last validated details may be added: the list must hold writer's blogs, not
			// other's.
			CollectionAssert.AreEquivalent (new string[] {"Morning Notes (writer@gmail.example)", "Evening Notes (writer@gmail.example)"}, BlogNames ());
		}

		[Test]
		public void WordpressAddressBecomesXmlrpcPhp ()
		{
			// Each row pairs a typed address with the expected post url. index.php is replaced by
			// xmlrpc.php, a bare path or trailing slash gets xmlrpc.php after a single slash, and
			// wp-xmlrpc.php is kept as typed.
			string[,] typed = {
				{"http://wp.example.org/blog/index.php", "http://wp.example.org/blog/xmlrpc.php"},
				{"http://wp.example.org/blog/", "http://wp.example.org/blog/xmlrpc.php"},
				{"http://wp.example.org/blog/wp-xmlrpc.php", "http://wp.example.org/blog/wp-xmlrpc.php"},
				{"http://wp.example.org/blog", "http://wp.example.org/blog/xmlrpc.php"}};
			for (int i = 0; i < typed.GetLength (0); i++)
			{
				// Empty constructor arguments suffice, since only setSubmitAddress and posturl are
				// checked.
				WordpressUser wu = new WordpressUser ("", "", "");
				wu.setSubmitAddress (typed[i, 0]);
				Assert.AreEqual (typed[i, 1], wu.posturl);
			}
		}
	}
}
