/*
 * Adapts the Metaweblog-based account to WordPress by turning the address the user types into an
 * xmlrpc.php endpoint, and by saving and loading its credentials as a <user> XML fragment tagged
 * Wordpress. xmlDeserialize expects a reader already inside a <user> element and consumes it up to
 * the closing tag, then builds the account and calls authenticate on it.
 */
using System;
using System.Xml;
using System.Web;

namespace XPost
{
    public class WordpressUser : MetaweblogUser
    {
        public WordpressUser(string username, string password, string posturl)
        : base(username, password, posturl)
        {
            imageFilename = "wordpress.jpg";
        }

        public override void setSubmitAddress(string s)
        {
            // The cases are tried in order, so "blog/index.php" (matched case-insensitively)
            // becomes "blog/xmlrpc.php" before the general ".php" case could keep it unchanged;
            // "blog/" gets "xmlrpc.php" appended, "blog/xmlrpc.php" is kept, and "blog" becomes
            // "blog/xmlrpc.php".
            if (s.ToLower().EndsWith("index.php"))
            {
                posturl = s.Substring(0, s.LastIndexOf("/") + 1) + "xmlrpc.php";
            }
            else if (s.EndsWith("/"))
            {
                posturl = s + "xmlrpc.php";
            }
            else if (s.EndsWith(".php"))
            {
                posturl = s;
            }
            else
            {
                posturl = s + "/xmlrpc.php";
            }
        }

        public override string xmlSerialize()
        {	
	    // SecurityElement.Escape replaces XML special characters, so values containing < or & read
	    // back intact through XmlTextReader.
	    return "<user>" +
		    "<type>Wordpress</type>" +
		    "<username>" + System.Security.SecurityElement.Escape(username) + "</username>" +
		    "<password>" + System.Security.SecurityElement.Escape(password) + "</password>" +
		    "<posturl>" + System.Security.SecurityElement.Escape(posturl) + "</posturl>" + 
		    "</user>";
        }

        public override string blogTypeName()
        {
            return "Wordpress";
        }

        public static WordpressUser xmlDeserialize(XmlTextReader xtr)
        {
            Console.WriteLine("Loading Wordpress User");
			
            string uname = "";
            string pw = "";
            string posturl = "";

            // Stops at </user>; each recognized start tag does one Read to land on its text node,
            // and an empty element such as <password></password> lands on the end tag, whose Value
            // is "".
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
                else if (xtr.LocalName.Equals("posturl") && xtr.NodeType == XmlNodeType.Element)
                {
                    xtr.Read();
                    posturl = xtr.Value;
                }
		else
                {
                    xtr.Read();
                    continue;
                }
            }

            // A missing username or address rejects the entry, but an empty password is allowed.
            if (uname.Equals("") || posturl.Equals(""))
                return null;
		
            WordpressUser bu = new WordpressUser(uname, pw, posturl);
			
            // The result of authenticate is not checked, and nothing here catches an exception it
            // throws.
            bu.authenticate();
			
            return bu;
        }
    }
}
