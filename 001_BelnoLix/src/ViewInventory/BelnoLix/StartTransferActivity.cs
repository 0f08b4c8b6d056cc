/*
 * Lists inventory that can be transferred, grouped by product, and starts a transfer from a chosen
 * line. RefreshButton loads one page on a worker thread with the current search text and search
 * option, groups the lines by product id, and then binds them on the UI thread. Each product
 * header gets a nested child adapter for its lines. A tap on a line, or a scan that resolves to a
 * single result, goes through AddValue. AddValue replaces the shared current transfer, saves it
 * and opens the details screen.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Views;
using Android.Widget;
using DrameTia;
using BelnoLix.Activities;

namespace BelnoLix
{
	[Activity(Label = "Start Transfer", MainLauncher = false, LaunchMode = LaunchMode.SingleTask, Exported = true, ConfigurationChanges = global::Android.Content.PM.ConfigChanges.Orientation | global::Android.Content.PM.ConfigChanges.ScreenSize, ScreenOrientation = ScreenOrientation.Portrait),
	IntentFilter(new [] { "elmetro.NewStartTransfer" }, Categories=new string[]{Android.Content.Intent.CategoryDefault})]
	public class StartTransferActivity : PagingActivity
	{
		private object lockedObject = new object();
		// Flat result of the last load, kept so the scan callbacks can check whether exactly one
		// line came back.
		private List<SiteInventoryEx> inventories = new List<SiteInventoryEx>();
		bool isRunning = false;
		protected int searchBy = 0;
		// Order matters: searchBy is an index into this list, and the scan handlers look positions
		// up with IndexOf (Product 0, Location 1, Inventory Parameter 2).
		protected List<string> searchOptions = new List<string> { "Product", "Location", "Inventory Parameter" };
		private ListAdapter adapter;

		private List<T> list = new List<T>();
		// Pairs a product with its inventory lines. It derives from Java.Lang.Object so it can be
		// returned from GetItem and stored in a view Tag.
		private class T : Java.Lang.Object
		{
			public ProductEx Product { get; set; }
			public List<SiteInventoryEx> Lines { get; set; }
		}

		protected override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);

			SetContentView(Resource.Layout.NewItemReceiptActivity);

			RequestedOrientation = ScreenOrientation.Portrait;

			InitializeActivity();
			var newItemButton = FindViewById<Button>(Resource.Id.newItemBtn);
			newItemButton.Visibility = ViewStates.Gone;
			searchByButton.Click += SearchByBtn_Click;

			Intent.Dispose();
		}
		private void SearchByBtn_Click(object sender, EventArgs e)
		{
			var alert = new AlertDialog.Builder(this);
			alert.SetTitle("Search By");
			// Holds the tentative choice so that cancelling the dialog leaves searchBy unchanged.
			int which = searchBy;
			alert.SetSingleChoiceItems(searchOptions.ToArray(), searchBy, (s, h) =>
			{
				which = h.Which;
			});
			alert.SetCancelable(false);
			alert.SetPositiveButton(GetString(Resource.String.okay), (w, q) =>
			{
				searchBy = which;
				// With no search text there is nothing to re-filter, so the list is only reloaded
				// when criteria exist.
				if (!string.IsNullOrEmpty(searchCriteria))
					RefreshButton();
			});
			alert.SetNegativeButton(GetString(Resource.String.cancel), (w, q) =>
			{
			});
			Dialog diag = alert.Create();
			diag.Show();
		}
		protected override void OnResume()
		{
			base.OnResume();

			// After logout neither the state registration nor the reload runs.
			if (DrameTia.ElmetroActivityEx.loguedOut)
				return;

			try
			{
				// Registers this activity in the shared state list, keyed by its full type name,
				// only if no entry exists yet. Failures are logged, and the reload still runs.
				var activityState = DrameTia.ActivityState.GetState(this.GetType().FullName);
				if (activityState == null)
				{
					activityState = new DrameTia.ActivityState();
					activityState.ActivityType = this.GetType().FullName;
					DrameTia.ActivityState.AddState(activityState);
				}
			}
			catch (Exception x)
			{
				Logger.CreateLog(x);
			}

			RefreshButton();
		}

		protected override void RefreshButton(Action action = null)
		{
			pagesLayout.Visibility = ViewStates.Invisible;

			var progressDialog = Android.App.ProgressDialog.Show(this, "", "Loading", true);

			ThreadPool.QueueUserWorkItem(state =>
			{
				bool error = false;
				try
				{
					// count is passed by reference, so the data call can update it along with
					// returning the page.
					inventories = DrameTia.DataAccessEx.GetInventoryToTransfer(ref count, qtyToShow, index, searchCriteria, searchOptions[searchBy]);

					list = new List<T>();

					// Groups by product id in order of first appearance, for example lines A(5),
					// B(7), C(5) give [5: A, C] and [7: B]. A group is created only when a line is
					// added, so no group's Lines is ever empty.
					foreach (var item in inventories)
					{
						var pair = list.FirstOrDefault(x => x.Product.Id == item.Product.Id);
						if (pair == null)
						{
							pair = new T { Product = item.Product, Lines = new List<SiteInventoryEx>() };
							list.Add(pair);
						}

						pair.Lines.Add(item);
					}
				}
				catch (Exception exc)
				{
					Logger.CreateLog(exc);
					error = true;
				}
				finally
				{
					RunOnUiThread(() =>
					{
						progressDialog.Dismiss();

						if (error)
						{
							this.DisplayDialog(GetString(Resource.String.error), "Error getting inventories");
							return;
						}

						// Results are not shown when another activity is on top; control moves on
						// through LoadNextActivity instead.
						if (!IsActivityOnTop())
						{
							LoadNextActivity();
							return;
						}

						// A caller-supplied action replaces the default binding, so the action
						// must bind the list itself if it wants it shown.
						if (action != null)
						{
							action();
							return;
						}

						adapter = new ListAdapter(this, list);

						listView.Adapter = adapter;

						Refresh();
					});
				}
			});
		}


		public override bool OnKeyDown(Keycode keyCode, KeyEvent e)
		{
			if (keyCode == Keycode.Back)
			{
				GoBack();
			}

			// Every key is reported as handled, not only Back.
			return true;
		}

		private void GoBack()
		{
			Type type = typeof(NewMainActivity);
			Intent intent = new Intent(this, type);
			// Trims the saved activity states back to the main screen before clearing the stack
			// above it.
			ActivityState.RemoveStatesUntilGetType(type.FullName);
			intent.AddFlags(ActivityFlags.ClearTop);
			StartActivity(intent);
		}

		protected override void OnDestroy()
		{
			base.OnDestroy();

			if (listView != null)
				listView.Dispose();

			listView = null;

			GC.Collect();
		}

		private void AddValue(SiteInventoryEx inv)
		{
			// Replaces any earlier current transfer. Original, current and to-transfer quantities
			// all start at the full on-hand quantity.
			TransferEx.CurrentTransfer = new TransferEx() { SiteFrom = inv.Site };
			TransferEx.CurrentTransfer.Product = inv.Product;
			TransferEx.CurrentTransfer.OriginalQty = inv.Qty;
			TransferEx.CurrentTransfer.Qty = inv.Qty;
			TransferEx.CurrentTransfer.QtyToTransfer = inv.Qty;
			// Uses the product's base unit; FirstOrDefault yields null when the family has no base
			// unit.
			TransferEx.CurrentTransfer.UoM = inv.Product.UoMFamily.FirstOrDefault(x => x.IsBase);
			TransferEx.CurrentTransfer.QrUniqueId = inv.QRUniqueId;
			TransferEx.CurrentTransfer.ParameterValues = inv.ParameterValues;
			TransferEx.CurrentTransfer.Soli = inv.Soli;
			TransferEx.CurrentTransfer.SalesOrder = inv.SalesOrder;
			TransferEx.CurrentTransfer.ShipmentNumber = inv.ShipmentNumber;

			TransferEx.CurrentTransfer.Save();

			Intent transferDetailIntent = new Intent(this, typeof(TransferDetailsActivity));
			this.StartActivity(transferDetailIntent);
		}

		public override void OnDecodeData(object sender, EventArgs e)
		{
			RunOnUiThread(() =>
			{
				SetScannerWorking();
				Logger.CreateLog("NewItemReceiptActivity OnDecodeData");

				try
				{
					string data = (string)sender;

					var product = this.FindScannedProductEx(data);
					if (product != null)
					{
						// Only an exact UPC or SKU match searches by product name. Otherwise, with
						// the customization flag set, the raw scan is searched as an inventory
						// parameter, and with the flag unset nothing is searched.
						if (product.UPC == data || product.SKU == data)
						{
							searchBy = 0;
							// Resets to the first page because the search criteria changed.
							index = 0;
							searchCriteria = product.Name.ToLower();
							RefreshButton(() =>
							{
								// A single match skips the list and starts the transfer directly.
								if (inventories.Count == 1)
								{
									AddValue(inventories[0]);
								}
								else
								{
									adapter = new ListAdapter(this, list);

									listView.Adapter = adapter;

									Refresh();
								}
							});
						}
						else if (DrameTia.Config.BrarenoCustomization)
						{
							searchBy = searchOptions.IndexOf("Inventory Parameter");
							index = 0;
							searchCriteria = data.ToLower();
							RefreshButton(() =>
							{
								if (inventories.Count == 1)
								{
									AddValue(inventories[0]);
								}
								else
								{
									adapter = new ListAdapter(this, list);

									listView.Adapter = adapter;

									Refresh();
								}
							});
						}
					}
				}
				catch (Exception exc)
				{
					exc.ManageException();
				}

				// RefreshButton only queues its work, so the scanner is released before the load
				// finishes.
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
					var decoder = sender as BarcodeDecoder;

					if (!decoder.IsValid)
					{
						this.DisplayDialog(GetString(Resource.String.alert), "The scanned barcode is not in the correct format");
						ReleaseScanner();
						return;
					}

					// Non-bin codes search by the product's name, and bin codes search by the name
					// of the scanned location.
					if (!decoder.IsBin)
					{
						ProductEx p = ProductEx.Find(decoder.ProductId);
						searchBy = searchOptions.IndexOf("Product");
						index = 0;
						searchCriteria = p.Name.ToLower();
						RefreshButton();
					}
					else
					{
						var site = SiteEx.FindScannedSite(decoder);

						if (site == null)
						{
							this.DisplayDialog(GetString(Resource.String.alert), "Scanned location not found");
							ReleaseScanner();
							return;
						}
						searchBy = searchOptions.IndexOf("Location");
						index = 0;
						searchCriteria = site.Name.ToLower();
						RefreshButton();
					}
				}
				catch (Exception exc)
				{
					exc.ManageException();
				}
				ReleaseScanner();
			});
		}

		private class ListAdapter : BaseAdapter
		{
			StartTransferActivity activity;
			List<T> list;

			List<ListAdapter2> productAdapters = new List<ListAdapter2>();
			public ListAdapter(StartTransferActivity context, List<T> list)
			{
				activity = context;
				this.list = list;

				// One child adapter per product group is built up front and reused each time that
				// header row is bound.
				foreach (var header in list)
				{
					productAdapters.Add(new ListAdapter2(context, header.Lines));
				}
			}
			public override int Count
			{
				get { return list.Count; }
			}
			public override Java.Lang.Object GetItem(int position)
			{
				return list[position];
			}
			public override long GetItemId(int position)
			{
				return list[position].Product.Id;
			}
			public override View GetView(int position, View convertView, ViewGroup parent)
			{
				bool v = convertView == null;

				View view = convertView ?? activity.LayoutInflater.Inflate(Resource.Layout.StartTransferHeaderRow, parent, false);
				var item = list[position];
				var label = view.FindViewById<TextView>(Resource.Id.label1);
				label.Text = item.Product.Name;
				var itemList = view.FindViewById<NonScrollListView>(Resource.Id.itemList);

				// Header rows nest a non-scrolling list that shows all lines of the product.
				itemList.Adapter = productAdapters[position];

				label.Tag = item;
				// The click handler is attached only to newly inflated views. Since Tag is reset
				// on every bind, a recycled view's handler reads the current group.
				if (v)
				{
					label.Click += Header_Click;
				}

				return view;
			}
			private void Header_Click(object sender, EventArgs e)
			{
				View v = sender as View;
				T line = v.Tag as T;

				// Products with several lines open a separate screen keyed by product id; a single
				// line starts the transfer at once.
				if (line.Lines.Count > 1)
				{
					Intent intent = new Intent(activity, typeof(TransferActivity));
					intent.PutExtra("ProdIdIntent", line.Product.Id);
					activity.StartActivity(intent);
					return;
				}

				activity.AddValue(line.Lines[0]);
			}
		}

		private class ListAdapter2 : BaseAdapter
		{
			StartTransferActivity activity;
			List<SiteInventoryEx> inventories;
			public ListAdapter2(StartTransferActivity context, List<SiteInventoryEx> inventories)
			{
				activity = context;
				this.inventories = inventories;
			}
			public override int Count
			{
				get { return inventories.Count; }
			}
			public override Java.Lang.Object GetItem(int position)
			{
				return inventories[position];
			}
			public override long GetItemId(int position)
			{
				// Returns the product id, so all rows in one group share the same id.
				return inventories[position].ProductId;
			}
			public override View GetView(int position, View convertView, ViewGroup parent)
			{
				var v = convertView == null;

				View view = convertView ?? activity.LayoutInflater.Inflate(Resource.Layout.StartTransferRow, parent, false);
				var inv = inventories[position];
				var t = view.FindViewById<TextView>(Resource.Id.label1);
				var q = view.FindViewById<TextView>(Resource.Id.qtyTextView);
				// Shows on-hand quantity with the base unit and the location on two lines. The
				// other text view holds the parameter values.
				t.Text = "OH: " + inv.Qty + " " + inv.Product.BaseUoM;
				t.Text += "\nLocation: " + inv.Site.Name;
				q.Text = inv.ParameterValueToString(true, true);


				view.Tag = inv;
				if (v)
				{
					view.Click += View_Click;
				}

				return view;
			}
			private void View_Click(object sender, EventArgs e)
			{
				View v = sender as View;
				SiteInventoryEx holder = v.Tag as SiteInventoryEx;
				activity.AddValue(holder);
			}
		}
	}
}
