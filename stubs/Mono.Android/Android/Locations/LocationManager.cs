// Stand-in of Android's android.location.LocationManager: the host device has no location providers enabled.
namespace Android.Locations
{
	public partial class LocationManager : Java.Lang.Object
	{
		public const string GpsProvider = "gps";
		public const string NetworkProvider = "network";

		public bool IsProviderEnabled(string provider) => false;
	}
}
