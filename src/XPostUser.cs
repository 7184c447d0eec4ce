/*
 * Holds the set of blog accounts plus two posting options, and stores them in one XML file. save
 * writes an <xpostuser> root holding an <options> block followed by each account's own <user>
 * fragment; load walks the same file, passing <options> to parseOptions and sending each <type>
 * value to the matching account class's xmlDeserialize. getBlogs flattens every account's blogs
 * into one list, and refreshBlogs re-runs each account's authentication.
 */
using System;
using System.IO;
using System.Web;
using System.Collections;
using System.Xml;

namespace XPost
{
	public class XPostUser
	{
		/// <summary>
		/// Every use casts the elements to BlogUser, so anything else added here fails at the cast.
		/// </summary>
		public ArrayList blogUsers;
		public bool showFooter = true;
		public bool replaceNewlines;

		public XPostUser()
		{
			blogUsers = new ArrayList();
		}

		public ArrayList getBlogs()
		{
			ArrayList al = new ArrayList();
			
			for (int i = 0; i < blogUsers.Count; i++)
			{
				ArrayList userBlogs = ((BlogUser)blogUsers[i]).getBlogs();
				// An account that returns null adds nothing rather than stopping the scan.
				if (userBlogs == null)
					continue;
				al.AddRange(userBlogs);
			}
			
			return al;
		}

		public void refreshBlogs()
		{
			for (int i = 0; i < blogUsers.Count; i++)
			{
				((BlogUser)blogUsers[i]).authenticate();
			}
		}
		
		public void save(string filename)
		{
			string temp = "";
			FileStream fs = File.Create(filename);
			StreamWriter sw = new StreamWriter(fs);

			sw.Write("<xpostuser>");

			sw.Write("<options>");
			sw.Write("<convertnewlines>");
			sw.Write(replaceNewlines ? "true" : "false");
			sw.Write("</convertnewlines>");
			sw.Write("<writefooter>");
			sw.Write(showFooter ? "true" : "false");
			sw.Write("</writefooter>");
			sw.Write("</options>");
			
			foreach (BlogUser bu in blogUsers)
			{
				temp = bu.xmlSerialize();

				// A null fragment is left out, so that account is not saved.
				if (temp != null)
					sw.Write(temp);
			}

			sw.Write("</xpostuser>");
			
			// Closing the writer flushes its buffered text to the file.
			sw.Close();
			fs.Close();
		}
		
		public static void parseOptions(XPostUser xpu, XmlTextReader xtr)
		{	
			// For each option start tag, the inner loop reads until a node with a non-empty Value
			// (the text) or that option's end tag; trimmed "true" in any case gives true, while
			// any other text or an empty element gives false.
			while (!(xtr.LocalName.Equals("options") && xtr.NodeType == XmlNodeType.EndElement))
			{
				if (xtr.LocalName.Equals("convertnewlines") && xtr.NodeType != XmlNodeType.EndElement)
				{
					while (xtr.Value.Equals("") && !(xtr.LocalName.Equals("convertnewlines") && xtr.NodeType == XmlNodeType.EndElement))
						xtr.Read();
					

					xpu.replaceNewlines = xtr.Value.Trim().ToLower().Equals("true");
				}
				
				if (xtr.LocalName.Equals("writefooter") && xtr.NodeType != XmlNodeType.EndElement)
				{
					while (xtr.Value.Equals("") && !(xtr.LocalName.Equals("writefooter") && xtr.NodeType == XmlNodeType.EndElement))
						xtr.Read();
					
					xpu.showFooter = xtr.Value.Trim().ToLower().Equals("true");
				}
				
				xtr.Read();
			}
		}

		public static XPostUser load(string filename)
		{
			Console.WriteLine("Loading file: " + filename);
			FileStream fs = File.OpenRead(filename);
			XmlTextReader xtr = new XmlTextReader(fs);

			XPostUser xu = new XPostUser();
			
			try
			{
				do
				{
					if (xtr.LocalName.Equals("options"))
					{
						parseOptions(xu, xtr);
					}
				
					// The Read moves onto the text node so Value holds the type name; each
					// xmlDeserialize then continues from that position up to </user>.
					if (xtr.LocalName.ToLower().Equals("type")) {
						xtr.Read();
					
						BlogUser bu = null;
						try
						{
							// An unknown type leaves bu null; an exception from a deserializer is
							// printed and that account is skipped while loading continues with the
							// next node.
							switch (xtr.Value.ToLower())
							{
								case "livejournal":
				    					bu = LivejournalUser.xmlDeserialize(xtr);
				    					break;
					    			case "xanga":
				    					bu = XangaUser.xmlDeserialize(xtr);
				    					break;
				    				case "blogger":
								bu = BloggerUser.xmlDeserialize(xtr);
								break;
								case "metaweblog":
								bu = MetaweblogUser.xmlDeserialize(xtr);
								break;
								case "wordpress":
								bu = WordpressUser.xmlDeserialize(xtr);
								break;
								case "myspace":
								bu = MyspaceUser.xmlDeserialize(xtr);
								break;
								case "livespaces":
			    					bu = LivespacesUser.xmlDeserialize(xtr);
			    					break;
							}
						}
						catch (Exception e)
						{
							Console.WriteLine (e.ToString ());
						}
					
						if (bu != null)
							xu.blogUsers.Add(bu);
						else
							Console.WriteLine("Omg it failed to load properly");
					}
				}
				while (xtr.Read());
			}
			finally
			{
				// Runs even when reading throws, and the exception still leaves load.
				xtr.Close();
				fs.Close();
			}

			return xu;
		}
	}
}
