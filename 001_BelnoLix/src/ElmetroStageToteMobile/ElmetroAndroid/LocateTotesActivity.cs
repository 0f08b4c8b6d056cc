/*
 * Lets the user assign bins to the totes in `totesInOrder` before `AllocateTotes` runs, either one
 * bin for all totes or a separate bin per tote. `LocateTotesActivity` starts the nested
 * `LocationListActivity` for a result, with request code 123 for the shared bin and 1234 for a
 * single row, and writes the returned site id into each affected tote through
 * `SetCurrentLocation`. `LocationListActivity` and `LocateToteActivity` build the same candidate
 * list from the packing or shipping areas. Each keeps a single selection that can be set by
 * tapping a row or by scanning a bin barcode. `LocateToteActivity` skips the child screen: it
 * shows the candidate sites in its own list and gives every tote the chosen site on finalize.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using DrameTia;
using System;
using System.Collections.Generic;
using System.Linq;

namespace BelnoLix
{

	[Activity(
		Label = "Stage Totes", 
		MainLauncher = false, 
		LaunchMode = Android.Content.PM.LaunchMode.SingleInstance, 
		ConfigurationChanges = Android.Content.PM.ConfigChanges.Orientation | Android.Content.PM.ConfigChanges.ScreenSize, 
		ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait, Exported = true
	)]
	[IntentFilter(new string[] { "elmetro.LocateTotes" }, Categories = new string[] { "android.intent.category.DEFAULT" })]

	public class LocateTotesActivity : StageTote
	{
		RadioButton oneBinRB, multipleBinsRB;
		Button binsSpinner;
		LocateAdapter adapter;

		// Reads the radio buttons and header button that `InitializeActivity` assigns, so those
		// fields must be set by the time `base.OnCreate` returns. The screen always opens in
		// one-bin mode, with the header button enabled and the rows disabled.
		protected override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);

			multipleBinsRB.Checked = false;
			oneBinRB.Checked = true;
			binsSpinner.Enabled = true;

			// If every tote shares one location, that bin's name is shown on the header button.
			// For example, location ids 5, 5, 5 show bin 5's name. Ids 5, 7, or any tote without
			// the shared id, leave the text unchanged.
			var firstLocated = totesInOrder.FirstOrDefault(x => x.CurrentLocation != null);

			// If any tote is located and all the totes are located at the same bin
			if (firstLocated != null
				&& totesInOrder.All(x => x.CurrentLocationId == firstLocated.CurrentLocationId))
			{
				binsSpinner.Text = firstLocated.CurrentLocation.Name;
			}

			// Row buttons are enabled only in multiple-bins mode, so here the rows start disabled.
			adapter = new LocateAdapter(this, totesInOrder, multipleBinsRB.Checked);
			detailsLV.Adapter = adapter;
		}

		protected override void InitializeActivity()
		{
			base.InitializeActivity();

			oneBinRB = FindViewById<RadioButton>(Resource.Id.oneBinRB);
			multipleBinsRB = FindViewById<RadioButton>(Resource.Id.multipleBinsRB);
			binsSpinner = FindViewById<Button>(Resource.Id.binsSpinner);

			oneBinRB.Click += OneBinRB_Click;
			multipleBinsRB.Click += MultipleBinsRB_Click;

			binsSpinner.Click += BinsSpinner_Click;
		}

		// Opens the site picker without a `ToteId` extra. The result is handled under request code
		// 123 and applies to every tote.
		private void BinsSpinner_Click(object sender, EventArgs e)
		{
			var intent = new Intent(this, typeof(LocationListActivity));
			StartActivityForResult(intent, 123);
		}

        protected override void OnActivityResult(int requestCode, [GeneratedEnum] Android.App.Result resultCode, Intent data)
        {
			// Request code 123 comes from the header button. The chosen site is written to every
			// tote, and the list is rebuilt so each row shows the new bin name.
			if (requestCode == 123)
			{
				if (resultCode == Android.App.Result.Ok)
				{
					var site = SiteEx.Find(data.GetIntExtra("SiteIdIntent", 0));
					binsSpinner.Text = site.Name;
					foreach (var tToteLocated in totesInOrder)
					{
						tToteLocated.SetCurrentLocation(site.Id);
					}

					adapter = new LocateAdapter(this, totesInOrder, multipleBinsRB.Checked);
					detailsLV.Adapter = adapter;
				}
				return;
			}

			// Request code 1234 comes from a row button. The picker echoes back the `ToteId` it
			// was given, so only the matching tote is moved. An id that matches no tote is
			// ignored.
			if (requestCode == 1234)
			{
				if (resultCode == Android.App.Result.Ok)
				{
					var toteId = data.GetIntExtra("ToteId", 0);
					var tote = totesInOrder.FirstOrDefault(x => x.Id == toteId);
					if (tote != null)
					{
						tote.SetCurrentLocation(data.GetIntExtra("SiteIdIntent", 0));
						adapter = new LocateAdapter(this, totesInOrder, multipleBinsRB.Checked);
						detailsLV.Adapter = adapter;
					}
				}
			}
		}

		// Switching modes clears every tote's location to 0. `Finalize_Click` then rejects the
		// order until bins are chosen again under the new mode. The header button is cleared and
		// disabled because each row picks its own bin.
		private void MultipleBinsRB_Click(object sender, EventArgs e)
		{
			multipleBinsRB.Checked = true;
			oneBinRB.Checked = false;

			binsSpinner.Tag = null;
			binsSpinner.Text = "";
			binsSpinner.Enabled = false;

			foreach (var item in totesInOrder)
			{
				item.SetCurrentLocation(0);
			}

			adapter = new LocateAdapter(this, totesInOrder, true);
			detailsLV.Adapter = adapter;
		}

		// Re-enables the header button and disables the row buttons. Every location is reset to 0,
		// so the shared bin must be picked again.
		private void OneBinRB_Click(object sender, EventArgs e)
		{
			oneBinRB.Checked = true;
			multipleBinsRB.Checked = false;

			binsSpinner.Enabled = true;

			foreach (var item in totesInOrder)
			{
				item.SetCurrentLocation(0);
			}

			adapter = new LocateAdapter(this, totesInOrder, false);
			detailsLV.Adapter = adapter;
		}

		// A location id of 0 means no bin has been chosen, either because of a mode switch or
		// because none was set yet. Allocation proceeds only when every tote has a nonzero id.
		protected override void Finalize_Click(object sender, EventArgs e)
		{
			if (totesInOrder.Any(x => x.CurrentLocationId == 0))
			{
				this.DisplayDialog(GetString(Resource.String.app_name), "You must select a bin for each tote");
				return;
			}
			AllocateTotes();
		}

		// Binds one row per tote. `enable` decides whether a row's bin button can open the picker,
		// and it is fixed for the adapter's lifetime. The activity therefore builds a new adapter
		// whenever the mode or a location changes.
		class LocateAdapter : BaseAdapter
		{
			LocateTotesActivity activity;
			List<Tote> totes;
			bool enable;

			public LocateAdapter(LocateTotesActivity context, List<Tote> list, bool enable)
			{
				this.activity = context;
				this.totes = list;
				this.enable = enable;
			}

			public override int Count
			{
				get
				{
					return totes.Count;
				}
			}

			public override Java.Lang.Object GetItem(int position)
			{
				return totes[position];
			}

			public override long GetItemId(int position)
			{
				return position;
			}

			public override Android.Views.View GetView(int position, Android.Views.View convertView, ViewGroup parent)
			{
				// A recycled `convertView` already has the click handler attached. Subscribing
				// only on first inflation keeps one handler per button, so a tap does not launch
				// the picker several times.
				var firstTime = convertView == null;

				var view = convertView ?? activity.LayoutInflater.Inflate(Resource.Layout.RowLocateTote, parent, false);

				var item = totes[position];
				var viewToteTV = view.FindViewById<TextView>(Resource.Id.viewToteTV);
				var viewBinsSpinner = view.FindViewById<Button>(Resource.Id.viewBinsSpinner);
				viewToteTV.Text = item.Name;
				if (item.CurrentLocation != null)
				{
					viewBinsSpinner.Text = item.CurrentLocation.Name;
				}
				
				// The tag is rebound on every call, so the shared handler always reads the tote
				// that the recycled row currently shows.
				viewBinsSpinner.Tag = item;
				if (firstTime)
				{
					viewBinsSpinner.Click += Spinner_Click;
				}
				
                viewBinsSpinner.Enabled = enable;

				return view;
			}

			/// <summary>
			/// Passes the row's tote id to the picker and uses request code 1234, so
			/// `OnActivityResult` updates only that tote.
			/// </summary>
			void Spinner_Click(object sender, EventArgs e)
			{
				var view = sender as Button;
				var tote = view.Tag as Tote;
				var intent = new Intent(activity, typeof(LocationListActivity));
				intent.PutExtra("ToteId", tote.Id);
				activity.StartActivityForResult(intent, 1234);
			}
		}

		[Activity(
			Label = "Select Site",
			MainLauncher = false,
			LaunchMode = Android.Content.PM.LaunchMode.SingleInstance,
			ConfigurationChanges = Android.Content.PM.ConfigChanges.Orientation | Android.Content.PM.ConfigChanges.ScreenSize,
			ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait, Exported = true
		)]
		[IntentFilter(new string[] { "elmetro.ShippingSitesList" }, Categories = new string[] { "android.intent.category.DEFAULT" })]
		protected class LocationListActivity : ElmetroScanActivityEx
		{
			Button doneButton;
			ListView list;
			SearchView searchView;

			int toteId;

			// Collects candidate sites from the packing areas when the workflow contains "Pack",
			// and from the shipping areas otherwise. An area without bins contributes its own
			// site, and an area with bins contributes each bin instead. For example, area A with
			// no bins plus area B with bins B1 and B2 gives [A, B1, B2].
			protected override void OnCreate(Bundle savedInstanceState)
			{
				base.OnCreate(savedInstanceState);

				SetContentView(Resource.Layout.LocationsList);

				RequestedOrientation = Android.Content.PM.ScreenOrientation.Portrait;
				// Is 0 when the picker was opened from the header button. The value is returned
				// unchanged in the result.
				toteId = Intent.GetIntExtra("ToteId", 0);

				targetSites = new List<T>();
				if (Config.SystemWorkFlow.Contains("Pack"))
				{
					SetTitle(Resource.String.warehouse_pack);
					foreach (var area in Warehouse.MyWarehouse.PackingArea)
					{
						if (area.Bins.Count == 0)
							targetSites.Add(new T() { Site = area.Site });
						else
							targetSites.AddRange(area.Bins.Select(x => (new T() { Site = x })));
					}
				}
				else
				{		
					SetTitle(Resource.String.warehouse_shipping);
					foreach (var area in Warehouse.MyWarehouse.ShippingArea)
					{
						if (area.Bins.Count == 0)
							targetSites.Add(new T() { Site = area.Site });
						else
							targetSites.AddRange(area.Bins.Select(x => (new T() { Site = x })));
					}

				}


				doneButton = FindViewById<Button>(Resource.Id.doneButton);
				doneButton.Click += DoneButton_Click;


				list = FindViewById<ListView>(Resource.Id.list);

				adapter = new ListAdapter(this, targetSites);
				list.Adapter = adapter;


				searchView = FindViewById<SearchView>(Resource.Id.mSearch);

				searchView.SetQueryHint("Search Site");
				searchView.SetIconifiedByDefault(true);
				searchView.QueryTextChange += SearchBar_QueryTextChange;
			}

			void DoneButton_Click(object sender, EventArgs e)
			{
				// `Select` keeps at most one entry marked, so the first marked entry is the chosen
				// one.
				var selected = targetSites.FirstOrDefault(x => x.Selected);
				if (selected == null)
				{
					this.DisplayDialog(GetString(Resource.String.app_name),
						"Please select a location before continue");
					return;
				}

                var result = new Intent();
                result.PutExtra("SiteIdIntent", selected.Site.Id);
				result.PutExtra("ToteId", toteId);
                SetResult(Result.Ok, result);

				Finish();
			}

			void SearchBar_QueryTextChange(object sender, SearchView.QueryTextChangeEventArgs e)
			{
				// Filters with a case-insensitive substring match on the site name. The filtered
				// list holds the same `T` objects, so `Selected` flags carry over, and an empty
				// query matches every site.
				adapter.sites = targetSites.Where(x => x.Site.Name.ToLowerInvariant().Contains(e.NewText.ToLowerInvariant())).ToList();
				list.Adapter = adapter;
				adapter.NotifyDataSetChanged();
			}

			// Back sets a Canceled result, so `OnActivityResult` changes no tote. Returning true
			// marks every key as handled.
			public override bool OnKeyDown([GeneratedEnum] Keycode keyCode, KeyEvent e)
			{
				if (keyCode == Keycode.Back)
				{
					var result = new Intent();
					SetResult(Android.App.Result.Canceled, result);
					Finish();
				}
				return true;
			}

			ListAdapter adapter;
			List<T> targetSites;

			T lastSelected;
			// Pairs a candidate site with its selection flag. It derives from `Java.Lang.Object`
			// so it can be returned from `GetItem` and stored in a view's `Tag`.
			protected class T : Java.Lang.Object
			{
				public SiteEx Site { get; set; }
				public bool Selected { get; set; }
			}

			// Clears the previous choice before marking the new one, which keeps exactly one site
			// selected. The adapter is pointed back at the full list, so an active search filter
			// stops applying to the rows.
			protected void Select(T t)
			{
				if (lastSelected != null)
					lastSelected.Selected = false;

				t.Selected = true;
				lastSelected = t;

				adapter.sites = targetSites;
				adapter.NotifyDataSetChanged();
			}

			// Runs on the UI thread because it touches dialogs and the adapter. The scanner is
			// released on each early return, after an exception, and at the end. A valid barcode
			// that is not a bin changes nothing.
			public override void OnDecodeDataQR(object sender, EventArgs e)
			{
				RunOnUiThread(() =>
				{
					Logger.CreateLog("NewItemReceiptActivity OnDecodeData");

					SetScannerWorking();

					try
					{
						var data = sender as BarcodeDecoder;
						if (!data.IsValid)
						{
							this.DisplayDialog(GetString(Resource.String.app_name), "The scanned barcode is not in the correct format");
							ReleaseScanner();
							return;
						}
						else
						{
							if (data.IsBin)
							{
								var site = SiteEx.FindScannedSite(data);

								if (site == null)
								{
									this.DisplayDialog(GetString(Resource.String.app_name), "Scanned site not found");
									ReleaseScanner();
									return;
								}
								else
								{
									// A site that exists but is not among this screen's packing or
									// shipping candidates is rejected rather than selected.
									var searchSite = targetSites.FirstOrDefault(x => x.Site.Id == site.Id);
									if (searchSite == null)
									{
										this.DisplayDialog(GetString(Resource.String.app_name), "The scanned site is not in the available sites list");
										ReleaseScanner();
										return;
									}
									Select(searchSite);
								}
							}
						}
					}
					catch (Exception ex)
					{
						ex.ManageException();
					}

					ReleaseScanner();
				});
			}

			// Disposes the list and search view wrappers and nulls the fields so no later code
			// reaches them, then requests a collection.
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

			class ListAdapter : BaseAdapter
			{
				public List<T> sites;
				LocationListActivity activity;

				public ListAdapter(LocationListActivity context, List<T> sites)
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
					// Uses the site id as the row id rather than the position, so the id follows
					// the site when the list is filtered.
					return sites[position].Site.Id;
				}

				public override Android.Views.View GetView(int position, Android.Views.View convertView, ViewGroup parent)
				{
					// As in the tote rows, the click handler is added only on first inflation, and
					// the tag is rebound on every call so a tap selects the entry now shown.
					var firstTime = convertView == null;

					var view = convertView ?? activity.LayoutInflater.Inflate(Resource.Layout.RowWarehouseReceiveSite, parent, false);

					var order = sites[position];
					var radioButton = view.FindViewById<RadioButton>(Resource.Id.radioButton);
					radioButton.Text = order.Site.Name;
					radioButton.Checked = order.Selected;
					radioButton.Tag = order;
					if (firstTime)
					{
						radioButton.Click += View_Click;
					}

					return view;
				}

				void View_Click(object sender, EventArgs e)
				{
					var rb = sender as RadioButton;

					activity.Select(rb.Tag as T);
				}
			}
		}

	}


	/// <summary>
	/// Assigns one location to all totes without a mode choice. The one-bin controls are hidden,
	/// and the candidate sites fill the details list directly.
	/// </summary>
	[Activity(
		Label = "Stage Tote", 
		MainLauncher = false, 
		LaunchMode = Android.Content.PM.LaunchMode.SingleInstance, 
		ConfigurationChanges = Android.Content.PM.ConfigChanges.Orientation | Android.Content.PM.ConfigChanges.ScreenSize, 
		ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait, Exported = true
	)]
	[IntentFilter(new string[] { "elmetro.LocateTote" }, Categories = new string[] { "android.intent.category.DEFAULT" })]
	public class LocateToteActivity : StageTote
	{
		ListAdapter adapter;
		List<T> targetSites;
		T lastSelected;

		protected override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);

			// Uses the same candidate rule as `LocationListActivity`. Areas without bins
			// contribute their own site, and areas with bins contribute each bin.
			targetSites = new List<T>();
			if (Config.SystemWorkFlow.Contains("Pack"))
			{
				SetTitle(Resource.String.warehouse_pack);
				foreach (var area in Warehouse.MyWarehouse.PackingArea)
				{
					if (area.Bins.Count == 0)
						targetSites.Add(new T() { Site = area.Site });
					else
						targetSites.AddRange(area.Bins.Select(x => (new T() { Site = x })));
				}
			}
			else
			{
				SetTitle(Resource.String.warehouse_shipping);
				foreach (var area in Warehouse.MyWarehouse.ShippingArea)
				{
					if (area.Bins.Count == 0)
						targetSites.Add(new T() { Site = area.Site });
					else
						targetSites.AddRange(area.Bins.Select(x => (new T() { Site = x })));
				}
			}

			adapter = new ListAdapter(this, targetSites);
			detailsLV.Adapter = adapter;
		}

		protected override void InitializeActivity()
		{
			base.InitializeActivity();

			var oneBinLayout = FindViewById<LinearLayout>(Resource.Id.oneBinLayout);
			oneBinLayout.Visibility = ViewStates.Gone;
		}

		// Clears the previous flag before marking the new entry, so `lastSelected` is the only
		// selected entry and `Finalize_Click` can rely on it.
		protected void Select(T t)
		{
			if (lastSelected != null)
				lastSelected.Selected = false;

			t.Selected = true;
			lastSelected = t;

			adapter.sites = targetSites;
			adapter.NotifyDataSetChanged();
		}

		// `lastSelected` stays null until a row is tapped or a matching bin is scanned. After
		// that, every tote receives the same site id before allocation.
		protected override void Finalize_Click(object sender, EventArgs e)
		{
			if (lastSelected == null)
			{
				this.DisplayDialog(GetString(Resource.String.app_name), "You must select a location first");
				return;
			}

            foreach (var tote in totesInOrder)
            {
				tote.SetCurrentLocation(lastSelected.Site.Id);
			}

			AllocateTotes();
        }


        // Same scan flow as the picker. A scanned bin must exist and must be among the candidate
        // sites before it is selected, and the scanner is released on every path.
        public override void OnDecodeDataQR(object sender, EventArgs e)
        {
            RunOnUiThread(() =>
            {
				Logger.CreateLog("NewItemReceiptActivity OnDecodeData");

				SetScannerWorking();

				try
				{
					var data = sender as BarcodeDecoder;
					if (!data.IsValid)
					{
						this.DisplayDialog(GetString(Resource.String.app_name), "The scanned barcode is not in the correct format");
						ReleaseScanner();
						return;
					}
					else
					{
						if (data.IsBin)
						{
							var site = SiteEx.FindScannedSite(data);

							if (site == null)
							{
								this.DisplayDialog(GetString(Resource.String.app_name), "Scanned site not found");
								ReleaseScanner();
								return;
							}
							else
							{
								var searchSite = targetSites.FirstOrDefault(x => x.Site.Id == site.Id);
								if (searchSite == null)
								{
									this.DisplayDialog(GetString(Resource.String.app_name), "The scanned site is not in the available sites list");
									ReleaseScanner();
									return;
								}
								Select(searchSite);
							}
						}
					}
                }
                catch (Exception ex)
                {
					ex.ManageException();
                }

				ReleaseScanner();
			});
		}


		// Pairs a candidate site with its selection flag. As a `Java.Lang.Object`, it can be
		// returned from `GetItem` and placed in a view's `Tag`.
		protected class T : Java.Lang.Object
		{
			public SiteEx Site { get; set; }
			public bool Selected { get; set; }
		}

		class ListAdapter : BaseAdapter
		{
			public List<T> sites;
			LocateToteActivity activity;

			public ListAdapter(LocateToteActivity context, List<T> sites)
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
				return sites[position].Site.Id;
			}

			/// <summary>
			/// Shows each site as a radio button whose checked state mirrors `Selected`. Tapping it
			/// calls `Select`, which redraws every row so only one stays checked.
			/// </summary>
			public override Android.Views.View GetView(int position, Android.Views.View convertView, ViewGroup parent)
			{
				var firstTime = convertView == null;

				var view = convertView ?? activity.LayoutInflater.Inflate(Resource.Layout.RowWarehouseReceiveSite, parent, false);

				var order = sites[position];
				var radioButton = view.FindViewById<RadioButton>(Resource.Id.radioButton);
				radioButton.Text = order.Site.Name;
				radioButton.Checked = order.Selected;
				radioButton.Tag = order;
				if (firstTime)
				{
					radioButton.Click += View_Click;
				}

				return view;
			}

			void View_Click(object sender, EventArgs e)
			{
				var rb = sender as RadioButton;

				activity.Select(rb.Tag as T);
			}
		}
	}
}
