/*
 * Lets the user drill down through the site tree to pick a leaf location for a cycle count,
 * starting from the children of the current warehouse's site. Refresh rebuilds the list for
 * whatever `currentSite` is, and the search box filters that list by name. A tapped row or a
 * scanned barcode goes to Select, which either moves one level deeper or opens the next counting
 * screen. Back moves up one level until a Warehouse-type site is reached, then closes the screen.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Views;
using Android.Widget;
using DrameTia;

namespace BelnoLix
{
	[Activity(Label= "Select Location" ,  MainLauncher= false, LaunchMode= Android.Content.PM.LaunchMode.SingleTop, ConfigurationChanges=Android.Content.PM.ConfigChanges.ScreenSize|Android.Content.PM.ConfigChanges.Orientation|Android.Content.PM.ConfigChanges.Locale,  ScreenOrientation= Android.Content.PM.ScreenOrientation.Portrait, Exported = true)]
	[IntentFilter(new[] { "elmetro.SelectLocation" },Categories=new[] { "android.intent.category.DEFAULT"})]
	public class CycleCountSitesListActivity  : ElmetroScanActivityEx 
	{
		Button doneButton;
		ListView list;
		SearchView searchView;
		// Unfiltered list for the current level; search filters a copy into the adapter, so
		// clearing the query restores every entry.
		List<SiteEx> sites;
		ListAdapter adapter;
		SiteEx currentSite;
		// Zero when the intent carries no "MasterDetId"; Select uses it to choose which counting
		// screen comes next.
		int taskId;
		bool returnToProduct;

		protected override void OnCreate (Android.OS.Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);

			SetContentView(Resource.Layout.tasksitelist);
			RequestedOrientation = Android.Content.PM.ScreenOrientation.Portrait;

			taskId = Intent.GetIntExtra("MasterDetId", 0);
			returnToProduct = Intent.GetIntExtra("returnToProduct", 0) > 0;

			// The tree walk starts at the warehouse's own site, so the first list shows its direct
			// children.
			currentSite = Warehouse.MyWarehouse.Site; 

			doneButton = FindViewById<Button>(Resource.Id.doneButton);
			doneButton.Visibility = ViewStates.Gone;

			list = FindViewById<ListView>(Resource.Id.list);

			searchView = FindViewById<SearchView>(Resource.Id.searchView);
			 
			searchView.SetQueryHint("Search Location");
			searchView.SetIconifiedByDefault(true);
			searchView.QueryTextChange += SearchBar_QueryTextChange;

			Refresh();
		}

		void Refresh()
		{
			// Only direct children of the current level are listed, not deeper descendants.
			sites = SiteEx.Sites.Where(x => x.ParentSiteId == currentSite.Id).ToList();
			// Damaged sites and sites not flagged for cycle counting are dropped, even if they
			// have children of their own.
			sites.RemoveAll(x => x.SiteType == SiteType.Damaged || !x.UsedForCycleCount); 

			adapter = new ListAdapter(this, sites);
			list.Adapter = adapter;

			// Clears any leftover search text and collapses the search box whenever the level
			// changes.
			searchView.SetQuery("", false);
			searchView.Iconified = true;
		}

		void SearchBar_QueryTextChange (object sender, SearchView.QueryTextChangeEventArgs e)
		{
			// The match is a case-insensitive substring test, so "a1" matches a site named "Rack
			// A1-B". Only the adapter's list is replaced, and `sites` stays whole.
			adapter.sites = sites.Where(x => x.Name.ToLowerInvariant().Contains(e.NewText.ToLowerInvariant())).ToList();
			list.Adapter = adapter;
			adapter.NotifyDataSetChanged();
		}


		public override bool OnKeyDown (Android.Views.Keycode keyCode, Android.Views.KeyEvent e)
		{
			if (keyCode == Keycode.Back)
			{
				// At a Warehouse-type site there is no higher level to show, so Back closes the
				// screen; otherwise the parent becomes the current level.
				if (currentSite.SiteType == SiteType.Warehouse)
					Finish();
				else
				{
					currentSite = SiteEx.Sites.FirstOrDefault(x => x.Id == currentSite.ParentSiteId);
					Refresh();
				}
			}
			// Returns true for every key, so no key press here reaches the base handler.
			return true;
		}

		public override void OnDecodeDataQR (object sender, EventArgs e)
		{      
			RunOnUiThread(() =>
			{
				Logger.CreateLog("NewOrderActivity OnDecodeDataQR");

				try
				{
					SetScannerWorking();

					var decoder = sender as BarcodeDecoder;

					if (!decoder.IsValid)
					{
						this.DisplayDialog(GetString(Resource.String.error), "The scanned barcode is not in the correct format");
						ReleaseScanner();
						return;
					}

					var site = SiteEx.FindScannedSite(decoder);

					if (site == null)
					{
						this.DisplayDialog(GetString(Resource.String.error), "Location not found. Please scan again");
						ReleaseScanner();
						return;
					}

					// A scanned site is handled exactly like a tapped row, and may either drill
					// down or leave the screen.
					Select(site);
				}
				catch (Exception exc)
				{
					ActivityExtensionMethods.ManageException(exc);
				}

				// Releases the scanner after a selection or a handled exception; the early-return
				// branches release it themselves.
				ReleaseScanner();
			});
		}

		void Select(SiteEx siteEx)
		{
			// Any child, even one that Refresh would filter out, makes the site count as a folder
			// to open rather than a location to count.
			var childrens = SiteEx.Sites.Count(x => x.ParentSiteId == siteEx.Id);
			if (childrens > 0)
			{
				currentSite = siteEx;
				Refresh();
			}
			else
			{
				// Without a task id the item list for the location opens; with one, the add screen
				// gets the site, the task id and the returnToProduct flag as 0 or 1.
				if (taskId == 0)
				{
					var intent = new Android.Content.Intent(this, typeof(CycleCountItemListActivity));
					intent.PutExtra("SiteIdIntent", siteEx.Id);
					StartActivity(intent);
					Finish();
				}
				else
				{
					var intent = new Android.Content.Intent(this, typeof(CycleCountAddActivity));
					intent.PutExtra("SiteIdIntent", siteEx.Id);
					intent.PutExtra("MasterDetId", taskId);
					intent.PutExtra("returnToProduct", returnToProduct ? 1 : 0);
					StartActivity(intent);
					Finish();
				}
			}
		}

		protected override void OnDestroy()
		{
			base.OnDestroy();

			if (list != null)
				list.Dispose();
			list = null;

			if (searchView != null)
				searchView.Dispose();
			searchView = null;

			GC.Collect();
		}

		#region Adapter


		class ListAdapter : BaseAdapter
		{
			CycleCountSitesListActivity activity;
			public List<SiteEx> sites;

			public ListAdapter (CycleCountSitesListActivity context, List<SiteEx> sites)
			{
				this.activity = context;
				this.sites = sites;
			}

			public override int Count
			{
				get { return sites.Count; ; }
			}

			public override Java.Lang.Object GetItem (int position)
			{
				return sites[position];
			}

			public override long GetItemId (int position)
			{
				return sites[position].Id;
			}

			public override View GetView (int position, View convertView, ViewGroup parent)
			{
				// The click handler is attached only when a row is newly inflated, so recycled
				// rows never stack handlers. The Tag is reset on every bind, so a click always
				// selects the row's current site.
				bool create = convertView == null;
				var view = convertView != null ? convertView : activity.LayoutInflater.Inflate(Resource.Layout.locationlist_listitem, parent, false);

				var site = sites[position];

				var siteNameTextView = view.FindViewById<TextView>(Resource.Id.siteNameTextView);

				siteNameTextView.Text = site.Name;
				siteNameTextView.Tag = site;
				if (create)
					siteNameTextView.Click += View_Click;

				return view;
			}

			void View_Click (object sender, EventArgs e)
			{
				var tv = sender as TextView;

				activity.Select(tv.Tag as SiteEx);
			}
		}

		#endregion
	}
}
