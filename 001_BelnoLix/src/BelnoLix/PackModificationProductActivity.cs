/*
 * Lets a user change how much of one product line is picked, damaged or shorted inside an existing
 * pack. OnCreate finds the ShipOrder and its master detail from intent extras, fills the header
 * and calls Refresh. Every data action runs on a thread-pool thread: it calls DataAccessEx, then
 * RefreshData rebuilds the shared inventories and lines fields, and then the UI thread rebinds the
 * list through RefreshUI. The list has one Line per site, with nested detail rows; buttons on
 * those rows open dialogs that end in ContinueAdding, ContinueEditing or ContinueDeleting. Done
 * saves the modification and closes with Result.Ok, while a TransactionStatus error sends the user
 * back to ShipActivity.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Text;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;
using DrameTia;

namespace BelnoLix
{
    /// <summary>
    /// Portrait only and single-top; locale and orientation changes are handled without recreating
    /// the activity. The intent filter lets other screens start it by the action name
    /// "elmetro.PackModProduct".
    /// </summary>
    [Activity(Label = "Package Modification", ConfigurationChanges = ConfigChanges.Locale | ConfigChanges.Orientation | ConfigChanges.ScreenSize, ScreenOrientation = ScreenOrientation.Portrait, LaunchMode = LaunchMode.SingleTop, MainLauncher = false, Exported = true)]
    [IntentFilter(new[] { "elmetro.PackModProduct" }, Categories = new[] { "android.intent.category.DEFAULT" })]
    public class PackModificationProductActivity : ElmetroScanActivityEx
    {
        // The pick detail being modified. RefreshData reloads its Details and quantities, and
        // every dialog and adapter reads them.
        OrderDetailMasterEx master;
        // Inventory candidates left after RefreshData's filters. This field is reassigned on a
        // worker thread.
        List<SiteInventoryEx> inventories;
        // Site groups shown in the list. RefreshData replaces this field, but the screen only
        // shows the new groups after RefreshUI builds a new adapter.
        List<Line> lines;
        TextView packNumber, pickNumber, salesOrder, shipmentNumber;
        Button refreshButton;
        Button doneButton;
        ListView listview;
        TextView productName, parameters, qtyOrderedTV, qtyPickedTV, swappedFor;

        // Taken from the "PackId" extra, and 0 when the extra is absent.
        int packId;
        // Found in the static ShipOrder.List by pack id. Its PackId, PickUniqueId and Location
        // feed every data call and dialog.
        ShipOrder order;
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            // Must run before the header fields are set, because it binds the TextViews that the
            // following lines write to.
            InitializeActivity();

            packId = Intent.GetIntExtra("PackId", 0);

            order = ShipOrder.List.FirstOrDefault(x => x.PackId == packId);

            packNumber.Text = "Pack #: " + order.RefNumber;
            shipmentNumber.Text = "Shipment #: " + order.ShipmentNumber;

            // With this customization flag on, the same shipment number is labelled as a job
            // number instead.
            if (Config.BrarenoCustomization)
            {
                shipmentNumber.Text = $"Job #: {order.ShipmentNumber}";
            }

            salesOrder.Text = "Order #: " + order.SalesOrders;
            pickNumber.Text = "Pick #: " + order.PickNumber;

            // The string extra is matched against UniqueId in the order's PickDetails list.
            var detailId = Intent.GetStringExtra("MasterDetId");
            master = order.PickDetails.FirstOrDefault(x => x.UniqueId == detailId);
            productName.Text = master.Product.Name;

            // The parameter string is treated as pipe-separated key=value pairs. For example,
            // "Color=Red|Size=L" shows as the two lines "Color: Red" and "Size: L".
            parameters.Text = master.ParameterValueSt.Replace('|', '\n').Replace("=", ": ");

            if (master.SwapFrom != null)
            {
                swappedFor.Visibility = ViewStates.Visible;
                swappedFor.Text = "Swapped For: " + master.SwapFrom.Name;
            }
            else
                swappedFor.Visibility = ViewStates.Gone;

            // The first data load is asynchronous, so the quantities and list stay empty until its
            // UI callback runs.
            Refresh();
        }

        void InitializeActivity()
        {
            SetContentView(Resource.Layout.pack_mod_product);

            RequestedOrientation = ScreenOrientation.Portrait;

            packNumber = FindViewById<TextView>(Resource.Id.packNumber);
            pickNumber = FindViewById<TextView>(Resource.Id.pickNumber);
            salesOrder = FindViewById<TextView>(Resource.Id.salesOrderNumber);
            shipmentNumber = FindViewById<TextView>(Resource.Id.shipmentNumber);

            listview = FindViewById<ListView>(Resource.Id.listview);

            doneButton = FindViewById<Button>(Resource.Id.doneButton);
            refreshButton = FindViewById<Button>(Resource.Id.refreshButton);

            productName = FindViewById<TextView>(Resource.Id.productName);
            parameters = FindViewById<TextView>(Resource.Id.parameters);
            qtyOrderedTV = FindViewById<TextView>(Resource.Id.qtyOrderedTV);
            qtyPickedTV = FindViewById<TextView>(Resource.Id.qtyPickedTV);
            swappedFor = FindViewById<TextView>(Resource.Id.swappedFor);

            // Handlers are attached once here, so repeated taps go through the same methods.
            refreshButton.Click += RefreshButton_Click;
            doneButton.Click += DoneButton_Click;
        }

        // Back runs the same save-and-close path as Done. Returning true for every key also
        // consumes all other key events.
        public override bool OnKeyDown([GeneratedEnum] Keycode keyCode, KeyEvent e)
        {
            if (keyCode == Keycode.Back)
            {
                DoneButton_Click(null, null);
            }

            return true;
        }

        // Saves the pack modification on a worker thread and then reloads data, whether or not the
        // save failed. A save error takes priority, because a refresh error is only recorded when
        // no save error exists.
        void DoneButton_Click(object sender, EventArgs e)
        {
            var progress = ProgressDialog.Show(this, "", "Loading", true);
            ThreadPool.QueueUserWorkItem(state =>
            {
                WarehouseException exception = null;

                try
                {
                    DataAccessEx.SavePackModification(master, order.PackId);

                }
                catch (WarehouseException ex)
                {
                    Logger.CreateLog(ex);
                    exception = ex;
                }

                try
                {
                    RefreshData();
                }
                catch (Exception ex)
                {
                    if (exception == null)
                        exception = new WarehouseException(WarehouseExceptionType.Error, ex.Message);
                }

                // Back on the UI thread, the progress dialog is dismissed and the scanner released
                // before deciding between showing the error and finishing.
                RunOnUiThread(() =>
                {
                    progress.Dismiss();
                    ReleaseScanner();

                    if (exception != null)
                    {
                        this.DisplayDialog(GetString(Resource.String.warning), exception.Message, GetString(Resource.String.ok), (a, b) =>
                        {
                            // A TransactionStatus error leaves this flow. Activity states are
                            // trimmed back to ShipActivity, and ClearTop brings an existing
                            // ShipActivity to the front, closing the activities above it.
                            if (exception.Type == WarehouseExceptionType.TransactionStatus)
                            {
                                var type = typeof(ShipActivity);
                                var intent = new Intent(this, type);

                                ActivityState.RemoveStatesUntilGetType(type.FullName);

                                intent.AddFlags(ActivityFlags.ClearTop);
                                StartActivity(intent);
                            }
                        });
                        // Other errors keep this screen open, and no result is set.
                        return;
                    }

                    // On success the caller receives Result.Ok with an empty intent and the
                    // activity finishes.
                    var intent1 = new Intent();
                    SetResult(Result.Ok, intent1);
                    Finish();
                });
            });
        }

        void RefreshButton_Click(object sender, EventArgs e)
        {
            Refresh();
        }

        // Reloads data off the UI thread. The finally block makes sure the progress dialog is
        // always dismissed. On failure the previous list stays and a fixed message is shown, and
        // RefreshUI runs only after a successful load.
        void Refresh()
        {
            var progress = ProgressDialog.Show(this, "", "Loading", true);
            ThreadPool.QueueUserWorkItem(state =>
            {
                var error = false;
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
                        progress.Dismiss();

                        if (error)
                        {
                            this.DisplayDialog(GetString(Resource.String.warning), $"{"Error getting sites for picking"}");
                            return;
                        }
                        RefreshUI();
                    });
                }
            });
        }

        // Must run on the UI thread. A fresh adapter is built from the current lines each time, so
        // the nested detail adapters are rebuilt as well.
        void RefreshUI()
        {
            qtyOrderedTV.Text = "Qty To Pick: " + master.OrderedQty.ToString();
            qtyPickedTV.Text = "Total Picked: " + master.PickedQty.ToString();

            listview.Adapter = new OrderMastersAdapter(this, lines);
        }

        // Rebuilds inventories and lines for master, which must already be loaded. GetOrderDetails
        // is called with master, and master's Details and quantities are read afterwards.
        void RefreshData()
        {
            DataAccessEx.GetOrderDetails(order.PickUniqueId, master);

            // Ordering is: inventories with a non-zero Soli first, then sites used for picking,
            // then site PickingOrder. For example, a Soli 5 row at a non-picking site comes before
            // a Soli 0 row at a picking site.
            inventories = DataAccessEx.GetInventoriesForOrderMaster(master)
                .OrderBy(x => x.Soli == 0 ? 2 : 1)
                .ThenBy(x => x.Site.UsedForPicking ? 1 : 2)
                .ThenBy(x => x.Site.PickingOrder).ToList();

            // Adjustment details are the "Short" entries. An inventory whose site, product and QR
            // id match one of them is dropped, so a shorted site offers that stock no more.
            var deletedDetails = master.Details.Where(x => x.Type == OrderDetailType.Adjustment).ToList();
            for (int i = 0; i < inventories.Count; i++)
            {
                var item = inventories[i];
                //fitro los inventories por ya agregado
                if (deletedDetails.FirstOrDefault(x => x.SourceSite.Id == item.Site.Id && x.Product.Id == item.ProductId && x.QrUniqueId == item.QRUniqueId) != null)
                {
                    // Removing in place and then decrementing i keeps the index on the next
                    // element. For example, after removing at index 2, the old index-3 item
                    // becomes index 2, and --i followed by the loop's ++ visits it.
                    inventories.RemoveAt(i);
                    --i;
                    continue;
                }

                //filtro por soli
                if (item.Soli != 0 && item.Soli != master.Soli)
                {
                    inventories.RemoveAt(i);
                    --i;
                    continue;
                }

                // Each master parameter must match by name, ignoring case, and by exact value. A
                // missing parameter gives a null pValue, which counts as a mismatch unless the
                // master value is null. If master has no parameters, the item stays. The break
                // leaves only the inner loop, and i has already been stepped back.
                foreach (var pp in master.ParameterValue)
                {
                    var pValue = item.ParameterValues.FirstOrDefault(x => x.Parameter.Name.ToLower() == pp.Key.ToLower());
                    if (pValue?.Value != pp.Value)
                    {
                        inventories.RemoveAt(i);
                        --i;
                        break;
                    }
                }
            }

            // Existing details are grouped by source site. A new Line takes every filtered
            // inventory at that site, whether or not the site is used for picking.
            lines = new List<Line>();
            foreach (var item in master.Details)
            {
                var line = lines.FirstOrDefault(x => x.Site.Id == item.SourceSite.Id);

                if (line == null)
                {
                    line = new Line { Site = item.SourceSite, Details = new List<OrderDetailEx>(), Inventories = inventories.Where(x => x.Siteid == item.SourceSite.Id).ToList() };
                    lines.Add(line);
                }

                line.Details.Add(item);
            }

            // Remaining inventories at picking sites are then added. Sites with no details get a
            // new Line, and the QR id check skips inventory already placed when the line was
            // created from details.
            foreach (var item in inventories)
            {
                if (item.Site.UsedForPicking)
                {
                    var line = lines.FirstOrDefault(x => x.Site.Id == item.Siteid);

                    if (line == null)
                    {
                        line = new Line() { Site = item.Site, Details = new List<OrderDetailEx>(), Inventories = new List<SiteInventoryEx>() };
                        lines.Add(line);
                    }

                    if (line.Inventories.FirstOrDefault(x => x.QRUniqueId == item.QRUniqueId) == null)
                    {
                        line.Inventories.Add(item);
                    }
                }
            }

            // Lines are ordered by site PickingOrder. OrderBy is stable, so ties keep the order in
            // which they were added above.
            lines = lines.OrderBy(x => x.Site.PickingOrder).ToList();
        }

        // Builds a "Short" adjustment for a site. The amount is the site's total inventory,
        // divided by the UoM conversion when one is set, then limited to the remaining quantity
        // and never below 0. Example: 12+8=20 with conversion 4 gives 5; ordered 10 and picked 7
        // leave 3, so qty is 3. With 12 already picked, the remainder is -2, so qty becomes 0.
        void Adjust(Line line)
        {
            double qty = line.Inventories.Sum(x => x.Qty);
            if (master.UoM != null)
                qty = qty / master.UoM.Conversion;

            if (qty > master.OrderedQty - master.PickedQty)
                qty = master.OrderedQty - master.PickedQty;

            if (qty < 0)
                qty = 0;

            // This inventory only carries the quantity and site id. Its QR id and parameters stay
            // at their defaults, and the adjustment targets the line's own site.
            var inv = new SiteInventoryEx { Qty = qty, Siteid = line.Site.Id };

            ContinueAdding(qty, inv, OrderDetailType.Adjustment, line.Site);
        }

        // Dialog for recording damaged stock from a site. Inventory entries are merged by QR id
        // into a local list, adding up the quantities of duplicates. Index 0 assumes at least one
        // entry; the action button that leads here only offers Damaged when the line has
        // inventory.
        void AddDamaged(Line line)
        {
            var builder = new AlertDialog.Builder(this);
            builder.SetTitle("Picking");

            var inflater = LayoutInflater.From(this);
            var layout = inflater.Inflate(Resource.Layout.simple_picked_entry, null);

            var inventories = new List<SiteInventoryEx>();
            foreach (var item in line.Inventories)
            {
                var inv = inventories.FirstOrDefault(x => x.QRUniqueId == item.QRUniqueId);
                if (inv == null)
                {
                    inv = new SiteInventoryEx(item);

                    inventories.Add(inv);
                }
                else
                {
                    inv.Qty += item.Qty;
                }
            }

            var inv1 = inventories[0];

            var qtyTV = layout.FindViewById<EditText>(Resource.Id.qtyEditText);
            // Damaged quantity defaults to 1, and the text is selected on focus so typing replaces
            // it.
            qtyTV.Text = "1";
            qtyTV.SetSelectAllOnFocus(true);

            var uomTV = layout.FindViewById<TextView>(Resource.Id.uomTextView);
            uomTV.Text = master.UoM != null ? master.UoM.Name : "";

            var item1Button = layout.FindViewById<Button>(Resource.Id.item1Button);
            item1Button.Text = inv1.ParameterValueToString();
            // The item button only opens a chooser when more than one distinct QR id exists;
            // otherwise it just shows the single item.
            if (inventories.Count > 1)
            {
                item1Button.Click += (a, b) =>
                {
                    SelectItem(inventories, (selected) =>
                    {
                        inv1 = selected;
                        item1Button.Text = inv1.ParameterValueToString();
                    });
                };
            }

            var item2Button = layout.FindViewById<Button>(Resource.Id.item2Button);
            item2Button.Visibility = ViewStates.Gone;

            qtyTV.RequestFocus();

            builder.SetView(layout);

            builder.SetPositiveButton(GetString(Resource.String.ok), (sender1, e1) =>
            {
                try
                {
                    // An empty field counts as 0, and 0 does nothing. Text that cannot be parsed
                    // throws, and the exception is logged and ignored.
                    double qty = string.IsNullOrEmpty(qtyTV.Text) ? 0 : Convert.ToDouble(qtyTV.Text);

                    if (qty == 0)
                        return;

                    // Damaged stock goes to the warehouse's damaged area site, not to the order
                    // location.
                    ContinueAdding(qty, inv1, OrderDetailType.Damaged, Warehouse.MyWarehouse.DamagedArea.Site);
                }
                catch (Exception ex)
                {
                    Logger.CreateLog(ex);
                }
            });

            builder.SetNegativeButton(GetString(Resource.String.cancel), (sender1, e1) =>
            {
                return;
            });

            // Non-cancelable, so the dialog closes only through OK or Cancel.
            builder.SetCancelable(false);

            var dialog = builder.Create();
            dialog.Show();
            // AdjustResize lets the soft keyboard shrink the dialog instead of covering the
            // quantity field.
            dialog.Window.SetSoftInputMode(SoftInput.AdjustResize);
        }

        // Dialog for picking stock from a site into the order location. Inventories are merged by
        // QR id as in AddDamaged, and the first merged entry is preselected.
        void AddDetail(Line line)
        {
            var builder = new AlertDialog.Builder(this);
            builder.SetTitle("Picking");

            var inflater = LayoutInflater.From(this);

            var layout = inflater.Inflate(Resource.Layout.simple_picked_entry, null);

            var inventories = new List<SiteInventoryEx>();
            foreach (var item in line.Inventories)
            {
                var inv = inventories.FirstOrDefault(x => x.QRUniqueId == item.QRUniqueId);
                if (inv == null)
                {
                    inv = new SiteInventoryEx(item);

                    inventories.Add(inv);
                }
                else
                {
                    inv.Qty += item.Qty;
                }
            }

            var inv1 = inventories[0];

            // The default quantity is the selected inventory, limited to what remains. Example:
            // inventory 20, ordered 10, picked 4 gives 6. When nothing remains (ordered 10, picked
            // 10), the default becomes 1.
            var qty = inv1.Qty;

            if (qty > master.OrderedQty - master.PickedQty)
            {
                if (master.OrderedQty - master.PickedQty > 0)
                    qty = master.OrderedQty - master.PickedQty;
                else
                    qty = 1;
            }

            var qtyTV = layout.FindViewById<EditText>(Resource.Id.qtyEditText);
            qtyTV.Text = qty.ToString();
            qtyTV.SetSelectAllOnFocus(true);

            var uomTV = layout.FindViewById<TextView>(Resource.Id.uomTextView);
            uomTV.Text = master.UoM != null ? master.UoM.Name : "";

            var item1Button = layout.FindViewById<Button>(Resource.Id.item1Button);
            item1Button.Text = inv1.ParameterValueToString();
            if (inventories.Count > 1)
            {
                item1Button.Click += (a, b) =>
                {
                    // Choosing another item recomputes the same default from that item's merged
                    // quantity.
                    SelectItem(inventories, (selected) =>
                    {
                        inv1 = selected;
                        item1Button.Text = inv1.ParameterValueToString();
                        var inQty = inv1.Qty;
                        if (inQty > master.OrderedQty - master.PickedQty)
                        {
                            if (master.OrderedQty - master.PickedQty > 0)
                                inQty = master.OrderedQty - master.PickedQty;
                            else
                                inQty = 1;
                        }
                        qtyTV.Text = inQty.ToString();
                    });
                };
            }

            var item2Button = layout.FindViewById<Button>(Resource.Id.item2Button);
            item2Button.Visibility = ViewStates.Gone;

            qtyTV.RequestFocus();

            builder.SetView(layout);

            builder.SetPositiveButton(GetString(Resource.String.ok), (sender1, e1) =>
            {
                try
                {
                    double enteredQty = string.IsNullOrEmpty(qtyTV.Text) ? 0 : Convert.ToDouble(qtyTV.Text);

                    if (enteredQty == 0)
                        return;

                    // Picked stock targets order.Location.
                    ContinueAdding(enteredQty, inv1, OrderDetailType.Picked, order.Location);
                }
                catch (Exception ex)
                {
                    Logger.CreateLog(ex);
                }
            });

            builder.SetNegativeButton(GetString(Resource.String.cancel), (sender1, e1) =>
            {
                return;
            });

            builder.SetCancelable(false);

            var dialog = builder.Create();
            dialog.Show();
            dialog.Window.SetSoftInputMode(SoftInput.AdjustResize);
        }

        // Builds a new detail from the chosen inventory and sends it with the pack id. If a detail
        // with the same source, target, type and QR id already exists, the new detail carries that
        // detail's UniqueId.
        void ContinueAdding(double qty, SiteInventoryEx inv, OrderDetailType type, SiteEx targetSite)
        {
            var progress = ProgressDialog.Show(this, "", "Loading", true);
            ThreadPool.QueueUserWorkItem(state =>
            {
                WarehouseException ex = null;

                try
                {
                    var detail = new OrderDetailEx { Product = master.Product, ExpectedQty = qty, Qty = qty, UoM = master.UoM, SourceSite = inv.Site, TargetSite = targetSite, QrUniqueId = inv.QRUniqueId, ParameterValues = inv.ParameterValues, Type = type };

                    var sameDetail = master.Details.FirstOrDefault(x => x.SourceSite.Id == detail.SourceSite.Id && x.TargetSite.Id == detail.TargetSite.Id && x.Type == detail.Type && x.QrUniqueId == detail.QrUniqueId);
                    if (sameDetail != null)
                        detail.UniqueId = sameDetail.UniqueId;

                    DataAccessEx.AddPackModification(master, detail, order.PackId);

                }
                catch (WarehouseException e)
                {
                    Logger.CreateLog(e);
                    ex = e;
                }

                // The reload runs even when adding failed. A reload error is only reported when
                // adding succeeded.
                try
                {
                    RefreshData();
                }
                catch (Exception e)
                {
                    if (ex == null)
                        ex = new WarehouseException(WarehouseExceptionType.Error, e.Message);
                }

                RunOnUiThread(() =>
                {
                    progress.Dismiss();
                    ReleaseScanner();
                    // Unlike Refresh, the list is rebuilt here before any error is shown, so it
                    // reflects whatever the reload produced.
                    RefreshUI();

                    if (ex != null)
                    {
                        this.DisplayDialog(GetString(Resource.String.warning), ex.Message, GetString(Resource.String.ok), (a, b) =>
                        {
                            if (ex.Type == WarehouseExceptionType.TransactionStatus)
                            {
                                var activityType = typeof(ShipActivity);
                                var intent = new Intent(this, activityType);

                                ActivityState.RemoveStatesUntilGetType(activityType.FullName);

                                intent.AddFlags(ActivityFlags.ClearTop);
                                StartActivity(intent);
                            }
                        });
                        return;
                    }
                });
            });
        }

        // Single-choice chooser with nothing preselected (-1). OK without a choice does nothing,
        // and the callback receives the chosen merged inventory entry.
        void SelectItem(List<SiteInventoryEx> inventories, Action<SiteInventoryEx> action)
        {
            var builder = new AlertDialog.Builder(this);
            builder.SetTitle("Select Item");

            int which = -1;

            builder.SetSingleChoiceItems(inventories.Select(x => x.ParameterValueToString()).ToArray(), which, (s1, e1) =>
            {
                which = e1.Which;
            });

            builder.SetCancelable(false);

            builder.SetPositiveButton(GetString(Resource.String.ok), (s2, e2) =>
            {
                if (which > -1)
                    action(inventories[which]);
            });

            var dialog = builder.Create();
            dialog.Show();
        }

        // Any Ok result triggers a reload, whatever the request code.
        protected override void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data)
        {
            if (resultCode == Result.Ok)
            {
                Refresh();
            }
        }

        // Opens when a detail row's button is tapped. A Short (Adjustment) row is deleted right
        // away as an undo, with no dialog.
        private void EditLine(Line line, OrderDetailEx detail)
        {
            if (detail.Type == OrderDetailType.Adjustment)
            {
                ContinueDeleting(detail);
                return;
            }

            var builder = new AlertDialog.Builder(this);
            builder.SetTitle("Edit");

            var inflater = LayoutInflater.From(this);

            var layout = inflater.Inflate(Resource.Layout.simple_picked_entry, null);
            
            // When the detail's QR id is no longer among the line's inventories, a zero-quantity
            // inventory is built from the detail itself, so the dialog can still show its
            // parameters.
            var inv1 = line.Inventories.FirstOrDefault(x => x.QRUniqueId == detail.QrUniqueId);
            if (inv1 == null)
            {
                inv1 = new SiteInventoryEx
                {
                    Qty = 0,
                    QRUniqueId = detail.QrUniqueId,
                    ParameterValues = detail.ParameterValues,
                    ProductId = detail.Product.Id,
                    Siteid = detail.SourceSite.Id,
                    Soli = detail.Soli,
                };
            }

            var qtyTV = layout.FindViewById<EditText>(Resource.Id.qtyEditText);
            qtyTV.Text = detail.Qty.ToString();
            qtyTV.SetSelectAllOnFocus(true);

            var uomTV = layout.FindViewById<TextView>(Resource.Id.uomTextView);
            uomTV.Text = master.UoM != null ? master.UoM.Name : "";

            var item1Button = layout.FindViewById<Button>(Resource.Id.item1Button);
            item1Button.Text = inv1.ParameterValueToString();
            // The item cannot be changed while editing; only the quantity can.
            item1Button.Enabled = false;

            var item2Button = layout.FindViewById<Button>(Resource.Id.item2Button);
            item2Button.Visibility = ViewStates.Gone;

            qtyTV.RequestFocus();

            builder.SetView(layout);

            builder.SetPositiveButton(GetString(Resource.String.ok), (sender1, e1) =>
            {
                try
                {
                    double qty = string.IsNullOrEmpty(qtyTV.Text) ? 0 : Convert.ToDouble(qtyTV.Text);

                    // Entering 0 or clearing the field deletes the detail instead of editing it.
                    if (qty == 0)
                    {
                        ContinueDeleting(detail);
                        return;
                    }

                    // The replacement keeps the original target site and type, and takes its
                    // source site from the line.
                    var newDetail = new OrderDetailEx { Product = master.Product, ExpectedQty = qty, Qty = qty, UoM = master.UoM, SourceSite = line.Site, TargetSite = detail.TargetSite, QrUniqueId = inv1.QRUniqueId, ParameterValues = inv1.ParameterValues, Type = detail.Type ,Soli = inv1.Soli};


                    ContinueEditing(detail, newDetail);
                }
                catch (Exception ex)
                {
                    Logger.CreateLog(ex);
                }
            });

            builder.SetNegativeButton(GetString(Resource.String.cancel), (sender1, e1) =>
            {
                return;
            });

            builder.SetCancelable(false);

            var dialog = builder.Create();
            dialog.Show();
            dialog.Window.SetSoftInputMode(SoftInput.AdjustResize);
        }

        // Sends the edit and reloads data in one try block, so any exception from either step
        // becomes the displayed message. The matching search excludes the edited detail by
        // UniqueId. If another detail has the same source, target, type and QR id, the replacement
        // carries that detail's UniqueId.
        void ContinueEditing(OrderDetailEx detail, OrderDetailEx newDetail)
        {
            var progress = ProgressDialog.Show(this, "", "Loading", true);
            ThreadPool.QueueUserWorkItem(state =>
            {
                var error = string.Empty;

                try
                {
                    var sameDetail = master.Details.FirstOrDefault(x => x.SourceSite.Id == detail.SourceSite.Id && x.TargetSite.Id == detail.TargetSite.Id && x.Type == detail.Type && x.QrUniqueId == detail.QrUniqueId && x.UniqueId != detail.UniqueId);
                    if (sameDetail != null)
                        newDetail.UniqueId = sameDetail.UniqueId;

                    DataAccessEx.EditPackModification(master, detail, newDetail, order.PackId);

                    RefreshData();

                }
                catch (Exception e)
                {
                    Logger.CreateLog(e);
                    error = e.Message;
                }
                finally
                {
                    RunOnUiThread(() =>
                    {
                        progress.Dismiss();
                        ReleaseScanner();

                        // Unlike the other actions, this path has no TransactionStatus navigation.
                        // On error the list is left as it was, and RefreshUI runs only on success.
                        if (!string.IsNullOrEmpty(error))
                        {
                            this.DisplayDialog(GetString(Resource.String.warning), $"{error}");
                            return;
                        }
                        RefreshUI();
                    });
                }
            });
        }

        // Deletes a detail, then reloads data. It uses the same error priority and ShipActivity
        // navigation as ContinueAdding, and rebuilds the list before any error dialog.
        void ContinueDeleting(OrderDetailEx detail)
        {
            var progress = ProgressDialog.Show(this, "", "Loading", true);
            ThreadPool.QueueUserWorkItem(state =>
            {
                WarehouseException ex = null;

                try
                {
                    DataAccessEx.DeletePackModification(master, detail, order.PackId);

                }
                catch (WarehouseException e)
                {
                    Logger.CreateLog(e);
                    ex = e;
                }

                try
                {
                    RefreshData();
                }
                catch (Exception e)
                {
                    if (ex == null)
                        ex = new WarehouseException(WarehouseExceptionType.Error, e.Message);
                }

                RunOnUiThread(() =>
                {
                    progress.Dismiss();
                    ReleaseScanner();
                    RefreshUI();

                    if (ex != null)
                    {
                        this.DisplayDialog(GetString(Resource.String.warning), ex.Message, GetString(Resource.String.ok), (a, b) =>
                        {
                            if (ex.Type == WarehouseExceptionType.TransactionStatus)
                            {
                                var type = typeof(ShipActivity);
                                var intent = new Intent(this, type);

                                ActivityState.RemoveStatesUntilGetType(type.FullName);

                                intent.AddFlags(ActivityFlags.ClearTop);
                                StartActivity(intent);
                            }
                        });
                        return;
                    }
                });
            });
        }

        // Groups one site's details and inventories. It derives from Java.Lang.Object so it can be
        // returned by GetItem and stored in a View's Tag.
        class Line : Java.Lang.Object
        {
            public SiteEx Site { get; set; }

            public List<OrderDetailEx> Details { get; set; }
            public List<SiteInventoryEx> Inventories { get; set; }
        }

        // Outer list adapter with one row per site. A nested detail adapter is created for every
        // line in the constructor and picked by position in GetView.
        class OrderMastersAdapter : BaseAdapter
        {

            PackModificationProductActivity activity;

            List<Line> list;
            List<OrderDetailsAdapter> adapters;

            public OrderMastersAdapter(PackModificationProductActivity context, List<Line> list)
            {
                activity = context;
                this.list = list;

                adapters = new List<OrderDetailsAdapter>();
                foreach (var item in list)
                {
                    adapters.Add(new OrderDetailsAdapter(activity, item));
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

            /// <summary>
            /// Recycled rows keep their click handlers. The Tag is rewritten on every call so the
            /// handlers act on the line now shown, and handlers are attached only when a row is
            /// newly inflated to avoid stacking subscriptions.
            /// </summary>
            public override View GetView(int position, View convertView, ViewGroup parent)
            {
                bool isNew = convertView == null;

                var view = convertView ?? activity.LayoutInflater.Inflate(Resource.Layout.pack_modification_master_line, parent, false);

                var item = list[position];

                var actionButton = view.FindViewById<Button>(Resource.Id.actionButton);

                var siteTV = view.FindViewById<TextView>(Resource.Id.siteTextView);
                var availableQtyTV = view.FindViewById<TextView>(Resource.Id.availableQtyTextView);
                var totalPickedTV = view.FindViewById<TextView>(Resource.Id.totalPickedTextView);
                var locationTV = view.FindViewById<TextView>(Resource.Id.locationTextView);
                var addButton = view.FindViewById<Button>(Resource.Id.buttonAdd);
                var listview = view.FindViewById<NonScrollListView>(Resource.Id.listview);

                // "Available" adds up raw inventory quantities without the UoM conversion that
                // Adjust applies, then appends the UoM name.
                var qty = item.Inventories.Sum(x => x.Qty);

                siteTV.Text = item.Site.Name;
                availableQtyTV.Text = "Available: " + qty.ToString();
                // Only Picked details count toward the total; Damaged and Short entries are left
                // out.
                totalPickedTV.Text = "Total Picked: " + item.Details.Sum(x => x.Type == OrderDetailType.Picked ? x.Qty : 0).ToString();
                if (activity.master.UoM != null)
                    availableQtyTV.Text += " " + activity.master.UoM.Name;
                locationTV.Text = "";

                // With no inventory at the site, adding and the other actions are disabled.
                addButton.Enabled = item.Inventories.Count > 0;

                actionButton.Enabled = item.Inventories.Count > 0;

                listview.Adapter = adapters[position];
                addButton.Tag = item;
                actionButton.Tag = item;

                if (isNew)
                {
                    addButton.Click += AddButton_Click;
                    actionButton.Click += ActionButton_Click;
                }

                return view;
            }

            /// <summary>
            /// Lists the actions for a site. Damaged needs inventory, and Short is offered only
            /// while the site has no Adjustment detail yet, so a site can be shorted once until it
            /// is undone.
            /// </summary>
            void ActionButton_Click(object sender, EventArgs e)
            {
                var line = (sender as View).Tag as Line;

                var actions = new List<string>();

                if (line.Inventories.Count > 0)
                {
                    actions.Add("Damaged");

                    if (activity.master.Details.FirstOrDefault(x => x.Type == OrderDetailType.Adjustment && x.SourceSite.Id == line.Site.Id) == null)
                        actions.Add("Short");
                }

                var builder = new AlertDialog.Builder(activity);
                builder.SetTitle("Actions");
                builder.SetItems(actions.ToArray(), (s1, e1) =>
                {
                    // The guard keeps the index inside the actions list before the chosen label is
                    // dispatched.
                    if (e1.Which == -1)
                        return;

                    var action = actions[e1.Which];
                    switch (action)
                    {
                        case "Damaged":
                            activity.AddDamaged(line);
                            break;
                        case "Short":
                            activity.Adjust(line);
                            break;
                        default:
                            return;
                    }
                });
                builder.SetNegativeButton(activity.GetString(Resource.String.cancel), (a, b) =>
                {
                    return;
                });

                builder.SetCancelable(false);

                var dialog = builder.Create();
                dialog.Show();
            }

            void AddButton_Click(object sender, EventArgs e)
            {
                var line = (sender as View).Tag as Line;

                activity.AddDetail(line);
            }
        }

        // Nested adapter with one row per detail of a single Line. Target site names are only
        // shown when more than one tote exists.
        class OrderDetailsAdapter : BaseAdapter
        {

            PackModificationProductActivity activity;

            Line line;
            bool showTote;
            public OrderDetailsAdapter(PackModificationProductActivity context, Line line)
            {
                activity = context;
                this.line = line;

                showTote = Tote.Totes.Count > 1;
            }

            public override int Count
            {
                get
                {
                    return line.Details.Count;
                }
            }

            public override Java.Lang.Object GetItem(int position)
            {
                return line.Details[position];
            }

            public override long GetItemId(int position)
            {
                return position;
            }

            public override View GetView(int position, View convertView, ViewGroup parent)
            {
                bool isNew = convertView == null;

                var view = convertView ?? activity.LayoutInflater.Inflate(Resource.Layout.pack_modification_detail_line, parent, false);

                var item = line.Details[position];

                var paramsTV = view.FindViewById<TextView>(Resource.Id.paramsTextView);
                var qtyTV = view.FindViewById<TextView>(Resource.Id.qtyTextView);
                var actionButton = view.FindViewById<Button>(Resource.Id.actionButton);
                var targetTV = view.FindViewById<TextView>(Resource.Id.siteTextView);

                // The button shows the detail quantity. Short rows replace that text with UNDO
                // below.
                paramsTV.Text = item.ParameterValuesToString();
                actionButton.Text = item.Qty.ToString();
                targetTV.Text = item.TargetSite.Name;
                targetTV.Visibility = showTote ? ViewStates.Visible : ViewStates.Gone;


                // The label and background depend on the detail type; Picked rows use the editable
                // style.
                switch (item.Type)
                {
                    case OrderDetailType.Picked:
                        qtyTV.Text = "Qty Picked";
                        actionButton.SetBackgroundResource(Resource.Drawable.editable_entry_background);
                        break;
                    case OrderDetailType.Damaged:
                        qtyTV.Text = "Qty Damaged";
                        actionButton.SetBackgroundResource(Resource.Drawable.uneditable_entry_background);
                        break;
                    case OrderDetailType.Adjustment:
                        qtyTV.Text = "Short";
                        actionButton.Text = "UNDO";
                        actionButton.SetBackgroundResource(Resource.Drawable.red_border);
                        break;
                }

                actionButton.Tag = item;

                // As in the outer adapter, the handler is attached once per inflated view, and the
                // Tag tells it which detail is current.
                if (isNew)
                {
                    actionButton.Click += QtyButton_Click;
                }

                return view;
            }

            /// <summary>
            /// Every row type goes to EditLine, which deletes Adjustment rows and opens the
            /// quantity dialog for the others.
            /// </summary>
            void QtyButton_Click(object sender, EventArgs e)
            {
                var detail = (sender as View).Tag as OrderDetailEx;

                activity.EditLine(line, detail);
            }
        }
    }
}
