// Stand-in of Android's android.graphics.Typeface: a font family name with a style.
namespace Android.Graphics
{
	public enum TypefaceStyle
	{
		Normal = 0,
		Bold = 1,
		Italic = 2,
		BoldItalic = 3,
	}

	public partial class Typeface : Java.Lang.Object
	{
		Typeface(string family, TypefaceStyle style)
		{
			Family = family;
			Style = style;
		}

		public string Family { get; private set; }

		public TypefaceStyle Style { get; private set; }

		public bool IsBold => (Style & TypefaceStyle.Bold) != 0;

		public bool IsItalic => (Style & TypefaceStyle.Italic) != 0;

		public static readonly Typeface Default = new Typeface("sans-serif", TypefaceStyle.Normal);
		public static readonly Typeface DefaultBold = new Typeface("sans-serif", TypefaceStyle.Bold);
		public static readonly Typeface SansSerif = new Typeface("sans-serif", TypefaceStyle.Normal);
		public static readonly Typeface Serif = new Typeface("serif", TypefaceStyle.Normal);
		public static readonly Typeface Monospace = new Typeface("monospace", TypefaceStyle.Normal);

		public static Typeface Create(string familyName, TypefaceStyle style) => new Typeface(familyName ?? "sans-serif", style);

		public static Typeface Create(Typeface family, TypefaceStyle style) => new Typeface(family != null ? family.Family : "sans-serif", style);

		public static Typeface DefaultFromStyle(TypefaceStyle style) => new Typeface("sans-serif", style);
	}
}
