/*
 * Lists cycle count tasks grouped by location in a paged list, with each location row holding a
 * nested, non-scrolling list of the tasks to count there. A refresh runs on the thread pool: it
 * loads tasks into CycleCountTask.List through DataAccessEx using the current page and search,
 * RefreshData regroups them into Line objects, and the UI thread then rebuilds the adapters.
 * Barcode and QR scans set searchBy and searchCriteria, refresh, and then open the single matching
 * task or site, or show the filtered list. lastSelectedSiteId is set when a row is tapped, and the
 * next refresh uses it to select that location again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using DrameTia;
using BelnoLix.Activities;
using BelnoLix.Adapters;
using BelnoLix.Helpers;

namespace BelnoLix
{
	/// <summary>
	/// The listed configuration changes stop the activity being recreated on rotation or a locale
	/// change, and the orientation is fixed to portrait.
	/// </summary>
	[Activity(Label = "Cycle Count", MainLauncher = false, LaunchMode = LaunchMode.SingleTop, ConfigurationChanges = Android.Content.PM.ConfigChanges.ScreenSize | Android.Content.PM.ConfigChanges.Orientation | Android.Content.PM.ConfigChanges.Locale, ScreenOrientation = ScreenOrientation.Portrait, Exported = true)]
	[IntentFilter(new[] { "elmetro.CycleCount" }, Categories = new[] { Android.Content.Intent.CategoryDefault })]
	public class CycleCountActivity : PagingActivity
	{
		Button refreshButton;
		Button addButton;
		LinearLayout warningLayout;
		// Zero means no row has been tapped yet. Both adapters' click handlers set it to the
		// tapped location's id.
		int lastSelectedSiteId;
		// Replaced by RefreshData on a worker thread and read by RefreshUI on the UI thread once
		// the refresh completes.
		List<Line> lines = new List<Line>();
		bool hasReadyToFinalize;
		// Index into searchByOptions. The scan handlers use 1 for product, 2 for location and 3
		// for inventory parameter. RefreshData filters locally only when it is 2.
		protected int searchBy;
		// The label at index searchBy is passed as text to GetCycleCountTasksNew, so the order
		// here must match the indices used in the scan handlers.
		List<string> searchByOptions = new List<string> { "Task Number", "Product", "Location", "Inventory Parameter" };

		protected override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);

			InitializeActivity();

			Intent.Dispose();
		}

		protected override void InitializeActivity()
		{
			SetContentView(Resource.Layout.CycleCountActivity);

			RequestedOrientation = ScreenOrientation.Portrait;

			base.InitializeActivity();

			// searchByButton, listView and the search widgets used below come from the base class.
			// Only these three views are looked up here.
			refreshButton = FindViewById<Button>(Resource.Id.refreshButton);
			addButton = FindViewById<Button>(Resource.Id.addButton);
			warningLayout = FindViewById<LinearLayout>(Resource.Id.warningLayout);

			searchByButton.Click += SearchByBtn_Click;
			refreshButton.Click += RefreshButton_Click;
			addButton.Click += AddButton_Click;
			warningLayout.Click += WarningLayout_Click;
		}

		void WarningLayout_Click(object sender, EventArgs e)
		{
			Intent intent = new Intent(this, typeof(CycleCountSummaryActivity));
			StartActivity(intent);
		}

		protected override void OnResume()
		{
			base.OnResume();

			if (DrameTia.ElmetroActivityEx.loguedOut)
				return;

			try
			{
				// Registers this activity in the ActivityState list if it is missing, which GoBack
				// later trims. A failure here is only logged, and the refresh still runs.
				ActivityState state = ActivityState.GetState(GetType().FullName);
				if (state == null)
				{
					state = new ActivityState();
					state.ActivityType = GetType().FullName;
					ActivityState.AddState(state);
				}
			}
			catch (Exception e)
			{
				Logger.CreateLog(e);
			}

			RefreshButton();
		}

		void SearchByBtn_Click(object sender, EventArgs e)
		{
			AlertDialog.Builder builder = new AlertDialog.Builder(this);
			builder.SetTitle("Search By");

			// The dialog edits a local copy, so Cancel leaves searchBy unchanged. Only OK commits
			// the choice.
			var localSearchBy = searchBy;
			builder.SetSingleChoiceItems(searchByOptions.ToArray(), localSearchBy, (a, h) =>
			{
				localSearchBy = h.Which;
			});
			builder.SetCancelable(false);
			builder.SetPositiveButton(GetString(Resource.String.ok), (object obj, DialogClickEventArgs evt) =>
			{
				this.searchBy = localSearchBy;

				// Changing the search field alone reloads only when there is search text to apply
				// it to.
				if (!string.IsNullOrEmpty(this.searchCriteria))
				{
					RefreshButton();
				}
			});
			builder.SetNegativeButton(GetString(Resource.String.cancel), (object obj, DialogClickEventArgs evt) => { });

			Dialog dialog = builder.Create();
			dialog.Show();
		}

		void AddButton_Click(object sender, EventArgs e)
		{
			var intent = new Intent(this, typeof(CycleCountSitesListActivity));
			this.StartActivity(intent);
		}

		void RefreshButton_Click(object sender, EventArgs e)
		{
			RefreshButton();
		}

		// Hides the pages until the reload finishes. When an action is given, it replaces the
		// default Refresh and RefreshUI, and the scan handlers use this to decide where to
		// navigate once the new task list is known.
		protected override void RefreshButton(Action action = null)
		{
			pagesLayout.Visibility = ViewStates.Invisible;

			var progressDialog = ProgressDialog.Show(this, "", "Loading", true);

			ThreadPool.QueueUserWorkItem(state =>
			{
				bool error = false;
				try
				{
					// count feeds the base class paging together with qtyToShow and index. For
					// example, searchBy 1 sends the text "Product".
					count = DataAccessEx.GetCycleCountTasksNew(this.qtyToShow, this.index, this.searchCriteria, searchByOptions[searchBy]);
					DataAccessEx.GetCountedLines();
					// This flag drives the warning banner in RefreshUI.
					hasReadyToFinalize = DataAccessEx.HasCycleCountTasksReadyToFinalize();

					// Runs on the worker thread, so lines is rebuilt before the UI thread touches
					// it in the finally block.
					RefreshData();
				}
				catch (Exception ex)
				{
					Logger.CreateLog(ex);
					error = true;
				}
				finally
				{
					// Placed in finally so the progress dialog is dismissed on both success and
					// failure. After an error, none of the UI is updated.
					RunOnUiThread(() =>
					{
						progressDialog.Dismiss();

						if (error)
						{
							this.DisplayDialog(GetString(Resource.String.connection_problem), "Error Downloading Orders");
							return;
						}

						// The add button is hidden whenever the refresh returned no tasks.
						addButton.Visibility = CycleCountTask.List.Count == 0 ? ViewStates.Gone : ViewStates.Visible;

						// The list and the action are applied only while this activity is in
						// front. Otherwise LoadNextActivity is called.
						if (IsActivityOnTop())
						{
							if (action == null)
							{
								Refresh();
								RefreshUI();
							}
							else
							{
								action();
							}
						}
						else
							LoadNextActivity();
					});
				}
			});
		}

		// Builds one Line per location, plus at most one Line with a null Location for
		// out-of-stock tasks. For example, task A with SitesToCount [5], a detail at site 7 and a
		// warehouse detail appears under both site 5 and site 7. Task B with no sites and only
		// warehouse details goes into the out-of-stock line. Task C whose only detail site is
		// filtered out by a location search is dropped.
		void RefreshData()
		{
			lines = new List<Line>();

			// first lets split by sites 
			foreach (var item in CycleCountTask.List)
			{
				// A copy, so adding counted sites does not change the task's own SitesToCount.
				// Sites from SitesToCount are never filtered by the search.
				List<int> sites = new List<int>(item.SitesToCount);

				// get distinct lot/site combinations
				foreach (var countedLine in item.Details)
				{
					// only locations
					if (countedLine.Site.SiteType == SiteType.Warehouse)
						continue;

					if (!sites.Contains(countedLine.Site.Id))
					{
						// Under a location search, the site name is lowercased before matching,
						// and the scan handlers lowercase searchCriteria too.
						if (string.IsNullOrEmpty(searchCriteria) || searchBy != 2 || countedLine.Site.Name.ToLower().Contains(searchCriteria))
							sites.Add(countedLine.Site.Id);
					}
				}


				// A task with no sites goes to out of stock only when all of its details are
				// warehouse details or it has none. If it has location details that the search
				// filtered out, it is skipped.
				if (sites.Count == 0)
				{
					// product not founded in any site, need the filter if user have searched
					if (item.Details.Any(x => x.Site.SiteType != SiteType.Warehouse))
						continue;

					// lets check to see if exist a out of stock line
					var foundOutOfStock = lines.FirstOrDefault(x => x.Location == null);
					if (foundOutOfStock == null)
					{
						foundOutOfStock = new Line { Masters = new List<CycleCountTask>() };
						lines.Add(foundOutOfStock);
					}
					foundOutOfStock.Masters.Add(item);
					continue;
				}

				foreach (var site in sites)
				{
					Line foundLine = lines.FirstOrDefault(x => x.Location != null && x.Location.Id == site);

					if (foundLine == null)
					{
						foundLine = new Line { Location = SiteEx.Find(site), Masters = new List<CycleCountTask>() };
						lines.Add(foundLine);
					}

					foundLine.Masters.Add(item);
				}
			}

			// Orders rows by the location's PickingOrder and puts the out-of-stock line last
			// through int.MaxValue. OrderBy is stable, so rows with equal picking orders keep the
			// order they were built in.
			lines = lines.OrderBy(x => x.Location != null ? x.Location.PickingOrder : int.MaxValue).ToList();
		}

		void RefreshUI()
		{
			// The banner is shown only when some task is ready to finalize, and tapping it opens
			// the summary screen.
			warningLayout.Visibility = hasReadyToFinalize ? ViewStates.Visible : ViewStates.Gone;
			listView.Adapter = new LinesAdapter(this, lines);

			SetViewToLastSelected();
		}

		void SetViewToLastSelected()
		{
			if (lastSelectedSiteId == 0)
				return;

			// Only location lines can be selected again, because the out-of-stock line has no id
			// to match.
			int index = lines.FindIndex(x => x.Location != null && x.Location.Id == lastSelectedSiteId);

			if (index != -1)
			{
				listView.SetSelection(index);
				(listView.Adapter as LinesAdapter).NotifyDataSetChanged();
			}
		}

		// Every key event returns true without calling the base class, so all keys are consumed
		// here. Only Back does anything.
		public override bool OnKeyDown([GeneratedEnum] Keycode keyCode, KeyEvent e)
		{
			if (keyCode == Keycode.Back)
			{
				GoBack();
			}

			return true;
		}

		void GoBack()
		{
			Type type = typeof(NewMainActivity);

			// Trims the activity state list back to the main activity, and ClearTop removes the
			// activities above it in the task.
			ActivityState.RemoveStatesUntilGetType(type.FullName);
			Intent intent = new Intent(this, type);
			intent.AddFlags(ActivityFlags.ClearTop);
			StartActivity(intent);
		}

		// Handles text barcodes. An exact UPC or SKU match starts a product search. When
		// Config.BrarenoCustomization is set, any other data is searched as an inventory
		// parameter. After the refresh, no task shows an error, exactly one task opens its product
		// count, and several tasks show the filtered list.
		public override void OnDecodeData(object sender, System.EventArgs e)
		{
			RunOnUiThread(() =>
			{
				Logger.CreateLog("NewItemReceiptActivity OnDecodeData");

				try
				{
					SetScannerWorking();

					string data = (string)sender;
					ProductEx product = this.FindScannedProductEx(data);
					if (product == null)
					{
						this.DisplayDialog(GetString(Resource.String.invalid_scanner_data), "Product not found");
						ReleaseScanner();
						return;
					}

					// FindScannedProductEx can return a product on data that is neither its UPC
					// nor its SKU. That case only falls to the customization branch.
					if (product.UPC == data || product.SKU == data)
					{
						searchBy = 1;
						// Resets paging to the first page so the search results start from the
						// top.
						index = 0;
						searchCriteria = product.Name.ToLower();

						searchedText.Text = searchCriteria;
						searchedText.Visibility = ViewStates.Visible;
						searchClose.Visibility = ViewStates.Gone;
						searchBar.Visibility = ViewStates.Gone;

						HideKeyBoard();
						searching = false;

						RefreshButton(() =>
						{
							if (CycleCountTask.List.Count == 0)
							{
								this.DisplayDialog(GetString(Resource.String.invalid_scanner_data), "The scanned item is not part of any cycle count task. Please scan a valid item to count it.");
								ReleaseScanner();
							}
							else if (CycleCountTask.List.Count == 1)
							{
								var intent = new Intent(this, typeof(CycleCountByProductActivity));
								intent.PutExtra("MasterDetId", CycleCountTask.List[0].TaskDetailId);
								intent.PutExtra("ProdIdIntent", CycleCountTask.List[0].Product.Id);

								StartActivity(intent);
							}
							else
							{
								Refresh();
								RefreshUI();
							}
						});
					}
					else if (Config.BrarenoCustomization)
					{
						searchBy = 3;
						index = 0;
						searchCriteria = data.ToLower();

						searchedText.Text = searchCriteria;
						searchedText.Visibility = ViewStates.Visible;
						searchClose.Visibility = ViewStates.Gone;
						searchBar.Visibility = ViewStates.Gone;

						HideKeyBoard();
						searching = false;

						RefreshButton(() =>
						{
							if (CycleCountTask.List.Count == 0)
							{
								this.DisplayDialog(GetString(Resource.String.invalid_scanner_data), "The scanned item is not part of any cycle count task. Please scan a valid item to count it.");
								ReleaseScanner();
							}
							else if (CycleCountTask.List.Count == 1)
							{
								var intent = new Intent(this, typeof(CycleCountByProductActivity));
								intent.PutExtra("MasterDetId", CycleCountTask.List[0].TaskDetailId);
								intent.PutExtra("ProdIdIntent", CycleCountTask.List[0].Product.Id);

								StartActivity(intent);
							}
							else
							{
								Refresh();
								RefreshUI();
							}
						});
					}
				}
				catch (Exception ex)
				{
					ActivityExtensionMethods.ManageException(ex);
				}

				// Runs as soon as the refresh has been queued, not after it completes, and also
				// after the early-return paths have already released the scanner.
				ReleaseScanner();
			});
		}

		// Handles structured QR scans. A bin code becomes a location search and a product code
		// becomes a product search, and each then navigates according to how many tasks the
		// refresh returns.
		public override void OnDecodeDataQR(object sender, EventArgs e)
		{
			RunOnUiThread(() =>
			{
				Logger.CreateLog("NewItemReceiptActivity OnDecodeData");

				SetScannerWorking();

				try
				{
					BarcodeDecoder decoder = sender as BarcodeDecoder;

					if (!decoder.IsValid)
					{
						this.DisplayDialog(GetString(Resource.String.invalid_scanner_data), "The scanned barcode is not in the correct format");
						ReleaseScanner();
						return;
					}

					if (decoder.IsBin)
					{
						var site = SiteEx.FindScannedSite(decoder);
						if (site == null)
						{
							this.DisplayDialog(GetString(Resource.String.invalid_scanner_data), "Scanned site not found");
							ReleaseScanner();
							return;
						}

						// With searchBy 2, RefreshData also keeps only detail sites whose names
						// contain the scanned site name.
						searchBy = 2;
						index = 0;
						searchCriteria = site.Name.ToLower();

						searchedText.Text = searchCriteria;
						searchedText.Visibility = ViewStates.Visible;
						searchClose.Visibility = ViewStates.Gone;
						searchBar.Visibility = ViewStates.Gone;

						HideKeyBoard();
						searching = false;

						RefreshButton(() =>
						{
							// When no task matches, the site still opens in its item list, so a
							// scanned bin can be counted without a task. Otherwise it opens the
							// by-location count for that site.
							if (CycleCountTask.List.Count == 0)
							{
								var intent = new Intent(this, typeof(CycleCountItemListActivity));
								intent.PutExtra("SiteIdIntent", site.Id);

								StartActivity(intent);
								ReleaseScanner();
							}
							else
							{
								var intent = new Intent(this, typeof(CycleCountByLocationActivity));
								intent.PutExtra("SiteIdIntent", site.Id);

								StartActivity(intent);
								ReleaseScanner();
							}
						});
					}
					else
					{
						var product = ProductEx.Find(decoder.ProductId);
						if (product == null)
						{
							this.DisplayDialog(GetString(Resource.String.invalid_scanner_data), "Product not found");
							ReleaseScanner();
							return;
						}

						searchBy = 1;
						index = 0;
						searchCriteria = product.Name.ToLower();

						searchedText.Text = searchCriteria;
						searchedText.Visibility = ViewStates.Visible;
						searchClose.Visibility = ViewStates.Gone;
						searchBar.Visibility = ViewStates.Gone;

						HideKeyBoard();
						searching = false;

						RefreshButton(() =>
						{
							if (CycleCountTask.List.Count == 0)
							{
								this.DisplayDialog(GetString(Resource.String.invalid_scanner_data), "The scanned item is not part of any cycle count task. Please scan a valid item to count it.");
								ReleaseScanner();
							}
							else if (CycleCountTask.List.Count == 1)
							{
								var intent = new Intent(this, typeof(CycleCountByProductActivity));
								intent.PutExtra("MasterDetId", CycleCountTask.List[0].TaskDetailId);
								intent.PutExtra("ProdIdIntent", CycleCountTask.List[0].Product.Id);

								StartActivity(intent);
							}
							else
							{
								Refresh();
								RefreshUI();
							}
						});
					}
				}
				catch (Exception ex)
				{
					ActivityExtensionMethods.ManageException(ex);
				}

				ReleaseScanner();
			});
		}

		// One list row, either a location and the tasks to count there, or a null Location meaning
		// out of stock.
		class Line : Java.Lang.Object
		{
			/// <summary>
			/// Computed on first read and cached. For example, two tasks where only one has a
			/// detail at this location give false, and it is always false for out of stock. The
			/// cache is never reset, but RefreshData creates new Lines on each refresh.
			/// </summary>
			public bool Completed
			{
				get
				{
					if (completed == null)
					{
						// we need to know if this is valid (not counted or not counted in any of the selected tasks and sites)
						if (Location == null)
						{
							completed = false;
							return false;
						}

						completed = Masters.All(x => x.Details.Count(y => y.Site.Id == Location.Id) > 0);
						return completed.Value;
					}

					return completed.Value;
				}
			}

			/// <summary>
			/// Null until Completed is first read.
			/// </summary>
			bool? completed;

			public SiteEx Location { get; set; }

			public List<CycleCountTask> Masters { get; set; } = new List<CycleCountTask>();
		}

		// Creates one MastersAdapter per line in the constructor, in list order, so
		// adapters[position] always belongs to list[position] and a nested list keeps its adapter
		// across recycled row views.
		class LinesAdapter : BaseAdapter
		{
			CycleCountActivity activity;
			List<Line> list;
			List<MastersAdapter> adapters = new List<MastersAdapter>();


			public LinesAdapter(CycleCountActivity context, List<Line> list)
			{
				this.activity = context;
				this.list = list;

				this.adapters = new List<MastersAdapter>();
				foreach (var item in list)
				{
					adapters.Add(new MastersAdapter(this.activity, item));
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
				return position;
			}

			public override View GetView(int position, View convertView, ViewGroup parent)
			{
				// The click handler is attached only to freshly inflated views, so a recycled view
				// never gets a second handler. The handler reads Tag to find the line currently
				// bound to the view.
				bool newView = convertView == null;
				View view = convertView ?? activity.LayoutInflater.Inflate(Resource.Layout.SiteRowWithListView, parent, false);

				var line = list[position];

				var locationText = view.FindViewById<TextView>(Resource.Id.name);
				var countedImage = view.FindViewById<ImageView>(Resource.Id.countedImage);
				var mastersList = view.FindViewById<NonScrollListView>(Resource.Id.mastersList);

				if (line.Location != null)
				{
					locationText.Text = line.Location.Name;

					if (!string.IsNullOrEmpty(line.Location.Color))
					{
						// Color holds a decimal integer parsed with Convert.ToInt32 as an ARGB
						// value. Non-numeric text would throw a FormatException.
						locationText.SetTextColor(new Android.Graphics.Color(Convert.ToInt32(line.Location.Color)));
					}
					else
					{
						locationText.SetTextColor(Android.Graphics.Color.Black);
					}
				}
				else
				{
					// Out-of-stock rows get a fixed label and keep whatever text color the view
					// already had.
					locationText.Text = "OUT OF STOCK";
				}

				countedImage.Visibility = line.Completed ? ViewStates.Visible : ViewStates.Invisible;

				mastersList.Adapter = adapters[position];

				view.Tag = line;

				if (newView)
					view.Click += View_Click;
				return view;
			}

			/// <summary>
			/// Tapping a location records it for reselection and opens the by-location count.
			/// Tapping the out-of-stock row opens the out-of-stock screen without extras.
			/// </summary>
			void View_Click(object sender, EventArgs e)
			{
				var line = ((View)sender).Tag as Line;

				if (line.Location != null)
				{
					activity.lastSelectedSiteId = line.Location.Id;

					var intent = new Intent(activity, typeof(CycleCountByLocationActivity));
					intent.PutExtra("SiteIdIntent", line.Location.Id);

					activity.StartActivity(intent);
				}
				else
				{
					var intent = new Intent(activity, typeof(CycleCountOutOfStockActivity));

					activity.StartActivity(intent);
				}
			}
		}

		// Lists the tasks of one Line. Tasks with no details (key 1) come before tasks with
		// details (key 2), and the stable sort keeps their order otherwise.
		class MastersAdapter : BaseAdapter
		{
			CycleCountActivity activity;
			Line line;
			List<CycleCountTask> masters;

			public MastersAdapter(CycleCountActivity context, Line line)
			{
				this.activity = context;
				this.line = line;
				this.masters = line.Masters.OrderBy(x => x.Details.Count > 0 ? 2 : 1).ToList();
			}

			public override int Count
			{
				get { return masters.Count; }
			}

			public override Java.Lang.Object GetItem(int position)
			{
				return masters[position];
			}

			public override long GetItemId(int position)
			{
				return position;
			}

			public override View GetView(int position, View convertView, ViewGroup parent)
			{
				bool newView = convertView == null;
				View view = convertView ?? activity.LayoutInflater.Inflate(Resource.Layout.TaskRowCycleCount, parent, false);

				var master = masters[position];

				var desc = view.FindViewById<TextView>(Resource.Id.productText);
				var pallet = view.FindViewById<TextView>(Resource.Id.palletText);
				var refnumber = view.FindViewById<TextView>(Resource.Id.refnumberText);
				var countedText = view.FindViewById<TextView>(Resource.Id.countedText);
				var countedImageOnserver = view.FindViewById<TextView>(Resource.Id.countedImageOnserver);

				desc.Text = master.Product.Name;

				// Turns a string such as "a=1|b=2" into "a: 1" and "b: 2" on separate lines.
				pallet.Text = master.ParametersSt.Replace('|', '\n').Replace("=", ": ");

				refnumber.Text = "Task: " + master.RefNumber;
				refnumber.Visibility = ViewStates.Visible;

				// For a location row, keeps the details at that site. For the out-of-stock row,
				// keeps the warehouse details instead.
				var details = master.Details.Where(x => x.Site == this.line.Location || (x.Site.SiteType == SiteType.Warehouse && this.line.Location == null));
				countedText.Visibility = details.Count() > 0 ? ViewStates.Visible : ViewStates.Gone;
				countedText.Text = "Counted: " + details.Sum(x => x.CountedQty).ToString();
				countedText.SetTextColor(activity.Resources.GetColor(Resource.Color.black));

				// Shown while any of these details is not yet finalized.
				countedImageOnserver.Visibility = details.Any(x => !x.Finalized) ? ViewStates.Visible : ViewStates.Gone;

				var notanyPickedText = view.FindViewById<TextView>(Resource.Id.notanyPickedText);
				notanyPickedText.Visibility = ViewStates.Gone;

				view.Tag = master;
				if (newView)
					view.Click += View_Click;
				return view;
			}

			/// <summary>
			/// An out-of-stock task opens the sites list with its task detail id, so a location can
			/// be chosen. Otherwise the row records its location and opens the product count for
			/// that task and product.
			/// </summary>
			void View_Click(object sender, EventArgs e)
			{
				var master = ((View)sender).Tag as CycleCountTask;

				if (line.Location == null)
				{
					var intent = new Intent(activity, typeof(CycleCountSitesListActivity));
					intent.PutExtra("MasterDetId", master.TaskDetailId);

					activity.StartActivity(intent);
				}
				else
				{
					activity.lastSelectedSiteId = line.Location.Id;

					var intent = new Intent(activity, typeof(CycleCountByProductActivity));
					intent.PutExtra("MasterDetId", master.TaskDetailId);
					intent.PutExtra("ProdIdIntent", master.Product.Id);

					activity.StartActivity(intent);
				}
			}
		}
	}
}
