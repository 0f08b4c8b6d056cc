// Stand-in of Android's android.text.style.ForegroundColorSpan: a span that colours text.
using Android.Graphics;

namespace Android.Text.Style
{
	public partial class ForegroundColorSpan : Java.Lang.Object
	{
		public ForegroundColorSpan(Color color)
		{
			ForegroundColor = color;
		}

		public Color ForegroundColor { get; private set; }
	}
}
