/*
 * Lets a user choose quantities of inventory items and append them as new lines to an existing
 * picking order. OnCreate loads the order from the id in the intent, and RefreshButton fetches a
 * page of items on a worker thread and binds them through ItemsAdapter. Each row's quantity button
 * opens a dialog that records the amount on the item and in toAdd. Save writes toAdd to a
 * temporary file and hands it to DataAccessEx.AddNewLinesToPicking. Barcode scans, QR scans and
 * the Search By dialog set searchBy, index and searchCriteria, then reload the list through Search
 * and RefreshButton.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;
using DrameTia;


namespace BelnoLix
{
	// Add Product
	[global::Android.App.ActivityAttribute(Label = "Add Product", MainLauncher = false, LaunchMode = global::Android.Content.PM.LaunchMode.SingleTop,
		 ConfigurationChanges = global::Android.Content.PM.ConfigChanges.Locale | global::Android.Content.PM.ConfigChanges.Orientation | global::Android.Content.PM.ConfigChanges.ScreenSize,
		 ScreenOrientation = global::Android.Content.PM.ScreenOrientation.Portrait, Exported = true)]
	[global::Android.App.IntentFilterAttribute(new string[] { "elmetro.AddPickingProduct" }, Categories = new string[] { "android.intent.category.DEFAULT" })]
	public class AddPickingProductActivity : PickingPagingActivity
	{
		// The order of these labels matters: searchBy indexes into this list, the chosen label
		// text is passed to GetProductToAdd, and scanProduct looks up "Inventory Parameter" by its
		// text.
		List<string> searchOptions = new List<string> { "Product", "Inventory Parameter" };
		// Index into searchOptions; it starts at 0, so searches are by product until the user or a
		// scan changes it.
		int searchBy;

		Button saveButton;
		// Holds only the page most recently loaded by RefreshButton and is replaced on every
		// reload.
		List<PickingAddItem> list = new List<PickingAddItem>();

		/// <summary>
		/// Current items to add to the picking slip
		/// </summary>
		List<PickingAddItem> toAdd = new List<PickingAddItem>();

		// Rebuilt on every successful reload; QtyButtonClicked calls NotifyDataSetChanged on it,
		// so it must exist before any quantity is edited.
		ItemsAdapter adapter;
		protected override void OnCreate(Bundle savedInstanceState)
		{				
			base.OnCreate(savedInstanceState);
            InitializeActivity();				

			// The order id comes from the launching intent; if no order is found, the screen
			// closes with a Canceled result.
			orderId = Intent.GetStringExtra("OrderIdIntent");
			order = OrderEx.Find(orderId);
			if (order == null)
			{
				var intentback = new Intent();
				// Put your values you want to send back here
				SetResult(Result.Canceled, intentback);
				// Call finish to complete the activity
				Finish();
				// Finish does not end OnCreate, so this return keeps FillPickingFields and the
				// first load from running with a null order.
				return;
			}

			// Get fields
			FillPickingFields();

			// The first load uses the default search option and whatever paging and criteria the
			// base class holds.
			RefreshButton();
		}

		protected override void InitializeActivity()
		{
            // The layout is set before the FindViewById calls below, because FindViewById searches
            // the current content view.
            SetContentView(Resource.Layout.add_prod_picking_layout);

            RequestedOrientation = ScreenOrientation.Portrait;

			base.InitializeActivity();

			saveButton = FindViewById<Button>(Resource.Id.saveBtn);
			saveButton.Click += SaveButton_Click;

			searchByButton.Click += SearchByButton_Click;			
		}

		void SearchByButton_Click(object sender, EventArgs e)
		{
			Android.App.AlertDialog.Builder alert = new Android.App.AlertDialog.Builder(this);
			alert.SetTitle("Search By");

			// The choice is held in a local copy, so Cancel leaves searchBy unchanged and only OK
			// commits it.
			var selectedIndex = searchBy;

			alert.SetSingleChoiceItems(searchOptions.ToArray(), searchBy, (a, b) =>
			{
				selectedIndex = b.Which;
			});
			alert.SetCancelable(false);

			alert.SetPositiveButton(GetString(Resource.String.ok), (a, b) =>
			{
				searchBy = selectedIndex;

				// The list reloads only when there is search text; otherwise the new option takes
				// effect on the next search.
				if (!string.IsNullOrEmpty(searchCriteria))
				{
					RefreshButton();
				}
			});

			alert.SetNegativeButton(GetString(Resource.String.cancel), (a, b) => { });
			Android.App.AlertDialog dialog = alert.Create();
			dialog.Show();
		}

		void SaveButton_Click(object sender, EventArgs e)
		{
			// Loader
			var progress = ProgressDialog.Show(this, "", "Loading", true);

			ThreadPool.QueueUserWorkItem(o =>
			{
				// Captured on the worker thread so the UI-thread callback in finally can tell
				// success from failure.
				WarehouseException wex = null;
				var tempFile = Path.GetTempFileName();
				try
				{
					using (var sw = new StreamWriter(tempFile))
					{
                        foreach (var detail in toAdd.Where(x => x.QtyToTake > 0))
                        {
                            sw.WriteLine($"{detail.ProductId}{'\u0014'}{detail.QrUniqueId}{'\u0014'}{detail.QtyToTake}");
                        }
                    }


					DataAccessEx.AddNewLinesToPicking(order, tempFile);
				}
				catch (WarehouseException ex)
				{
					Logger.CreateLog(ex);
					wex = ex;
				}
				finally
				{
					RunOnUiThread(() =>
					{
						progress.Dismiss();

						if (wex != null)
						{
							this.DisplayDialog(GetString(Resource.String.attention), wex.Message, GetString(Resource.String.ok), (a, b) =>
							{
								// On a transaction-status error the local order is deleted and the
								// user is sent back to NewOrderHeaderActivity, with ClearTop and
								// the stored activity states trimmed down to that screen.
								if (wex.Type == WarehouseExceptionType.TransactionStatus)
								{
									order.Delete();

									Type t = typeof(NewOrderHeaderActivity);
									var activity2 = new Intent(this, t);
									ActivityState.RemoveStatesUntilGetType(t.FullName);
									activity2.AddFlags(ActivityFlags.ClearTop);
									StartActivity(activity2);
									return;
								}

								// Process canceled
								var intentback = new Intent();
								SetResult(Result.Canceled, intentback);
								// Call finish to complete the activity
								Finish();
							});
							// The result for the error path is set inside the dialog callback;
							// this return keeps the success path below from also finishing with
							// Ok.
							return;
						}

						// Should return to the previous screen
						var intent = new Intent();
						SetResult(Result.Ok, intent);
						// Call finish to complete the activity
						Finish();
					});
				}
			});
		}

		// Back closes with a Canceled result. The method returns true for every key, so no key
		// reaches the base handler.
		public override bool OnKeyDown([GeneratedEnum] Keycode keyCode, KeyEvent e)
		{
			if (keyCode == Keycode.Back)
			{
				var intentback = new Intent();
				// Put your values you want to send back here
				SetResult(Result.Canceled, intentback);
				// Call finish to complete the activity
				Finish();
				return true;
			}

			return true;
		}

		protected override void RefreshButton(Action action = null)
		{
			// Hide the paging buttons
			pagesLayout.Visibility = ViewStates.Invisible;

			// Loader
			var progress = ProgressDialog.Show(this, "", "Loading", true);

			// Paging state is passed in: count is by ref so the call can update the total, and
			// qtyToShow and index pick the page.
			ThreadPool.QueueUserWorkItem(o =>
			{
				var error = false;

				try
				{
					list = DataAccessEx.GetProductToAdd(ref count, qtyToShow, index, searchCriteria, searchOptions[searchBy]);
				}
				catch (Exception ex)
				{
					Logger.CreateLog(ex);
					error = true;
				}
				finally
				{
					RunOnUiThread(() =>
                    {
                        progress.Dismiss();

                        // On failure the old adapter stays bound, and the paging buttons stay
                        // hidden.
                        if (error)
                        {
                            progress.Dismiss();
                            this.DisplayDialog(GetString(Resource.String.attention), "Error getting the current inventory");
                            return;
                        }

                        // A new adapter is created from the new page, so row views show the fresh
                        // list.
                        adapter = new ItemsAdapter(this, list);
                        listView.Adapter = adapter;

                        Refresh();
                    });
				}
			});
		}

		void QtyButtonClicked(PickingAddItem detail)
		{
			Android.App.AlertDialog.Builder alert = new Android.App.AlertDialog.Builder(this);
			alert.SetTitle(detail.Product.Name);

			var layout = LayoutInflater.From(this);
			var promptView = layout.Inflate(Resource.Layout.prompt_quantity, null);

			// The prompt starts at 1 unless the item already has a quantity to take.
			var quantity = 1.0;

			if (detail.QtyToTake > 0)
				quantity = detail.QtyToTake;

			var qtyTV = promptView.FindViewById<EditText>(Resource.Id.qtyTV);
			qtyTV.Text = quantity.ToString();
			qtyTV.SetSelectAllOnFocus(true);

			var unitOfMeasure = detail.Product.UoMFamily.FirstOrDefault(x => x.IsDefault);
			var uomTV = promptView.FindViewById<TextView>(Resource.Id.uomTV);
			uomTV.Text = unitOfMeasure != null ? unitOfMeasure.Name : "";

			var typeTV = promptView.FindViewById<Button>(Resource.Id.typeTV);
			typeTV.Visibility = ViewStates.Gone;

			var parValueBtn = promptView.FindViewById<Button>(Resource.Id.parValue);
			parValueBtn.Text = detail.ParameterValueToString(false);

			qtyTV.RequestFocus();

			alert.SetView(promptView);

			alert.SetPositiveButton(GetString(Resource.String.ok), (sender1, e1) =>
			{
				try
				{                    
					var qty = string.IsNullOrEmpty(qtyTV.Text) ? 0 : Convert.ToDouble(qtyTV.Text);

                    // Entries above the available amount are rejected; for example, with Qty 5,
                    // entering 6 shows the warning and keeps the old value.
                    if (qty > detail.Qty)
					{
						this.DisplayDialog(GetString(Resource.String.attention), "You cannot take more than the quantity in the inventory");
						return;
					}                    

					detail.QtyToTake = qty;

                    // Items are matched on both ProductId and QrUniqueId, so the same product with
                    // different QR ids is kept as separate lines.
                    var pickingItem = toAdd.FirstOrDefault(x => x.ProductId == detail.ProductId && x.QrUniqueId == detail.QrUniqueId);
					// A new item is added even when qty is 0; Save skips such items because it
					// writes only positive quantities.
					if (pickingItem == null)
						toAdd.Add(detail);
					else
					{
						if (qty == 0) // Verify if the user is cleaning the quantity to take
							toAdd.Remove(pickingItem);
						else
							pickingItem.QtyToTake = qty;
					}

					adapter.NotifyDataSetChanged();
				}
				catch (Exception ex)
				{
					Logger.CreateLog(ex);
				}
			});

			alert.SetNegativeButton(GetString(Resource.String.cancel), (sender1, e1) => { });

			alert.SetCancelable(false);

			Android.App.AlertDialog dialog = alert.Create();
			dialog.Show();
			// Forces the soft keyboard open so the quantity can be typed at once.
			dialog.Window.SetSoftInputMode(SoftInput.StateAlwaysVisible);
		}

		#region Adapter

		protected class ItemsAdapter : BaseAdapter
		{
			protected AddPickingProductActivity activity;
			protected List<PickingAddItem> items;

			public ItemsAdapter(AddPickingProductActivity activity, List<PickingAddItem> items)
			{
				this.activity = activity;
				this.items = items;
			}

			public override int Count { get { return items.Count; } }

			public override Java.Lang.Object GetItem(int position) { return items[position]; }

			/// <summary>
			/// The row position doubles as the id, so ids are only stable within one loaded page.
			/// </summary>
			public override long GetItemId(int position) { return position; }

			public override View GetView(int position, View convertView, ViewGroup parent)
			{
				var newView = convertView == null;
				View view = convertView ?? activity.LayoutInflater.Inflate(Resource.Layout.add_inventory_view, parent, false);

				var item = items[position];

				var nameTV = view.FindViewById<TextView>(Resource.Id.nameTV);
				var qtyTV = view.FindViewById<TextView>(Resource.Id.qtyTV);
				var parTV = view.FindViewById<TextView>(Resource.Id.parTV);
				var qtyToTakeLabel = view.FindViewById<TextView>(Resource.Id.addInventoryQtyLabel);
				var qtyToTakeButton = view.FindViewById<Button>(Resource.Id.qtyToTakeButton);
				var alertTV = view.FindViewById<TextView>(Resource.Id.alert_label);
				var expiredTV = view.FindViewById<TextView>(Resource.Id.expired_label);
				var lotTV = view.FindViewById<TextView>(Resource.Id.lotTV);

                alertTV.Visibility = expiredTV.Visibility = lotTV.Visibility = ViewStates.Gone;

				nameTV.Text = item.Product.Name;
				qtyTV.Text = "Available Qty: " + item.Qty.ToString();
				qtyToTakeLabel.Text = "Qty To Add";
				parTV.Text = item.ParameterValueToString();
				qtyToTakeButton.Text = item.QtyToTake.ToString();

				if (item.QtyToTake > 0)
					qtyToTakeButton.SetBackgroundResource(Resource.Drawable.green_rounded);
				else
					qtyToTakeButton.SetBackgroundResource(Resource.Drawable.rounded);

				// Tag is refreshed on every bind, so a recycled row's handler always acts on the
				// item now shown.
				qtyToTakeButton.Tag = item;

				// The click handler is attached only when the view is first inflated, so recycled
				// rows never gain a second handler.
				if (newView)
					qtyToTakeButton.Click += QtyButton_Click;

				return view;
			}

			void QtyButton_Click(object sender, EventArgs e)
			{
				var item = (sender as View).Tag as PickingAddItem;
				activity.QtyButtonClicked(item);
			}
		}
		#endregion

		#region Scanning

		// The scanned text arrives as the sender.
		public override void OnDecodeData(object sender, EventArgs e)
		{
			RunOnUiThread(() =>
			{
				scanProduct((string)sender);
			});
		}

		void scanProduct(string data)
		{
			// Loader
			var progress = ProgressDialog.Show(this, "", "Loading", true);

			ThreadPool.QueueUserWorkItem(state =>
			{
				try
				{
					SetScannerWorking();

					// The product lookup runs on the worker thread; only dialogs and searches are
					// posted back to the UI thread.
					var product = ActivityExtensionMethods.GetProduct(data);

					if (product == null)
					{
						ReleaseScanner();

						RunOnUiThread(() =>
						{
							progress.Dismiss();
							this.DisplayDialog(GetString(Resource.String.attention), "There is no inventory for the scanned product.");
						});
						return;
					}

					RunOnUiThread(() =>
					{
						progress.Dismiss();

						// An exact UPC or SKU match searches by product name. Otherwise, when
						// Config.BrarenoCustomization is on, the scanned text is searched as an
						// inventory parameter; if neither applies, nothing more happens.
						if (product.UPC == data || product.SKU == data)
						{
							searchBy = 0;
							index = 0;
							searchCriteria = product.Name.ToLower();
							Search();
							return;
						}

						if (Config.BrarenoCustomization)
						{
							searchBy = searchOptions.IndexOf("Inventory Parameter");
							index = 0;
							searchCriteria = data.ToLower();

							Search();

							return;
						}
					});

				}
				catch (Exception ee)
				{
					RunOnUiThread(() =>
					{
						progress.Dismiss();
						ActivityExtensionMethods.ManageException(ee);
					});
				}

				ReleaseScanner();
			});
		}

		// Shows the criteria as a label and hides the search input before reloading. index is
		// reset to 0 by the scan handlers before they call this.
		void Search()
		{
			searchedText.Text = searchCriteria;
			searchedText.Visibility = ViewStates.Visible;
			searchClose.Visibility = ViewStates.Gone;
			searchBar.Visibility = ViewStates.Gone;

			HideKeyBoard();

			// searching is cleared here before the reload starts.
			searching = false;
			RefreshButton();
		}

		public override void OnDecodeDataQR(object sender, EventArgs e)
		{
			RunOnUiThread(() =>
			{
				Logger.CreateLog("ProductsFragment Activity_HandleData");

				try
				{
					SetScannerWorking();

					// The sender is expected to be a decoded QR payload.
					var data = sender as BarcodeDecoder;

					if (!data.IsValid)
					{
						this.DisplayDialog(GetString(Resource.String.attention), "The scanned barcode is not in the correct format");
						ReleaseScanner();
						return;
					}

					// Only product codes start a search; bin codes are accepted but do nothing
					// here.
					if (!data.IsBin)
					{
						// Unlike scanProduct, this lookup runs on the UI thread.
						var product = ProductEx.Find(data.ProductId);

						if (product == null)
						{
							this.DisplayDialog(GetString(Resource.String.attention), "There is no inventory for the scanned product.");
							ReleaseScanner();
							return;
						}

						searchBy = 0;
						index = 0;
						searchCriteria = product.Name.ToLower();
						Search();
					}
				}
				catch (Exception ex)
				{
					ActivityExtensionMethods.ManageException(ex);
				}

				// Runs after the try block, so the scanner is released even after a successful
				// search or a handled exception.
				ReleaseScanner();
			});
		}

		#endregion
	}
}
