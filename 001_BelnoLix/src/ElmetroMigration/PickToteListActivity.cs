/*
 * Android activity that lets the user pick one tote from Tote.Totes, either by tapping a row's
 * radio button or by scanning a barcode or QR code, and returns the chosen tote's SiteId to the
 * caller. Each tote is wrapped in a T that carries a Selected flag. Select keeps at most one flag
 * set through lastSelected, and ListAdapter draws whichever list it currently holds. Done returns
 * Ok only when a tote is selected, and Back returns Canceled. Both scan handlers run on the UI
 * thread, mark the scanner busy, check the tote's availability and then release the scanner.
 */
using System;
using System.Linq;
using System.Collections.Generic;

using Android.App;
using Android.Content;
using Android.Content.Res;
using Android.Content.PM;
using Android.Media;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Text;
using Android.Text.Style;
using Android.Widget;

using Java.Lang;

using DrameTia;

namespace BelnoLix
{
	[Activity(Label = "Select Tote", MainLauncher = false, LaunchMode = LaunchMode.SingleInstance, ConfigurationChanges = Android.Content.PM.ConfigChanges.Orientation | Android.Content.PM.ConfigChanges.ScreenSize, ScreenOrientation = ScreenOrientation.Portrait, Exported = true)]
	[IntentFilter(new[] { "elmetro.SelectTote" }, Categories = new[] { "android.intent.category.DEFAULT" })]
	public class PickToteListActivity : ElmetroScanActivityEx
	{
		Button doneButton;
		ListView list;
		SearchView searchView;

		List<T> totes;
		ListAdapter adapter;
		// The only T whose Selected is true, so Select can clear the previous choice without
		// walking the list.
		T lastSelected;

		protected override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);

			SetContentView(Resource.Layout.SelectOrdersView);
			RequestedOrientation = Android.Content.PM.ScreenOrientation.Portrait;

			// Wrappers are built once here, and the adapter starts out sharing this same list
			// instance.
			totes = new List<T>();
			foreach (var item in Tote.Totes)
				totes.Add(new T { Tote = item });

			doneButton = FindViewById<Button>(Resource.Id.doneButton);
			doneButton.Click += DoneButton_Click;

			list = FindViewById<ListView>(Resource.Id.list);
			adapter = new ListAdapter(this, totes);
			list.Adapter = adapter;

			searchView = FindViewById<SearchView>(Resource.Id.searchView);
			searchView.SetQueryHint("Search Tote");
			searchView.SetIconifiedByDefault(true);
			searchView.QueryTextChange += SearchBar_QueryTextChange;
		}

		void DoneButton_Click(object sender, EventArgs e)
		{
			// Reads the full list rather than the filtered one, so a selection hidden by the
			// current search still counts.
			var order = totes.FirstOrDefault(x => x.Selected);
			if (order == null)
			{
				this.DisplayDialog(GetString(Resource.String.error), "You must select a tote.");
				return;
			}
			
			Intent i = new Intent();
			i.PutExtra("SiteIdIntent", order.Tote.SiteId);

			SetResult(Result.Ok, i);

			Finish();
		}

		void SearchBar_QueryTextChange(object sender, SearchView.QueryTextChangeEventArgs e)
		{
			// Matching is a case-insensitive substring test; for example "ab" matches "Tab-1". An
			// empty query matches every name, so clearing the search shows all totes again.
			adapter.sites = totes.Where(x => x.Tote.Name.ToLowerInvariant().Contains(e.NewText.ToLowerInvariant())).ToList();
			list.Adapter = adapter;
			adapter.NotifyDataSetChanged();
		}

		public override bool OnKeyDown(Keycode keyCode, KeyEvent e)
		{
			if (keyCode == Keycode.Back)
			{
				Intent i = new Intent();

				SetResult(Result.Canceled, i);
				Finish();
			}

			// Returns true for every key and never calls the base OnKeyDown.
			return true;
		}

		protected void Select(T t)
		{
			if (lastSelected != null)
				lastSelected.Selected = false;

			t.Selected = true;
			lastSelected = t;
			// Switches the adapter back to the full list, so after a selection all totes are shown
			// even if search text is still entered.
			adapter.sites = totes;
			adapter.NotifyDataSetChanged();
		}

		public override void OnDecodeData(object sender, EventArgs e)
		{
			RunOnUiThread(new Action(() =>
			{
				Logger.CreateLog("NewOrderActivity OnDecodeDataQR");

				try
				{
					SetScannerWorking();

					var data = (string)sender;

					// Plain scans are matched against the tote's Sku, ignoring case.
					Tote tote = Tote.Totes.FirstOrDefault(x => x.Sku.ToLower() == data.ToLower());

					if (tote == null)
					{
						this.DisplayDialog(GetString(Resource.String.error), "Tote not found. Please scan again");
						ReleaseScanner();
						return;
					}

					// A nonzero CurrentLocationId means the tote is unavailable; the same rule
					// applies to taps in View_Click.
					if (tote.CurrentLocationId != 0)
					{
						this.DisplayDialog(GetString(Resource.String.error), "This tote is not available. Please scan again");
						ReleaseScanner();
						return;
					}

					var selected = totes.FirstOrDefault(x => x.Tote.Id == tote.Id);
					
					Select(selected);
				}
				catch (System.Exception ex)
				{
					ActivityExtensionMethods.ManageException(ex);
				}

				// Reached after success or after a caught exception; the early-return paths
				// release the scanner themselves.
				ReleaseScanner();
			}));
		}

		public override void OnDecodeDataQR(object sender, EventArgs e)
		{
			RunOnUiThread(new Action(() =>
			{
				Logger.CreateLog("NewOrderActivity OnDecodeDataQR");

				try
				{
					SetScannerWorking();
					// QR scans arrive as a BarcodeDecoder, and the tote is looked up by its ToteId
					// through Tote.Find rather than by Sku.
					BarcodeDecoder barCodeDecoded = sender as BarcodeDecoder;

					if (!barCodeDecoded.IsValid)
					{
						this.DisplayDialog(GetString(Resource.String.error), "The scanned barcode is not in the correct format");
						ReleaseScanner();
						return;
					}

					var tote = Tote.Find(barCodeDecoded.ToteId);
					
					if (tote == null)
					{
						this.DisplayDialog(GetString(Resource.String.error), "Tote not found. Please scan again");
						ReleaseScanner();
						return;
					}

					if (tote.CurrentLocationId != 0)
					{
						this.DisplayDialog(GetString(Resource.String.error), "This tote is not available. Please scan again");
						ReleaseScanner();
						return;
					}

					var selected = totes.FirstOrDefault(x => x.Tote.Id == tote.Id);

					Select(selected);
				}
				catch (System.Exception ex)
				{
					ActivityExtensionMethods.ManageException(ex);
				}

				ReleaseScanner();
			}));
		}

		protected override void OnDestroy()
		{
			base.OnDestroy();

			if (list != null)
			{
				list.Dispose();
			}
			list = null;

			if (searchView != null)
			{
				searchView.Dispose();
			}
			searchView = null;

			GC.Collect();
		}

		// Derives from Java.Lang.Object so it can be returned from GetItem and stored as a view
		// Tag.
		protected class T : Java.Lang.Object
		{
			public Tote Tote { get; set; }
			public bool Selected { get; set; }
		}

		class ListAdapter : BaseAdapter
		{
			PickToteListActivity activity;
			public List<T> sites;

			public ListAdapter(PickToteListActivity context, List<T> sites)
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
				// The row id is the tote's Id, not the row position.
				return sites[position].Tote.Id;
			}

			public override Android.Views.View GetView(int position, Android.Views.View convertView, ViewGroup parent)
			{
				// The click handler is attached only when a row is first inflated. A recycled row
				// keeps its handler, and the Tag, reset on each call, tells the handler which item
				// the row now shows.
				var noConvert = convertView == null;
				var view = convertView ?? activity.LayoutInflater.Inflate(Resource.Layout.SelectRouteRowView, parent, false);

				var item = sites[position];
				var radioButton = view.FindViewById<RadioButton>(Resource.Id.radioButton);
				radioButton.Text = item.Tote.Name;
				radioButton.Checked = item.Selected;
				radioButton.Tag = item;

				if (noConvert)
					radioButton.Click += View_Click;

				return view;
			}

			void View_Click(object sender, EventArgs e)
			{
				RadioButton radioButton = sender as RadioButton;
				var t = radioButton.Tag as T;

				// For an unavailable tote, the button's checked state is restored from Selected,
				// which undoes the toggle caused by the tap.
				if (t.Tote.CurrentLocationId != 0)
				{
					radioButton.Checked = t.Selected;
					activity.DisplayDialog(activity.GetString(Resource.String.error), "This tote is not available. Please select another");
					return;
				}

				activity.Select(t);
			}
		}
	}
}
