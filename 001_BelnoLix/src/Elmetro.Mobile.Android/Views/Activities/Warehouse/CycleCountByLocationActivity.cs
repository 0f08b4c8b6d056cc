/*
 * Lists the cycle count tasks that apply to one site, lets the user open counting for a task or
 * for a single counted line, and routes barcode and QR scans to the right counting screen.
 * OnCreate reads the site and the last opened task from the intent, then RefreshButton loads a
 * page of tasks on a worker thread. RefreshData filters the tasks in the static
 * CycleCountTask.List against the site's inventory and creates missing counted lines. LinesAdapter
 * then shows one row per task, each with a nested MastersAdapter for that task's lines at this
 * site. Every path to another screen finishes this activity and passes the site id, and the task
 * id where there is one, so the list can be restored.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using DrameTia;
using BelnoLix.Activities;

namespace BelnoLix
{
    /// <summary>
    /// ConfigurationChanges makes the activity handle locale, orientation and screen-size changes
    /// itself instead of being recreated, and the intent filter lets it be started by its action
    /// string.
    /// </summary>
    [Activity(Label = "Cycle Count Location", MainLauncher = false, ConfigurationChanges = Android.Content.PM.ConfigChanges.Locale | Android.Content.PM.ConfigChanges.Orientation | Android.Content.PM.ConfigChanges.ScreenSize, LaunchMode = Android.Content.PM.LaunchMode.SingleTop, ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait, Exported = true)]
    [IntentFilter(new[] { "elmetro.CycleCountLocation" }, Categories = new[] { "android.intent.category.DEFAULT" })]
    public class CycleCountByLocationActivity : PagingActivity
    {
        // Site whose tasks are shown; read from the "SiteIdIntent" extra, which defaults to 0 when
        // absent.
        private int siteId;
        // Resolved from siteId; its Name titles the screen, its Id filters lines in MastersAdapter
        // and is passed to the screens opened from here.
        private SiteEx location;
        // Rebuilt by RefreshData on a worker thread, then read by RefreshUI on the UI thread after
        // the load completes.
        List<CycleCountTask> lines = new List<CycleCountTask>();
        private Button refreshButton;
        private Button doneButton;
        private Button addButton;
        private TextView locationTV;
        // TaskDetailId of the task last opened from this screen; it comes back through the
        // "MasterDetId" extra so the list can scroll to it.
        private int selectedTaskId;

        // The chosen option's text is passed as-is to the data calls as the field to search by;
        // CountProduct always uses index 2.
        List<String> searchByOptions = new List<string>() { "Task Number", "Product", "Inventory Parameter" };        
        // Index into searchByOptions; starts at 0, so searches go by task number until the user
        // picks another option.
        private int searchBy;


        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            InitializeActivity();

            siteId = Intent.GetIntExtra("SiteIdIntent", 0);
            selectedTaskId = Intent.GetIntExtra("MasterDetId", 0);
            location = SiteEx.Find(siteId);

            locationTV.Text = location.Name;

            // Called with no action, so a successful load runs both Refresh and RefreshUI.
            RefreshButton();
        }

        protected override void InitializeActivity()
        {
            SetContentView(Resource.Layout.CycleCountByLocationActivity);
            RequestedOrientation = Android.Content.PM.ScreenOrientation.Portrait;
            // Base initialization runs after SetContentView and before the inherited
            // searchByButton is wired below.
            base.InitializeActivity();

            refreshButton = FindViewById<Button>(Resource.Id.refreshButton);

            doneButton = FindViewById<Button>(Resource.Id.doneButton);

            locationTV = FindViewById<TextView>(Resource.Id.location_text);

            addButton = FindViewById<Button>(Resource.Id.addButton);
            addButton.Click += AddButton_Click;

            searchByButton.Click += SearchByBtn_Click;

            refreshButton.Click += RefreshButton_Click;

            doneButton.Click += DoneButton_Click;            
        }

        // Shows a single-choice dialog of search fields; the pick is held in a local until OK, so
        // Cancel leaves searchBy unchanged.
        private void SearchByBtn_Click(object sender, EventArgs e)
        {

            Android.App.AlertDialog.Builder builder = new Android.App.AlertDialog.Builder(this);
            builder.SetTitle("Search By");
            int selected = searchBy;
            builder.SetSingleChoiceItems(searchByOptions.ToArray(), searchBy, (a, h) =>
            {
                selected = h.Which;
            });

            builder.SetCancelable(false);
            builder.SetPositiveButton(GetString(Resource.String.ok), (i, l) =>
            {
                searchBy = selected;
                // A reload happens only when search text exists; with no text the new field just
                // applies to the next search.
                if (!string.IsNullOrEmpty(searchCriteria))
                {
                    RefreshButton();
                }
            });
            builder.SetNegativeButton(GetString(Resource.String.cancel), ((object o, DialogClickEventArgs s) =>
            {

            }));
            var dialog = builder.Create();

            dialog.Show();
        }

        // Opens the item list for this site and closes this screen, so it is rebuilt when the user
        // comes back.
        private void AddButton_Click(object sender, EventArgs e)
        {
            var intent = new Intent(this, typeof(CycleCountItemListActivity));
            intent.PutExtra("SiteIdIntent", location.Id);
            StartActivity(intent);
            Finish();
        }

        // Reports Ok to the caller; Back reports Canceled instead.
        private void DoneButton_Click(object sender, EventArgs e)
        {
            var intent = new Intent();
            SetResult(Result.Ok, intent);
            Finish();
        }

        public override bool OnKeyDown(Keycode keyCode, KeyEvent e)
        {
            if (keyCode == Keycode.Back)
            {
                var intent = new Intent();
                SetResult(Result.Canceled, intent);
                Finish();
            }

            // Returns true for every key, so each key press is reported as handled, not only Back.
            return true;
        }

        private void RefreshButton_Click(object sender, EventArgs e)
        {
            RefreshButton(null);
        }
        
        // Hides the paging controls, shows a progress dialog and loads the current page off the UI
        // thread. qtyToShow, index and searchCriteria come from the base class, and the returned
        // total is stored in the inherited count. On failure the error is logged and a dialog is
        // shown. When an action is given it runs instead of Refresh and RefreshUI, so that caller
        // must update the list itself.
        protected override void RefreshButton(Action action = null)
        {
            pagesLayout.Visibility = ViewStates.Invisible;

            ProgressDialog progress = ProgressDialog.Show(this, "", "Loading", true);

            ThreadPool.QueueUserWorkItem(o =>
            {
                bool error = false;

                try
                {
                    count = DataAccessEx.GetCycleCountTasksNewForLocation(siteId, this.qtyToShow, index, searchCriteria, searchByOptions[searchBy]);
                    // Runs on the worker thread, so it only builds data and touches no views.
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
                            this.DisplayDialog(GetString(Resource.String.error), "Error updating data");
                        else if (action == null)
                        {
                            Refresh();
                            RefreshUI();
                        }
                        else
                            action();
                    });
                }
            });
        }

        // Keeps the tasks that matter at this site. For each task, the site's inventory rows for
        // its product are kept only when they match every task parameter. Example: a task for
        // product 7 with Color=Red, and rows Red and Blue, keeps only the Red row, so the task is
        // shown and the site is added to its SitesToCount. A task with no matching rows is still
        // shown if it already has a line at this site. For allocated products each kept row also
        // gets a counted line.
        private void RefreshData()
        {
            lines = new List<CycleCountTask>();

            // With no tasks, lines stays empty and the inventory call is skipped.
            if (CycleCountTask.List.Count == 0)
                return;

            // One call covers every task's product, with the ids joined by commas, for example
            // "7,9".
            var list = DataAccessEx.GetInventoryForSiteProduct(siteId, string.Join(',', CycleCountTask.List.Select(x => x.Product.Id)));

            foreach (var master in CycleCountTask.List)
            {
                var inventoryItems = list.Where(x => x.ProductId == master.Product.Id).ToList();

                // After a RemoveAt, i is stepped back so the row that moved into slot i is not
                // skipped, and break stops checking the removed row's other parameters.
                for (int i = 0; i < inventoryItems.Count; i++)
                {
                    var inventoryItem = inventoryItems[i];

                    foreach (var item in master.Parameters)
                    {
                        var paramValue = inventoryItem.ParameterValues.FirstOrDefault(x => x.Parameter.Name.ToLower() == item.Key.ToLower());
                        // Parameter names match case-insensitively, but values must match exactly;
                        // a row without the parameter is dropped.
                        if (paramValue == null || paramValue.Value != item.Value)
                        {
                            inventoryItems.RemoveAt(i);
                            i--;
                            break;
                        }
                    }
                }

                if (inventoryItems.Count > 0)
                {
                    if (!master.SitesToCount.Contains(this.siteId))
                        master.SitesToCount.Add(siteId);
                    lines.Add(master);
                }
                else if (master.Details.Any(x => x.Site.Id == this.siteId))
                {
                    lines.Add(master);
                }

                // Each remaining inventory row gets a counted line unless one already exists with
                // the same site, QR unique id and Soli.
                if (master.Product.ItemType == ProductType.Allocated)
                {
                    foreach (var inv in inventoryItems)
                    {
                        var line = master.Details.FirstOrDefault(x => x.Site.Id == this.siteId && x.QrUniqueId == inv.QRUniqueId && x.Soli == inv.Soli);
                        if (line == null)
                        {
                            // A new line expects the inventory quantity and starts at a count of
                            // 0, using the product's base unit of measure.
                            line = new CountedLine()
                            {
                                UniqueId = Guid.NewGuid().ToString(),
                                Product = master.Product,
                                Site = location,
                                UoM = master.Product.UoMFamily.FirstOrDefault(x => x.IsBase),
                                QrUniqueId = inv.QRUniqueId,
                                Parameters = inv.ParameterValues,

                                ExpectedQty = inv.Qty,
                                CountedQty = 0,
                                Extrafields = "",
                                Soli = inv.Soli,
                                SalesOrder = inv.SalesOrder
                            };
                            // Added to the task's Details so the MastersAdapter built in RefreshUI
                            // lists it.
                            master.Details.Add(line);
                        }
                    }
                }

            }

            // Tasks not ready to finalize come first, then each group is ordered by RefNumber; for
            // example refs 5 (ready), 3 and 9 end up as 3, 9, 5.
            lines = lines.OrderBy(x => x.ReadyToFinalize ? 1 : 0).ThenBy(x => x.RefNumber).ToList();
        }

        public void RefreshUI()
        {
            // A new adapter is built on each refresh, which also rebuilds every nested line
            // adapter.
            listView.Adapter = new LinesAdapter(this, lines);
            SetViewToLastSelected();            
        }

        // Scrolls to the task last opened, but only when it is still listed and not ready to
        // finalize.
        private void SetViewToLastSelected()
        {
            if (selectedTaskId != 0)
            {
                int index = lines.FindIndex(x => x.TaskDetailId == selectedTaskId);
                if (index != -1 && !lines[index].ReadyToFinalize)
                {
                    listView.SetSelection(index);
                    (this.listView.Adapter as LinesAdapter).NotifyDataSetChanged();
                }
            }
        }

        // Adapter for the task rows; each row hosts a non-scrolling list of that task's lines.
        private class LinesAdapter : BaseAdapter
        {
            private CycleCountByLocationActivity activity;
            private List<CycleCountTask> list;

            List<MastersAdapter> adapters = new List<MastersAdapter>();

            public LinesAdapter(CycleCountByLocationActivity context, List<CycleCountTask> list)
            {
                this.activity = context;
                this.list = list;

                // Built once per task in list order so adapters[position] belongs to
                // list[position].
                adapters = new List<MastersAdapter>();

                foreach (var line in list)
                {
                    adapters.Add(new MastersAdapter(activity, line));
                }
            }

            public override int Count
            {
                get { return this.list.Count; }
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
                // The click handler is attached only when the view is first inflated; Tag is reset
                // on every bind so a reused view opens its current task.
                bool recycled = convertView != null;
                var view = convertView ?? activity.LayoutInflater.Inflate(Resource.Layout.CycleCountByLocationRowItem, parent, false);

                var line = list[position];

                var nameTv = view.FindViewById<TextView>(Resource.Id.firstLineTextView);
                var secondLineTv = view.FindViewById<TextView>(Resource.Id.secondLineTextView);
                var taskTv = view.FindViewById<TextView>(Resource.Id.task_tv);
                var countBtn = view.FindViewById<Button>(Resource.Id.addButton);
                var nonScrolledListView = view.FindViewById<NonScrollListView>(Resource.Id.non_scrolled_list_view);

                nameTv.Text = line.Product.Name;
                // For example "Color:Red|Size:L" becomes "Color= Red" and "Size= L" on separate
                // lines.
                secondLineTv.Text = line.ParametersSt.Replace('|', '\n').Replace(":", "= ");
                taskTv.Text = $"Task: {line.RefNumber}";

                nonScrolledListView.Adapter = adapters[position];

                countBtn.Text = "Count";
                countBtn.Tag = line;
                // Allocated products have no task-level Count button; their lines are counted one
                // at a time.
                countBtn.Visibility = line.Product.ItemType == ProductType.Allocated ? ViewStates.Invisible : ViewStates.Visible;

                if (!recycled)
                {
                    countBtn.Click += AddButton_Click;
                }

                return view;
            }

            /// <summary>
            /// Remembers the task, opens the count screen for it without a specific line, and
            /// finishes this screen.
            /// </summary>
            private void AddButton_Click(object sender, EventArgs e)
            {
                CycleCountTask master = (sender as Button).Tag as CycleCountTask;
                activity.selectedTaskId = master.TaskDetailId;

                var intent = new Intent(activity, typeof(CycleCountAddActivity));
                intent.PutExtra("SiteIdIntent", activity.location.Id);
                intent.PutExtra("MasterDetId", master.TaskDetailId);
                activity.StartActivity(intent);
                activity.Finish();
            }

        }

        // Adapter for one task's counted lines at this screen's site.
        class MastersAdapter : BaseAdapter
        {
            CycleCountByLocationActivity activity;
            List<CountedLine> details;
            CycleCountTask line;

            public MastersAdapter(CycleCountByLocationActivity context, CycleCountTask line)
            {
                activity = context;
                this.line = line;

                // Counted but not finalized lines come first, then uncounted ones, then finalized
                // ones; a line with CountedDate set and Finalized false sorts as 1, an uncounted
                // one as 2.
                details = line.Details.Where(x => x.Site.Id == activity.location.Id).OrderBy(x => x.Finalized ? 3 : (x.CountedDate != DateTime.MinValue ? 1 : 2)).ToList();
            }

            public override int Count
            {
                get { return details.Count; }
            }

            public override Java.Lang.Object GetItem(int position)
            {
                return details[position];
            }

            public override long GetItemId(int position)
            {
                return position;
            }

            public override View GetView(int position, View convertView, ViewGroup parent)
            {
                bool recycled = convertView != null;
                var view = convertView ?? activity.LayoutInflater.Inflate(Resource.Layout.CcForLocationMasterItem, parent, false);

                var line = details[position];
                var reservedCv = view.FindViewById<TextView>(Resource.Id.reserved_cv);
                var serialNameTv = view.FindViewById<TextView>(Resource.Id.secondLineTextView);
                var countButton = view.FindViewById<Button>(Resource.Id.countButton);
                var difQtyTv = view.FindViewById<TextView>(Resource.Id.difQtyTv);
                var countedTv = view.FindViewById<TextView>(Resource.Id.counted_tv);

                // The Reserved label shows only for lines with a positive Soli.
                reservedCv.Visibility = line.Soli > 0 ? ViewStates.Visible : ViewStates.Gone;
                reservedCv.Text = "Reserved";



                serialNameTv.Text = line.ParameterValueToString();

                // A CountedDate of DateTime.MinValue marks a line as not counted yet; its button
                // reads "Count" and the counted label is hidden.
                if (line.CountedDate == DateTime.MinValue)
                {
                    countedTv.Visibility = ViewStates.Gone;
                    difQtyTv.Visibility = ViewStates.Invisible;
                    countButton.Text = "Count";
                    countButton.SetBackgroundResource(Resource.Drawable.btnshapenew);
                }
                else
                {
                    countedTv.Visibility = ViewStates.Visible;
                    difQtyTv.Visibility = ViewStates.Visible;
                    // Once counted, the button shows the counted quantity.
                    countButton.Text = $"{line.CountedQty}";
                    countButton.SetBackgroundResource(Resource.Drawable.btnshapenew2);
                }

                // RECOUNT or COUNTED is only visible when the line has been counted, since the
                // label is hidden otherwise.
                if (!line.Finalized)
                {
                    countedTv.Text = "RECOUNT";
                    countedTv.SetTextColor(activity.Resources.GetColor(Resource.Color.lightWarningColor));
                }
                else
                {
                    countedTv.Text = $"COUNTED";
                    countedTv.SetTextColor(activity.Resources.GetColor(Resource.Color.greenColor));
                }

                countButton.Tag = line;

                if (!recycled)
                    countButton.Click += CountButton_Click;

                return view;
            }

            /// <summary>
            /// Like the task-level button, but also passes the line's UniqueId as "DetailId" so the
            /// count screen opens that line.
            /// </summary>
            private void CountButton_Click(object sender, EventArgs e)
            {
                CountedLine countedLine = (sender as Button).Tag as CountedLine;

                activity.selectedTaskId = line.TaskDetailId;

                var intent = new Intent(activity, typeof(CycleCountAddActivity));
                intent.PutExtra("SiteIdIntent", activity.location.Id);
                intent.PutExtra("MasterDetId", line.TaskDetailId);
                intent.PutExtra("DetailId", countedLine.UniqueId);
                activity.StartActivity(intent);
                activity.Finish();
            }
        }

        // Handles a plain barcode scan on the UI thread. A UPC or SKU match counts the product
        // with no parameter filter. When Config.BrarenoCustomization is set, other codes that
        // resolve to a product are passed on as the parameter text. Otherwise the scanner is
        // released and nothing happens. Every exit path releases the scanner, either here or in
        // CountProduct's callback.
        public override void OnDecodeData(object sender, EventArgs e)
        {
            RunOnUiThread(() =>
            {
                Logger.CreateLog("NewItemReceiptActivity OnDecodeData");
                try
                {
                    base.SetScannerWorking();
                    string text = (string)sender;

                    ProductEx product = this.FindScannedProductEx(text);

                    if (product == null)
                    {
                        this.DisplayDialog(GetString(Resource.String.warning), "Product not found");
                        ReleaseScanner();
                        return;
                    }

                    if (product.UPC == text || product.SKU == text)
                    {
                        CountProduct(product.Id, "");
                    }
                    else if(Config.BrarenoCustomization)
                    {
                        CountProduct(product.Id, text);
                    }
                    else
                    {
                        ReleaseScanner();
                    }                    
                }
                catch (Exception ex)
                {
                    ActivityExtensionMethods.ManageException(ex);
                    ReleaseScanner();
                }
            });
        }

        // Handles a QR scan: rejects invalid codes, bin codes and unknown products, then counts
        // the product filtered by the stored parameter values of the scanned QR id.
        public override void OnDecodeDataQR(object sender, EventArgs e)
        {
            RunOnUiThread(() =>
            {
                Logger.CreateLog("NewItemReceiptActivity OnDecodeData");
                SetScannerWorking();

                try
                {
                    BarcodeDecoder decoder = sender as BarcodeDecoder;

                    if (!decoder.IsValid)
                    {
                        this.DisplayDialog(GetString(Resource.String.warning), "The scanned barcode is not in the correct format");
                        ReleaseScanner();
                        return;
                    }

                    if (decoder.IsBin)
                    {
                        this.DisplayDialog(GetString(Resource.String.warning), "Please scan the product barcode");
                        ReleaseScanner();
                        return;
                    }

                    var product = ProductEx.Find(decoder.ProductId);

                    if (product == null)
                    {
                        this.DisplayDialog(GetString(Resource.String.warning), "Product not found");
                        ReleaseScanner();
                        return;
                    }

                    string parameter = "";
                    // Builds "Name=Value" pairs joined by "|" in Parameter.Id order, for example
                    // "Color=Red|Size=L".
                    foreach (var x in DatabaseEx.GetParameterValue(decoder.QRUniqueId).OrderBy(x => x.Parameter.Id))
                    {
                        if (!string.IsNullOrEmpty(parameter))
                            parameter += "|";

                        parameter += $"{x.Parameter.Name}={x.Value}";
                    }

                    CountProduct(product.Id, parameter);
                }
                catch (Exception ex)
                {
                    ActivityExtensionMethods.ManageException(ex);
                }
                // Runs after the try and catch on both the success and the exception path; the
                // early returns above release the scanner themselves.
                ReleaseScanner();
            });
        }

        // Looks up the tasks for the scanned product in one unpaged query (int.MaxValue rows from
        // offset 0), searching the lowercased parameter text by "Inventory Parameter". The result
        // is read from CycleCountTask.List. No task shows a warning, one task opens the count
        // screen for it directly, and more than one opens the item list for this site. Either
        // navigation finishes this screen.
        private void CountProduct(int productId, string parameter)
        {
            ProgressDialog progress = ProgressDialog.Show(this, "", "Loading", true);

            ThreadPool.QueueUserWorkItem(o =>
            {
                bool error = false;

                try
                {
                    // The return value is not used; only CycleCountTask.List is checked
                    // afterwards.
                    DataAccessEx.GetCycleCountTasksNewForProduct(productId, int.MaxValue, 0, parameter.ToLower(), searchByOptions[2]);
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
                            this.DisplayDialog(GetString(Resource.String.error), "Error updating data");
                            ReleaseScanner();
                        }
                        else
                        {
                            if (CycleCountTask.List.Count == 0)
                            {
                                this.DisplayDialog(GetString(Resource.String.warning), "The product doesn't belong to any task.");
                                ReleaseScanner();
                            }
                            else if (CycleCountTask.List.Count == 1)
                            {
                                var intent = new Intent(this, typeof(CycleCountAddActivity));
                                intent.PutExtra("SiteIdIntent", siteId);
                                intent.PutExtra("MasterDetId", CycleCountTask.List[0].TaskDetailId);
                                StartActivity(intent);

                                ReleaseScanner();
                                Finish();
                            }
                            else
                            {
                                var intent = new Intent(this, typeof(CycleCountItemListActivity));
                                intent.PutExtra("SiteIdIntent", location.Id);
                                StartActivity(intent);

                                ReleaseScanner();
                                Finish();
                            }
                        }
                    });
                }
            });
        }
    }
}
