/*
 * Shows a paged, searchable list of cycle count tasks and opens the count screen for the one the
 * user picks. Each reload fetches one page on a worker thread, using the search text and the label
 * of the chosen search mode. It then sorts the tasks by reference number and binds them on the UI
 * thread. A scanned code switches the search to product name or, under the customization flag, to
 * inventory parameter. One matching task opens the by-product count screen at once; several are
 * listed; none gives a message.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Text;
using Android.Views;
using Android.Widget;
using DrameTia;
using BelnoLix.Activities;
using BelnoLix.Adapters;

namespace BelnoLix
{
	/// <summary>
	/// SingleTop means a relaunch reuses this instance, and OnResume then reloads the list.
	/// </summary>
	[Activity(Label = "Select Item", MainLauncher = false, Exported = true, ScreenOrientation = ScreenOrientation.Portrait, LaunchMode = Android.Content.PM.LaunchMode.SingleTop, ConfigurationChanges = global::Android.Content.PM.ConfigChanges.ScreenSize | global::Android.Content.PM.ConfigChanges.Orientation | global::Android.Content.PM.ConfigChanges.Locale)]
	[IntentFilter(new[] { "elmetro.SelecetItem" }, Categories = new[] { "android.intent.category.DEFAULT" })]
	public class CycleCountItemListActivity : PagingActivity
	{
		Button doneButton;
		List<CycleCountTask> lines;
		ListAdapter adapter;
		List<string> searchOptions = new List<string>() { "Task Number", "Product", "Inventory Parameter" };
		int searchBy;
		int siteId;
		bool returnToProducts;

		protected override void OnCreate(Bundle savedInstanceState)
		{
            base.OnCreate(savedInstanceState);

			SetContentView(Resource.Layout.cyclecountlist);
			
			RequestedOrientation = Android.Content.PM.ScreenOrientation.Portrait;
			InitializeActivity();
			
			// Both extras default to 0 when absent; returnToProducts is true only for a positive
			// value and is passed on unchanged by Select.
			siteId = Intent.GetIntExtra("SiteIdIntent", 0);
			returnToProducts = Intent.GetIntExtra("returnToProduct", 0) > 0;

			doneButton = FindViewById<Button>(Resource.Id.doneButton);
			doneButton.Visibility = ViewStates.Gone;
			
			searchByButton.Click += SearchByButton_Click;
		}
		
		protected override void OnResume()
		{
			base.OnResume();

			// A logged-out session skips the reload. Otherwise every resume, including a return
			// from the count screen, fetches the current page again.
			if (ElmetroActivityEx.loguedOut)
				return;

			RefreshButton(null);
		}

		void SearchByButton_Click(object sender, EventArgs e)
		{
			AlertDialog.Builder builder = new AlertDialog.Builder(this);
            builder.SetTitle("Search By");

			// The choice stays in this local until OK is pressed, so Cancel leaves searchBy
			// unchanged.
			int selected = searchBy;

            builder.SetSingleChoiceItems(searchOptions.ToArray(), selected, (a, b) =>
                {
					selected = b.Which;
                });

            builder.SetCancelable(false);

            builder.SetPositiveButton(GetString(Resource.String.ok), (s, b) =>
				{
					searchBy = selected;
					// An empty search shows the same tasks whatever the mode, so the page is
					// reloaded only when search text exists.
					if (!string.IsNullOrEmpty(searchCriteria))
					{
						RefreshButton(null);
					}
                });

			builder.SetNegativeButton(GetString(Resource.String.cancel), (s, b) =>
				{
					return;
                });

            AlertDialog alertDialog = builder.Create();
            alertDialog.Show();
		}

		// When action is null the default rebinding runs; a non-null action replaces it and must
		// set the adapter itself if it wants the list shown.
		protected override void RefreshButton(Action action = null)
		{
			pagesLayout.Visibility = Android.Views.ViewStates.Invisible;
            var progressDialog = ProgressDialog.Show(this, "", "Loading", true);
            ThreadPool.QueueUserWorkItem(o =>
            {
                bool error = false;

                try
                {
					// The mode is passed as its label text, not its index, so searchOptions order
					// and wording must match what the data layer expects.
					count = DataAccessEx.GetCycleCountTasksNew(qtyToShow, index, searchCriteria, searchOptions[searchBy]);

					// lines is written on the worker thread and read only inside the RunOnUiThread
					// callback queued after this, so the UI never sees a half-built list.
					lines = CycleCountTask.List.OrderBy(x => x.RefNumber).ToList();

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
                        progressDialog.Dismiss();

                        // On failure the callback is skipped and the previous adapter stays in
                        // place.
                        if (error)
                        {
                            this.DisplayDialog(ApplicationContext.GetString(Resource.String.error), "Error Downloading Orders");
                            return;
                        }

                        if (action == null)
                        {
                            Refresh();
                            listView.Adapter = new ListAdapter(this, lines);
                        }
                        else
                            action();
                    });
                }
            });
        }

		public override bool OnKeyDown(Keycode keyCode, KeyEvent e)
		{
			if (keyCode == Keycode.Back)
			{
				Finish();
			}

			// Returning true consumes every key, not only Back.
			return true;
		}

		public override void OnDecodeData(object sender, EventArgs e)
		{
			RunOnUiThread(() =>
			{
				Logger.CreateLog("NewItemReceiptActivity OnDecodeData");
				try
				{
					SetScannerWorking();

					// The scanner passes the decoded text as the sender.
					string upc = (string)sender;

					var product = this.FindScannedProductEx(upc);

					if (product == null)
					{
						this.DisplayDialog(ApplicationContext.GetString(Resource.String.scanned_promt_title), "Product not found");
						ReleaseScanner();
						return;
					}

					// An exact UPC or SKU match searches by product (index 1) with the product's
					// lowercased name from the first page. Any other resolved product falls to the
					// parameter search or is ignored.
					if(product.UPC == upc || product.SKU == upc)
					{
						searchBy = 1;
						index = 0;
						searchCriteria = product.Name.ToLower();
						searchedText.Text = searchCriteria;
						searchedText.Visibility = ViewStates.Visible;
						searchClose.Visibility = Android.Views.ViewStates.Gone;
						searchBar.Visibility = Android.Views.ViewStates.Gone;
						HideKeyBoard();
						searching = false;

						RefreshButton(() => 
						{ 
							// The checks use the unsorted CycleCountTask.List; with exactly one
							// task it is the same entry as lines[0].
							if(CycleCountTask.List.Count == 0)
							{
								this.DisplayDialog(ApplicationContext.GetString(Resource.String.scanned_promt_title), "The scanned item is not part of any cycle count task. Please scan a valid item to count it.");
								ReleaseScanner();
								return;
							}
							if (CycleCountTask.List.Count == 1)
							{
								Intent newIntent = new Intent(this, typeof(CycleCountByProductActivity));
								newIntent.PutExtra("MasterDetId", CycleCountTask.List[0].TaskDetailId);
								newIntent.PutExtra("ProdIdIntent", CycleCountTask.List[0].Product.Id);
								StartActivity(newIntent);
							}
							else
							{
								listView.Adapter = new ListAdapter(this, lines);
							}

						});
					}
					else if(Config.BrarenoCustomization)
					{
						// Index 2 is "Inventory Parameter": the raw scanned text is searched among
						// task parameters instead of the product name.
						searchBy = 2;
						index = 0;
						searchCriteria = upc.ToLower();
						searchedText.Text = searchCriteria;
						searchedText.Visibility = ViewStates.Visible;
						searchClose.Visibility = Android.Views.ViewStates.Gone;
						searchBar.Visibility = Android.Views.ViewStates.Gone;
						HideKeyBoard();
						searching = false;

						RefreshButton(() =>
						{
							if (CycleCountTask.List.Count == 0)
							{
								this.DisplayDialog(ApplicationContext.GetString(Resource.String.scanned_promt_title), "The scanned item is not part of any cycle count task. Please scan a valid item to count it.");
								ReleaseScanner();
								return;
							}
							if (CycleCountTask.List.Count == 1)
							{
								Intent newIntent = new Intent(this, typeof(CycleCountByProductActivity));
								newIntent.PutExtra("MasterDetId", CycleCountTask.List[0].TaskDetailId);
								newIntent.PutExtra("ProdIdIntent", CycleCountTask.List[0].Product.Id);
								StartActivity(newIntent);
							}
							else
							{
								listView.Adapter = new ListAdapter(this, lines);
							}
                        });
					}
				}
				catch (Exception ex)
				{
					ex.ManageException();
				}

				// Runs once the scan handling is queued, on every path, while a started reload may
				// still be in progress.
				ReleaseScanner();
			});
		}

		void Select(CycleCountTask detail)
		{
			Intent newIntent = new Intent(this, typeof(CycleCountAddActivity));
			newIntent.PutExtra("SiteIdIntent", siteId);
			newIntent.PutExtra("MasterDetId", detail.TaskDetailId);
			newIntent.PutExtra("returnToProduct", returnToProducts ? 1 : 0);
			StartActivity(newIntent);
			// Finishing here means Back from the count screen does not come back to this list.
			Finish();
		}

		protected override void OnDestroy()
		{
            base.OnDestroy();
            System.GC.Collect();
        }

		class ListAdapter : BaseAdapter
		{
			/// <summary>
			/// Holds the same list instance the activity built, sorted by RefNumber.
			/// </summary>
			public List<CycleCountTask> details;
			CycleCountItemListActivity activity;

			public ListAdapter(CycleCountItemListActivity context, List<CycleCountTask> sites) : base()
			{
				this.activity = context;
				this.details = sites;
			}

			public override int Count
			{
				get
				{
					return details.Count;
				}
			}

			public override Java.Lang.Object GetItem(int position)
			{
				return details[position];
			}

			public override long GetItemId(int position)
			{
				// Row ids are positions, so they are not stable across reloads.
				return position;
			}

			public override View GetView(int position, View convertView, ViewGroup parent)
			{
                var newView = (convertView == null);

                View view = convertView ?? activity.LayoutInflater.Inflate(Resource.Layout.cyclecount_order_row_column, parent, false);

                var detail = details[position];

                TextView productTextView = view.FindViewById<TextView>(Resource.Id.productNameTextView);
                TextView parametersTextView = view.FindViewById<TextView>(Resource.Id.descrTextView);
                TextView refTextView = view.FindViewById<TextView>(Resource.Id.clientTextView);
                TextView lockedTextView = view.FindViewById<TextView>(Resource.Id.lockedTextView);

                productTextView.Text = detail.Product.Name;
				// Parameters are stored as pipe-separated key=value pairs; for example
				// "Lot=A1|Color=Red" shows as two lines, "Lot: A1" and "Color: Red".
				parametersTextView.Text = detail.ParametersSt.Replace('|', '\n').Replace("=", ": ");
                refTextView.Text = "Task: " + detail.RefNumber;
                lockedTextView.Visibility = ViewStates.Gone;

                // Tag is reset on every call, so a recycled row always points at the task it
                // currently shows.
                view.Tag = detail;

                // The click handler is attached only when the row is first inflated; adding it on
                // reuse would stack handlers and open the count screen more than once.
                if (newView)
                {
					view.Click += View_Click;
				}

                return view;
            }

            void View_Click(object sender, EventArgs e)
			{
				var view = sender as View;

				activity.Select(view.Tag as CycleCountTask);
			}
		}
	}
}
