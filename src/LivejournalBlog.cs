/*
 * One LiveJournal journal or community to post to. doPost gets a fresh challenge from
 * LivejournalUser, answers it with the hashed password, and sends an XML-RPC postevent call
 * stamped with the local time. It reports success when the reply contains an anum node. The parent
 * supplies the username and password, and writeMember builds each struct member of the call.
 */
using System;
using System.Net;
using System.Xml;

namespace XPost
{
	public class LivejournalBlog : Blog
	{
		string blogname;
		
		public LivejournalBlog (LivejournalUser parent, string blogname) : 
				base (parent)
		{
			this.blogname = blogname;
		}
		
		public string blogName
		{
			get {return blogname;}
		}
		
		public override string shortName ()
		{
			return String.Concat (blogname," (",parent.username,")");
		}
		
		public override bool doPost (string subject, string body)
		{
			// A new challenge is fetched for every post, and the answer is md5(challenge +
			// md5(password)), so the password itself is not sent.
			string challenge = LivejournalUser.getChallenge ();
			
			string response = LivejournalUser.md5 (challenge+LivejournalUser.md5(parent.password));
			
			System.Console.WriteLine ("Chal: " + challenge);
			
			WebRequest request = WebRequest.Create (LivejournalUser.xmlrpcaddr);
			
			request.Method = "POST";
			request.ContentType = "text/xml";
			
			XmlTextWriter xw = new XmlTextWriter (request.GetRequestStream(), System.Text.Encoding.UTF8);
			
			xw.WriteStartDocument ();
			
			xw.WriteStartElement ("methodCall");
			
			xw.WriteElementString ("methodName", "LJ.XMLRPC.postevent");
			
			xw.WriteStartElement ("params");
			xw.WriteStartElement ("param");
			xw.WriteStartElement ("value");
			xw.WriteStartElement ("struct");
			
			writeMember (xw, "clientversion", "string", "GTK#Mono-XPost/0.01");
			writeMember (xw, "username", "string", parent.username);
			writeMember (xw, "auth_method", "string", "challenge");
			writeMember (xw, "auth_challenge", "string", challenge);
			writeMember (xw, "auth_response", "string", response);
			writeMember (xw, "event", "string", body);
			
			// An empty subject is left out of the call.
			if (!subject.Equals (""))
			{
				writeMember (xw, "subject", "string", subject);
			}
			
			// posting to a community rather than the user's own journal
			if (!blogname.Equals (parent.username))
			{
				writeMember (xw, "usejournal", "string", blogname);
			}
			
			// The date fields use local time.
			DateTime now = DateTime.Now;
			
			writeMember (xw, "year", "int", now.Year.ToString ());
			writeMember (xw, "mon", "int", now.Month.ToString ());
			writeMember (xw, "day", "int", now.Day.ToString ());
			writeMember (xw, "hour", "int", now.Hour.ToString ());
			writeMember (xw, "min", "int", now.Minute.ToString ());
			
			// Closes struct, value, param, params and methodCall, in that order.
			xw.WriteEndElement();
			xw.WriteEndElement();
			xw.WriteEndElement();
			xw.WriteEndElement();
			xw.WriteEndElement();
			
			xw.Close ();
			
			// An error thrown by GetResponse is not caught here, so it reaches the caller.
			WebResponse wr = request.GetResponse ();
			
			XmlTextReader xr = new XmlTextReader (wr.GetResponseStream ());
			
			try
			{
				do
				{
					// Scans every node; any node whose value is anum, the name of a member in the
					// reply to a posted event, means success. Reaching the end without finding one
					// returns false.
					if (xr.Value.Equals ("anum"))
					{
						return true;
					}
				}
				while (xr.Read ());
			}
			finally
			{
				wr.Close ();
			}
			
			return false;
		}
		
		/// <summary>
		/// Writes one struct member: (hour, int, 9) gives
		/// &lt;member&gt;&lt;name&gt;hour&lt;/name&gt;&lt;value&gt;&lt;int&gt;9&lt;/int&gt;&lt;/value&gt;&lt;/member&gt;.
		/// </summary>
		static void writeMember (XmlTextWriter xw, string name, string type, string value)
		{
			xw.WriteStartElement ("member");
			xw.WriteElementString ("name", name);
			xw.WriteStartElement ("value");
			xw.WriteElementString (type, value);
			xw.WriteEndElement();
			xw.WriteEndElement();
		}
		
		public override string ToString ()
		{
			// Uses the parent's ToString, so user u and journal c give (Livejournal) u - c.
			return String.Concat (parent, " - ", blogname);
		}
	}
}
