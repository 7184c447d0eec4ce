/*
 * Specializes MetaweblogUser for one fixed storage-service endpoint, with its own icon and type
 * name; blog discovery and posting come entirely from the base class. Because the constructor
 * supplies the URL, xmlSerialize leaves posturl out. xmlDeserialize therefore needs only the
 * username and password.
 */
using System;
using System.Xml;
using System.Security.Cryptography;

namespace XPost {
	public class LivespacesUser : MetaweblogUser {

		public const string rpcurl = "https://storage.msn.com/storageservice/MetaWeblog.rpc";

		public LivespacesUser (string username, string password) :
			base (username, password, rpcurl) {
                        imageFilename = "livespaces.jpg";
                }

		public override string xmlSerialize () {
		    return "<user><type>Livespaces</type>" +
			   "<username>" + System.Security.SecurityElement.Escape (username) + "</username>" +
			   "<password>" + System.Security.SecurityElement.Escape (password) + "</password></user>";
		}

                public override string blogTypeName() {
                    return "Livespaces";
                }
            
                /// <summary>
                /// The new modifier hides MetaweblogUser.xmlDeserialize, so callers must call it
                /// through this type to get a LivespacesUser back.
                /// </summary>
                public static new LivespacesUser xmlDeserialize (XmlTextReader xtr) {

		    System.Console.WriteLine ("Loading Livespaces User");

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

		    // An empty username means no user; the authenticate result is ignored, so the caller
		    // still gets a user whose blog list may be empty.
		    if (username.Equals ("")) return null;
		    LivespacesUser ans = new LivespacesUser (username, password);
		    ans.authenticate();
		    return ans;
		}
	}
}
