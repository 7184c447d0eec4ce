/*
 * Static helpers, with a private constructor so Util is never instantiated. They URL-encode form
 * fields and apply the user's newline and footer options to a post body. They also give the
 * save-file path, creating its folder if needed.
 */
using System;
using System.Web;

namespace XPost {
	public class Util {

		private Util() { }

		/* For encoding starts of GET or POST parameters */
		public static string buildPair (string name, string value) {
		    return HttpUtility.UrlEncode (name) + "=" + HttpUtility.UrlEncode (value);
		}

                /// <summary>
                /// Appends inter after every character and trims the ends: "abc" with " " gives "a
                /// b c", but "ab" with "-" gives "a-b-" because Trim only removes whitespace.
                /// </summary>
                public static string intersperse (string basestring, string inter) {
                    string ans = "";
                    for (int i=0; i<basestring.Length;i++) {
                        ans += basestring[i];
                        ans += inter;
                    }

                    return ans.Trim();
                }

                public static string getFooter() {
                    return "<br /><br />Published by <a href='http://xpost.example'>XPost</a>";
                }

                public static string getPostBody (XPostUser xpu, string basebody) {
                    if (xpu.replaceNewlines) {
			// Only "\n" is replaced, so "\r\n" becomes "\r<br />".
			basebody = basebody.Replace ("\n", "<br />");
                    }
                    if (xpu.showFooter) {
			// The footer is added after newline conversion, so the two options are independent.
			basebody += getFooter();
                    }
                    return basebody;
                }

                public static string getSaveLoadFile() {
                    string saveLoadFile = System.IO.Path.Combine (Environment.GetFolderPath (Environment.SpecialFolder.Personal), ".xpost");
                    // CreateDirectory does nothing if the folder exists; it ensures a later save
                    // can write the file.
                    System.IO.Directory.CreateDirectory (saveLoadFile);
                    saveLoadFile = System.IO.Path.Combine (saveLoadFile, "userinfo.xml");
                    return saveLoadFile;
                }
	}
}
