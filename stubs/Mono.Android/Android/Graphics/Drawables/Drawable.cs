// Stand-in of Android's android.graphics.drawable types: Drawable, ColorDrawable, BitmapDrawable.
namespace Android.Graphics.Drawables
{
	public partial class Drawable : Java.Lang.Object
	{
		public int ResourceId { get; internal set; }

		public virtual int IntrinsicWidth => -1;

		public virtual int IntrinsicHeight => -1;

		public Rect Bounds { get; private set; } = new Rect();

		public void SetBounds(int left, int top, int right, int bottom) { Bounds = new Rect(left, top, right, bottom); }

		public virtual int Alpha { get; set; } = 255;

		public static Drawable FromResource(int resourceId) => new Drawable { ResourceId = resourceId };
	}

	public partial class ColorDrawable : Drawable
	{
		public ColorDrawable() { }

		public ColorDrawable(Color color) { Color = color; }

		public Color Color { get; set; }
	}

	public partial class BitmapDrawable : Drawable
	{
		public BitmapDrawable(Bitmap bitmap) { Bitmap = bitmap; }

		/// <summary>
		/// The Resources argument is ignored, so the intrinsic size is the bitmap's raw pixels;
		/// Android scales it to the resources' density.
		/// </summary>
		public BitmapDrawable(Android.Content.Res.Resources res, Bitmap bitmap) { Bitmap = bitmap; }

		public Bitmap Bitmap { get; private set; }

		public override int IntrinsicWidth => Bitmap != null ? Bitmap.Width : -1;

		public override int IntrinsicHeight => Bitmap != null ? Bitmap.Height : -1;
	}
}
