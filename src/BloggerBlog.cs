/*
 * Posts a new entry to one Blogger blog by sending an Atom entry to that blog's posts feed, using
 * the token the owning BloggerUser got at login. A post counts as sent only when the server
 * answers 201 Created.
 */
using System;
using System.Net;

namespace XPost
{
	public class BloggerBlog : Blog
	{
		string posturl;
		string name;
		
		public BloggerBlog (BloggerUser parent, string posturl, string name) : 
				base (parent)
		{
			this.posturl = posturl;
			this.name = name;
		}
		
		override public bool doPost (string subject, string body)
		{
			HttpWebRequest request = (HttpWebRequest) HttpWebRequest.Create (posturl);
			
			request.Method = "POST";
			request.AllowAutoRedirect = true;
			request.ContentType = "application/atom+xml";
			// authString is empty until the parent has authenticated, and then the header carries
			// no token.
			request.Headers.Add ("Authorization", "GoogleLogin auth="+((BloggerUser) parent).authString);
			
			System.IO.StreamWriter sw = new System.IO.StreamWriter (request.GetRequestStream());
			sw.Write (buildPost (subject, body));
			sw.Close ();
			
			HttpWebResponse response;
			
			try
			{
				// An HTTP error status throws a WebException whose Response still holds the
				// status, so it is logged and checked below. When there is no reply at all the
				// response is null and the post fails.
				response = (HttpWebResponse) request.GetResponse();
			}
			catch (WebException we)
			{
				response = (HttpWebResponse) we.Response;
			}
			if (response == null)
				return false;
			
			System.Console.WriteLine (String.Concat ("Status Code: ", response.StatusCode));
			response.Close ();
			
			if (response.StatusCode == HttpStatusCode.Created)
			{
				return true;
			}
			return false;
		}
		
		override public string shortName ()
		{
			return String.Concat (name, " (", parent.username, ")");
		}
		
		string buildPost (string subject, string body)
		{
			string post = "<entry xmlns='http://www.w3.org/2005/Atom'>";
			// Each value is XML-escaped, so a subject such as a < b is sent as a &lt; b and cannot
			// break the entry.
			post = post + "<title type='text'>" + System.Security.SecurityElement.Escape (subject) + "</title>";
			post = post + "<content type='html'>" + System.Security.SecurityElement.Escape (body) + "</content>";
			post = post + "<author><name>" + System.Security.SecurityElement.Escape (((BloggerUser) parent).realname) + "</name>";
			// The login name is used as the author email.
			post = post + "<email>" + System.Security.SecurityElement.Escape (parent.username) + "</email></author></entry>";
			
			return post;
		}
	}
}
