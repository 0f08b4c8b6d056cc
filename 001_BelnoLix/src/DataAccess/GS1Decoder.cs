/*
 * Decodes GS1 element strings into a dictionary keyed by application identifier, then copies the
 * known identifiers onto typed properties. The public constructor reads the form with identifiers
 * in parentheses. GS1_128Decoder reads the raw scanned form, where fixed-length elements run
 * together and variable ones end at a group separator. A parse error is logged and marks the
 * result invalid instead of propagating.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text.RegularExpressions;

namespace DrameTia
{
	public class GS1Decoder : BarcodeDecoder
	{
		public const string SSCCAI = "00";
		public const string GtinAI = "01";
		public const string LotAI = "10";
		public const string ExpirationDateAI = "17";
		public const string SerialNumberAI = "21";
		public const string CountAI = "30";
		public const string UnitsAI = "37";
		public const string NetWeightKgAI = "310";
		public const string LocationAI = "414";

		/// <summary>
		/// Matches a 2 to 4 digit identifier in parentheses and everything up to the next "(", so
		/// "(01)12345678901231(10)AB1" gives entries 01 and 10.
		/// </summary>
		static readonly Regex bracketedElement = new Regex(@"\((\d{2,4})\)([^(]*)");

		public Dictionary<string, string> Elements { get; private set; }
		public string Gtin { get; private set; }
		public string Lot { get; private set; }
		public string SerialNumber { get; private set; }
		public DateTime? ExpirationDate { get; private set; }
		public double Qty { get; private set; }
		public double Weight { get; private set; }

		public GS1Decoder(string s)
			: this(s, false)
		{
		}

		protected GS1Decoder(string s, bool raw)
			: base(s)
		{
			Elements = new Dictionary<string, string>();
			try
			{
				if (raw)
					ParseRaw(s);
				else
					ParseBracketed(s);

				// The result counts as valid once any element was found, even one that Apply does
				// not know.
				IsValid = Elements.Count > 0;
				if (IsValid)
					Apply();
			}
			catch (Exception ex)
			{
				Logger.CreateLog(ex);
				IsValid = false;
			}
		}

		void ParseBracketed(string s)
		{
			foreach (Match match in bracketedElement.Matches(s ?? ""))
				Elements[match.Groups[1].Value] = match.Groups[2].Value.Trim();
		}

		void ParseRaw(string s)
		{
			if (string.IsNullOrEmpty(s))
				return;

			if (s.StartsWith(ScannedBarcode.SymbologyIdGS1128, StringComparison.Ordinal))
				s = s.Substring(ScannedBarcode.SymbologyIdGS1128.Length);

			int position = 0;
			while (position < s.Length)
			{
				if (s[position] == ScannedBarcode.GroupSeparator)
				{
					position++;
					continue;
				}

				int aiLength;
				// FixedLength reads the first two characters to decide how long the identifier is
				// and whether its value has a fixed size.
				int fixedLength = FixedLength(s.Substring(position), out aiLength);
				if (position + aiLength > s.Length)
					throw new FormatException("Incomplete application identifier");

				string ai = s.Substring(position, aiLength);
				position += aiLength;

				string value;
				if (fixedLength > 0)
				{
					if (position + fixedLength > s.Length)
						throw new FormatException("Element " + ai + " is too short");
					value = s.Substring(position, fixedLength);
					position += fixedLength;
				}
				else
				{
					int end = s.IndexOf(ScannedBarcode.GroupSeparator, position);
					if (end < 0)
						end = s.Length;
					value = s.Substring(position, end - position);
					position = end;
				}

				Elements[ai] = value;
			}
		}

		static int FixedLength(string s, out int aiLength)
		{
			string two = s.Length >= 2 ? s.Substring(0, 2) : s;

			switch (two)
			{
				// E.g. raw "0112345678901231" then "10AB1": 01 takes 14 characters, then 10 falls
				// to the default and takes AB1 up to the end.
				case "00":
					aiLength = 2;
					return 18;
				case "01":
				case "02":
					aiLength = 2;
					return 14;
				case "11":
				case "12":
				case "13":
				case "15":
				case "16":
				case "17":
					aiLength = 2;
					return 6;
				case "20":
					aiLength = 2;
					return 2;
				case "31":
				case "32":
				case "33":
				case "34":
				case "35":
				case "36":
					// Identifiers 31 to 36 have four digits, the last giving decimal places, e.g.
					// 3102 followed by six digits.
					aiLength = 4;
					return 6;
				case "41":
					aiLength = 3;
					return 13;
				case "24":
				case "25":
				case "40":
				case "42":
					aiLength = 3;
					return 0;
				default:
					aiLength = 2;
					return 0;
			}
		}

		void Apply()
		{
			string value;

			if (Elements.TryGetValue(GtinAI, out value))
			{
				Gtin = value;
				ProductId = FindProductId(value);
			}

			if (Elements.TryGetValue(LotAI, out value))
				Lot = value;

			if (Elements.TryGetValue(SerialNumberAI, out value))
				SerialNumber = value;

			if (Elements.TryGetValue(ExpirationDateAI, out value))
				ExpirationDate = ParseDate(value);

			// Identifier 30 wins when present; 37 is read only when 30 is absent.
			if (Elements.TryGetValue(CountAI, out value) || Elements.TryGetValue(UnitsAI, out value))
				Qty = double.Parse(value, CultureInfo.InvariantCulture);

			foreach (var element in Elements)
			{
				if (element.Key.Length == 4 && element.Key.StartsWith(NetWeightKgAI, StringComparison.Ordinal))
				{
					// The fourth digit is the decimal places: 3102 with 001250 gives 1250 / 10^2 =
					// 12.5.
					int decimals = element.Key[3] - '0';
					Weight = long.Parse(element.Value, CultureInfo.InvariantCulture) / Math.Pow(10, decimals);
				}
			}

			if (Elements.TryGetValue(LocationAI, out value))
				SiteCode = value;
		}

		static DateTime ParseDate(string yymmdd)
		{
			int year = 2000 + int.Parse(yymmdd.Substring(0, 2), CultureInfo.InvariantCulture);
			int month = int.Parse(yymmdd.Substring(2, 2), CultureInfo.InvariantCulture);
			int day = int.Parse(yymmdd.Substring(4, 2), CultureInfo.InvariantCulture);
			// Day 00 stands for the month's last day, so month 02 with day 00 gives 28 or 29
			// depending on the year; years are read as 2000 plus YY.
			if (day == 0)
				day = DateTime.DaysInMonth(year, month);
			return new DateTime(year, month, day);
		}

		static int FindProductId(string gtin)
		{
			// Lookups try the GTIN as read, then without one and two leading zeros, then with all
			// of them trimmed. For example, 00012345678905 also tries 0012345678905, 012345678905
			// and 12345678905.
			var candidates = new List<string>();
			candidates.Add(gtin);
			if (gtin.Length == 14 && gtin[0] == '0')
				candidates.Add(gtin.Substring(1));
			if (gtin.Length == 14 && gtin.StartsWith("00", StringComparison.Ordinal))
				candidates.Add(gtin.Substring(2));
			candidates.Add(gtin.TrimStart('0'));

			try
			{
				foreach (var candidate in candidates)
				{
					ProductEx product = BelnoLix.ActivityExtensionMethods.GetProduct(candidate);
					if (product != null)
						return product.Id;
				}
			}
			catch (Exception ex)
			{
				Logger.CreateLog(ex);
			}

			// Zero means that no candidate matched or that the lookup failed.
			return 0;
		}
	}

	public class GS1_128Decoder : GS1Decoder
	{
		public GS1_128Decoder(string s)
			: base(s, true)
		{
		}
	}
}
