// Stand-in of the Java side of the Android framework classes that Java libraries use; their state is kept by the managed stand-in peers.
using System;
using Java.Interop;

namespace Java.Interop.Framework
{
	[JavaClass("java/lang/String")]
	public sealed class JavaString : JavaObject
	{
		JavaString() { }
	}

	[JavaClass("java/lang/Enum")]
	public abstract class JavaEnum : JavaObject
	{
		readonly string enumName;
		readonly int enumOrdinal;

		protected JavaEnum(string name, int ordinal)
		{
			enumName = name;
			enumOrdinal = ordinal;
		}

		public string name() => enumName;

		public int ordinal() => enumOrdinal;

		public override string toString() => enumName;
	}

	[JavaClass("android/content/Context")]
	public class Context : JavaObject
	{
	}

	[JavaClass("android/util/AttributeSet")]
	public class AttributeSet : JavaObject
	{
		global::Android.Util.IAttributeSet Peer => (global::Android.Util.IAttributeSet)JavaVm.PeerOf(this);

		public int getAttributeCount() => Peer?.AttributeCount ?? 0;

		public string getAttributeName(int index) => Peer?.GetAttributeName(index);

		public string getAttributeValue(int index) => Peer?.GetAttributeValue(index);
	}

	[JavaClass("android/view/View")]
	public class View : JavaObject
	{
		public View(Context context) { this.context = context; }

		/// <summary>
		/// These constructors ignore the attribute set and style arguments, which Android's View
		/// reads for its attributes; only the context is kept.
		/// </summary>
		public View(Context context, AttributeSet attrs) : this(context) { }

		public View(Context context, AttributeSet attrs, int defStyleAttr) : this(context) { }

		public View(Context context, AttributeSet attrs, int defStyleAttr, int defStyleRes) : this(context) { }

		readonly Context context;

		public Context getContext() => context;

		/// <summary>
		/// Does nothing here; Android's invalidate schedules a redraw of the view.
		/// </summary>
		public virtual void invalidate() { }
	}

	[JavaClass("android/widget/ProgressBar")]
	public class ProgressBar : View
	{
		Drawable indeterminateDrawable;
		bool indeterminate;

		public ProgressBar(Context context) : base(context) { }

		public ProgressBar(Context context, AttributeSet attrs) : base(context, attrs) { }

		public ProgressBar(Context context, AttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }

		public ProgressBar(Context context, AttributeSet attrs, int defStyleAttr, int defStyleRes) : base(context, attrs, defStyleAttr, defStyleRes) { }

		global::Android.Widget.ProgressBar Peer => JavaVm.PeerOf(this) as global::Android.Widget.ProgressBar;

		public virtual void setIndeterminate(bool indeterminate)
		{
			this.indeterminate = indeterminate;
			if (Peer != null)
				Peer.Indeterminate = indeterminate;
		}

		public virtual bool isIndeterminate() => indeterminate;

		public virtual void setIndeterminateDrawable(Drawable d)
		{
			indeterminateDrawable = d;
			if (Peer != null)
				Peer.IndeterminateDrawable = d == null ? null : Java.Lang.Object.GetObject<global::Android.Graphics.Drawables.Drawable>(JavaVm.NewLocalRef(d), global::Android.Runtime.JniHandleOwnership.TransferLocalRef);
		}

		public virtual Drawable getIndeterminateDrawable() => indeterminateDrawable;
	}

	[JavaClass("android/graphics/drawable/Drawable")]
	public abstract class Drawable : JavaObject
	{
		public abstract void setAlpha(int alpha);

		public virtual int getAlpha() => 0xFF;

		public virtual void invalidateSelf() { }
	}

	[JavaClass("android/graphics/Canvas")]
	public class Canvas : JavaObject
	{
	}

	[JavaClass("android/animation/ValueAnimator")]
	public class ValueAnimator : JavaObject
	{
	}
}
