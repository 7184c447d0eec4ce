/*
 * Logs in to MySpace by submitting the web login form. getToken fetches the home page into a
 * shared cookie container and extracts the MyToken value. authenticate posts the email, password
 * and login-button fields, with the cookies and token, and treats a reply page containing "My Blog
 * URL" as success. getToken creates the cookie container, so it must run before the login request.
 * The blog list always holds one MyspaceBlog once a response arrives.
 */
using System;
using System.Net;
using System.IO;
using System.Xml;
using System.Collections;
using System.Web;

namespace XPost {

	public class MyspaceUser : BlogUser {

		private const string authaddr = "http://login.myspace.com/index.cfm?login.process";

		/// <summary>
		/// Shared by the token request and the login request, so cookies set by the first are sent
		/// with the second; null until getToken runs.
		/// </summary>
		public CookieContainer cookies;

		private ArrayList blogs;

		public MyspaceUser (string username, string password) : base (username, password) {
                    imageFilename = "myspace.jpg";
		}

		public override void setUserInfo (string username, string password) {
		    this.username = username;
		    this.password = password;
		}

		public override ArrayList getBlogs () {
		    return blogs;
		}

                public override string blogTypeName() {
                    return "MySpace";
                }

		public override bool authenticate() {
                    string authurl = authaddr;
                    string token = getToken("http://www.myspace.com");
                    authurl += "&MyToken=" + HttpUtility.UrlEncode(token);

                    Console.WriteLine ("Connecting to: " + authurl);
		
		    HttpWebRequest req = (HttpWebRequest) WebRequest.Create (authurl);
		    req.AllowAutoRedirect = true;
		    req.Method = "POST";
                    req.UserAgent =
		    "Mozilla/5.0 (Windows; U; Windows NT 5.1; en-US; rv:1.8.1.1) Gecko/20061204 " +
		    "Firefox/2.0.0.1";
		    req.Accept =
		    "text/xml,application/xml,application/xhtml+xml,text/html;" +
		    "q=0.9,text/plain;q=0.8,image/png,*/*;q=0.5";
		    req.KeepAlive = true;
		    req.Referer = "http://www.myspace.com";
		    // Reuses the cookies that getToken just collected.
		    req.CookieContainer = cookies;
                    req.ContentType="application/x-www-form-urlencoded";

		    StreamWriter wr = new StreamWriter (req.GetRequestStream());
		    // buildPair URL-encodes both name and value; the button coordinate fields below are
		    // already percent-encoded and are written as they are.
		    wr.Write (Util.buildPair ("email", username) + "&");
		    wr.Write (Util.buildPair ("password", password) + "&");
                    wr.Write ("ctl00%24Main%24SplashDisplay%24login%24loginbutton.x=0&" +
                               "ctl00%24Main%24SplashDisplay%24login%24loginbutton.y=0");
		    wr.Close();
		    
		    HttpWebResponse resp = (HttpWebResponse) req.GetResponse();
		    StreamReader rd = new StreamReader (resp.GetResponseStream());
		    // The blog list is set before the page is checked, so it holds one MyspaceBlog even
		    // when login fails.
		    blogs = new ArrayList();
		    blogs.Add (new MyspaceBlog (this));

                    string page = rd.ReadToEnd();
                    resp.Close();
                    Console.WriteLine (page);

                    // Success rests only on the text "My Blog URL" appearing in the returned page.
                    return page.IndexOf ("My Blog URL") >= 0;
		}

                public string getToken (string url) {
                    if (cookies==null) {
                        cookies = new CookieContainer();
                    }

                    HttpWebRequest req = (HttpWebRequest) WebRequest.Create(url);
                    req.Method = "GET";
                    req.CookieContainer = cookies;

                    HttpWebResponse resp = (HttpWebResponse) req.GetResponse();
                    StreamReader srm = new StreamReader (resp.GetResponseStream());
                    string ans = srm.ReadToEnd();
                    resp.Close();

                    // For example, a page containing MyToken=abc123" gives "abc123": 8 skips the 8
                    // characters of "MyToken=", and the substring runs to the next double quote.
                    int tokindex = ans.IndexOf ("MyToken=");
                    if (tokindex < 0)   return null;
                    tokindex += 8;
                    ans = ans.Substring (tokindex, ans.IndexOf ("\"", tokindex) - tokindex);
                    Console.WriteLine ("My Token = " + ans);
                    return ans;
                }

		public override string xmlSerialize () {
		    return "<user><type>Myspace</type><username>" + System.Security.SecurityElement.Escape (username) + "</username>" +
			   "<password>" + System.Security.SecurityElement.Escape (password) + "</password></user>";
		}
		
                /// <summary>
                /// Reads the username and password up to the closing user tag, returns null without
                /// a username, and otherwise authenticates before returning.
                /// </summary>
                public static MyspaceUser xmlDeserialize (XmlTextReader xtr) {

		    System.Console.WriteLine ("Loading Myspace User");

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
		    MyspaceUser ans = new MyspaceUser (username, password);
		    ans.authenticate();
		    return ans;
		}
	}	
}
