// Stand-in of the Android design support library's TextInputLayout (Android.Support.Design.Widget): a layout around an EditText with a floating hint and an error line.
using Android.Content;
using Android.Util;
using Android.Widget;

namespace Android.Support.Design.Widget
{
	public partial class TextInputLayout : LinearLayout
	{
		public TextInputLayout(Context context) : base(context) { Orientation = Orientation.Vertical; }

		public TextInputLayout(Context context, IAttributeSet attrs) : base(context, attrs) { Orientation = Orientation.Vertical; }

		public string Hint { get; set; }

		public string Error { get; set; }

		public bool ErrorEnabled { get; set; }
	}
}
