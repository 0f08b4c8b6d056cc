// Stand-in of Android's android.view.Gravity flags.
using System;

namespace Android.Views
{
	[Flags]
	public enum GravityFlags
	{
		NoGravity = 0,
		CenterHorizontal = 1,
		Left = 3,
		Right = 5,
		ClipHorizontal = 8,
		FillHorizontal = 7,
		CenterVertical = 16,
		Top = 48,
		Bottom = 80,
		ClipVertical = 128,
		FillVertical = 112,
		Center = 17,
		Fill = 119,
		Start = 8388611,
		End = 8388613,
		RelativeLayoutDirection = 8388608
	}
}
