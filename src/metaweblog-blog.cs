/*
 * One blog on a MetaWeblog server, identified by the blogid that MetaweblogUser.authenticate
 * found. doPost sends a metaWeblog.newPost XML-RPC call to the parent's current posturl. The call
 * carries the blog id, the credentials, a struct with the post content and a publish flag. Success
 * is judged by whether the reply text contains "fault".
 */
using System;
using System.Xml;
using System.Net;
using System.IO;
using System.Text;

namespace XPost {
	public class MetaweblogBlog : Blog {

		/// <summary>
		/// Kept exactly as the server returned it and sent back as the first newPost parameter.
		/// </summary>
		string blogid;
		string blogname;

		public MetaweblogBlog (MetaweblogUser parent, string blogid, string blogname) : base (parent) {
		    this.blogid = blogid;
		    this.blogname = blogname;
		}

		public override string shortName () {
		    // For example, blogname "Notes" and username "ann" give "Notes (ann)".
		    return blogname + " (" + parent.username + ")";
		}

		public override bool doPost (string subject, string body) {
		    // The constructor only accepts a MetaweblogUser parent, so this cast holds; posturl is
		    // read at post time, so setSubmitAddress takes effect here.
		    HttpWebRequest req = (HttpWebRequest) WebRequest.Create (((MetaweblogUser)parent).posturl);
		    req.Method = "POST";
		    req.ContentType = "text/xml";
		    
		    XmlTextWriter wr = new XmlTextWriter (req.GetRequestStream(), Encoding.UTF8);
                    wr.WriteStartDocument();
		    wr.WriteStartElement ("methodCall");
		    wr.WriteElementString ("methodName", "metaWeblog.newPost");
		    wr.WriteStartElement ("params");

		    wr.WriteStartElement ("param");
							    wr.WriteStartElement ("value");
							    wr.WriteElementString ("string", blogid);
							    wr.WriteEndElement();
		    wr.WriteEndElement();

		    wr.WriteStartElement ("param");
		    			    wr.WriteStartElement ("value");
							    wr.WriteElementString ("string", parent.username);
							    wr.WriteEndElement();
		    wr.WriteEndElement();
		    
		    wr.WriteStartElement ("param");
		    			    wr.WriteStartElement ("value");
							    wr.WriteElementString ("string", parent.password);
							    wr.WriteEndElement();
		    wr.WriteEndElement();

		    wr.WriteStartElement ("param");
		    wr.WriteStartElement ("value");
			wr.WriteStartElement ("struct");

			// Sends an empty categories array.
			wr.WriteStartElement ("member");
			wr.WriteElementString ("name", "categories");
			wr.WriteStartElement ("value");
			wr.WriteStartElement ("array");
			wr.WriteEndElement();
			wr.WriteEndElement();
			wr.WriteEndElement();

			wr.WriteStartElement ("member");
			wr.WriteElementString("name", "description");
			// Body and subject are written as bare value text with no type tag, which XML-RPC
			// reads as a string.
			wr.WriteElementString("value", body);
			wr.WriteEndElement();

			wr.WriteStartElement("member");
			wr.WriteElementString("name", "title");
			wr.WriteElementString("value", subject);
			wr.WriteEndElement();

			wr.WriteStartElement("member");
			wr.WriteElementString("name", "dateCreated");
			wr.WriteStartElement("value");
			    // Local time formatted as yyyyMMdd, then "T", then HH:mm:ss, with no time-zone
			    // offset.
			    wr.WriteElementString("dateTime.iso8601", DateTime.Now.ToString("yyyyMMdd") + "T" + DateTime.Now.ToString("HH:mm:ss"));
			wr.WriteEndElement();
			wr.WriteEndElement();
		    wr.WriteEndElement();
		    wr.WriteEndElement();
		    wr.WriteEndElement();

		    wr.WriteStartElement ("param");
		    wr.WriteStartElement ("value");
		    // The final parameter is the publish flag, set to true.
		    wr.WriteElementString ("boolean", "1");
		    wr.WriteEndElement();
		    wr.WriteEndElement();

		    wr.WriteEndElement();
		    wr.WriteEndElement();
		    wr.WriteEndDocument();

		    wr.Close();

		    HttpWebResponse resp = (HttpWebResponse) req.GetResponse();
		    StreamReader sr = new StreamReader (resp.GetResponseStream());
                    string xml = sr.ReadToEnd();
                    sr.Close();

                    Console.WriteLine (xml);
                    // The reply is not parsed; any occurrence of the substring "fault" in the raw
                    // text counts as failure.
                    return !(xml.IndexOf ("fault") >= 0);
		}

                                
	}
}
