/*
 * Lists the inventory products of the purchase order named by the "PoIdIntent" extra and lets the
 * user pick one, by tapping a row or by scanning a code, before moving on to a receive screen. A
 * pick goes through GoToProduct, which asks for a unit of measure when the product has several,
 * then ContinueGoToProduct. That method finds or creates the order detail for the product and unit
 * on a pool thread, then starts the next activity from the UI thread. The order id and pallet id
 * read in OnCreate are shared fields that are reused when building the next intent.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using DrameTia;
using BelnoLix;
using BelnoLix.Activities;
using System.Threading;

namespace BelnoLix
{
	[Activity (Label = "Products", MainLauncher = false, ScreenOrientation = ScreenOrientation.Portrait, LaunchMode=Android.Content.PM.LaunchMode.SingleTop, ConfigurationChanges=ConfigChanges.KeyboardHidden | ConfigChanges.Orientation | ConfigChanges.ScreenSize, Exported=true)]
	public class PalletProductsActivity : PagingActivity
	{
		protected override void OnCreate (Bundle savedInstanceState)
		{
			base.OnCreate (savedInstanceState);
			SetContentView (Resource.Layout.palletListView);
			RequestedOrientation = ScreenOrientation.Portrait;
			InitializeActivity ();
			// Invisible hides the search button but keeps its space in the layout.
			searchByButton.Visibility = ViewStates.Invisible;
		
			poId = Intent.GetStringExtra ("PoIdIntent");

			// Defaults to 0 when the extra is absent and is passed through unchanged to the next
			// screen.
			_palletId = Intent.GetIntExtra("PalletId", 0);

			RefreshButton ();
		}

		List<Line> productsLines;
		string poId;

		int _palletId;

		protected void RefreshButton()
		{
			// Drops non-inventory items and details that carry an item description, and wraps each
			// remaining detail in a Line so the adapter's GetItem can return it as a Java object.
			productsLines = ItemReceiptEx.Find (poId).Details.Where (x => x.Product.ItemType != ProductType.Non_Inventory && string.IsNullOrEmpty(x.ItemDescription)).Select (x => new Line () {
				Product = x.Product,
				ParameterValueSt = x.ParameterValueSt
			}).ToList ();
			Refresh ();
		}

		protected override void Refresh()
		{
			listView.Adapter = new ListAdapter (this, productsLines);
			base.Refresh ();
		}



		public override bool OnKeyDown([GeneratedEnum] Keycode keyCode, KeyEvent e)
		{
			// Returning true for every key, Back included, consumes the event, so the default back
			// handling never runs.
			if (keyCode == Keycode.Back)
			{
				Type nextIntent = typeof(PalletActivity);

				Intent intento = new Intent (this, nextIntent);
				intento.AddFlags (ActivityFlags.ClearTop);

				StartActivity (intento);
			}

			return true;
		}

		protected override void OnDestroy ()
		{
			base.OnDestroy ();
			GC.Collect ();
		}

		public override void OnDecodeData (object sender, EventArgs e)
		{
			RunOnUiThread (() => {
				Logger.CreateLog ("NewItemReceiptActivity OnDecodeData");
				try {
					SetScannerWorking ();
					var upc = (string)sender;

					ProductEx product = this.FindScannedProductEx (upc);
					// On a match the early return skips ReleaseScanner here; the scanner is
					// released later in ContinueGoToProduct's UI callback. An unknown code or an
					// exception releases it below.
					if (product != null) {
						GoToProduct (product, true);
						return;
					}

				} catch (Exception ex) {
					ActivityExtensionMethods.ManageException (ex);
				}
				ReleaseScanner ();
			});
		}

		void GoToProduct (ProductEx product, bool fromScan)
		{
			// The dialog can't be cancelled, so the flow only continues once a unit is chosen.
			if (product.UoMFamily.Count > 1) {
				AlertDialog.Builder builder = new AlertDialog.Builder (this);
				builder.SetTitle (GetString (Resource.String.selectuom));
				builder.SetItems (product.UoMFamily.Select(x => x.Name).ToArray(), (s1, e1) => {
					if (e1.Which != -1)
					{
						ContinueGoToProduct (product, product.UoMFamily[e1.Which], fromScan);
					}
				});
				builder.SetCancelable (false);

				AlertDialog dialog = builder.Create ();
				dialog.Show ();
				return;
			}

			// With no units, uom stays null; with exactly one, it is chosen without asking.
			UnitOfMeasure uom = null;
			if (product.UoMFamily.Count == 1)
				uom = product.UoMFamily [0];

			ContinueGoToProduct (product, uom, fromScan);
		}


		private class Line : Java.Lang.Object
		{
			public ProductEx Product { get; set; }
			public string ParameterValueSt { get; set; }
		}

		private class ListAdapter : BaseAdapter
		{
			PalletProductsActivity activity;
			List<Line> products;

			public ListAdapter (PalletProductsActivity context, List<Line> products)
			{
				activity = context;
				this.products = products;
			}

			public override int Count
			{
				get {
					return products.Count;
				}
			}

			public override Java.Lang.Object GetItem (int position)
			{
				return products [position];
			}

			public override long GetItemId (int position)
			{
				return products [position].Product.Id;
			}

			public override View GetView (int position, View convertView, ViewGroup parent)
			{
				bool add = convertView == null;
				View view = convertView ?? activity.LayoutInflater.Inflate (Resource.Layout.palletRow, parent, false);
				var prod = products [position];

				TextView tv = view.FindViewById<TextView> (Resource.Id.descriptionTV);
				tv.Text = prod.Product.Name;
				// The tag keeps the product id so the click handler can look the product up again.
				view.Tag = prod.Product.Id;

				TextView nitWeightTV = view.FindViewById<TextView>(Resource.Id.palletNetWeightTV);
				if (nitWeightTV != null) {
					nitWeightTV.Text = prod.ParameterValueSt;
				}

				// The handler is attached only to newly inflated views. A recycled view keeps its
				// handler, and its tag was updated above, so a click always reads the current row.
				if(add) {
					view.Click += View_Click;
				}
				return view;
			}

			void View_Click (object sender, EventArgs e)
			{
				int prodId = (int)((sender as View).Tag);

				ProductEx product = ProductEx.Find (prodId);

				activity.GoToProduct (product, false);
			}
		}

		void ContinueGoToProduct (ProductEx product, UnitOfMeasure uom, bool fromScan)
		{
			ItemReceiptEx po = ItemReceiptEx.Find (poId);
			ProgressDialog progress = ProgressDialog.Show (this, "", "Loading", true);
			ThreadPool.QueueUserWorkItem (delegate(object state) {
				bool error = false;

				// A null unit on either side counts as id 0, so a detail with no unit matches a
				// null uom (0 == 0).
				ItemReceiptMasterDetailEx masterDet = po.Details.FirstOrDefault (x=>x.Product.Id == product.Id && (x.UoM?.Id ?? 0) == (uom?.Id ?? 0));

				try {
					if (masterDet == null) {
						masterDet = new ItemReceiptMasterDetailEx () {
							Product = product,
							UoM = uom
						};

						DataAccessEx.AddPOMasterDetail (po, masterDet);
					}
				} catch (Exception ex) {
					Logger.CreateLog (ex);
					error = true;
				}

				RunOnUiThread (() => {
					progress.Dismiss ();
					ReleaseScanner ();

					if (error) {
						this.DisplayDialog(GetString (Resource.String.error), "Error Updating Inventory");
						return;
					}

					Type nextIntent = typeof(NewItemReceiptActivity);
					Intent intento = new Intent (this, nextIntent);
					intento.AddFlags (ActivityFlags.ClearTop);

					Intent intent = new Intent (this, typeof(NewItemReceiptDetailsActivity));

					// A detail with nothing received yet, which includes a newly created one,
					// opens the receive-item screen instead of the details screen.
					if (masterDet.TotalReceived == 0)
						intent = new Intent (this, ElmetroActivityManager.GetTypeForReceiveItemActivity());
					
					intent.PutExtra ("PoIdIntent", po.UniqueId);
					intent.PutExtra ("MasterDetId", masterDet.UniqueId);

					intent.PutExtra ("PalletId", _palletId);

					if (fromScan)
						intent.PutExtra ("FromScannerIntent", 1);

					StartActivity (intent);
					// Closing this list keeps it off the back stack behind the next screen.
					Finish ();
				});
			});
		}
	}
}
