/*
 * Shows one product's image full screen in portrait, found by a product id passed in the launching
 * intent. OnCreate reads the id, loads the product's image file into the view and attaches a
 * PhotoViewAttacher to it. Back returns to the activity that ActivityState recorded last.
 */
using System;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using ImageViews.Photo;
using DrameTia;

namespace BelnoLix
{
	[Activity(Label = "NewProductImageActivity", ConfigurationChanges = Android.Content.PM.ConfigChanges.Orientation | Android.Content.PM.ConfigChanges.ScreenSize | Android.Content.PM.ConfigChanges.Locale, ScreenOrientation = ScreenOrientation.Portrait,
        Exported = true)]
    [IntentFilter(new string[] { "elmetro.NewProductImage" }, Categories = new[] { "android.intent.category.DEFAULT" })]
    public class NewProductImageActivity : ElmetroActivityEx
	{
		int productId;
		ImageView imageView;
		PhotoViewAttacher photoViewAttacher;
		protected override void OnCreate(Bundle bundle)
		{
			// Window features must be requested before any content is set, so this runs before
			// SetContentView.
			RequestWindowFeature(WindowFeatures.NoTitle);
			Window.SetFlags(WindowManagerFlags.Fullscreen, WindowManagerFlags.Fullscreen);
			
			base.OnCreate(bundle);

			SetContentView(Resource.Layout.productImage);
			RequestedOrientation = ScreenOrientation.Portrait;

			// If the extra is missing the id is 0, and with no matching product the layout stays
			// empty.
			productId = Intent.GetIntExtra("ProdIdIntent", 0);

			var product = ProductEx.Find(productId);
			if (product == null)
				return;
			

			imageView = FindViewById<ImageView>(Resource.Id.productImage);
			var imageUri = Android.Net.Uri.FromFile(new Java.IO.File(product.Image));
			imageView.SetImageURI(imageUri);

			photoViewAttacher = new ImageViews.Photo.PhotoViewAttacher(imageView);
			Intent.Dispose();
		}

        public override bool OnKeyDown([GeneratedEnum] Keycode keyCode, KeyEvent e)
        {
            if (keyCode == Keycode.Back)
            {
                GoBack();
            }

            // Returning true consumes every key, so Back never reaches the default handler.
            return true;
        }

		void GoBack()
		{
			var last = ActivityState.GetLastActivity();
			Intent intent = new Intent(this, Type.GetType(last));

			ActivityState.RemoveStatesUntilGetType(last);

			// ClearTop reuses an existing instance of the target activity instead of stacking
			// another.
			intent.AddFlags(ActivityFlags.ClearTop);
			StartActivity(intent);
		}

		protected override void OnDestroy()
		{
			base.OnDestroy();

			if (imageView != null) { imageView.Dispose(); }
			imageView = null;

			System.GC.Collect();
		}
    }
}
