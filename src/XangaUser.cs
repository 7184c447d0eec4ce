/*
 * Posts to Xanga by driving its web forms over HTTP with one shared cookie container. XangaUser
 * signs in by fetching the sign-in page's ASP.NET __VIEWSTATE, posting it back with the
 * credentials, and taking the numeric user id from the "u" cookie. XangaBlog.doPost starts a fresh
 * cookie container, signs in again, fetches the posting form's view state and submits the body
 * together with that user id. Accounts are saved with username and password only, and loading one
 * tries to sign in and enables it only if that succeeds.
 */
using System;
using System.Net;
using System.IO;
using System.Collections;
using System.Xml;
using System.Web;
using System.Text.RegularExpressions;

namespace XPost
{
	public class XangaBlog : Blog
	{
		public const string postaddr = "http://www.xanga.com/private/xtools/xtoolsclassic.aspx?plain=1";

		public XangaBlog(XangaUser xu)
			: base(xu)
		{
		}

		public override string shortName()
		{
			return "Xanga (" + parent.username + ")";
		}

		public override bool doPost(string subject, string body)
		{
			((XangaUser)parent).cookies = new CookieContainer();

			Console.WriteLine("Before reauth");
			((XangaUser)parent).authenticate();
			Console.WriteLine("After reauth");

			string viewState = ((XangaUser)parent).getViewState(postaddr);

			Console.WriteLine("Got viewstate");

			HttpWebRequest req = (HttpWebRequest)HttpWebRequest.Create(postaddr);

			req.CookieContainer = ((XangaUser)parent).cookies;

			req.Method = "POST";
			req.ContentType = "application/x-www-form-urlencoded";

			StreamWriter output = new StreamWriter(req.GetRequestStream());

			// Pairs are joined with "&" and the last has none; the subject parameter is never
			// sent, only the body.
			output.Write(Util.buildPair("__EVENTARGET", "") + "&");
			output.Write(Util.buildPair("__EVENTARGUMENT", "") + "&");
			output.Write(Util.buildPair("__VIEWSTATE", viewState) + "&");
			output.Write(Util.buildPair("txtPlainText", body) + "&");
			output.Write(Util.buildPair("txtProfImageName", "") + "&");
			output.Write(Util.buildPair("proftitle1", "") + "&");
			output.Write(Util.buildPair("proftitle2", "") + "&");
			output.Write(Util.buildPair("proftitle3", "") + "&");
			output.Write(Util.buildPair("xztitle", "") + "&");
			output.Write(Util.buildPair("xztitle2", "") + "&");
			output.Write(Util.buildPair("xzasin1", "") + "&");
			output.Write(Util.buildPair("radAccess", "1") + "&");
			output.Write(Util.buildPair("chkComments", "true") + "&");
			output.Write(Util.buildPair("btnSubmit", "Submit") + "&");
			output.Write(Util.buildPair("txtUserId",
				   ((XangaUser)parent).userid.ToString()) + "&");
			output.Write(Util.buildPair("xbgcolor", "") + "&");
			output.Write(Util.buildPair("xbordercolor", "") + "&");
			output.Write(Util.buildPair("xcontent", "<br>") + "&");
			output.Write(Util.buildPair("xcopypost", ""));

			output.Close();

			Console.WriteLine("Built request");

			// The response body is not read; doPost returns true whenever GetResponse does not
			// throw.
			req.GetResponse().Close();

			Console.WriteLine("Request done");

			return true;
		}
	}

	public class XangaUser : BlogUser
	{
		public const string authaddress = "http://www.xanga.com/signin.aspx";

		/// <summary>
		/// Null until getViewState first runs; shared by getViewState, authenticate and doPost so
		/// cookies set by one request go out with the next.
		/// </summary>
		public CookieContainer cookies;
		/// <summary>
		/// Stays 0 until authenticate finds a "u" cookie; int.Parse throws if that cookie's value
		/// is not a whole number.
		/// </summary>
		public int userid;

		public XangaUser(string username, string password)
			: base(username, password)
		{
			imageFilename = "xanga.jpg";
		}

		public override string blogTypeName()
		{
			return "Xanga";
		}

		public string getViewState(string url)
		{
			// Created here so cookies set on this GET are kept for the POST that follows.
			if (cookies == null)
			{
				cookies = new CookieContainer();
			}

			HttpWebRequest viewstatereq;
			viewstatereq = (HttpWebRequest)HttpWebRequest.Create(url);
			viewstatereq.CookieContainer = cookies;
			viewstatereq.Method = "GET";

			HttpWebResponse viewstateres = (HttpWebResponse)viewstatereq.GetResponse();

			StreamReader reader = new StreamReader(viewstateres.GetResponseStream());

			string responsestr = reader.ReadToEnd();
			viewstateres.Close();

			// The greedy (.*) runs to the last quote on the line, and the loop keeps only the last
			// match, or returns null if there is none. The substring starts two characters after
			// the first '=', skipping '="', and ends before the last quote, so a match of
			// __VIEWSTATE" value="abc" yields abc.
			Regex vs = new Regex("__VIEWSTATE\" value=\"(.*)\"");

			Match vsplace = vs.Match(responsestr);

			string viewState = null;

			while (vsplace.Success)
			{
				viewState = vsplace.Value.Substring(vsplace.Value.IndexOf('=') + 2, vsplace.Value.LastIndexOf('"') - (vsplace.Value.IndexOf('=') + 2));

				vsplace = vsplace.NextMatch();
			}

			return viewState;
		}

		public override bool authenticate()
		{
			String viewState = getViewState(authaddress);

			HttpWebRequest authPost;
			authPost = (HttpWebRequest)HttpWebRequest.Create(authaddress);
			authPost.Method = "POST";
			authPost.ContentType = "application/x-www-form-urlencoded";
			// Redirects are followed, so the response may be the final page, which is why success
			// is judged by status or final address.
			authPost.AllowAutoRedirect = true;
			authPost.Referer = "http://www.xanga.com/";

			authPost.CookieContainer = cookies;

			StreamWriter reqstream = new StreamWriter(authPost.GetRequestStream());

			reqstream.Write("__VIEWSTATE=" + HttpUtility.UrlEncode(viewState) + "&");
			reqstream.Write("txtSigninUsername=" + HttpUtility.UrlEncode(username));
			reqstream.Write("&");
			reqstream.Write("txtSigninPassword=" + HttpUtility.UrlEncode(password));
			reqstream.Write("&");
			reqstream.Write("btnSignin=" + HttpUtility.UrlEncode("Sign in"));

			reqstream.Close();

			HttpWebResponse response = (HttpWebResponse)authPost.GetResponse();

			// After the sign-in response, a "u" cookie in the container supplies the user id used
			// later as txtUserId.
			CookieCollection cs = cookies.GetCookies(new Uri("http://www.xanga.com"));

			for (int i = 0; i < cs.Count; i++)
			{
				if (cs[i].Name.Equals("u"))
				{
					userid = int.Parse(cs[i].Value);
				}
			}
			response.Close();

			// Success is either a 302 status or a final address equal to the dashboard page;
			// anything else logs the status and returns false.
			if (response.StatusCode == HttpStatusCode.Found || response.ResponseUri.ToString().Equals("http://dash.xanga.com/"))
			{
				return true;
			}
			else
			{
				Console.WriteLine("Wrong response code: " + response.StatusCode);
				return false;
			}
		}

		public override string xmlSerialize()
		{	
			return "<user>" +
				"<type>Xanga</type>" +
				"<username>" + System.Security.SecurityElement.Escape(username) + "</username>" +
				"<password>" + System.Security.SecurityElement.Escape(password) + "</password>" + 
				"</user>";
		}

		public override void setUserInfo(string username, string password)
		{
			// Only stores the new values; it neither signs in again nor changes enabled.
			this.username = username;
			this.password = password;
		}
	
		public override ArrayList getBlogs()
		{
			ArrayList al = new ArrayList();
		
			// A disabled account gives an empty list, not null.
			if (enabled)
				al.Add(new XangaBlog(this));
			
			return al;
		}

		public static XangaUser xmlDeserialize(XmlTextReader xtr)
		{
			Console.WriteLine("Loading Xanga User");
			
			string uname = "";
			string pw = "";

			while (!(xtr.LocalName.Equals("user") && xtr.NodeType == XmlNodeType.EndElement))
			{
				if (xtr.LocalName.Equals("username") && xtr.NodeType == XmlNodeType.Element)
				{
					xtr.Read();
					uname = xtr.Value;
				}
				else if (xtr.LocalName.Equals("password") && xtr.NodeType == XmlNodeType.Element)
				{
					xtr.Read();
					pw = xtr.Value;
				}
				else
				{
					xtr.Read();
					continue;
				}
			}
			
			if (uname.Equals(""))
				return null;
			
			XangaUser xu = new XangaUser(uname, pw);
			
			// A failed or throwing sign-in still returns the account, but disabled, so it is kept
			// in the list and offers no blogs.
			try
			{
				xu.enabled = xu.authenticate();
			}
			catch (Exception)
			{
				xu.enabled = false;
			}
			
			return xu;
		}
	}
}
