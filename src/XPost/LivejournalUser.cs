/*
 * LiveJournal account: authenticate checks the credentials by sending an XML-RPC getfriendgroups
 * call with challenge-response login. The static getChallenge and md5 helpers are shared with
 * LivejournalBlog, which uses the same login when posting. xmlSerialize writes the credentials as
 * a user record that xmlDeserialize reads back, checking them again on load.
 */
using System;
using System.Collections;
using System.Text;
using System.Xml;
using System.Web;
using System.IO;
using System.Security.Cryptography;
using System.Net;

namespace XPost
{	
	public class LivejournalUser : BlogUser
	{
		public LivejournalUser (string username, string password) : base(username, password)
		{
		}
		
		/// <summary>
		/// Expects the reader inside a user record and reads until its closing tag; username and
		/// password come from the text node after each start tag.
		/// </summary>
		public static LivejournalUser xmlDeserialize (XmlTextReader xtr)
		{
			System.Console.WriteLine ("Loading LJ User");
			
			string name = ""; string pass = "";
			
			while (!((xtr.LocalName == "user") &&
			       (xtr.NodeType == XmlNodeType.EndElement)))
			{
				if ((xtr.LocalName == "username") && (xtr.NodeType == XmlNodeType.Element))
				{
					xtr.Read();
					name = xtr.Value;
				}
				else if ((xtr.LocalName == "password") && (xtr.NodeType == XmlNodeType.Element))
				{
					xtr.Read();
					pass = xtr.Value;
				}
				else
					xtr.Read ();
			}
 			// A record without a username gives null.
 			if (name.Equals (""))
				return null;
			
			LivejournalUser ljuser;
			ljuser = new LivejournalUser (name, pass);
			
			// The result is discarded; the account is returned whether or not the login succeeds.
			ljuser.authenticate ();
			
			return ljuser;
		}
		
		public override bool authenticate()
		{
			// Challenge-response login: the value sent is md5(challenge + md5(password)), with
			// each hash written as lowercase hex by md5.
			string challenge = getChallenge ();
			
			string response = LivejournalUser.md5 (challenge+LivejournalUser.md5(password));
			
			HttpWebRequest request = (HttpWebRequest) HttpWebRequest.Create ("http://www.livejournal.com/interface/xmlrpc");
			
			request.Method = "POST";
			request.ContentType = "text/xml";
			
			XmlTextWriter xw = new XmlTextWriter (request.GetRequestStream(), System.Text.Encoding.UTF8);
			
			xw.WriteStartDocument ();
			
			xw.WriteStartElement ("methodCall");
			
			xw.WriteElementString ("methodName", "LJ.XMLRPC.getfriendgroups");
			
			xw.WriteStartElement ("params");
			xw.WriteStartElement ("param");
			xw.WriteStartElement ("value");
			xw.WriteStartElement ("struct");
			
			xw.WriteStartElement ("member");
			xw.WriteElementString ("name", "clientversion");
			xw.WriteStartElement ("value");
			xw.WriteElementString ("string", "GTK#Mono-XPost/0.01");
			xw.WriteEndElement();
			xw.WriteEndElement();
			
			xw.WriteStartElement ("member");
			xw.WriteElementString ("name", "username");
			xw.WriteStartElement ("value");
			xw.WriteElementString ("string", username);
			xw.WriteEndElement();
			xw.WriteEndElement();
			
			xw.WriteStartElement ("member");
			xw.WriteElementString ("name", "auth_method");
			xw.WriteStartElement ("value");
			xw.WriteElementString ("string", "challenge");
			xw.WriteEndElement();
			xw.WriteEndElement();
			
			xw.WriteStartElement ("member");
			xw.WriteElementString ("name", "auth_challenge");
			xw.WriteStartElement ("value");
			xw.WriteElementString ("string", challenge);
			xw.WriteEndElement();
			xw.WriteEndElement();
			
			xw.WriteStartElement ("member");
			xw.WriteElementString ("name", "auth_response");
			xw.WriteStartElement ("value");
			xw.WriteElementString ("string", response);
			xw.WriteEndElement();
			xw.WriteEndElement();
			
			xw.WriteEndElement();
			xw.WriteEndElement();
			xw.WriteEndElement();
			xw.WriteEndElement();
			xw.WriteEndElement();
			
			xw.Close ();
			
			// Success is judged only by the HTTP status, never by the reply body.
			try
			{
				HttpWebResponse hwr =  (HttpWebResponse) request.GetResponse ();
				hwr.Close ();
			}
			catch (System.Net.WebException we)
			{
				/* according to livejournal, we always get an exception,
				 * but since we're getting bad request exceptions as well, we
				 * are going to check to see if the status code is 200
				 * legit exceptions can be looked for later.
				 */
				HttpWebResponse hwr = (HttpWebResponse) we.Response;
				if (hwr == null)
					return false;
				hwr.Close ();
				
				if (hwr.StatusCode != HttpStatusCode.OK)
					return false;
			}
			
			// Reached when GetResponse returned normally or when the error reply had status 200.
			return true;
		}
		
		/// <summary>
		/// Asks the flat interface for a one-time challenge and returns the text between the first
		/// and second colon of the challenge: line, so challenge:abc gives abc. Returns an empty
		/// string when there is no reply, when the X-LJ-Error header is set, or when no such line
		/// exists.
		/// </summary>
		public static string getChallenge ()
		{
			HttpWebRequest request = (HttpWebRequest) HttpWebRequest.Create ("http://www.livejournal.com/interface/flat");
			
			request.Method = "POST";
			request.ContentType = "application/x-www-form-urlencoded";
			request.AllowAutoRedirect = true;
			request.UserAgent = "GtK#Mono-XPost/0.01 author@mail.example";
			
			StreamWriter sw = new StreamWriter (request.GetRequestStream());
			sw.Write("mode=getchallenge");
			sw.Close ();
			
			HttpWebResponse hwr;
			
			try
			{
				hwr = (HttpWebResponse) request.GetResponse();
			}
			catch (WebException we)
			{
				// An error status still carries a response, which is read below; null means no
				// reply at all.
				hwr = (HttpWebResponse) we.Response;
			}
			if (hwr == null)
				return "";
			
			StreamReader sr = new StreamReader (hwr.GetResponseStream (), System.Text.Encoding.UTF8);
			
			if (hwr.Headers.Get ("X-LJ-Error") == null)
			{
				string line;
				while ((line = sr.ReadLine ()) != null)
				{
					if (line.StartsWith ("challenge:"))
					{
						hwr.Close ();
						return (line.Split(':'))[1];
					}
				}
			}
			hwr.Close ();
			
			return "";
		}
		
		/// <summary>
		/// Hashes the UTF-8 bytes and writes each of the 16 bytes as two lowercase hex digits,
		/// padding single digits with 0: byte 10 gives 0a and byte 171 gives ab, for 32 characters
		/// in all.
		/// </summary>
		public static string md5 (string instr)
		{
			MD5CryptoServiceProvider md5prov = new MD5CryptoServiceProvider ();
			UTF8Encoding utf8prov = new UTF8Encoding ();
			
			byte[] bytes = md5prov.ComputeHash (utf8prov.GetBytes (instr));
			
			string hexhash = "";
			
			for (int x=0 ; x < bytes.Length ; x++)
			{
				if (Convert.ToString (bytes[x], 16).Length == 1)
					hexhash += '0' + Convert.ToString (bytes[x], 16);
				else
					hexhash += Convert.ToString (bytes[x], 16);
			}
			
			return hexhash;
		}
		
		public override string xmlSerialize ()
		{
			// Same record layout as the Blogger account, with Livejournal as the type;
			// xmlDeserialize reads it back.
			return "<user><type>Livejournal</type><username>"+System.Security.SecurityElement.Escape (username)+"</username><password>"+System.Security.SecurityElement.Escape (password)+"</password></user>";
		}
		
		public override string blogTypeName()
		{
			return "Livejournal";
		}
		
		public override System.Collections.ArrayList getBlogs()
		{
			return new ArrayList ();
		}
		
		public override void setUserInfo (string username, string password)
		{
			this.username = username;
			this.password = password;
		}
		
		public override string ToString()
		{
			return "(Livejournal) "+username;
		}
	}
}
