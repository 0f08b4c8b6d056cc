/*
 * Shows a paged list of orders to pick. It loads order headers on a background thread through
 * DataAccessEx, then lists pick-up orders first and the rest after them, each group sorted by the
 * chosen sort order. Filter values (inventory filter, ship via, ship date range, sorting, page
 * size) are held in fields and passed to a nested filter screen as intent extras. They come back
 * under the same keys and are mirrored as strings into an ActivityState entry named after this
 * activity's type, which OnCreate reads back. Tapping a row records it as the last selected order
 * and opens a loading screen or a confirmation screen, depending on its completion percentage and
 * whether OrderEx.Find returns it. The filter screen in turn opens a nested, searchable,
 * single-choice ship-via list whose result comes back through OnActivityResult.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using BelnoLix.Activities;
using DrameTia;
using System.Threading;

namespace BelnoLix
{
    /// <summary>
    /// Registered with the "elmetro.NewOrderHeader" action and locked to portrait; because
    /// orientation, keyboard and screen-size changes are declared here, Android hands them to the
    /// running activity instead of recreating it, so the loaded list and field values survive
    /// rotation.
    /// </summary>
    [Activity(Label = "Order List", MainLauncher = false, LaunchMode = LaunchMode.Singletop, ConfigurationChanges = ConfigChanges.Orientation | ConfigChanges.KeyboardHidden | ConfigChanges.ScreenSize, ScreenOrientation = ScreenOrientation.Portrait, Exported = true)]
    [IntentFilter(new[] { "elmetro.NewOrderHeader" }, Categories = new[] { "android.intent.category.DEFAULT" })]
    public class NewOrderHeaderActivity : PagingActivity
    {
        #region Private Members
        Button refreshButton;
        Button filterButton;
        Button clearSelection;
        // Hidden at the end of InitializeActivity, so GroupButton_Click only runs if something
        // makes the button visible again.
        Button groupButton;

        // Starts as the enum default 0 (ShowAll) until OnCreate or OnActivityResult overwrites it;
        // the filter screen's own default is ReadyToBePicked.
        FilterByInventory currentFilter;
        // DateAsc orders each group in Filter by creation date, oldest first.
        SortBy sortBy = SortBy.DateAsc;
        // SearchBy values start at 1, while the search dialog's choice index starts at 0, so
        // SearchByButton_Click subtracts and adds 1 when converting.
        SearchBy searchBy = SearchBy.PickNumber;
        // 0 is what the filter screen returns when no ship via is chosen; the value goes straight
        // to GetOrderHeaders and to ShipVia.Find in the filter screen.
        int shipViaId = 0;
        // MinValue and MaxValue act as an open range; the filter screen shows an empty button
        // label for either, and only the Ticks values are sent to GetOrderHeaders.
        DateTime shipDateFrom = DateTime.MinValue;
        DateTime shipDateTo = DateTime.MaxValue;
        // UniqueId of the last tapped order: Refresh scrolls to it and the adapter paints its row
        // in Config.BlueColor. The page navigation overrides reset it to an empty string so no row
        // on another page is highlighted.
        string lastOrderSelected = "";
        #endregion

        // Builds the views first and only then restores saved filter values, so the first load in
        // OnResume uses the restored values.
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            InitializeActivity();

            // The entry is keyed by the full type name. All values are stored as strings, which is
            // why they are converted back with Convert.ToInt32 and ToInt64; a date is stored as
            // its Ticks.
            var pagingState = ActivityState.GetState(GetType().FullName);
            if (pagingState != null)
            {
                currentFilter = (FilterByInventory)Convert.ToInt32(pagingState.State["FilterByInventory"]);
                shipViaId = Convert.ToInt32(pagingState.State["ShipViaId"]);
                shipDateFrom = new DateTime(Convert.ToInt64(pagingState.State["DateFrom"]));
                shipDateTo = new DateTime(Convert.ToInt64(pagingState.State["DateTo"]));
                sortBy = (SortBy)Convert.ToInt32(pagingState.State["Sorting"]);
            }

            // Releases the managed wrapper of the launching intent; nothing later in this class
            // reads Intent again.
            Intent.Dispose();
        }

        protected override void InitializeActivity()
        {
            // The layout has to be set before the FindViewById calls below, or they would find no
            // buttons.
            SetContentView(Resource.Layout.new_order_list);
            RequestedOrientation = ScreenOrientation.Portrait;

            base.InitializeActivity();

            refreshButton = FindViewById<Button>(Resource.Id.refreshButton);
            filterButton = FindViewById<Button>(Resource.Id.filterButton);
            clearSelection = FindViewById<Button>(Resource.Id.clearSelection);
            groupButton = FindViewById<Button>(Resource.Id.groupButton);

            refreshButton.Click += RefreshButton_Click;
            filterButton.Click += FilterButton_Click;
            clearSelection.Click += ClearSelection_Click;
            groupButton.Click += GroupButton_Click;
            // searchByButton is not declared in this class and comes from PagingActivity.
            searchByButton.Click += SearchByButton_Click;

            groupButton.Visibility = ViewStates.Gone;
        }

        void RefreshButton_Click(object sender, EventArgs e)
        {
            RefreshButton();
        }

        protected override void LastPage_Click(object sender, EventArgs e)
        {
            // Clears the highlight before the base class moves to another page.
            lastOrderSelected = "";
            base.LastPage_Click(sender, e);
        }

        protected override void FirstPage_Click(object sender, EventArgs e)
        {
            lastOrderSelected = "";
            base.FirstPage_Click(sender, e);
        }

        protected override void NextButton_Click(object sender, EventArgs e)
        {
            lastOrderSelected = "";
            base.NextButton_Click(sender, e);
        }

        protected override void PreviousButtton_Click(object sender, EventArgs e)
        {
            lastOrderSelected = "";
            base.PreviousButtton_Click(sender, e);
        }

        void GroupButton_Click(object sender, EventArgs e)
        {
            // Only checked rows count. For example, with one box checked the list has 1 entry and
            // the error dialog is shown; with two or more the method returns without doing
            // anything else.
            var list = headers.Where(x => x.Selected).ToList();
            if (list.Count < 2)
            {
                this.DisplayDialog(GetString(Resource.String.generic_error), "A group of orders to pick must have at least 2 orders. Please select 2 or more orders to create the group");
                return;
            }
        }
        
        // Unchecks every row and redraws through Refresh, which re-sorts the rows already loaded
        // without fetching from the server again.
        void ClearSelection_Click(object sender, EventArgs e)
        {
            foreach (var header in headers)
                header.Selected = false;

            Refresh();
        }

        void SearchByButton_Click(object sender, EventArgs e)
        {
            AlertDialog.Builder alert = new AlertDialog.Builder(this);
            alert.SetTitle("Search By");
            // Converts the stored enum to a zero-based list index; Client (3), for example,
            // selects index 2, "Customer Name".
            int which = (int)searchBy - 1;
            // The fourth entry always maps to SearchBy.Shipment (4); only its label changes with
            // Config.BrarenoCustomization.
            var list = new List<string> { "Pick Number", "Order Number", "Customer Name", Config.BrarenoCustomization ? "Job Number" : "Shipment Number"};
            // The tap only updates the captured local variable; searchBy itself changes only when
            // OK is pressed.
            alert.SetSingleChoiceItems(list.ToArray(), which,  (a, l) => {
                which = l.Which;
            });

            // Not cancelable, so the dialog closes only through OK or Cancel.
            alert.SetCancelable(false);
            alert.SetPositiveButton(GetString(Resource.String.generic_ok), (o, s) =>
            {
                // Index 3, for example, becomes SearchBy.Shipment (4).
                searchBy = (SearchBy)(which + 1);

                // Reloads at once only when search text is already entered; otherwise the new mode
                // is simply kept for the next search.
                if (!String.IsNullOrEmpty(searchCriteria))
                    RefreshButton();
            });

            // Cancel leaves searchBy unchanged.
            alert.SetNegativeButton(GetString(Resource.String.generic_cancel), (o, s) =>
            {
                
            });

            Dialog dialog = alert.Create();
            dialog.Show();
        }

        protected override void OnResume()
        {
            base.OnResume();

            // After a logout the screen neither records state nor reloads.
            if (ElmetroActivityEx.loguedOut)
                return;

            try
            {
                // The state entry is only created here, on the first resume when none exists.
                // Later changes are written into the existing entry by OnActivityResult, so
                // resuming does not overwrite them.
                var pagingState = ActivityState.GetState(GetType().FullName);
                if (pagingState == null)
                {
                    pagingState = new ActivityState();
                    pagingState.ActivityType = GetType().FullName;
                    pagingState.State["FilterByInventory"] = ((int)currentFilter).ToString();
                    pagingState.State["ShipViaId"] = shipViaId.ToString();
                    pagingState.State["DateFrom"] = shipDateFrom.Ticks.ToString();
                    pagingState.State["DateTo"] = shipDateTo.Ticks.ToString();
                    pagingState.State["Sorting"] = ((int)sortBy).ToString();
                    // qtyToShow is the page size held by the base class.
                    pagingState.State["QtyToShow"] = qtyToShow.ToString();
                    ActivityState.AddState(pagingState);
                }
            }
            catch (System.Exception ex) 
            {
                Logger.CreateLog(ex);
            }

            // Reloads the list on every resume, so order progress and lock status change when
            // returning from an order.
            RefreshButton();

            // RefreshButton only queues the load and returns at once, so this runs before the new
            // rows arrive.
            LoadNextActivity();
        }

        void FilterButton_Click(object sender, EventArgs e)
        {
            // Sends the current values under the same keys the filter screen reads and sends back.
            // Request code 123 is how OnActivityResult recognises the reply.
            var intent = new Intent(this, typeof(FilterOrdersActivity));
            intent.PutExtra("FilterByInventory", (int)currentFilter);
            intent.PutExtra("ShipViaId", shipViaId);
            intent.PutExtra("DateFrom", shipDateFrom.Ticks);
            intent.PutExtra("DateTo", shipDateTo.Ticks);
            intent.PutExtra("Sorting", (int)sortBy);
            intent.PutExtra("QtyToShow", qtyToShow);
            StartActivityForResult(intent, 123);
        }

        protected override void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data)
        {
            // Only an Ok result changes anything. Pressing Back in the filter screen returns
            // Canceled, and the current filters stay as they are.
            if (requestCode == 123)
            {
                if (resultCode == Result.Ok)
                {
                    // Any missing extra falls back to 0: ShowAll, no ship via, DateAsc, a date at
                    // Ticks 0, and a page size of 0.
                    currentFilter = (FilterByInventory)data.GetIntExtra("FilterByInventory", 0);
                    shipViaId = (int)data.GetIntExtra("ShipViaId", 0);
                    shipDateFrom = new DateTime(data.GetLongExtra("DateFrom", 0));
                    shipDateTo = new DateTime(data.GetLongExtra("DateTo", 0));
                    sortBy = (SortBy)data.GetIntExtra("Sorting", 0);
                    qtyToShow = (int)data.GetIntExtra("QtyToShow", 0);
                    // Updates and saves the existing state entry. If there is none, only the
                    // fields change, and OnResume creates the entry with these values.
                    var pagingState = ActivityState.GetState(GetType().FullName);
                    if (pagingState != null)
                    {
                        pagingState.State["FilterByInventory"] = ((int)currentFilter).ToString();
                        pagingState.State["ShipViaId"] = shipViaId.ToString();
                        pagingState.State["DateFrom"] = shipDateFrom.Ticks.ToString();
                        pagingState.State["DateTo"] = shipDateTo.Ticks.ToString();
                        pagingState.State["Sorting"] = ((int)sortBy).ToString();
                        pagingState.State["QtyToShow"] = qtyToShow.ToString();
                        ActivityState.Save();
                    }

                    // Jumps back to the first page, because a changed filter changes the result
                    // set being paged.
                    index = 0;
                    RefreshButton();
                }
            }
            else if (requestCode == 1234)
            {
                if (resultCode == Result.Ok)
                {
                    // The same ToteId value is sent both as ToteId and as SiteIdIntent to
                    // LoadingForOrder.
                    int toteId = (int)data.GetIntExtra("ToteId", 0);
                    string orderId = data.GetStringExtra("HeaderIdIntent");

                    var intent = new Intent(this, typeof(LoadingForOrder));
                    intent.PutExtra("OrderIdIntent", orderId);
                    intent.PutExtra("SiteIdIntent", toteId);
                    intent.PutExtra("ToteId", toteId);
                    StartActivity(intent);
                }
            }
        }

        // Rebuilt from OrderHeaderEx.OrdersToPick after each successful load, with every Selected
        // flag cleared. The checkboxes, ClearSelection_Click and GroupButton_Click all work on
        // this list.
        List<Header> headers = new List<Header>();

        // Derives from Java.Lang.Object so it can be returned from the adapter's GetItem and
        // stored in a checkbox Tag.
        class Header : Java.Lang.Object
        {
            public OrderHeaderEx Order { get; set; }

            public bool Selected { get; set; }
        }

        protected override void Refresh()
        {
            // Filter returns the loaded rows in display order.
            var headerList = Filter();

            // A new adapter is created on each refresh, so every redraw rebinds all rows from the
            // current list.
            var adapter = new OrderHeaderAdapter(this, headerList);
            listView.Adapter = adapter;

            // FindIndex gives -1 when the last tapped order is not in this page's rows; in that
            // case the list keeps its scroll position.
            var idx = headerList.FindIndex(x => x.Order.UniqueId== lastOrderSelected);
            if (idx != -1)
                listView.SetSelection(idx);

            adapter.NotifyDataSetChanged();

            base.Refresh();
        }

        protected override void RefreshButton(Action action = null)
        {
            // Hides the paging controls while a load is running.
            pagesLayout.Visibility = ViewStates.Invisible;

            // Indeterminate and shown on the UI thread; it is dismissed inside the RunOnUiThread
            // block whether or not the load fails.
            var alert = ProgressDialog.Show(this, "", "Loading", true);

            ThreadPool.QueueUserWorkItem(state =>
            {
                var error = false;

                try
                {
                    // The return value goes to the base class's count; the rows are read
                    // afterwards from OrderHeaderEx.OrdersToPick rather than from this call.
                    // searchBy is sent as its int value, 1 to 4.
                    count = DataAccessEx.GetOrderHeaders(shipViaId, shipDateFrom.Ticks, shipDateTo.Ticks, (int)searchBy, searchCriteria, index, qtyToShow, (int)currentFilter);
                }
                catch(Exception ex)
                {
                    Logger.CreateLog(ex);
                    error = true;
                }
                finally
                {
                    // Views may only be touched on the UI thread, so the dismissal and redraw are
                    // posted back to it. Running this in finally makes it happen on both the
                    // success and the failure path.
                    RunOnUiThread(() =>
                    {
                        alert.Dismiss();
                        if (error)
                        {
                            // On error the previously loaded rows stay and Refresh is skipped.
                            this.DisplayDialog(GetString(Resource.String.generic_error), "Error Downloading Orders");
                            return;
                        }

                        // New Header wrappers start unselected, so any checked boxes are lost on
                        // each reload.
                        headers = OrderHeaderEx.OrdersToPick.Select(x => new Header { Order = x, Selected = false }).ToList();

                        Refresh();
                    });
                }
            });

        }

        // Only reorders the rows; no row is removed. Pick-up orders always come before the rest,
        // whatever the sort. For example, with DateAsc a pick-up order created on the 2nd is
        // listed above a non-pick-up order created on the 1st.
        List<Header> Filter()
        {
            var ordersToList = headers;

            var pickUp = ordersToList.Where(x => x.Order.PickUp).ToList();
            var notPickup = ordersToList.Where(x => !x.Order.PickUp).ToList();

            // OrderBy is a stable sort, so rows with equal keys keep the order in which they were
            // loaded. A SortBy value with no case here returns the loaded list itself, with no
            // grouping.
            switch (sortBy)
            {
                case SortBy.ClientName:
                    ordersToList = new List<Header>();
                    ordersToList.AddRange(pickUp.OrderBy(x => x.Order.ClientName).ThenBy(x => x.Order.DateCreated));
                    ordersToList.AddRange(notPickup.OrderBy(x => x.Order.ClientName).ThenBy(x => x.Order.DateCreated));
                    break;
                case SortBy.OrderNumber:
                    ordersToList = new List<Header>();
                    ordersToList.AddRange(pickUp.OrderBy(x => x.Order.OrderNumber));
                    ordersToList.AddRange(notPickup.OrderBy(x => x.Order.OrderNumber));
                    break;
                case SortBy.ShipDate:
                    ordersToList = new List<Header>();
                    ordersToList.AddRange(pickUp.OrderBy(x => x.Order.ShipDate).ThenBy(x => x.Order.ClientName).ThenBy(x => x.Order.OrderNumber));
                    ordersToList.AddRange(notPickup.OrderBy(x => x.Order.ShipDate).ThenBy(x => x.Order.ClientName).ThenBy(x => x.Order.OrderNumber));
                    break;
                case SortBy.DateAsc:
                    ordersToList = new List<Header>();
                    ordersToList.AddRange(pickUp.OrderBy(x => x.Order.DateCreated));
                    ordersToList.AddRange(notPickup.OrderBy(x => x.Order.DateCreated));
                    break;
                case SortBy.DateDesc:
                    ordersToList = new List<Header>();
                    ordersToList.AddRange(pickUp.OrderByDescending(x => x.Order.DateCreated));
                    ordersToList.AddRange(notPickup.OrderByDescending(x => x.Order.DateCreated));
                    break;
            }

            return ordersToList;
        }

        public override bool OnKeyDown([GeneratedEnum] Keycode keyCode, KeyEvent e)
        {
            // Returns true for every key, so the default handling, including the normal Back
            // behaviour, never runs. Back goes to the main screen instead, and any other key is
            // ignored.
            if (keyCode == Keycode.Back)
                GoBack();

            return true;
        }

        void GoBack()
        {
            var type = typeof(NewMainActivity);
            var intent = new Intent(this, type);
            // Drops the saved states stacked above the main screen. ClearTop closes any activities
            // above an existing main-screen instance and brings it to the front.
            ActivityState.RemoveStatesUntilGetType(type.FullName);
            intent.AddFlags(ActivityFlags.ClearTop);
            StartActivity(intent);
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            // Releases the Java-side wrappers of the adapter, list and buttons, then forces a
            // garbage collection.
            if (listView.Adapter != null)
                listView.Adapter.Dispose();

            if (listView != null)
                listView.Dispose();
            listView = null;

            if (refreshButton != null)
                refreshButton.Dispose();
            refreshButton = null;

            if (filterButton != null)
                filterButton.Dispose();
            filterButton = null;

            GC.Collect();
        }

        void ContinueToOrder(OrderHeaderEx orderHeader)
        {
            // Looks up the full order by UniqueId through OrderEx.Find; the result decides the
            // route only when some of the order is already done.
            var order = OrderEx.Find(orderHeader.UniqueId);

            // An order at 0% goes to site selection, whatever OrderEx.Find returned.
            if (orderHeader.PercentageCompleted == 0)
            {
                SelectSiteForOrder(orderHeader);
                return;
            }

            // A started order that OrderEx.Find does not return is opened through LoadingForOrder,
            // using the site stored on the header.
            if (order == null)
            {
                var intent = new Intent(this, typeof(LoadingForOrder));
                intent.PutExtra("OrderIdIntent", orderHeader.UniqueId);
                intent.PutExtra("SiteIdIntent", orderHeader.SiteId);
                StartActivity(intent);
                return;
            }

            GoToOrder(orderHeader);
        }

        void GoToOrder(OrderHeaderEx header)
        {
            // If starting the confirmation screen throws, the error is logged and shown as an
            // error dialog.
            try
            {
                var intent = new Intent(this, typeof(PickOrderConfirmationActivity));
                intent.PutExtra("OrderIdIntent", header.UniqueId);
                StartActivity(intent);
            }
            catch (Exception ex)
            {
                this.DisplayDialog(GetString(Resource.String.generic_error), "Error Locking Order");
                Logger.CreateLog(ex);
            }
        }

        void SelectSiteForOrder(OrderHeaderEx orderHeader)
        {
            // With exactly one tote, that tote's SiteId is used. With zero or several totes, the
            // site of Warehouse.MyWarehouse is used instead.
            if (Tote.Totes.Count == 1)
            {
                var toteIntent = new Intent(this, typeof(LoadingForOrder));
                toteIntent.PutExtra("OrderIdIntent", orderHeader.UniqueId);
                toteIntent.PutExtra("SiteIdIntent", Tote.Totes[0].SiteId);
                StartActivity(toteIntent);
                return;
            }

            var intent = new Intent(this, typeof(LoadingForOrder));
            intent.PutExtra("OrderIdIntent", orderHeader.UniqueId);
            intent.PutExtra("SiteIdIntent", Warehouse.MyWarehouse.Site.Id);
            StartActivity(intent);
        }

        // Binds Header rows for the order list; it keeps a reference to the activity to read
        // lastOrderSelected and to route taps.
        class OrderHeaderAdapter : BaseAdapter
        {
            NewOrderHeaderActivity activity;
            List<Header> list;

            public OrderHeaderAdapter(NewOrderHeaderActivity context, List<Header> list)
            {
                activity = context;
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
                // The row id is simply its position, since no other id is used by this list.
                return position;
            }

            public override View GetView(int position, View convertView, ViewGroup parent)
            {
                // A null convertView means a new row is being inflated; recycled rows arrive with
                // their click handlers already attached.
                var isNew = convertView == null;
                // Passing parent with attachToRoot false lets the row use the list's layout
                // parameters without being added to the list twice.
                var view = convertView ?? activity.LayoutInflater.Inflate(Resource.Layout.new_order_list_layout, parent, false);
                var header = list[position];
                var order = header.Order;

                var clientName = view.FindViewById<TextView>(Resource.Id.orderList_ClientName);
                var pickNumber = view.FindViewById<TextView>(Resource.Id.orderList_PickNumber);
                var orderNumber = view.FindViewById<TextView>(Resource.Id.orderList_OrderNumber);
                var shipDate = view.FindViewById<TextView>(Resource.Id.orderList_ShipDate);
                var percentage = view.FindViewById<TextView>(Resource.Id.orderList_Percentage);
                var shipVia = view.FindViewById<TextView>(Resource.Id.orderList_ShipVia);
                var lockedMessage = view.FindViewById<TextView>(Resource.Id.orderList_LockedMessage);
                var orderWeight = view.FindViewById<TextView>(Resource.Id.orderList_OrderWeight);
                var comment = view.FindViewById<TextView>(Resource.Id.orderList_Comment);
                var pickUp = view.FindViewById<TextView>(Resource.Id.orderList_PickUp);
                var pickingDate = view.FindViewById<TextView>(Resource.Id.orderList_PDate);
                var checkBox = view.FindViewById<CheckBox>(Resource.Id.checkBox);
                var details = view.FindViewById<LinearLayout>(Resource.Id.details);

                // The weight line is always hidden.
                orderWeight.Visibility = ViewStates.Gone;

                clientName.Text = order.ClientName;
                pickNumber.Text = "Pick #: " + order.OrderNumber;
                shipDate.Text = "Ship Date: " + order.ShipDate.ToShortDateString();
                shipVia.Text = "Ship Via: " + order.ShipViaName;
                comment.Text = "Comment: " + order.Comment;
                pickingDate.Text = "Picking Date: " + order.PickingDate.ToShortDateString();
                orderNumber.Text = "Order #: " + order.SalesOrderNumber;

                // For transfer orders this replaces the "Order #" label set just above.
                if (order.OrderType == OrderType.TransferOrder)
                {
                    orderNumber.Text = "Transfer Order #: " + order.SalesOrderNumber;
                }

                // With the customization enabled, a job number line is added below the order
                // number, but only when ShipmentNumber is not empty.
                if (Config.BrarenoCustomization && !String.IsNullOrEmpty(header.Order.ShipmentNumber))
                    orderNumber.Text += "\nJob #: " + order.ShipmentNumber;

                if (String.IsNullOrEmpty(order.Comment))
                {
                    comment.Visibility = ViewStates.Gone;
                }
                else
                {
                    comment.Visibility = ViewStates.Visible;
                }

                if (order.PickUp)
                {
                    pickUp.Visibility = ViewStates.Visible;
                }
                else
                {
                    pickUp.Visibility = ViewStates.Gone;
                }

                // DateTime.MinValue is treated as "no ship date" and hides the line; the picking
                // date below follows the same rule.
                if (order.ShipDate == DateTime.MinValue)
                {
                    shipDate.Visibility = ViewStates.Gone;
                }
                else
                {
                    shipDate.Visibility = ViewStates.Visible;
                }

                if (String.IsNullOrEmpty(order.ShipViaName))
                {
                    shipVia.Visibility = ViewStates.Gone;
                }
                else
                {
                    shipVia.Visibility = ViewStates.Visible;
                }

                if (order.PickingDate == DateTime.MinValue)
                {
                    pickingDate.Visibility = ViewStates.Gone;
                }
                else
                {
                    pickingDate.Visibility = ViewStates.Visible;
                }


                var p = order.PercentageCompleted;
                percentage.Text = p.ToString() + "%";

                // Only exactly 100% gets the btn_press colour; any other value is white.
                if (p == 100)
                {
                    percentage.SetTextColor(activity.Resources.GetColor(Resource.Color.btn_press));
                }
                else
                {
                    percentage.SetTextColor(activity.Resources.GetColor(Resource.Color.white));
                }


                // Every row sets its background each time, so a recycled row never keeps another
                // order's highlight.
                if (activity.lastOrderSelected == order.UniqueId)
                    view.SetBackgroundColor(Config.BlueColor);
                else
                    view.SetBackgroundColor(Color.White);

                // The text is emptied for unlocked orders so a recycled row never shows an earlier
                // row's lock.
                lockedMessage.Text = order.Locked ? "Being picked by " + order.LockedBy : "";

                checkBox.Checked = header.Selected;
                // The tags are refreshed on every bind. The handlers attached only once read them
                // at click time, so they always act on the row currently shown.
                checkBox.Tag = header;

                view.Tag = order;

                // Handlers are attached only when the row is first inflated; attaching them on
                // every bind would pile up duplicates on recycled rows.
                if (isNew)
                {
                    view.Click += View_Click;
                    checkBox.Click += CheckBox_Click;
                }

                return view;
            }

            void CheckBox_Click(object sender, EventArgs e)
            {
                // Writes the box state back to the Header so the selection survives scrolling and
                // redraws; it is still lost on the next reload.
                var header = (sender as CheckBox).Tag as Header;
                header.Selected = (sender as CheckBox).Checked;
            }

            void View_Click(object sender, EventArgs e)
            {
                var header = (sender as View).Tag as OrderHeaderEx;

                // Recorded before routing, so on return Refresh scrolls back to this order and it
                // is highlighted.
                activity.lastOrderSelected = header.UniqueId;

                activity.ContinueToOrder(header);
            }
        }

        // Sent as an int to GetOrderHeaders, to the filter screen, and into saved state.
        enum FilterByInventory
        {
            ShowAll = 0,
            ReadyToBePicked = 1,
            OutOfStock = 2,
        }

        // Numbered from 1; the search dialog's index is this value minus 1.
        enum SearchBy
        {
            PickNumber = 1,
            OrderNumber = 2,
            Client = 3,
            Shipment =4,
        }

        // DateAsc is 0, which is also what GetIntExtra and the state conversions give when no
        // value is present.
        enum SortBy
        {
            DateAsc = 0,
            DateDesc,
            OrderNumber,
            ShipDate,
            ClientName
        }

        // A nested activity registered on its own, started by FilterButton_Click; it returns its
        // values through SetResult.
        [Activity(Label = "Filter Orders", MainLauncher = false, LaunchMode = LaunchMode.Singletop, ConfigurationChanges = ConfigChanges.Orientation | ConfigChanges.KeyboardHidden | ConfigChanges.ScreenSize, ScreenOrientation = ScreenOrientation.Portrait, Exported = true)]
        [IntentFilter(new[] { "elmetro.FilterOrders" }, Categories = new[] { "android.intent.category.DEFAULT" })]
        protected class FilterOrdersActivity : ElmetroActivityEx
        {
            Button applyButton;
            Button resetButton;
            EditText qtyToShow;
            RadioButton showAllRb;
            RadioButton showReadyToBePickedRb;
            RadioButton showOutOfStockRb;
            CheckBox onlyAssignedCb;
            Button shipViaBtn;
            Button shipDateFromBtn;
            Button shipDateToBtn;
            RadioButton sortByDateAscRb;
            RadioButton sortByDateDescRb;
            RadioButton sortByNumberRb;
            RadioButton sortByShipDateRb;
            RadioButton sortByCustomerRb;
            RadioGroup inventoryRg;
            RadioGroup sortRg;

            // This default is always overwritten in OnCreate by the "FilterByInventory" extra,
            // which itself falls back to 0 (ShowAll).
            FilterByInventory currentFilter = FilterByInventory.ReadyToBePicked;
            SortBy sortBy;
            ShipVia shipVia;
            DateTime shipDateFrom = DateTime.MinValue;
            DateTime shipDateTo = DateTime.MaxValue;
            // Page size shown in the qty box; 20 is used when the caller sends no "QtyToShow"
            // extra.
            int toShow = 20;

            protected override void OnCreate(Bundle savedInstanceState)
            {
                base.OnCreate(savedInstanceState);

                SetContentView(Resource.Layout.filter_orders);
                RequestedOrientation = ScreenOrientation.Portrait;

                applyButton = FindViewById<Button>(Resource.Id.applyButton);
                resetButton = FindViewById<Button>(Resource.Id.resetButton);
                qtyToShow = FindViewById<EditText>(Resource.Id.qtyToShow);
                showAllRb = FindViewById<RadioButton>(Resource.Id.showAllRb);
                showReadyToBePickedRb = FindViewById<RadioButton>(Resource.Id.showReadyToBePickedRb);
                showOutOfStockRb = FindViewById<RadioButton>(Resource.Id.showOutOfStockRb);
                onlyAssignedCb = FindViewById<CheckBox>(Resource.Id.showOnlyAssignedCb);
                shipViaBtn = FindViewById<Button>(Resource.Id.shipViaBtn);
                shipDateFromBtn = FindViewById<Button>(Resource.Id.shipDateFromBtn);
                shipDateToBtn = FindViewById<Button>(Resource.Id.shipDateToBtn);
                sortByDateAscRb = FindViewById<RadioButton>(Resource.Id.sortByDateAscRb);
                sortByDateDescRb = FindViewById<RadioButton>(Resource.Id.sortByDateDescRb);
                sortByNumberRb = FindViewById<RadioButton>(Resource.Id.sortByNumberRb);
                sortByShipDateRb = FindViewById<RadioButton>(Resource.Id.sortByShipDateRb);
                sortByCustomerRb = FindViewById<RadioButton>(Resource.Id.sortByCustomerRb);
                inventoryRg = FindViewById<RadioGroup>(Resource.Id.inventoryRg);
                sortRg = FindViewById<RadioGroup>(Resource.Id.sortRg);

                // The assigned-only checkbox is hidden and none of the code here reads it.
                onlyAssignedCb.Visibility = ViewStates.Gone;

                currentFilter = (FilterByInventory)Intent.GetIntExtra("FilterByInventory", 0);
                // ShipVia.Find turns the id back into a ship via; RefreshUI shows "Any" whenever
                // this is null.
                shipVia = ShipVia.Find(Intent.GetIntExtra("ShipViaId", 0));
                shipDateFrom = new DateTime(Intent.GetLongExtra("DateFrom", 0));
                shipDateTo = new DateTime(Intent.GetLongExtra("DateTo", 0));
                sortBy = (SortBy)Intent.GetIntExtra("Sorting", 0);
                toShow = Intent.GetIntExtra("QtyToShow", 20);

                // The views are filled before the CheckedChange handlers are attached, so setting
                // the radio buttons here does not run those handlers.
                RefreshUI();

                applyButton.Click += ApplyButton_Click;
                resetButton.Click += ResetButton_Click;
                shipViaBtn.Click += ShipviaButton_Click;
                shipDateFromBtn.Click += ShipDateFromBtn_Click;
                shipDateToBtn.Click += ShipDateToBtn_Click;

                inventoryRg.CheckedChange += InventoryRg_CheckedChange;
                sortRg.CheckedChange += SortRg_CheckedChange;
            }

            void SortRg_CheckedChange(object sender, RadioGroup.CheckedChangeEventArgs e)
            {
                // Reads every sort button rather than the event's checked id; if none is checked
                // it falls back to DateAsc.
                if (sortByDateAscRb.Checked)
                    sortBy = SortBy.DateAsc;
                else if (sortByDateDescRb.Checked)
                    sortBy = SortBy.DateDesc;
                else if (sortByNumberRb.Checked)
                    sortBy = SortBy.OrderNumber;
                else if (sortByShipDateRb.Checked)
                    sortBy = SortBy.ShipDate;
                else if (sortByCustomerRb.Checked)
                    sortBy = SortBy.ClientName;
                else
                    sortBy = SortBy.DateAsc;
            }

            void ShipDateToBtn_Click(object sender, EventArgs e)
            {
                // The picker opens on the current date. DateSet passes the chosen DateTime as its
                // sender, which is why it is cast back from sender1.
                var frag = new DatePickerDialogFragmentEX(this, shipDateTo);
                frag.DateSet += (sender1, e1) =>
                {
                    var dt = (DateTime)sender1;
                    shipDateTo = dt;
                    shipDateToBtn.Text = dt.ToShortDateString();
                };
                frag.Show(FragmentManager, null);
            }

            void ShipDateFromBtn_Click(object sender, EventArgs e)
            {
                // The same pattern as the "to" date, but it updates the start of the range.
                var frag = new DatePickerDialogFragmentEX(this, shipDateFrom);
                frag.DateSet += (sender1, e1) =>
                {
                    var dt = (DateTime)sender1;
                    shipDateFrom = dt;
                    shipDateFromBtn.Text = dt.ToShortDateString();
                };
                frag.Show(FragmentManager, null);
            }

            void InventoryRg_CheckedChange(object sender, RadioGroup.CheckedChangeEventArgs e)
            {
                // The same polling approach as the sort group; with nothing checked it falls back
                // to ReadyToBePicked.
                if (showAllRb.Checked)
                    currentFilter = FilterByInventory.ShowAll;
                else if (showReadyToBePickedRb.Checked)
                    currentFilter = FilterByInventory.ReadyToBePicked;
                else if (showOutOfStockRb.Checked)
                    currentFilter = FilterByInventory.OutOfStock;
                else
                    currentFilter = FilterByInventory.ReadyToBePicked;
            }

            void RefreshUI()
            {
                // Writes the current values into the views; this runs on creation and after a
                // reset.
                qtyToShow.Text = toShow.ToString();

                switch (currentFilter)
                {
                    case FilterByInventory.ShowAll:
                        showAllRb.Checked = true;
                        break;
                    case FilterByInventory.ReadyToBePicked:
                        showReadyToBePickedRb.Checked = true;
                        break;
                    case FilterByInventory.OutOfStock:
                        showOutOfStockRb.Checked = true;
                        break;
                    default:
                        showReadyToBePickedRb.Checked = true;
                        break;
                }

                shipViaBtn.Text = shipVia != null ? shipVia.Name : "Any";
                // Open range ends, MinValue here and MaxValue below, are shown as an empty label.
                shipDateFromBtn.Text = shipDateFrom != DateTime.MinValue ? shipDateFrom.ToShortDateString() : "";
                shipDateToBtn.Text = shipDateTo != DateTime.MaxValue ? shipDateTo.ToShortDateString() : "";
            }

            void ResetButton_Click(object sender, EventArgs e)
            {
                // reset to default
                sortBy = SortBy.DateAsc;
                // Checking the radio button in RefreshUI fires InventoryRg_CheckedChange, which
                // sets the same value again.
                currentFilter = FilterByInventory.ReadyToBePicked;
                shipDateFrom = DateTime.MinValue;
                shipDateTo = DateTime.MaxValue;
                shipVia = null;

                RefreshUI();
            }

            void ApplyButton_Click(object sender, EventArgs e)
            {
                // A non-numeric entry such as "abc" shows an error and keeps the screen open.
                // TryParse still sets toShow to 0, but nothing is returned in that case.
                if (!int.TryParse(qtyToShow.Text, out toShow))
                {
                    this.DisplayDialog(GetString(Resource.String.generic_error), "Invalid qty");
                    return;
                }

                var intent = new Intent();

                intent.PutExtra("FilterByInventory", (int)currentFilter);
                // No ship via is sent as id 0, which the list screen then passes on to
                // GetOrderHeaders.
                intent.PutExtra("ShipViaId", shipVia != null ? shipVia.Id : 0);
                intent.PutExtra("DateFrom", shipDateFrom.Ticks);
                intent.PutExtra("DateTo", shipDateTo.Ticks);
                intent.PutExtra("Sorting", (int)sortBy);
                intent.PutExtra("QtyToShow", toShow);

                // Completes request 123 in NewOrderHeaderActivity, which only reads the extras for
                // an Ok result.
                SetResult(Result.Ok, intent);

                Finish();
            }

            void ShipviaButton_Click(object sender, EventArgs e)
            {
                var intent = new Intent(this, typeof(ShipViaListActivity));
                // This request code belongs to this activity, so reusing 123 does not clash with
                // the parent screen's request.
                StartActivityForResult(intent, 123);
            }

            protected override void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data)
            {
                if (requestCode == 123)
                {
                    if (resultCode == Result.Ok)
                    {
                        // Only an Ok result from the ship-via list replaces the current choice;
                        // Back returns Canceled and keeps it.
                        shipVia = ShipVia.Find(data.GetIntExtra("ShipViaId", 0));
                        shipViaBtn.Text = shipVia.Name;
                    }
                }
            }

            public override bool OnKeyDown(Keycode keyCode, KeyEvent e)
            {
                if (keyCode == Keycode.Back)
                {
                    var intent = new Intent();

                    // A Canceled result makes the parent screen ignore this visit; true is
                    // returned for all keys, so other keys do nothing.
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

            // A single-choice ship-via picker; it returns the chosen id under "ShipViaId" as an Ok
            // result.
            [Activity(Label = "Select Ship Via", MainLauncher = false, LaunchMode = LaunchMode.Singletop, ConfigurationChanges = ConfigChanges.Orientation | ConfigChanges.KeyboardHidden | ConfigChanges.ScreenSize, ScreenOrientation = ScreenOrientation.Portrait, Exported = true)]
            [IntentFilter(new[] { "elmetro.ShipViaList" }, Categories = new[] { "android.intent.category.DEFAULT" })]
            protected class ShipViaListActivity : ElmetroActivityEx
            {
                Button doneButton;
                ListView listview;
                SearchView searchView;

                // Wraps a ShipVia with its selection flag; being a Java.Lang.Object lets it be
                // stored in a view Tag and returned from GetItem.
                protected class T : Java.Lang.Object
                {
                    public ShipVia ShipVia { get; set; }
                    public bool Selected { get; set; }
                }

                // list always holds every ship via, while adapter.sites may hold only the search
                // matches; both share the same T objects, so a flag set in one shows in the other.
                List<T> list;
                ListAdapter adapter;
                // The one entry currently marked, so Select can unmark it and keep a single
                // choice.
                T lastSelected;

                protected override void OnCreate(Bundle savedInstanceState)
                {
                    base.OnCreate(savedInstanceState);
                    // Reuses the site-selection layout, so the Done button is found under the
                    // addButton id.
                    SetContentView(Resource.Layout.warehouse_receiving_select_site);
                    RequestedOrientation = ScreenOrientation.Portrait;

                    list = new List<T>();
                    list.AddRange(ShipVia.List.Select(x => new T { ShipVia = x }));

                    doneButton = FindViewById<Button>(Resource.Id.addButton);
                    doneButton.Click += DoneButton_Click;

                    listview = FindViewById<ListView>(Resource.Id.listView);
                    adapter = new ListAdapter(this, list);
                    listview.Adapter = adapter;

                    searchView = FindViewById<SearchView>(Resource.Id.searchBar);
                    searchView.SetQueryHint("Search Ship Via");
                    searchView.SetIconifiedByDefault(true);

                    searchView.QueryTextChange += SearchBar_QueryTextChange;
                }

                void DoneButton_Click(object sender, EventArgs e)
                {
                    // Select keeps at most one entry marked, so FirstOrDefault finds the chosen
                    // one. With no tap yet it returns null and the error dialog is shown.
                    var selected = list.FirstOrDefault(x => x.Selected);

                    if (selected == null)
                    {
                        this.DisplayDialog(GetString(Resource.String.generic_error), "Please select a ship via before continue");
                        return;
                    }

                    var intent = new Intent();
                    intent.PutExtra("ShipViaId", selected.ShipVia.Id);

                    SetResult(Result.Ok, intent);

                    Finish();
                }

                void SearchBar_QueryTextChange(object sender, SearchView.QueryTextChangeEventArgs e)
                {
                    // Case-insensitive substring match over the full list, so deleting characters
                    // widens the result again; an empty query matches every entry.
                    adapter.sites = list.Where(x => x.ShipVia.Name.ToLowerInvariant().Contains(e.NewText.ToLowerInvariant())).ToList();
                    listview.Adapter = adapter;
                    adapter.NotifyDataSetChanged();
                }

                public override bool OnKeyDown(Keycode keyCode, KeyEvent e)
                {
                    if (keyCode == Keycode.Back)
                    {
                        var intent = new Intent();
                        SetResult(Result.Canceled, intent);
                        Finish();
                    }
                    return true;
                }

                protected void Select(T t)
                {
                    // Unmarks the previous choice so only one radio button shows as checked.
                    if (lastSelected != null)
                        lastSelected.Selected = false;

                    t.Selected = true;
                    lastSelected = t;
                    // Resets the adapter to the full list, so after a tap every ship via is shown
                    // again even if the search box still holds text.
                    adapter.sites = list;
                    adapter.NotifyDataSetChanged();
                }

                protected override void OnDestroy()
                {
                    // Releases the list and search view wrappers, then forces a garbage
                    // collection.
                    base.OnDestroy();

                    if (list != null)
                        listview.Dispose();
                    listview = null;

                    if (searchView != null)
                        searchView.Dispose();
                    searchView = null;

                    GC.Collect();
                }

                // Binds T entries to radio-button rows and forwards taps to the activity's Select.
                class ListAdapter : BaseAdapter
                {
                    ShipViaListActivity activity;
                    /// <summary>
                    /// Public so the activity can swap in search results or the full list before
                    /// NotifyDataSetChanged.
                    /// </summary>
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

                    public override long GetItemId(int position)
                    {
                        // The row id is the ship via's own Id, not its position.
                        return sites[position].ShipVia.Id;
                    }

                    public override View GetView(int position, View convertView, ViewGroup parent)
                    {
                        var isNew = convertView == null;
                        var view = convertView ?? activity.LayoutInflater.Inflate(Resource.Layout.site_list_layout, parent, false);
                        var site = sites[position];

                        var radioBtn = view.FindViewById<RadioButton>(Resource.Id.radioButton);

                        radioBtn.Text = site.ShipVia.Name;
                        radioBtn.Checked = site.Selected;
                        radioBtn.Tag = site;

                        // Attached only to new rows; recycled rows keep their handler, and it
                        // reads the Tag refreshed on every bind.
                        if (isNew)
                            radioBtn.Click += View_Click;

                        return view;
                    }

                    void View_Click(object sender, EventArgs e)
                    {
                        var radioBtn = sender as RadioButton;
                        // The Tag holds the T bound to this row, so the tap marks that entry and
                        // redraws the list.
                        activity.Select(radioBtn.Tag as T);
                    }
                }
            }
        }
    }
}
