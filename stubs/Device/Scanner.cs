// The device's scanner: hands a scanned code to the scanner SDK stand-in that the app's settings select.
using System;

namespace Device
{
	public static class Scanner
	{
		public const string QrPrefix = "qr:";

		public static Action<string> Deliver { get; set; } = DeliverToSelectedScanner;

		public static void Scan(string code)
		{
			if (Deliver == null)
				throw new InvalidOperationException("no scanner is connected");
			Deliver(code);
		}

		// A code read from a QR symbol: "qr:TEXT", or the app's key=value QR content; anything else is read as Code 128.
		public static bool IsQr(ref string code)
		{
			if (code.StartsWith(QrPrefix, StringComparison.OrdinalIgnoreCase))
			{
				code = code.Substring(QrPrefix.Length);
				return true;
			}
			return code.Contains("=");
		}

		static void DeliverToSelectedScanner(string code)
		{
			bool isQr = IsQr(ref code);
			switch ((DrameTia.ScannerToUse)DrameTia.Config.ScannerToUse)
			{
				case DrameTia.ScannerToUse.ZebraSPP:
					ScannerControlApp.API.SdkHandler.SimulateScan(code, isQr);
					break;
				case DrameTia.ScannerToUse.DatawedgeHoneywell:
					Honeywell.AIDC.CrossPlatform.BarcodeReader.SimulateScan(code, isQr);
					break;
				case DrameTia.ScannerToUse.EMDK:
					Symbol.XamarinEMDK.Barcode.Scanner.SimulateScan(code, isQr);
					break;
				default:
					SocketMobile.Capture.CaptureHelper.SimulateScan(code, isQr);
					break;
			}
		}
	}
}
