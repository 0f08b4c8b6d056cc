/*
 * Shows which order lines still can't be picked from picking sites, either as out-of-stock items
 * or grouped by the non-picking site they must be replenished from, and lets the user swap an
 * out-of-stock product. OnCreate loads the order named in the intent and calls Refresh, which runs
 * RefreshData on a thread-pool thread under a lock and then rebuilds the list adapter on the UI
 * thread. When nothing is left to show, the activity finishes with Ok, and Back finishes it with
 * Canceled. Tapping or scanning an out-of-stock item calls Swap, which starts SwapActivity with
 * request code 123, and an Ok result from it triggers another Refresh.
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

namespace BelnoLix
{
    /// <summary>
    /// SingleTop plus the intent filter lets other components open this screen by its action
    /// string, and portrait is forced both here and again in InitializeActivity.
    /// </summary>
    [Activity(Label = "Alert", ScreenOrientation = ScreenOrientation.Portrait, MainLauncher = false, LaunchMode = LaunchMode.SingleTop, ConfigurationChanges = Android.Content.PM.ConfigChanges.Locale | Android.Content.PM.ConfigChanges.Orientation | Android.Content.PM.ConfigChanges.ScreenSize, Exported = true)]
    [IntentFilter(new[] { "elmetro.PickOrderConfirmation" }, Categories = new[] { "android.intent.category.DEFAULT" })]
    public class PickOrderFixActivity : PickingActivity
    {
        Button refreshButton, continueButton;
        ListView detailsLV;
        // Replaced by RefreshData on a worker thread and read by the adapter and scan handlers on
        // the UI thread; out-of-stock Items come first, then ReplenishLine groups.
        List<Line> lines = new List<Line>();
        // Makes a second Refresh, for example from the refresh button or a returning swap, wait
        // until any RefreshData already running has finished.
        object lockObject = new object();

        // Empty common base so out-of-stock items and replenish groups can share one list and be
        // returned from the adapter's GetItem as Java objects.
        class Line : Java.Lang.Object
        {

        }

        // Qty is in the unit produced by the UoM conversion in RefreshData, and LastPickedLocation
        // is set only for out-of-stock items, where it drives their sort order.
        class Item : Line
        {
            public OrderDetailMasterEx Master { get; set; }
            public double Qty { get; set; }
            public SiteEx LastPickedLocation { get; set; }
        }

        // One instance per non-picking site, collecting every item to be moved from that site.
        class ReplenishLine : Line
        {
            public SiteEx Site { get; set; }
            public List<Item> Items { get; set; }
        }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            // Views are bound before the order is loaded, because Refresh ends in RefreshUI, which
            // needs detailsLV.
            InitializeActivity();

            orderId = Intent.GetStringExtra("OrderIdIntent");
            order = OrderEx.Find(orderId);

            // order must be assigned before FillPickingFields and Refresh, both of which read it.
            FillPickingFields();
            Refresh();
        }

        protected override void InitializeActivity()
        {
            SetContentView(Resource.Layout.pickorderfix_activity);
            RequestedOrientation = ScreenOrientation.Portrait;

            refreshButton = FindViewById<Button>(Resource.Id.refreshButton);
            continueButton = FindViewById<Button>(Resource.Id.continueButton);

            detailsLV = FindViewById<ListView>(Resource.Id.detailsLV);

            refreshButton.Click += RefreshButton_Click;
            continueButton.Click += ContinueButton_Click;

            base.InitializeActivity();
        }

        // Returns Ok with an empty intent, the same result Refresh sends when no lines remain.
        void ContinueButton_Click(object sender, EventArgs e)
        {
            Intent returnIntent = new Intent();

            SetResult(Result.Ok, returnIntent);

            Finish();
        }

        void RefreshButton_Click(object sender, EventArgs e)
        {
            Refresh();
        }

        // The progress dialog is dismissed in the finally block whether loading fails or not, and
        // on failure the previous list stays on screen. If the rebuilt list is empty, the activity
        // closes with Ok, so opening it for an order with nothing missing closes it at once.
        void Refresh()
        {
            var progressDialog = ProgressDialog.Show(this, "", "Loading", true);
            ThreadPool.QueueUserWorkItem(state =>
            {
                bool error = false;
                try
                {
                    RefreshData();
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
                            this.DisplayDialog(GetString(Resource.String.error), "Error getting sites for picking");
                            return;
                        }

                        RefreshUI();

                        if (lines.Count == 0)
                        {
                            Intent returnIntent = new Intent();

                            SetResult(Result.Ok, returnIntent);

                            Finish();
                        }
                    });
                }
            });

        }

        // For each detail, the remaining quantity (ordered minus picked, multiplied by the UoM
        // conversion) is consumed by the inventories in their listed order. Picking-site stock is
        // just subtracted, while stock at a non-picking site becomes a replenish item for the
        // smaller of the remainder and that stock. Anything left becomes an out-of-stock item.
        // Example: ordered 10, picked 2, conversion 1 gives 8; a picking site with 3 leaves 5;
        // site A with 4 adds an item of 4 and leaves 1; site B with 6 adds an item of 1 and leaves
        // -5, so the loop stops and no out-of-stock item is made.
        void RefreshData()
        {
            lock (lockObject)
            {
                DataAccessEx.UpdateFullOrder(order);

                // Maps a product id to a site id, as used with Product.Id and SiteEx.Find below.
                Dictionary<int, int> LastPickedLocations = DataAccessEx.GetLastPickedLocation();

                lines = new List<Line>();
                List<ReplenishLine> replenishLines = new List<ReplenishLine>();
                List<Item> outoff = new List<Item>();

                foreach (OrderDetailMasterEx masterDet in order.Details)
                {
                    double total = masterDet.OrderedQty - masterDet.PickedQty;

                    // Details already fully picked (or over-picked) produce no line.
                    if (total <= 0)
                        continue;

                    if (masterDet.UoM != null)
                    {
                        total = total * masterDet.UoM.Conversion;
                    }

                    foreach (SiteInventoryEx inventory in masterDet.Inventories)
                    {
                        // Stops once the remainder is covered, so later inventories add nothing.
                        if (total <= 0)
                            break;

                        if (inventory.Site.UsedForPicking)
                        {
                            total -= inventory.Qty;
                            continue;
                        }

                        Item item = new Item()
                        {
                            Master = masterDet,
                            Qty = total > inventory.Qty ? inventory.Qty : total,
                        };

                        // Groups items by site id so each site appears as a single replenish row.
                        var replSite = replenishLines.FirstOrDefault(x => x.Site.Id == inventory.Siteid);

                        if (replSite == null)
                        {
                            replSite = new ReplenishLine()
                            {
                                Site = inventory.Site,
                                Items = new List<Item>()
                            };

                            replenishLines.Add(replSite);
                        }

                        replSite.Items.Add(item);

                        total -= inventory.Qty;
                    }

                    if (total > 0)
                    {
                        int i = 0;
                        // With no entry, i stays 0 and SiteEx.Find(0) is looked up; a null result
                        // makes the item sort last below.
                        LastPickedLocations.TryGetValue(masterDet.Product.Id, out i);

                        Item item = new Item()
                        {
                            Master = masterDet,
                            Qty = total,
                            LastPickedLocation = SiteEx.Find(i)
                        };

                        outoff.Add(item);
                    }
                }

                // Out-of-stock items are ordered by the PickingOrder of the site they were last
                // picked from, and items without one use int.MaxValue to go to the end; replenish
                // groups follow, ordered by their own site's PickingOrder.
                lines.AddRange(outoff.OrderBy(x => x.LastPickedLocation != null ? x.LastPickedLocation.PickingOrder : int.MaxValue));
                lines.AddRange(replenishLines.OrderBy(x => x.Site.PickingOrder));
            }
        }

        void RefreshUI()
        {
            // A new adapter is built on each refresh, so the per-line sub-adapters are rebuilt as
            // well.
            detailsLV.Adapter = new LineAdapter(this, lines);
        }

        // capture intent when back button is clicked, return intent indicating user went back
        public override bool OnKeyDown([GeneratedEnum] Keycode keyCode, KeyEvent e)
        {
            // Every key press is reported as handled by returning true, not only Back.
            if (keyCode == Keycode.Back)
            {
                Intent returnIntent = new Intent();
                SetResult(Result.Canceled, returnIntent);
                Finish();
            }

            return true;
        }

        // Builds one SubLineAdapter per line up front at the same index, so GetView can pick it by
        // position: a replenish row gets its site's whole item list, and an out-of-stock row gets
        // a list with only that item.
        class LineAdapter : BaseAdapter
        {
            PickOrderFixActivity activity;
            List<Line> list;
            List<SubLineAdapter> adapters;

            public LineAdapter(PickOrderFixActivity context, List<Line> list)
            {
                this.activity = context;
                this.list = list;

                adapters = new List<SubLineAdapter>();
                foreach (var line in list)
                {
                    if (line is ReplenishLine)
                    {
                        adapters.Add(new SubLineAdapter(context, (line as ReplenishLine).Items, true));
                    }
                    else
                    {
                        adapters.Add(new SubLineAdapter(context, new List<Item>() { line as Item }, false));
                    }
                }
            }

            public override int Count => list.Count;

            public override Java.Lang.Object GetItem(int position)
            {
                return list[position];
            }

            public override long GetItemId(int position)
            {
                return position;
            }

            /// <summary>
            /// The click handler is attached only when a row is inflated, because recycled views
            /// keep it; Tag is reset on every call so the handler reads the line now shown.
            /// </summary>
            public override View GetView(int position, View convertView, ViewGroup parent)
            {
                var isNew = convertView == null;

                var view = convertView ?? activity.LayoutInflater.Inflate(Resource.Layout.pickorderfix_row, parent, false);

                var line = list[position];
                view.Tag = line;

                if (isNew)
                    view.Click += View_Click;

                var adapter = adapters[position];
                if (line is ReplenishLine)
                {
                    return GetReplenishView(line as ReplenishLine, adapter, view);
                }

                return GetOutOfStockView(line as Item, adapter, view);
            }

            void View_Click(object sender, EventArgs e)
            {
                var view = sender as View;
                var line = view.Tag as Line;

                // Taps on replenish rows do nothing; only out-of-stock rows start a swap.
                if (!(line is ReplenishLine))
                {
                    activity.Swap(line as Item);
                }
            }

            View GetReplenishView(ReplenishLine line, SubLineAdapter adapter, View view)
            {
                var replenishBGLayout = view.FindViewById<LinearLayout>(Resource.Id.replenishSiteLayout);
                replenishBGLayout.SetBackgroundResource(Resource.Drawable.double_background);
                var siteNameLabel = view.FindViewById<TextView>(Resource.Id.siteNameTextView);
                var replenishLabel = view.FindViewById<TextView>(Resource.Id.replenishTextView);
                replenishLabel.Visibility = ViewStates.Visible;
                replenishLabel.Text = "REPLENISH";
                var detailsLV = view.FindViewById<NonScrollListView>(Resource.Id.detailsLV);

                siteNameLabel.Text = line.Site.Name;

                detailsLV.Adapter = adapter;

                // Site.Color is parsed with Convert.ToInt32 as a decimal string and used as a
                // packed colour value, and sites without a colour fall back to black.
                if (!string.IsNullOrEmpty(line.Site.Color))
                {
                    siteNameLabel.SetTextColor(new Android.Graphics.Color(Convert.ToInt32(line.Site.Color)));
                }
                else
                {
                    siteNameLabel.SetTextColor(Android.Graphics.Color.Black);
                }

                return view;
            }

            View GetOutOfStockView(Item line, SubLineAdapter adapter, View view)
            {
                var replenishBGLayout = view.FindViewById<LinearLayout>(Resource.Id.replenishSiteLayout);
                replenishBGLayout.SetBackgroundResource(Resource.Drawable.double_background);
                var siteNameLabel = view.FindViewById<TextView>(Resource.Id.siteNameTextView);
                var replenishLabel = view.FindViewById<TextView>(Resource.Id.replenishTextView);
                // Out-of-stock rows reuse the replenish row layout but hide the REPLENISH label
                // and show a red heading in place of a site name.
                replenishLabel.Visibility = ViewStates.Gone;
                var detailsLV = view.FindViewById<NonScrollListView>(Resource.Id.detailsLV);

                detailsLV.Adapter = adapter;

                siteNameLabel.Text = "OUT OF STOCK";
                siteNameLabel.SetTextColor(activity.Resources.GetColor(Resource.Color.redColor));

                return view;
            }

            /// <summary>
            /// isReplenish decides whether tapping a sub-row starts a swap, which keeps replenish
            /// items from being swapped here as well.
            /// </summary>
            class SubLineAdapter : BaseAdapter
            {
                PickOrderFixActivity activity;
                List<Item> items;
                bool isReplenish;

                public SubLineAdapter(PickOrderFixActivity context, List<Item> items, bool replenish)
                {
                    this.activity = context;
                    this.items = items;
                    isReplenish = replenish;
                }

                public override int Count => items.Count;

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
                    var isNew = convertView == null;
                    var view = convertView ?? activity.LayoutInflater.Inflate(Resource.Layout.pickorderfix_subrow, parent, false);

                    var item = items[position];

                    var productNameLabel = view.FindViewById<TextView>(Resource.Id.productNameTextView);
                    var qtyTextView = view.FindViewById<TextView>(Resource.Id.qtyTextView);

                    productNameLabel.Text = item.Master.Product.Name;
                    // Shows the converted quantity computed in RefreshData, not the ordered
                    // quantity in the order's own unit.
                    qtyTextView.Text = "Qty: " + item.Qty.ToString();

                    view.Tag = item;

                    // As in LineAdapter, the handler is attached once per inflated view, and Tag
                    // is refreshed above for recycled ones.
                    if (isNew)
                        view.Click += View_Click1;

                    return view;
                }

                void View_Click1(object sender, EventArgs e)
                {
                    var view = sender as View;
                    var line = view.Tag as Item;

                    if (!isReplenish)
                    {
                        activity.Swap(line);
                    }
                }
            }
        }

        // The barcode string arrives as sender. The scanner is marked busy before the lookup and
        // released on every exit path, including after a successful Swap and after an exception.
        public override void OnDecodeData(object sender, EventArgs e)
        {
            RunOnUiThread(() =>
            {
                Logger.CreateLog("NewItemReceiptActivity OnDecodeData");
                try
                {
                    SetScannerWorking();

                    string barcode = (string)sender;

                    ProductEx product = this.FindScannedProductEx((string)barcode);

                    if (product == null)
                    {
                        this.DisplayDialog(GetString(Resource.String.error), "Product not found");

                        ReleaseScanner();
                        return;
                    }

                    // Only out-of-stock Items are searched, so a product that appears only in a
                    // replenish group is reported as not available to swap.
                    var item = lines.FirstOrDefault(x => x is Item && (x as Item).Master.Product.Id == product.Id);

                    if (item == null)
                    {
                        this.DisplayDialog(GetString(Resource.String.error), "The scanned item is not available to swap");

                        ReleaseScanner();
                        return;
                    }

                    Swap(item as Item);
                }
                catch (Exception ex)
                {
                    ActivityExtensionMethods.ManageException(ex);
                }
                ReleaseScanner();
            });
        }

        // Handles decoded structured barcodes: a bin scan only checks that the site exists and
        // does nothing further, while a product scan looks up the product by id and then follows
        // the same swap path as OnDecodeData.
        public override void OnDecodeDataQR(object sender, EventArgs e)
        {
            RunOnUiThread(() =>
            {
                Logger.CreateLog("NewItemReceiptActivity OnDecodeData");
                SetScannerWorking();

                try
                {
                    BarcodeDecoder bcodeList = sender as BarcodeDecoder;

                    if (!bcodeList.IsValid)
                    {
                        this.DisplayDialog(GetString(Resource.String.error), "The scanned barcode is not in the correct format");

                        ReleaseScanner();
                        return;
                    }

                    if (bcodeList.IsBin)
                    {
                        SiteEx site = SiteEx.FindScannedSite(bcodeList);

                        if (site == null)
                        {
                            this.DisplayDialog(GetString(Resource.String.error), "Scanned site not found");
                            ReleaseScanner();
                            return;
                        }
                    }
                    else
                    {
                        ProductEx product = ProductEx.Find(bcodeList.ProductId);

                        if (product == null)
                        {
                            this.DisplayDialog(GetString(Resource.String.error), "Product not found");

                            ReleaseScanner();
                            return;
                        }

                        var item = lines.FirstOrDefault(x => x is Item && (x as Item).Master.Product.Id == product.Id);

                        if (item == null)
                        {
                            this.DisplayDialog(GetString(Resource.String.error), "The scanned item is not available to swap");

                            ReleaseScanner();
                            return;
                        }

                        Swap(item as Item);
                    }
                }
                catch (Exception ex)
                {
                    ActivityExtensionMethods.ManageException(ex);
                }
                ReleaseScanner();
            });
        }

        // Refuses allocated products and, when Config.BrarenoCustomization is on, any item on a
        // transfer order. Otherwise it opens SwapActivity with the order's and the detail's
        // UniqueId, and the list is refreshed only after that activity returns.
        void Swap(Item line)
        {
            if (line.Master.Product.ItemType == ProductType.Allocated)
            {
                this.DisplayDialog(GetString(Resource.String.error), "This item cannot be swapped.");
                return;
            }

            if (Config.BrarenoCustomization && order.OrderType == OrderType.TransferOrder)
            {
                this.DisplayDialog(GetString(Resource.String.error), "This item cannot be swapped because the transfer orders doesn't allow modifications.");
                return;
            }

            Intent intent = new Intent(this, typeof(SwapActivity));
            intent.PutExtra("OrderIdIntent", order.UniqueId);
            intent.PutExtra("MasterDetId", line.Master.UniqueId);
            StartActivityForResult(intent, 123);
        }

        protected override void OnActivityResult(int requestCode, [GeneratedEnum] Android.App.Result resultCode, Intent data)
        {
            // Only an Ok result for request code 123 triggers a reload, so a cancelled swap leaves
            // the list unchanged.
            if ((int)resultCode == (int)Android.App.Result.Ok && requestCode == 123)
            {
                Refresh();
            }
        }
    }
}
