/*
 * Lists the sales orders open for return, downloads them on a worker thread and narrows them by a
 * case-insensitive search on order number. OnResume creates a default ActivityState entry for this
 * activity if none exists, then starts the download. A result with request code 123 writes new
 * ship-via and date values into that entry and downloads again. The downloaded list is held in
 * salesOrders and replaced whole, and Refresh builds a new adapter over the filtered list each
 * time.
 */
using System;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using System.Threading;
using DrameTia;
using System.Collections.Generic;
using Android.Runtime;
using Android.Content.PM;
using Android.Widget;
using Java.Lang;
using System.Linq;
using String = System.String;
using Android.Views.InputMethods;
using Boolean = System.Boolean;
using Exception = System.Exception;

namespace BelnoLix
{
	[Activity(Label = "Return By Order", MainLauncher = false, ConfigurationChanges = global::Android.Content.PM.ConfigChanges.Locale | global::Android.Content.PM.ConfigChanges.Orientation | global::Android.Content.PM.ConfigChanges.ScreenSize, LaunchMode = global::Android.Content.PM.LaunchMode.SingleTop, ScreenOrientation = ScreenOrientation.Portrait, Exported = true)]
	[IntentFilter(new[] { "elmetro.ReturnByCustomer" }, Categories = new string[] { "android.intent.category.DEFAULT" })]
	public class ReturnBySalesOrderActivity : ElmetroActivityEx
	{
		Button refreshButton;
		SearchView searchView;
		Button filterButton;

		ListView listView;

		// Defaults written to the saved state on first resume. MinValue and MaxValue cover every
		// date, and they are stored as tick counts.
		int shipViaId = 0;
		DateTime shipDateFrom = DateTime.MinValue;
		DateTime shipDateTo = DateTime.MaxValue;

		// Kept lowercase so the match in Filter ignores case; an empty value means no filtering.
		string searchCriteria = "";

		List<SalesOrder> salesOrders = new List<SalesOrder>();

		protected override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);

			InitializeActivity();
		}

		void InitializeActivity()
		{
			SetContentView(Resource.Layout.SalesOrderShipSelactionActivityLayout);
			RequestedOrientation = global::Android.Content.PM.ScreenOrientation.Portrait;

			refreshButton = FindViewById<Button>(Resource.Id.refreshButton);
			searchView = FindViewById<SearchView>(Resource.Id.searchBar);
			filterButton = FindViewById<Button>(Resource.Id.filterButton);
			listView = FindViewById<ListView>(Resource.Id.listView);
			// The filter button is hidden, so this screen offers only refresh and search.
			filterButton.Visibility = ViewStates.Gone;
			refreshButton.Click += RefreshButton_Click;

			searchView.SetIconifiedByDefault(true);
			searchView.QueryTextChange += SearchBar_QueryTextChange;

			Intent.Dispose();
		}

		void RefreshButton_Click(object sender, EventArgs e)
		{
			var dialog = ProgressDialog.Show(this, "", "Loading", true);

			ThreadPool.QueueUserWorkItem(state =>
			{
				bool error = false;

				try
				{
					// If the call throws, this assignment never happens and the previous list
					// stays in place for later searches.
					salesOrders = DataAccessEx.GetSalesOrderForReturn();
				}
				catch (Exception ee)
				{
					Logger.CreateLog(ee);
					error = true;
				}
				finally
				{
					// The finally block always posts back to the UI thread, so the progress dialog
					// closes whether or not the download failed.
					RunOnUiThread(() =>
					{
						dialog.Dismiss();

						if (error)
						{
							DisplayDialog(GetString(Resource.String.error), "Error Downloading Orders");
							return;
						}

						Refresh();
					});
				}
			});
		}

		void Refresh()
		{
			var list = Filter();

			var datasource = new LinesAdapter(this, list);
			listView.Adapter = datasource;
		}

		// With no search text this returns the salesOrders instance itself, not a copy. For
		// example, the query "O12" is stored as "o12" and matches the order number "SO1234", which
		// lowercases to "so1234".
		List<SalesOrder> Filter()
		{
			List<SalesOrder> filtered = salesOrders;

			if (!string.IsNullOrEmpty(searchCriteria))
			{
				filtered = filtered.Where(x => x.Number.ToLowerInvariant().Contains(searchCriteria)).ToList();
			}

			return filtered;
		}

		void SearchBar_QueryTextChange(object sender, SearchView.QueryTextChangeEventArgs e)
		{
			searchCriteria = e.NewText.ToLowerInvariant();

			Refresh();
		}

		protected override void OnResume()
		{
			base.OnResume();

			// Skips both the state setup and the download while the shared logged-out flag is set.
			if (ElmetroActivityEx.loguedOut)
				return;

			try
			{
				// The entry is keyed by this activity's full type name and is created only once;
				// later resumes leave the existing values untouched.
				ActivityState state = ActivityState.GetState(this.GetType().FullName);

				if (state == null)
				{
					state = new ActivityState();
					state.ActivityType = this.GetType().FullName;

					state.State["ShipViaId"] = shipViaId.ToString();
					state.State["DateFrom"] = shipDateFrom.Ticks.ToString();
					state.State["DateTo"] = shipDateTo.Ticks.ToString();

					ActivityState.AddState(state);
				}
			}
			catch (Exception e)
			{
				Logger.CreateLog(e);
			}


			// A new download starts on every resume, not only the first one.
			RefreshButton_Click(null, null);
			LoadNextActivity();
		}

		protected override void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data)
		{
			if (requestCode == 123 && resultCode == Result.Ok)
			{
				// Missing extras fall back to 0. A date of 0 ticks equals DateTime.MinValue, so an
				// absent DateTo becomes MinValue rather than MaxValue.
				shipViaId = data.GetIntExtra("ShipViaId", 0);

				shipDateFrom = new DateTime(data.GetLongExtra("DateFrom", 0));
				shipDateTo = new DateTime(data.GetLongExtra("DateTo", 0));

				ActivityState state = ActivityState.GetState(this.GetType().FullName);

				// The stored values change only if OnResume already created the entry; the
				// in-memory fields are updated either way.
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

		class LinesAdapter : BaseAdapter
		{
			ReturnBySalesOrderActivity activity;
			List<SalesOrder> list;

			public LinesAdapter(ReturnBySalesOrderActivity context, List<SalesOrder> list)
				: base()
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
				return position;
			}

			public override View GetView(int position, View convertView, ViewGroup parent)
			{
				// Rows are recycled. The click handler is attached only when a row is first
				// inflated, so reused rows don't collect duplicate handlers. Tag is reset on every
				// bind, so the handler reads the order the row currently shows.
				bool create = convertView == null;
				var view = convertView ?? this.activity.LayoutInflater.Inflate(Resource.Layout.ProductsToDistributeActivityRow, parent, false);

				var item = list[position];

				var prod = view.FindViewById<TextView>(Resource.Id.prod);
				prod.Text = "Order #: " + item.Number;

				var price = view.FindViewById<TextView>(Resource.Id.price);
				price.Visibility = ViewStates.Gone;

				var ucLabel = view.FindViewById<TextView>(Resource.Id.ucLabel);
				ucLabel.Visibility = ViewStates.Gone;

				view.Tag = item;

				if (create)
				{
					view.Click += View_Click;
				}

				return view;
			}

			void View_Click(object sender, EventArgs e)
			{
				// Reads the order from the row's Tag set in GetView, then passes its Id, its
				// Number and a ReturnType of 2 to PacksReturnActivity.
				var sor = (sender as View).Tag as SalesOrder;

				var intent = new Intent(activity, typeof(PacksReturnActivity));
				intent.PutExtra("OrderIdIntent", sor.Id);
				intent.PutExtra("RefNumber", sor.Number);
				intent.PutExtra("ReturnType", 2);
				activity.StartActivity(intent);
			}
		}

		// Returns true for every key, so all key presses are consumed here; only Back triggers an
		// action.
		public override bool OnKeyDown([GeneratedEnum] Keycode keyCode, KeyEvent e)
		{
			if (keyCode == Keycode.Back)
			{
				GoBack();
			}

			return true;
		}

		void GoBack()
		{
			var goBackTo = typeof(ReturnTypeActivity);

			var intent = new Intent(this, goBackTo);
			// Saved states are trimmed before ReturnTypeActivity is brought forward with ClearTop.
			ActivityState.RemoveStatesUntilGetType(goBackTo.FullName);
			intent.AddFlags(ActivityFlags.ClearTop);
			StartActivity(intent);
		}

		protected override void OnDestroy()
		{
			base.OnDestroy();

			// Disposes the adapter and each view, clears the fields, then forces a garbage
			// collection.
			if (listView != null && listView.Adapter != null)
				listView.Adapter.Dispose();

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
	}
}
