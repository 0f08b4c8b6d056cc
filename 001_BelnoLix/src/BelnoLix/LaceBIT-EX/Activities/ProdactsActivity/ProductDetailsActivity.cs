/*
 * Shows the details of one product, chosen by the integer id that the launching intent carries
 * under "ProdIdIntent". OnCreate first binds every view through InitializeActivity, then fills the
 * text fields from the product that ProductEx.Find returns, and finally hides each row whose text
 * ended up empty. Views must be bound before any field is written or any row is checked. The
 * product image is loaded from a file path only when that file exists. OnDestroy disposes each
 * view wrapper and clears its field.
 */
using System;
using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Widget;
using BelnoLix;
using DrameTia;
using System.IO;
using Android.Net;
using Java.IO;

namespace BelnoLix
{
	/// <summary>
	/// Rotation and screen-size changes are declared as handled here, so Android does not recreate
	/// the activity when they happen; portrait is also forced again in code.
	/// </summary>
	[Activity (Label = "Product Details", MainLauncher = false, LaunchMode = LaunchMode.SingleTop, ConfigurationChanges = ConfigChanges.Orientation | ConfigChanges.ScreenSize | ConfigChanges.KeyboardHidden, ScreenOrientation = ScreenOrientation.Portrait, Exported = true)]			
	public class ProductDetailsActivity : ElmetroActivityEx
	{
		TextView productName;
		TextView category;
		TextView weight;
		TextView location; 
		TextView retailPrice;
		TextView upc;
		TextView skuTextView;
		ImageView prodImage;

		LinearLayout categoryLayout;
		LinearLayout priceLayout;
		LinearLayout weightLayout;
		LinearLayout locationLayout;
		LinearLayout upcLayout;
		LinearLayout imageLayout;
		LinearLayout skuLayout;

		/// <summary>
		/// Filled in OnCreate; stays null when no product matches the id, and then no text field is
		/// written.
		/// </summary>
		ProductEx prod;

		protected override void OnCreate (Bundle savedInstanceState)
		{
			base.OnCreate (savedInstanceState);
			// Must run before anything below, since every view field is null until it has run.
			InitializeActivity ();

			
			// If the extra is missing, 0 is passed to Find.
			int prodId = this.Intent.GetIntExtra ("ProdIdIntent", 0);
			prod = ProductEx.Find (prodId);

			if (prod != null) {
				productName.Text = prod.Name;
				skuTextView.Text = prod.SKU;

				var cat = prod.Category;
				if (cat != null)
					category.Text = cat.Name;
				// When a product is found, price and location are set empty, so the checks below
				// always hide those two rows.
				retailPrice.Text = "";
				// Weight is written only when it is above zero; for 0 or a negative value the
				// field keeps whatever text the layout gave it.
				if (prod.AverageWeight > 0)
					weight.Text = prod.AverageWeight.ToString ();
				
				location.Text = "";
				
				upc.Text = prod.UPC;

				SetProdImage (prodId);
			}

			// Rows are hidden by their displayed text, not by the product data. With a null
			// product, whether a row shows depends on the layout's initial text.
			if (String.IsNullOrEmpty (category.Text))
				categoryLayout.Visibility = Android.Views.ViewStates.Gone;

			if (String.IsNullOrEmpty (retailPrice.Text))
				priceLayout.Visibility = Android.Views.ViewStates.Gone;

			if (String.IsNullOrEmpty (weight.Text))
				weightLayout.Visibility = Android.Views.ViewStates.Gone;

			if (String.IsNullOrEmpty (location.Text))
				locationLayout.Visibility = Android.Views.ViewStates.Gone;

			if (String.IsNullOrEmpty (upc.Text))
				upcLayout.Visibility = Android.Views.ViewStates.Gone;

			if (String.IsNullOrEmpty (skuTextView.Text))
				skuLayout.Visibility = Android.Views.ViewStates.Gone;

			// Releases the managed wrapper of the intent; nothing in this class reads the intent
			// after this point.
			this.Intent.Dispose ();
		}

		void InitializeActivity ()
		{
			SetContentView (Resource.Layout.NewProductDetailsLayout);

			RequestedOrientation =  ScreenOrientation.Portrait;

			productName = FindViewById<TextView> (Resource.Id.productName);
			category = FindViewById<TextView> (Resource.Id.category);
			retailPrice = FindViewById<TextView> (Resource.Id.retailPrice);
			weight = FindViewById<TextView> (Resource.Id.weight);
			location = FindViewById<TextView> (Resource.Id.location);
			upc = FindViewById<TextView> (Resource.Id.upc);
			skuTextView = FindViewById<TextView> (Resource.Id.sku);

			prodImage = FindViewById<ImageView> (Resource.Id.productImage);

			categoryLayout = FindViewById<LinearLayout> (Resource.Id.categoryLayout);
			priceLayout = FindViewById<LinearLayout> (Resource.Id.priceLayout);
			weightLayout = FindViewById<LinearLayout> (Resource.Id.weightLayout);
			locationLayout = FindViewById<LinearLayout> (Resource.Id.locationLayout);
			upcLayout = FindViewById<LinearLayout> (Resource.Id.upcLayout);
			imageLayout = FindViewById<LinearLayout> (Resource.Id.imageLayout);
			skuLayout = FindViewById<LinearLayout> (Resource.Id.skuLayout);
		}

		/// <summary>
		/// Shows the image from the path returned for the product id. When there is no path, or no
		/// file at that path, the image row is hidden instead.
		/// </summary>
		void SetProdImage(int prodId)
		{
			string file = ProductImage.GetProductImage(prodId);

			if (!string.IsNullOrEmpty (file) && System.IO.File.Exists (file)) {
				prodImage.Visibility = Android.Views.ViewStates.Visible;
				Android.Net.Uri uri = Android.Net.Uri.FromFile (new Java.IO.File (file));
				prodImage.SetImageURI (uri);
			} else {
				// Invisible, unlike the Gone used for the other rows, still keeps the row's space
				// in the layout.
				imageLayout.Visibility = Android.Views.ViewStates.Invisible;
			}
		}

		/// <summary>
		/// Disposes each view wrapper and nulls its field; the null checks cover views never found.
		/// GC.Collect then forces a collection after the release.
		/// </summary>
		protected override void OnDestroy ()
		{
			base.OnDestroy ();

			if (productName != null)
				productName.Dispose ();
			productName = null;

			if (category != null)
				category.Dispose ();
			category = null;

			if (weight != null)
				weight.Dispose ();
			weight = null;

			if (location != null)
				location.Dispose ();
			location = null;

			if (retailPrice != null)
				retailPrice.Dispose ();
			retailPrice = null;

			if (upc != null)
				upc.Dispose ();
			upc = null;

			if (skuTextView != null)
				skuTextView.Dispose ();
			skuTextView = null;

			if (prodImage != null)
				prodImage.Dispose ();
			prodImage = null;

			if (categoryLayout != null)
				categoryLayout.Dispose ();
			categoryLayout = null;

			if (priceLayout != null)
				priceLayout.Dispose ();
			priceLayout = null;

			if (weightLayout != null)
				weightLayout.Dispose ();
			weightLayout = null;

			if (locationLayout != null)
				locationLayout.Dispose ();
			locationLayout = null;

			if (upcLayout != null)
				upcLayout.Dispose ();
			upcLayout = null;

			if (imageLayout != null)
				imageLayout.Dispose ();
			imageLayout = null;

			if (skuLayout != null)
				skuLayout.Dispose ();
			skuLayout = null;

			GC.Collect ();
		}
	}
}
