/*
 * Shows the target bins for the single product held in the saved check-in and sends the check-in
 * once a bin is chosen. On resume, the full list of candidate sites is loaded on a worker thread
 * into allSites. RefreshAdapter filters that list by the search text and groups it into sites,
 * which the outer ListAdapter renders with one nested SitesListAdapter per group. Tapping a row or
 * scanning a bin barcode both go through GoToSummary, which checks stock and site restrictions in
 * the background. After the user confirms, ContinueSending uploads the serialized check-in. Only
 * checkIn.Details[0] is ever read or changed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using DrameTia;
using Thread = System.Threading.Thread;

namespace BelnoLix
{
	[Activity(Label = "Check In Site", MainLauncher = false, Exported = true, LaunchMode = LaunchMode.SingleTop, ScreenOrientation = ScreenOrientation.Portrait, ConfigurationChanges = Android.Content.PM.ConfigChanges.Orientation | Android.Content.PM.ConfigChanges.Locale | Android.Content.PM.ConfigChanges.ScreenSize)]
	[IntentFilter(new[] { "elmetro.NewCheckInDetails" }, Categories = new[] { Intent.CategoryDefault })]
	public class NewCheckInDetailsActivity : ElmetroScanActivityEx
	{
		TextView productNameTV;
		TextView uomTV, lotTV;
		NonScrollListView sitesLV;
		SearchView searchView;
		Button printLabel;
		Button qtyButton;
		// Every candidate site returned for the product; sites holds the filtered, grouped subset
		// that is actually displayed.
		List<TargetSiteToTransfer> allSites = new List<TargetSiteToTransfer>();
		CheckInEx checkIn;
		// Read by ListAdapter on each Count/GetItem/GetView call, so it must only be replaced on
		// the UI thread and followed by NotifyDataSetChanged.
		List<GroupT> sites = new List<GroupT>();
		// lockedObject and isRunning guard RefreshSites so a second call while one is starting
		// returns at once.
		object lockedObject = new object();
		bool isRunning;
		string searchCriteria = "";

		protected override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);

			InitializeActivity();
			// Loaded after the views exist but before any site list is fetched; every later step
			// reads checkIn.Details[0].
			checkIn = CheckInEx.LoadCurrentCheckIn();

			// The adapter is built while sites is still empty; it is filled later by
			// RefreshAdapter once RefreshSites finishes.
			sitesLV.Adapter = new ListAdapter(this);

			Intent.Dispose();
		}

		void InitializeActivity()
		{
			SetContentView(Resource.Layout.NewCheckInDetailsView);
			RequestedOrientation = ScreenOrientation.Portrait;

			productNameTV = FindViewById<TextView>(Resource.Id.productNameTV);
			uomTV = FindViewById<TextView>(Resource.Id.uomTV);
			lotTV = FindViewById<TextView>(Resource.Id.lotTV);
			sitesLV = FindViewById<NonScrollListView>(Resource.Id.sitesLV);
			qtyButton = FindViewById<Button>(Resource.Id.qtyButton);

			searchView = FindViewById<SearchView>(Resource.Id.searchView);
			searchView.SetIconifiedByDefault(true);
			searchView.QueryTextChange += SearchBar_QueryTextChange;

			printLabel = FindViewById<Button>(Resource.Id.printLabelButton);
			printLabel.Click += PrintLabel_Click;
			qtyButton.Click += QtyButton_Click;

		}

		// Reuses the shared quantity layout with its unit, shipped and back-order sections hidden,
		// so only a plain quantity is edited.
		private void QtyButton_Click(object sender, EventArgs e)
		{
			var dialog = new AlertDialog.Builder(this);
			var inflater = LayoutInflater.From(this);
			var view = inflater.Inflate(Resource.Layout.QuantityView, null);

			TextView qtyTV = view.FindViewById<TextView>(Resource.Id.qtyEditText);
			qtyTV.SetSelectAllOnFocus(true);

			LinearLayout uomLayout = view.FindViewById<LinearLayout>(Resource.Id.uomLinearLayout);
			uomLayout.Visibility = ViewStates.Gone;

			LinearLayout shippedLayout = view.FindViewById<LinearLayout>(Resource.Id.layoutShipped);
			shippedLayout.Visibility = ViewStates.Gone;

			LinearLayout backLayout = view.FindViewById<LinearLayout>(Resource.Id.layout11);
			backLayout.Visibility = ViewStates.Gone;

			EditText backTV = view.FindViewById<EditText>(Resource.Id.backEditTextView);
			backTV.Visibility = ViewStates.Gone;

			qtyTV.RequestFocus();

			dialog.SetView(view);

			dialog.SetPositiveButton(GetString(Resource.String.ok), (sender1, e1) =>
			{
				try
				{
					// Text that is not a valid number throws here; the exception is only logged,
					// so the stored quantity and button text stay as they were.
					double qty = Convert.ToDouble(qtyTV.Text);
					checkIn.Details[0].QtyToTransfer = qty;
					qtyButton.Text = qty.ToString();
					// Persisting right away means GoToSummary and a later resume both see the new
					// quantity.
					checkIn.Save();
				}
				catch (Exception ex)
				{
					Logger.CreateLog(ex);
				}
			});

			dialog.SetNegativeButton(GetString(Resource.String.cancel), (sender1, e1) =>
			{

			});
			dialog.SetCancelable(false);
			var d = dialog.Create();
			d.Show();
			// Opens the soft keyboard together with the dialog so the pre-selected quantity can be
			// typed over at once.
			d.Window.SetSoftInputMode(SoftInput.StateVisible);
		}

		private void PrintLabel_Click(object sender, EventArgs e)
		{
			PrinterProvider.PrintLabelDocument(this, PrintLabel);
		}

		// Print callback handed to PrinterProvider: it builds the requested number of copies of
		// one label and sends them to the printer in batches. An empty string means success;
		// otherwise the error text is returned.
		string PrintLabel(int copies)
		{
			var printer = PrinterProvider.CurrentPrinter();

			LabelEx label = new LabelEx(checkIn.Details[0]);

			List<LabelEx> labels = new List<LabelEx>();

			List<List<LabelEx>> list = new List<List<LabelEx>>();
			for (int i = 0; i < copies; i++)
			{
				// Starts a new batch once the current one has grown past Config.MaxLabelToPrint.
				if (labels.Count > Config.MaxLabelToPrint)
				{
					list.Add(labels);
					labels = new List<LabelEx>();
				}

				labels.Add(label);
			}

			list.Add(labels);

			foreach (List<LabelEx> ebm in list)
			{
				// Stops at the first batch the printer rejects, so any later batches are never
				// sent.
				if (!printer.PrintLabel(ebm, ZebraLabelType.ItemReceipt, LabelHeaderTypeDefinition.ProductReceiveLabel))
					return GetString(Resource.String.error_printing_label);
			}

			return string.Empty;
		}

		void SearchBar_QueryTextChange(object sender, SearchView.QueryTextChangeEventArgs e)
		{
			// Lowercased once here; RefreshAdapter lowercases each site name the same way, so
			// matching ignores case.
			searchCriteria = e.NewText.ToLowerInvariant();
			RefreshAdapter();
		}

		// Rebuilds the displayed groups from allSites. At most 20 sites are taken before grouping,
		// so 20 bins in total are shown, not 20 groups. With no search text, the first 20 are
		// used. Otherwise the first 20 whose names contain the text are used. Example: three
		// matches with parent ids 5, 5 and 7 give two groups, holding two bins and one bin.
		void RefreshAdapter()
		{
			sites = new List<GroupT>();

			if (string.IsNullOrEmpty(searchCriteria))
			{
				var groups = allSites.Take(20).GroupBy(x => x.Site.ParentSiteId);
				foreach (var item in groups)
				{
					GroupT group = new GroupT();
					group.Bins = new List<TargetSiteToTransfer>();
					// The group title is the name of the picking area whose site id equals the
					// shared parent id. If no picking area matches, the first bin's own name is
					// used instead.
					var siteParent = Warehouse.MyWarehouse.PickingArea.FirstOrDefault(x => x.Site.Id == item.Key);
					if (siteParent == null)
						group.Area = item.First().Site.Name;
					else
						group.Area = siteParent.Site.Name;

					foreach (var site in item)
						group.Bins.Add(site);

					sites.Add(group);
				}
			}
			else
			{
				var groups = allSites.Where(x => x.Site.Name.ToLowerInvariant().Contains(searchCriteria)).Take(20).GroupBy(x => x.Site.ParentSiteId);
				foreach (var item in groups)
				{
					GroupT group = new GroupT();
					group.Bins = new List<TargetSiteToTransfer>();

					var siteParent = Warehouse.MyWarehouse.PickingArea.FirstOrDefault(x => x.Site.Id == item.Key);
					if (siteParent == null)
						group.Area = item.First().Site.Name;
					else
						group.Area = siteParent.Site.Name;

					foreach (var site in item)
						group.Bins.Add(site);

					sites.Add(group);
				}
			}

			(sitesLV.Adapter as ListAdapter).NotifyDataSetChanged();
		}

		// Clears the current list and fetches the candidate sites for the product on a thread-pool
		// thread. A progress dialog stays up until the result is applied on the UI thread.
		void RefreshSites()
		{
			lock (lockedObject)
			{
				if (isRunning)
					return;
				isRunning = true;

				// Emptying the list and notifying first keeps the view from showing stale bins
				// while the load runs.
				sites.Clear();
				(sitesLV.Adapter as ListAdapter).NotifyDataSetChanged();

				var progress = ProgressDialog.Show(this, "", "Loading", true);

				ThreadPool.QueueUserWorkItem(state =>
				{
					bool error = false;
					try
					{
						allSites = DataAccessEx.GetTargetSiteForProductTransfer(checkIn.Details[0].Product, true);
					}
					catch (Exception ex)
					{
						Logger.CreateLog(ex);
						error = true;
					}
					finally
					{
						// Both the progress dialog and the adapter belong to the UI thread, so the
						// outcome is applied there whether or not the fetch failed.
						RunOnUiThread(() =>
						{
							progress.Dismiss();
							if (error)
								this.DisplayDialog(GetString(Resource.String.error), "Error getting available site to transfer the product");
							else
								RefreshAdapter();
						});

					}
				});
			}

			isRunning = false;
		}



		// Skips all work after a logout. Otherwise it registers this screen in ActivityState if it
		// has no entry yet, then reloads the sites. A failure while registering is logged and does
		// not stop the reload.
		protected override void OnResume()
		{
			base.OnResume();

			//Let's check if we logged out
			if (ElmetroActivityEx.loguedOut)
				return;

			try
			{
				var activityState = ActivityState.GetState(this.GetType().FullName);

				if (activityState == null)
				{
					activityState = new ActivityState();
					activityState.ActivityType = this.GetType().FullName;
					ActivityState.AddState(activityState);
				}

			}
			catch (Exception ex)
			{
				Logger.CreateLog(ex);
			}

			RefreshSites();
			LoadNextActivity();
		}


		// Returns true for every key, so the system never handles any of them itself. Back asks
		// for confirmation before calling GoBack.
		public override bool OnKeyDown([GeneratedEnum] Keycode keyCode, KeyEvent e)
		{
			if (keyCode == Keycode.Back)
			{
				this.DisplayDialog(GetString(Resource.String.warning), "Going back will make you lose the selected product. Do you want to continue?", false, GetString(Resource.String.yes), GetString(Resource.String.no), (s, a) => GoBack(), (s, a) => { });
			}

			return true;
		}

		// Deletes the saved check-in and returns to NewCheckInActivity. ActivityState entries
		// above it are dropped, and ClearTop removes the activities stacked on top of it.
		private void GoBack()
		{
			CheckInEx.Delete();

			Type myType = typeof(NewCheckInActivity);
			Intent intent = new Intent(this, myType);
			ActivityState.RemoveStatesUntilGetType(myType.FullName);
			intent.AddFlags(ActivityFlags.ClearTop);
			StartActivity(intent);
		}

		// Each branch ends by calling ReleaseScanner, either directly or through ScanBin, so the
		// scanner taken by SetScannerWorking is handed back. Barcodes that are valid but not bins
		// are ignored.
		public override void OnDecodeDataQR(object sender, EventArgs e)
		{
			RunOnUiThread(() =>
			{
				Logger.CreateLog("NewCheckInDetailsActivity OnDecodeData");

				try
				{
					SetScannerWorking();
					var qr = sender as BarcodeDecoder;

					if (!qr.IsValid)
					{
						this.DisplayDialog(GetString(Resource.String.error), "The scanned barcode is not in the correct format");
						ReleaseScanner();
						return;
					}

					if (qr.IsBin)
						ScanBin(qr);
					else
						ReleaseScanner();
				}
				catch (Exception ex)
				{
					ActivityExtensionMethods.ManageException(ex);
					ReleaseScanner();
				}
			});
		}

		// Resolves the scanned bin to a site, then looks up its entry in the loaded candidate list
		// by site id. It passes fromScanner as true, so an approved bin is sent without a
		// confirmation prompt.
		void ScanBin(BarcodeDecoder qr)
		{
			var site = SiteEx.FindScannedSite(qr);

			if (site == null)
			{
				this.DisplayDialog(GetString(Resource.String.error), "Inventory Site Not Found");
				ReleaseScanner();
				return;
			}

			var siteToTransfer = allSites.FirstOrDefault(x => x.SiteId == site.Id);

			GoToSummary(siteToTransfer, true);
			// GoToSummary only starts background work, so the scanner is released before the
			// restriction check finishes.
			ReleaseScanner();
		}

		protected override void OnDestroy()
		{
			base.OnDestroy();

			if (productNameTV != null)
				productNameTV.Dispose();
			productNameTV = null;

			if (this.qtyButton != null)
				qtyButton.Dispose();
			qtyButton = null;

			if (this.uomTV != null)
				uomTV.Dispose();
			uomTV = null;

			if (this.lotTV != null)
				lotTV.Dispose();
			lotTV = null;

			if (this.sitesLV != null)
				sitesLV.Dispose();
			sitesLV = null;

			if (this.searchView != null)
				searchView.Dispose();
			searchView = null;

			// Explicit collection after disposing the cached view wrappers.
			GC.Collect();


		}


		// Validates the chosen site in the background and then decides, on the UI thread, whether
		// to send right away, ask the user, or show an error. It sets site.Status on the shared
		// list item, reset to None at the start of each attempt.
		void GoToSummary(TargetSiteToTransfer site, bool fromScanner)
		{
			site.Status = TargetSiteToTransferStatus.None;

			// A zero or negative quantity is rejected before any server call is made.
			if (checkIn.Details[0].QtyToTransfer <= 0)
			{
				this.DisplayDialog(GetString(Resource.String.error), "The qty to check-in must be greater than 0");
				return;
			}

			var progress = ProgressDialog.Show(this, "", "Loading", true);

			ThreadPool.QueueUserWorkItem(state =>
			{
				string message = "";
				bool error = false;
				try
				{
					var fromSite = DataAccessEx.GetItemInventory(checkIn.Details[0].SiteFrom.Id, checkIn.Details[0].Product.Id, checkIn.Details[0].QrUniqueId, checkIn.Details[0].Soli);
					// Quantity is converted to base units for the stock comparison. Example: 3
					// entered with a UoM conversion of 12 is compared as 36.
					double quantity = checkIn.Details[0].QtyToTransfer;
					if (checkIn.Details[0].UoM != null)
						quantity *= checkIn.Details[0].UoM.Conversion;

					// When stock is missing or short, the entered quantity is cut back to what is
					// available, in display units. Example: 24 base units on hand with conversion
					// 12 gives 2. The status is set to NotInventory, which skips the server
					// restriction check below.
					if (fromSite == null || fromSite.Qty < quantity)
					{
						double fromQty = fromSite != null ? fromSite.Qty : 0;
						if (checkIn.Details[0].UoM != null)
							fromQty /= checkIn.Details[0].UoM.Conversion;

						RunOnUiThread(() => this.qtyButton.Text = fromQty.ToString());
						checkIn.Details[0].QtyToTransfer = fromQty;
						checkIn.Save();
						site.Status = TargetSiteToTransferStatus.NotInventory;
					}

					// Only sites that passed the stock check are sent to the server for
					// restriction evaluation.
					if (site.Status == TargetSiteToTransferStatus.None)
						site.Status = DataAccessEx.GetTargetSiteToTransferStatus(site.Site, checkIn.Details[0].Product, quantity, checkIn.Details[0].ParameterValues);

					switch (site.Status)
					{
						case TargetSiteToTransferStatus.ProductNotAllowed:
							message = "This product is not allowed in the selected location. Do you want to continue checking in this product in the selected location?";
							break;
						case TargetSiteToTransferStatus.OneLotOneProduct:
							message = "This product cannot be placed in the selected location because breaks the restriction of One Product One Lot. Do you want to continue checking in this product in the selected location?";
							break;
						case TargetSiteToTransferStatus.OneLotMultipleProducts:
							message = "This product cannot be placed in the selected location because breaks the restriction of Multiple Products One Lot. Do you want to continue checking in this product in the selected location?";
							break;
						case TargetSiteToTransferStatus.MultLotsOneProduct:
							message = "This product cannot be placed in the selected location because breaks the restriction of One Product Multiple Lots. Do you want to continue checking in this product in the selected location?";
							break;
						case TargetSiteToTransferStatus.Capacity:
							message = "The selected location doesn't have enough capacity to complete the check in. Do you want to continue checking in this product in the selected location?";
							break;
						case TargetSiteToTransferStatus.FIFO:
							if (site.Site.UsedForPicking)
								message = "There is sooner expiring inventory of this product in another backstock location that should be rotated out first. Do you want to continue transferring this product into the selected location?";
							else
								message = "You are placing the soonest expiring inventory of this product into backstock while there later expiring inventory within a picking bin. Do you want to continue checking in to the selected bin location?";
							break;
						case TargetSiteToTransferStatus.NotInventory:
							message = "There is not enough inventory to complete the transaction.";
							break;
						// A tapped bin still asks for confirmation by name, while a scanned bin
						// gets an empty message and is sent straight away.
						case TargetSiteToTransferStatus.Approved:
							if (!fromScanner)
								message = "Please confirm the selected location called " + site.Site.Name + ".";
							else
								message = "";
							break;
					}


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
						if (error)
							this.DisplayDialog(GetString(Resource.String.error), "Error checking site restrictions.");
						else
						{
							// An empty message means no prompt: the check-in is saved and sent at
							// once.
							if (!string.IsNullOrEmpty(message))
							{
								// A stock shortage is shown as a plain error with no way to
								// continue. Restriction warnings and the approval prompt let the
								// user save and send anyway.
								if (site.Status == TargetSiteToTransferStatus.NotInventory)
								{
									this.DisplayDialog(GetString(Resource.String.error), message, GetString(Resource.String.error), (a, b) => { });
								}
								else
								{
									var positive = site.Status == TargetSiteToTransferStatus.Approved ? "Confirm" : GetString(Resource.String.yes);
									var negative = site.Status == TargetSiteToTransferStatus.Approved ? "Cancel" : GetString(Resource.String.no);

									this.DisplayDialog(GetString(Resource.String.warning), message, false, positive, negative, (a, b) =>
									{
										checkIn.Save();
										ContinueSending();
									}, (a, b) =>
									{
									});
								}
							}
							else
							{
								checkIn.Save();
								ContinueSending();
							}
						}
					});

				}
			});
		}

		// Writes the serialized check-in to a temporary file, uploads that file, and deletes it in
		// finally whether the upload failed or not.
		void ContinueSending()
		{
			var progress = ProgressDialog.Show(this, "", "Loading", true);

			ThreadPool.QueueUserWorkItem(state =>
			{
				WarehouseException error = null;
				Exception other = null;
				var tempFile = System.IO.Path.GetTempFileName();
				try
				{
					using (var writer = new System.IO.StreamWriter(tempFile))
						writer.WriteLine(checkIn.Serialize());

					DataAccessEx.SendCheckIn(tempFile);
				}
				catch (WarehouseException ex)
				{
					Logger.CreateLog(ex);
					error = ex;
				}
				catch (Exception ex)
				{
					Logger.CreateLog(ex);
					other = ex;
				}
				finally
				{
					if (System.IO.File.Exists(tempFile))
						System.IO.File.Delete(tempFile);

					RunOnUiThread(() =>
					{
						progress.Dismiss();
						if (other != null)
							this.DisplayDialog(GetString(Resource.String.error), other.Message);
						else if (error != null)
						{
							// A TransactionStatus error returns to the previous screen once OK is
							// pressed. A NotEnoughInventory error saves the check-in and leaves
							// this screen open.
							this.DisplayDialog(GetString(Resource.String.error), error.Message, GetString(Resource.String.ok), (a, b) =>
							{
								if (error.Type == WarehouseExceptionType.TransactionStatus)
									GoBack();
								else if (error.Type == WarehouseExceptionType.NotEnoughInventory)
									checkIn.Save();
							});
						}
						else
							GoBack();
					});
				}
			});
		}

		#region Adapters

		// Outer adapter with one row per group, each row holding its own nested list of bins.
		class ListAdapter : BaseAdapter
		{
			NewCheckInDetailsActivity activity;
			/// <summary>
			/// Kept index-aligned with activity.sites; GetView picks the nested adapter by the same
			/// position.
			/// </summary>
			List<SitesListAdapter> adapters = new List<SitesListAdapter>();

			public ListAdapter(NewCheckInDetailsActivity context)
				: base()
			{
				this.activity = context;

				adapters = new List<SitesListAdapter>();
				foreach (var item in activity.sites)
					adapters.Add(new SitesListAdapter(activity, item.Bins));
			}

			public override int Count
			{
				get
				{
					return activity.sites.Count;
				}
			}

			public override Java.Lang.Object GetItem(int position)
			{
				return activity.sites[position];
			}

			public override long GetItemId(int position)
			{
				return position;
			}

			public override View GetView(int position, View convertView, ViewGroup parent)
			{
				var rowView = convertView;
				if (rowView == null)
					rowView = activity.LayoutInflater.Inflate(Resource.Layout.CheckInSitesGroupRow, parent, false);

				var item = activity.sites[position];
				var areaTV = rowView.FindViewById<TextView>(Resource.Id.areaTV);
				areaTV.Text = item.Area;
				var sitesLV = rowView.FindViewById<NonScrollListView>(Resource.Id.sitesLV);
				sitesLV.Adapter = adapters[position];

				return rowView;
			}

			/// <summary>
			/// The nested adapters are rebuilt before notifying, so they match the newly grouped
			/// sites. Without this step, GetView would index adapters built for the old list.
			/// </summary>
			public override void NotifyDataSetChanged()
			{
				adapters = new List<SitesListAdapter>();
				foreach (var item in activity.sites)
					adapters.Add(new SitesListAdapter(activity, item.Bins));

				base.NotifyDataSetChanged();
			}
		}

		// Inner adapter that shows the bins of one group and sends a tapped bin to GoToSummary.
		class SitesListAdapter : BaseAdapter
		{
			NewCheckInDetailsActivity activity;
			List<TargetSiteToTransfer> sites;

			public SitesListAdapter(NewCheckInDetailsActivity context, List<TargetSiteToTransfer> sites)
				: base()
			{
				this.activity = context;
				this.sites = sites;
			}

			public override int Count
			{
				get
				{
					return sites.Count;
				}
			}

			public override Java.Lang.Object GetItem(int position)
			{
				return sites[position];
			}

			public override long GetItemId(int position)
			{
				return position;
			}

			public override View GetView(int position, View convertView, ViewGroup parent)
			{
				// The click handler is attached only when a row is first inflated. Recycled rows
				// already have it, so attaching again would fire GoToSummary several times per
				// tap.
				bool addClick = convertView == null;
				var rowView = convertView;

				if (rowView == null)
					rowView = activity.LayoutInflater.Inflate(Resource.Layout.CheckInSiteRow, parent, false);

				var item = sites[position];

				var typeLayout = rowView.FindViewById<LinearLayout>(Resource.Id.typeLayout);
				var siteNameTV = rowView.FindViewById<TextView>(Resource.Id.siteNameTV);
				var siteTypeTV = rowView.FindViewById<TextView>(Resource.Id.siteTypeTV);
				var productOHTV = rowView.FindViewById<TextView>(Resource.Id.productOHTV);

				siteNameTV.Text = item.Site.Name;

				if (item.Site.UsedForPicking)
				{
					siteTypeTV.Text = "Picking";
					siteTypeTV.SetTextColor(activity.Resources.GetColor(Resource.Color.cpb_green));
				}
				else
				{
					siteTypeTV.Text = "Back-stock";
					siteTypeTV.SetTextColor(activity.Resources.GetColor(Resource.Color.cpb_blue));
				}

				// On-hand quantity is shown for the check-in's product, in the unit of measure
				// stored on the check-in.
				productOHTV.Text = "Product OH: " + item.ProductOH(activity.checkIn.Details[0].Product.Id, activity.checkIn.Details[0].UoM).ToString();

				if (!string.IsNullOrEmpty(item.Site.Color))
					siteNameTV.SetBackgroundColor(new Android.Graphics.Color(Convert.ToInt32(item.Site.Color)));
				else
					siteNameTV.SetBackgroundColor(Color.White);

				// The tag is rewritten on every bind, so a recycled row's click always resolves to
				// the bin currently shown in it.
				rowView.Tag = item;

				if (addClick)
					rowView.Click += View_Click;

				return rowView;
			}

			void View_Click(object sender, EventArgs e)
			{
				var qtyLayout = (sender as View);
				var selectedSite = qtyLayout.Tag as TargetSiteToTransfer;

				activity.GoToSummary(selectedSite, false);
			}
		}

		#endregion

		// Inherits from Java.Lang.Object so ListAdapter.GetItem can return a group directly.
		class GroupT : Java.Lang.Object
		{
			public string Area { get; set; }
			public List<TargetSiteToTransfer> Bins { get; set; }
		}
	}
}
