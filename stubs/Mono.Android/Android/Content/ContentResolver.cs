// Stand-in of Android's android.content.ContentResolver: content:// and file:// uris of the host are files in the data folder.
using System.IO;

namespace Android.Content
{
	public partial class ContentResolver : Java.Lang.Object
	{
		internal static readonly ContentResolver Instance = new ContentResolver();

		public Stream OpenInputStream(Android.Net.Uri uri) => File.OpenRead(uri.Path);

		public Stream OpenOutputStream(Android.Net.Uri uri) => File.Create(uri.Path);
	}
}
