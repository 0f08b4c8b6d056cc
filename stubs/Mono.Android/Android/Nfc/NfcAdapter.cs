// Stand-in of Android's android.nfc.NfcAdapter: the host device has no NFC hardware.
using Android.Content;

namespace Android.Nfc
{
	public partial class NfcAdapter : Java.Lang.Object
	{
		public static NfcAdapter GetDefaultAdapter(Context context) => null;
	}
}
