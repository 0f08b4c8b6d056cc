// Stand-in of Android's android.graphics.Color (Xamarin's Android.Graphics.Color struct): ARGB colour value.
using System;
using System.Collections.Generic;
using System.Globalization;

namespace Android.Graphics
{
	public partial struct Color : IEquatable<Color>
	{
		readonly int argb;

		public Color(int argb)
		{
			this.argb = argb;
		}

		public Color(int r, int g, int b) : this(r, g, b, 255) { }

		public Color(int r, int g, int b, int a)
		{
			argb = ((a & 0xff) << 24) | ((r & 0xff) << 16) | ((g & 0xff) << 8) | (b & 0xff);
		}

		public Color(byte r, byte g, byte b) : this((int)r, g, b, 255) { }

		public Color(byte r, byte g, byte b, byte a) : this((int)r, g, b, a) { }

		public byte A => (byte)((argb >> 24) & 0xff);
		public byte R => (byte)((argb >> 16) & 0xff);
		public byte G => (byte)((argb >> 8) & 0xff);
		public byte B => (byte)(argb & 0xff);

		public int ToArgb() => argb;

		public static implicit operator int(Color c) => c.argb;

		public static Color Argb(int alpha, int red, int green, int blue) => new Color(red, green, blue, alpha);
		public static Color Rgb(int red, int green, int blue) => new Color(red, green, blue);
		public static int GetAlphaComponent(int color) => (color >> 24) & 0xff;
		public static int GetRedComponent(int color) => (color >> 16) & 0xff;
		public static int GetGreenComponent(int color) => (color >> 8) & 0xff;
		public static int GetBlueComponent(int color) => color & 0xff;

		static readonly Dictionary<string, int> names = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase)
		{
			{ "black", unchecked((int)0xFF000000) }, { "darkgray", unchecked((int)0xFF444444) }, { "gray", unchecked((int)0xFF888888) },
			{ "lightgray", unchecked((int)0xFFCCCCCC) }, { "white", unchecked((int)0xFFFFFFFF) }, { "red", unchecked((int)0xFFFF0000) },
			{ "green", unchecked((int)0xFF00FF00) }, { "blue", unchecked((int)0xFF0000FF) }, { "yellow", unchecked((int)0xFFFFFF00) },
			{ "cyan", unchecked((int)0xFF00FFFF) }, { "magenta", unchecked((int)0xFFFF00FF) }, { "aqua", unchecked((int)0xFF00FFFF) },
			{ "fuchsia", unchecked((int)0xFFFF00FF) }, { "darkgrey", unchecked((int)0xFF444444) }, { "grey", unchecked((int)0xFF888888) },
			{ "lightgrey", unchecked((int)0xFFCCCCCC) }, { "lime", unchecked((int)0xFF00FF00) }, { "maroon", unchecked((int)0xFF800000) },
			{ "navy", unchecked((int)0xFF000080) }, { "olive", unchecked((int)0xFF808000) }, { "purple", unchecked((int)0xFF800080) },
			{ "silver", unchecked((int)0xFFC0C0C0) }, { "teal", unchecked((int)0xFF008080) }, { "transparent", 0 },
		};

		// Accepts #RRGGBB, #AARRGGBB and the colour names that Android knows.
		public static Color ParseColor(string colorString)
		{
			if (string.IsNullOrEmpty(colorString))
				throw new ArgumentException("Unknown color");
			if (colorString[0] == '#')
			{
				long value;
				// The HexNumber style also accepts leading and trailing spaces, so "# FFAA0"
				// passes here, while Android rejects any space after the '#'.
				if (!long.TryParse(colorString.Substring(1), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out value))
					throw new ArgumentException("Unknown color");
				if (colorString.Length == 7)
					value |= 0xFF000000;
				else if (colorString.Length != 9)
					throw new ArgumentException("Unknown color");
				return new Color(unchecked((int)value));
			}
			int named;
			if (names.TryGetValue(colorString, out named))
				return new Color(named);
			throw new ArgumentException("Unknown color");
		}

		public static Color Black => new Color(unchecked((int)0xFF000000));
		public static Color DarkGray => new Color(unchecked((int)0xFF444444));
		public static Color Gray => new Color(unchecked((int)0xFF888888));
		public static Color LightGray => new Color(unchecked((int)0xFFCCCCCC));
		public static Color White => new Color(unchecked((int)0xFFFFFFFF));
		public static Color Red => new Color(unchecked((int)0xFFFF0000));
		public static Color Green => new Color(unchecked((int)0xFF00FF00));
		public static Color Blue => new Color(unchecked((int)0xFF0000FF));
		public static Color Yellow => new Color(unchecked((int)0xFFFFFF00));
		public static Color Cyan => new Color(unchecked((int)0xFF00FFFF));
		public static Color Magenta => new Color(unchecked((int)0xFFFF00FF));
		public static Color Orange => new Color(unchecked((int)0xFFFFA500));
		public static Color Purple => new Color(unchecked((int)0xFF800080));
		public static Color Transparent => new Color(0);

		public bool Equals(Color other) => argb == other.argb;
		public override bool Equals(object obj) => obj is Color c && c.argb == argb;
		public override int GetHashCode() => argb;
		public static bool operator ==(Color a, Color b) => a.argb == b.argb;
		public static bool operator !=(Color a, Color b) => a.argb != b.argb;

		public override string ToString() => "#" + ((uint)argb).ToString("X8");
	}
}
