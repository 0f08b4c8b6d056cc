// Stand-in of Android's android.animation.ValueAnimator: the type that sprites hand back for their animation.
using System;
using Android.Runtime;

namespace Android.Animation
{
	[Register("android/animation/ValueAnimator", DoNotGenerateAcw = true)]
	public partial class ValueAnimator : Java.Lang.Object
	{
		protected ValueAnimator(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
	}
}
