/*
 * Shows picked orders with their detail lines, lets the user tick whole orders or single lines,
 * and hands the ticked lines to a pack or cancel screen. Selection is held on the objects in the
 * shared PickedOrder.Orders list, not in the views, so search filtering and adapter rebuilds keep
 * what was ticked. Refresh calls DataAccessEx.GetPickedOrders on a pool thread and then rebuilds
 * the outer adapter on the UI thread. The outer adapter builds one nested detail adapter per
 * order. Both follow-up screens receive their lines through a static field and, on return with
 * request code 123, cause another Refresh.
 */
using System;
using System.Linq;
using System.Threading;
using System.Collections.Generic;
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
    [Activity(Label = "Pack Orders"
        , MainLauncher = false
        , LaunchMode = LaunchMode.SingleTop
        , ConfigurationChanges = Android.Content.PM.ConfigChanges.ScreenSize | Android.Content.PM.ConfigChanges.Orientation
        , ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait
        , Exported = true)]
    [IntentFilter(new string[] { "elmetro.PackOrders" }, Categories = new[] { "android.intent.category.DEFAULT" })]
    public class PackOrdersActivity : ElmetroScanActivityEx
    {
        Button refreshButton;
        Button packButton;
        Button cancelButton;
        Button clearSelectionButton;
        SearchView searchView;
        // Lowercased search text matched against client names; the empty string means no filter,
        // so every order is listed.
        string searchCriteria = "";
        ListView listView;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            SetContentView(Resource.Layout.packOrdersLayout);

            RequestedOrientation = ScreenOrientation.Portrait;

            refreshButton = FindViewById<Button>(Resource.Id.refreshButton);
            clearSelectionButton = FindViewById<Button>(Resource.Id.clearSelectionButton);
            packButton = FindViewById<Button>(Resource.Id.packButton);
            cancelButton = FindViewById<Button>(Resource.Id.cancelButton);

            refreshButton.Click += RefreshButton_Click;
            clearSelectionButton.Click += ClearSelectionButton_Click;
            packButton.Click += PackButton_Click;
            cancelButton.Click += CancelButton_Click;

            searchView = FindViewById<SearchView>(Resource.Id.searchView);
            listView = FindViewById<ListView>(Resource.Id.pickListListView);

            searchView.SetIconifiedByDefault(true);
            searchView.QueryTextChange += SearchBar_QueryTextChange;

            // Loads the orders as soon as the views are wired, so the list fills on first show.
            Refresh();
        }

        void CancelButton_Click(object sender, EventArgs e)
        {
            // Reads PickedOrder.Orders directly, so ticked lines in orders hidden by the current
            // search filter are included too.
            List<PickedOrderDetail> details = new List<PickedOrderDetail>();
            foreach (var item in PickedOrder.Orders)
            {
                details.AddRange(item.Details.Where(x => x.Selected));
            }

            if (details.Count == 0)
            {
                this.DisplayDialog(GetString(Resource.String.error), "You must select at least one item to cancel");
                return;
            }


            Intent intent = new Intent(this, typeof(PackCancelActivity));
            // The lines travel through a static field, not the intent; it is set before
            // StartActivityForResult so it is in place when the cancel screen starts.
            PackCancelActivity.details = details;
            StartActivityForResult(intent, 123);
        }

        protected override void OnResume()
        {
            base.OnResume();
            // After logout nothing is registered for this screen.
            if (DrameTia.ElmetroActivityEx.loguedOut)
                return;
            try
            {
                // Registers one ActivityState for this activity type only if none exists yet, so
                // repeated resumes do not add duplicates.
                ActivityState state = ActivityState.GetState(this.GetType().FullName);
                if (state == null)
                {
                    state = new ActivityState();
                    state.ActivityType = this.GetType().FullName;
                    ActivityState.AddState(state);
                }
            }
            catch (Exception ex)
            {
                Logger.CreateLog(ex);
            }
        }

        public override bool OnKeyDown([GeneratedEnum] Keycode keyCode, KeyEvent e)
        {
            // Back returns to the main screen; any key, Back or not, is reported as handled
            // because true is returned for all of them.
            if (keyCode == Keycode.Back)
                this.GoBack();

            return true;
        }

        void GoBack()
        {
            Type goTo = typeof(NewMainActivity);
            Intent intent = new Intent(this, goTo);

            // Drops the recorded states above the main screen so the state list matches the
            // activity stack after the jump.
            ActivityState.RemoveStatesUntilGetType(goTo.FullName);

            // ClearTop brings an existing main activity to the front and finishes those above it,
            // this screen included.
            intent.AddFlags(ActivityFlags.ClearTop);
            this.StartActivity(intent);
        }

        void PackButton_Click(object sender, EventArgs e)
        {
            // Zero stands for no customer seen yet. Example: order A (client 5, two lines ticked)
            // then B (client 5, one ticked) gives three lines; if B were client 7 the error shows
            // and nothing is packed.
            int clientId = 0;
            List<PickedOrderDetail> details = new List<PickedOrderDetail>();
            foreach (var item in PickedOrder.Orders)
            {
                var selected = item.Details.Where(x => x.Selected).ToList();
                // Orders with nothing ticked are skipped, so they never take part in the
                // same-customer check.
                if (selected.Count == 0)
                    continue;

                if (clientId != 0)
                {
                    if (clientId != item.ClientId)
                    {
                        this.DisplayDialog(GetString(Resource.String.error), "You can pack only items for the same customer");
                        return;
                    }
                }

                details.AddRange(selected);
                clientId = item.ClientId;
            }

            if (details.Count == 0)
            {
                this.DisplayDialog(GetString(Resource.String.error), "Please select at least one product to pack");
                return;
            }

            ContinueToFinalize(details);
        }

        void ContinueToFinalize(List<PickedOrderDetail> details)
        {
            Intent intent = new Intent(this, typeof(FinalizePackActivity));
            FinalizePackActivity.Details = details;

            StartActivityForResult(intent, 123);
        }

        protected override void OnActivityResult(int requestCode, [GeneratedEnum] Android.App.Result resultCode, Intent data)
        {
            // Any result code, including a cancelled return, reloads the list so it shows what the
            // pack or cancel screen changed.
            if (requestCode == 123)
                Refresh();
        }

        void ClearSelectionButton_Click(object sender, EventArgs e)
        {
            // Unticks every order, not just the filtered ones; the adapter is rebuilt so all
            // checkboxes redraw.
            foreach (var item in PickedOrder.Orders)
                item.Select(false);

            CreateAdapter();
        }

        void RefreshButton_Click(object sender, EventArgs e)
        {
            Refresh();
        }


        void SearchBar_QueryTextChange(object sender, SearchView.QueryTextChangeEventArgs e)
        {
            // Lowercased here and compared with lowercased client names, so the match ignores
            // case.
            searchCriteria = e.NewText.ToLower();
            CreateAdapter();
        }

        void CreateAdapter()
        {
            List<PickedOrder> result = PickedOrder.Orders;
            if (!string.IsNullOrEmpty(searchCriteria))
            {
                // Substring match: "ac" keeps clients named "Acme" and "Pacific".
                result = result.Where(x => x.ClientName.ToLower().Contains(searchCriteria)).ToList();
            }

            // A new adapter on every call also rebuilds every nested detail adapter.
            listView.Adapter = new PickOrdersAdapter(this, result);
        }

        public void Refresh()
        {
            // Modal, non-cancellable progress dialog shown until the worker finishes.
            var progressDialog = ProgressDialog.Show(this, "", "Loading", true);
            ThreadPool.QueueUserWorkItem(state => 
            {
                var error = false;
                try
                {
                    DataAccessEx.GetPickedOrders();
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
                        // On failure the old list stays as it was and only the error dialog is
                        // shown.
                        if (error)
                        {
                            this.DisplayDialog(GetString(Resource.String.error), "Error getting picked orders");
                            return;
                        }

                        CreateAdapter();
                    });
                }
            });
        }

        // Outer list of orders; it works with the nested detail adapters and writes order
        // selection back to the shared PickedOrder objects.
        private class PickOrdersAdapter : BaseAdapter
        {
            protected PackOrdersActivity activity;
            protected List<PickedOrder> items;
            /// <summary>
            /// One detail adapter per order, at the same index as items; the constructor builds
            /// them all once, so a recycled row gets its order's adapter back.
            /// </summary>
            List<PickOrderDetailsAdapter> adapters = new List<PickOrderDetailsAdapter>();

            public PickOrdersAdapter(PackOrdersActivity activity, List<PickedOrder> items)
            {
                this.activity = activity;
                this.items = items;

                adapters = new List<PickOrderDetailsAdapter>();
                foreach (var item in items)
                {
                    var adapterItem = new PickOrderDetailsAdapter(activity, item.Details);
                    adapters.Add(adapterItem);
                }
            }

            public override int Count
            {
                get
                {
                    return items.Count;
                }
            }

            public override Java.Lang.Object GetItem(int position)
            {
                return items[position];
            }

            public override long GetItemId(int position)
            {
                return position;
            }

            public override View GetView(int position, View convertView, ViewGroup parent)
            {
                // A null convertView means a freshly inflated row; click handlers are only
                // attached then so recycled rows don't stack extra handlers.
                bool created = convertView == null;
                View view = convertView ?? activity.LayoutInflater.Inflate(Resource.Layout.packOrderLayout, parent, false);
                var element = items[position];


                var chx = view.FindViewById<CheckBox>(Resource.Id.checkBoxImageView);
                var nameTextView = view.FindViewById<TextView>(Resource.Id.orderTextView);
                var customerTextView = view.FindViewById<TextView>(Resource.Id.customerTextView);
                var shipViaTextView = view.FindViewById<TextView>(Resource.Id.shipViaTextView);
                var shipDateTextView = view.FindViewById<TextView>(Resource.Id.shipViaDateTextView);

                nameTextView.Text = "Pick Order #: " + element.OrderNumber;
                customerTextView.Text = "Customer: " + element.ClientName;
                shipViaTextView.Text = "Ship Via: " + (element.ShipVia != null ? element.ShipVia.Name : "");
                // DateTime.MinValue is treated as no ship date, giving empty text and a hidden
                // label.
                shipDateTextView.Text = "Ship Date: " + (element.ShipDate != DateTime.MinValue ? element.ShipDate.ToShortDateString() : "");

                // Invisible, not Gone, so the row keeps its height when ship via or date is
                // missing.
                shipViaTextView.Visibility = element.ShipVia == null ? ViewStates.Invisible : ViewStates.Visible;
                shipDateTextView.Visibility = element.ShipDate == DateTime.MinValue ? ViewStates.Invisible : ViewStates.Visible;

                NonScrollListView listView = view.FindViewById<NonScrollListView>(Resource.Id.pickOrderIndeListView);
                listView.Adapter = adapters[position];

                chx.Checked = element.Selected;
                var titleLayout = view.FindViewById<LinearLayout>(Resource.Id.titleLayout);
                // The row index is stored in Tag so the one shared click handler can find which
                // order was tapped after the row is recycled.
                titleLayout.Tag = position;
                chx.Tag = position;
                nameTextView.Tag = position;

                if (created)
                {
                    chx.Click += CheckBox_Click;
                    nameTextView.Click += CheckBox_Click;
                    titleLayout.Click += CheckBox_Click;
                }

                return view;
            }

            /// <summary>
            /// Tapping the checkbox, order number or title row toggles the whole order.
            /// </summary>
            void CheckBox_Click(object sender, EventArgs e)
            {
                var checkBox = sender as View;
                var position = (int)checkBox.Tag;
                items[position].Select(!items[position].Selected);
                // Re-points the nested adapter at the order's details and notifies it so the
                // detail checkboxes redraw from their current state.
                adapters[position].items = items[position].Details;
                adapters[position].NotifyDataSetChanged();
            }
        }

        // Inner list of one order's lines; each checkbox writes straight into its
        // PickedOrderDetail.
        private class PickOrderDetailsAdapter : BaseAdapter
        {
            protected PackOrdersActivity activity;
            public List<PickedOrderDetail> items;

            public PickOrderDetailsAdapter(PackOrdersActivity activity, List<PickedOrderDetail> items)
            {
                this.activity = activity;
                this.items = items;
            }

            public override int Count
            {
                get
                {
                    return items.Count;
                }
            }

            public override Java.Lang.Object GetItem(int position)
            {
                return items[position];
            }

            public override long GetItemId(int position)
            {
                return position;
            }

            public override View GetView(int position, View convertView, ViewGroup parent)
            {
                bool created = convertView == null;
                View view = convertView ?? activity.LayoutInflater.Inflate(Resource.Layout.packOrderDetailLayout, parent, false);
                var element = items[position];

                var chx = view.FindViewById<CheckBox>(Resource.Id.checkBoxImageView);
                var nameTextView = view.FindViewById<TextView>(Resource.Id.orderTextView);
                var qtyTextView = view.FindViewById<TextView>(Resource.Id.itemLabel);
                var parameterTextView = view.FindViewById<TextView>(Resource.Id.parametersLabel);
                var locationTextView = view.FindViewById<TextView>(Resource.Id.locationTextView);

                chx.Checked = element.Selected;
                nameTextView.Text = element.Product.Name;
                qtyTextView.Text = "Qty: " + element.Qty.ToString();
                locationTextView.Text = "Tote: " + element.Location.Name;
                parameterTextView.Text = element.ParameterValuesToString();
                // Gone removes the parameter label from the layout when a line has no parameter
                // values.
                parameterTextView.Visibility = element.ParameterValues.Count == 0 ? ViewStates.Gone : ViewStates.Visible;
                // The detail object itself goes in Tag, so a recycled checkbox always points at
                // the line it shows now.
                chx.Tag = element;

                if (created)
                {
                    chx.Click += CheckBox_Click;
                }

                return view;
            }

            void CheckBox_Click(object sender, EventArgs e)
            {
                var checkBox = sender as CheckBox;
                var detail = checkBox.Tag as PickedOrderDetail;
                // The checkbox has already toggled by the time Click fires, so its Checked value
                // is the new selection.
                detail.Selected = checkBox.Checked;
            }
        }
    }
}
