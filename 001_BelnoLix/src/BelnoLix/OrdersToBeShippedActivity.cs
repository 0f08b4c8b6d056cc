/*
 * Shows transfer-order packs and lets the user filter, search, select and complete them. Refresh
 * loads the data on a background thread through DataAccessEx.GetTransferOrders. RefreshUI then
 * reads ShipOrder.List into Header rows and keeps earlier selections by PackId. The filter values
 * (ship via id and the ship-date range) are edited in the nested FilterOrdersActivity and come
 * back through OnActivityResult. They are also kept in a saved ActivityState, so they are restored
 * when this activity is created again. FilterOrdersActivity in turn gets its ship via from the
 * nested ShipViaListActivity through its own activity result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Text;
using Android.Views;
using Android.Widget;
using DrameTia;

namespace BelnoLix
{
	/// <summary>
	/// Orientation, screen-size and locale changes are declared as handled here, so Android does
	/// not recreate the activity on rotation. The fields below keep their values across those
	/// changes.
	/// </summary>
	[Activity(Label = "Transfer Orders", MainLauncher = false, LaunchMode = Android.Content.PM.LaunchMode.SingleTop, ConfigurationChanges = Android.Content.PM.ConfigChanges.Locale | Android.Content.PM.ConfigChanges.Orientation | Android.Content.PM.ConfigChanges.ScreenSize,
		ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait, Exported = true), IntentFilter (new[] { "elmetro.TransferOrders" }, Categories = new[] { "android.intent.category.DEFAULT" })]
	public class TransferOrdersActivity : ElmetroActivityEx
	{
		// The ordinal values must match the item positions in the search-by dialog (0 is "Pack
		// Number", 1 is "Order"), because that dialog casts between int and this enum.
		enum SearchBy
		{
			PackNumber,
			SalesOrder
		}

		// Always stored in lowercase by SearchBar_QueryTextChange. An empty string means no text
		// filter is applied.
		string searchCriteria = "";
		// MinValue and MaxValue act as "no bound" markers, and the filter screen shows an empty
		// date for them.
		DateTime shipDateFrom = DateTime.MinValue;
		DateTime shipDateTo = DateTime.MaxValue;
		string refNumber = "";

		TextView shipment;
		Button refreshButton;
		Button completeButton;
		Button filterButton;
		SearchView searchView;
		Button searchByButton;
		ListView listView;

		SearchBy searchBy;

		// Zero is what GetIntExtra returns when an extra is absent. These values are passed
		// unchanged to GetTransferOrders.
		int shipViaId = 0;
		int shipmentId = 0;
		int clientId = 0;
		int salesOrderId = 0;

		// The full, unfiltered set of rows. Selection toggles and the completion list always use
		// this list, not the search-filtered list held by the adapter.
		List<Header> packs = new List<Header>();

		PackAdapter adapter;

		// Intent extras are read first and then replaced by any saved state for this activity
		// type, so a stored state wins over the launching intent. Data is not loaded here, because
		// OnResume triggers the load.
		protected override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);

			InitializeActivity();

			shipmentId = Intent.GetIntExtra("ShipmentId", 0);
			clientId = Intent.GetIntExtra("ClientId", 0);
			salesOrderId = Intent.GetIntExtra("OrderIdIntent", 0);
			refNumber = Intent.GetStringExtra("RefNumber");

			// The keys and formats must match what OnResume and OnActivityResult write: every
			// value is a string, and dates are stored as tick counts.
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
			}

			shipment.Text = "";
		}

		// Must run before anything touches the view fields. OnCreate uses shipment right after
		// this call.
		void InitializeActivity()
		{
			SetContentView(Resource.Layout.ordersToBeShipped);

			RequestedOrientation = Android.Content.PM.ScreenOrientation.Portrait;

			shipment = FindViewById<TextView>(Resource.Id.textView1);
			refreshButton = FindViewById<Button>(Resource.Id.getButton);
			completeButton = FindViewById<Button>(Resource.Id.completeButton);
			filterButton = FindViewById<Button>(Resource.Id.filterButton);
			searchView = FindViewById<SearchView>(Resource.Id.searchView);
			searchByButton = FindViewById<Button> (Resource.Id.searchByButton);

			listView = FindViewById<ListView>(Resource.Id.listView);

			refreshButton.Click += RefreshButton_Click;
			searchByButton.Click += SearchByButton_Click;
			filterButton.Click += FilterButton_Click;

			searchView.SetIconifiedByDefault(true);
			searchView.QueryTextChange += SearchBar_QueryTextChange;

			completeButton.Click += CompleteButton_Click;
		}

		// Sends the current filter, with dates as ticks. The edited values come back in
		// OnActivityResult under request code 123.
		void FilterButton_Click(object sender, EventArgs e)
		{
			var i = new Intent(this, typeof(FilterOrdersActivity));
			i.PutExtra("ShipViaId", shipViaId);
			i.PutExtra("DateFrom", shipDateFrom.Ticks);
			i.PutExtra("DateTo", shipDateTo.Ticks);
			StartActivityForResult(i, 123);
		}

		void RefreshButton_Click(object sender, EventArgs e)
		{
			Refresh();
		}

		// The fetch returns nothing, and RefreshUI reads ShipOrder.List afterwards. The UI work
		// sits in finally and runs through RunOnUiThread, so the progress dialog is dismissed on
		// both success and failure. LoadNextActivity runs only after a successful load.
		public void Refresh()
		{
			var pd = ProgressDialog.Show(this, "", "Loading", true);
			ThreadPool.QueueUserWorkItem((state) => 
				{
					bool error = false;

					try
					{
						DataAccessEx.GetTransferOrders(shipViaId, shipDateFrom, shipDateTo, shipmentId, clientId, salesOrderId);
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
								pd.Dismiss();

								if (error)
									this.DisplayDialog(GetString(Resource.String.error), "Error getting orders to be shipped");
								else
								{
									RefreshUI();

									LoadNextActivity();
								}
							});
					}
				});
		}

		// Rebuilds packs ordered by ShippedDate and keeps a row selected if a row with the same
		// PackId was selected before. For example, if pack 7 was ticked and is still returned, it
		// stays ticked; packs no longer returned drop out. A new adapter is created each time, so
		// any expanded details collapse.
		void RefreshUI()
		{
			packs = ShipOrder.List.OrderBy(x => x.ShippedDate).Select(x => new Header() { Order = x, Selected = packs.Any(p => p.Selected && p.Order.PackId == x.PackId) }).ToList();

			// Where builds a new list, so filtering never changes packs. The Header objects are
			// shared, so toggling a selection in packs also shows in the filtered rows.
			var list = packs;

			if (!String.IsNullOrEmpty(searchCriteria))
			{
				if (searchBy == SearchBy.PackNumber)
				{
					// The search text is already lowercase, so lowering the field makes the match
					// case-insensitive. For example, "ab12" matches a reference of "XAB123".
					list = list.Where(x => x.Order.RefNumber.ToLower().Contains(searchCriteria)).ToList();
				}
				else if (searchBy == SearchBy.SalesOrder)
				{
					list = list.Where(x => x.Order.SalesOrders.ToLower().Contains(searchCriteria)).ToList();
				}
			}

			adapter = new PackAdapter(this, list);
			listView.Adapter = adapter;
		}

		// Finds the row by PackId instead of by position, because adapter positions refer to the
		// filtered list. An unknown id toggles nothing, but the list is still redrawn.
		void Select(int id)
		{
			var hdr = packs.FirstOrDefault(x => x.Order.PackId == id);
			if (hdr != null)
				hdr.Selected = !hdr.Selected;

			adapter.NotifyDataSetChanged();
		}

		// A state is created only when none exists yet; later filter changes are written by
		// OnActivityResult. Every resume reloads the data from the server.
		protected override void OnResume()
		{
			base.OnResume();

			if (loguedOut)
				return;

			try
			{
				var state = ActivityState.GetState(GetType().FullName);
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
					ActivityState.AddState(state);
				}
			}
			catch (Exception e)
			{
				Logger.CreateLog(e);
			}

			// Runs even if saving the state failed, because the exception above is only logged.
			RefreshButton_Click(null, null);
		}

		// Returns true for every key, so all keys are consumed. Back goes to
		// ItemReceiptTypeActivity instead of finishing this activity.
		public override bool OnKeyDown(Keycode keyCode, KeyEvent e)
		{
			if (keyCode == Keycode.Back)
				GoBack();

			return true;
		}

		void GoBack()
		{
			var type = typeof(ItemReceiptTypeActivity);

			Intent intent = new Intent(this, type);

			// Saved states are dropped up to the target type, and ClearTop closes the activities
			// above it, so no screen in between is restored later.
			ActivityState.RemoveStatesUntilGetType(type.FullName);

			intent.AddFlags(ActivityFlags.ClearTop);
			this.StartActivity(intent);
		}

		// Only an Ok result for request 123 changes anything; a Canceled result from Back leaves
		// the filter unchanged. A missing date extra gives new DateTime(0), which equals
		// DateTime.MinValue, meaning no lower bound.
		protected override void OnActivityResult(int requestCode, Result resultCode, Intent data)
		{
			if (requestCode == 123 && resultCode == Result.Ok)
			{
				shipViaId = data.GetIntExtra("ShipViaId", 0);
				shipDateFrom = new DateTime(data.GetLongExtra("DateFrom", 0));
				shipDateTo = new DateTime(data.GetLongExtra("DateTo", 0));

				var state = ActivityState.GetState(GetType().FullName);
				if (state != null)
				{
					state.State["ShipViaId"] = shipViaId.ToString();
					state.State["DateFrom"] = shipDateFrom.Ticks.ToString();
					state.State["DateTo"] = shipDateTo.Ticks.ToString();
					// Persisting here makes a later OnCreate restore the new filter instead of the
					// one first stored in OnResume.
					ActivityState.Save();
				}

				RefreshButton_Click(null, null);
			}
		}

		// Filters only the rows already loaded, on every keystroke, without fetching again.
		void SearchBar_QueryTextChange(object sender, SearchView.QueryTextChangeEventArgs e)
		{
			searchCriteria = e.NewText.ToLowerInvariant();
			RefreshUI();
		}

		void SearchByButton_Click(object sender, EventArgs e)
		{
			var builder = new AlertDialog.Builder(this);
			builder.SetTitle("Search By");

			// This local holds the pending choice. It is copied to searchBy only on OK, so Cancel
			// keeps the old mode.
			var selectedPosition = (int)searchBy;

			var list = new List<string>();
			list.Add("Pack Number");
			list.Add("Order");

			builder.SetSingleChoiceItems(list.ToArray(), selectedPosition, (a, i) =>
				{
					selectedPosition = i.Which;
				});

			builder.SetCancelable(false);

			builder.SetPositiveButton(GetString(Resource.String.ok), delegate
				{
					searchBy = (SearchBy)selectedPosition;
					// Applies the current search text again under the new mode.
					RefreshUI();
				});
			builder.SetNegativeButton(GetString(Resource.String.cancel), delegate
				{

				});

			var dlg = builder.Create();
			dlg.Show();
		}

		// The selected PackIds are joined with '|', so packs 12 and 45 give "12|45". Completing
		// and reloading run in one background task, so a failure in either shows the same error.
		void CompleteButton_Click(object sender, EventArgs e)
		{
			var selected = packs.Where(x => x.Selected).ToList();

			if (selected.Count < 1)
			{
				this.DisplayDialog(GetString(Resource.String.generalerrortitle), "Please select at least one pack to complete");
				return;
			}

			string selectedStr = "";

			foreach (var item in selected)
			{
				if (!String.IsNullOrEmpty(selectedStr))
					selectedStr += "|";

				selectedStr += item.Order.PackId.ToString();
			}

			var pd = ProgressDialog.Show(this, "", "Loading", true);
			ThreadPool.QueueUserWorkItem((state) => 
				{
					bool error = false;

					try
					{
						DataAccessEx.CompleteTransferOrders(selectedStr);
						DataAccessEx.GetTransferOrders(shipViaId, shipDateFrom, shipDateTo, shipmentId, clientId, salesOrderId);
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
								pd.Dismiss();

								if (error)
									this.DisplayDialog(GetString(Resource.String.error), "Error completing Orders");
								else
								{
									RefreshUI();
									// Checks the unfiltered packs, so the screen goes back only
									// when the server returns no packs at all, not when a search
									// merely hides every row.
									if (packs.Count == 0)
										GoBack();
								}
							});
					}
				});
		}

		// Derives from Java.Lang.Object so an adapter's GetItem can return it.
		class Header : Java.Lang.Object
		{
			public ShipOrder Order { get; set; }

			public bool Selected { get; set; }
		}

		// Keeps one details adapter and one expanded flag for each row, indexed by position in the
		// list it was built with.
		class PackAdapter : BaseAdapter
		{
			TransferOrdersActivity activity;
			List<Header> list;

			List<PackDetailsAdapter> adapters = new List<PackDetailsAdapter>();
			List<bool> open = new List<bool>();

			public PackAdapter(TransferOrdersActivity context, List<Header> list)
			{
				activity = context;
				this.list = list;

				foreach (var item in list)
				{
					adapters.Add(new PackDetailsAdapter(context, item.Order.Details));
					open.Add(false);
				}
			}

			public override int Count
			{
				get
				{
					return list.Count;
				}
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
				// Rows are recycled, so handlers are attached only when a view is first inflated.
				// The Tag values are reset on every call, so a reused row's handlers act on its
				// current position.
				var firstTime = convertView == null;

				var view = (convertView ?? activity.LayoutInflater.Inflate(Resource.Layout.packRow, parent, false));

				var item = this.list[position];

				var checkbox = view.FindViewById<CheckBox>(Resource.Id.row_checkbox);
				var packNumber = view.FindViewById<TextView>(Resource.Id.textView1);
				var orderNumber = view.FindViewById<TextView>(Resource.Id.textView2);
				var shipmentNumber = view.FindViewById<TextView>(Resource.Id.textView3);
				var shipViaInfo = view.FindViewById<TextView>(Resource.Id.textView4);
				var shippedDate = view.FindViewById<TextView>(Resource.Id.textView5);

				var clickeableLayout = view.FindViewById<LinearLayout>(Resource.Id.clickeableLayout);
				var clickLabel = view.FindViewById<TextView>(Resource.Id.clickLabel);
				var list = view.FindViewById<NonScrollListView>(Resource.Id.listView);

				checkbox.Checked = item.Selected;
				packNumber.Text = "Pack #: " + item.Order.RefNumber;
				orderNumber.Text = "Orders #: " + item.Order.SalesOrders;

				shipmentNumber.Visibility = String.IsNullOrEmpty(item.Order.ShipmentNumber) ? ViewStates.Gone : ViewStates.Visible;
				shipmentNumber.Text = "Shipment #: " + item.Order.ShipmentNumber;

				// With this configuration flag set, the shipment line is labelled as a job number
				// instead.
				if (Config.BrarenoCustomization)
					shipmentNumber.Text = "Job #: " + item.Order.ShipmentNumber;

				shipViaInfo.Text = item.Order.ShipVia != null ? "Ship Via: " + item.Order.ShipVia.Name : "";
				// A MinValue shipped date is treated as "not shipped" and shows as blank.
				shippedDate.Text = item.Order.ShippedDate != DateTime.MinValue ? "Shipped Date: " + item.Order.ShippedDate.ToShortDateString() : "";

				var lay = view.FindViewById<LinearLayout>(Resource.Id.linearLayout);

				// Each row reuses its own details adapter, which is shown only while the row is
				// expanded.
				list.Adapter = adapters[position];

				if (!open[position])
				{
					clickLabel.Text = "Show Details";
					list.Visibility = ViewStates.Gone;
				}
				else
				{
					clickLabel.Text = "Hide Details";
					list.Visibility = ViewStates.Visible;
				}

				clickeableLayout.Tag = position;
				checkbox.Tag = position;
				lay.Tag = item.Order;

				if (firstTime)
				{
					clickeableLayout.Click += ClickeableLayout_Click;
					checkbox.Click += CheckBox_Click;
					lay.Click += PackDescription_Click;
				}

				return view;
			}

			/// <summary>
			/// Opens the pack's detail screen, passing its PackId. The ShipOrder comes from the
			/// layout's Tag.
			/// </summary>
			void PackDescription_Click(object sender, EventArgs e)
			{
				var v = sender as View;

				var ord = v.Tag as ShipOrder;

				var i = new Intent(activity, typeof(TransferOrderActivity));
				i.PutExtra("PackId", ord.PackId);
				activity.StartActivity(i); 
			}

			void CheckBox_Click(object sender, EventArgs e)
			{
				// The position indexes the filtered list; it is converted to a PackId so the
				// activity can toggle the matching row in packs.
				var v = (int)((sender as CheckBox).Tag);

				activity.Select(list[v].Order.PackId);
			}

			void ClickeableLayout_Click(object sender, EventArgs e)
			{
				// Flips only the view state and redraws; selection is not affected.
				var v = (int)((sender as LinearLayout).Tag);

				open[v] = !open[v];

				NotifyDataSetChanged();
			}

			/// <summary>
			/// Read-only rows for a pack's detail lines, with no click handlers. A missing UoM
			/// shows as blank.
			/// </summary>
			class PackDetailsAdapter : BaseAdapter
			{
				List<ShipOrderDetail> list;
				TransferOrdersActivity context;

				public PackDetailsAdapter(TransferOrdersActivity context, List<ShipOrderDetail> list)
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

					var view = convertView ?? context.LayoutInflater.Inflate(Resource.Layout.pack_detail_row, parent, false);

					var item = list[position];

					var client = view.FindViewById<TextView>(Resource.Id.clickLabel);
					client.Text = item.ClientName;

					var salesOrder = view.FindViewById<TextView>(Resource.Id.textView8);
					salesOrder.Text = "Order #: " + item.SalesOrder;

					var product = view.FindViewById<TextView>(Resource.Id.textView5);
					product.Text = item.Product.Name;

					var qty = view.FindViewById<TextView>(Resource.Id.textView6);
					qty.Text = "Qty: " + item.Qty.ToString();

					var uoM = view.FindViewById<TextView>(Resource.Id.textView7);
					uoM.Text = item.UoM != null ? "UoM: " + item.UoM.Name : "";

					var param = view.FindViewById<TextView>(Resource.Id.textView3);
					param.Text = item.ParameterValuesToString();

					return view;
				}
			}
		}

		// Edits copies of the filter values and returns them only on Apply. Back returns Canceled.
		[Activity(Label = "Filter Orders", MainLauncher = false, LaunchMode = Android.Content.PM.LaunchMode.SingleTop, ConfigurationChanges = Android.Content.PM.ConfigChanges.Locale | Android.Content.PM.ConfigChanges.Orientation | Android.Content.PM.ConfigChanges.ScreenSize,
			ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait, Exported = true), IntentFilter (new[] { "elmetro.FilterOrders" }, Categories = new[] { "android.intent.category.DEFAULT" })]
		protected class FilterOrdersActivity : ElmetroActivityEx
		{
			DateTime shipDateFrom = DateTime.MinValue;
			DateTime shipDateTo = DateTime.MaxValue;

			Button applyButton;
			Button resetButton;

			Button shipViaBtn;
			Button shipDateFromBtn;
			Button shipDateToBtn;

			ShipVia shipVia;

			protected override void OnCreate(Bundle savedInstanceState)
			{
				base.OnCreate(savedInstanceState);

				SetContentView(Resource.Layout.FilterOrders);

				RequestedOrientation = Android.Content.PM.ScreenOrientation.Portrait;

				applyButton = FindViewById<Button>(Resource.Id.buttonApply);
				resetButton = FindViewById<Button>(Resource.Id.buttonReset);

				shipViaBtn = FindViewById<Button>(Resource.Id.buttonShipVia);
				shipDateFromBtn = FindViewById<Button>(Resource.Id.buttonDateFrom);
				shipDateToBtn = FindViewById<Button>(Resource.Id.buttonDateTo);

				var layShipVia = FindViewById<LinearLayout>(Resource.Id.linearLayout1);
				// This layout is always hidden.
				layShipVia.Visibility = ViewStates.Gone;

				// When ShipVia.Find returns null, RefreshUI shows "Any".
				shipVia = ShipVia.Find(Intent.GetIntExtra("ShipViaId", 0));
				shipDateFrom = new DateTime(Intent.GetLongExtra("DateFrom", 0));
				shipDateTo = new DateTime(Intent.GetLongExtra("DateTo", 0));
				RefreshUI();

				applyButton.Click += ApplyButton_Click;
				resetButton.Click += ResetButton_Click;
				shipViaBtn.Click += ShipviaButton_Click;
				shipDateFromBtn.Click += ShipDateFromBtn_Click;
				shipDateToBtn.Click += ShipDateToBtn_Click;
			}

			// The DateSet event delivers the chosen date as sender. The field and the button text
			// change at once, but the parent sees the value only after Apply.
			void ShipDateToBtn_Click(object sender, EventArgs e)
			{
				var diag = new DatePickerDialogFragmentEX(this, shipDateTo);

				diag.DateSet += ((sender1, e1) =>
					{
						var date = (DateTime)sender1;
						shipDateTo = date;
						shipDateToBtn.Text = date.ToShortDateString();
					});

				diag.Show(FragmentManager, null);
			}

			void ShipDateFromBtn_Click(object sender, EventArgs e)
			{
				var diag = new DatePickerDialogFragmentEX(this, shipDateFrom);

				diag.DateSet += ((sender1, e1) =>
					{
						var date = (DateTime)sender1;
						shipDateFrom = date;
						shipDateFromBtn.Text = date.ToShortDateString();
					});

				diag.Show(FragmentManager, null);
			}

			// The MinValue and MaxValue markers show as empty text, and a null ship via shows as
			// "Any".
			void RefreshUI()
			{
				shipViaBtn.Text = shipVia != null ? shipVia.Name : "Any";

				shipDateFromBtn.Text = shipDateFrom != DateTime.MinValue ? shipDateFrom.ToShortDateString() : "";
				shipDateToBtn.Text = shipDateTo != DateTime.MaxValue ? shipDateTo.ToShortDateString() : "";
			}

			// Restores the "no filter" markers on screen only; nothing is returned until Apply.
			void ResetButton_Click(object sender, EventArgs e)
			{
				shipDateFrom = DateTime.MinValue;
				shipDateTo = DateTime.MaxValue;
				shipVia = null;
				RefreshUI();
			}

			void ApplyButton_Click(object sender, EventArgs e)
			{
				var i = new Intent();
				// Sends 0 when no ship via is chosen, which matches the parent's default.
				i.PutExtra("ShipViaId", shipVia != null ? shipVia.Id : 0);
				i.PutExtra("DateFrom", shipDateFrom.Ticks);
				i.PutExtra("DateTo", shipDateTo.Ticks);

				SetResult(Result.Ok, i);

				Finish();
			}

			void ShipviaButton_Click(object sender, EventArgs e)
			{
				var intent = new Intent(this, typeof(ShipViaListActivity));
				// This request code belongs to this activity's own results and is separate from
				// the parent's 123.
				StartActivityForResult(intent, 123);
			}

			protected override void OnActivityResult(int requestCode, Result resultCode, Intent data)
			{
				if (requestCode == 123 && resultCode == Result.Ok)
				{
					shipVia = ShipVia.Find(data.GetIntExtra("ShipViaId", 0));
					shipViaBtn.Text = shipVia.Name;
				}
			}

			// Back sends Canceled, which the parent ignores, so the previous filter stays in
			// effect.
			public override bool OnKeyDown(Keycode keyCode, KeyEvent e)
			{
				if (keyCode == Keycode.Back)
				{
					Intent i = new Intent();

					SetResult(Result.Canceled, i);
					Finish();
				}

				return true;
			}

			protected override void OnDestroy()
			{
				base.OnDestroy();
				GC.Collect();
			}

			[Activity(Label = "Select Ship Via", MainLauncher = false, LaunchMode = Android.Content.PM.LaunchMode.SingleTop, ConfigurationChanges = Android.Content.PM.ConfigChanges.Locale | Android.Content.PM.ConfigChanges.Orientation | Android.Content.PM.ConfigChanges.ScreenSize,
				ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait, Exported = true), IntentFilter (new[] { "elmetro.ShipViaList" }, Categories = new[] { "android.intent.category.DEFAULT" })]
			protected class ShipViaListActivity : ElmetroActivityEx
			{
				Button doneButton;
				ListView listview;
				SearchView searchView;

				// Wraps a ShipVia with a selection flag. The same instances appear in both the
				// full list and any filtered list.
				protected class T : Java.Lang.Object
				{
					public ShipVia ShipVia { get; set; }

					public bool Selected { get; set; }
				}

				List<T> list;

				ListAdapter adapter;
				// Remembers the current choice so Select can clear it, keeping at most one item
				// marked Selected.
				T lastSelected;

				protected override void OnCreate(Bundle savedInstanceState)
				{
					base.OnCreate(savedInstanceState);

					SetContentView(Resource.Layout.loadSiteList);

					RequestedOrientation = Android.Content.PM.ScreenOrientation.Portrait;

					list = new List<T>();
					list.AddRange(ShipVia.List.Select(x => new T() { ShipVia = x }));

					doneButton = FindViewById<Button>(Resource.Id.button2);
					doneButton.Click += DoneButton_Click;

					listview = FindViewById<ListView>(Resource.Id.listView1);
					adapter = new ListAdapter(this, list);
					listview.Adapter = adapter;

					searchView = FindViewById<SearchView>(Resource.Id.searchview);
					searchView.SetQueryHint("Search Ship Via");
					searchView.SetIconifiedByDefault(true);
					searchView.QueryTextChange += SearchBar_QueryTextChange;
				}

				// Uses the first Selected item; with none selected it shows a message and stays
				// open.
				void DoneButton_Click(object sender, EventArgs e)
				{
					var selected = list.FirstOrDefault(x => x.Selected);

					if (selected == null)
					{
						this.DisplayDialog(GetString(Resource.String.generalerrortitle), "Please select a ship via before continue");
						return;
					}

					var i = new Intent();
					i.PutExtra("ShipViaId", selected.ShipVia.Id);

					SetResult(Result.Ok, i);

					Finish();
				}

				void SearchBar_QueryTextChange(object sender, SearchView.QueryTextChangeEventArgs e)
				{
					// Replaces only the adapter's view of the data; list stays whole, so a
					// selection survives filtering.
					adapter.sites = list.Where(x => x.ShipVia.Name.ToLowerInvariant().Contains(e.NewText.ToLowerInvariant())).ToList();
					listview.Adapter = adapter;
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

					return true;
				}

				// Clears the previous choice, then marks this one. Setting sites back to the full
				// list makes every ship via visible again after a pick, even if search text
				// remains.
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

				class ListAdapter : BaseAdapter
				{
					ShipViaListActivity activity;

					/// <summary>
					/// Public so the activity can swap in a filtered or full list before notifying.
					/// </summary>
					public List<T> sites;

					public ListAdapter(ShipViaListActivity context, List<T> sites)
					{
						activity = context;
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
						// Uses the ShipVia Id as the row id instead of the position.
						return sites[position].ShipVia.Id;
					}

					public override View GetView(int position, View convertView, ViewGroup parent)
					{
						var firstTime = convertView == null;

						var view = (convertView ?? activity.LayoutInflater.Inflate(Resource.Layout.loadSiteRow, parent, false));
						var item = sites[position];

						var radioBtn = view.FindViewById<RadioButton>(Resource.Id.radioButton1);
						radioBtn.Text = item.ShipVia.Name;
						radioBtn.Checked = item.Selected;

						// The Tag carries the wrapped item, so the click handler on a recycled
						// button selects whatever item the row shows now.
						radioBtn.Tag = item;

						if (firstTime)
							radioBtn.Click += View_Click;

						return view;
					}

					void View_Click(object sender, EventArgs e)
					{
						var v = sender as RadioButton;
						activity.Select(v.Tag as ShipViaListActivity.T);
					}
				}
			}
		}
	}
}
