/*
 * Routes one scanned string. QR codes, and GS1 data when Config.BarcodeDecoder selects GS1 or
 * GS128, are parsed by BarcodeDecoder and raised on handleDataQR with the decoder as sender;
 * everything else is raised on handleData with the string itself as sender.
 */
using System;
using System.Text.RegularExpressions;

namespace DrameTia
{
	public static class ScannedBarcode
	{
		/// <summary>
		/// Matches a leading application identifier of 2 to 4 digits in parentheses: "(01)123"
		/// matches, "01123" does not.
		/// </summary>
		static readonly Regex bracketedGS1 = new Regex(@"^\(\d{2,4}\)");

		public const string SymbologyIdGS1128 = "]C1";
		public const char GroupSeparator = '\u001d';

		public static bool IsBracketedGS1(string data)
		{
			return !string.IsNullOrEmpty(data) && bracketedGS1.IsMatch(data);
		}

		public static bool IsRawGS1(string data)
		{
			return !string.IsNullOrEmpty(data) && (data.StartsWith(SymbologyIdGS1128, StringComparison.Ordinal) || data.IndexOf(GroupSeparator) >= 0);
		}

		public static bool DecodesGS1
		{
			get { return Config.BarcodeDecoder == (int)BarcodeType.GS1 || Config.BarcodeDecoder == (int)BarcodeType.GS128; }
		}

		public static void Deliver(object scanner, string data, bool isQr, EventHandler handleData, EventHandler handleDataQR)
		{
			if (data == null)
				return;

			// Trailing CR and LF are stripped before logging and routing.
			data = data.TrimEnd('\r', '\n');
			Logger.CreateLog("Scanned " + (isQr ? "QR " : "") + data);

			if (isQr)
			{
				var decoder = BarcodeDecoder.CreateDecoder(data, BarcodeType.QR);
				if (handleDataQR != null)
					handleDataQR(decoder, EventArgs.Empty);
				return;
			}

			if (DecodesGS1 && (IsBracketedGS1(data) || IsRawGS1(data)))
			{
				// The bracketed form wins when both tests match.
				var decoder = BarcodeDecoder.CreateDecoder(data, IsBracketedGS1(data) ? BarcodeType.GS1 : BarcodeType.GS128);
				if (handleDataQR != null)
					handleDataQR(decoder, EventArgs.Empty);
				return;
			}

			if (handleData != null)
				handleData(data, EventArgs.Empty);
		}
	}
}
