/*
 * Shows the warehouse's receiving, picking, shipping, return and damaged areas as a two-level
 * checklist of areas and their bins, and prints location labels for the checked entries. Refresh
 * builds the master tree in sites, and Filter wraps it in a new ListAdapter for the current
 * lowercase search text. Checkbox and row clicks in ListAdapter and ListAdapter1 change the
 * Selected and Open flags on T nodes. When filtering, bin nodes stay shared with the master tree,
 * so bin selections made in a filtered view persist. PrintLabels later reads those flags and sends
 * the labels in batches.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using DrameTia;
using Java.Lang;
using System;
using System.Collections.Generic;
using System.Linq;

namespace BelnoLix
{
	[Activity(Label = "Select Location", MainLauncher = false, Exported = true, LaunchMode = global::Android.Content.PM.LaunchMode.SingleTop, ScreenOrientation = ScreenOrientation.Portrait, ConfigurationChanges = global::Android.Content.PM.ConfigChanges.Locale | global::Android.Content.PM.ConfigChanges.Orientation | global::Android.Content.PM.ConfigChanges.ScreenSize)]
	[IntentFilter(new[] { "elmetro.PrintLocationLabel" }, Categories = new[] { Intent.CategoryDefault })]
	public class PrintLocationLabelActivity : ElmetroActivityEx
	{
		SiteEx currentSite;
		Button printButton;
		Button clearButton;
		ListView list;
		SearchView searchView;
		// Master tree built by Refresh; filtered views are made from it but never replace it.
		List<T> sites;
		ListAdapter adapter;
		// Lowercased search text; Filter and PrintLabels match names by substring against it.
		string searchCriteria;

		protected override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);

			SetContentView(Resource.Layout.PrintLocationLabelLayout);

			RequestedOrientation = global::Android.Content.PM.ScreenOrientation.Portrait;

			currentSite = Warehouse.MyWarehouse.Site;

			printButton = FindViewById<Button>(Resource.Id.printButton);
			printButton.Click += PrintButton_Click;

			clearButton = FindViewById<Button>(Resource.Id.clearButton);
			clearButton.Click += ClearButton_Click;

			list = FindViewById<ListView>(Resource.Id.list);

			searchView = FindViewById<SearchView>(Resource.Id.searchView);
			searchView.SetQueryHint("Search Location");
			searchView.SetIconifiedByDefault(true);
			searchView.QueryTextChange += SearchBar_QueryTextChange;

			Refresh();
		}

		void ClearButton_Click(object sender, EventArgs e)
		{
			// Clears every flag in the master tree, not just the visible rows, then redraws with
			// the current filter.
			foreach (var item in sites)
			{
				item.Selected = false;

				foreach (var bin in item.Bins)
					bin.Selected = false;
			}

			Filter();
		}

		void PrintButton_Click(object sender, EventArgs e)
		{
			HideKeyBoard();
			// PrintLabels is passed in as the callback, and it takes the copy count.
			PrinterProvider.PrintLabelDocument(this, PrintLabels);
		}

		void HideKeyBoard()
		{
			var inputMethodManager = (Android.Views.InputMethods.InputMethodManager)
				GetSystemService(Android.Content.Context.InputMethodService);
			inputMethodManager.HideSoftInputFromWindow(searchView.WindowToken, 0);
		}


		// Returns an empty string on success, or the error message at the first batch that fails;
		// batches sent before that one have already printed.
		string PrintLabels(int copies)
		{
			IPrinter printer = PrinterProvider.CurrentPrinter();

			var labels = new List<LabelEx>();
			List<List<LabelEx>> labelsToPrint = new List<List<LabelEx>>();
			var sitesList = new List<SiteEx>();

			// An area with no bins is printed as itself; an area with bins contributes only its
			// selected bins, never its own site. Entries whose names no longer match the search
			// are skipped even if checked.
			foreach (var item in sites)
			{
				if (item.Bins.Count == 0 && item.Site.Name.ToLower().Contains(searchCriteria) && item.Selected)
					sitesList.Add(item.Site);
				else if (item.Bins.Count > 0)
					sitesList.AddRange(item.Bins.Where(x => x.Site.Name.ToLower().Contains(searchCriteria) && x.Selected).Select(x => x.Site));
			}

			foreach (var site in sitesList)
			{
				var label = new LabelEx(site);

				for (int i = 0; i < copies; i++)
				{
					// The batch is flushed only once it already holds more than the maximum, so a
					// full batch has one label over the limit. Example with a limit of 2 and one
					// site at 5 copies: the fourth copy sees 3 > 2 and flushes a batch of 3, then
					// the last 2 go in a second batch.
					if (labels.Count > Config.MaxLabelToPrint)
					{
						labelsToPrint.Add(labels);
						labels = new List<LabelEx>();
					}

					labels.Add(label);
				}
			}

			// The final batch is added even when empty, so printing with nothing selected still
			// makes one PrintLabel call.
			labelsToPrint.Add(labels);

			foreach (var item in labelsToPrint)
			{
				var res = printer.PrintLabel(item, ZebraLabelType.Bin, 1);
				if (!res)
					return GetString(Resource.String.message_print_labels_error);
			}

			return string.Empty;
		}

		void Refresh()
		{
			// Each bin becomes a childless node, so selection and expansion use the same T type at
			// both levels.
			sites = new List<T>();

			foreach (var item in Warehouse.MyWarehouse.ReceivingAreas)
				sites.Add(new T { Site = item.Site, Bins = item.Bins.Select(x => new T { Site = x, Bins = new List<T>() }).ToList() });

			foreach (var item in Warehouse.MyWarehouse.PickingArea)
				sites.Add(new T { Site = item.Site, Bins = item.Bins.Select(x => new T { Site = x, Bins = new List<T>() }).ToList() });

			foreach (var item in Warehouse.MyWarehouse.ShippingArea)
				sites.Add(new T { Site = item.Site, Bins = item.Bins.Select(x => new T { Site = x, Bins = new List<T>() }).ToList() });

			foreach (var item in Warehouse.MyWarehouse.ReturnAreas)
				sites.Add(new T { Site = item.Site, Bins = item.Bins.Select(x => new T { Site = x, Bins = new List<T>() }).ToList() });

			// The damaged area is added without bins, so it acts as a single selectable entry.
			sites.Add(new T { Site = Warehouse.MyWarehouse.DamagedArea.Site, Bins = new List<T>() });

			adapter = new ListAdapter(this, sites);
			list.Adapter = adapter;

			// Clears the search and collapses the search field.
			searchView.SetQuery("", false);
			searchView.Iconified = true;
		}

		void Filter()
		{
			// With no search text, the master list itself is shown.
			var list = this.sites;

			if (!string.IsNullOrEmpty(searchCriteria))
			{
				list = new List<T>();
				foreach (var item in sites)
				{
					if (item.Bins.Count == 0 && item.Site.Name.ToLower().Contains(searchCriteria))
						list.Add(item);
					else if (item.Bins.Count > 0)
					{
						var bins = item.Bins.Where(x => x.Site.Name.ToLower().Contains(searchCriteria)).ToList();
						if (bins.Count > 0)
							list.Add(new T { Site = item.Site, Bins = bins, Selected = bins.All(x => x.Selected), Open = true });
					}
				}
			}

			adapter = new ListAdapter(this, list);
			this.list.Adapter = adapter;
		}

		void SearchBar_QueryTextChange(object sender, SearchView.QueryTextChangeEventArgs e)
		{
			searchCriteria = e.NewText.ToLower();
			Filter();
		}

		public override bool OnKeyDown([GeneratedEnum] Android.Views.Keycode keyCode, Android.Views.KeyEvent e)
		{
			// Every key is consumed because the method returns true. Only Back has an effect, and
			// it closes the activity.
			if (keyCode == Android.Views.Keycode.Back)
				Finish();

			return true;
		}

		protected override void OnDestroy()
		{
			base.OnDestroy();

			// Disposes the Java-backed views and drops the references before forcing a collection.
			if (list != null)
				list.Dispose();
			list = null;

            if (searchView != null)
                searchView.Dispose();
            searchView = null;

			System.GC.Collect();
		}

		// Derives from Java.Lang.Object so nodes can be returned from the adapters' GetItem.
		class T: Java.Lang.Object
		{
			public SiteEx Site { get; set; }
			public List<T> Bins { get; set; }
			public bool Selected { get; set; }
			public bool Open { get; set; }
		}

		class ListAdapter : BaseAdapter
		{
			PrintLocationLabelActivity activity;
			List<T> sites;

			public ListAdapter(PrintLocationLabelActivity context, List<T> sites) : base()
			{
				this.activity = context;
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
				return sites[position].Site.Id;
			}

			public override View GetView(int position, View convertView, ViewGroup parent)
			{
				// Handlers are attached only to newly inflated rows. Recycled rows keep their
				// existing handlers, and the Tag values set below point those handlers at the
				// row's current node.
				bool update = convertView == null;

				var view = convertView ?? activity.LayoutInflater.Inflate(
					Resource.Layout.PrintLocationLabelRow, parent, false);

				var site = sites[position];

				var chb = view.FindViewById<CheckBox>(Resource.Id.chb);
				chb.Checked = site.Selected;

				var txtName = view.FindViewById<TextView>(Resource.Id.txtName);
				txtName.Text = site.Site.Name;

				var imgArrow = view.FindViewById<ImageView>(Resource.Id.imgArrow);

				var list2 = view.FindViewById<NonScrollListView>(Resource.Id.list2);

				if (site.Bins.Count == 0)
				{
					imgArrow.Visibility = ViewStates.Invisible;
					list2.Visibility = ViewStates.Gone;
				}
				else
				{
					imgArrow.Visibility = ViewStates.Visible;

					if (site.Open)
					{
						imgArrow.SetImageResource(Resource.Drawable.collapse_arrow_small);
						list2.Visibility = ViewStates.Visible;
						// A new child adapter is created on every redraw of an open row. It gets
						// this adapter so that child clicks can refresh the outer list.
						list2.Adapter = new ListAdapter1(this, activity, site.Bins);
					}
					else
					{
						imgArrow.SetImageResource(Resource.Drawable.expand_arrow_small);
						list2.Visibility = ViewStates.Gone;
					}
				}

				txtName.Tag = site;
				chb.Tag = site;
				imgArrow.Tag = site;

				if (update)
				{
					txtName.Click += View_Click;
					imgArrow.Click += View_Click;
					chb.Click += Chb_Click;
				}

				return view;
			}

			void Chb_Click(object sender, EventArgs e)
			{
				var view = sender as View;
				var site = view.Tag as T;

				// Toggling a parent copies its new state to all of its bins. The loop does nothing
				// for a leaf.
				site.Selected = !site.Selected;

				foreach (var item in site.Bins)
					item.Selected = site.Selected;

				NotifyDataSetChanged();
			}

			void View_Click(object sender, EventArgs e)
			{
				var view = sender as View;
				var site = view.Tag as T;

				// A name or arrow click toggles selection on a leaf but expands or collapses an
				// area that has bins.
				if (site.Bins.Count == 0)
					site.Selected = !site.Selected;
				else
					site.Open = !site.Open;

				NotifyDataSetChanged();
			}
		}

		class ListAdapter1 : BaseAdapter
		{
			PrintLocationLabelActivity activity;
			List<T> sites;
			ListAdapter adapter;

			public ListAdapter1(ListAdapter adapter, PrintLocationLabelActivity context, List<T> sites) : base()
			{
				this.activity = context;
				this.sites = sites;
				this.adapter = adapter;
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
				return sites[position].Site.Id;
			}

			public override View GetView(int position, View convertView, ViewGroup parent)
			{
				bool update = convertView == null;

				var view = convertView ?? activity.LayoutInflater.Inflate(
					Resource.Layout.PrintLocationLabelRow1, parent, false);

				var site = sites[position];

				var chb = view.FindViewById<CheckBox>(Resource.Id.chb);
				chb.Checked = site.Selected;

				var txtName = view.FindViewById<TextView>(Resource.Id.txtName);
				txtName.Text = site.Site.Name;

				txtName.Tag = site;
				chb.Tag = site;

				if (update)
				{
					// Tapping the name behaves like tapping the checkbox.
					txtName.Click += Chb_Click;
					chb.Click += Chb_Click;
				}

				return view;
			}

			void Chb_Click(object sender, EventArgs e)
			{
				var view = sender as View;
				var site = view.Tag as T;

				site.Selected = !site.Selected;

				foreach (var item in site.Bins)
					item.Selected = site.Selected;

				// Notifies the outer adapter rather than this one. The outer rows are then
				// redrawn, which rebuilds this nested list with the updated flags.
				adapter.NotifyDataSetChanged();
			}
		}
	}
}
