// Stand-in of Android's android.telephony.TelephonyManager: the host device has no phone radio.
namespace Android.Telephony
{
	public partial class TelephonyManager : Java.Lang.Object
	{
		public string Line1Number => null;

		public string NetworkOperatorName => "";

		public PhoneType PhoneType => PhoneType.None;
	}

	public enum PhoneType
	{
		None = 0,
		Gsm = 1,
		Cdma = 2,
		Sip = 3
	}
}
