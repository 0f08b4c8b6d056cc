// Stand-in of java.io.IOException.
namespace Java.IO
{
	public partial class IOException : Java.Lang.Exception
	{
		public IOException() { }

		public IOException(string message) : base(message) { }

		public IOException(string message, System.Exception cause) : base(message, cause) { }
	}
}
