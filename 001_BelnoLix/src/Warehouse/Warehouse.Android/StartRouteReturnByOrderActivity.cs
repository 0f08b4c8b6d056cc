/*
 * Lists orders that can be returned and lets the user tick several of them and then either
 * complete them or cancel them into a return location, all in one step. OnCreate takes the
 * shipment and client from the intent or from a saved ActivityState. RefreshButton_Click then
 * calls GetOrdersForReturn on a thread-pool thread and, back on the UI thread, rebuilds headers
 * from ShipOrder.List. Refresh applies the search text and sort order and binds a fresh
 * OrdersAdapter. The nested filter screen, which has its own nested ship-via picker, sends its
 * criteria back through OnActivityResult with request code 123. Those criteria are written into
 * the saved state and trigger a reload. Tick state lives on the Header objects, which the list and
 * the adapter rows share, and every successful reload clears it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using DrameTia;
using System.Threading;
using Microsoft.AppCenter.Analytics;
using Android.Support.Design.Widget;

namespace BelnoLix
{
	/// <summary>
	/// SingleTop reuses an instance already on top of the task, and the listed configuration
	/// changes are handled by the running activity rather than recreating it, so the fields below
	/// survive rotation.
	/// </summary>
	[Activity (Label = "Return By Orders", ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait, ConfigurationChanges=Android.Content.PM.ConfigChanges.Locale | Android.Content.PM.ConfigChanges.Orientation | Android.Content.PM.ConfigChanges.ScreenSize, LaunchMode=Android.Content.PM.LaunchMode.SingleTop, Exported = true)]			
	[IntentFilter(new [] { "elmetro.ReturnByOrders" }, Categories=new [] { "android.intent.category.DEFAULT" })]
    public class StartRouteReturnByOrderActivity : ElmetroActivityEx
	{
        Button refreshButton;
        SearchView searchView;
        Button filterButton;
        ListView listView;
        Button clearSelection;
        Button completeButton;
        Button cancelButton;
        TextView shipment;

        // Stored already lower-cased by SearchBar_QueryTextChange; an empty value means Filter
        // keeps every row.
        string searchCriteria = "";
        SortBy sortBy = SortBy.ShipDate;
        // MinValue and MaxValue mean an open date range; they are passed to GetOrdersForReturn as
        // they are and to the filter screen as tick counts.
        DateTime shipDateFrom = DateTime.MinValue;
        DateTime shipDateTo = DateTime.MaxValue;
        string shipmentNumber = "";
        // Stays 0 until the filter screen returns a ship via; the filter screen sends 0 for "Any".
        int shipViaId;
        int shipmentId;
        int clientId;

        // Full, unfiltered result of the last download, replaced as a whole after each successful
        // load; Filter builds new lists from it but shares the same Header objects.
        List<Header> headers = new List<Header>();

        // Pairs an order with its checkbox state; it derives from Java.Lang.Object so it can be
        // stored in a view Tag and returned from GetItem.
        class Header : Java.Lang.Object
        {
            public ShipOrder Order { get; set; }
            public bool Selected { get; set; }
        }

		protected override void OnCreate (Bundle savedInstanceState)
		{
			base.OnCreate (savedInstanceState);

            SetContentView(Resource.Layout.StartRouteReturnByOrderLayout);
            this.RequestedOrientation = Android.Content.PM.ScreenOrientation.Portrait;

            // Missing extras default to 0; a nonzero shipment or client id decides the label below
            // and the screen GoBack returns to.
            shipmentId = this.Intent.GetIntExtra("ShipmentId", 0);
            shipmentNumber = this.Intent.GetStringExtra("RefNumber");
            clientId = Intent.GetIntExtra("ClientId", 0);

            shipment = FindViewById<TextView>(Resource.Id.shipmentTextView);
            refreshButton = FindViewById<Button>(Resource.Id.refreshButton);
            searchView = FindViewById<SearchView>(Resource.Id.searchView);
            filterButton = FindViewById<Button>(Resource.Id.filterButton);
            listView = FindViewById<ListView>(Resource.Id.listView);
            clearSelection = FindViewById<Button>(Resource.Id.clearSelection);
            completeButton = FindViewById<Button>(Resource.Id.completeButton);
            cancelButton = FindViewById<Button>(Resource.Id.cancelButton);

            refreshButton.Click += RefreshButton_Click;
            filterButton.Click += FilterButton_Click;
            clearSelection.Click += ClearSelection_Click;
            completeButton.Click += CompleteButton_Click;
            cancelButton.Click += CancelButton_Click;

            searchView.SetIconifiedByDefault(true);
            searchView.QueryTextChange += SearchBar_QueryTextChange;

            // A saved state for this type, keyed by its full name, overrides the intent values;
            // everything is stored as strings, dates as ticks, so a DateTime.MinValue saved as "0"
            // comes back as new DateTime(0), which is MinValue again.
            var activityState = ActivityState.GetState(GetType().FullName);
            if (activityState != null)
            {
                shipViaId = Convert.ToInt32(activityState.State["ShipViaId"]);
                shipDateFrom = new DateTime(Convert.ToInt64(activityState.State["DateFrom"]));
                shipDateTo = new DateTime(Convert.ToInt64(activityState.State["DateTo"]));
                sortBy = (SortBy)Convert.ToInt32(activityState.State["Sorting"]);
                shipmentId = Convert.ToInt32(activityState.State["ShipmentId"]);
                shipmentNumber = Convert.ToString(activityState.State["RefNumber"]);
                clientId = Convert.ToInt32(activityState.State["ClientId"]);
            }

            // The reference label appears only when a shipment is in scope; the customization flag
            // swaps its prefix.
            if (shipmentId != 0)
            {
                shipment.Visibility = ViewStates.Visible;
                shipment.Text = "Shipment #: " + shipmentNumber;

                if (Config.BrarenoCustomization)
                    shipment.Text = "Job #: " + shipmentNumber;
            }
            else
                shipment.Visibility = ViewStates.Gone;

            // Must stay after every read of Intent extras above.
            Intent.Dispose();

            RefreshButton_Click(null, null);
        }

        private void CancelButton_Click(object sender, EventArgs e)
        {
            // Only ticked rows count, including ticked rows that the current search hides.
            var selectedHeaders = headers.Where(x => x.Selected).ToList();

            if (selectedHeaders.Count < 1)
            {
                ActivityExtensionMethods.DisplayDialog(this, GetString(Resource.String.warning), "Please select at least one order to complete");
                return;
            }

            // Pack ids are joined with '|', so packs 17 and 42 become "17|42".
            string selected = "";
            foreach (var h in selectedHeaders)
            {
                if (!string.IsNullOrEmpty(selected))
                    selected += "|";

                selected += h.Order.PackId;
            }

            // Each return area contributes its own site when it has no bins, otherwise all of its
            // bins instead of the site.
            List<SiteEx> targetSites = new List<SiteEx>();
            foreach (var item in Warehouse.MyWarehouse.ReturnAreas)
            {
                if (item.Bins.Count == 0)
                    targetSites.Add(item.Site);
                else
                    targetSites.AddRange(item.Bins);
            }

            // With exactly one target the cancel runs at once, with no dialog.
            if (targetSites.Count == 1)
            {
                ContinueCancellingOrders(selected, targetSites[0].Id);
                return;
            }

            AlertDialog.Builder builder1 = new AlertDialog.Builder(this);
            builder1.SetTitle("Select Return Location");

            // Holds the tapped index and stays -1 until the user picks one; the dialog cannot be
            // dismissed by touching outside, so OK or Cancel must be pressed. With no targets at
            // all, the list is empty and OK can only show the warning.
            int which = -1;
            builder1.SetSingleChoiceItems(targetSites.Select(x => x.Name).ToArray(), -1, (a, u) => { which = u.Which; });
            builder1.SetCancelable(false);
            builder1.SetPositiveButton(GetString(Resource.String.ok), (v, w) =>
            {
                if (which > -1)
                {
                    int targetSiteId = targetSites[which].Id;
                    ContinueCancellingOrders(selected, targetSiteId);
                }
                else
                    ActivityExtensionMethods.DisplayDialog(this, GetString(Resource.String.warning), "You must select a site to canceling the selected orders");
            });
            builder1.SetNegativeButton(GetString(Resource.String.cancel), (y, ai) => { });

            AlertDialog ad1 = builder1.Create();
            ad1.Show();
        }

        // Cancels the orders into the chosen site and then downloads again on a pool thread. An
        // exception from either call is logged and turns into an error dialog, and headers keep
        // their old rows and ticks. On success the rows are rebuilt with nothing ticked. The
        // finally block makes sure the progress dialog is dismissed on the UI thread in both
        // cases.
        void ContinueCancellingOrders(string selected, int targetSiteId)
        {
            var progressDialog = ProgressDialog.Show(this, "", "Loading", true);

            ThreadPool.QueueUserWorkItem(state =>
            {
                bool error = false;

                try
                {
                    DataAccessEx.CancelOrdersInReturnCommand(selected, targetSiteId);
                    DataAccessEx.GetOrdersForReturn(shipViaId, shipDateFrom, shipDateTo, shipmentId, clientId, 0);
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
                        progressDialog.Dismiss();

                        if (error)
                        {
                            ActivityExtensionMethods.DisplayDialog(this, GetString(Resource.String.error), "Error canceling Orders");
                            return;
                        }

                        headers = ShipOrder.List.Select(x => new Header { Order = x, Selected = false }).ToList();
                        Refresh();
                    });
                }
            });
        }

        // Gathers the ticked orders the same way as the cancel path, completes them and reloads in
        // one background job; no target site is involved.
        private void CompleteButton_Click(object sender, EventArgs e)
        {
            var selectedHeaders = headers.Where(x => x.Selected).ToList();

            if (selectedHeaders.Count < 1)
            {
                ActivityExtensionMethods.DisplayDialog(this, GetString(Resource.String.warning), "Please select at least one order to complete");
                return;
            }

            string selected = "";
            foreach (var h in selectedHeaders)
            {
                if (!string.IsNullOrEmpty(selected))
                    selected += "|";

                selected += h.Order.PackId;
            }

            var progressDialog = ProgressDialog.Show(this, "", "Loading", true);

            ThreadPool.QueueUserWorkItem(state =>
           {
               // Set inside the worker and read in the UI callback; the UI callback is queued only
               // from finally, after the worker has finished writing it.
               bool error = false;

               try
               {
                   DataAccessEx.CompleteOrdersInReturnCommand(selected);
                   DataAccessEx.GetOrdersForReturn(shipViaId, shipDateFrom, shipDateTo, shipmentId, clientId, 0);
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
                       progressDialog.Dismiss();

                       if (error)
                       {
                           ActivityExtensionMethods.DisplayDialog(this, GetString(Resource.String.error), "Error completing Orders");
                           return;
                       }

                       headers = ShipOrder.List.Select(x => new Header { Order = x, Selected = false }).ToList();
                       Refresh();
                   });
               }
           });
        }

        // Shared loader: OnCreate, OnResume and a filter result call it with null arguments. The
        // current filter fields are used as they are.
        private void RefreshButton_Click(object sender, EventArgs e)
        {
            var progressDialog = ProgressDialog.Show(this, "", "Loading", true);

            ThreadPool.QueueUserWorkItem(state =>
            {
                bool error = false;

                try
                {
                    DataAccessEx.GetOrdersForReturn(shipViaId, shipDateFrom, shipDateTo, shipmentId, clientId, 0);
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
                        progressDialog.Dismiss();

                        if (error)
                        {
                            ActivityExtensionMethods.DisplayDialog(this, GetString(Resource.String.error), "Error Downloading Orders");
                            return;
                        }

                        // Fresh Header objects drop every previous tick, because the old Header
                        // objects are discarded.
                        headers = ShipOrder.List.Select(x => new Header { Order = x, Selected = false }).ToList();
                        Refresh();
                    });
                }
            });
        }

        // A new adapter is built on every call; because it holds the same Header objects, ticks
        // survive changes to the search or sort.
        void Refresh()
        {
            var filtered = Filter();

            var adapter = new OrdersAdapter(this, filtered);
            listView.Adapter = adapter;
        }

        // Matches the search text as a substring of the lower-cased RefNumber, so "ab" matches
        // "PAB-12". It then sorts: PackNumber orders by RefNumber as a string, and ShipDate orders
        // by date with RefNumber breaking ties. The result is always a new list, and headers
        // itself is never reordered.
        List<Header> Filter()
        {
            var filtered = headers;

            if (!string.IsNullOrEmpty(searchCriteria))
                filtered = filtered.Where(x => x.Order.RefNumber.ToLowerInvariant().Contains(searchCriteria)).ToList();

            switch (sortBy)
            {
                case SortBy.PackNumber:
                    filtered = filtered.OrderBy(x => x.Order.RefNumber).ToList();
                    break;

                case SortBy.ShipDate:
                    filtered = filtered.OrderBy(x => x.Order.ShippedDate).ThenBy(x => x.Order.RefNumber).ToList();
                    break;
            }

            return filtered;
        }

        // Sends the current criteria to the filter screen, dates as ticks; the request code 123 is
        // what OnActivityResult checks.
        void FilterButton_Click(object sender, EventArgs e)
        {
            var intent = new Intent(this, typeof(FilterOrdersActivity));
            intent.PutExtra("ShipViaId", shipViaId);
            intent.PutExtra("DateFrom", shipDateFrom.Ticks);
            intent.PutExtra("DateTo", shipDateTo.Ticks);
            intent.PutExtra("Sorting", (int)sortBy);
            StartActivityForResult(intent, 123);
        }

        // Clears ticks on every row, not just the visible ones, and rebinds so the checkboxes
        // redraw.
        void ClearSelection_Click(object sender, EventArgs e)
        {
            foreach (var h in headers)
                h.Selected = false;

            Refresh();
        }

        void SearchBar_QueryTextChange(object sender, SearchView.QueryTextChangeEventArgs e)
        {
            // Lower-cased once here so Filter's comparison is case-insensitive.
            searchCriteria = e.NewText.ToLowerInvariant();
            Refresh();
        }

        // Values are persisted as integers under "Sorting": PackNumber is 0 and ShipDate is 1, so
        // a missing extra read with default 0 becomes PackNumber.
        enum SortBy
        {
            PackNumber,
            ShipDate,
        }

        // Does nothing after logout. Otherwise it records this screen's state only when none
        // exists yet; later filter changes update the existing entry in OnActivityResult. It then
        // reloads the orders and calls LoadNextActivity.
        protected override void OnResume()
        {
            base.OnResume();

            if (loguedOut)
                return;

            try
            {
                ActivityState activityState = ActivityState.GetState(GetType().FullName);
                if (activityState == null)
                {
                    activityState = new ActivityState();
                    activityState.ActivityType = GetType().FullName;
                    activityState.State["ShipViaId"] = shipViaId.ToString();
                    activityState.State["DateFrom"] = shipDateFrom.Ticks.ToString();
                    activityState.State["DateTo"] = shipDateTo.Ticks.ToString();
                    activityState.State["Sorting"] = ((int)sortBy).ToString();
                    activityState.State["ShipmentId"] = shipmentId.ToString();
                    activityState.State["RefNumber"] = shipmentNumber;
                    activityState.State["ClientId"] = clientId.ToString();
                    ActivityState.AddState(activityState);
                }
            }
            catch (Exception ex)
            {
                Logger.CreateLog(ex);
            }

            RefreshButton_Click(null, null);

            LoadNextActivity();
        }

        // Only an OK result from the filter screen changes the criteria; the back key there
        // returns Canceled, which leaves everything as it was. Missing dates read as 0 ticks,
        // which is DateTime.MinValue.
        protected override void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data)
        {
            if (requestCode == 123 && resultCode == Result.Ok)
            {
                shipViaId = data.GetIntExtra("ShipViaId", 0);
                shipDateFrom = new DateTime(data.GetLongExtra("DateFrom", 0));
                shipDateTo = new DateTime(data.GetLongExtra("DateTo", 0));
                sortBy = (SortBy)data.GetIntExtra("Sorting", 0);

                // Updates the saved entry and persists it, so the new filter is restored the next
                // time OnCreate runs.
                ActivityState activityState = ActivityState.GetState(GetType().FullName);
                if (activityState != null)
                {
                    activityState.State["ShipViaId"] = shipViaId.ToString();
                    activityState.State["DateFrom"] = shipDateFrom.Ticks.ToString();
                    activityState.State["DateTo"] = shipDateTo.Ticks.ToString();
                    activityState.State["Sorting"] = ((int)sortBy).ToString();
                    ActivityState.Save();
                }

                RefreshButton_Click(null, null);
            }
        }

        // Returns true for every key, so no key reaches the base handling; Back is routed to
        // GoBack.
        public override bool OnKeyDown([GeneratedEnum] Keycode keyCode, KeyEvent e)
        {
            if (keyCode == Keycode.Back)
                GoBack();

            return true;
        }

        // Returns to the shipment list when a shipment is set, otherwise to the customer list when
        // a client is set, otherwise to the return-type screen. Saved states are trimmed back to
        // the target's entry before it starts, and ClearTop brings an existing target instance
        // forward and finishes the activities above it.
        void GoBack()
        {
            var target = typeof(ReturnTypeActivity);

            if (shipmentId != 0)
                target = typeof(ReturnByShipmentActivity);
            else if (clientId != 0)
                target = typeof(ReturnByCustomerActivity);

            var intent = new Intent(this, target);
            ActivityState.RemoveStatesUntilGetType(target.FullName);
            intent.AddFlags(ActivityFlags.ClearTop);
            this.StartActivity(intent);
        }

        // Disposes the managed wrappers of the views and forces a collection, so the Java peers
        // can be released.
        protected override void OnDestroy()
        {
            base.OnDestroy();

            if (listView.Adapter != null)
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

        // Filter screen for ship via, date range and sort order. It starts from the values passed
        // in the intent and returns them in its result intent, under the same keys the parent
        // reads.
        [Activity(Label = "Filter Orders", ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait, ConfigurationChanges = Android.Content.PM.ConfigChanges.Locale | Android.Content.PM.ConfigChanges.Orientation | Android.Content.PM.ConfigChanges.ScreenSize, LaunchMode = Android.Content.PM.LaunchMode.SingleTop, Exported = true)]
        [IntentFilter(new[] { "elmetro.FilterOrders" }, Categories = new[] { "android.intent.category.DEFAULT" })]
        protected class FilterOrdersActivity : ElmetroActivityEx
        {
            SortBy sortBy = SortBy.ShipDate;
            DateTime shipDateFrom = DateTime.MinValue;
            DateTime shipDateTo = DateTime.MaxValue;

            Button applyButton;
            Button resetButton;
            Button shipViaBtn;
            Button shipDateFromBtn;
            Button shipDateToBtn;
            RadioButton sortByNumberRb;
            RadioButton sortByShipDateRb;
            RadioButton sortByCustomerRb;
            RadioGroup sortRg;

            // Null means "Any"; ApplyButton_Click sends it back as id 0.
            ShipVia shipVia;

            protected override void OnCreate(Bundle savedInstanceState)
            {
                base.OnCreate(savedInstanceState);

                SetContentView(Resource.Layout.FilterOrdersLayout);
                this.RequestedOrientation = Android.Content.PM.ScreenOrientation.Portrait;

                applyButton = FindViewById<Button>(Resource.Id.applyButton);
                resetButton = FindViewById<Button>(Resource.Id.resetButton);
                shipViaBtn = FindViewById<Button>(Resource.Id.shipViaButton);
                shipDateFromBtn = FindViewById<Button>(Resource.Id.shipDateFromButton);
                shipDateToBtn = FindViewById<Button>(Resource.Id.shipDateToButton);
                sortByNumberRb = FindViewById<RadioButton>(Resource.Id.sortByPackNumberRb);
                sortByShipDateRb = FindViewById<RadioButton>(Resource.Id.sortByShipDateRb);
                sortByCustomerRb = FindViewById<RadioButton>(Resource.Id.sortByCustomerRb);
                // Hidden because SortBy has no customer option.
                sortByCustomerRb.Visibility = ViewStates.Gone;
                sortRg = FindViewById<RadioGroup>(Resource.Id.sortRg);

                shipVia = ShipVia.Find(Intent.GetIntExtra("ShipViaId", 0));
                shipDateFrom = new DateTime(Intent.GetLongExtra("DateFrom", 0));
                shipDateTo = new DateTime(Intent.GetLongExtra("DateTo", 0));
                // A missing Sorting extra defaults to 0, which is SortBy.PackNumber.
                sortBy = (SortBy)Intent.GetIntExtra("Sorting", 0);

                RefreshUI();

                applyButton.Click += ApplyButton_Click;
                resetButton.Click += ResetButton_Click;
                shipViaBtn.Click += ShipviaButton_Click;
                shipDateFromBtn.Click += ShipDateFromBtn_Click;
                shipDateToBtn.Click += ShipDateToBtn_Click;
                sortRg.CheckedChange += SortRg_CheckedChange;
            }

            // Maps the checked radio button to a sort order; any other state falls back to
            // ShipDate.
            private void SortRg_CheckedChange(object sender, RadioGroup.CheckedChangeEventArgs e)
            {
                if (sortByNumberRb.Checked)
                    sortBy = SortBy.PackNumber;
                else if (sortByShipDateRb.Checked)
                    sortBy = SortBy.ShipDate;
                else
                    sortBy = SortBy.ShipDate;
            }
            // The picker raises DateSet with the chosen DateTime as the sender, which is why
            // sender1 is cast; the chosen date updates the field and the button text together.
            private void ShipDateToBtn_Click(object sender, EventArgs e)
            {
                var datePickerFragment = new DatePickerDialogFragmentEX(this, shipDateTo);
                datePickerFragment.DateSet += (sender1, e1) =>
                {
                    var date = (DateTime)sender1;
                    shipDateTo = date;
                    shipDateToBtn.Text = date.ToShortDateString();
                };
                datePickerFragment.Show(FragmentManager, null);
            }

            private void ShipDateFromBtn_Click(object sender, EventArgs e)
            {
                var datePickerFragment = new DatePickerDialogFragmentEX(this, shipDateFrom);
                datePickerFragment.DateSet += (sender1, e1) =>
                {
                    var date = (DateTime)sender1;
                    shipDateFrom = date;
                    shipDateFromBtn.Text = date.ToShortDateString();
                };
                datePickerFragment.Show(FragmentManager, null);
            }
            // The open-range sentinels are shown as "Any" or left blank rather than as extreme
            // dates.
            void RefreshUI()
            {
                shipViaBtn.Text = shipVia != null ? shipVia.Name : "Any";
                shipDateFromBtn.Text = shipDateFrom != DateTime.MinValue ? shipDateFrom.ToShortDateString() : "";
                shipDateToBtn.Text = shipDateTo != DateTime.MaxValue ? shipDateTo.ToShortDateString() : "";
            }

            // Restores the defaults and updates only the button texts; the result is sent only
            // when Apply is pressed.
            void ResetButton_Click(object sender, EventArgs e)
            {
                sortBy = SortBy.ShipDate;
                shipDateFrom = DateTime.MinValue;
                shipDateTo = DateTime.MaxValue;
                shipVia = null;

                RefreshUI();
            }

            // The keys here must match the ones read in the parent's OnActivityResult.
            void ApplyButton_Click(object sender, EventArgs e)
            {
                var result = new Intent();
                result.PutExtra("ShipViaId", shipVia != null ? shipVia.Id : 0);
                result.PutExtra("DateFrom", shipDateFrom.Ticks);
                result.PutExtra("DateTo", shipDateTo.Ticks);
                result.PutExtra("Sorting", (int)sortBy);
                SetResult(Result.Ok, result);
                Finish();
            }

            // This 123 belongs to this activity's own requests and is separate from the parent's.
            void ShipviaButton_Click(object sender, EventArgs e)
            {
                var intent = new Intent(this, typeof(ShipViaListActivity));
                StartActivityForResult(intent, 123);
            }

            protected override void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data)
            {
                if (requestCode == 123 && resultCode == Result.Ok)
                {
                    shipVia = ShipVia.Find(data.GetIntExtra("ShipViaId", 0));
                    shipViaBtn.Text = shipVia.Name;
                }
            }


            // Back returns Canceled so the parent keeps its current filters; returning true
            // consumes every key.
            public override bool OnKeyDown([GeneratedEnum] Keycode keyCode, KeyEvent e)
            {
                if (keyCode == Keycode.Back)
                {
                    var result = new Intent();
                    SetResult(Result.Canceled, result);
                    Finish();
                }

                return true;
            }

            protected override void OnDestroy()
            {
                base.OnDestroy();

                GC.Collect();
            }

            // Single-choice list of every ship via, with a name search. Done returns the id of the
            // ticked entry.
            [Activity(Label = "Select Ship Via", ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait, ConfigurationChanges = Android.Content.PM.ConfigChanges.Locale | Android.Content.PM.ConfigChanges.Orientation | Android.Content.PM.ConfigChanges.ScreenSize, LaunchMode = Android.Content.PM.LaunchMode.SingleTop, Exported = true)]
            [IntentFilter(new[] { "elmetro.ShipViaList" }, Categories = new[] { "android.intent.category.DEFAULT" })]
            protected class ShipViaListActivity : ElmetroActivityEx
            {
                Button doneButton;
                ListView listview;
                SearchView searchView;
                // Full wrapper list; the adapter may show a filtered subset that shares these same
                // objects, so a tick made while filtering stays on the full list.
                List<T> list;
                ListAdapter adapter;
                // Tracks the ticked wrapper so Select can untick it, which keeps at most one entry
                // selected.
                T lastSelected;

                protected override void OnCreate(Bundle savedInstanceState)
                {
                    base.OnCreate(savedInstanceState);

                    SetContentView(Resource.Layout.ShipViaListLayout);

                    this.RequestedOrientation = Android.Content.PM.ScreenOrientation.Portrait;

                    list = new List<T>();
                    list.AddRange(ShipVia.List.Select(x => new T { ShipVia = x }));

                    doneButton = FindViewById<Button>(Resource.Id.okButton);
                    doneButton.Click += DoneButton_Click;

                    listview = FindViewById<ListView>(Resource.Id.listview);

                    adapter = new ListAdapter(this, list);
                    listview.Adapter = adapter;

                    searchView = FindViewById<SearchView>(Resource.Id.events_search);
                    searchView.SetQueryHint("Search Ship Via");
                    searchView.SetIconifiedByDefault(true);
                    searchView.QueryTextChange += SearchBar_QueryTextChange;
                }

                void DoneButton_Click(object sender, EventArgs e)
                {
                    // Select keeps at most one entry ticked, so the first match is the only one.
                    var selected = list.FirstOrDefault(x => x.Selected);

                    if (selected == null)
                    {
                        ActivityExtensionMethods.DisplayDialog(this, GetString(Resource.String.warning), "Please select a ship via before continue");
                        return;
                    }
                    var result = new Intent();
                    result.PutExtra("ShipViaId", selected.ShipVia.Id);
                    SetResult(Result.Ok, result);
                    Finish();
                }

                void SearchBar_QueryTextChange(object sender, SearchView.QueryTextChangeEventArgs e)
                {
                    // Case-insensitive substring match on the name; only the adapter's view
                    // changes, and list keeps every entry.
                    adapter.sites = list.Where(x => x.ShipVia.Name.ToLowerInvariant().Contains(e.NewText.ToLowerInvariant())).ToList();
                    listview.Adapter = adapter;
                    adapter.NotifyDataSetChanged();
                }

                public override bool OnKeyDown([GeneratedEnum] Keycode keyCode, KeyEvent e)
                {
                    if(keyCode == Keycode.Back)
                    {
                        var result = new Intent();
                        SetResult(Result.Canceled, result);
                        Finish();
                    }
                    return true;
                }

                // Wrapper pairing a ship via with its tick state; as a Java.Lang.Object it can sit
                // in a radio button's Tag.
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
                        : base()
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
                        // Uses the ship via id as the row id, not the position.
                        return sites[position].ShipVia.Id;
                    }


                    /// <summary>
                    /// The click handler is attached only when a row is first inflated. Recycled
                    /// rows keep that handler but get a new Tag, so a click always resolves the
                    /// item the row currently shows.
                    /// </summary>
                    public override View GetView(int position, View convertView, ViewGroup parent)
                    {
                        var isNew = false;
                        var view = convertView;
                        if (view == null)
                        {
                            view = activity.LayoutInflater.Inflate(Resource.Layout.ShipVia_Item_Layout, parent, false);
                            isNew = true;
                        }

                        T t = sites[position];
                        RadioButton rb = view.FindViewById<RadioButton>(Resource.Id.radioButton);
                        rb.Text = t.ShipVia.Name;
                        rb.Checked = t.Selected;
                        rb.Tag = t;

                        if (isNew)
                            rb.Click += View_Click;

                        return view;
                    }

                    void View_Click(object sender, EventArgs e)
                    {
                        var rb = sender as RadioButton;
                        activity.Select(rb.Tag as T);
                    }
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

                // Moves the single tick to t, then points the adapter back at the full list, which
                // drops any search filter from the display.
                protected void Select(T t)
                {
                    if (lastSelected != null)
                        lastSelected.Selected = false;

                    t.Selected = true;
                    lastSelected = t;

                    adapter.sites = list;
                    adapter.NotifyDataSetChanged();
                }
            }
        }

        // Binds Header rows to the order row layout; checkbox changes are written straight into
        // the shared Header objects.
        class OrdersAdapter : BaseAdapter
        {
            StartRouteReturnByOrderActivity activity;
            List<Header> list;

            public OrdersAdapter(StartRouteReturnByOrderActivity context, List<Header> list)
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
                // Position doubles as the id; the order itself travels in the view Tag.
                return position;
            }

            public override View GetView(int position, View convertView, ViewGroup parent)
            {
                var isNewView = convertView == null;
                var view = convertView ?? activity.LayoutInflater.Inflate(Resource.Layout.StartRouteReturnByOrderRowLayout, parent, false);

                Header h = list[position];
                ShipOrder order = h.Order;

                TextView orderNumberView = view.FindViewById(Resource.Id.orderNumberTextView) as TextView;
                TextView shippedDateView = view.FindViewById(Resource.Id.shippedDateTextView) as TextView;
                TextView shipViaView = view.FindViewById(Resource.Id.shipViaTextView) as TextView;
				TextView salesOrdersView = view.FindViewById(Resource.Id.orderNumbersTextView) as TextView;
                CheckBox chebox = view.FindViewById(Resource.Id.checkBox) as CheckBox;

                orderNumberView.Text = "Pack #: " + order.RefNumber;
                shippedDateView.Text = "Shipped Date: " + order.ShippedDate.ToShortDateString();
                shipViaView.Text = "Ship Via: " + (order.ShipVia != null ? order.ShipVia.Name : "");
				salesOrdersView.Text = "Orders #: " + order.SalesOrders;

                // A MinValue ship date means the order has no date, so the line is hidden.
                if (order.ShippedDate == DateTime.MinValue)
                    shippedDateView.Visibility = ViewStates.Gone;
                else
                    shippedDateView.Visibility = ViewStates.Visible;

                chebox.Checked = h.Selected;
                // The checkbox Tag carries the Header and the row Tag carries the order, so a
                // reused row always points at the item it currently shows.
                chebox.Tag = h;

                view.Tag = order;

                // Handlers are added once per inflated view; adding them again on every reuse
                // would fire them more than once per tap.
                if (isNewView)
                {
                    view.Click += View_Click;
                    chebox.Click += CheckBox_Click;
                }

                return view;
            }

            /// <summary>
            /// Copies the new checked state into the Header, which is the same object held in
            /// headers, so Complete and Cancel see it.
            /// </summary>
            void CheckBox_Click(object sender, EventArgs e)
            {
                var header = (sender as CheckBox).Tag as Header;
                header.Selected = (sender as CheckBox).Checked;
            }

            /// <summary>
            /// Tapping a row, outside its checkbox, opens that order's detail screen by pack id.
            /// </summary>
            void View_Click(object sender, EventArgs e)
            {
                var order = (sender as View).Tag as ShipOrder;
                var intent = new Intent(activity, typeof(RouteReturnByOrderDetailActivity));
                intent.PutExtra("OrderIdIntent", order.PackId);
                activity.StartActivity(intent);
            }
        }
	}
}
