/*
 * Blogger account: authenticate logs in through Google ClientLogin, keeps the returned token, and
 * then reads the user's blog list feed to build one BloggerBlog per entry. Each BloggerBlog reads
 * the token when it posts, and getBlogs returns the blogs that were found. xmlSerialize and
 * xmlDeserialize store and restore the credentials, and loading logs in again so the blog list is
 * filled.
 */
using System;
using System.Xml;
using System.Collections;
using System.Net;

namespace XPost
{
	public class BloggerUser : BlogUser
	{
		/// <summary>
		/// Login token from the last successful authenticate; empty before that.
		/// </summary>
		string authstring = "";
		/// <summary>
		/// Null until populateBlogList has finished once; replaced as a whole on each successful
		/// login.
		/// </summary>
		ArrayList blogs;
		/// <summary>
		/// Taken from the feed's first author element and used as the author name in posts.
		/// </summary>
		public string realname = "";
		
		public const string authaddr = "https://www.google.com/accounts/ClientLogin";
		public const string bloglisturl = "https://www.blogger.com/feeds/default/blogs";
		
		public BloggerUser(string username, string password) : base(username, password)
		{	
			imageFilename = "blogger.jpg";
		}
		
		public string authString
		{
			get {return authstring;}
		}
		
		override public bool authenticate ()
		{
			HttpWebRequest request = (HttpWebRequest) HttpWebRequest.Create (authaddr);
			
			request.Method = "POST";
			request.AllowAutoRedirect = true;
			request.ContentType = "application/x-www-form-urlencoded";
			
			System.IO.StreamWriter sw = new System.IO.StreamWriter (request.GetRequestStream());
			
			// Form fields are joined with &; only the username and password are URL-encoded, as
			// they are the only values supplied by the user.
			sw.Write ("accountType=HOSTED_OR_GOOGLE");
			sw.Write ("&");
			sw.Write ("Email=");
			sw.Write (System.Web.HttpUtility.UrlEncode (username));
			sw.Write ("&");
			sw.Write ("Passwd=");
			sw.Write (System.Web.HttpUtility.UrlEncode (password));
			sw.Write ("&");
			sw.Write ("service=blogger");
			sw.Write ("&");
			sw.Write ("source=non-xpost-0.01");
			
			sw.Close ();
			
			HttpWebResponse response;
			
			try
			{
				response = (HttpWebResponse) request.GetResponse();
			}
			catch (WebException we)
			{
				response = (HttpWebResponse) we.Response;
			}
			if (response == null)
				return false;
			
			// Only a 200 reply counts as a login; any other status leaves authstring as it was and
			// returns false.
			if (response.StatusCode == HttpStatusCode.OK)
			{
				string line;
				
				System.IO.StreamReader sr = new System.IO.StreamReader (response.GetResponseStream());
				
				while ((line = sr.ReadLine().Trim()) != null)
				{
					if (line.StartsWith ("Auth="))
					{
						// Keeps everything after the first '=', so the line Auth=abc yields abc
						// even if the token itself contains '='.
						authstring = line.Substring (line.IndexOf ('=')+1);
						break;
					}
				}
				response.Close ();
				// The blog list is fetched only once a token is in hand, because the feed request
				// sends it.
				this.populateBlogList ();
				
				return true;
			}
			response.Close ();
			// auth fails
			return false;
		}
		
		private void populateBlogList ()
		{
			HttpWebRequest request = (HttpWebRequest) HttpWebRequest.Create (bloglisturl);
			
			request.Method = "GET";
			request.AllowAutoRedirect = true;
			request.Headers.Add ("Authorization", "GoogleLogin auth="+authstring);
			
			HttpWebResponse response;
			
			try
			{
				response = (HttpWebResponse) request.GetResponse();
			}
			catch (WebException we)
			{
				response = (HttpWebResponse) we.Response;
			}
			if (response == null)
				return;
			
			XmlTextReader xml = new XmlTextReader (response.GetResponseStream());
			
			ArrayList blogs = new ArrayList();
			
			bool inEntry = false;
			bool firstRun = true;
			
			string href = null; string name = null;
			
			// A do-while loop, so the reader's starting position is checked before the first Read;
			// each pass looks at one node.
			do
			{
				// A blog is stored at the top of the pass after the one where both its edit link
				// and its title were found, which comes before the entry's end tag clears them.
				if ((href != null) && (name != null))
				{
					blogs.Add (new BloggerBlog (this, href, name));
					href = null;
					name = null;
				}
				// firstRun limits this to the feed's own author, before the first entry; the inner
				// loop steps forward to the first node with text or to an end tag.
				if (firstRun && xml.LocalName.ToLower().Equals ("author") &&
				    (xml.NodeType == XmlNodeType.Element))
				{
					while (xml.Value.Equals ("") &&
					       (xml.NodeType != XmlNodeType.EndElement))
					{
						xml.Read ();
					}
					
					if (!(xml.Value.Equals ("")))
					{
						realname = xml.Value;
					}
				}
				else if (xml.LocalName.ToLower().Equals("entry") &&
				    xml.NodeType == XmlNodeType.Element)
				{
					inEntry = true;
					firstRun = false;
				}
				else if (xml.LocalName.ToLower().Equals("entry") &&
				         xml.NodeType == XmlNodeType.EndElement)
				{
					inEntry = false;
					href = null; name = null;
				}
				else if (inEntry && xml.LocalName.ToLower().Equals("link") &&
				         (href == null))
				{
					if ((xml.GetAttribute ("rel") != null) &&
					    (xml.GetAttribute ("href") != null) &&
					    xml.GetAttribute ("rel").ToLower().Equals ("edit"))
					{
						href = xml.GetAttribute ("href");
						// Only the last path segment of the edit link is kept and placed into the
						// posts feed path, so a link ending in /42 gives the posts feed for id 42.
						href = href.Substring (href.LastIndexOf('/')+1);
						href = "https://www.blogger.com/feeds/"+href+"/posts/default";
					}
				}
				else if (inEntry &&
				         xml.LocalName.ToLower().Equals("title") &&
				         (name == null))
				{
					// Skips whitespace-only nodes until the title text.
					while (xml.Value.Trim().Equals (""))
					{
						xml.Read ();
					}
					name = xml.Value;
				}
			}
			while (xml.Read());
			response.Close ();
			
			// The previous list is kept until the whole feed has been read.
			this.blogs = blogs;
		}
		
		override public string xmlSerialize ()
		{
			// Record layout that xmlDeserialize reads back; both values are escaped.
			return "<user><type>Blogger</type><username>"+System.Security.SecurityElement.Escape (username)+"</username><password>"+System.Security.SecurityElement.Escape (password)+"</password></user>";
		}
		
		override public void setUserInfo (string username, string password)
		{
			this.username = username;
			this.password = password;
		}
		
		override public ArrayList getBlogs ()
		{
			return blogs;
		}
		
		override public string blogTypeName ()
		{
			return "Blogger";
		}
		
		public static BloggerUser xmlDeserialize (XmlTextReader xtr)
		{
			System.Console.WriteLine ("Loading Blogger User");
			
			string name = ""; string pass = "";
			
			// Reads until the closing user tag. For username and password it steps once onto the
			// text node and takes its value, so an empty element yields an empty string.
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
			// A record without a username is dropped and returns null.
			if (name.Equals (""))
				return null;
			
			BloggerUser buser;
			buser = new BloggerUser (name, pass);
			
			// The result is ignored: the account is returned even if login fails, and a successful
			// login fills authstring and the blog list.
			buser.authenticate ();
			
			return buser;
		}
	}
}
