/*
 * Shows one pending product transfer and lets the user pick a destination bin for it, either by
 * tapping a row or by scanning a bin barcode. On resume, the candidate sites for the current
 * transfer's product are loaded on a worker thread into allSites. RefreshAdapter then filters them
 * into area groups held in sites, and a nested adapter pair renders each group with its own child
 * list. Choosing a site runs GoToSummary, which rechecks source inventory and the site's
 * restrictions off the UI thread, asks for confirmation when needed and then opens the summary
 * screen. Worker results always return to the UI thread through RunOnUiThread before views or
 * dialogs are touched.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using ICSharpCode.SharpZipLib.Zip;
using DrameTia;
using System.Threading;
using System.IO;
using Microsoft.AppCenter.Crashes;
using Xamarin.Essentials;
using Android.Net;
using Android.Content.PM;
using Android.Locations;
using Uri = Android.Net.Uri;

namespace BelnoLix
{
	/// <summary>
	/// Portrait is fixed here and set again in InitializeActivity; locale, orientation and
	/// screen-size changes are declared as handled, so the activity is not recreated for them.
	/// </summary>
	[Activity(Label = "Transfer Site", MainLauncher = false, LaunchMode=Android.Content.PM.LaunchMode.SingleTop, ConfigurationChanges=Android.Content.PM.ConfigChanges.Locale | Android.Content.PM.ConfigChanges.Orientation | Android.Content.PM.ConfigChanges.ScreenSize, ScreenOrientation=Android.Content.PM.ScreenOrientation.Portrait, Exported = true)]
	[IntentFilter(new[] { "elmetro.NewTransferDetails" },
		Categories = new[] { "android.intent.category.DEFAULT" })]
	public class TransferDetailsActivity : ElmetroScanActivityEx
	{
		// Read once when the activity object is constructed, so the transfer must be set as
		// current before this screen is started.
		TransferEx transfer = TransferEx.CurrentTransfer;
		TextView productNameTV, uomTV, lotTV;
		NonScrollListView sitesLV;
		SearchView searchView;
		Button printLabel;
		Button qtyButton;
		bool isRunning;
		// Every candidate destination from the last load; searches and scans match against this
		// list, not against what is displayed.
		List<TargetSiteToTransfer> allSites = new List<TargetSiteToTransfer>();
		// Grouped rows the list view shows; it is rebuilt by RefreshAdapter and read by index by
		// ListAdapter.
		List<GroupT> sites = new List<GroupT>();
		// Held in lower case so the filter in RefreshAdapter can compare it with lower-cased site
		// names.
		string searchCriteria = "";

		// Derives from Java.Lang.Object so that ListAdapter.GetItem can return it across the
		// Android binding.
		class GroupT : Java.Lang.Object
		{
			public string Area { get; set; }
			public List<TargetSiteToTransfer> Bins { get; set; }
		}

		// The adapter is created while sites is still empty, so the list shows nothing until
		// OnResume's load completes and RefreshAdapter notifies it.
		protected override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);

			// Must run first, because the lines after it write into the views it looks up.
			InitializeActivity();

			productNameTV.Text = transfer.Product.Name;
			qtyButton.Text = transfer.QtyToTransfer.ToString();
			uomTV.Text = "UoM: " + (transfer.UoM != null ? transfer.UoM.Name : "");
			lotTV.Text = transfer.ParameterValueToString();

			if (transfer.UoM == null)
				uomTV.Visibility = ViewStates.Gone;

			sitesLV.Adapter = new ListAdapter(this);

			Intent.Dispose();
		}

		// Guards the isRunning check in RefreshSites so two refreshes cannot both start a load.
		object lockedObject = new object();

		// Looks up the views and wires the search, print and quantity handlers; the field view
		// references it sets are released again in OnDestroy.
		void InitializeActivity()
		{
			SetContentView(Resource.Layout.new_transfer_details);

			RequestedOrientation = ScreenOrientation.Portrait;

			productNameTV = FindViewById<TextView>(Resource.Id.productNameTV);
			uomTV = FindViewById<TextView>(Resource.Id.uomTV);
			lotTV = FindViewById<TextView>(Resource.Id.lotTV);
			sitesLV = FindViewById<NonScrollListView>(Resource.Id.sitesLV);
			qtyButton = FindViewById<Button>(Resource.Id.qtyButton);


			searchView = FindViewById<SearchView>(Resource.Id.searchView1);
			// Starts collapsed to an icon; any text typed goes through SearchBar_QueryTextChange.
			searchView.SetIconifiedByDefault(true);
			searchView.QueryTextChange += SearchBar_QueryTextChange;

			printLabel = FindViewById<Button>(Resource.Id.printLabelButton);
			printLabel.Click += PrintLabel_Click;

			qtyButton.Click += QtyButton_Click;
		}

		// Reuses the shared quantity prompt layout and hides its reason, expiry, lot and comment
		// parts so only the quantity field stays visible.
		private void QtyButton_Click(object sender, EventArgs e)
		{
			Android.App.AlertDialog.Builder builder = new Android.App.AlertDialog.Builder(this);
			builder.SetTitle(transfer.Product.Name);
			LayoutInflater li = LayoutInflater.From(this);
			View promptsView = li.Inflate(Resource.Layout.qty_single_ex_prompt, null);

			// Despite its id, this is the quantity field, pre-filled with the current quantity to
			// transfer and fully selected on focus so typing replaces it.
			var qtyTV = promptsView.FindViewById<TextView>(Resource.Id.reasonEditText);
			qtyTV.Text = transfer.QtyToTransfer.ToString();
			qtyTV.SetSelectAllOnFocus(true);

			LinearLayout reasonLayout = promptsView.FindViewById<LinearLayout>(Resource.Id.reasonLayout);
			reasonLayout.Visibility = ViewStates.Gone;

			LinearLayout expDateLayout = promptsView.FindViewById<LinearLayout>(Resource.Id.expDateLayout);
			expDateLayout.Visibility = ViewStates.Gone;

			LinearLayout lotLayout = promptsView.FindViewById<LinearLayout>(Resource.Id.lotLayout);
			lotLayout.Visibility = ViewStates.Gone;

			EditText commentsET = promptsView.FindViewById<EditText>(Resource.Id.commentEdiTText);
			commentsET.Visibility = ViewStates.Gone;

			qtyTV.RequestFocus();

			builder.SetView(promptsView);

			builder.SetPositiveButton(GetString(Resource.String.accept), (sender1, e1) =>
			{
				try
				{
					// Non-numeric or empty text throws here and the catch below only logs it,
					// leaving the previous quantity unchanged.
					double qty = Convert.ToDouble(qtyTV.Text);

					// Asking for more than the source holds offers to clamp the quantity. For
					// example, with Qty 5 and 8 entered, Adjust saves 5 as QtyToTransfer, while
					// Cancel keeps the old value.
					if (transfer.Qty < qty)
					{
						this.DisplayDialog(GetString(Resource.String.info), "You can move only " + transfer.Qty.ToString() + " from " + transfer.SiteFrom.Name + ". Do you want to adjust the qty and continue or cancel the process?", false, "Adjust", GetString(Resource.String.cancel), (a, b) =>
						{
							qty = transfer.Qty;
							transfer.QtyToTransfer = qty;
							transfer.Save();
							qtyButton.Text = transfer.QtyToTransfer.ToString();
						}, (a, b) =>
						{

						});

						// Returns so the larger quantity is never saved; only the Adjust callback
						// writes a value.
						return;
					}

					transfer.QtyToTransfer = qty;
					transfer.Save();
					qtyButton.Text = transfer.QtyToTransfer.ToString();
				}
				catch (Exception ex)
				{
					Logger.CreateLog(ex);
				}
			});

			builder.SetNegativeButton(GetString(Resource.String.cancel), (sender1, e1) =>
			{

			});

			builder.SetCancelable(false);

			var d = builder.Create();
			d.Show();
			d.Window.SetSoftInputMode(SoftInput.StateVisible);
		}

		private void PrintLabel_Click(object sender, EventArgs e)
		{
			PrinterProvider.PrintLabelDocument(this, PrintLabel);
		}

		// Called back by PrinterProvider with the requested copy count. It returns an empty string
		// on success or an error text if any batch fails.
		string PrintLabel(int copies)
		{
			var printer = PrinterProvider.CurrentPrinter();

			LabelEx label = new LabelEx(transfer);
			List<LabelEx> list = new List<LabelEx>();

			List<List<LabelEx>> listOfLists = new List<List<LabelEx>>();

			// Splits the copies into batches that start a new list once the current one exceeds
			// Config.MaxLabelToPrint. For example, with a limit of 2 and 5 copies, the batches
			// hold 3 and then 2 labels.
			for (int i = 0; i < copies; i++)
			{
				if (list.Count > Config.MaxLabelToPrint)
				{
					listOfLists.Add(list);
					list = new List<LabelEx>();
				}

				list.Add(label);
			}

			// The last, partly filled batch is added here; with 0 copies this is a single empty
			// list.
			listOfLists.Add(list);

			foreach (var item in listOfLists)
			{
				// Each batch is sent with a copy count of 1, since the batch already holds one
				// entry per copy. The loop stops at the first failure, so later batches are not
				// printed.
				if (!printer.PrintLabel(item, ZebraLabelType.ItemReceipt, 1))
					return GetString(Resource.String.error_priting);
			}

			return string.Empty;
		}

		// Each keystroke lowers the text and rebuilds the grouped list at once.
		void SearchBar_QueryTextChange(object sender, SearchView.QueryTextChangeEventArgs e)
		{
			this.searchCriteria = e.NewText.ToLowerInvariant();
			RefreshAdapter();
		}

		// With no search text, the first 20 sites are shown. Otherwise, the first 20 whose name
		// contains the text are shown. Either set is then grouped by parent site id.
		void RefreshAdapter()
		{
			sites = new List<GroupT>();

			if (string.IsNullOrEmpty(searchCriteria))
			{
				// Take runs before GroupBy, so the 20-site limit counts bins rather than groups.
				var groups = allSites.Take(20).GroupBy(x => x.Site.ParentSiteId);

				foreach (var item in groups)
				{
					GroupT group = new GroupT { Bins = new List<TargetSiteToTransfer>() };

					// The group heading is the name of the picking area whose site id equals the
					// parent id; when no such area exists, the first bin's own name is used
					// instead.
					var area = Warehouse.MyWarehouse.PickingArea.FirstOrDefault(x => x.Site.Id == item.Key);

					if (area == null)
						group.Area = item.First().Site.Name;
					else
						group.Area = area.Site.Name;

					foreach (var bin in item)
						group.Bins.Add(bin);

					sites.Add(group);
				}
			}
			else
			{
				// A case-insensitive substring match, because both sides are lower-cased.
				var groups = allSites.Where(x => x.Site.Name.ToLowerInvariant().Contains(searchCriteria)).Take(20)
					.GroupBy(x => x.Site.ParentSiteId);

				foreach (var item in groups)
				{
					GroupT group = new GroupT { Bins = new List<TargetSiteToTransfer>() };

					var area = Warehouse.MyWarehouse.PickingArea.FirstOrDefault(x => x.Site.Id == item.Key);

					if (area == null)
						group.Area = item.First().Site.Name;
					else
						group.Area = area.Site.Name;

					foreach (var bin in item)
						group.Bins.Add(bin);

					sites.Add(group);
				}
			}

			(sitesLV.Adapter as ListAdapter).NotifyDataSetChanged();
		}

		// Clears the visible list, shows a progress dialog and loads the candidate sites for the
		// product on a thread-pool thread. The dialog is dismissed and the list refreshed back on
		// the UI thread.
		void RefreshSites()
		{
			lock (lockedObject)
			{
				if (isRunning)
					return;

				isRunning = true;

				// Emptying sites and notifying first keeps the old rows from showing while the
				// reload runs.
				sites.Clear();
				(sitesLV.Adapter as ListAdapter).NotifyDataSetChanged();

				var progressDialog = ProgressDialog.Show(this, "", "Loading", true);

				ThreadPool.QueueUserWorkItem((state) =>
				{
					bool error = false;

					// Reset before the fetch so a failed load leaves an empty candidate list
					// rather than the previous one.
					allSites = new List<TargetSiteToTransfer>();

					try
					{
						allSites = DataAccessEx.GetTargetSiteForProductTransfer(transfer.Product, true);
					}
					catch (Exception ex)
					{
						Logger.CreateLog(ex);
						error = true;
					}
					finally
					{
						// Runs from finally, so the progress dialog is dismissed on both success
						// and failure.
						RunOnUiThread(() =>
						{
							progressDialog.Dismiss();

							if (error)
							{
								this.DisplayDialog(GetString(Resource.String.error), "Error getting available site to transfer the product");
							}
							else
							{
								RefreshAdapter();
							}
						});
					}

				});
			}
			isRunning = false;
		}

		// Nothing is loaded after a logout. Otherwise, the activity's type name is recorded in
		// ActivityState once, and then the sites are reloaded.
		protected override void OnResume()
		{
			base.OnResume();

			if (ElmetroActivityEx.loguedOut)
				return;

			try
			{
				// Looks for an existing entry first, so repeated resumes do not add duplicate
				// states for this type.
				var state1 = ActivityState.GetState(GetType().FullName);
				if (state1 == null)
				{
					state1 = new ActivityState();
					state1.ActivityType = GetType().FullName;
					ActivityState.AddState(state1);
				}
			}
			catch (Exception ex)
			{
				Logger.CreateLog(ex);
			}

			// The reload runs on every resume, so returning from the summary screen refreshes the
			// candidate sites.
			RefreshSites();
			LoadNextActivity();
		}

		// Returns true for every key, so every key press is consumed here.
		public override bool OnKeyDown([GeneratedEnum] Keycode keyCode, KeyEvent e)
		{
			if (keyCode == Keycode.Back)
			{
				// Back only leaves after the user confirms, because leaving discards the transfer.
				this.DisplayDialog(GetString(Resource.String.warning), "Going back will make you lose the selected product. Do you want to continue?", false, GetString(Resource.String.yes), GetString(Resource.String.no), (a, b) =>
				{
					GoBack();
				}, (a, b) =>
				{

				});
			}

			return true;
		}

		// Deletes the current transfer, removes the activity states recorded above this one and
		// closes the screen.
		void GoBack()
		{
			TransferEx.CurrentTransfer.Delete();
			ActivityState.RemoveStatesOnTop();
			Finish();
		}

		// Scanner events are handled on the UI thread. The scanner is marked busy while the
		// barcode is checked and released afterwards.
		public override void OnDecodeDataQR(object sender, EventArgs e)
		{
			RunOnUiThread(() =>
			{
				Logger.CreateLog("NewTransferDetailsActivity OnDecodeData");
				try
				{
					SetScannerWorking();

					var decoder = sender as BarcodeDecoder;
					// An invalid barcode releases the scanner before returning, so the next scan
					// can still be read.
					if (!decoder.IsValid)
					{
						this.DisplayDialog(GetString(Resource.String.info), "The scanned barcode is not in the correct format");
						ReleaseScanner();
						return;
					}

					// Only bin barcodes are acted on; other valid barcodes are ignored and the
					// scanner is released.
					if (decoder.IsBin)
					{
						ScanBin(decoder);
					}

					ReleaseScanner();
				}
				catch (Exception ex)
				{
					ActivityExtensionMethods.ManageException(ex);
				}
			});
		}

		// A scanned bin is accepted only if it resolves to a known site and that site is among the
		// loaded candidates in allSites.
		void ScanBin(BarcodeDecoder qr)
		{
			var site = SiteEx.FindScannedSite(qr);
			if (site == null)
			{
				this.DisplayDialog(GetString(Resource.String.error), "Inventory Site Not Found");
				return;
			}

			var item = allSites.FirstOrDefault(x => x.Site.Id == site.Id);
			if (item == null)
			{
				this.DisplayDialog(GetString(Resource.String.error), "Inventory Site Not Found");
				return;
			}

			// Passing true makes an approved site go straight to the summary without a
			// confirmation prompt.
			GoToSummary(item, true);
		}

		// Disposes the managed wrappers of the views and adapter and clears the fields so they no
		// longer reference them.
		protected override void OnDestroy()
		{
			base.OnDestroy();

			if (productNameTV != null)
				productNameTV.Dispose();

			productNameTV = null;
			if (qtyButton != null)
				qtyButton.Dispose();

			qtyButton = null;


			if (uomTV != null)
				uomTV.Dispose();

			uomTV = null;

			if (lotTV != null)
				lotTV.Dispose();

			lotTV = null;


			if (sitesLV.Adapter != null)
				(sitesLV.Adapter as IDisposable).Dispose();

			if (sitesLV != null)
				sitesLV.Dispose();

			sitesLV = null;

			if (searchView != null)
				searchView.Dispose();

			searchView = null;

			GC.Collect();
		}

		// Outer adapter with one row per area group; each row holds a child list driven by its own
		// SitesListAdapter.
		class ListAdapter : BaseAdapter
		{
			TransferDetailsActivity activity;
			List<SitesListAdapter> adapters = new List<SitesListAdapter>();

			/// <summary>
			/// Builds one child adapter per group so the adapters list stays index-aligned with
			/// activity.sites.
			/// </summary>
			public ListAdapter(TransferDetailsActivity context)
			{
				activity = context;
				adapters = new List<SitesListAdapter>();
				foreach (var item in activity.sites)
				{
					adapters.Add(new SitesListAdapter(activity, item.Bins));
				}
			}

			public override int Count
			{
				get { return activity.sites.Count; }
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
				View view = convertView;

				if (view == null)
				{
					view = activity.LayoutInflater.Inflate(Resource.Layout.group_grouplist_tax, parent, false);
				}

				GroupT group = activity.sites[position];

				TextView groupTV = view.FindViewById<TextView>(Resource.Id.nameLabel);
				groupTV.Text = group.Area;

				NonScrollListView childrend = view.FindViewById<NonScrollListView>(Resource.Id.childrenListView);
				// The child adapter is picked by the same position as the group, which relies on
				// the alignment kept by the constructor and NotifyDataSetChanged.
				childrend.Adapter = adapters[position];

				return view;
			}

			/// <summary>
			/// Rebuilds the child adapters from the current groups before notifying, so the
			/// adapters list always matches sites after RefreshAdapter.
			/// </summary>
			public override void NotifyDataSetChanged()
			{
				adapters = new List<SitesListAdapter>();
				foreach (var item in activity.sites)
				{
					adapters.Add(new SitesListAdapter(activity, item.Bins));
				}

				base.NotifyDataSetChanged();
			}
		}

		// Child adapter listing the bins of one group, with their type, colour and on-hand
		// quantity; tapping a row starts GoToSummary.
		class SitesListAdapter : BaseAdapter
		{
			TransferDetailsActivity activity;
			List<TargetSiteToTransfer> sites;

			public SitesListAdapter(TransferDetailsActivity context, List<TargetSiteToTransfer> sites)
			{
				activity = context;
				this.sites = sites;
			}

			public override int Count
			{
				get { return sites.Count; }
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
				bool newView = false;
				View view = convertView;

				if (view == null)
				{
					view = activity.LayoutInflater.Inflate(Resource.Layout.site_to_tranfer_new_1, parent, false);
					newView = true;
				}

				TargetSiteToTransfer item = sites[position];

				var bkg = view.FindViewById<LinearLayout>(Resource.Id.mainLayout);

				TextView nameTV = view.FindViewById<TextView>(Resource.Id.nameTextView);
				TextView locatioInfoTV = view.FindViewById<TextView>(Resource.Id.locationInfoTextView);
				TextView productOHTV = view.FindViewById<TextView>(Resource.Id.productOHTextView);

				nameTV.Text = item.Site.Name;

				if (item.Site.UsedForPicking)
				{
					locatioInfoTV.Text = "Picking";
					locatioInfoTV.SetTextColor(activity.Resources.GetColor(Resource.Color.picking_location));
				}
				else
				{
					locatioInfoTV.Text = "Back-stock";
					locatioInfoTV.SetTextColor(activity.Resources.GetColor(Resource.Color.backstock_location));
				}

				// Site.Color is parsed as a decimal integer and used as a packed colour value;
				// without a colour, the name has a white background.
				if (!string.IsNullOrEmpty(item.Site.Color))
				{
					nameTV.SetBackgroundColor(new Color(Convert.ToInt32(item.Site.Color)));
				}
				else
				{
					nameTV.SetBackgroundColor(Color.White);
				}

				// The on-hand figure is computed per row from the transfer's product id and unit
				// of measure.
				productOHTV.Text = "Product OH: " + item.ProductOH(activity.transfer.Product.Id, activity.transfer.UoM);

				// The tag is updated on every bind, so a recycled view's click resolves to the bin
				// it currently shows.
				view.Tag = item;

				// The handler is attached only when the view is first inflated, so recycling does
				// not stack several handlers on one view.
				if (newView)
					view.Click += View_Click;

				return view;
			}

			void View_Click(object sender, EventArgs e)
			{
				var view = sender as View;
				var item = view.Tag as TargetSiteToTransfer;

				activity.GoToSummary(item, false);
			}
		}

		// Rechecks the source inventory and the target site's restrictions off the UI thread and
		// turns the resulting status into a prompt. The chosen site is saved only if the user
		// confirms, or if no prompt is needed.
		void GoToSummary(TargetSiteToTransfer site, bool fromScanner)
		{
			// Clears any status from an earlier check, so a new restriction lookup is made below
			// unless inventory is short.
			site.Status = TargetSiteToTransferStatus.None;

			// A zero or negative quantity stops here, before any background work starts.
			if (transfer.QtyToTransfer <= 0)
			{
				this.DisplayDialog(GetString(Resource.String.info), "The qty to transfer must be greater than 0");
				return;
			}

			var progressDialog = ProgressDialog.Show(this, "", "Loading", true);

			string message = "";

			ThreadPool.QueueUserWorkItem((state) =>
			{
				bool error = false;
				try
				{
					var si = DataAccessEx.GetItemInventory(transfer.SiteFrom.Id, transfer.Product.Id, transfer.QrUniqueId, transfer.Soli);

					// Quantities are compared in base units. For example, 2 to transfer with a
					// conversion of 12 gives 24, and if the source holds 18, the shortfall branch
					// saves 18 / 12 = 1.5 as both Qty and QtyToTransfer.
					double tmpQty = transfer.QtyToTransfer;
					if (transfer.UoM != null)
						tmpQty *= transfer.UoM.Conversion;

					// A missing inventory record counts as zero, so the quantities become 0 and
					// the status becomes NotInventory.
					if (si == null || si.Qty < tmpQty)
					{
						double s = si != null ? si.Qty : 0;
						if (transfer.UoM != null)
							s /= transfer.UoM.Conversion;

						transfer.Qty = s;
						transfer.QtyToTransfer = s;
						transfer.Save();

						site.Status = TargetSiteToTransferStatus.NotInventory;
					}

					// The server check is skipped when inventory is already short, so NotInventory
					// is not replaced.
					if (site.Status == TargetSiteToTransferStatus.None)
						site.Status = DataAccessEx.GetTargetSiteToTransferStatus(site.Site, transfer.Product, tmpQty, transfer.ParameterValues);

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
						case TargetSiteToTransferStatus.Approved:
							// A scanned and approved site gets an empty message, which sends it
							// straight to the summary below.
							message = fromScanner ? "" : "Please confirm the selected location called " + site.Site.Name + ".";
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
						progressDialog.Dismiss();

						if (error)
						{
							this.DisplayDialog(GetString(Resource.String.error), "Error checking site restrictions.");
						}
						else
						{
							// An empty message, whether from a scanned approval or a status
							// without a case above, saves the site and continues without asking.
							if (!string.IsNullOrEmpty(message))
							{
								// Shortfall only informs the user. If the adjusted quantity fell
								// to 0, the transfer is reset and the screen is left.
								if (site.Status == TargetSiteToTransferStatus.NotInventory)
								{
									this.DisplayDialog(GetString(Resource.String.info), message, GetString(Resource.String.info), (a, b) =>
									{
										if (transfer.Qty == 0)
										{
											transfer.Reset();
											GoBack();
										}
									});

									return;
								}

								// Approved sites get Confirm and Cancel buttons, while restriction
								// warnings get Yes and No; either positive button saves the site
								// and opens the summary.
								string bt1 = site.Status == TargetSiteToTransferStatus.Approved ? "Confirm" : GetString(Resource.String.yes);
								string bt2 = site.Status == TargetSiteToTransferStatus.Approved ? "Cancel" : GetString(Resource.String.no);

								this.DisplayDialog(GetString(Resource.String.warning), message, false, bt1, bt2, (a, b) =>
								{
									transfer.SiteTo = site.Site;
									transfer.Save();
									StartActivity(new Intent(this, typeof(NewTransferSummaryActivity)));
								}, (a, b) =>
								{

								});
							}
							else
							{
								transfer.SiteTo = site.Site;
								transfer.Save();
								StartActivity(new Intent(this, typeof(NewTransferSummaryActivity)));
							}
						}
					});
				}
			});
		}

		// Serializes the transfer to a temporary file and sends it on a worker thread. Back on the
		// UI thread, success leaves the screen and errors are shown in a dialog.
		void ContinueSending()
		{
			var progressDialog = ProgressDialog.Show(this, "", "Loading", true);

			ThreadPool.QueueUserWorkItem((state) =>
			{


				WarehouseException exc = null;
				Exception other = null;
				string tempFilePath = Path.GetTempFileName();

				try
				{
					using (StreamWriter writer = new StreamWriter(tempFilePath))
					{
						writer.WriteLine(transfer.Serialize());
					}

					// Transfer exceptions are kept apart from other failures so their type can
					// choose the follow-up action.
					DataAccessEx.SendTransfer(tempFilePath);
				}
				catch (WarehouseException ex)
				{
					Logger.CreateLog(ex);
					exc = ex;
				}
				catch (Exception ex)
				{
					Logger.CreateLog(ex);
					other = ex;
				}
				finally
				{
					// The temporary file is deleted in finally, whether or not the send succeeded.
					if (File.Exists(tempFilePath))
						File.Delete(tempFilePath);

					RunOnUiThread(() =>
					{
						progressDialog.Dismiss();

						if (other != null)
						{
							this.DisplayDialog(GetString(Resource.String.error), other.Message);
						}
						else if (exc != null)
						{
							// After the user acknowledges, a transaction-status error discards the
							// transfer. A not-enough-inventory error reloads the source quantity
							// and shrinks the transfer to it, or discards the transfer if no
							// inventory record remains.
							this.DisplayDialog(GetString(Resource.String.error), exc.Message, GetString(Resource.String.ok), (a, b) =>
							{
								if (exc.Type == WarehouseExceptionType.TransactionStatus)
								{
									GoBack();
								}
								else if (exc.Type == WarehouseExceptionType.NotEnoughInventory)
								{
									// This inventory lookup runs inside the dialog callback, which
									// is on the UI thread.
									var si = DataAccessEx.GetItemInventory(transfer.SiteFrom.Id, transfer.Product.Id, transfer.QrUniqueId, transfer.Soli);
									if (si == null)
									{
										GoBack();
									}
									else
									{
										double s = si != null ? si.Qty : 0;
										if (transfer.UoM != null)
											s /= transfer.UoM.Conversion;

										qtyButton.Text = s.ToString();
										transfer.Qty = s;
										transfer.QtyToTransfer = s;
										transfer.Save();
									}

								}
							});
						}
						else
						{
							GoBack();
						}
					});
				}
			});
		}

	}
}
