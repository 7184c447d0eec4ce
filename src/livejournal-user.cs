/*
 * Represents a LiveJournal account that logs in through the XML-RPC endpoint in xmlrpcaddr.
 * authenticate first calls getChallenge, then sends a login call carrying the challenge and the
 * response md5(challenge + md5(password)). It scans the reply both to decide whether access was
 * granted and to build the journal list that getBlogs later returns. That list is null until
 * authenticate has run. xmlSerialize writes the credentials as escaped XML, and xmlDeserialize
 * reads them back and calls authenticate before returning the user.
 */
using System;
using System.Net;
using System.Xml;
using System.Text;
using System.IO;
using Gtk;
using System.Collections;
using System.Security.Cryptography;

namespace XPost {

	public class LivejournalUser : BlogUser {

		public const string xmlrpcaddr = "http://www.livejournal.com/interface/xmlrpc";
		/// <summary>
		/// Null until authenticate runs; each call to authenticate replaces the whole list.
		/// </summary>
		private ArrayList blogs;

		public LivejournalUser (string username, string password) : base (username, password) {
            imageFilename = "ljpencil.gif";
		}

        public override string blogTypeName() {
            return "Livejournal";
        }

		public override bool authenticate() {
		// If no challenge is found, getChallenge returns null and C# string concatenation treats
		// it as empty, so the response becomes md5(md5(password)).
		string challenge = getChallenge();
		// Each md5 call yields 32 lowercase hex characters, so the response hashes the challenge
		// text followed by a 32-character digest.
		string response = md5 (challenge + md5 (password));

		WebRequest req = WebRequest.Create (xmlrpcaddr);
		req.Method = "POST";
		req.ContentType = "text/xml";

		// The request body is a methodCall to LJ.XMLRPC.login with a single struct parameter
		// holding five string members.
		XmlTextWriter wr = new XmlTextWriter (req.GetRequestStream(), Encoding.UTF8);
		wr.WriteStartDocument();
		wr.WriteStartElement ("methodCall");
		wr.WriteElementString ("methodName", "LJ.XMLRPC.login");
		wr.WriteStartElement ("params");
		wr.WriteStartElement ("param");
		wr.WriteStartElement ("value");
		wr.WriteStartElement ("struct");

		wr.WriteStartElement ("member");
		wr.WriteElementString ("name", "clientversion");
		wr.WriteStartElement ("value");
		wr.WriteElementString ("string", "GTK#Mono-XPost/0.01");
		wr.WriteEndElement ();
		wr.WriteEndElement ();

		wr.WriteStartElement ("member");
		wr.WriteElementString ("name", "username");
		wr.WriteStartElement ("value");
		wr.WriteElementString ("string", username);
		wr.WriteEndElement ();
		wr.WriteEndElement ();

		wr.WriteStartElement ("member");
		wr.WriteElementString ("name", "auth_method");
		wr.WriteStartElement ("value");
		wr.WriteElementString ("string", "challenge");
		wr.WriteEndElement ();
		wr.WriteEndElement ();

		wr.WriteStartElement ("member");
		wr.WriteElementString ("name", "auth_challenge");
		wr.WriteStartElement ("value");
		wr.WriteElementString ("string", challenge);
		wr.WriteEndElement ();
		wr.WriteEndElement ();

		wr.WriteStartElement ("member");
		wr.WriteElementString ("name", "auth_response");
		wr.WriteStartElement ("value");
		wr.WriteElementString ("string", response);
		wr.WriteEndElement ();
		wr.WriteEndElement ();

		// These five calls close struct, value, param, params and methodCall, in the reverse order
		// they were opened.
		wr.WriteEndElement();
		wr.WriteEndElement();
		wr.WriteEndElement();
		wr.WriteEndElement();
		wr.WriteEndElement();
		// Close flushes and ends the request stream; this has to happen before GetResponse sends
		// the request.
		wr.Close();

		WebResponse resp = req.GetResponse();
		XmlTextReader reader = new XmlTextReader (resp.GetResponseStream());

            ArrayList newblogs = new ArrayList();
            bool accessgranted = false;
            bool lookingforjournals = false;

            /* Awful XML interpreter: yank out the userid (access status) and set up the blog list */
            do {

            // Element nodes have an empty Value, so this matches the text node "userid"; any reply
            // containing that text counts as granted.
            if (reader.Value == "userid") {
                accessgranted = true;
            }
            // This runs before the "usejournals" check below, so the member name itself is never
            // added; only the non-empty text nodes that follow it become journals.
            if (lookingforjournals && !reader.Value.Equals("")) {
                newblogs.Add (new LivejournalBlog(this, reader.Value));
            }

            // The first closing array after "usejournals" ends the collection of shared journal
            // names.
            if (reader.LocalName.Equals ("array") && reader.NodeType == XmlNodeType.EndElement) {
                if (lookingforjournals) {
                    lookingforjournals = false;
                }
            }
            if (reader.Value.Equals("usejournals")) {
                lookingforjournals = true;
            }

            } while (reader.Read()); 
            resp.Close();

            if (accessgranted) {
                // The user's own journal is appended after the shared ones, and only on success.
                newblogs.Add (new LivejournalBlog(this, username));
            }

            // The list is replaced even on failure, and then holds only whatever journal names the
            // scan found.
            blogs = newblogs;
            return accessgranted;
		}

		/// <summary>
		/// Hashes the UTF-8 bytes and writes each of the 16 bytes as two lowercase hex digits, for
		/// example byte 0x0a becomes "0a", giving 32 characters.
		/// </summary>
		public static string md5 (string s) {
		    MD5CryptoServiceProvider crypto = new MD5CryptoServiceProvider();
		    Byte[] bytesToHash = Encoding.UTF8.GetBytes (s);
		    bytesToHash = crypto.ComputeHash (bytesToHash);

		    s = "";
		    for (int i=0; i<bytesToHash.Length; i++) s += bytesToHash [i].ToString ("x2");
		    return s;
		}

		/// <summary>
		/// Sends a parameterless LJ.XMLRPC.getchallenge call and returns the first node value
		/// longer than 3 characters that starts with "c0:", or null if none appears.
		/// </summary>
		public static string getChallenge () {
		WebRequest req = WebRequest.Create (xmlrpcaddr);
		req.Method = "POST";
		req.ContentType = "text/xml";

		XmlTextWriter wr = new XmlTextWriter (req.GetRequestStream(), Encoding.UTF8);
		wr.WriteStartDocument();
		wr.WriteStartElement ("methodCall");
		wr.WriteElementString ("methodName", "LJ.XMLRPC.getchallenge");
		wr.WriteEndElement();
		wr.Close();
		
		WebResponse resp = req.GetResponse();
		XmlTextReader reader = new XmlTextReader (resp.GetResponseStream());

            do {
                if (reader.Value.Length > 3 && reader.Value.Substring(0,3) == "c0:") {
                    resp.Close();
                    return reader.Value;
                }
            } while (reader.Read());
            resp.Close();

            return null;
		}
		
		/// <summary>
		/// Only replaces the stored credentials; the journal list stays as it was until
		/// authenticate runs again.
		/// </summary>
		public override void setUserInfo (string username, string password) {
		    this.username = username;
		    this.password = password;
		}
		
		public override ArrayList getBlogs() {
		    return blogs;
		}

		public override string ToString() {
		    return "(Livejournal) " + username;
		}

		/// <summary>
		/// Escape turns characters such as &lt; and &amp; into entities, so any credential text
		/// yields well-formed XML that xmlDeserialize can read back.
		/// </summary>
		public override string xmlSerialize () {
		    return "<user><type>Livejournal</type>" +
			   "<username>" + System.Security.SecurityElement.Escape (username) + "</username>" +
			   "<password>" + System.Security.SecurityElement.Escape (password) + "</password></user>";
		}
		
		/// <summary>
		/// Reads from the current position to the closing user tag; on a username or password start
		/// tag it steps one node to reach the text. It returns null when no username was read;
		/// otherwise it authenticates over the network and returns the user whatever the result.
		/// </summary>
		public static LivejournalUser xmlDeserialize (XmlTextReader xtr) {

		    System.Console.WriteLine ("Loading LJ User");

		    string username = "";
		    string password = "";
		    while (!(xtr.LocalName=="user" && xtr.NodeType==XmlNodeType.EndElement)) {
			if (xtr.LocalName == "username" && xtr.NodeType == XmlNodeType.Element) {
			    xtr.Read();
			    username = xtr.Value;
			} else if (xtr.LocalName == "password" && xtr.NodeType == XmlNodeType.Element) {
			    xtr.Read();
			    password = xtr.Value; 
			} else {
			    xtr.Read();
			}
		    }

		    if (username.Equals ("")) return null;
		    LivejournalUser ans = new LivejournalUser (username, password);
		    ans.authenticate();
		    return ans;
		}

	}


}
