// Stand-in of Android's android.content.pm package: the package manager answering from the app's manifest, and the manifest enums.
using System;
using Android.App;

namespace Android.Content.PM
{
	public partial class PackageManager : Java.Lang.Object
	{
		internal static readonly PackageManager Instance = new PackageManager();

		public const int GetActivities = 1;
		public const int GetMetaData = 128;

		/// <summary>
		/// Only the host's own package is found here, while Android also finds other installed
		/// packages.
		/// </summary>
		public PackageInfo GetPackageInfo(string packageName, PackageInfoFlags flags)
		{
			if (packageName != Host.PackageName)
				throw new NameNotFoundException(packageName);
			var info = new PackageInfo { PackageName = packageName };
			info.VersionName = AppManifest.Attribute("manifest", "android:versionName") ?? "1.0";
			int.TryParse(AppManifest.Attribute("manifest", "android:versionCode"), out int code);
			info.VersionCode = code == 0 ? 1 : code;
			info.LongVersionCode = info.VersionCode;
			return info;
		}

		public PackageInfo GetPackageInfo(string packageName, int flags) => GetPackageInfo(packageName, (PackageInfoFlags)flags);

		/// <summary>
		/// Always false here, while Android answers true for features the device has.
		/// </summary>
		public bool HasSystemFeature(string name) => false;

		/// <summary>
		/// Always null here, while Android returns the package's launcher intent when it has one.
		/// </summary>
		public Intent GetLaunchIntentForPackage(string packageName) => null;

		public partial class NameNotFoundException : Java.Lang.Exception
		{
			public NameNotFoundException() { }

			public NameNotFoundException(string name) : base(name) { }
		}
	}

	public partial class PackageInfo : Java.Lang.Object
	{
		public string PackageName { get; set; }

		public string VersionName { get; set; }

		public int VersionCode { get; set; }

		public long LongVersionCode { get; set; }
	}

	[Flags]
	public enum PackageInfoFlags
	{
		Activities = 1,
		MetaData = 128
	}

	public enum Permission
	{
		Denied = -1,
		Granted = 0
	}

	public enum LaunchMode
	{
		Multiple = 0,
		SingleTop = 1,
		Singletop = 1,
		SingleTask = 2,
		SingleInstance = 3
	}

	public enum ScreenOrientation
	{
		Unspecified = -1,
		Landscape = 0,
		Portrait = 1,
		User = 2,
		Behind = 3,
		Sensor = 4,
		Nosensor = 5,
		SensorLandscape = 6,
		SensorPortrait = 7,
		ReverseLandscape = 8,
		ReversePortrait = 9,
		FullSensor = 10,
		Locked = 14
	}

	[Flags]
	public enum ConfigChanges
	{
		Mcc = 1,
		Mnc = 2,
		Locale = 4,
		Touchscreen = 8,
		Keyboard = 16,
		KeyboardHidden = 32,
		Navigation = 64,
		Orientation = 128,
		ScreenLayout = 256,
		UiMode = 512,
		ScreenSize = 1024,
		SmallestScreenSize = 2048,
		Density = 4096,
		LayoutDirection = 8192,
		FontScale = 1073741824
	}
}
