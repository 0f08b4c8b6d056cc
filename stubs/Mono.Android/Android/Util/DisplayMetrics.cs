// Stand-in of Android's android.util.DisplayMetrics and TypedValue: the host's screen is a 720x1280 xhdpi phone.
namespace Android.Util
{
	public partial class DisplayMetrics : Java.Lang.Object
	{
		/// <summary>
		/// Fixed values; Android fills these from the real display.
		/// </summary>
		public int WidthPixels { get; set; } = 720;

		public int HeightPixels { get; set; } = 1280;

		public float Density { get; set; } = 2f;

		public DisplayMetricsDensity DensityDpi { get; set; } = DisplayMetricsDensity.Xhigh;

		public float ScaledDensity { get; set; } = 2f;

		public float Xdpi { get; set; } = 320f;

		public float Ydpi { get; set; } = 320f;
	}

	public enum DisplayMetricsDensity
	{
		Low = 120,
		Medium = 160,
		Tv = 213,
		High = 240,
		Xhigh = 320,
		Xxhigh = 480,
		Xxxhigh = 640
	}

	public enum ComplexUnitType
	{
		Px = 0,
		Dip = 1,
		Sp = 2,
		Pt = 3,
		In = 4,
		Mm = 5
	}

	public partial class TypedValue : Java.Lang.Object
	{
		public static float ApplyDimension(ComplexUnitType unit, float value, DisplayMetrics metrics)
		{
			switch (unit)
			{
				case ComplexUnitType.Dip:
					return value * metrics.Density;
				case ComplexUnitType.Sp:
					return value * metrics.ScaledDensity;
				case ComplexUnitType.Pt:
					return value * metrics.Xdpi / 72f;
				case ComplexUnitType.In:
					return value * metrics.Xdpi;
				case ComplexUnitType.Mm:
					return value * metrics.Xdpi / 25.4f;
				// Px and any unknown unit return the value unchanged; Android returns 0 for an
				// unknown unit.
				default:
					return value;
			}
		}
	}
}
