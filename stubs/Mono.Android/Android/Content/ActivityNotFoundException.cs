// Stand-in of Android's android.content.ActivityNotFoundException: thrown when no activity matches an intent.
namespace Android.Content
{
	public partial class ActivityNotFoundException : Java.Lang.RuntimeException
	{
		public ActivityNotFoundException() { }

		public ActivityNotFoundException(string message) : base(message) { }
	}
}
