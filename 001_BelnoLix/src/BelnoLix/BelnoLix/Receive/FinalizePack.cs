/*
 * Finalizes packing for the picked order lines held in the static Details list, which must be
 * filled before this activity starts. The screen shows each line with an editable quantity and
 * collects a shipping location, a ship-via and a ship date. Two nested picker activities return
 * the chosen site or ship-via id as an activity result, and OnActivityResult looks that id up
 * again. Pack calls PackDetails on a thread-pool thread, then returns to the UI thread to dismiss
 * the progress dialog and either show an error or finish with Result.Ok. Details is cleared when
 * the activity is destroyed, so it must be refilled before each launch.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using Android.App;
using Android.Widget;
using Android.OS;
using Android.Runtime;
using DrameTia;
using System.Threading;
using Android.Content;
using Android.Views;
using Android.Text;

namespace BelnoLix
{
	[Activity(Label = "Pack", MainLauncher = false, LaunchMode = Android.Content.PM.LaunchMode.SingleTop,
		  ConfigurationChanges = Android.Content.PM.ConfigChanges.ScreenSize | Android.Content.PM.ConfigChanges.Orientation | Android.Content.PM.ConfigChanges.Locale, ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait, Exported = true)]
	[IntentFilter(new[] { "elmetro.FinalizePack" }, Categories = new[] { "android.intent.category.DEFAULT" })]
	public class FinalizePackActivity : ElmetroActivityEx
	{
		// Request codes that OnActivityResult uses to tell the two picker results apart; they only
		// need to differ from each other.
		const int siteSelector = 123;
		const int shipViaSelector = 124;

		// MinValue means no date was chosen: OnCreate shows an empty button label for it, and it
		// is passed to PackDetails unchanged if never set.
		DateTime shipDate = DateTime.MinValue;
		Button printLabelButton;
		Button packButton;
		// Generated on the first print-label click and then kept, so repeated clicks reuse the
		// same id; it stays empty if no label was requested and is passed to PackDetails either
		// way.
		string uniqueId = "";
		TextView customerTV;
		EditText packageWeightET;
		Button shippingLocationButton;
		Button shipViaButton;
		Button shipDateButton;
		ListView listview;
		// Stays null until the user picks a location or exactly one shipping site exists;
		// PackButton_Click refuses to pack while it is null.
		SiteEx selectedBin;
		ShipVia shipVia;

		// Shared static list: OnCreate and DetailsAdapter read it, quantity edits change its
		// entries, and OnDestroy clears it.
		public static List<PickedOrderDetail> Details = new List<PickedOrderDetail>();

		protected override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);
			this.InitializeActivity();

			// Index 0 is read unconditionally, so Details must hold at least one entry before the
			// activity starts.
			this.customerTV.Text = FinalizePackActivity.Details[0].Order.ClientName;

			// Ship date and ship-via are prefilled only when every detail has the same Order, as
			// Distinct compares them; if lines come from two orders, both stay unset and must be
			// picked.
			if (FinalizePackActivity.Details.Select(x => x.Order).Distinct().Count() == 1)
			{
				this.shipDate = FinalizePackActivity.Details[0].Order.ShipDate;
				this.shipVia = FinalizePackActivity.Details[0].Order.ShipVia;
			}

			this.shipDateButton.Text = this.shipDate != DateTime.MinValue ? this.shipDate.ToShortDateString() : "";
			this.shipViaButton.Text = this.shipVia != null ? this.shipVia.Name : "";

			// Flattens the shipping areas into candidate sites. An area without bins adds its own
			// site, and an area with bins adds each bin instead. For example, one binless area
			// plus one area with three bins gives four candidates.
			var sites = new List<SiteEx>();
			foreach (var area in Warehouse.MyWarehouse.ShippingArea)
			{
				if (area.Bins.Count == 0)
					sites.Add(area.Site);
				else
					sites.AddRange(area.Bins);
			}

			// Selects automatically only when there is exactly one candidate, so the user can pack
			// without opening the picker.
			if (sites.Count == 1)
			{
				this.selectedBin = sites[0];
				this.shippingLocationButton.Text = this.selectedBin.Name;
			}

			this.listview.Adapter = new DetailsAdapter(this);
		}

		// Binds every view field and wires the click handlers; OnCreate calls it before touching
		// any of those fields.
		public void InitializeActivity()
		{
			SetContentView(Resource.Layout.FinalizePackActivity);
			RequestedOrientation = Android.Content.PM.ScreenOrientation.Portrait;

			printLabelButton = FindViewById<Button>(Resource.Id.printLabelButton);
			packButton = FindViewById<Button>(Resource.Id.packButton);
			customerTV = FindViewById<TextView>(Resource.Id.customerTV);
			packageWeightET = FindViewById<EditText>(Resource.Id.packageWeightET);
			shippingLocationButton = FindViewById<Button>(Resource.Id.shippingLocationButton);
			shipViaButton = FindViewById<Button>(Resource.Id.shipViaButton);
			shipDateButton = FindViewById<Button>(Resource.Id.shipDateButton);
			listview = FindViewById<ListView>(Resource.Id.listview);

			printLabelButton.Click += PrintLabelButton_Click;
			packButton.Click += PackButton_Click;
			shippingLocationButton.Click += ShippingLocationButton_Click;
			shipViaButton.Click += ShipViaButton_Click;
			shipDateButton.Click += ShipDateButton_Click;
		}

		void ShipDateButton_Click(object sender, EventArgs e)
		{
			// Seeds the picker with the current date, which may still be MinValue.
			DatePickerDialogFragmentEX fragment = new DatePickerDialogFragmentEX(this, shipDate);
			fragment.DateSet += delegate (object sender1, EventArgs e1)
			{
				// The dialog passes the chosen date as the sender object, hence the cast.
				DateTime selDate = (DateTime)sender1;
				this.shipDate = selDate;
				shipDateButton.Text = selDate.ToShortDateString();
			};

			fragment.Show(FragmentManager, null);
		}

		void PrintLabelButton_Click(object sender, EventArgs e)
		{
			// Only the id is produced here; it is used nowhere else in this file except Pack.
			if (string.IsNullOrEmpty(uniqueId))
			{
				uniqueId = Guid.NewGuid().ToString();
			}
		}

		void ShipViaButton_Click(object sender, EventArgs e)
		{
			Intent intent = new Intent(this, typeof(ShipViaListActivity));
			StartActivityForResult(intent, shipViaSelector);
		}

		void PackButton_Click(object sender, EventArgs e)
		{
			// Only the location is required; ship date and ship-via may still be unset when
			// packing.
			if (this.selectedBin == null)
			{
				this.DisplayDialog(Resources.GetString(Resource.String.warning), "You must select a shipping location first");
				return;
			}

			this.Pack();
		}

		void ShippingLocationButton_Click(object sender, EventArgs e)
		{
			Intent intent = new Intent(this, typeof(ShippingSitesListActivity));
			StartActivityForResult(intent, siteSelector);
		}

		// A cancelled result leaves the current selection unchanged. On Ok the returned id is
		// looked up again, and 0 is used if the extra is missing.
		protected override void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data)
		{
			if (requestCode == siteSelector)
			{
				if (resultCode == Result.Ok)
				{
					var siteid = data.GetIntExtra("SiteIdIntent", 0);
					this.selectedBin = SiteEx.Find(siteid);
					this.shippingLocationButton.Text = this.selectedBin.Name;
				}
			}
			else if (requestCode == shipViaSelector)
			{
				if (resultCode == Result.Ok)
				{
					var shipviaid = data.GetIntExtra("ShipViaId", 0);
					this.shipVia = ShipVia.Find(shipviaid);
					this.shipViaButton.Text = this.shipVia.Name;
				}
			}
		}

		void Pack()
		{
			// Shows an indeterminate progress dialog before queuing the work; the finally block
			// always dismisses it, whether PackDetails succeeded or threw.
			Android.App.ProgressDialog progress = ProgressDialog.Show(this, "", "Loading", true);

			ThreadPool.QueueUserWorkItem(state =>
			{
				bool error = false;
				try
				{
					// An empty or unparsable weight stays 0, because TryParse sets 0 on failure
					// and its result is ignored.
					double weight = 0;
					double.TryParse(this.packageWeightET.Text, out weight);

					// Sends the whole Details list, including each QtyToPack edited in the list,
					// together with the current selections.
					DataAccessEx.PackDetails(FinalizePackActivity.Details, this.selectedBin, this.shipDate, this.shipVia, this.uniqueId, weight);
				}
				catch (Exception error1)
				{
					Logger.CreateLog(error1);
					error = true;
				}
				finally
				{
					// The dialog, SetResult and Finish must run on the UI thread; the captured
					// error flag carries the outcome there.
					RunOnUiThread(() =>
					{
						progress.Dismiss();

						if (error)
						{
							this.DisplayDialog(this.GetString(Resource.String.error), "Error packing items");
						}
						else
						{
							// Ok tells the launching activity that packing succeeded; the empty
							// intent carries no data.
							Intent intent = new Intent();
							SetResult(Result.Ok, intent);
							Finish();
						}
					});
				}
			});
		}

		// Back cancels explicitly. Returning true for every key consumes all key presses, not only
		// Back.
		public override bool OnKeyDown([GeneratedEnum] Keycode keyCode, KeyEvent e)
		{
			if (keyCode == Keycode.Back)
			{
				Intent intent = new Intent();
				SetResult(Result.Canceled, intent);
				Finish();
			}

			return true;
		}

		protected override void OnDestroy()
		{
			base.OnDestroy();

			// Clearing here keeps the static list from carrying old lines into the next launch.
			Details.Clear();
		}

		// Reads straight from the static Details list, so list positions match Details indices.
		class DetailsAdapter : BaseAdapter
		{
			FinalizePackActivity activity;

			public DetailsAdapter(FinalizePackActivity context)
			{
				this.activity = context;
			}

			public override int Count
			{
				get { return FinalizePackActivity.Details.Count; }
			}

			public override Java.Lang.Object GetItem(int position)
			{
				return FinalizePackActivity.Details[position];
			}

			public override long GetItemId(int position)
			{
				return position;
			}

			public override View GetView(int position, View convertView, ViewGroup parent)
			{
				// Handlers are attached only when a row view is newly inflated; recycled views
				// already have them, and attaching again would fire each one several times.
				bool firstTime = convertView == null;

				View view = convertView ?? activity.LayoutInflater.Inflate(Resource.Layout.FinalizePackItem, parent, false);

				PickedOrderDetail detail = FinalizePackActivity.Details[position];

				var productnameTV = view.FindViewById<TextView>(Resource.Id.productnameTV);
				productnameTV.Text = detail.Product.Name;

				var paramesTV = view.FindViewById<TextView>(Resource.Id.paramesTV);
				paramesTV.Text = detail.ParameterValuesToString();
				paramesTV.Visibility = detail.ParameterValues.Count == 0 ? ViewStates.Gone : ViewStates.Visible;

				var qtyTV = view.FindViewById<TextView>(Resource.Id.qtyTV);
				qtyTV.Text = "Qty: " + detail.Qty;

				var uomTV = view.FindViewById<TextView>(Resource.Id.uomTV);
				uomTV.Text = detail.UoM != null ? "UoM: " + detail.UoM.Name : "";

				var qtyET = view.FindViewById<EditText>(Resource.Id.qtyET);
				// Tag is set before Text because setting Text raises TextChanged, and the handler
				// writes into whatever detail the Tag holds; on a recycled row the old Tag would
				// point at a different line.
				qtyET.Tag = detail;
				qtyET.Text = detail.QtyToPack.ToString();

				if (firstTime)
				{
					qtyET.FocusChange += this.QtyToPack_FocusChange;
					qtyET.TextChanged += QtyToPack_TextChanged;
				}

				return view;
			}

			void QtyToPack_FocusChange(object sender, View.FocusChangeEventArgs e)
			{
				var item = sender as EditText;

				if (item.HasFocus)
				{
					item.SelectAll();
				}
			}

			/// <summary>
			/// Writes every keystroke into the tagged detail; text that fails to parse, such as an
			/// empty field while the user retypes, stores 0.
			/// </summary>
			void QtyToPack_TextChanged(object sender, Android.Text.TextChangedEventArgs e)
			{
				var item = sender as EditText;

				PickedOrderDetail detail = item.Tag as PickedOrderDetail;

				double qty = 0;
				double.TryParse(item.Text, out qty);

				detail.QtyToPack = qty;
			}
		}

		[Activity(Label = "Select Shipping Location", MainLauncher = false, LaunchMode = Android.Content.PM.LaunchMode.SingleTop,
		  ConfigurationChanges = Android.Content.PM.ConfigChanges.ScreenSize | Android.Content.PM.ConfigChanges.Orientation | Android.Content.PM.ConfigChanges.Locale, ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait, Exported = true)]
		[IntentFilter(new[] { "elmetro.ShippingSitesList" }, Categories = new[] { "android.intent.category.DEFAULT" })]
		protected class ShippingSitesListActivity : ElmetroScanActivityEx
		{
			Button doneButton;
			ListView list;
			SearchView searchView;
			// The full unfiltered list; the selection flags live on these entries, so filtering
			// the adapter's list does not lose them.
			List<T> targetSites;
			ListAdapter adapter;
			T lastSelected;

			protected override void OnCreate(Bundle savedInstanceState)
			{
				base.OnCreate(savedInstanceState);

				this.SetContentView(Resource.Layout.ShippingSitesListLayout);
				this.RequestedOrientation = Android.Content.PM.ScreenOrientation.Portrait;

				this.targetSites = new List<T>();
				foreach (var area in Warehouse.MyWarehouse.ShippingArea)
				{
					if (area.Bins.Count == 0)
					{
						this.targetSites.Add(new T { Site = area.Site });
					}
					else
					{
						this.targetSites.AddRange(area.Bins.Select(x => new T { Site = x }));
					}
				}

				this.doneButton = FindViewById<Button>(Resource.Id.doneButton);
				this.doneButton.Click += DoneButton_Click;

				this.list = FindViewById<ListView>(Resource.Id.list);
				this.adapter = new ListAdapter(this, targetSites);
				this.list.Adapter = this.adapter;

				this.searchView = FindViewById<SearchView>(Resource.Id.searchView);
				this.searchView.SetQueryHint("Search Location");
				this.searchView.SetIconifiedByDefault(true);
				this.searchView.QueryTextChange += SearchBar_QueryTextChange;
			}

			void DoneButton_Click(object sender, EventArgs e)
			{
				// Searches the full list, so a selection hidden by the current filter still
				// counts.
				var selected = this.targetSites.FirstOrDefault(x => x.Selected);
				if (selected == null)
				{
					this.DisplayDialog(Resources.GetString(Resource.String.warning), "Please select a shipping location before continue");
					return;
				}

				var intent = new Intent();
				intent.PutExtra("SiteIdIntent", selected.Site.Id);
				SetResult(Result.Ok, intent);
				Finish();
			}

			void SearchBar_QueryTextChange(object sender, SearchView.QueryTextChangeEventArgs e)
			{
				// Case-insensitive substring filter that replaces only the adapter's list; for
				// example, "dock" matches both "Dock 2" and "Loading dock".
				this.adapter.sites = this.targetSites.Where(x => x.Site.Name.ToLowerInvariant().Contains(e.NewText.ToLowerInvariant())).ToList();
				this.list.Adapter = this.adapter;
				adapter.NotifyDataSetChanged();
			}

			public override bool OnKeyDown([GeneratedEnum] Keycode keyCode, KeyEvent e)
			{
				if (keyCode == Keycode.Back)
				{
					Intent intent = new Intent();
					SetResult(Result.Canceled, intent);
					Finish();
				}

				return true;
			}

			// Clears the previous entry so that at most one stays selected. It then resets the
			// adapter to the full list, so a selection, including one made by scan, also removes
			// any active search filter from the view.
			protected void Select(T t)
			{
				if (lastSelected != null)
				{
					lastSelected.Selected = false;
				}

				t.Selected = true;
				this.lastSelected = t;

				this.adapter.sites = targetSites;
				this.adapter.NotifyDataSetChanged();
			}

			// Posts all handling to the UI thread because it shows dialogs and updates the list.
			// Valid barcodes that are not bins are ignored.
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
							this.DisplayDialog(Resources.GetString(Resource.String.warning), "The scanned barcode is not in the correct format");
							// Each early return releases the scanner itself, because it skips the
							// release at the end.
							ReleaseScanner();
							return;
						}

						if (decoder.IsBin)
						{
							var scannedSite = SiteEx.FindScannedSite(decoder);
							if (scannedSite == null)
							{
								this.DisplayDialog(Resources.GetString(Resource.String.warning), "Scanned site not found");
								ReleaseScanner();
								return;
							}

							// Only sites in the shipping list can be chosen; a known site outside
							// the shipping areas is rejected.
							var foundSite = this.targetSites.FirstOrDefault(x => x.Site.Id == scannedSite.Id);
							if (foundSite == null)
							{
								this.DisplayDialog(Resources.GetString(Resource.String.warning), "The scanned site is not in the available sites list");
								ReleaseScanner();
								return;
							}

							this.Select(foundSite);
						}
					}
					catch (Exception ex)
					{
						ex.ManageException();
					}

					ReleaseScanner();
				});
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

			// Pairs a site with its selection flag; deriving from Java.Lang.Object lets it be
			// stored in a view Tag and returned from GetItem.
			protected class T : Java.Lang.Object
			{
				public SiteEx Site { get; set; }
				public bool Selected { get; set; }
			}

			class ListAdapter : BaseAdapter
			{
				ShippingSitesListActivity activity;
				public List<T> sites;

				public ListAdapter(ShippingSitesListActivity context, List<T> sites)
				{
					this.activity = context;
					this.sites = sites;
				}

				public override int Count
				{
					get { return this.sites.Count; }
				}

				public override Java.Lang.Object GetItem(int position)
				{
					return sites[position];
				}

				public override long GetItemId(int position)
				{
					// Uses the site id rather than the position as the row id.
					return this.sites[position].Site.Id;
				}

				public override View GetView(int position, View convertView, ViewGroup parent)
				{
					bool firstTime = convertView == null;

					View view = convertView ?? activity.LayoutInflater.Inflate(Resource.Layout.RadioItem, parent, false);
					var t = this.sites[position];

					var radioButton = view.FindViewById<RadioButton>(Resource.Id.radioButton);
					radioButton.Text = t.Site.Name;
					// Restores Checked from the model on every bind, because a recycled radio
					// button keeps the previous row's state.
					radioButton.Checked = t.Selected;
					radioButton.Tag = t;

					if (firstTime)
					{
						radioButton.Click += View_Click;
					}

					return view;
				}

				void View_Click(object sender, EventArgs e)
				{
					var item = sender as RadioButton;
					// The Tag identifies the clicked row's entry, even for recycled views.
					activity.Select(item.Tag as T);
				}
			}
		}


		[Activity(Label = "Select Ship Via", MainLauncher = false, LaunchMode = Android.Content.PM.LaunchMode.SingleTop,
		  ConfigurationChanges = Android.Content.PM.ConfigChanges.ScreenSize | Android.Content.PM.ConfigChanges.Orientation | Android.Content.PM.ConfigChanges.Locale, ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait, Exported = true)]
		[IntentFilter(new[] { "elmetro.ShipViaList" }, Categories = new[] { "android.intent.category.DEFAULT" })]
		protected class ShipViaListActivity : ElmetroActivityEx
		{
			Button doneButton;
			ListView listview;
			SearchView searchView;
			List<T> list;
			ListAdapter adapter;
			T lastSelected;


			protected override void OnCreate(Bundle savedInstanceState)
			{
				base.OnCreate(savedInstanceState);

				this.SetContentView(Resource.Layout.ShippingSitesListLayout);
				this.RequestedOrientation = Android.Content.PM.ScreenOrientation.Portrait;

				this.list = new List<T>();
				// Every entry starts unselected; the ship-via already shown on the pack screen is
				// not preselected here.
				this.list.AddRange(ShipVia.List.Select(x => new T { ShipVia = x }));

				this.doneButton = FindViewById<Button>(Resource.Id.doneButton);
				this.doneButton.Click += DoneButton_Click;

				this.listview = FindViewById<ListView>(Resource.Id.list);
				this.adapter = new ListAdapter(this, list);
				this.listview.Adapter = this.adapter;

				this.searchView = FindViewById<SearchView>(Resource.Id.searchView);
				this.searchView.SetQueryHint("Search Ship Via");
				this.searchView.SetIconifiedByDefault(true);
				this.searchView.QueryTextChange += SearchBar_QueryTextChange;
			}

			void DoneButton_Click(object sender, EventArgs e)
			{
				// Searches the full list, so a selection hidden by the filter is still returned.
				var selected = this.list.FirstOrDefault(x => x.Selected);
				if (selected == null)
				{
					this.DisplayDialog(Resources.GetString(Resource.String.warning), "Please select a ship via before continue");
					return;
				}

				var intent = new Intent();
				intent.PutExtra("ShipViaId", selected.ShipVia.Id);
				SetResult(Result.Ok, intent);
				Finish();
			}

			void SearchBar_QueryTextChange(object sender, SearchView.QueryTextChangeEventArgs e)
			{
				// Same case-insensitive substring filter as the site picker, applied to Name.
				this.adapter.sites = this.list.Where(x => x.ShipVia.Name.ToLowerInvariant().Contains(e.NewText.ToLowerInvariant())).ToList();
				this.listview.Adapter = this.adapter;
				adapter.NotifyDataSetChanged();
			}

			public override bool OnKeyDown([GeneratedEnum] Keycode keyCode, KeyEvent e)
			{
				if (keyCode == Keycode.Back)
				{
					Intent intent = new Intent();
					SetResult(Result.Canceled, intent);
					Finish();
				}

				return true;
			}

			// Same single-select rule: clears the previous flag, then resets the adapter to the
			// full list, which drops any active filter.
			protected void Select(T t)
			{
				if (lastSelected != null)
				{
					lastSelected.Selected = false;
				}

				t.Selected = true;
				this.lastSelected = t;

				this.adapter.sites = list;
				this.adapter.NotifyDataSetChanged();
			}

			protected override void OnDestroy()
			{
				base.OnDestroy();

				if (list != null)
					listview.Dispose();
				listview = null;

				if (searchView != null)
					searchView.Dispose();
				searchView = null;

				GC.Collect();
			}

			// Pairs a ship-via with its selection flag, usable as a view Tag and as a GetItem
			// result.
			protected class T : Java.Lang.Object
			{
				public ShipVia ShipVia { get; set; }
				public bool Selected { get; set; }
			}

			class ListAdapter : BaseAdapter
			{
				ShipViaListActivity activity;
				public List<T> sites;

				public ListAdapter(ShipViaListActivity context, List<T> sites)
				{
					this.activity = context;
					this.sites = sites;
				}

				public override int Count
				{
					get { return this.sites.Count; }
				}

				public override Java.Lang.Object GetItem(int position)
				{
					return sites[position];
				}

				public override long GetItemId(int position)
				{
					// Uses the ship-via id rather than the position as the row id.
					return this.sites[position].ShipVia.Id;
				}

				public override View GetView(int position, View convertView, ViewGroup parent)
				{
					bool firstTime = convertView == null;

					View view = convertView ?? activity.LayoutInflater.Inflate(Resource.Layout.RadioItem, parent, false);
					var t = this.sites[position];

					var radioButton = view.FindViewById<RadioButton>(Resource.Id.radioButton);
					radioButton.Text = t.ShipVia.Name;
					// Restores Checked from the model on every bind so recycled rows show the
					// right state.
					radioButton.Checked = t.Selected;
					radioButton.Tag = t;

					if (firstTime)
					{
						radioButton.Click += View_Click;
					}

					return view;
				}

				void View_Click(object sender, EventArgs e)
				{
					var item = sender as RadioButton;
					activity.Select(item.Tag as T);
				}
			}
		}
	}
}
