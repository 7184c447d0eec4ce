/*
 * The single blog of a MySpace account; doPost returns false without sending anything, so every
 * post to it reports failure.
 */
namespace XPost {
	public class MyspaceBlog : Blog {

		public MyspaceBlog (MyspaceUser parent) : base (parent) {
		}

		public override bool doPost (string subject, string body) {
                    return false;
		}

                public override string shortName() {
                    return "MySpace (" + parent.username + ")";
                }
		 
	}
}
