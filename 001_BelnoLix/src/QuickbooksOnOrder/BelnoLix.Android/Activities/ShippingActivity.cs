/*
 * Downloads shipments on a pool thread and shows them in a ListView, narrowed by a set of ship-via
 * ids, an inclusive ship-date range and a text search on reference numbers. The filter state lives
 * in fields of the outer activity. The nested filter activity is started for a result: it receives
 * that state as intent extras ("selectedSvs" int array, "DateFrom"/"DateTo" tick counts) and
 * returns it the same way, after which the list is rebuilt. Every rebuild goes through
 * CreateAdapter, which runs FillList and installs a fresh adapter. Tapping a row or scanning a
 * pack QR opens ShipOrderActivity with a pack id for entries whose Id is 0, or ShipActivity with
 * the shipment id otherwise.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Database;
using Android.Net;
using Android.OS;
using Android.Provider;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;
using DrameTia;
using Object = Java.Lang.Object;
using View = Android.Views.View;

namespace BelnoLix
{
    /// <summary>
    /// Locked to portrait and launched SingleTop, so a second start reuses the top instance instead
    /// of stacking another list.
    /// </summary>
    [Activity (Label="Shipping", ScreenOrientation = ScreenOrientation.Portrait, LaunchMode = LaunchMode.SingleTop, Exported=true, ConfigurationChanges = ConfigChanges.ScreenSize | ConfigChanges.Orientation | ConfigChanges.Locale)]
    [IntentFilter(new[] { "elmetro.ShipmentList" }, Categories = new[] { "android.intent.category.DEFAULT" })]
    public class ShipmentListActivity : DrameTia.ElmetroScanActivityEx
    {
        Button refreshButton;
        SearchView searchView;
        Button filterButton;
        ListView listview;
        // Full downloaded list, null until the first Refresh succeeds; filteredList is what the
        // adapter displays.
        List<Shipment> shipments;
        List<Shipment> filteredList = new List<Shipment>();

        // Held lower-cased; an empty string means no text filter is applied.
        string searchCriteria = "";

        // Ids of the ship vias to keep; an empty array keeps only shipments with no ShipVia.
        int[] selectedSvs;
        // Matched in OnActivityResult to recognise the filter screen's reply.
        const int searchReqCode = 123;
        // The MinValue..MaxValue default admits every ship date.
        DateTime shipDateFrom = DateTime.MinValue;
        DateTime shipDateTo = DateTime.MaxValue;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            InitializeActivity();
            // Starts with every known ship via selected, so nothing is hidden before the user
            // filters. This runs before OnResume, whose Refresh reads it.
            selectedSvs = DrameTia.ShipVia.List.Select(x => x.Id).ToArray();
        }

        void InitializeActivity()
        {
            SetContentView(Resource.Layout.ShipmentList);
            RequestedOrientation = ScreenOrientation.Portrait;

            refreshButton = FindViewById<Button>(Resource.Id.shipping_refresh);
            searchView = FindViewById<SearchView>(Resource.Id.shipping_searchview);
            filterButton = FindViewById<Button>(Resource.Id.shipping_filter);
            listview = FindViewById<ListView>(Resource.Id.shipping_listview);
            refreshButton.Click += RefreshButton_Click;

            searchView.SetIconifiedByDefault(true);
            searchView.QueryTextChange += SearchBar_QueryTextChange;
            filterButton.Click += FilterButton_Click;
        }

        void FilterButton_Click(object sender, EventArgs e)
        {
            Intent intent = new Intent(this, typeof(FilterShipmentsActivity));
            // The current state is passed so the filter screen opens showing it.
            intent.PutExtra("selectedSvs", selectedSvs);
            intent.PutExtra("DateFrom", shipDateFrom.Ticks);
            intent.PutExtra("DateTo", shipDateTo.Ticks);
            StartActivityForResult(intent, searchReqCode);
        }

        protected override void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data)
        {
            // A Canceled reply, sent by the filter screen's back key, leaves the current filters
            // untouched.
            if (requestCode == searchReqCode && resultCode == Result.Ok)
            {
                selectedSvs = data.GetIntArrayExtra("selectedSvs");
                // Ticks restore the exact DateTime values, including the MinValue and MaxValue
                // sentinels for open bounds.
                shipDateFrom = new DateTime(data.GetLongExtra("DateFrom", 0));
                shipDateTo = new DateTime(data.GetLongExtra("DateTo", 0));
                CreateAdapter();
            }
        }

        void SearchBar_QueryTextChange(object sender, SearchView.QueryTextChangeEventArgs e)
        {
            // Lower-cased once here so FillList can compare against lower-cased reference numbers.
            searchCriteria = e.NewText.ToLower();
            CreateAdapter();
        }

        protected override void OnResume ()
        {
            base.OnResume ();

            // When the logged-out flag is set, the resume neither registers state nor downloads.
            if (DrameTia.ElmetroActivityEx.loguedOut)
                return;

            try
            {
                // Registers this activity in the tracked state list once; later resumes find the
                // existing entry and add nothing.
                ActivityState state = ActivityState.GetState(GetType().FullName) ;
                if (state == null)
                {
                    state = new ActivityState();
                    state.ActivityType = GetType().FullName;
                    ActivityState.AddState(state);
                }
            }
            catch (Exception ex)
            {
                Logger.CreateLog(ex);
            }

            // Every resume downloads again, so returning from a ship screen shows fresh counts.
            LoadNextActivity();
            Refresh();
        }

        // Returns true for every key, so no key gets default handling; Back navigates explicitly
        // instead of simply finishing.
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
            var type = typeof(NewMainActivity);
            Intent nextActivity = new Intent(this, type);

            // Trims the tracked states back to the main screen's entry, matching the activities
            // that ClearTop removes.
            ActivityState.RemoveStatesUntilGetType(type.FullName);
            
            // ClearTop brings the existing main activity to the front and finishes the activities
            // above it, including this one.
            nextActivity.AddFlags(ActivityFlags.ClearTop);
            StartActivity(nextActivity);
        }

        void RefreshButton_Click(object sender, EventArgs e)
        {
            Refresh();
        }

        public void Refresh()
        {
            // The dialog is dismissed on the UI thread in the finally block on both success and
            // failure.
            ProgressDialog pd = ProgressDialog.Show(this, "", "Loading", true);

            // The download runs off the UI thread. shipments is assigned on the pool thread and
            // read later on the UI thread in CreateAdapter.
            System.Threading.ThreadPool.QueueUserWorkItem((state) =>
            {
                bool error = false;

                try
                {
                    shipments = DataAccessEx.GetShipments();
                }
                catch (Exception ex)
                {
                    Logger.CreateLog(ex);
                    // On failure shipments keeps its previous value and the adapter is not
                    // rebuilt.
                    error = true;
                }
                finally
                {
                    // Dialog and list changes must happen on the UI thread.
                    RunOnUiThread(() =>
                    {
                        pd.Dismiss();
                        if (error)
                        {
                            this.DisplayDialog(GetString(Resource.String.downloadrejected), "Error downloading shipments");
                        }
                        else
                        {
                            CreateAdapter();
                        }
                    });
                }
            });
        }

        void FillList()
        {
            // A null download is treated as empty. Entries with no ShipVia pass the ship-via test
            // whatever the selection.
            filteredList = (shipments ?? new List<Shipment>()).Where(x =>
            {
                if (x.ShipVia == null || selectedSvs.Contains(x.ShipVia.Id))
                {
                    // Both bounds are inclusive and compare time of day too. A shipment with no
                    // date (MinValue) passes only while the From bound is still MinValue.
                    if (x.ShipDate >= shipDateFrom && x.ShipDate <= shipDateTo)
                        return true;    
                }
                return false;
            })
            .ToList();


            // Plain substring match, e.g. search "12" keeps RefNumber "A120" but not "A1-2".
            if (!string.IsNullOrEmpty(searchCriteria))
            {
                filteredList = filteredList
                .Where(x => x.RefNumber.ToLower().Contains(searchCriteria))
            .ToList();
            }

            // Ascending by ship date, with undated entries (MinValue) treated as MaxValue so they
            // sort to the end.
            filteredList = filteredList.OrderBy(x => x.ShipDate == DateTime.MinValue ? DateTime.MaxValue : x.ShipDate).ToList();
        }

        void CreateAdapter()
        {
            FillList();
            // A new adapter replaces the old one on each rebuild, so the list always reflects the
            // latest filteredList.
            listview.Adapter = new ListAdapter(this, filteredList);
        }

        // Binds Shipment items to ShipmentCellView rows; the row position serves as the item id.
        class ListAdapter : BaseAdapter
        {
            protected ShipmentListActivity activity;
            protected List<Shipment> items;

            public ListAdapter(ShipmentListActivity activity, List<Shipment> items)
            {
                this.activity = activity;
                this.items = items;
            }

            public override int Count
            {
                get { return items.Count; }
            }

            public override Object GetItem(int position)
            {
                // Shipment is returned as a Java.Lang.Object, which is also what lets it be stored
                // in a view's Tag.
                return items[position];
            }

            public override long GetItemId(int position)
            {
                return position;
            }

            public override View GetView(int position, View convertView, ViewGroup parent)
            {
                bool newView = false;
                View view = convertView;

                // A recycled view already carries a click handler, so one is attached only to
                // freshly inflated views.
                if (view == null)
                    newView = true;

                view = view ?? activity.LayoutInflater.Inflate(Resource.Layout.ShipmentCellView, parent, false);

                var item = items[position];

                var lblOrderList = view.FindViewById<TextView>(Resource.Id.orderslist_label);
                var lblPackedOrders = view.FindViewById<TextView>(Resource.Id.orderslist_packedorders);
                var lblPendingOrders = view.FindViewById<TextView>(Resource.Id.orderslist_pending);
                var lblShipDate = view.FindViewById<TextView>(Resource.Id.orderslist_shipdate);
                var lblShipVia = view.FindViewById<TextView>(Resource.Id.orderslist_shipvia);


                // The BrarenoCustomization setting only changes the label wording.
                if (Config.BrarenoCustomization)
                {
                    lblOrderList.Text = "Job: " + item.RefNumber;
                }
                else
                {
                    lblOrderList.Text = "Shipment: " + item.RefNumber;
                }
                // Entries with Id 0 stand for packs rather than shipments. This label replaces the
                // one set above, and commas in RefNumber become line breaks, so "P1,P2" shows on
                // two lines.
                if (item.Id == 0)
                {
                    lblOrderList.Text = "Pack #: " + item.RefNumber.Replace(',', '\n');
                }
                lblPackedOrders.Text = "Packs Ready To Be Shipped: " + item.PackIds.Count;
                lblPendingOrders.Text = "Pending Pick Orders: " + item.PicksCount;
                // The pending-picks line is hidden when the count is zero.
                lblPendingOrders.Visibility = item.PicksCount > 0 ? ViewStates.Visible : ViewStates.Gone;
                lblShipDate.Text = "Ship Date: " + (item.ShipDate != DateTime.MinValue ? item.ShipDate.ToShortDateString() : "");
                lblShipVia.Text = "Ship Via: " + (item.ShipVia != null ? item.ShipVia.Name : "");
                
                // The tag is reset on every bind, so a recycled view's handler always reads the
                // shipment now shown.
                view.Tag = item;

                if (newView)
                    view.Click += View_Click;

                return view;
            }

            void View_Click(object sender, EventArgs e)
            {
                View view = sender as View;
                Shipment shipment = view.Tag as Shipment;

                // A pack entry opens ShipOrderActivity with its first pack id; other entries open
                // ShipActivity by shipment id.
                if (shipment.Id == 0)
                {
                    Intent i = new Intent(activity, typeof(ShipOrderActivity));
                    i.PutExtra("PackId", shipment.PackIds[0]);
                    activity.StartActivity(i);
                    return;
                }

                Intent intent = new Intent(activity, typeof(ShipActivity));
                intent.PutExtra("ShipmentId", shipment.Id);
                activity.StartActivity(intent);
            }
        }

        // Scanner callback, marshalled to the UI thread. The scanner is marked busy and then
        // released on every exit path, including the exception path.
        public override void OnDecodeDataQR(object sender, EventArgs e)
        {
            RunOnUiThread(() =>
            {
                Logger.CreateLog("NewOrderActivity OnDecodeDataQR");
                try
                {
                    SetScannerWorking();

                    BarcodeDecoder result = sender as BarcodeDecoder;

                    if (!result.IsValid)
                    {
                        this.DisplayDialog(GetString(Resource.String.warning), "The scanned barcode is not in the correct format");
                        ReleaseScanner();
                        return;
                    }

                    // comparar lo del QR con el posible pack id
                    if (result.PackId != 0)
                    {
                        // Searches the full download rather than filteredList, so a scanned pack
                        // is found even when filters hide its shipment.
                        var shipment = shipments.FirstOrDefault(x => x.PackIds.Contains(result.PackId));
                        if (shipment == null)
                        {
                            this.DisplayDialog(GetString(Resource.String.warning), "Shipment not found for pack id " + result.PackId);
                            ReleaseScanner();
                            return;
                        }

                        // The pack belongs to a pack-only entry, so it goes to ShipOrderActivity
                        // like a tapped pack row.
                        if (shipment.Id == 0)
                        {
                            Intent i = new Intent(this, typeof(ShipOrderActivity));
                            i.PutExtra("PackId", result.PackId);
                            StartActivity(i);
                            ReleaseScanner();
                            return;
                        }

                        Intent intent = new Intent(this, typeof(ShipActivity));
                        intent.PutExtra("ShipmentId", shipment.Id);
                        // ShipActivity receives the scanned pack in addition to the shipment id.
                        intent.PutExtra("ScannedPack", result.PackId);
                        StartActivity(intent);
                    }
                    else
                    {
                        this.DisplayDialog(GetString(Resource.String.warning), "Please scan a valid QR for packed order");
                        ReleaseScanner();
                        return;
                    }

                    // Reached only after ShipActivity has been started.
                    ReleaseScanner();
                }
                catch (Exception ex)
                {
                    ReleaseScanner();
                    ActivityExtensionMethods.ManageException(ex);
                }
            });
        }

        // Lets the user choose ship vias and a ship-date range, then returns them to the list
        // screen through SetResult.
        [Activity(Label = "Filter Packages", ScreenOrientation = ScreenOrientation.Portrait, LaunchMode = LaunchMode.SingleTop, Exported = true, ConfigurationChanges = ConfigChanges.ScreenSize | ConfigChanges.Orientation | ConfigChanges.Locale)]
        [IntentFilter(new[] { "elmetro.FilterPackages" }, Categories = new[] { "android.intent.category.DEFAULT" })]
        protected class FilterShipmentsActivity : ElmetroActivityEx
        {
            Button doneButton;
            Button resetButton;
            ListView list;
            SearchView searchView;
            // One wrapper per known ship via. The adapter may show a searched subset, but it holds
            // the same wrapper objects, so checks survive searching.
            List<T> shipVias;
            ListAdapter adapter;

            Button shipDateFromBtn;
            Button shipDateToBtn;

            DateTime shipDateFrom = DateTime.MinValue;
            DateTime shipDateTo = DateTime.MaxValue;

            string searchCriteria = "";

            protected override void OnCreate(Bundle savedInstanceState)
            {
                base.OnCreate(savedInstanceState);
                SetContentView(Resource.Layout.FilterSiteLayout);

                RequestedOrientation = ScreenOrientation.Portrait;
                // The caller must supply this extra; every ship via whose id it contains starts
                // checked.
                int[] selectedSvs = this.Intent.GetIntArrayExtra("selectedSvs");

                shipVias = new List<T>();
                foreach (var item in DrameTia.ShipVia.List)
                {
                    shipVias.Add(new T { ShipVia = item, Selected = selectedSvs.Contains(item.Id) });
                }

                doneButton = FindViewById<Button>(Resource.Id.filter_sites_done);
                doneButton.Click += DoneButton_Click;
                resetButton = FindViewById<Button>(Resource.Id.filter_sites_reset);
                resetButton.Click += ResetButton_Click;
                list = FindViewById<ListView>(Resource.Id.filter_sites_list);
                adapter = new ListAdapter(this, shipVias);
                list.Adapter = adapter;
                searchView = FindViewById<SearchView>(Resource.Id.filter_sites_searchview);
                searchView.SetQueryHint("Search Ship Via");
                searchView.SetIconifiedByDefault(true);
                searchView.QueryTextChange += SearchBar_QueryTextChange;

                shipDateFromBtn = FindViewById<Button>(Resource.Id.shipdate_from_btn);
                shipDateToBtn = FindViewById<Button>(Resource.Id.shipdate_to_btn);
                shipDateFromBtn.Click += ShipDateFromBtn_Click;
                shipDateToBtn.Click += ShipDateToBtn_Click;

                // A missing extra defaults to 0 ticks, i.e. MinValue.
                shipDateFrom = new DateTime(Intent.GetLongExtra("DateFrom", 0));
                shipDateTo = new DateTime(Intent.GetLongExtra("DateTo", 0));
                // A zero To bound is read as an open end rather than the earliest date.
                if (shipDateTo == DateTime.MinValue) shipDateTo = DateTime.MaxValue;
                // An empty button caption marks an open bound.
                shipDateFromBtn.Text = shipDateFrom != DateTime.MinValue ? shipDateFrom.ToShortDateString() : "";
                shipDateToBtn.Text = shipDateTo != DateTime.MaxValue ? shipDateTo.ToShortDateString() : "";
            }

            void RefreshList()
            {
                // Only the visible ship vias change; hidden ones keep their checked state and are
                // still returned on Done.
                adapter.sites = shipVias
                .Where(x => x.ShipVia.Name.ToLowerInvariant().Contains(searchCriteria))
                .ToList();
                // The adapter is re-set before the notify so the ListView rebinds against the new
                // subset.
                list.Adapter = adapter;
                adapter.NotifyDataSetChanged();
            }

            void ResetButton_Click(object sender, EventArgs e)
            {
                // Reset opens both date bounds and checks every ship via, but keeps the current
                // search text for the redisplay.
                this.shipDateFrom = DateTime.MinValue;
                this.shipDateTo = DateTime.MaxValue;
                shipDateFromBtn.Text = shipDateFrom != DateTime.MinValue ? shipDateFrom.ToShortDateString() : "";
                shipDateToBtn.Text = shipDateTo != DateTime.MaxValue ? shipDateTo.ToShortDateString() : "";
                foreach (var item in shipVias)
                    item.Selected = true;
                RefreshList();
            }


            void ShipDateToBtn_Click(object sender, EventArgs e)
            {
                DatePickerDialogFragmentEX dialg = new DatePickerDialogFragmentEX(this, this.shipDateTo);
                // The picker passes the chosen DateTime as the event sender.
                dialg.DateSet += (sender1, e1) =>
                {
                    var date = (DateTime)sender1;
                    this.shipDateTo = date;
                    shipDateToBtn.Text = date.ToShortDateString();
                };
                dialg.Show(FragmentManager, null);
            }

            void ShipDateFromBtn_Click(object sender, EventArgs e)
            {
                DatePickerDialogFragmentEX dialg = new DatePickerDialogFragmentEX(this, this.shipDateFrom);
                dialg.DateSet += (sender1, e1) =>
                {
                    var date = (DateTime)sender1;
                    this.shipDateFrom = date;
                    shipDateFromBtn.Text = date.ToShortDateString();
                };
                dialg.Show(FragmentManager, null);
            }


            void DoneButton_Click(object sender, EventArgs e)
            {
                // Ids come from all wrappers, not only the visible ones. With none checked the
                // array is empty, and the list screen then keeps only shipments with no ShipVia.
                int[] selectedSvs = shipVias
                .Where(x => x.Selected)
                .Select(x => x.ShipVia.Id)
                .ToArray();

                Intent intent = new Intent();
                intent.PutExtra("selectedSvs", selectedSvs);
                intent.PutExtra("DateFrom", shipDateFrom.Ticks);
                intent.PutExtra("DateTo", shipDateTo.Ticks);
                // Finish returns control to the list screen's OnActivityResult with this intent.
                SetResult(Result.Ok, intent);
                Finish();
            }

            void SearchBar_QueryTextChange(object sender, SearchView.QueryTextChangeEventArgs e)
            {
                searchCriteria = e.NewText.ToLowerInvariant();
                RefreshList();
            }

            // Back replies Canceled so the list screen keeps its filters. Every key is consumed.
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

            // Releases the managed wrappers of the list and search views, then forces a
            // collection.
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

            // Pairs a ship via with its checked flag. It derives from Java.Lang.Object so it can
            // be returned from GetItem and stored in a view Tag.
            protected class T : Object
            {
                public ShipVia ShipVia { get; set; }
                public bool Selected { get; set; }
            }

            class ListAdapter : BaseAdapter
            {
                FilterShipmentsActivity activity;
                public List<T> sites;

                public ListAdapter(FilterShipmentsActivity context, List<T> sites)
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
                /// Uses the ship via id as the row id instead of the position.
                /// </summary>
                public override long GetItemId(int position)
                {
                    return sites[position].ShipVia.Id;
                }

                public override View GetView(int position, View convertView, ViewGroup parent)
                {
                    bool newView = false;
                    View view = convertView;

                    if (view == null)
                        newView = true;

                    view = view ?? activity.LayoutInflater.Inflate(Resource.Layout.FilterSiteCell, parent, false);

                    var item = sites[position];

                    // The row's checkbox carries both the name and the checked state.
                    var text = view.FindViewById<CheckBox>(Resource.Id.filtersite_cell_text);
                    text.Text = item.ShipVia.Name;
                    text.Checked = item.Selected;

                    // The tag goes on the checkbox, not the row, because the click handler is
                    // attached to the checkbox.
                    text.Tag = item;

                    if (newView)
                        text.Click += View_Click;

                    return view;
                }

                void View_Click(object sender, EventArgs e)
                {
                    CheckBox view = sender as CheckBox;
                    T item = view.Tag as T;
                    // Writes the toggle straight into the shared wrapper, which DoneButton_Click
                    // later reads.
                    item.Selected = view.Checked;
                }
            }
        }
    }
}
