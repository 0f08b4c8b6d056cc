/*
 * Lists packs available for return and lets the user filter, search, expand and select them, then
 * completes the selected packs in one background call. PacksReturnActivity reads its scope
 * (shipment, client, order, reference and return type) from intent extras or from a saved
 * ActivityState entry. It loads orders through DataAccessEx on a thread pool thread and rebuilds
 * the list from ShipOrder.List on the UI thread. PackAdapter shows one expandable row per pack,
 * each row with its own nested detail adapter. FilterOrdersActivity and its nested
 * ShipViaListActivity return ship-via and date bounds as activity results under request code 123,
 * and the parent writes them back into its saved state before the next refresh.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using DrameTia;

namespace BelnoLix
{
	[Activity(Label = "Returns", ConfigurationChanges = Android.Content.PM.ConfigChanges.Locale | Android.Content.PM.ConfigChanges.Orientation | Android.Content.PM.ConfigChanges.ScreenSize
		, MainLauncher = false, ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait, LaunchMode = Android.Content.PM.LaunchMode.SingleTop, Exported = true), IntentFilter(new[] { "elmetro.PackReturn" }, Categories = new[] { "android.intent.category.DEFAULT" })]

	public class PacksReturnActivity : ElmetroActivityEx
	{
		TextView shipment;
		Android.Widget.Button refreshButton;
		Android.Widget.Button completeButton;
		Android.Widget.Button filterButton;
		SearchView searchView;
		Android.Widget.Button searchByButton;
		ListView listView;
		// Lower-cased search text; when empty, RefreshUI applies no search filter.
		string searchCriteria = "";
		// Starts as PackNumber, the first enum value, until the Search By dialog is confirmed with
		// OK.
		SearchBy searchBy;

		// Ship-via filter passed to the order query and to the filter screen; 0 is what the filter
		// screen returns when no ship via is chosen.
		int shipViaId = 0;

		// MinValue and MaxValue are the open bounds, and FilterOrdersActivity shows them as blank
		// buttons.
		DateTime shipDateFrom = DateTime.MinValue;
		DateTime shipDateTo = DateTime.MaxValue;
		// Decides the header text, the Search By options and the screen that GoBack returns to.
		RRType rrType;
		string refNumber = "";
		int shipmentId;
		int clientId;
		int salesOrderId;

		// Replaced on every RefreshUI; Select calls NotifyDataSetChanged on it, so it must exist
		// before any row is toggled.
		PackAdapter adapter;

		protected override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);

			// Must run before the switch below, because it assigns the shipment label that the
			// switch writes to.
			InitializeActivity();

			shipmentId = Intent.GetIntExtra("ShipmentId", 0);
			clientId = Intent.GetIntExtra("ClientId", 0);
			salesOrderId = Intent.GetIntExtra("OrderIdIntent", 0);
			refNumber = Intent.GetStringExtra("RefNumber");
			rrType = (RRType)Intent.GetIntExtra("ReturnType", 0);

			// A saved entry for this activity type takes precedence over the intent extras, so
			// re-entering the screen restores the last scope and filter. Values are stored as
			// strings, and dates are stored as tick counts.
			var state = ActivityState.GetState(GetType().FullName);

			if (state != null)
			{
				shipViaId = Convert.ToInt32(state.State["ShipViaId"]);
				shipDateFrom = new DateTime(Convert.ToInt64(state.State["DateFrom"]));
				shipDateTo = new DateTime(Convert.ToInt64(state.State["DateTo"]));

				shipmentId = Convert.ToInt32(state.State["ShipmentId"]);
				clientId = Convert.ToInt32(state.State["ClientId"]);
				salesOrderId = Convert.ToInt32(state.State["OrderIdIntent"]);
				refNumber = Convert.ToString(state.State["RefNumber"]);
				rrType = (RRType)Convert.ToInt32(state.State["ReturnType"]);
			}

			// For Shipment the label reads 'Job #' instead of 'Shipment #' when
			// BrarenoCustomization is set; any value not listed leaves the label as the layout
			// defines it.
			switch (rrType)
			{
				case RRType.None:
					shipment.Text = "";
					break;
				case RRType.Shipment:
					shipment.Text = "Shipment #: " + refNumber;
					if (Config.BrarenoCustomization)
						shipment.Text = "Job #: " + refNumber;
					break;
				case RRType.SalesOrder:
					shipment.Text = "Order #: " + refNumber;
					break;
				case RRType.Customer:
					shipment.Text = refNumber;
					break;
			}
		}

		private void InitializeActivity()
		{
			SetContentView(Resource.Layout.MultipleShipDetailOperationLayout);
			RequestedOrientation = Android.Content.PM.ScreenOrientation.Portrait;

			shipment = FindViewById<TextView>(Resource.Id.shipmentLabel);
			refreshButton = FindViewById<Android.Widget.Button>(Resource.Id.refreshButton);
			completeButton = FindViewById<Android.Widget.Button>(Resource.Id.completeButton);
			filterButton = FindViewById<Android.Widget.Button>(Resource.Id.filterBtn);
			searchView = FindViewById<SearchView>(Resource.Id.searchView);
			searchByButton = FindViewById<Android.Widget.Button>(Resource.Id.searchByButton);
			listView = FindViewById<ListView>(Resource.Id.listView);

			refreshButton.Click += RefreshButton_Click;
			searchByButton.Click += SearchByButton_Click;
			filterButton.Click += FilterButton_Click;

			searchView.SetIconifiedByDefault(true);
			searchView.QueryTextChange += SearchBar_QueryTextChange;
			completeButton.Click += CompleteButton_Click;
		}

		private void FilterButton_Click(object sender, EventArgs e)
		{
			var intent = new Intent(this, typeof(FilterOrdersActivity));
			intent.PutExtra("ShipViaId", shipViaId);
			intent.PutExtra("DateFrom", shipDateFrom.Ticks);
			intent.PutExtra("DateTo", shipDateTo.Ticks);
			StartActivityForResult(intent, 123);
		}

		private void RefreshButton_Click(object sender, EventArgs e)
		{
			Refresh();
		}

		// Reloads orders for the current filter and scope off the UI thread, then rebuilds the
		// list on the UI thread. The progress dialog is dismissed in every outcome, because the UI
		// callback is queued from finally.
		public void Refresh()
		{
			var progress = ProgressDialog.Show(this, "", "Loading", true);
			System.Threading.ThreadPool.QueueUserWorkItem((state) =>
			{
				var error = false;

				try
				{
					// Fills the data that RefreshUI later reads through ShipOrder.List; nothing is
					// returned here.
					DataAccessEx.GetOrdersForReturn(shipViaId, shipDateFrom, shipDateTo, shipmentId, clientId, salesOrderId);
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
						{
							this.DisplayDialog(GetString(Resource.String.error), "Error getting orders to be shipped");
							return;
						}

						RefreshUI();

						// creating is true on the first load and after GoBack, so an empty result
						// at those times stays on this screen. On later refreshes an empty list
						// sends the user back to the screen chosen by GoBack.
						if (!creating)
						{
							if (packs.Count == 0)
							{
								GoBack();
								return;
							}
						}

						creating = false;
					});
				}
			});
		}

		// Every loaded pack, unfiltered. Selection and completion work on this list, while the
		// adapter may show only a filtered subset that shares the same Header objects.
		List<Header> packs = new List<Header>();

		// Pairs an order with a selection flag; it derives from Java.Lang.Object so that
		// BaseAdapter.GetItem can return it.
		private class Header : Java.Lang.Object
		{
			public ShipOrder Order { get; set; }
			public bool Selected { get; set; } = false;
		}

		private void RefreshUI()
		{
			// Rebuilds packs sorted by ShippedDate and carries the previous selection across by
			// PackId, so a pack checked before a reload stays checked. The old packs list is read
			// inside the lambda before the assignment replaces it.
			packs = ShipOrder.List.OrderBy(x => x.ShippedDate).Select(x => new Header () { Order=x, Selected=packs.Any(p => p.Selected && p.Order.PackId == x.PackId)}).ToList();

			var filtered = packs;

			// searchCriteria is already lower-cased, so both sides are compared in lower case;
			// typing 'PK1' keeps a pack whose RefNumber is 'pk100' or 'XPK12'.
			if(!string.IsNullOrEmpty(searchCriteria))
			{
				if (searchBy == SearchBy.PackNumber)
					filtered = filtered.Where(x => x.Order.RefNumber.ToLower().Contains(searchCriteria)).ToList();
				else if (searchBy == SearchBy.SalesOrder)
					filtered = filtered.Where(x => x.Order.SalesOrders.ToLower().Contains(searchCriteria)).ToList();
			}

			// A new adapter also resets every row's expanded state, because those flags live in
			// the adapter.
			adapter = new PackAdapter(this, filtered);
			listView.Adapter = adapter;

		}



		// Toggles the first pack with the given PackId in packs, not in the filtered list; the
		// shared Header instance makes the change show in the displayed rows on the redraw.
		void Select(int id)
		{
			var p = packs.FirstOrDefault(x => x.Order.PackId == id);
			if (p != null)
				p.Selected = !p.Selected;

			adapter.NotifyDataSetChanged();
		}


		protected override void OnResume()
		{
			base.OnResume();

			// While loguedOut is set, no state is saved and no reload starts.
			if (loguedOut)
				return;

			try
			{
				var state = ActivityState.GetState(GetType().FullName);
				// State is created only once per activity type and holds the values resolved in
				// OnCreate; later filter changes are written by OnActivityResult instead.
				if (state == null)
				{
					state = new ActivityState();


					state.ActivityType = GetType().FullName;
					state.State["ShipViaId"] = shipViaId.ToString();
					state.State["DateFrom"] = shipDateFrom.Ticks.ToString();
					state.State["DateTo"] = shipDateTo.Ticks.ToString();

					state.State["ShipmentId"] = shipmentId.ToString();
					state.State["ClientId"] = clientId.ToString();
					state.State["OrderIdIntent"] = salesOrderId.ToString();
					state.State["RefNumber"] = refNumber;
					state.State["ReturnType"] = ((int)rrType).ToString();

					ActivityState.AddState(state);
				}
			}
			catch (Exception ex)
			{
				Logger.CreateLog(ex);
			}

			// Reloads on every resume, including the return from the filter screen, which picks up
			// the new bounds.
			RefreshButton_Click(null, null);

			LoadNextActivity();
		}

		// Returns true for every key, so all key presses are reported as handled; only Back has an
		// action.
		public override bool OnKeyDown([GeneratedEnum] Android.Views.Keycode keyCode, KeyEvent e)
		{
			if (keyCode == Keycode.Back)
			{
				GoBack();
			}

			return true;
		}
		// Returns to the screen that matches the return type: ReturnTypeActivity for None,
		// ReturnByCustomerActivity for Customer, ReturnBySalesOrderActivity for SalesOrder and
		// ReturnByShipmentActivity otherwise. Saved states are trimmed back to that activity type
		// and ClearTop is set. creating is set so the next Refresh does not navigate back again on
		// an empty list.
		private void GoBack()
		{
			Type type = typeof(ReturnByShipmentActivity);
			if (rrType == RRType.None)
				type = typeof(ReturnTypeActivity);
			else if (rrType == RRType.Customer)
				type = typeof(ReturnByCustomerActivity);
			else if (rrType == RRType.SalesOrder)
				type = typeof(ReturnBySalesOrderActivity);

			var intent = new Intent(this, type);
			ActivityState.RemoveStatesUntilGetType(type.FullName);
			intent.AddFlags(ActivityFlags.ClearTop);
			StartActivity(intent);

			creating = true;
		}

		protected override void OnActivityResult(int requestCode, [GeneratedEnum] Android.App.Result resultCode, Intent data)
		{
			// -1 is Android's RESULT_OK, so a cancelled filter screen keeps the current filter.
			// Android delivers this before OnResume, so the refresh in OnResume uses the new
			// values.
			if (requestCode == 123 && (int)resultCode == -1)
			{
				shipViaId = data.GetIntExtra("ShipViaId", 0);
				shipDateFrom = new DateTime(data.GetLongExtra("DateFrom", 0));
				shipDateTo = new DateTime(data.GetLongExtra("DateTo", 0));

				// The saved entry is updated so a later OnCreate restores these bounds; when there
				// is no entry, nothing is persisted here.
				var state = ActivityState.GetState(GetType().FullName);
				if (state != null)
				{
					state.State["ShipViaId"] = shipViaId.ToString();
					state.State["DateFrom"] = shipDateFrom.Ticks.ToString();
					state.State["DateTo"] = shipDateTo.Ticks.ToString();

					ActivityState.Save();
				}
			}
		}

		void SearchBar_QueryTextChange(object sender, SearchView.QueryTextChangeEventArgs e)
		{
			// Lower-cased once here so RefreshUI can compare against lower-cased fields; each
			// keystroke rebuilds the list.
			searchCriteria = e.NewText.ToLowerInvariant();
			RefreshUI();
		}
		// Ordinals match the positions in the Search By dialog: 0 is Pack Number and 1 is Order.
		enum SearchBy
		{
			PackNumber,
			SalesOrder
		}

		void SearchByButton_Click(object sender, EventArgs e)
		{
			var builder = new AlertDialog.Builder(this);
			builder.SetTitle("Search By");

			// Preselects the current mode. The chosen index is applied only when OK is pressed,
			// and Cancel leaves searchBy unchanged.
			var which = (int)searchBy;

			var list = new List<string> { "Pack Number", "Order" };

			// With any return type other than None only Pack Number remains, so index 1 cannot be
			// chosen.
			if (rrType != RRType.None)
				list.RemoveAt(1);

			builder.SetSingleChoiceItems(list.ToArray(), which, (a, i) =>
			{
				which = i.Which;
			});

			builder.SetCancelable(false);
			builder.SetPositiveButton(GetString(Resource.String.ok), (l, o) =>
			{
				searchBy = (SearchBy)which;
				RefreshUI();
			});
			builder.SetNegativeButton(GetString(Resource.String.cancel), (s, t) =>
			{

			});

			var alert = builder.Create();
			alert.Show();
		}

		void CompleteButton_Click(object sender, EventArgs e)
		{
			// Uses packs rather than the filtered list, so selected packs hidden by the current
			// search are completed too.
			var selectedList = packs.Where(x => x.Selected).ToList();

			if (selectedList.Count < 1)
			{
				this.DisplayDialog(GetString(Resource.String.attention), "Please select at least one pack to complete");

				return;
			}


			var selected = "";

			// Builds a pipe-separated id list with no leading or trailing separator; packs 12 and
			// 7 give '12|7'.
			foreach (var item in selectedList)
			{
				if (!string.IsNullOrEmpty(selected))
					selected += "|";

				selected += item.Order.PackId.ToString();
			}

			var progress = ProgressDialog.Show(this, "", "Loading", true);

			System.Threading.ThreadPool.QueueUserWorkItem((state) =>
			{
				var error = false;

				try
				{
					// Completion and the reload share one try block, so a failed reload after a
					// successful completion shows the same error message.
					DataAccessEx.CompleteOrdersInReturnCommand(selected);
					DataAccessEx.GetOrdersForReturn(shipViaId, shipDateFrom, shipDateTo, shipmentId, clientId, salesOrderId);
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
							this.DisplayDialog(GetString(Resource.String.error), "Error completing Orders");
						else
						{
							// Unlike Refresh, this checks for an empty list whatever the value of
							// creating.
							RefreshUI();

							// it pack list is empty then go back to begining
							if (packs.Count == 0)
								GoBack();
						}
					});
				}
			});
		}

		// Static, so every instance of this activity shares the flag; it starts true so the first
		// load never navigates away.
		private static bool creating = true;

		// Shows one row per pack with a checkbox, a summary and a collapsible nested list of its
		// details. The adapters and open lists run parallel to list by position and are built once
		// in the constructor.
		class PackAdapter : BaseAdapter
		{
			PacksReturnActivity activity;
			List<Header> list;
			List<PackDetailsAdapter> adapters = new List<PackDetailsAdapter>();
			List<bool> open = new List<bool>();

			public PackAdapter(PacksReturnActivity context, List<Header> list)
			{
				this.activity = context;
				this.list = list;

				foreach (var item in list)
				{
					adapters.Add(new PackDetailsAdapter(context, item.Order.Details));
					open.Add(false);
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
				// Handlers are attached only when a view is first inflated, and recycled views
				// keep them. The tags set below are refreshed on each call, so the handlers act on
				// the row currently shown.
				var firstTime = convertView == null;

				var view = convertView ?? activity.LayoutInflater.Inflate(
						Resource.Layout.ReturnPackRowLayout, parent, false);

				var p = list[position];

				var check = view.FindViewById<CheckBox>(Resource.Id.checkbox);
				var packLabel = view.FindViewById<TextView>(Resource.Id.shipmentLabel);
				var orderLabel = view.FindViewById<TextView>(Resource.Id.orderLabel);
				var shipmentLabel = view.FindViewById<TextView>(Resource.Id.shipmentNumberLabel);
				var locLabel = view.FindViewById<TextView>(Resource.Id.locname);
				var shipViaLabel = view.FindViewById<TextView>(Resource.Id.shipViaId);
				var shippedDate = view.FindViewById<TextView>(Resource.Id.shippedDateTxtView);
				var clickeable = view.FindViewById<LinearLayout>(Resource.Id.clickeable);
				var showDetailsTextView = view.FindViewById<TextView>(Resource.Id.showDetails);
				var details = view.FindViewById<NonScrollListView>(Resource.Id.listView);

				check.Checked = p.Selected;

				packLabel.Text = "Pack #: " + p.Order.RefNumber;
				orderLabel.Text = "Orders #: " + p.Order.SalesOrders;
				shipmentLabel.Text = "Shipment #: " + p.Order.ShipmentNumber;

				if (Config.BrarenoCustomization)
					shipmentLabel.Text = "Job #: " + p.Order.ShipmentNumber;

				locLabel.Text = "Location: " + p.Order.Location.Name;
				shipViaLabel.Text = p.Order.ShipVia != null ? "Ship Via: " + p.Order.ShipVia.Name : "";
				shippedDate.Text = p.Order.ShippedDate != DateTime.MinValue ? "Shipped Date: " + p.Order.ShippedDate.ToShortDateString() : "";

				var packDescription = view.FindViewById<LinearLayout>(Resource.Id.descriptionLayout);

				// Each position keeps its own detail adapter, so a recycled row view switches to
				// the details of the pack now at this position.
				details.Adapter = adapters[position];

				if (!open[position])
				{
					showDetailsTextView.Text = "Show Details";
					details.Visibility = Android.Views.ViewStates.Gone;
				}
				else
				{
					showDetailsTextView.Text = "Hide Details";
					details.Visibility = Android.Views.ViewStates.Visible;
				}

				// Row tags hold the position within list, which may be the filtered list;
				// packDescription holds the order itself.
				clickeable.Tag = position;
				check.Tag = position;
				packDescription.Tag = p.Order;

				if (firstTime)
				{
					clickeable.Click += ClickeableLayout_Click;
					check.Click += CheckBox_Click;
					packDescription.Click += PackDescription_Click;
				}

				return view;
			}

			/// <summary>
			/// Opens ReturnPackActivity for the PackId of the tapped pack.
			/// </summary>
			void PackDescription_Click(object sender, EventArgs e)
			{
				var v = sender as View;
				var header = v.Tag as ShipOrder;

				var intent = new Intent(activity, typeof(ReturnPackActivity));
				intent.PutExtra("PackId", header.PackId);
				activity.StartActivity(intent);
			}


			/// <summary>
			/// Turns the row position into a PackId, because Select searches the unfiltered packs
			/// list.
			/// </summary>
			void CheckBox_Click(object sender, EventArgs e)
			{
				var row = (int)(sender as CheckBox).Tag;
				activity.Select(list[row].Order.PackId);
			}

			/// <summary>
			/// Flips the expanded flag for the row and redraws, which shows or hides the detail
			/// list and changes its caption.
			/// </summary>
			void ClickeableLayout_Click(object sender, EventArgs e)
			{
				var row = (int)(sender as LinearLayout).Tag;
				open[row] = !open[row];
				NotifyDataSetChanged();
			}

			/// <summary>
			/// Renders the detail lines of one pack: client, order, product, quantity, optional
			/// unit of measure and parameter values.
			/// </summary>
			private class PackDetailsAdapter : BaseAdapter
			{
				List<ShipOrderDetail> list;
				PacksReturnActivity context;

				public PackDetailsAdapter(PacksReturnActivity context, List<ShipOrderDetail> list)
				{
					this.context = context;
					this.list = list;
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
					var firstTime = convertView == null;

					var view = convertView ?? context.LayoutInflater.Inflate(
							Resource.Layout.PackDetailLayout, parent, false);

					var detail = list[position];

					var client = view.FindViewById<TextView>(Resource.Id.showDetails);
					client.Text = detail.ClientName;

					var orderLabel = view.FindViewById<TextView>(Resource.Id.orderLabel);
					orderLabel.Text = "Order #: " + detail.SalesOrder;

					var productLabel = view.FindViewById<TextView>(Resource.Id.productName);
					productLabel.Text = detail.Product.Name;

					var qtyLabel = view.FindViewById<TextView>(Resource.Id.qty);
					qtyLabel.Text = "Qty: " + detail.Qty.ToString();

					var uom = view.FindViewById<TextView>(Resource.Id.productUoM);
					// A null UoM leaves the label empty.
					uom.Text = detail.UoM != null ? "UoM: " + detail.UoM.Name : "";

					var descripLabel = view.FindViewById<TextView>(Resource.Id.descripLabel);
					descripLabel.Text = detail.ParameterValuesToString();

					return view;
				}
			}
		}



		// Edits the ship-via and shipped-date bounds passed in by the caller. It returns them as
		// extras with Result.Ok when Apply is pressed, or returns Result.Canceled on Back.
		[Activity(Label = "Filter Orders", ConfigurationChanges = Android.Content.PM.ConfigChanges.Locale | Android.Content.PM.ConfigChanges.Orientation | Android.Content.PM.ConfigChanges.ScreenSize
			, MainLauncher = false, ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait, LaunchMode = Android.Content.PM.LaunchMode.SingleTop, Exported = true), IntentFilter(new[] { "elmetro.FilterOrders" }, Categories = new[] { "android.intent.category.DEFAULT" })]
		protected class FilterOrdersActivity : ElmetroActivityEx
		{
			Android.Widget.Button applyButton;
			Android.Widget.Button resetButton;
			Android.Widget.Button shipViaBtn;
			Android.Widget.Button shipDateFromBtn;
			Android.Widget.Button shipDateToBtn;

			ShipVia shipVia;
			DateTime shipDateFrom = DateTime.MinValue;
			DateTime shipDateTo = DateTime.MaxValue;

			protected override void OnCreate(Android.OS.Bundle savedInstanceState)
			{
				base.OnCreate(savedInstanceState);

				SetContentView(Resource.Layout.FilterOrders);
				RequestedOrientation = Android.Content.PM.ScreenOrientation.Portrait;

				applyButton = FindViewById<Android.Widget.Button>(Resource.Id.applyButton);
				resetButton = FindViewById<Android.Widget.Button>(Resource.Id.resetButton);

				shipViaBtn = FindViewById<Android.Widget.Button>(Resource.Id.shipViaBtn);
				shipDateFromBtn = FindViewById<Android.Widget.Button>(Resource.Id.shipDateFromBtn);
				shipDateToBtn = FindViewById<Android.Widget.Button>(Resource.Id.shipDateToBtn);

				// The warehouse section of the shared layout is hidden, since this screen filters
				// only by ship via and dates.
				var warehouses = FindViewById<Android.Widget.LinearLayout>(Resource.Id.warehouses);
				warehouses.Visibility = ViewStates.Gone;

				shipVia = ShipVia.Find(Intent.GetIntExtra("ShipViaId", 0));
				// A missing DateFrom extra gives 0 ticks, which equals DateTime.MinValue and so
				// shows as no lower bound.
				shipDateFrom = new DateTime(Intent.GetLongExtra("DateFrom", 0));
				shipDateTo = new DateTime(Intent.GetLongExtra("DateTo", 0));

				RefreshUI();

				applyButton.Click += ApplyButton_Click;
				resetButton.Click += ResetButton_Click;
				shipViaBtn.Click += ShipviaButton_Click;
				shipDateFromBtn.Click += ShipDateFromBtn_Click;
				shipDateToBtn.Click += ShipDateToBtn_Click;
			}

			private void ShipDateToBtn_Click(object sender, EventArgs e)
			{
				// The picked date arrives as the sender of DateSet and replaces the upper bound at
				// once; it reaches the caller only if Apply is pressed.
				var dialogFragment = new DatePickerDialogFragmentEX(this, shipDateTo);
				dialogFragment.DateSet += delegate (object sender1, EventArgs e1) {
					DateTime date = (DateTime)sender1;
					shipDateTo = date;
					shipDateToBtn.Text = date.ToShortDateString();
				};

				dialogFragment.Show(FragmentManager, null);
			}

			private void ShipDateFromBtn_Click(object sender, EventArgs e)
			{
				var dialogFragment = new DatePickerDialogFragmentEX(this, shipDateFrom);
				dialogFragment.DateSet += delegate (object sender1, EventArgs e1) {
					DateTime date = (DateTime)sender1;
					shipDateFrom = date;
					shipDateFromBtn.Text = date.ToShortDateString();
				};

				dialogFragment.Show(FragmentManager, null);
			}

			// Open bounds show as blank buttons, and no ship via shows as 'Any'.
			private void RefreshUI()
			{
				shipViaBtn.Text = shipVia != null ? shipVia.Name : "Any";
				shipDateFromBtn.Text = shipDateFrom != DateTime.MinValue ? shipDateFrom.ToShortDateString() : "";
				shipDateToBtn.Text = shipDateTo != DateTime.MaxValue ? shipDateTo.ToShortDateString() : "";
			}

			// Clears to open bounds; the caller sees this only after Apply.
			private void ResetButton_Click(object sender, EventArgs e)
			{
				shipDateFrom = DateTime.MinValue;
				shipDateTo = DateTime.MaxValue;
				shipVia = null;

				RefreshUI();
			}

			private void ApplyButton_Click(object sender, EventArgs e)
			{
				var intent = new Intent();
				// 0 is sent when no ship via is chosen, and dates travel as tick counts, matching
				// how the caller reads them.
				intent.PutExtra("ShipViaId", shipVia != null ? shipVia.Id : 0);
				intent.PutExtra("DateFrom", shipDateFrom.Ticks);
				intent.PutExtra("DateTo", shipDateTo.Ticks);

				SetResult(Android.App.Result.Ok, intent);
				Finish();
			}


			private void ShipviaButton_Click(object sender, EventArgs e)
			{
				var intent = new Intent(this, typeof(ShipViaListActivity));
				// Request code 123 is handled by this class's own OnActivityResult, apart from the
				// parent's use of the same code.
				StartActivityForResult(intent, 123);
			}

			protected override void OnActivityResult(int requestCode, [GeneratedEnum] Android.App.Result resultCode, Intent data)
			{
				if (requestCode == 123 && (int)resultCode == -1)
				{
					shipVia = ShipVia.Find(data.GetIntExtra("ShipViaId", 0));
					shipViaBtn.Text = shipVia.Name;
				}
			}

			// Back returns Canceled so the caller keeps its filter; every key is reported as
			// handled.
			public override bool OnKeyDown([GeneratedEnum] Android.Views.Keycode keyCode, KeyEvent e)
			{
				if (keyCode == Keycode.Back)
				{
					var intent = new Intent();
					SetResult(Android.App.Result.Canceled, intent);
					Finish();
				}

				return true;
			}

			protected override void OnDestroy()
			{
				base.OnDestroy();

				GC.Collect();
			}

			// Single-choice picker over ShipVia.List with a name search. Done returns the chosen
			// ShipViaId with Result.Ok, and Back returns Canceled.
			[Activity(Label = "Select Ship Via", ConfigurationChanges = Android.Content.PM.ConfigChanges.Locale | Android.Content.PM.ConfigChanges.Orientation | Android.Content.PM.ConfigChanges.ScreenSize
				, MainLauncher = false, ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait, LaunchMode = Android.Content.PM.LaunchMode.SingleTop, Exported = true), IntentFilter(new[] { "elmetro.ShipViaList" }, Categories = new[] { "android.intent.category.DEFAULT" })]
			protected class ShipViaListActivity : ElmetroActivityEx
			{
				Android.Widget.Button doneButton;
				Android.Widget.ListView listview;
				Android.Widget.SearchView searchView;

				List<T> list;
				ListAdapter adapter;

				protected override void OnCreate(Android.OS.Bundle savedInstanceState)
				{
					base.OnCreate(savedInstanceState);

					SetContentView(Resource.Layout.ShipViaLayout);
					RequestedOrientation = Android.Content.PM.ScreenOrientation.Portrait;

					// Each ShipVia is wrapped in a T so that each entry can keep its own selection
					// flag.
					list = new List<T>();
					list.AddRange(ShipVia.List.Select(x => new T { ShipVia = x }));

					doneButton = FindViewById<Android.Widget.Button>(Resource.Id.doneButton);
					doneButton.Click += DoneButton_Click;

					listview = FindViewById<Android.Widget.ListView>(Resource.Id.listview);
					adapter = new ListAdapter(this, list);
					listview.Adapter = adapter;

					searchView = FindViewById<Android.Widget.SearchView>(Resource.Id.searchView);
					searchView.SetQueryHint("Search Ship Via");
					searchView.SetIconifiedByDefault(true);
					searchView.QueryTextChange += SearchBar_QueryTextChange;
				}



				// The entry selected most recently; Select clears its flag before setting a new
				// one, so at most one entry is marked selected.
				T lastSelected;

				void DoneButton_Click(object sender, EventArgs e)
				{
					// Takes the first selected entry from the full list, so a selection hidden by
					// the current search still counts.
					var selecteditem = list.FirstOrDefault(x => x.Selected);
					if (selecteditem == null)
					{
						this.DisplayDialog(GetString(Resource.String.attention), "Please select a ship via before continue");

						return;
					}

					var intent = new Intent();
					intent.PutExtra("ShipViaId", selecteditem.ShipVia.Id);


					SetResult(Android.App.Result.Ok, intent);
					Finish();
				}

				void SearchBar_QueryTextChange(object sender, SearchView.QueryTextChangeEventArgs e)
				{
					// Matches by case-insensitive substring against the full list each time, so
					// deleting text widens the results again.
					adapter.sites = list.Where(x => x.ShipVia.Name.ToLowerInvariant().Contains(e.NewText.ToLowerInvariant())).ToList();
					listview.Adapter = adapter;
					adapter.NotifyDataSetChanged();
				}

				public override bool OnKeyDown([GeneratedEnum] Android.Views.Keycode keyCode, KeyEvent e)
				{
					if (keyCode == Keycode.Back)
					{
						var intent = new Intent();
						SetResult(Android.App.Result.Canceled, intent);
						Finish();
					}
					return true;
				}

				// Moves the single selection to t and then shows the full list again, so picking
				// an item also clears the visible search results.
				protected void Select(T t)
				{
					if (lastSelected != null)
						lastSelected.Selected = false;
					t.Selected = true;

					lastSelected = t;
					adapter.sites = list;
					adapter.NotifyDataSetChanged();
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



				// Selection wrapper around a ShipVia; it derives from Java.Lang.Object so it can
				// be stored in a view Tag and returned by GetItem.
				protected class T : Java.Lang.Object
				{
					public ShipVia ShipVia { get; set; }
					public bool Selected { get; set; }
				}

				private class ListAdapter : BaseAdapter
				{
					ShipViaListActivity activity;
					public List<T> sites;

					public ListAdapter(ShipViaListActivity context, List<T> sites)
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

					/// <summary>
					/// Row ids are ShipVia ids rather than positions.
					/// </summary>
					public override long GetItemId(int position)
					{
						return sites[position].ShipVia.Id;
					}

					public override Android.Views.View GetView(int position, Android.Views.View convertView, Android.Views.ViewGroup parent)
					{
						var firstTime = convertView == null;

						var view = convertView ?? activity.LayoutInflater.Inflate(
								Resource.Layout.ShipViaRowLayout, parent, false);

						var p = sites[position];
						var selectBtn = view.FindViewById<Android.Widget.RadioButton>(Resource.Id.selectBtn);
						selectBtn.Text = p.ShipVia.Name;
						selectBtn.Checked = p.Selected;
						// The tag holds the wrapper itself, so the click handler selects the entry
						// without needing its position in the possibly filtered sites list.
						selectBtn.Tag = p;

						if (firstTime)
						{
							selectBtn.Click += View_Click;
						}

						return view;
					}

					private void View_Click(object sender, EventArgs e)
					{
						var v = sender as Android.Widget.RadioButton;
						activity.Select(v.Tag as T);
					}
				}
			}
		}
	}
}
