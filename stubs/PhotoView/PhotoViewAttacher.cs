// Stand-in of Chris Banes' PhotoView PhotoViewAttacher (ImageViews.Photo binding): zoom state attached to an ImageView.
using System;
using Android.Widget;

namespace ImageViews.Photo
{
	public partial class PhotoViewAttacher : Java.Lang.Object
	{
		public PhotoViewAttacher(ImageView imageView)
		{
			if (imageView == null)
				throw new ArgumentNullException(nameof(imageView));
			ImageView = imageView;
		}

		public ImageView ImageView { get; private set; }

		public float Scale { get; set; } = 1f;
	}
}
