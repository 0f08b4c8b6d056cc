/*
 * Scanner kinds with fixed integer codes, plus the same codes exposed as int constants.
 */
namespace DrameTia
{
	public enum ScannerToUse
	{
		SocketMobile = 0,
		EMDK = 1,
		ZebraSPP = 2,
		DatawedgeHoneywell = 3
	}

	public static class ScannerType
	{
		/// <summary>
		/// Each constant is the int value of the matching ScannerToUse member.
		/// </summary>
		public const int FromApplicationSocketMobile = (int)ScannerToUse.SocketMobile;
		public const int FromApplicationEMDK = (int)ScannerToUse.EMDK;
		public const int FromApplicationZebra = (int)ScannerToUse.ZebraSPP;
		public const int FromApplicationHoneywell = (int)ScannerToUse.DatawedgeHoneywell;
	}
}
