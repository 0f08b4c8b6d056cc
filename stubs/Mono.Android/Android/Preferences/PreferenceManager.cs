// Stand-in of Android's android.preference.PreferenceManager: the app's default shared preferences file.
using Android.Content;

namespace Android.Preferences
{
	public partial class PreferenceManager : Java.Lang.Object
	{
		public static ISharedPreferences GetDefaultSharedPreferences(Context context)
		{
			return context.GetSharedPreferences(context.PackageName + "_preferences", FileCreationMode.Private);
		}
	}
}
