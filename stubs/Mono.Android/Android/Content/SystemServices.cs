// Stand-in of Android's system service lookup (Context.getSystemService): one plain service object per name.
using System.Collections.Generic;
using Android.Views;
using Android.Views.InputMethods;

namespace Android.Content
{
	public partial class Context
	{
		public const string InputMethodService = "input_method";
		public const string WindowService = "window";
		public const string LayoutInflaterService = "layout_inflater";
		public const string TelephonyService = "phone";
		public const string ConnectivityService = "connectivity";
		public const string VibratorService = "vibrator";
		public const string AudioService = "audio";
		public const string LocationService = "location";
		public const string UsbService = "usb";
		public const string NfcService = "nfc";
		public const string BluetoothService = "bluetooth";
		public const string NotificationService = "notification";
		public const string ClipboardService = "clipboard";
		public const string PowerService = "power";
		public const string WifiService = "wifi";
		public const string DownloadService = "download";
		public const string ActivityService = "activity";
	}

	static partial class SystemServices
	{
		static readonly object gate = new object();
		static readonly Dictionary<string, object> services = new Dictionary<string, object>();

		internal static object Get(Context context, string name)
		{
			if (name == Context.LayoutInflaterService)
				return LayoutInflater.From(context);
			lock (gate)
			{
				if (services.TryGetValue(name, out var service))
					return service;
				service = Create(name);
				if (service != null)
					services[name] = service;
				return service;
			}
		}

		static object Create(string name)
		{
			switch (name)
			{
				case Context.InputMethodService:
					return new InputMethodManager();
				case Context.WindowService:
					return WindowManager.Instance;
				case Context.TelephonyService:
					return new Android.Telephony.TelephonyManager();
				case Context.LocationService:
					return new Android.Locations.LocationManager();
				case Context.UsbService:
					return new Android.Hardware.Usb.UsbManager();
				default:
					// Names without a case here, such as clipboard or notification, give null,
					// while Android returns a manager for each of its services.
					return null;
			}
		}
	}
}
