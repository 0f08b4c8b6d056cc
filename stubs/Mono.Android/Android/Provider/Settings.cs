// Stand-in of Android's android.provider.Settings: system settings actions and the device's secure settings.
using Android.Content;

namespace Android.Provider
{
	public partial class Settings : Java.Lang.Object
	{
		public const string ActionBluetoothSettings = "android.settings.BLUETOOTH_SETTINGS";
		public const string ActionSettings = "android.settings.SETTINGS";
		public const string ActionWifiSettings = "android.settings.WIFI_SETTINGS";

		public partial class Secure : Java.Lang.Object
		{
			public const string AndroidId = "android_id";

			public static string GetString(ContentResolver resolver, string name)
			{
				// Every name but android_id gives null here; Android looks each name up in the
				// secure settings.
				if (name != AndroidId)
					return null;
				var prefs = SharedPreferences.Open("device_settings");
				var id = prefs.GetString(AndroidId, null);
				if (id == null)
				{
					id = System.Guid.NewGuid().ToString("N").Substring(0, 16);
					prefs.Edit().PutString(AndroidId, id).Commit();
				}
				return id;
			}
		}
	}
}
