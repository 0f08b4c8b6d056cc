// Stand-in of Android's android.os.Environment and android.os.Build: storage folders inside the host's data folder and a fixed device identity.
using Android.App;

namespace Android.OS
{
	public partial class Environment : Java.Lang.Object
	{
		public const string MediaMounted = "mounted";

		public static readonly string DirectoryDownloads = "Download";
		public static readonly string DirectoryDocuments = "Documents";
		public static readonly string DirectoryPictures = "Pictures";
		public static readonly string DirectoryDcim = "DCIM";

		public static Java.IO.File ExternalStorageDirectory => Host.DataFolder("external");

		public static Java.IO.File DataDirectory => Host.DataFolder("data");

		public static Java.IO.File DownloadCacheDirectory => Host.DataFolder("cache");

		/// <summary>
		/// Always mounted; Android reports the storage's current state, such as unmounted or
		/// removed.
		/// </summary>
		public static string ExternalStorageState => MediaMounted;

		public static Java.IO.File GetExternalStoragePublicDirectory(string type) => Host.DataFolder("external/" + type);
	}

	public static partial class Build
	{
		public static readonly string Board = "host";
		public static readonly string Brand = "stand-in";
		public static readonly string Device = "host";
		public static readonly string Display = "host";
		public static readonly string Host = "localhost";
		public static readonly string Manufacturer = "Stand-in";
		public static readonly string Model = "Host Device";
		public static readonly string Product = "host";
		public static readonly string Serial = "unknown";

		public static partial class VERSION
		{
			public static readonly string Codename = "REL";
			public static readonly string Incremental = "1";
			public static readonly string Release = "9";
			public static readonly string Sdk = "28";
			/// <summary>
			/// Fixed at P with release 9 and SDK 28, so every version check takes the API 28
			/// branch; Android reports the device's own level.
			/// </summary>
			public static readonly BuildVersionCodes SdkInt = BuildVersionCodes.P;
		}

		public static partial class VERSION_CODES
		{
			public const int Lollipop = 21;
			public const int M = 23;
			public const int N = 24;
			public const int O = 26;
			public const int P = 28;
		}
	}

	public enum BuildVersionCodes
	{
		Lollipop = 21,
		LollipopMr1 = 22,
		M = 23,
		N = 24,
		NMr1 = 25,
		O = 26,
		OMr1 = 27,
		P = 28,
		Q = 29,
		R = 30,
		S = 31
	}
}
