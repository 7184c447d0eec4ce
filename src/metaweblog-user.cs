/*
 * An account on a MetaWeblog-compatible server at posturl. authenticate checks that the URL
 * parses, calls blogger.getUsersBlogs with the app key "XPost" and the credentials, and pairs each
 * blogid with its blogName to build MetaweblogBlog entries. A login succeeds only if at least one
 * blog is found. posturl is public and setSubmitAddress replaces it. Serialization stores the URL,
 * and deserialization refuses a user without one.
 */
using System;
using System.Xml;
using System.Net;
using System.IO;
using System.Text;
using System.Collections;

namespace XPost {

	public class MetaweblogUser : BlogUser {

	    /// <summary>
	    /// Null until authenticate reaches the reply parsing; an earlier failure leaves the
	    /// previous list in place.
	    /// </summary>
	    ArrayList blogs;
	    public string posturl;

	    public MetaweblogUser (string username, string password, string posturl) : base (username, password) {
		this.posturl = posturl;
                imageFilename = "metaweblog.png";
	    }

            public override void setSubmitAddress (string s) {
                // Takes effect on the next authenticate, and on posts, because MetaweblogBlog
                // reads posturl each time it posts.
                posturl = s;
            }

	    public override void setUserInfo (string username, string password) {
		this.username = username;
		this.password = password;
	    }

	    public override bool authenticate () {
		try {
		    // The Uri constructor throws on a malformed or relative string, so a bad address
		    // returns false before any request is made.
		    new Uri (posturl);
		} catch (System.Exception) {
                    return false;
                }

		HttpWebRequest req = (HttpWebRequest) WebRequest.Create(posturl);
		req.ContentType = "text/xml";
		req.Method = "POST";

		XmlTextWriter wtr = new XmlTextWriter (req.GetRequestStream(), System.Text.Encoding.UTF8);
                wtr.WriteStartDocument();
		wtr.WriteStartElement ("methodCall");
		wtr.WriteElementString ("methodName", "blogger.getUsersBlogs");
		wtr.WriteStartElement ("params");

	        wtr.WriteStartElement ("param");
		wtr.WriteStartElement ("value");
		wtr.WriteElementString ("string", "XPost");
		wtr.WriteEndElement();
		wtr.WriteEndElement();

		wtr.WriteStartElement ("param");
		wtr.WriteStartElement ("value");
		wtr.WriteElementString ("string", username);
		wtr.WriteEndElement();
		wtr.WriteEndElement();

		wtr.WriteStartElement ("param");
		wtr.WriteStartElement ("value");
		wtr.WriteElementString ("string", password);
		wtr.WriteEndElement();
		wtr.WriteEndElement();

		wtr.WriteEndElement();
		wtr.WriteEndElement();
                wtr.WriteEndDocument();
		wtr.Close();

                HttpWebResponse resp = null;
                try {
                    resp = (HttpWebResponse) req.GetResponse();
                } catch (WebException we) {
                    resp = (HttpWebResponse) we.Response;
                    if (resp == null) return false;
                    Console.WriteLine (resp.StatusCode);
                    Console.WriteLine (new StreamReader(resp.GetResponseStream()).ReadToEnd());
                    resp.Close();
                    return false;
                }
                XmlTextReader rtr = new XmlTextReader (resp.GetResponseStream());

                blogs = new ArrayList();
                string blogid = null, blogname = null;
                // A pair is added at the top of the next iteration after both values are known, so
                // it is stored before the closing struct check below clears them.
                do {
                    if (blogid != null && blogname != null) {
                        blogs.Add (new MetaweblogBlog (this, blogid, blogname));
                                blogid = null;
                        blogname = null;
                    }

                    // Clearing at each closing struct keeps a value from one blog from pairing
                    // with a value from the next.
                    if (rtr.LocalName.Equals("struct") && rtr.NodeType == XmlNodeType.EndElement) {
                        blogid = null;
                        blogname = null;
                    } else if (rtr.Value.ToLower().Equals ("blogid")) {
                        rtr.Read();
                        while (rtr.Value.Trim().Equals ("") && !(rtr.LocalName.Equals("value") && rtr.NodeType == XmlNodeType.EndElement)) rtr.Read();
                        if (!rtr.Value.Equals("")) blogid = rtr.Value;
                    } else if (rtr.Value.ToLower().Trim().Equals ("blogname")) {
                        rtr.Read();
                        while (rtr.Value.Trim().Equals ("") && !(rtr.LocalName.Equals("value") && rtr.NodeType == XmlNodeType.EndElement)) rtr.Read();
                        if (!rtr.Value.Equals("")) blogname = rtr.Value;
                    }
                } while (rtr.Read());
                resp.Close();
		
                // A successful call that lists no blogs still counts as failure.
                return blogs.Count>0;
	    }

	    public override ArrayList getBlogs() {
		return blogs;
	    }
            
            public override string xmlSerialize () {
                return "<user><type>Metaweblog</type>" +
                       "<username>" + System.Security.SecurityElement.Escape (username) + "</username>" +
                       "<password>" + System.Security.SecurityElement.Escape (password) + "</password>" +
                       "<posturl>" + System.Security.SecurityElement.Escape (posturl) + "</posturl></user>";
            }

            public override string blogTypeName() {
                return "Metaweblog";
            }

            /// <summary>
            /// Returns null if either the username or posturl is missing; otherwise it
            /// authenticates over the network and returns the user whatever the outcome.
            /// </summary>
            public static MetaweblogUser xmlDeserialize (XmlTextReader xtr) {

                System.Console.WriteLine ("Loading Metaweblog User");

                string username = "";
                string password = "";
                string posturl = "";
                while (!(xtr.LocalName=="user" && xtr.NodeType==XmlNodeType.EndElement)) {
                    if (xtr.LocalName == "username" && xtr.NodeType == XmlNodeType.Element) {
                        xtr.Read();
                        username = xtr.Value;
                    } else if (xtr.LocalName == "password" && xtr.NodeType == XmlNodeType.Element) {
                        xtr.Read();
                        password = xtr.Value; 
                    } else if (xtr.LocalName == "posturl" && xtr.NodeType == XmlNodeType.Element) {
                        xtr.Read();
                        posturl = xtr.Value;
                    } else {
                        xtr.Read();
                    }
                }

                if (username.Equals ("") || posturl.Equals (""))   return null;
                MetaweblogUser ans = new MetaweblogUser (username, password, posturl);
                ans.authenticate();
                return ans;
            }
	}
}
