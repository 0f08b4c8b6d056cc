/*
 * Lets the user choose a storage location for a pallet. On create it reads the PO id and pallet id
 * from the intent and loads the pallet. A thread-pool work item then builds the list of candidate
 * sites with their stock totals, and back on the UI thread those sites are grouped into sections
 * for display. Typing in the search view or scanning a bin barcode narrows the list. Ticking a
 * row's checkbox only changes the pallet's location in memory, while tapping the row also stores
 * it and moves on to NewItemReceiptActivity.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Android.App;
using Android.OS;
using Android.Runtime;
using Android.Content;
using Android.Widget;
using Android.Views;
using Android.Content.PM;
using DrameTia;
using Android.Net;
using System.Threading;

namespace BelnoLix
{
	/// <summary>
	/// The screen is locked to portrait, and the listed configuration changes are handled without
	/// recreating the activity, so the loaded lists survive keyboard and rotation events.
	/// </summary>
	[Activity (Label = "Pallets", MainLauncher = false, ScreenOrientation = ScreenOrientation.Portrait, LaunchMode=Android.Content.PM.LaunchMode.SingleTop, ConfigurationChanges=ConfigChanges.KeyboardHidden | ConfigChanges.Orientation | ConfigChanges.ScreenSize, Exported=true)]
	public class PalletLocationActivity : DrameTia.ElmetroScanActivityEx
	{
		SearchView searchView;
		ItemReceiptMasterDetailEx master;
		/// <summary>
		/// Lower-cased search text; an empty value means no filter.
		/// </summary>
		string searchCriteria = "";

		string _poId;

		int _palletId;

		/// <summary>
		/// The groups currently displayed, rebuilt by RefreshAdapter; ListAdapter reads this list
		/// by position.
		/// </summary>
		List<GroupT> sites = new List<GroupT>();
		/// <summary>
		/// Every candidate site with its stock total, filled by CalculateTargetSites on a worker
		/// thread.
		/// </summary>
		List<SiteExCount> allSites = new List<SiteExCount>();

		InventoryPallet pallet;

		/// <summary>
		/// The site chosen by scan, tap or load default; StorePallet writes its Id.
		/// </summary>
		SiteExCount currentSite;

		protected override void OnCreate (Bundle savedInstanceState)
		{
			base.OnCreate (savedInstanceState);
			InitializeActivity ();

			_poId = Intent.GetStringExtra("PoIdIntent");
			_palletId = Intent.GetIntExtra("PalletId", 0);

			pallet = DataAccessEx.GetPallet(_palletId);

			// The adapter is created before any data exists, so it starts with zero rows until the
			// load posts back.
			adapter = new ListAdapter (this);
			receivingBinsLV.Adapter = adapter;

			CalculateTargetSites ();
		}

		void InitializeActivity()
		{
			SetContentView(Resource.Layout.PalletLocationView);
			RequestedOrientation = ScreenOrientation.Portrait;
			receivingBinsLV = FindViewById<ListView>(Resource.Id.receivingBinsLV);

			searchView = FindViewById<SearchView> (Resource.Id.searchView);

			searchView.SetIconifiedByDefault (true);
			searchView.QueryTextChange += SearchBar_QueryTextChange;
		}

		/// <summary>
		/// The filter runs before Take, so with a search term the 20 sites come only from matches,
		/// in allSites order, and are then grouped by ParentSiteId.
		/// </summary>
		void RefreshAdapter() {
			sites = new List<GroupT> ();

			if (string.IsNullOrEmpty (searchCriteria)) {
				var result = allSites
					.Take (20)
					.GroupBy (x => x.Sites.ParentSiteId);

				foreach (var group in result) {

					var onegroup = new GroupT () {
						Bins = new List<SiteExCount>()
					};

					// The heading is the name of the picking area whose site Id equals the parent
					// id; otherwise the group's first site's own name is used.
					Area area = Warehouse.MyWarehouse.PickingArea.FirstOrDefault (x => x.Site.Id == group.Key);

					if (area == null)
						onegroup.Area = group.First ().Sites.Name;
					else
						onegroup.Area = area.Site.Name;
					
					foreach (var bin in group) {
						onegroup.Bins.Add (bin);
					}
                    
					sites.Add (onegroup);
				}
			}
			else {
				var result = allSites
					.Where(x=>x.Sites.Name.ToLowerInvariant().Contains(searchCriteria))
					.Take (20)
					.GroupBy (x => x.Sites.ParentSiteId);

				foreach (var group in result) {

					var onegroup = new GroupT () {
						Bins = new List<SiteExCount>()
					};

					Area area = Warehouse.MyWarehouse.PickingArea.FirstOrDefault(x=>x.Site.Id == group.Key);

					if (area == null)
						onegroup.Area = group.First().Sites.Name;
					else
						onegroup.Area = area.Site.Name;

					foreach (var bin in group) {
						onegroup.Bins.Add (bin);
					}

					sites.Add (onegroup);
				}
			}

			// ListAdapter overrides this to rebuild its per-section adapters from the new groups.
			adapter.NotifyDataSetChanged ();
		}
			
		void CalculateTargetSites()
		{
			ProgressDialog progress = ProgressDialog.Show(this, "", "Loading", true);
			// Loading runs off the UI thread; the dialog and the adapter are touched only inside
			// RunOnUiThread.
			ThreadPool.QueueUserWorkItem (state => {

				bool error = false;

				try {
					// All the bins on all active areas
					allSites = new List<SiteExCount>();

					foreach (Area area in Warehouse.MyWarehouse.ReceivingAreas) {
						// An area with no bins adds its own site as one entry; otherwise each bin
						// becomes an entry, so an area with 3 bins adds 3.
						if (area.Bins.Count == 0)
							allSites.Add(new SiteExCount () {
								Sites = area.Site
							});
						else {
							area.Bins.ForEach(bins => {
								allSites.Add(new SiteExCount() {
									Sites = bins
								});
							});
						}
					}

					// Picking areas become candidates only when this config flag is set.
					if (Config.AllowCheckInInReceiving) {
						foreach (Area area in Warehouse.MyWarehouse.PickingArea) {
							if (area.Bins.Count == 0)
								allSites.Add(new SiteExCount() {
									Sites = area.Site
								});
							else {
								area.Bins.ForEach(bins => {
									allSites.Add(new SiteExCount() {
										Sites = bins
									});
								});
							}
						}
					}

					// A single inventory query covers all sites. Each site's OutOfStok is the sum
					// of Qty over rows with a matching Siteid: rows of 4 and 6 give 10, and no
					// rows give 0.
					var inventoryForSites = DataAccessEx.GetInventoryForSites(allSites.Select(x => x.Sites).ToList());
					allSites.ForEach(item => item.OutOfStok = inventoryForSites.FindAll(x => item.Sites.Id == x.Siteid).Sum(y => y.Qty));

					// Defaults the selection to the first entry, so StorePallet has a target
					// before any tap.
					currentSite = allSites[0];

				}catch(Exception exc){
					Logger.CreateLog (exc);
					error = true;
				}

				RunOnUiThread(()=> {
					progress.Dismiss();

					if (error) {
						// Pressing the dialog button closes the screen with a Canceled result.
						this.DisplayDialog(GetString (Resource.String.error), "Error loading data.", GetString(Resource.String.ok), (a, b) => {
							var intento = new Intent ();
							SetResult (Result.Canceled, intento);
							Finish ();
						});
					}
					else
					{
						RefreshAdapter();
					}
				});
			});
		}

		private ListView receivingBinsLV;

		void SearchBar_QueryTextChange (object sender, SearchView.QueryTextChangeEventArgs e)
		{
			// Lower-casing matches the lower-cased site names compared in RefreshAdapter.
			searchCriteria = e.NewText.ToLowerInvariant ();

			RefreshAdapter ();
		}



		/// <summary>
		/// Returns true for every key, so all keys are consumed here; Back navigates to
		/// PalletActivity instead of finishing.
		/// </summary>
		public override bool OnKeyDown([GeneratedEnum] Keycode keyCode, KeyEvent e)
		{

			if (keyCode == Keycode.Back)
			{
				GoBack ();
			}

			return true;
		}

		void GoBack ()
		{
			Type nextIntent = typeof(PalletActivity);

			Intent intento = new Intent (this, nextIntent);
			// ClearTop removes the activities stacked above an existing PalletActivity, including
			// this one.
			intento.AddFlags (ActivityFlags.ClearTop);

			StartActivity (intento);
		}

		public override void OnDecodeDataQR (object sender, EventArgs e)
		{
			// Each exit path below, including the exception path, calls ReleaseScanner after
			// SetScannerWorking.
			RunOnUiThread (() => {
				Logger.CreateLog ("NewCheckInDetailsActivity OnDecodeData");
				try {
					SetScannerWorking ();
					var qr = sender as BarcodeDecoder;

					if (!qr.IsValid) {
						this.DisplayDialog ("Error", "The scanned barcode is not in the correct format");
						ReleaseScanner ();
						return;
					}

					// Valid barcodes that are not bins are ignored.
					if (qr.IsBin) {
						ScanBin (qr);
					} else
						ReleaseScanner ();
				} catch (Exception ex) {
					ActivityExtensionMethods.ManageException (ex);
					ReleaseScanner ();
				}
			});
		}

		void ScanBin (BarcodeDecoder qr)
		{
			var site = SiteEx.FindScannedSite (qr);
			if (site == null) {
				this.DisplayDialog (GetString(Resource.String.error), "Inventory Site Not Found");
				ReleaseScanner ();
				return;
			}

			// Setting the query to the site's name raises QueryTextChange, which filters the list
			// to names containing it; the search view is then expanded so the term is visible.
			currentSite = allSites.FirstOrDefault (x => x.Sites.Id == site.Id);
			searchView.SetQuery (currentSite.Sites.Name,true);
			searchView.Iconified = false;
			adapter.NotifyDataSetChanged ();

			ReleaseScanner ();
		}

		ListAdapter adapter;

		/// <summary>
		/// Deriving from Java.Lang.Object lets instances be returned from GetItem and stored in
		/// View.Tag.
		/// </summary>
		private class SiteExCount : Java.Lang.Object
		{
			public SiteEx Sites { get; set; }
			public double OutOfStok { get; set; }
		}

		private class GroupT : Java.Lang.Object
		{
			public string Area { get; set; }
			public List<SiteExCount> Bins { get; set; }
		}

		/// <summary>
		/// Shows one row per group, and each row embeds a NonScrollListView bound to the
		/// SitesListAdapter at the same index in adapters.
		/// </summary>
		private class ListAdapter : BaseAdapter
		{
			PalletLocationActivity activity;
			List<SitesListAdapter> adapters = new List<SitesListAdapter>();

			public ListAdapter (PalletLocationActivity context)
			{
				activity = context;
				adapters = new List<SitesListAdapter>();

				foreach (var site in activity.sites)
				{
					adapters.Add(new SitesListAdapter(activity, site.Bins));
				}
			}

			public override int Count
			{
				get {
					return activity.sites.Count;
				}
			}

			public override Java.Lang.Object GetItem (int position)
			{
				return activity.sites [position];
			}

			public override long GetItemId (int position)
			{
				return position;
			}

			public override View GetView (int position, View convertView, ViewGroup parent)
			{
				bool add = convertView == null;
				// A recycled row is reused; only its heading text and inner adapter are reset.
				View view = convertView ?? activity.LayoutInflater.Inflate (Resource.Layout.SitesListSectionsRow, parent, false);
				var site = activity.sites [position];

				TextView tv = view.FindViewById<TextView> (Resource.Id.textView1);

				tv.Text = site.Area;

				NonScrollListView listView = view.FindViewById<NonScrollListView> (Resource.Id.listView);
				listView.Adapter = adapters [position];

				return view;
			}

			public override void NotifyDataSetChanged ()
			{
				adapters = new List<SitesListAdapter> ();
				foreach (var site in activity.sites) {
					adapters.Add (new SitesListAdapter (activity, site.Bins));
				}

				// Adapters are rebuilt before the base notification so that adapters[position]
				// lines up with the new sites.
				base.NotifyDataSetChanged ();
			}
		}

		/// <summary>
		/// Lists the bins of one group, each with its stock total and a checkbox marking the
		/// pallet's location.
		/// </summary>
		private class SitesListAdapter : BaseAdapter
		{
			PalletLocationActivity activity;
			List<SiteExCount> sites;

			public SitesListAdapter (PalletLocationActivity context, List<SiteExCount> sites)
			{
				activity = context;
				this.sites = sites;
			}

			public override int Count
			{
				get {
					return sites.Count;
				}
			}

			public override Java.Lang.Object GetItem (int position)
			{
				return sites [position];
			}

			public override long GetItemId (int position)
			{
				return position;
			}

			public override View GetView (int position, View convertView, ViewGroup parent)
			{
				bool add = convertView == null;
				View view = convertView ?? activity.LayoutInflater.Inflate (Resource.Layout.receivingBinSitesRowLayout, parent, false);
				var site = sites[position];

				LinearLayout ll = view.FindViewById<LinearLayout> (Resource.Id.linLayout);

				CheckBox cb = view.FindViewById<CheckBox> (Resource.Id.cb);
				TextView siteTV = view.FindViewById<TextView> (Resource.Id.siteTV);
				TextView descriptionTV = view.FindViewById<TextView> (Resource.Id.descriptionTV);
				TextView qtyTV = view.FindViewById<TextView> (Resource.Id.qtyTV);

				cb.Visibility = ViewStates.Visible;

				siteTV.Text = site.Sites.Name;

				if (site.Sites.UsedForPicking) {
					descriptionTV.Text = "Picking";
					descriptionTV.SetTextColor (activity.Resources.GetColor(Resource.Color.maingreen));
				} else {
					descriptionTV.Text = site.Sites.SiteType == SiteType.Location ? "Back-stock" : "";
					descriptionTV.SetTextColor(activity.Resources.GetColor(Resource.Color.mainPalette));
				}

				// A non-empty Color string is parsed as a decimal integer and used as an ARGB
				// value; an empty one gives white.
				siteTV.SetBackgroundColor(string.IsNullOrEmpty(site.Sites.Color) ? Android.Graphics.Color.White : new Android.Graphics.Color(Convert.ToInt32(site.Sites.Color)));

				// Reflects the pallet's in-memory CreatedLocationId, which Select updates.
				cb.Checked = site.Sites.Id == activity.pallet.CreatedLocationId;

				qtyTV.Text = "QTY on Stock: " + site.OutOfStok.ToString ();

				// Tags are reassigned on every bind because a recycled view may now show a
				// different site.
				view.Tag = site;
				cb.Tag = site;

				// Handlers are attached only to newly inflated views, so recycled views don't
				// accumulate duplicate handlers.
				if(add) {
					view.Click += View_Click;
					cb.Click += CheckBox_Click;
				}
				return view;
			}

			void CheckBox_Click (object sender, EventArgs e)
			{
				View view = sender as View;
				PalletLocationActivity.SiteExCount site = view.Tag as PalletLocationActivity.SiteExCount;

				activity.Select (site);
			}

			/// <summary>
			/// A tap on the row selects the site and stores it immediately, whereas the checkbox
			/// only selects.
			/// </summary>
			void View_Click (object sender, EventArgs e)
			{
				View view = sender as View;
				PalletLocationActivity.SiteExCount site = view.Tag as PalletLocationActivity.SiteExCount;

				activity.Select (site);
				activity.StorePallet ();
			}
		}

		/// <summary>
		/// Updates the selection and the pallet's location in memory, then redraws so the checkmark
		/// moves to the chosen row.
		/// </summary>
		void Select(SiteExCount t)
		{
			currentSite = t;
			pallet.CreatedLocationId = currentSite.Sites.Id;
			adapter.NotifyDataSetChanged ();
		}

		/// <summary>
		/// Persists the location together with the PO id, then opens NewItemReceiptActivity for the
		/// same PO and clears the activities above it.
		/// </summary>
		void StorePallet()
		{
			DataAccessEx.StorePallet (_palletId, _poId, currentSite.Sites.Id);

			Type nextIntent = typeof(NewItemReceiptActivity);

			Intent intento = new Intent (this, nextIntent);
			intento.PutExtra ("PoIdIntent", _poId);
			intento.AddFlags (ActivityFlags.ClearTop);

			StartActivity (intento);
		}

	}
}
