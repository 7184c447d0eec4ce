/*
 * Abstract base for one blog account: it holds the credentials and the icon file name, and leaves
 * authentication, blog listing and XML serialization to each service's subclass.
 */
using System.Xml;
using System.Collections;

namespace XPost
{
	public abstract class BlogUser
	{
		protected bool enabled = true;
		public string username;
		public string password;
		public string imageFilename;
		
		public bool Enabled
		{
			get { return enabled; }
			// Turning it on re-runs authenticate, so Enabled ends true only if the credentials
			// pass; turning it off never contacts the service.
			set { if (!value)
			      {
				      enabled = false;
			      }
			      else
			      {
				      enabled = authenticate ();
			      }
			    }
		}
		
		public BlogUser(string username, string password)
		{
			this.username = username;
			this.password = password;
		}
		
		public abstract string blogTypeName ();
		
		public abstract ArrayList getBlogs ();
		
		public abstract bool authenticate ();
		
		public static BlogUser xmlDeserialize (XmlTextReader xtr)
		{
			return null;
		}
		
		public abstract void setUserInfo (string username, string password);
		
		public abstract string xmlSerialize ();
		
		/// <summary>
		/// Does nothing by default; accounts that need a submit URL override it.
		/// </summary>
		public virtual void setSubmitAddress (string s)
		{}		
	}
}
