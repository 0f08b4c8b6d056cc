// Stand-in of Android's android.widget.ImageView and ImageButton: keeps the picture that was set (resource, bitmap, drawable or uri).
using System;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Util;
using Android.Views;

namespace Android.Widget
{
	public partial class ImageView : View
	{
		public ImageView(Context context) : base(context) { }

		public ImageView(Context context, IAttributeSet attrs) : base(context, attrs) { }

		public ImageView(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }

		protected ImageView(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) : base(javaReference, transfer) { }

		public int ImageResource { get; private set; }

		public Bitmap ImageBitmap { get; private set; }

		public Android.Net.Uri ImageUri { get; private set; }

		public Drawable Drawable { get; private set; }

		public ScaleType ScaleType { get; set; } = ScaleType.FitCenter;

		void Clear()
		{
			ImageResource = 0;
			ImageBitmap = null;
			ImageUri = null;
			Drawable = null;
		}

		public virtual void SetImageResource(int resId)
		{
			Clear();
			ImageResource = resId;
			Drawable = resId != 0 ? Drawable.FromResource(resId) : null;
		}

		public virtual void SetImageBitmap(Bitmap bm)
		{
			Clear();
			ImageBitmap = bm;
			Drawable = bm != null ? new BitmapDrawable(bm) : null;
		}

		public virtual void SetImageDrawable(Drawable drawable)
		{
			Clear();
			Drawable = drawable;
			if (drawable is BitmapDrawable bd)
				ImageBitmap = bd.Bitmap;
		}

		/// <summary>
		/// Only the uri's path is decoded as a file, unlike Android, which also opens content and
		/// android.resource uris through the content resolver. When decoding gives null, Drawable
		/// and ImageBitmap stay null.
		/// </summary>
		public virtual void SetImageURI(Android.Net.Uri uri)
		{
			Clear();
			ImageUri = uri;
			if (uri != null)
			{
				var path = uri.Path;
				var bm = !string.IsNullOrEmpty(path) ? BitmapFactory.DecodeFile(path) : null;
				if (bm != null)
				{
					ImageBitmap = bm;
					Drawable = new BitmapDrawable(bm);
				}
			}
		}
	}

	public partial class ImageButton : ImageView
	{
		public ImageButton(Context context) : base(context) { }

		public ImageButton(Context context, IAttributeSet attrs) : base(context, attrs) { }

		public ImageButton(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }
	}

	public partial class ScaleType : Java.Lang.Object
	{
		readonly string name;

		ScaleType(string name) { this.name = name; }

		public static readonly ScaleType Center = new ScaleType("CENTER");
		public static readonly ScaleType CenterCrop = new ScaleType("CENTER_CROP");
		public static readonly ScaleType CenterInside = new ScaleType("CENTER_INSIDE");
		public static readonly ScaleType FitCenter = new ScaleType("FIT_CENTER");
		public static readonly ScaleType FitEnd = new ScaleType("FIT_END");
		public static readonly ScaleType FitStart = new ScaleType("FIT_START");
		public static readonly ScaleType FitXy = new ScaleType("FIT_XY");
		public static readonly ScaleType Matrix = new ScaleType("MATRIX");

		public override string ToString() => name;
	}
}
