// Stand-in of Mono.Android's JNI constructors and Java-backed members of the framework peers that bound Java libraries extend.
using System;
using Android.Runtime;

namespace Android.Widget
{
	public partial class ProgressBar
	{
		protected ProgressBar(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

		public virtual Android.Graphics.Drawables.Drawable IndeterminateDrawable { get; set; }
	}
}

namespace Android.Graphics.Drawables
{
	public partial class Drawable
	{
		public Drawable() { }

		protected Drawable(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
	}
}
