// Stand-in of Android's android.os.IBinder and Binder: window tokens are plain objects.
namespace Android.OS
{
	public partial interface IBinder
	{
	}

	public partial class Binder : Java.Lang.Object, IBinder
	{
	}
}
