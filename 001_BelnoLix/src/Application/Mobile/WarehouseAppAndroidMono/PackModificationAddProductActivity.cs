/*
 * Lets the user add inventory products to an existing pack from a paged, searchable list. OnCreate
 * looks up the pack's ShipOrder by the PackId extra, fills the header and loads the first page
 * through RefreshButton, which queries DataAccessEx on a pool thread and rebinds ItemsAdapter on
 * the UI thread. Tapping an item's quantity button opens a dialog whose accepted value is recorded
 * in toAdd, keyed by ProductId and QrUniqueId. Barcode and QR scans set the search criterion and
 * reload the list. Save writes toAdd to a temp file, hands it to DataAccessEx.AddProductToPack and
 * finishes with Ok, or with Canceled or a return to ShipActivity on error.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using DrameTia;
using BelnoLix.Activities;

namespace BelnoLix
{
    [global::Android.App.ActivityAttribute(ScreenOrientation = ScreenOrientation.Portrait,
                                            Label = "Add Product To Package",
                                            MainLauncher = false,
                                            LaunchMode = global::Android.Content.PM.LaunchMode.SingleTop,
                                            ConfigurationChanges = global::Android.Content.PM.ConfigChanges.Locale | global::Android.Content.PM.ConfigChanges.Orientation | global::Android.Content.PM.ConfigChanges.ScreenSize,
                                            Exported = true)]
    [IntentFilter(new[] { "elmetro.PackModAddProduct" }, Categories = new[] { "android.intent.category.DEFAULT" })]
    public class PackModificationAddProductActivity : PagingActivity
    {
        // Current page of products returned by GetProductToAdd; it is replaced wholesale on every
        // refresh.
        List<PickingAddItem> list = new List<PickingAddItem>();

        TextView packNumber;
        TextView pickNumber;
        TextView salesOrder;
        TextView shipmentNumber;
        Button saveButton;
        
        ItemsAdapter adapter;

        string pickUniqueId;
        int packId;
        // Index into searchOptions; its text, not the index, is what GetProductToAdd receives.
        int searchBy;

        List<string> searchOptions = new List<string>{"Product", "Inventory Parameter"};
        ShipOrder order;

        // Pending additions that survive page changes, because list is rebuilt on each refresh
        // while entries here are only added or updated.
        List<PickingAddItem> toAdd = new List<PickingAddItem>();
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            InitializeActivity();

            pickUniqueId = Intent.GetStringExtra("OrderIdIntent");
            packId = Intent.GetIntExtra("PackId", 0);

            // The header reads the order matching the PackId extra from the in-memory ShipOrder
            // list.
            order = ShipOrder.List.FirstOrDefault(x => x.PackId == packId);
            packNumber.Text = "Pack #: " + order.RefNumber;
            shipmentNumber.Text = "Shipment #: " + order.ShipmentNumber;

            // Under this customization the shipment label is overwritten to read as a job number.
            if (Config.BrarenoCustomization)
                shipmentNumber.Text = "Job #: " + order.ShipmentNumber;

            salesOrder.Text = "Order #: " + order.SalesOrders;
            pickNumber.Text = "Pick #: " + order.PickNumber;

            RefreshButton();
        }

        protected override void InitializeActivity()
        {
            SetContentView(Resource.Layout.PackModificationAddProductLayout);

            RequestedOrientation = ScreenOrientation.Portrait;

            packNumber = FindViewById<TextView>(Resource.Id.packNumber);
            pickNumber = FindViewById<TextView>(Resource.Id.pickNumber);
            salesOrder = FindViewById<TextView>(Resource.Id.orderNumberTv);
            shipmentNumber = FindViewById<TextView>(Resource.Id.shipmentNumber);

            // searchByButton is an inherited field, and its handler is attached only after the
            // base initialization has run.
            base.InitializeActivity();

            saveButton = FindViewById<Button>(Resource.Id.saveButton);
            saveButton.Click += SaveButton_Click;
            searchByButton.Click += SearchByButton_Click;
        }

        void SearchByButton_Click(object sender, EventArgs e)
        {
            AlertDialog.Builder alert = new AlertDialog.Builder(this);
            alert.SetTitle("Search By");

            // The choice is held locally, so Cancel leaves searchBy unchanged and only OK commits
            // it.
            int selection = searchBy;

            // The criterion is taken, lowercased, from the search bar when the dialog opens, not
            // when OK is pressed.
            searchCriteria = ((TextView)searchBar).Text.ToLower();

            alert.SetSingleChoiceItems(searchOptions.ToArray(), selection, (a, h) =>
            {
                selection = h.Which;
            });

            alert.SetCancelable(false);

            alert.SetPositiveButton(GetString(Resource.String.ok), (i, l) =>
            {
                searchBy = selection;

                // Changing the search mode reloads only when there is text to search; with an
                // empty criterion the current page stays as shown.
                if (!string.IsNullOrEmpty(searchCriteria))
                    RefreshButton();
            });

            alert.SetNegativeButton(GetString(Resource.String.cancel), (o, s) =>
            {

            });

            var dialog = alert.Create();
            dialog.Show();
        }

        // Writes each pending addition as one line and submits the file on a pool thread. If toAdd
        // is empty, an empty file is still sent.
        void SaveButton_Click(object sender, EventArgs e)
        {
            var progress = ProgressDialog.Show(this, "","Loading", true);

            ThreadPool.QueueUserWorkItem(state => {

                WarehouseException ex = null;

                var fileName = System.IO.Path.GetTempFileName();

                try
                {
                    using (var writer = new System.IO.StreamWriter(fileName))
                    {
                        foreach (var addItem in toAdd)
                            writer.WriteLine("{1}{0}{2}{0}{3}", '\u0014', addItem.ProductId, addItem.QrUniqueId, addItem.QtyToTake);
                    }

                    DataAccessEx.AddProductToPack(order.PackId, pickUniqueId, fileName);
                }
                catch (WarehouseException wex)
                {
                    Logger.CreateLog(wex);
                    ex = wex;
                }
                finally{
                    RunOnUiThread(() => { 
                        progress.Dismiss();
                        if (ex != null)
                        {
                            this.DisplayDialog(GetString(Resource.String.sync_error),
                                                        ex.Message,
                                                        GetString(Resource.String.ok),
                                (a, b) =>
                                {
                                    // A TransactionStatus error drops the stored activity states
                                    // back to ShipActivity and restarts it with ClearTop. Any
                                    // other error returns Canceled to the caller.
                                    if (ex.Type == WarehouseExceptionType.TransactionStatus)
                                    {
                                        var type = typeof(ShipActivity);
                                        var intent = new Intent(this, type);
                                        ActivityState.RemoveStatesUntilGetType(type.FullName);
                                        intent.AddFlags(ActivityFlags.ClearTop);
                                        StartActivity(intent);

                                    }
                                    else
                                    {
                                        var data = new Intent();
                                        SetResult(Result.Canceled, data);
                                        Finish();
                                    }
                                }
                            );
                        }
                        else
                        {
                            // Success returns Ok with an empty intent; the caller gets no details
                            // of what was added.
                            var data = new Intent();

                            SetResult(Result.Ok, data);
                            Finish();
                        }
                    });
                }
            });
        }

        // Back finishes with Canceled, discarding toAdd. The method returns true for every key, so
        // no key press reaches the base handling.
        public override bool OnKeyDown([GeneratedEnum] Keycode keyCode, KeyEvent e)
        {
            if (keyCode == Keycode.Back)
            {
                var data = new Intent();

                SetResult(Result.Canceled, data);
                Finish();
            }
            return true;
        }

        // Loads one page of products on a pool thread using the inherited paging state (count,
        // qtyToShow, index) and the current criterion. The paging bar is hidden first, while the
        // page loads.
        protected override void RefreshButton(Action action = null)
        {
            pagesLayout.Visibility = ViewStates.Invisible;

            var progress = ProgressDialog.Show(this, "","Loading", true);

            ThreadPool.QueueUserWorkItem(state =>
            {
                var error = false;

                try
                {
                    // count is passed by ref, so the data layer can update the total used for
                    // paging.
                    list = DataAccessEx.GetProductToAdd(ref count, qtyToShow, index, searchCriteria, searchOptions[searchBy]);
                }
                catch (Exception ex)
                {
                    Logger.CreateLog(ex);
                    error = true;
                }
                finally
                {
                    RunOnUiThread(() => {
                        progress.Dismiss();

                        // On failure the previous list and adapter stay in place and only an error
                        // dialog is shown.
                        if (error)
                        {
                            progress.Dismiss();
                            this.DisplayDialog(GetString(Resource.String.sync_error), "Error getting the current inventory");
                            return;
                        }

                        adapter = new ItemsAdapter(this, list);
                        listView.Adapter = adapter;
                        
                        // Refresh is the inherited method, and it is called only after the new
                        // adapter is attached.
                        Refresh();
                    });
                }
            });
        }

        // Binds PickingAddItem rows to OrderToRtvItemLayout, a shared row layout whose total,
        // price and order-number views are hidden here.
        protected class ItemsAdapter : BaseAdapter
        {
            protected PackModificationAddProductActivity activity;
            protected List<PickingAddItem> items;

            public ItemsAdapter(PackModificationAddProductActivity activity, List<PickingAddItem> items)
            {
                this.activity = activity;
                this.items = items;
            }

            public override int Count
            {
                get { return items.Count; }
            }

            public override Java.Lang.Object GetItem(int position)
            {
                return items[position];
            }

            /// <summary>
            /// The row id is simply the position, which stays valid because the adapter is
            /// recreated on every page load.
            /// </summary>
            public override long GetItemId(int position)
            {
                return position;
            }

            public override View GetView(int position, View convertView, ViewGroup parent)
            {
                // Records whether the row was freshly inflated, so the click handler is attached
                // once per view and not again on every recycle.
                var inflate = convertView == null;
                var view = convertView ?? activity.LayoutInflater.Inflate(Resource.Layout.OrderToRtvItemLayout, parent, false);

                var item = items[position];

                var prodName = view.FindViewById<TextView>(Resource.Id.prodName);
                var availQty = view.FindViewById<TextView>(Resource.Id.availQty);
                var orderValue = view.FindViewById<TextView>(Resource.Id.orderValue);
                var qtyToTakeTextView = view.FindViewById<TextView>(Resource.Id.qtyToTakeTextView);
                var isNewPieceTextView = view.FindViewById<Button>(Resource.Id.isNewPieceTextView);
                var priceExtTv = view.FindViewById<TextView>(Resource.Id.priceExtTv);
                var ttltv = view.FindViewById<TextView>(Resource.Id.ttltv);
                var ot = view.FindViewById<TextView>(Resource.Id.orderNumberTv);

                ((View)ttltv).Visibility = priceExtTv.Visibility = ((View)ot).Visibility = ViewStates.Gone;

                prodName.Text = item.Product.Name;
                availQty.Text = "Available Qty: " + item.Qty.ToString();
                qtyToTakeTextView.Text = "Qty To Add";
                orderValue.Text = item.ParameterValueToString(false, false);

                // The button shows the quantity chosen so far; a positive value switches it to the
                // bordered background.
                isNewPieceTextView.Text = item.QtyToTake.ToString();

                if (item.QtyToTake > 0)
                    isNewPieceTextView.SetBackgroundResource(Resource.Drawable.selectionbuttonborder);
                else
                    isNewPieceTextView.SetBackgroundResource(Resource.Drawable.selectionbutton);
                
                // Tag is refreshed on every bind, so a recycled row's handler always reads the
                // item currently shown.
                isNewPieceTextView.Tag = item;

                if (inflate)
                    isNewPieceTextView.Click += QtyButton_Click;
                
                return view;
            }

            void QtyButton_Click(object sender, EventArgs e)
            {
                var view = sender as View;
                var item = view.Tag as PickingAddItem;

                ((PackModificationAddProductActivity)activity).QtyButtonClicked(item);
            }
        }

        // Prompts for the quantity to add to one item, starting at the current QtyToTake or at 1
        // when none is set, and shows the default unit of measure or an empty label.
        void QtyButtonClicked(PickingAddItem detail)
        {
            var alert = new AlertDialog.Builder(this);

            alert.SetTitle(detail.Product.Name);

            var inflate = LayoutInflater.From(this);
            var qtyTable = inflate.Inflate(Resource.Layout.QuantityTableLayout, null);

            var qty = 1d;
            if (detail.QtyToTake > 0)
                qty = detail.QtyToTake;

            var qtyTV = qtyTable.FindViewById<EditText>(Resource.Id.qtyTxt);
            qtyTV.Text = qty.ToString();
            qtyTV.SetSelectAllOnFocus(true);

            var uom = detail.Product.UoMFamily.FirstOrDefault(x => x.IsDefault);

            var fromUomTv = qtyTable.FindViewById<TextView>(Resource.Id.uomTxt);
            fromUomTv.Text = uom != null ? uom.Name : "";

            var plusButton = qtyTable.FindViewById<Button>(Resource.Id.plusButton);
            plusButton.Visibility = ViewStates.Gone;

            var editUoM = qtyTable.FindViewById<Button>(Resource.Id.editUom);
            editUoM.Text = detail.ParameterValueToString(false,false);

            qtyTV.RequestFocus();

            alert.SetView(qtyTable);
            alert.SetPositiveButton(GetString(Resource.String.ok), delegate(object sender1, DialogClickEventArgs e1)
            {
                
                try
                {
                    var newVal = string.IsNullOrEmpty(qtyTV.Text) ? 0 : Convert.ToDouble(qtyTV.Text);

                    // Quantities above the available Qty are rejected. For example, with Qty 5,
                    // entering 6 shows an error and keeps the old value.
                    if (newVal > detail.Qty)
                    {
                        this.DisplayDialog(GetString(Resource.String.error), "You cannot take more than the quantity in the inventory");

                        return;
                    }

                    detail.QtyToTake = newVal;
                    // A matching entry may be a different object loaded on an earlier page, so its
                    // quantity is set directly as well as the current row's.
                    var item = toAdd.FirstOrDefault(x => x.ProductId == detail.ProductId && x.QrUniqueId == detail.QrUniqueId);
                    if (item == null)
                    {
                        toAdd.Add(detail);
                    }
                    else
                    {
                        // Setting 0 keeps the entry in toAdd with quantity 0 rather than removing
                        // it.
                        item.QtyToTake = newVal;
                    }

                    adapter.NotifyDataSetChanged();
                }
                catch (Exception ex)
                {
                    Logger.CreateLog(ex);
                }

            });

            alert.SetNegativeButton(GetString(Resource.String.cancel), delegate(object sender1, DialogClickEventArgs e1) { });
            alert.SetCancelable(false);

            var dialog = alert.Create();
            dialog.Show();
            // The soft input mode is set after Show, so the dialog resizes when the keyboard
            // opens.
            dialog.Window.SetSoftInputMode(SoftInput.AdjustResize);
        }

        // The scanner passes the decoded text as sender; scanProduct starts from the UI thread
        // because it shows a progress dialog.
        public override void OnDecodeData(object sender, EventArgs e)
        {
            RunOnUiThread(() =>
            {
                scanProduct(((string)sender));
            });
        }

        // Resolves a scanned code to a product off the UI thread and turns it into a search. A
        // scan matching the product's UPC or SKU searches by product name. Any other code searches
        // by inventory parameter only under the customization flag, and otherwise does nothing.
        void scanProduct(string data)
        {
            var progress = ProgressDialog.Show(this, "","Loading", true);

            ThreadPool.QueueUserWorkItem(state =>
            {
                try
                {
                    SetScannerWorking();

                    var product = data.GetProduct();

                    if (product == null)
                    {
                        ReleaseScanner();

                        RunOnUiThread(() =>
                        {
                            progress.Dismiss();
                            this.DisplayDialog(GetString(Resource.String.error), "There is no inventory for the scanned product.");
                        });
                        return;
                    }

                    RunOnUiThread(() =>
                    {
                        progress.Dismiss();

                        if (product.UPC == data || product.SKU == data)
                        {
                            searchBy = 0;
                            // Resetting index restarts paging at the first page for the new
                            // criterion.
                            index = 0;
                            searchCriteria = product.Name.ToLower();
                            Search();
                        }
                        else
                        {
                            if (Config.BrarenoCustomization)
                            {
                                searchBy = searchOptions.IndexOf("Inventory Parameter");

                                index = 0;
                                searchCriteria = data.ToLower();
                                Search();
                            }
                        }
                    });
                }
                catch (Exception ee)
                {
                    RunOnUiThread(() => {
                        progress.Dismiss();
                        ee.ManageException();
                    });
                }

                // Reached after a successful lookup or a caught exception. The not-found path
                // releases the scanner itself before returning.
                ReleaseScanner();
            });
        }

        // Shows the criterion as fixed text, hides the editable search bar and keyboard, clears
        // the inherited searching flag and reloads.
        void Search()
        {
            searchedText.Text = searchCriteria;
            searchedText.Visibility = ViewStates.Visible;
            searchClose.Visibility = ViewStates.Gone;
            searchBar.Visibility = ViewStates.Gone;
            HideKeyBoard();

            searching = false;
            RefreshButton();
        }

        // Handles structured QR scans entirely on the UI thread. Invalid codes give an error, and
        // a product code searches by the product's name. Bin codes fall through without any
        // action.
        public override void OnDecodeDataQR(object sender, EventArgs e)
        {
            RunOnUiThread(() => {

                Logger.CreateLog("ProductsFragment Activity_HandleData");

                try
                {
                    SetScannerWorking();

                    var decoder = sender as BarcodeDecoder;
                    // sender is cast with as; the decoder is expected to be non-null here.
                    if (!decoder.IsValid)
                    {
                        this.DisplayDialog(GetString(Resource.String.error), "The scanned barcode is not in the correct format");
                        ReleaseScanner();
                        return;
                    }

                    if (!decoder.IsBin)
                    {
                        var product = ProductEx.Find(decoder.ProductId);
                        if (product == null)
                        {
                            this.DisplayDialog(GetString(Resource.String.error), "There is no inventory for the scanned product.");
                            ReleaseScanner();
                            return;
                        }

                        searchBy = 0;
                        index = 0;
                        searchCriteria = product.Name.ToLower();

                        Search();
                    }
                }
                catch (Exception ex)
                {
                    ex.ManageException();
                }

                ReleaseScanner();
            });
        }
    }
}
