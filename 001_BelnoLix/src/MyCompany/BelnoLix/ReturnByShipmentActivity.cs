/*
 * Lists shipments that can be returned, lets the user narrow them by ship via and ship-date range
 * on a filter screen, and opens the pack-return screen for a tapped shipment. The main activity
 * downloads shipments on a thread-pool thread each time it resumes or receives an OK filter
 * result, then rebinds the list through a local, case-insensitive match on reference numbers.
 * Filter values go to the filter activity as intent extras (a ship-via id and date ticks) and come
 * back the same way under request code 123. They are also kept as strings in the ActivityState
 * entry keyed by the activity's full type name: InitializeActivity reads that entry, and OnResume
 * creates it when it is missing. The filter activity in turn starts a single-choice ship-via
 * picker, which returns its choice as a "ShipViaId" extra.
 */
using System;
using System.Collections.Generic;
using System.Linq;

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
	[Activity(Label = "Return By Shipment",
		MainLauncher = false, LaunchMode = LaunchMode.SingleTask,
		ConfigurationChanges = ConfigChanges.Orientation | ConfigChanges.ScreenSize | ConfigChanges.Keyboard | ConfigChanges.KeyboardHidden,
		ScreenOrientation = ScreenOrientation.Landscape, Exported = true)]
	[IntentFilter(new[] { "elmetro.ReturnByShipment" }, Categories = new[] { "android.intent.category.DEFAULT" })]
	public class ReturnByShipmentActivity : ElmetroActivityEx
	{
		#region Data
		Button refreshButton;
		SearchView searchView;
		Button filterButton;
		ListView listView;
		// Holds the search text already lower-cased; while it is empty, Filter returns the full
		// downloaded list.
		string searchCriteria = "";
		// A value of 0 is what the filter screen sends when no ship via is chosen.
		int shipViaId;
		// MinValue and MaxValue mark open ends of the date range; the filter screen shows empty
		// text for these bounds.
		DateTime shipDateFrom = DateTime.MinValue;
		DateTime shipDateTo = DateTime.MaxValue;
		// Holds the last successful download, which Filter reads without changing. It starts
		// empty, so a Refresh before any download shows no rows.
		List<ShipmentReturn> shipments = new List<ShipmentReturn>();
		#endregion

		#region Overriden Methods
		protected override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);

			if (Config.BrarenoCustomization)
			{
				SetTitle(Resource.String.titlesbrareno);
			}

			InitializeActivity();
		}

		private void InitializeActivity()
		{
			SetContentView(Resource.Layout.return_order_layout);

			// Setting this at run time replaces the landscape orientation declared in the Activity
			// attribute, so the screen is shown in portrait.
			RequestedOrientation = Android.Content.PM.ScreenOrientation.Portrait;

			refreshButton = FindViewById<Button>(Resource.Id.refreshButton);
			searchView = FindViewById<SearchView>(Resource.Id.searchEditText);
			filterButton = FindViewById<Button>(Resource.Id.applyButton);
			listView = FindViewById<ListView>(Resource.Id.listView);

			refreshButton.Click += RefreshButton_Click;
			filterButton.Click += FilterButton_Click;

			searchView.SetIconifiedByDefault(true);
			searchView.QueryTextChange += SearchBar_QueryTextChange;

			// If no entry exists yet, as on a first launch, the default filter values stay. Saved
			// values are strings holding an int and tick counts, so a stored "0" for DateFrom
			// becomes DateTime.MinValue.
			ActivityState state = ActivityState.GetState(GetType().FullName);
			if (state != null)
			{
				shipViaId = Convert.ToInt32(state.State["ShipViaId"]);
				shipDateFrom = new DateTime(Convert.ToInt64(state.State["DateFrom"]));
				shipDateTo = new DateTime(Convert.ToInt64(state.State["DateTo"]));
			}

			Intent.Dispose();
		}

		private void RefreshButton_Click(object sender, EventArgs e)
		{
			ProgressDialog progressDialog = ProgressDialog.Show(this, "", "Loading", true);

			// The download runs off the UI thread. If GetShipmentsForReturn throws, the assignment
			// never happens, so the previous shipments list stays and only the error dialog is
			// shown.
			var t = System.Threading.ThreadPool.QueueUserWorkItem(state =>
			{
				bool error = false;

				try
				{
					shipments = DataAccessEx.GetShipmentsForReturn(shipViaId, shipDateFrom, shipDateTo);
				}
				catch (Exception ex)
				{
					Logger.CreateLog(ex);
					error = true;
				}
				finally
				{
					// The finally block dismisses the progress dialog on both the success path and
					// the failure path. The UI thread is used because views may only be touched
					// there.
					RunOnUiThread(() =>
					{
						progressDialog.Dismiss();
						if (error)
						{
							this.DisplayDialog(GetString(Resource.String.error), "Error Downloading Orders");
						}
						else
							Refresh();
					});
				}
			});
		}

		// Builds a new adapter over a fresh Filter result instead of notifying the old one. It
		// runs after each download and on every search keystroke.
		private void Refresh()
		{
			var s = Filter();
			var adapter = new LinesAdapter(this, s);
			listView.Adapter = adapter;
		}

		// Returns the same shipments instance when there is no search text, otherwise a new list.
		// Both sides are lower-cased, so criteria "ab" matches RefNumber "XAB-12" through
		// "xab-12".
		List<ShipmentReturn> Filter()
		{
			var list = shipments;

			if (!string.IsNullOrEmpty(searchCriteria))
			{
				list = list.Where(x => x.RefNumber.ToLowerInvariant().Contains(searchCriteria)).ToList();
			}

			return list;
		}

		private void FilterButton_Click(object sender, EventArgs e)
		{
			// The current filter is sent along so the filter screen opens with it. Dates travel as
			// tick counts in long extras.
			var intent = new Intent(this, typeof(FilterOrdersActivity));
			intent.PutExtra("ShipViaId", shipViaId);
			intent.PutExtra("DateFrom", shipDateFrom.Ticks);
			intent.PutExtra("DateTo", shipDateTo.Ticks);
			// This request code must match the check in OnActivityResult, or the returned filter
			// is ignored.
			StartActivityForResult(intent, 123);
		}

		private void SearchBar_QueryTextChange(object sender, SearchView.QueryTextChangeEventArgs e)
		{
			// The text is lower-cased once here so that Filter can compare it against the
			// lower-cased reference numbers.
			searchCriteria = e.NewText.ToLowerInvariant();
			Refresh();
		}

		protected override void OnResume()
		{
			base.OnResume();

			// When the inherited loguedOut flag is set, no state entry is created and no download
			// starts.
			if (loguedOut)
				return;

			try
			{
				ActivityState state = ActivityState.GetState(GetType().FullName);
				// The entry is created only when it is missing, so values already stored there,
				// such as those written by OnActivityResult, are not overwritten.
				if (state == null)
				{
					state = new ActivityState();
					state.ActivityType = GetType().FullName;
					state.State["ShipViaId"] = shipViaId.ToString();
					state.State["DateFrom"] = shipDateFrom.Ticks.ToString();
					state.State["DateTo"] = shipDateTo.Ticks.ToString();
					ActivityState.AddState(state);
				}
			}
			catch (Exception ex)
			{
				Logger.CreateLog(ex);
			}
			// Every resume starts a fresh download, including a return from the pack-return
			// screen.
			RefreshButton_Click(null, null);

			LoadNextActivity();
		}

		protected override void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data)
		{
			// A Canceled result, which the filter screen sends on Back, leaves the current filter
			// and list untouched.
			if (requestCode == 123 && resultCode == Result.Ok)
			{
				shipViaId = data.GetIntExtra("ShipViaId", 0);
				// A missing extra defaults to 0 ticks, which is DateTime.MinValue.
				shipDateFrom = new DateTime(data.GetLongExtra("DateFrom", 0));
				shipDateTo = new DateTime(data.GetLongExtra("DateTo", 0));

				// The stored entry is updated and saved only if it already exists, so a later
				// InitializeActivity restores the new filter.
				ActivityState state = ActivityState.GetState(GetType().FullName);
				if (state != null)
				{
					state.State["ShipViaId"] = shipViaId.ToString();
					state.State["DateFrom"] = shipDateFrom.Ticks.ToString();
					state.State["DateTo"] = shipDateTo.Ticks.ToString();
					ActivityState.Save();
				}

				RefreshButton_Click(null, null);
			}
		}

		// Back always goes to ReturnTypeActivity. Returning true consumes every key, not only
		// Back.
		public override bool OnKeyDown([GeneratedEnum] Keycode keyCode, KeyEvent e)
		{
			if (keyCode == Keycode.Back)
				GoBack();

			return true;
		}

		void GoBack()
		{
			var type = typeof(ReturnTypeActivity);
			Intent intent = new Intent(this, type);
			ActivityState.RemoveStatesUntilGetType(type.FullName);
			// ReorderToFront brings an existing ReturnTypeActivity instance forward instead of
			// stacking a new one.
			intent.AddFlags(ActivityFlags.ReorderToFront);
			StartActivity(intent);
		}

		protected override void OnDestroy()
		{
			base.OnDestroy();

			// The adapter is disposed before the list view that holds it.
			var adapter = listView.Adapter as LinesAdapter;
			if (adapter != null)
				adapter.Dispose();

			if (listView != null)
				listView.Dispose();

			listView = null;

			if (searchView != null)
				searchView.Dispose();

			searchView = null;

			if (refreshButton != null)
				refreshButton.Dispose();

			refreshButton = null;

			if (filterButton != null)
				filterButton.Dispose();

			filterButton = null;

			GC.Collect();
		}
		#endregion

		#region Inner Classes
		// Binds one fixed list snapshot; Refresh replaces the whole adapter instead of changing
		// this list.
		class LinesAdapter : BaseAdapter
		{
			ReturnByShipmentActivity activity = null;

			List<ShipmentReturn> list = null;

			public LinesAdapter(ReturnByShipmentActivity context, List<ShipmentReturn> list)
			{
				this.activity = context;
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
				// The row position is used as the item id, so ids change whenever the filter
				// changes.
				return position;
			}

			public override View GetView(int position, View convertView, ViewGroup parent)
			{
				// A click handler is added only to newly inflated rows, because recycled rows
				// already have one. The handler reads the shipment from Tag, which is set on every
				// bind, so a recycled row opens the shipment it currently shows.
				bool newView = convertView == null;
				View view = convertView ?? activity.LayoutInflater.Inflate(Resource.Layout.return_item_layout, parent, false);
				var item = list[position];

				TextView refTextView = view.FindViewById<TextView>(Resource.Id.refnumTextView);
				TextView ordersTextView = view.FindViewById<TextView>(Resource.Id.ordersTextView);
				TextView shipDateTextView = view.FindViewById<TextView>(Resource.Id.shipDateTextView);
				TextView shipViaTextView = view.FindViewById<TextView>(Resource.Id.shipViaTextView);

				refTextView.Text = "Shipment #: " + item.RefNumber;

				// With BrarenoCustomization on, the label set just above is replaced.
				if (Config.BrarenoCustomization)
					refTextView.Text = "Job #: " + item.RefNumber;

				ordersTextView.Text = "Orders #: " + item.SalesOrders;
				shipDateTextView.Text = "Ship Date: " + item.ShipDate.ToShortDateString();
				shipViaTextView.Text = "Ship Via: " + (item.ShipVia != null ? item.ShipVia.Name : "");

				// A ship date of MinValue hides the date row. Both branches set the visibility
				// because a recycled row may still carry the state of another item.
				if (item.ShipDate == DateTime.MinValue)
				{
					shipDateTextView.Visibility = ViewStates.Gone;
				}
				else
					shipDateTextView.Visibility = ViewStates.Visible;

				view.Tag = item;

				if (newView)
				{
					view.Click += View_Click;
				}

				return view;
			}

			void View_Click(object sender, System.EventArgs e)
			{
				// The pack-return screen receives the shipment id, its reference number and the
				// return type as an int.
				var shipment = (sender as View).Tag as ShipmentReturn;

				var intent = new Intent(activity, typeof(PacksReturnActivity));
				intent.PutExtra("ShipmentId", shipment.Id);
				intent.PutExtra("RefNumber", shipment.RefNumber);
				intent.PutExtra("ReturnType", (int)OrderReturnType.Shipment);
				activity.StartActivity(intent);
			}
		}

		// Edits its own copy of the filter and hands it back only on Apply, through SetResult, to
		// the activity that started it.
		[Activity(Label = "Filter Orders",
			MainLauncher = false, LaunchMode = LaunchMode.SingleTask,
			ConfigurationChanges = ConfigChanges.Orientation | ConfigChanges.ScreenSize | ConfigChanges.Keyboard | ConfigChanges.KeyboardHidden,
			ScreenOrientation = ScreenOrientation.Landscape, Exported = true)]
		[IntentFilter(new[] { "elmetro.FilterOrders" }, Categories = new[] { "android.intent.category.DEFAULT" })]
		protected class FilterOrdersActivity : ElmetroActivityEx
		{
			#region Data
			Button applyButton;
			Button resetButton;
			Button shipViaBtn;
			Button shipDateFromBtn;
			Button shipDateToBtn;
			DrameTia.ShipVia shipVia;
			DateTime shipDateFrom = DateTime.MinValue;
			DateTime shipDateTo = DateTime.MaxValue;
			#endregion

			#region Overriden Methods
			protected override void OnCreate(Bundle savedInstanceState)
			{
				base.OnCreate(savedInstanceState);

				SetContentView(Resource.Layout.filter_return_by_shipment_layout);
				RequestedOrientation = Android.Content.PM.ScreenOrientation.Portrait;


				applyButton = FindViewById<Button>(Resource.Id.applyButton);
				resetButton = FindViewById<Button>(Resource.Id.resetButton);
				shipViaBtn = FindViewById<Button>(Resource.Id.shipViaBtn);
				shipDateFromBtn = FindViewById<Button>(Resource.Id.shipDateFrom);
				shipDateToBtn = FindViewById<Button>(Resource.Id.shipDateTo);

				LinearLayout extraLayout = FindViewById<LinearLayout>(Resource.Id.extraLayout);
				extraLayout.Visibility = ViewStates.Gone;

				shipVia = DrameTia.ShipVia.Find(Intent.GetIntExtra("ShipViaId", 0));
				shipDateFrom = new DateTime(Intent.GetLongExtra("DateFrom", 0));
				shipDateTo = new DateTime(Intent.GetLongExtra("DateTo", 0));
				// RefreshUI shows "Any" when shipVia is null and empty text for open date bounds.
				RefreshUI();

				applyButton.Click += ApplyButton_Click;
				resetButton.Click += ResetButton_Click;
				shipViaBtn.Click += ShipviaButton_Click;
				shipDateFromBtn.Click += ShipDateFromBtn_Click;
				shipDateToBtn.Click += ShipDateToBtn_Click;
			}

			private void ShipDateToBtn_Click(object sender, EventArgs e)
			{
				var dblg = new DatePickerDialogFragmentEX(this, shipDateTo);
				dblg.DateSet += (sender1, e1) => 
				{
					// The date picker passes the chosen DateTime as the sender rather than as a
					// view.
					var d = (DateTime)sender1;
					shipDateTo = d;
					shipDateToBtn.Text = d.ToShortDateString();
				};
				dblg.Show(FragmentManager, null);
			}

			private void ShipDateFromBtn_Click(object sender, EventArgs e)
			{
				var dblg = new DatePickerDialogFragmentEX(this, shipDateFrom);
				dblg.DateSet += (sender1, e1) => 
				{
					var d = (DateTime)sender1;
					shipDateFrom = d;
					shipDateFromBtn.Text = d.ToShortDateString();
				};
				dblg.Show(FragmentManager, null);
			}

			void RefreshUI()
			{
				shipViaBtn.Text = shipVia != null ? shipVia.Name : "Any";
				shipDateFromBtn.Text = shipDateFrom != DateTime.MinValue ? shipDateFrom.ToShortDateString() : "";
				shipDateToBtn.Text = shipDateTo != DateTime.MaxValue ? shipDateTo.ToShortDateString() : "";
			}

			// Reset only restores the open defaults on screen; the user must still press Apply to
			// return them.
			private void ResetButton_Click(object sender, EventArgs e)
			{
				shipDateFrom = DateTime.MinValue;
				shipDateTo = DateTime.MaxValue;
				shipVia = null;
				RefreshUI();
			}

			private void ApplyButton_Click(object sender, EventArgs e)
			{
				Intent intent = new Intent();
				// With no ship via chosen, 0 is sent, and the outer activity stores 0 as its
				// shipViaId.
				intent.PutExtra("ShipViaId", shipVia != null ? shipVia.Id : 0);
				intent.PutExtra("DateFrom", shipDateFrom.Ticks);
				intent.PutExtra("DateTo", shipDateTo.Ticks);
				SetResult(Result.Ok, intent);
				Finish();
			}

			private void ShipviaButton_Click(object sender, EventArgs e)
			{
				var intent = new Intent(this, typeof(ShipViaListActivity));
				// The picker's result arrives in this activity's own OnActivityResult, so reusing
				// code 123 does not collide with the outer activity.
				StartActivityForResult(intent, 123);
			}

			protected override void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data)
			{
				if (requestCode == 123 && resultCode == Result.Ok)
				{
					shipVia = DrameTia.ShipVia.Find(data.GetIntExtra("ShipViaId", 0));
					shipViaBtn.Text = shipVia.Name;
				}
			}

			public override bool OnKeyDown([GeneratedEnum] Keycode keyCode, KeyEvent e)
			{
				// Back returns Canceled, so the outer activity keeps its current filter.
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

				GC.Collect();
			}
			#endregion

			#region Inner Classes
			// A single-choice picker that returns the chosen ship via's id, or refuses to finish
			// until one is selected.
			[Activity(Label = "Select Ship Via",
				MainLauncher = false, LaunchMode = LaunchMode.SingleTask,
				ConfigurationChanges = ConfigChanges.Orientation | ConfigChanges.ScreenSize | ConfigChanges.Keyboard | ConfigChanges.KeyboardHidden,
				ScreenOrientation = ScreenOrientation.Landscape, Exported = true)]
			[IntentFilter(new[] { "elmetro.ShipViaList" }, Categories = new[] { "android.intent.category.DEFAULT" })]
			protected class ShipViaListActivity : ElmetroActivityEx
			{
				#region Data
				Button doneButton;
				ListView listview;
				SearchView searchView;
				// Wraps every ship via. A search filter gives the adapter a subset of these same T
				// objects, so the Selected flags are shared between the two lists.
				List<T> list;
				ListAdapter adapter;
				// Remembers the previous choice so that Select can clear it, which keeps at most
				// one entry selected.
				T lastSelected;
				#endregion

				#region Overriden Methods
				protected override void OnCreate(Bundle savedInstanceState)
				{
					base.OnCreate(savedInstanceState);

					SetContentView(Resource.Layout.select_ship_via_layout);
					RequestedOrientation = Android.Content.PM.ScreenOrientation.Portrait;

					list = new List<T>();
					list.AddRange(DrameTia.ShipVia.List.Select(x => new T
					{
						ShipVia = x,
					}));

					doneButton = FindViewById<Button>(Resource.Id.doneButton);
					doneButton.Click += DoneButton_Click;

					listview = FindViewById<ListView>(Resource.Id.listView);
					adapter = new ListAdapter(this, this.list);
					listview.Adapter = adapter;
					searchView = FindViewById<SearchView>(Resource.Id.searchEditText);
					searchView.SetQueryHint("Search Ship Via");
					searchView.SetIconifiedByDefault(true);
					searchView.QueryTextChange += SearchBar_QueryTextChange;
				}

				private void DoneButton_Click(object sender, EventArgs e)
				{
					// The search runs over the full list, so a selected entry that the current
					// search hides still counts.
					var a = list.FirstOrDefault(x => x.Selected);
					if (a == null)
					{
						this.DisplayDialog(GetString(Resource.String.error), "Please select a ship via before continue");
						return;
					}

					Intent intent = new Intent();
					intent.PutExtra("ShipViaId", a.ShipVia.Id);
					SetResult(Result.Ok, intent);
					Finish();
				}

				private void SearchBar_QueryTextChange(object sender, SearchView.QueryTextChangeEventArgs e)
				{
					// The match is case-insensitive because both sides are lower-cased; for
					// example, the query "Fr" matches the name "Freight". Only the adapter's list
					// is narrowed.
					adapter.sites = list.Where(x => x.ShipVia.Name.ToLowerInvariant().Contains(e.NewText.ToLowerInvariant())).ToList();

					listview.Adapter = adapter;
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

				// Moves the selection to t and points the adapter back at the full list. The
				// unfiltered rows show again even though the search box keeps its text.
				protected void Select(T t)
				{
					if (lastSelected != null)
					{
						lastSelected.Selected = false;
					}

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
				#endregion

				#region Inner Classes
				// Pairs a ship via with its selection flag. Deriving from Java.Lang.Object lets it
				// be returned by GetItem and stored in a view Tag.
				protected class T : Java.Lang.Object
				{
					public DrameTia.ShipVia ShipVia { get; set; }
					public bool Selected { get; set; }
				}

				class ListAdapter : BaseAdapter
				{
					ShipViaListActivity activity = null;

					public List<T> sites;

					public ListAdapter(ShipViaListActivity context, List<T> sites)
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
						// Uses the ship-via id as the item id, so ids stay stable while the search
						// filter changes.
						return sites[position].ShipVia.Id;
					}

					public override View GetView(int position, View convertView, ViewGroup parent)
					{
						bool newView = convertView == null;
						View view = convertView ?? activity.LayoutInflater.Inflate(Resource.Layout.select_ship_via_item_layout, parent, false);
						T s = sites[position];
						var radio = view.FindViewById<RadioButton>(Resource.Id.radioButton);
						radio.Text = s.ShipVia.Name;
						// The checked state is set from the model on every bind, because recycled
						// rows reuse their radio buttons.
						radio.Checked = s.Selected;
						radio.Tag = s;

						if (newView)
						{
							// One handler is added per inflated row. Tag is rebound on every bind,
							// so a click selects the item the row currently shows.
							radio.Click += View_Click;
						}

						return view;
					}

					void View_Click(object sender, EventArgs e)
					{
						var b = sender as RadioButton;
						activity.Select(b.Tag as T);
					}
				}
				#endregion
			}
			#endregion
		}
		#endregion
	}
}
