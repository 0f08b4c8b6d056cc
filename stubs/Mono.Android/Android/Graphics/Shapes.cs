// Stand-in of Android's android.graphics geometry and paint types (Rect, RectF, Point, Paint, Canvas, PixelFormat).
namespace Android.Graphics
{
	public partial class Rect : Java.Lang.Object
	{
		public int Left, Top, Right, Bottom;

		public Rect() { }

		public Rect(int left, int top, int right, int bottom)
		{
			Left = left; Top = top; Right = right; Bottom = bottom;
		}

		public int Width() => Right - Left;

		public int Height() => Bottom - Top;
	}

	public partial class RectF : Java.Lang.Object
	{
		public float Left, Top, Right, Bottom;

		public RectF() { }

		public RectF(float left, float top, float right, float bottom)
		{
			Left = left; Top = top; Right = right; Bottom = bottom;
		}
	}

	public partial class Point : Java.Lang.Object
	{
		public int X, Y;

		public Point() { }

		public Point(int x, int y) { X = x; Y = y; }
	}

	public enum Format
	{
		Translucent = -3,
		Transparent = -2,
		Opaque = -1,
		Unknown = 0,
		Rgba8888 = 1,
		Rgbx8888 = 2,
		Rgb888 = 3,
		Rgb565 = 4,
	}

	public static partial class PixelFormat
	{
		public const int Translucent = -3;
		public const int Transparent = -2;
		public const int Opaque = -1;
		public const int Unknown = 0;
		public const int Rgba8888 = 1;
		public const int Rgbx8888 = 2;
		public const int Rgb888 = 3;
		public const int Rgb565 = 4;
	}

	public partial class Paint : Java.Lang.Object
	{
		public Paint() { }

		public Paint(PaintFlags flags) { Flags = flags; }

		public PaintFlags Flags { get; set; }
		public Color Color { get; set; } = Color.Black;
		public float TextSize { get; set; } = 12f;
		public float StrokeWidth { get; set; }
		/// <summary>
		/// Kept apart from Flags here; in Android it reads and sets the ANTI_ALIAS_FLAG bit.
		/// </summary>
		public bool AntiAlias { get; set; }
		public Typeface Typeface { get; set; }

		public Typeface SetTypeface(Typeface typeface) { Typeface = typeface; return typeface; }
	}

	[System.Flags]
	public enum PaintFlags
	{
		AntiAlias = 1,
		FilterBitmap = 2,
		Dither = 4,
		UnderlineText = 8,
		StrikeThruText = 16,
		FakeBoldText = 32,
	}

	public partial class Canvas : Java.Lang.Object
	{
		public Canvas() { }

		public Canvas(Bitmap bitmap) { Bitmap = bitmap; }

		public Bitmap Bitmap { get; private set; }

		/// <summary>
		/// Overwrites the pixels through EraseColor and does nothing without a bitmap; Android
		/// blends the color source-over within the clip.
		/// </summary>
		public void DrawColor(Color color)
		{
			if (Bitmap != null)
				Bitmap.EraseColor(color);
		}
	}
}
