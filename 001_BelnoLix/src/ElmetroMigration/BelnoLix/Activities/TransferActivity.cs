/*
 * Lists inventory that can be picked for a stock transfer: either every location holding one
 * product or every product at one site. It then opens the transfer details screen for the chosen
 * record. The product or site id comes from the intent, or else from the saved ActivityState. Each
 * resume reloads inventory on a worker thread and groups it by the other dimension before binding.
 * A search box filters groups by header name or by inventory parameter text. Scans either open a
 * single matching record directly or fill the search box, and choosing a record fills the shared
 * TransferEx.CurrentTransfer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.OS;
using Android.Text;
using Android.Text.Style;
using Android.Views;
using Android.Widget;
using Android.Runtime;
using DrameTia;
using System.Threading;

namespace BelnoLix
{
	[Activity (Label = "Transfer", Exported = true, MainLauncher = false, LaunchMode = Android.Content.PM.LaunchMode.SingleTask, ConfigurationChanges = Android.Content.PM.ConfigChanges.ScreenSize | Android.Content.PM.ConfigChanges.Orientation | Android.Content.PM.ConfigChanges.KeyboardHidden, ScreenOrientation = ScreenOrientation.Portrait)]
	[IntentFilter(new[] { "elmetro.NewTransfer" }, Categories = new[] { "android.intent.category.DEFAULT" })]	
	public class TransferActivity : ElmetroScanActivityEx
	{
		// A non-zero product id selects product mode, where groups are sites; otherwise the
		// activity runs in site mode and groups are products.
		int productId=0;
		int siteId=0;
		SiteEx site;
		ProductEx product;
		bool transferOfProduct = true;
		ListView listView;
		SearchView searchView;
		TextView textView;
		string searchCriteria = "";
		// Index 0 filters on group headers and index 1 on inventory parameter text; searchBy
		// indexes this list.
		protected List<string> searchOptions=new List<string>(){"Product","Inventory Parameter"};
		protected int searchBy = 0;
		Button searchByBtn;
		// Grouped inventory built by UpdateInventory; RefreshAdapters filters it but never changes
		// it.
		List<T> list;

		// Holds every loaded record, including those at sites not used for transfer, and scan
		// matching reads from it rather than from the grouped list.
		List<SiteInventoryEx> inventories = new List<SiteInventoryEx>();
		protected override void OnCreate (Bundle savedInstanceState)
		{
			base.OnCreate (savedInstanceState);
			
            productId = Intent.GetIntExtra("ProdIdIntent", 0);

            // An intent without the extra reads 0, so the id stored by an earlier OnResume is used
            // instead.
            if (productId==0)
            {
                var states = ActivityState.GetState(GetType().FullName);
                if (states != null )
                {
                    if (states.State.ContainsKey("ProdIdIntent"))
                    {
                        productId = Convert.ToInt32(states.State["ProdIdIntent"]);
                    }
                }
            }

            siteId = Intent.GetIntExtra("SiteIdIntent", 0);

            if (siteId == 0)
            {
                var states = ActivityState.GetState(GetType().FullName);
                if (states != null)
                {
                    if (states.State.ContainsKey("SiteIdIntent"))
                    {
                        siteId = Convert.ToInt32(states.State["SiteIdIntent"]);
                    }
                }
            }

			site = SiteEx.Find(siteId);

			product = ProductEx.Find(productId);
			
			transferOfProduct = productId != 0;
			if(transferOfProduct) {
				// In product mode the headers are location names, so option 0 is relabelled to
				// match.
				searchOptions[0] = "Location";
			}
			
			SetContentView (Resource.Layout.Transfer);
			RequestedOrientation = ScreenOrientation.Portrait;

			listView = FindViewById<ListView>(Resource.Id.listView);
			
			searchView = FindViewById<SearchView>(Resource.Id.searchView);
			searchView.SetIconifiedByDefault(true);
			searchView.QueryTextChange += SearchBar_QueryTextChange;
			
			textView = FindViewById<TextView>(Resource.Id.textView1);
			textView.Text = transferOfProduct ? product.Name : site.Name;
			
			searchByBtn = FindViewById<Button>(Resource.Id.searchByBtn);
			searchByBtn.Click += SearchByBtn_Click;
			Intent.Dispose();
		}

		void SearchByBtn_Click(object sender, EventArgs e)
		{
			AlertDialog.Builder builder = new Android.App.AlertDialog.Builder (this);
			
			builder.SetTitle ("Search By");
			
			// The pending choice stays local, so Cancel leaves searchBy unchanged and only OK
			// applies it.
			var s = searchBy;
			
			builder.SetSingleChoiceItems (searchOptions.ToArray (),
			                              searchBy,
			                              (a, args) => {
				s = args.Which;
			});
			builder.SetCancelable (false);
			builder.SetPositiveButton (this.GetString(Resource.String.ok), (a, args) => {
				searchBy = s;
				searchView.SetQueryHint(searchOptions[searchBy]);

				// With empty text both filters keep every record, so switching mode then changes
				// nothing visible.
				if(!string.IsNullOrEmpty(searchCriteria)) {
					RefreshAdapters();
				}
			});
			builder.SetNegativeButton (this.GetString(Resource.String.cancel), (a, args) => {});
			
			AlertDialog alert = builder.Create ();
			alert.Show ();
		}
		
		protected override void OnResume ()
		{
			base.OnResume ();

			if (ElmetroActivityEx.loguedOut)
				return;

			try
			{
				var states = ActivityState.GetState(GetType().FullName);
				// The state is stored only when none exists yet, so the ids first saved here are
				// the ones OnCreate falls back to later.
				if (states == null)
				{
					states = new ActivityState();
					states.ActivityType = GetType().FullName;
					states.State["ProdIdIntent"] = productId.ToString();
					states.State["SiteIdIntent"] = siteId.ToString();
					ActivityState.AddState(states);
				}
			}
			catch (Exception err)
			{
				Logger.CreateLog(err);
			}

			UpdateInventory();

			LoadNextActivity();
		}

		void UpdateInventory()
		{
			var progressDialog = ProgressDialog.Show(this, "", "Loading", true);
			ThreadPool.QueueUserWorkItem (o => {
				bool error = false;
				try
				{
					// Product mode loads that product at every site; site mode loads every product
					// at the site.
					if(transferOfProduct) {
						inventories = DataAccessEx.GetInventoryForProduct(productId);
					} else {
						inventories = DataAccessEx.GetInventoryForSite(siteId);
					}

					list = new List<T>();

					foreach (var item in inventories)
					{
						// Records at sites not flagged for transfer are skipped, but they stay in
						// the inventories field. For example, in product mode, two records at site
						// A and one at site B give groups A (2 records) and B (1 record).
						if(item.Site.UsedForTransfer) {
							T l = list.FirstOrDefault(x => !transferOfProduct ? x.HeaderId == item.Product.Id : x.HeaderId == item.Site.Id);
							
							if (l == null)
							{
								l = new T() { inventories = new List<SiteInventoryEx>() };
								if(!transferOfProduct) {
									l.HeaderId = item.Product.Id;
									l.Header = item.Product.Name;
								} else {
									l.HeaderId = item.Site.Id;
									l.Header = item.Site.Name;
								}
								list.Add(l);
							}

							l.inventories.Add(item);
						}
					}
				}                             
				catch (Exception err)
				{
					Logger.CreateLog(err);
					error = true;
				}
				finally {
					// UI work is posted back from the pool thread, and this runs whether or not
					// loading failed.
					RunOnUiThread (() => {
						progressDialog.Dismiss();
						if(error) {
							this.DisplayDialog(GetString(Resource.String.error), "Error getting inventories");
						} else {
							// Clearing the query without submitting still raises QueryTextChange,
							// which resets the search criteria before the explicit refresh.
							searchView.SetQuery("", false);
							searchView.Iconified=true;
							RefreshAdapters();
						}
					});
				}
			});
		}
		
		void SearchBar_QueryTextChange(object sender, SearchView.QueryTextChangeEventArgs e)
		{
			// Text is lowercased so matching is case-insensitive against lowercased headers and
			// parameter strings.
			searchCriteria = e.NewText.ToLower();
			RefreshAdapters();
		}
		
		void RefreshAdapters()
		{
			List<T> listaux = list;
			
			if(searchBy == 0) {
				listaux = listaux.Where (x => x.Header.ToLowerInvariant().Contains (searchCriteria)).ToList ();
			} else {
				// Parameter search builds new groups holding only the matching records, keeping
				// Header but not HeaderId, and drops groups left empty.
				listaux = new List<T>();
				foreach (var item in list) {
					var aux = item.inventories.Where(x => x.ParameterValueToString(true,true).ToLower().Contains(searchCriteria)).ToList();
					if(aux.Count > 0)
						listaux.Add(new T(){ Header=item.Header, inventories=aux });
				}
			}

			listView.Adapter = new ListAdapter (this, listaux);
		}
		
		public override bool OnKeyDown (Keycode keyCode, KeyEvent e)
		{
			if (keyCode == Keycode.Back)
			{
				GoBack();
			}
			// Returning true for every key marks all key events as handled here, not only Back.
			return true;
		}
		
		private void GoBack()
		{
			Type formActivityType = typeof(StartTransferActivity);

			Intent formIntent = new Intent(this, formActivityType);
			// Stored states down to StartTransferActivity are discarded, and ClearTop brings that
			// activity forward by closing the ones above it.
			ActivityState.RemoveStatesUntilGetType(typeof(StartTransferActivity).FullName);
			formIntent.AddFlags(ActivityFlags.ClearTop);
			StartActivity(formIntent);
		}
		
		void AddValue(SiteInventoryEx inv)
		{
			// The transfer is kept in a static so TransferDetailsActivity can read it after it
			// starts.
			TransferEx.CurrentTransfer = new TransferEx()
			{ 
				SiteFrom = inv.Site 
			};
			
			TransferEx.CurrentTransfer.Product = inv.Product;
			// Original, current and to-transfer quantities all start at the on-hand quantity of
			// the chosen record.
			TransferEx.CurrentTransfer.OriginalQty = inv.Qty;
			TransferEx.CurrentTransfer.Qty = inv.Qty;
			TransferEx.CurrentTransfer.QtyToTransfer = inv.Qty;
			// This picks the product's base unit, or null if no unit in the family is flagged as
			// base.
			TransferEx.CurrentTransfer.UoM = inv.Product.UoMFamily.FirstOrDefault(x => x.IsBase);
			TransferEx.CurrentTransfer.QrUniqueId = inv.QRUniqueId;
			TransferEx.CurrentTransfer.ParameterValues = inv.ParameterValues;
			TransferEx.CurrentTransfer.Soli = inv.Soli;
			TransferEx.CurrentTransfer.SalesOrder = inv.SalesOrder;
			TransferEx.CurrentTransfer.ShipmentNumber = inv.ShipmentNumber;

            TransferEx.CurrentTransfer.Save ();
			StartActivity (new Intent (this, typeof(TransferDetailsActivity)));
		}

		// The decoder passes the scanned text as sender; handling runs on the UI thread between
		// SetScannerWorking and ReleaseScanner.
		public override void OnDecodeData (object sender, EventArgs e)
		{
			RunOnUiThread (() => {
				SetScannerWorking();
				Logger.CreateLog("NewItemReceiptActivity OnDecodeData");
				try
				{
					string data = (string)sender;
					var p = this.FindScannedProductEx(data);

					if (p != null)
					{
						var products = inventories.Where(x => x.ProductId==p.Id).ToList();
						
						// The early returns skip the final ReleaseScanner, so each one releases
						// the scanner itself.
						if(products.Count == 0) {
							this.DisplayDialog(GetString(Resource.String.error), "The scanned product isn't available to check in");
							ReleaseScanner();
							return;
						}
						else if(products.Count == 1) {
							AddValue(products[0]);
							ReleaseScanner();
							return;
						}
						
						// A UPC or SKU match searches by header. In site mode the headers are
						// product names, so the product name is queried; in product mode the
						// headers are locations, so an empty query shows them all.
						if(p.UPC == data || p.SKU == data) {
							searchBy = 0;
							searchView.SetQueryHint(searchOptions[searchBy]);
							
							searchView.SetQuery(transferOfProduct ? "" : p.Name, true);
							searchView.Iconified = false;
						} else if(Config.BrarenoCustomization) {
							searchBy = 1;
							searchView.SetQueryHint(searchOptions[searchBy]);
							
							searchView.SetQuery(data, true);
							searchView.Iconified = false;
						}
					}
				}
				catch (Exception err)
				{
					ActivityExtensionMethods.ManageException(err);
				}

				ReleaseScanner();
			});
		}

		public override void OnDecodeDataQR(object sender, EventArgs e)
		{
			RunOnUiThread(() =>
			{
				Logger.CreateLog("NewItemReceiptActivity OnDecodeData");
				SetScannerWorking();
				try
				{
					var qr = sender as BarcodeDecoder;
					
					// For QR labels, the sender is the decoder itself, which carries the parsed
					// fields.
					if (!qr.IsValid) {
						this.DisplayDialog(GetString(Resource.String.error), "The scanned barcode is not in the correct format");
						ReleaseScanner();
						return;
					}

					if (!qr.IsBin)
					{
						var p = ProductEx.Find(qr.ProductId);
						if (p == null)
						{
							this.DisplayDialog(GetString(Resource.String.error), "Product not found");
							ReleaseScanner();
							return;
						}

						// Records must match both the product and the label's unique id, so this
						// narrows further than a plain barcode scan.
						var products = inventories.Where(x => x.ProductId==qr.ProductId && x.QRUniqueId==qr.QRUniqueId).ToList();

						if (products.Count == 0)
						{
							this.DisplayDialog(GetString(Resource.String.error), "The scanned product isn't available to check in");
							ReleaseScanner();
							return;
						}
						else if (products.Count == 1)
						{
							AddValue(products[0]);
							ReleaseScanner();
							return;
						}

						searchBy = 0;
						searchView.SetQueryHint(searchOptions[searchBy]);

						searchView.SetQuery(transferOfProduct ? "" : p.Name, true);
						searchView.Iconified = false;
					}
					else {
						// After this message the code reaches the closing ReleaseScanner like the
						// other non-returning paths.
						this.DisplayDialog(GetString(Resource.String.error), "You must scan the item label");
					}
				}
				catch (Exception err)
				{
					ActivityExtensionMethods.ManageException(err);
				}

				ReleaseScanner();
			});
		}
		
		// A group row: the header text and id, plus its records. It derives from Java.Lang.Object
		// so it can be stored in a view's Tag.
		class T : Java.Lang.Object
		{
			public string Header;
			public int HeaderId { get; set; }
			public List<SiteInventoryEx> inventories = new List<SiteInventoryEx>();
		}
		
		class ListAdapter : BaseAdapter {
			TransferActivity activity;
			List<ListAdapter2> adapters;
			List<T> list = new List<T>();
			/// <summary>
			/// One child adapter per group is built up front, so GetView can index it by row
			/// position.
			/// </summary>
			public ListAdapter (TransferActivity context, List<T> inventories)
			{
				activity = context;
				adapters = new List<ListAdapter2>();
				list = inventories;
				
				foreach (var item in list) {
					adapters.Add(new ListAdapter2(activity, item.inventories));
				}
			}

			public override int Count
			{
				get
				{
					return list.Count;
				}
			}

			public override Java.Lang.Object GetItem(int position)
			{
				return position;
			}

			public override long GetItemId(int position)
			{
				return position;
			}
			
			public override View GetView (int position, View convertView, ViewGroup parent)
			{
				View newView = convertView;
				if (newView == null) {
					newView = activity.LayoutInflater.Inflate(Resource.Layout.TransferHeader, parent, false);
				} 
				
				var obj = list[position];
				var nameTextView = newView.FindViewById<TextView>(Resource.Id.textView1);
				nameTextView.Text = obj.Header;
				
				var adapterListView = newView.FindViewById<NonScrollListView>(Resource.Id.listView);
				adapterListView.Adapter = adapters[position];
				
				// The Tag is reset on every bind, so the single handler on a recycled view always
				// reads the group currently shown.
				nameTextView.Tag = obj;
				// The handler is attached only when the view is first inflated; recycled views
				// already have it, so attaching it again would fire it twice per tap.
				if(convertView == null)
					nameTextView.Click += Header_Click;
				
				return newView;
			}
			
			void Header_Click (object sender, EventArgs e)
			{
				var txt = sender as TextView;
				
				var obj = txt.Tag as T;
				
				// Tapping a header opens details only when its group holds exactly one record.
				if(obj.inventories.Count == 1) {
					activity.AddValue(obj.inventories[0]);
				}
			}
			
			class ListAdapter2 : BaseAdapter {
				TransferActivity activity;
				List<SiteInventoryEx> inventories;
				
				public ListAdapter2 (TransferActivity context, List<SiteInventoryEx> inventories)
				{
					activity = context;
					// The constructor copies the list, so later filtering of the source list does
					// not change rows already bound.
					this.inventories = inventories.ToList();
				}
				
				public override int Count
				{
					get
					{
						return inventories.Count;
					}
				}
				
				public override Java.Lang.Object GetItem(int position)
				{
					return inventories[position];
				}
				
				public override long GetItemId(int position)
				{
					// The product id is used as the row id, so rows for the same product share an
					// id.
					return inventories[position].ProductId;
				}
				
				public override View GetView (int position, View convertView, ViewGroup parent)
				{
					View newView = convertView;
					if (newView == null) {
						newView = activity.LayoutInflater.Inflate(Resource.Layout.TransferProduct, parent, false);
					} 
					
					var obj = inventories[position];
					var ohtextView = newView.FindViewById<TextView>(Resource.Id.textView1);
					var locTextView = newView.FindViewById<TextView>(Resource.Id.textView2);
					var soliTextView = newView.FindViewById<TextView>(Resource.Id.textView3);
					// This shows the on-hand amount with the product's base unit, for example "OH:
					// 12 " followed by the unit name.
					ohtextView.Text = "OH: " + obj.Qty.ToString() + " " + obj.Product.BaseUoM;
					locTextView.Text = obj.ParameterValueToString(true,true);
					soliTextView.Visibility = ViewStates.Gone;
					newView.Tag = obj;
					if(convertView == null) 
						newView.Click += View_Click;
                    
					return newView;
				}
				
				/// <summary>
				/// The bound record is read from the row's Tag, set in GetView, and starts a
				/// transfer for it.
				/// </summary>
				void View_Click (object sender, EventArgs e)
				{
					var view = sender as View;
					
					var obj = view.Tag as SiteInventoryEx;
					
					activity.AddValue(obj);
				}
			}
		}
	}
}
