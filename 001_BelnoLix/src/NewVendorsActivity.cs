/*
 * Shows vendors in a name-sorted, searchable list and opens a purchase-order screen for one,
 * either when a row is tapped or when a PO barcode is scanned. Each resume saves the receiving
 * type into ActivityState. It then loads a map of vendor id to PO ids on a worker thread and
 * rebuilds the adapter on the UI thread. Filter combines that map, the showingAll toggle and the
 * lowercase search text. The adapter reads the same map to show PO counts, and the scan handler
 * searches it to find the vendor that owns a scanned PO.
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

namespace BelnoLix
{
	[Activity(Label = "@string/vendorList", MainLauncher = false, ConfigurationChanges = Android.Content.PM.ConfigChanges.Orientation | Android.Content.PM.ConfigChanges.ScreenSize | Android.Content.PM.ConfigChanges.Locale,
		LaunchMode = LaunchMode.SingleTop, ScreenOrientation = ScreenOrientation.Portrait, Exported = true)]
	[IntentFilter(new[] { "elmetro.NewVendors" }, Categories = new[] { Intent.CategoryDefault })]
	public class NewVendorsActivity : ElmetroScanActivityEx
	{
		ListView list;
		SearchView searchView;
		Button filterButton;
		bool showingAll;
		int selectedType;
		List<VendorEx> vendorList;
		bool isRunning;
		string searchCriteria = "";
		// Keys are vendor ids and values are that vendor's PO ids. GetPOList replaces the whole
		// map.
		Dictionary<int, List<int>> poIds = new Dictionary<int, List<int>>();
		object lockedObject = new object();

		protected override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);

			SetContentView(Resource.Layout.newVendorListLayout);

			RequestedOrientation = ScreenOrientation.Portrait;

			vendorList = DatabaseEx.GetVendors();

			// A value of 0 means the intent carried no receiving type, so the value saved in
			// ActivityState by OnResume is used instead.
			selectedType = Intent.GetIntExtra("ReceivingType", 0);
			if (selectedType == 0)
			{
				var state = ActivityState.GetState(GetType().FullName);
				if (state != null && state.State.ContainsKey("ReceivingType"))
					selectedType = Convert.ToInt32(state.State["ReceivingType"]);
			}

			searchView = FindViewById<SearchView>(Resource.Id.searchView);
			searchView.SetIconifiedByDefault(true);
			searchView.QueryTextChange += SearchBar_QueryTextChange;

			filterButton = FindViewById<Button>(Resource.Id.filterButton);
			filterButton.Click += FilterButton_Click;

			list = FindViewById<ListView>(Resource.Id.vendorsList);

			Intent.Dispose();
		}

		void FilterButton_Click(object sender, EventArgs e)
		{
			showingAll = !showingAll;
			// The label names the mode a tap switches to: "All" while filtered, "Filter" while
			// showing everything.
			filterButton.Text = showingAll ? "Filter" : "All";
			list.Adapter = new VendorAdapter(this, Filter());
		}

		// When not showing all, keeps only vendors that have a key in poIds, in key order; keys
		// with no matching vendor are skipped. It then keeps names containing the search text.
		// Example: keys {3, 7}, vendor 3 "Acme", vendor 7 "Beta", search "ac" gives [Acme].
		List<VendorEx> Filter()
		{
			var filtered = vendorList;

			if (!showingAll)
			{
				filtered = new List<VendorEx>();
				foreach (var item in poIds.Keys)
				{
					var vendor = vendorList.FirstOrDefault(x=>x.Id == item);
					if (vendor != null)
						filtered.Add(vendor);
				}
			}

			if (!String.IsNullOrEmpty(searchCriteria))
				filtered = filtered.Where(x => x.Name.ToLowerInvariant().Contains(searchCriteria)).ToList();

			return filtered;
		}

		void SearchBar_QueryTextChange(object sender, SearchView.QueryTextChangeEventArgs e)
		{
			// Lowercased so it matches the ToLowerInvariant names compared in Filter.
			searchCriteria = e.NewText.ToLowerInvariant();
			list.Adapter = new VendorAdapter(this, Filter());
		}

		#region Events

		public override bool OnKeyDown([GeneratedEnum] Keycode keyCode, KeyEvent e)
		{
			// Every key is reported as handled, so none reaches the base handler. Back returns to
			// ItemReceiptTypeActivity instead of finishing.
			if (keyCode == Keycode.Back)
			{
				GoBack();
			}
			return true;
		}

		void GoBack()
		{
			var type = typeof(ItemReceiptTypeActivity);
			var intent = new Intent(this, type);
			// Drops saved states above the target so the saved stack matches the ClearTop
			// navigation below.
			ActivityState.RemoveStatesUntilGetType(type.FullName);
			intent.AddFlags(ActivityFlags.ClearTop);
			StartActivity(intent);
		}
		#endregion

		protected override void OnResume()
		{
			base.OnResume();

			if (loguedOut)
				return;

			try
			{
				var state = ActivityState.GetState(GetType().FullName);
				// State is added only when none exists, so later resumes keep the first saved
				// receiving type.
				if (state == null)
				{
					state = new ActivityState();
					state.ActivityType = GetType().FullName;
					state.State["ReceivingType"] = selectedType.ToString();
					ActivityState.AddState(state);
				}
			}
			catch (Exception err)
			{
				Logger.CreateLog(err);
			}

			// Runs on every resume, so returning from a PO screen reloads the map and the PO
			// counts.
			GetPOList();			
			LoadNextActivity();
		}

		protected override void OnDestroy()
		{
			base.OnDestroy();

			if (list != null && list.Adapter != null)
				list.Adapter.Dispose();

			if (list != null)
				list.Dispose();
			list = null;

			if (searchView != null)
				searchView.Dispose();
			searchView = null;

			if (filterButton != null)
				filterButton.Dispose();
			filterButton = null;
			GC.Collect();
		}

		void GetPOList()
		{
			var progressDialog = ProgressDialog.Show(this, "", "Loading", true);
			ThreadPool.QueueUserWorkItem(state =>
			{
				var error = false;
				try
				{
					poIds = DataAccessEx.GetVendorPoDictionary();
				}
				catch (Exception err)
				{
					Logger.CreateLog(err);
					error = true;
				}
				finally
				{
					RunOnUiThread(() =>
					{
						progressDialog.Dismiss();

						if (error)
						{
							this.DisplayDialog(GetString(Resource.String.error), "Error getting POs for vendors");
							return;
						}

						filterButton.Text = showingAll ? "Filter" : "All";

						var filtered = Filter();

						// When no vendor has POs, or the receiving type is 2, the filter is
						// dropped and the toggle hidden so the full vendor list shows.
						if (filtered.Count == 0 || selectedType == 2)
						{
							showingAll = true;
							filterButton.Visibility = ViewStates.Gone;
							filtered = Filter();
						}

						list = FindViewById<ListView>(Resource.Id.vendorsList);
						list.Adapter = new VendorAdapter(this, filtered);
					});
				}
			});
		}

		public void GoToPOList(int vendorId)
		{
			// The isRunning check under the lock ignores a second tap while the first call is
			// inside StartActivity. The flag is cleared once the lock is released.
			lock (lockedObject)
			{
				if (isRunning)
					return;

				isRunning = true;

				var intent = new Intent(this, typeof(NewPOHeaderActivity));
				// Receiving type 2 opens the item receipt header; every other type opens the new
				// PO header.
				if (selectedType == 2)
					intent = new Intent(this, typeof(ItemReceiptHeaderActivity));

				intent.PutExtra("VendorId", vendorId);
				StartActivity(intent);
			}

			isRunning = false;
		}

		public override void OnDecodeDataQR(object sender, EventArgs e)
		{
			RunOnUiThread(() =>
			{
				Logger.CreateLog("NewItemReceiptActivity OnDecodeData");
				try
				{
					SetScannerWorking();
					var decoder = sender as BarcodeDecoder;
					if (!decoder.IsValid)
					{
						this.DisplayDialog(GetString(Resource.String.warning), "The scanned barcode is not in the correct format");
						ReleaseScanner();
						return;
					}

					int vendorId = 0; 
					// The first vendor whose PO list contains the scanned PO id is used; 0 means
					// no vendor matched.
					foreach (var poIds in poIds)
					{
						if (poIds.Value.Contains(decoder.POId))
						{
							vendorId = poIds.Key;
							break;
						}
					}

					if (vendorId == 0)
					{
						// The scanner is released only when the user closes the dialog.
						this.DisplayDialog(GetString(Resource.String.warning), "PO not found", GetString(Resource.String.Ok), delegate
						{
							ReleaseScanner();
							return;
						});

						return;
					}

					// A scanned PO always opens NewPOHeaderActivity with the PO id, whatever the
					// receiving type.
					var intent = new Intent(this, typeof(NewPOHeaderActivity));
					intent.PutExtra("VendorId", vendorId);
					intent.PutExtra("PoIdIntent", decoder.POId);
					StartActivity(intent);

					ReleaseScanner();
				}
				catch (Exception err)
				{
					err.ManageException();
					ReleaseScanner();
				}
			});
		}

		#region Adapters

		class VendorAdapter : BaseAdapter
		{
			NewVendorsActivity activity;
			List<VendorEx> vendors;

			public VendorAdapter(NewVendorsActivity context, List<VendorEx> vendors)
			{
				activity = context;
				// Keeps a copy sorted by name, so positions and ids follow alphabetical order, not
				// Filter's order.
				this.vendors = vendors.OrderBy(x => x.Name).ToList();
			}

			public override int Count
			{
				get { return vendors.Count; }
			}

			public override Java.Lang.Object GetItem(int position)
			{
				return vendors[position];
			}

			public override long GetItemId(int position)
			{
				return vendors[position].Id;
			}

			public override View GetView(int position, View convertView, ViewGroup parent)
			{
				// True only when the row is newly inflated. The click handler is attached once per
				// view, and recycled views keep it and read the vendor id from the Tag set below.
				var useConvert = convertView == null;

				var view = convertView ?? activity.LayoutInflater.Inflate(Resource.Layout.newVendorListItemLayout, parent, false);

				var vendor = vendors[position];

				var nameTV = view.FindViewById<TextView>(Resource.Id.nameTextView);
				nameTV.Text = vendor.Name;

				var poCountTV = view.FindViewById<TextView>(Resource.Id.poCountTextView);
				if (activity.poIds.ContainsKey(vendor.Id))
				{
					poCountTV.Text = activity.poIds[vendor.Id].Count.ToString() + " Purchase Orders";
					poCountTV.Visibility = ViewStates.Visible;
				}
				else
					poCountTV.Visibility = ViewStates.Gone;
				var received = view.FindViewById<TextView>(Resource.Id.receivedTextview);
				received.Visibility = ViewStates.Gone;
				view.Tag = vendor.Id;

				if (useConvert)
					view.Click += View_Click;

				return view;
			}

			void View_Click(object sender, EventArgs e)
			{
				// Tag holds the vendor id that GetView stored for the row currently shown in this
				// view.
				int vendorId = (int) ((View)sender).Tag;
				activity.GoToPOList(vendorId);
			}
		}

		#endregion
	}
}
