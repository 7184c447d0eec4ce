// Stand-in for GtkHTML#'s renderer widget (Gtk.HTML), which no package
// registry here serves. It renders nothing: it shows the HTML it is given
// as plain text, with only the members that PostView calls.
using System.Text;

namespace Gtk
{
	public enum HTMLStreamStatus
	{
		Ok
	}

	public class HTMLStream
	{
		internal StringBuilder text = new StringBuilder ();

		public void Write (string s)
		{
			text.Append (s);
		}
	}

	public class HTML : TextView
	{
		public HTMLStream Begin ()
		{
			return new HTMLStream ();
		}

		public void End (HTMLStream stream, HTMLStreamStatus status)
		{
			Buffer.Text = stream.text.ToString ();
		}
	}
}
