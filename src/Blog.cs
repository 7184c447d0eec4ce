/*
 * Abstract base for one blog that can be posted to: subclasses supply a display name and the
 * posting routine, and the icon file is read through the owning account, so parent must be set
 * before imageFilename is used.
 */
namespace XPost
{
	public abstract class Blog
	{
		protected BlogUser parent;
		
		public Blog (BlogUser parent)
		{
			this.parent = parent;
		}
		
		protected Blog ()
		{
		}
		
		public abstract string shortName ();
		
		public abstract bool doPost (string subject, string body);
		
		public string imageFilename
		{
			get {return parent.imageFilename;}
		}
	}
}
