/*
 * Shows on-hand inventory records grouped by product, lets the user tick single site records, and
 * prints labels for the ticked ones. RefreshButton fetches one page of records on a thread-pool
 * thread through DataAccessEx.CheckInventory, using the paging fields count, qtyToShow and index
 * with the search criteria and chosen option. It groups the records into T by product id, then
 * rebuilds the nested adapters on the UI thread. Scans become a criteria and search mode and call
 * Search, which resets the search bar and reloads. The Selected flag on each record is shared by
 * the checkboxes, the clear button and label printing.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Android.App;
using Android.OS;
using Android.Content;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Android.Graphics;
using DrameTia;
using BelnoLix.Activities;
using System.Threading;

namespace BelnoLix
{
	[Activity(Label = "Check Inventory", MainLauncher = false, ConfigurationChanges = Android.Content.PM.ConfigChanges.ScreenSize | Android.Content.PM.ConfigChanges.Orientation | Android.Content.PM.ConfigChanges.Locale, Exported = true, LaunchMode = Android.Content.PM.LaunchMode.SingleTop, ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait)]
	[IntentFilter(new string[] { "elmetro.NewCheckInventory" }, Categories = new[] { Android.Content.Intent.CategoryDefault })]
	public class CheckInventoryActivity : PagingActivity
	{
		Button printLabelBtn;
		Button clearSelectionBtn;
		// RefreshButton replaces this list on each load, and each adapter keeps its own reference,
		// so a new list needs a new ListAdapter.
		List<T> inventories = new List<T>();
		ListAdapter adapter;
		// Position matters: searchBy indexes this list, the scan handlers use 0 for product and 1
		// for location, and they look up "Inventory Parameter" by its text.
		protected List<string> searchOptions = new List<string>(new string[] { "Product", "Location", "Inventory Parameter" });
		protected int searchBy = 0;
		protected override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);

			SetContentView(Resource.Layout.CheckInventoryActivity);

            RequestedOrientation = Android.Content.PM.ScreenOrientation.Portrait;

            InitializeActivity();

			printLabelBtn = FindViewById<Button>(Resource.Id.printLabelBtn);
            printLabelBtn.Click += PrintLabelBtn_Click;
            clearSelectionBtn = FindViewById<Button>(Resource.Id.clearSelectionBtn);
            clearSelectionBtn.Click += ClearSelectionBtn_Click;

			searchByButton.Click += SearchByBtn_Click;

			RefreshButton();
		}

		private void SearchByBtn_Click(object sender, EventArgs e)
		{
			var alert = new AlertDialog.Builder(this);
			alert.SetTitle("Search By");
			// The dialog edits a local copy, so Cancel leaves searchBy unchanged and only OK
			// commits the choice.
			int idx = searchBy;

			alert.SetSingleChoiceItems(searchOptions.ToArray(), idx,
						(eventHandler, eventArgs) =>
						{
							idx = eventArgs.Which;
						});
			alert.SetCancelable(false);
			alert.SetPositiveButton(GetString(Resource.String.ok), (senderAlert, args) =>
			{
			searchBy = idx;

				// Changing mode reloads only when criteria exist; otherwise the new mode applies
				// at the next search.
				if (!string.IsNullOrEmpty(searchCriteria))
					RefreshButton();

			});
			alert.SetNegativeButton(GetString(Resource.String.cancel), (senderAlert, args) =>
			{
			});

			Dialog dialog = alert.Create();
			dialog.Show();
		}

		void ClearSelectionBtn_Click(object sender, EventArgs e)
		{
			foreach (var group in inventories)
			{
				foreach (var item in group.Inventories)
                {
                    item.Selected = false;
                }
			}

			// Assigning a fresh adapter redraws every row, so the checkboxes pick up the cleared
			// flags.
			adapter = new ListAdapter(this, inventories);
            listView.Adapter = adapter;
		}

		void PrintLabelBtn_Click(object sender, EventArgs e)
		{
			// PrintLabel1 is the callback that receives the copy count; it returns an empty string
			// on success and a failure message otherwise.
			PrinterProvider.PrintLabelDocument(this, PrintLabel1);
		}

		string PrintLabel1(int copies)
		{
			List<SiteInventoryEx> printList = new List<SiteInventoryEx>();

			foreach (var item in inventories)
			{
				printList.AddRange(item.Inventories.Where(x => x.Selected));
			}

			var printer = PrinterProvider.CurrentPrinter();

			List<List<LabelEx>> listPerCopy = new List<List<LabelEx>>();

			List<LabelEx> printLabels = new List<LabelEx>();

			foreach (var item in printList)
			{
				LabelEx labelEx = new LabelEx(item);

                // Each record is added once per copy. A batch is closed when it already holds more
                // than Config.MaxLabelToPrint labels, so a batch can reach MaxLabelToPrint + 1.
                // Example with a max of 2, one record and 5 copies: three labels are added, the
                // fourth iteration closes a batch of 3, and a final batch of 2 follows.
                for (int i = 0; i < copies; i++)
				{
					if (printLabels.Count > Config.MaxLabelToPrint)
					{
						listPerCopy.Add(printLabels);
						printLabels = new List<LabelEx>();
					}

					printLabels.Add(labelEx);
				}
			}

			// The last batch is always added; with nothing selected it is an empty list that is
			// still sent to the printer.
			listPerCopy.Add(printLabels);

			foreach (var item in listPerCopy)
			{
                // The count of 1 is passed because copies are already expanded into the batch. The
                // first failed batch stops the loop, and batches sent before it stay printed.
                if (!printer.PrintLabel(item, ZebraLabelType.ItemReceipt, 1))
                    return GetString(Resource.String.printingfailed);
			}

            return string.Empty;
		}

		public override bool OnKeyDown([GeneratedEnum] Keycode keyCode, KeyEvent e)
		{
			// Returning true for every key means no key reaches the base handler; Back opens
			// NewMainActivity instead of finishing this screen.
			if (keyCode == Keycode.Back)
			{
				GoBack();
			}

			return true;
		}

		void GoBack()
		{
			var type = typeof(NewMainActivity);
			Intent newIntent = new Intent(this, type);
			// Stored states above the main screen are dropped so they match the ClearTop
			// navigation.
			ActivityState.RemoveStatesUntilGetType(type.FullName);
			newIntent.AddFlags(ActivityFlags.ClearTop);
			StartActivity(newIntent);
		}

		protected override void OnResume()
		{
			base.OnResume();

			if (ElmetroActivityEx.loguedOut)
				   return;

			try
			{
				// A state for this activity type is registered only once, before LoadNextActivity
				// runs.
				ActivityState activityState = ActivityState.GetState(this.GetType().FullName);
				if (activityState == null)
				{
					activityState = new ActivityState { ActivityType = this.GetType().FullName };
					ActivityState.AddState(activityState);
				}
			}
			catch (Exception ex)
			{
				Logger.CreateLog(ex);
			}

			LoadNextActivity();
		}
		protected override void RefreshButton(Action action = null)
		{
			pagesLayout.Visibility = ViewStates.Invisible;
            ProgressDialog progress = ProgressDialog.Show(this, "", "Loading", true);

			ThreadPool.QueueUserWorkItem(delegate
			{
				bool error = false;
				try
				{
                    // count is passed by reference, so the query can write back the total used for
                    // paging.
                    List<SiteInventoryEx> invtr = DataAccessEx.CheckInventory(ref count, qtyToShow, index, searchCriteria, searchOptions[searchBy]);

                    inventories = new List<T>();

					foreach (var item in invtr)
					{
						// Records are grouped by product id with a linear search, and groups keep
						// the order of first appearance. Example: records for products 7, 9, 7
						// give a group for 7 with two records, then a group for 9.
						T group = inventories.FirstOrDefault(x => x.Product.Id == item.Product.Id);
						if (group == null)
						{
							group = new T { Product = item.Product };
							inventories.Add(group);
						}
						group.Inventories.Add(item)   ;
					}
				}
				catch (Exception ex)
				{
					Logger.CreateLog(ex);
					error = true;
				}
				finally
				{
					// The finally block makes the progress dialog close on the UI thread whether
					// or not the query threw.
					RunOnUiThread(() =>
					{
						progress.Dismiss();
						if (error)
						{
							this.DisplayDialog(GetString(Resource.String.error), "Error Downloading Orders");
						}
						else
						{
							adapter = new ListAdapter(this, inventories);
                            listView.Adapter = adapter;

							Refresh();
						}
					});
				}
			});
		}

		public override void OnDecodeData(object sender, EventArgs e)
		{
			base.RunOnUiThread(() =>
			{
				// sender carries the scanned text.
				scanProduct((string)sender);
			});
		}

		void scanProduct(string data)
		{
			ProgressDialog progress = ProgressDialog.Show(this, "", "Loading", true);

			ThreadPool.QueueUserWorkItem(state =>
			{
				try
				{
					// When the product is null, the scanner is released there and the return skips
					// the release at the end; on other paths the release at the end runs on the
					// worker thread.
					SetScannerWorking();
					ProductEx product = ActivityExtensionMethods.GetProduct(data);

					if (product == null)
					{
						ReleaseScanner();

						RunOnUiThread(() =>
						{
							progress.Dismiss();
							this.DisplayDialog(GetString(Resource.String.warning), "There is no inventory for the scanned product.");
						});

						return;
					}

					RunOnUiThread(() =>
					{
						progress.Dismiss();
						
						// An exact UPC or SKU match searches by product name from the first page.
						// Otherwise the raw scan is searched as an inventory parameter, but only
						// with Config.BrarenoCustomization set; without it, only the progress
						// dialog closes.
						if (product.UPC == data || product.SKU == data)
						{
							searchBy = 0;
							index = 0;
                            searchCriteria = product.Name.ToLower();
							Search();
						}
						else if (Config.BrarenoCustomization)
						{
							searchBy = searchOptions.IndexOf("Inventory Parameter");
							index = 0;
							searchCriteria = data.ToLower();
							Search();
						}
					});
				}
				catch (Exception error)
				{
					RunOnUiThread(() =>
					{
						progress.Dismiss();
						ActivityExtensionMethods.ManageException(error);
					});
				}

				ReleaseScanner();
			});

		}

		// Puts the screen into its submitted-search state: shows the criteria as text, hides the
		// input bar and keyboard, clears searching, then reloads.
		void Search()
		{
			searchedText.Text = searchCriteria;
			searchedText.Visibility = ViewStates.Visible;
			searchClose.Visibility = ViewStates.Gone;
			searchBar.Visibility = ViewStates.Gone;
			HideKeyBoard();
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
					var decoder =  (sender as BarcodeDecoder);

					if (!decoder.IsValid)
					{
						this.DisplayDialog(GetString(Resource.String.warning), "The scanned barcode is not in the correct format");
						ReleaseScanner();
						return;
					}

					// Bin barcodes search by location using the site name; other barcodes resolve
					// the product id and search by product name.
					if (decoder.IsBin)
					{
						var site = SiteEx.FindScannedSite(decoder);

						if (site == null)
						{
							this.DisplayDialog(GetString(Resource.String.warning), "Inventory Site Not Found");
							ReleaseScanner();
							return;
						}

						searchBy = 1;

                        searchCriteria = site.Name.ToLower();

                        Search();
					}
					else
					{
						ProductEx prod = ProductEx.Find(decoder.ProductId);
						if (prod == null)
						{
							this.DisplayDialog(GetString(Resource.String.warning), "There is no inventory for the scanned product.");
							ReleaseScanner();
							return;
						}

						searchBy = 0;
                        searchCriteria = prod.Name.ToLower();
                        Search();
					}
				}
				catch (Exception error)
				{
					ActivityExtensionMethods.ManageException(error);
				}

				// Runs after success or a caught exception; the early returns release the scanner
				// themselves.
				ReleaseScanner();
			});
		}

		// One product with its site inventory records; it derives from Java.Lang.Object so GetItem
		// can return it.
		class T : Java.Lang.Object
		{
			public ProductEx Product { get; set; }
			public List<SiteInventoryEx> Inventories { get; set; } = new List<SiteInventoryEx>();
		}

		class ListAdapter : BaseAdapter
		{
			private readonly CheckInventoryActivity activity;
			private readonly List<T> list;

			/// <summary>
			/// One inner adapter per group, built once in the constructor and picked by row
			/// position, so it must match the list's order.
			/// </summary>
			List<ListAdapter2> productAdapters = new List<ListAdapter2>();

			public ListAdapter(CheckInventoryActivity context, List<T> list)
			{
				this.activity = context;
				this.list = list;

				foreach (var item in list)
				{
					productAdapters.Add(new ListAdapter2(context, item.Inventories));
				}
			}

			public override int Count { get { return list.Count; } }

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
				bool newView = convertView == null;
				View view = convertView ?? activity.LayoutInflater.Inflate(Resource.Layout.NewCheckInventoryListItem, parent, false);

				var item = list[position];

				var product = view.FindViewById<TextView>(Resource.Id.text1);
				product.Text = item.Product.Name;

				var lcontiner = view.FindViewById<NonScrollListView>(Resource.Id.listView);
				// Each product row hosts a non-scrolling list of its site records, bound to that
				// group's prebuilt adapter.
				lcontiner.Adapter = productAdapters[position];

                product.Tag = item;
				return view;
			}
		}

		class ListAdapter2 : BaseAdapter
		{
			private readonly CheckInventoryActivity activity;
			List<SiteInventoryEx> inventories;

			public ListAdapter2(CheckInventoryActivity context, List<SiteInventoryEx> inventories)
			{
				this.activity = context;
				this.inventories = inventories;
			}

			public override int Count { get { return inventories.Count; } }

			public override Java.Lang.Object GetItem(int position)
			{
				return inventories[position];
			}

			public override long GetItemId(int position)
			{
				return position;
			}

			public override View GetView(int position, View convertView, ViewGroup parent)
			{
				bool newView = convertView == null;
				View view = convertView ?? activity.LayoutInflater.Inflate(Resource.Layout.NewCheckInventoryListItemInnerWHDetailItem, parent, false);

				var item = inventories[position];

				var txtQty = view.FindViewById<TextView>(Resource.Id.text1);
				var txtProp = view.FindViewById<TextView>(Resource.Id.catch_weight);
                var txt = view.FindViewById<TextView>(Resource.Id.text2);
				var checkBox = view.FindViewById<CheckBox>(Resource.Id.checkBox);

                // Quantity is rounded to Config.Round decimals; for example 12.3456 with Round 2
                // shows "OH: 12.35" followed by the base unit.
                txtQty.Text = "OH: " + Math.Round(item.Qty, Config.Round).ToString() + " " + item.Product.BaseUoM;
				txtProp.Text = item.ParameterValueToString(true, true);
                txt.Text = item.Site.Name;

				checkBox.Checked = item.Selected;
				checkBox.Tag = item;

				// The handler is attached only when the view is inflated. It reads the record from
				// the Tag, which is reset on every bind, so a recycled view toggles the record it
				// currently shows.
				if (newView)
				{
					checkBox.Click += CheckBox_Click;
				}

				return view;
			}

			void CheckBox_Click(object sender, EventArgs e)
			{
				var inventory = (sender as CheckBox).Tag as SiteInventoryEx;
				// The flag is toggled rather than copied from Checked, so it stays right only
				// while the flag and the box start out in step.
				inventory.Selected = !inventory.Selected;
			}
		}
	}
}
