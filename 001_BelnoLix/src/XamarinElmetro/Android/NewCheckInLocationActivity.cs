/*
 * Lets the user choose a destination site for the current check-in, either by tapping a row in a
 * grouped, searchable list or by scanning a bin barcode. On resume, RefreshSites fills allSites on
 * a worker thread from the warehouse picking areas and their inventory totals. RefreshAdapter then
 * groups at most 20 of those sites by parent site into sites, which ListAdapter shows as headers,
 * each with an inner SitesListAdapter. Choosing a site stores it on checkIn, saves it and calls
 * ContinueSending, which writes the check-in to a temp file, sends it and returns to
 * NewCheckInActivity on success. Both adapters read the activity's sites list directly, so any
 * change to it must be followed by NotifyDataSetChanged.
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

namespace BelnoLix
{
    [Activity (Label = "Check In Site", MainLauncher = false, LaunchMode=Android.Content.PM.LaunchMode.SingleTop,
        ScreenOrientation=Android.Content.PM.ScreenOrientation.Portrait,
        ConfigurationChanges=Android.Content.PM.ConfigChanges.Locale | Android.Content.PM.ConfigChanges.Orientation | Android.Content.PM.ConfigChanges.ScreenSize, Exported=true)]
    [IntentFilter (new string[]{"elmetro.NewCheckInLocationActivity"}, Categories=new string[]{"android.intent.category.DEFAULT"})]
    public class NewCheckInLocationActivity : ElmetroScanActivityEx
    {
        // Pairs one site with its total inventory quantity. It derives from Java.Lang.Object so
        // that GetItem can return it and a row view can hold it in Tag.
        class SiteExCount : Java.Lang.Object
        {
            public SiteEx Sites { get; set; }
            /// <summary>
            /// Holds the sum of Qty over the inventory rows for this site, set in RefreshSites and
            /// shown as "QTY in Stock".
            /// </summary>
            public double OutOfStok { get; set; }

        }

        // One header in the outer list: the area's display name and the sites grouped under it.
        class GroupT : Java.Lang.Object
        {
            public string Area { get; set; }
            public List<SiteExCount> Bins { get; set; }
        }

        // Flat list of every site that can be chosen, rebuilt by the worker thread in
        // RefreshSites; RefreshAdapter filters and groups from it.
        List<SiteExCount> allSites = new List<SiteExCount>();
        // Grouped list that both adapters index by position; RefreshAdapter replaces it with a new
        // list on each run rather than editing it.
        List<GroupT> sites = new List<GroupT>();

        // Lowercased search text; an empty value means no filter.
        string searchCriteria = "";

        // Check-in loaded in OnCreate. Its first detail supplies the product, source site and
        // quantity, and the chosen destination is set on it before sending.
        CheckInEx checkIn;

        // Guards isRunning so that overlapping RefreshSites calls start only one load.
        object lockedObject = new object();

        // True while a site load is in progress; it is cleared on the UI thread when the worker
        // finishes, whether or not the load failed.
        bool isRunning;

        NonScrollListView sitesLV;
        SearchView searchView;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            // Must run before the adapter is assigned, because sitesLV is looked up there.
            InitializeActivity();

            checkIn = CheckInEx.LoadCurrentCheckIn();

            // The adapter is built while sites is still empty, so the list has no groups until the
            // first RefreshAdapter.
            sitesLV.Adapter = new ListAdapter(this);
        }

        void InitializeActivity()
        {
            SetContentView(Resource.Layout.SitesLayout);
            RequestedOrientation = Android.Content.PM.ScreenOrientation.Portrait;

            sitesLV = FindViewById<NonScrollListView>(Resource.Id.sitesLV);
            searchView = FindViewById<SearchView>(Resource.Id.sitesSearchBar);

            searchView.SetIconifiedByDefault(true);

            searchView.QueryTextChange += SearchBar_QueryTextChange;
        }

        // Registers an ActivityState for this type if none exists, logging any failure instead of
        // stopping. It then reloads the sites on every resume.
        protected override void OnResume()
        {
            base.OnResume();

            // Nothing else runs once the session has been logged out.
            if (ElmetroActivityEx.loguedOut)
                return;

            try
            {
                ActivityState state = ActivityState.GetState(GetType().FullName);
                if (null == state)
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

            RefreshSites();

            LoadNextActivity();
        }

        // Each keystroke regroups the sites already loaded; it does not reload them from the
        // server.
        void SearchBar_QueryTextChange(object sender, SearchView.QueryTextChangeEventArgs e)
        {
            searchCriteria = e.NewText.ToLowerInvariant();
            RefreshAdapter();
        }

        // Rebuilds sites from allSites. Take(20) is applied before grouping, so at most 20 sites
        // appear in total, not 20 per group. For example, with 30 loaded sites and no search, only
        // the first 20 in load order are grouped by ParentSiteId.
        void RefreshAdapter()
        {
            sites = new List<GroupT>();

            if (String.IsNullOrEmpty(searchCriteria))
            {
                var grouping = (allSites.Take(20).GroupBy(x => x.Sites.ParentSiteId));

                foreach (var item in grouping)
                {
                    GroupT t = new GroupT
                    {
                        Bins = new List<SiteExCount>()
                    };
                    // The header uses the name of the picking area whose site id equals the
                    // group's parent id. Otherwise it falls back to the name of the group's first
                    // site.
                    var areaBackStock = Warehouse.MyWarehouse.PickingArea.FirstOrDefault(x => x.Site.Id == item.Key);
                    if (areaBackStock == null)
                    {
                        t.Area = item.First().Sites.Name;
                    }
                    else
                    {
                        t.Area = areaBackStock.Site.Name;
                    }

                    foreach (var subItem in item)
                    {
                        t.Bins.Add(subItem);
                    }

                    sites.Add(t);
                }
            }
            else
            {
                // Filtering comes before Take(20), so a search can reach sites past the first 20.
                // The match is case-insensitive because both the name and searchCriteria are
                // lowercased.
                var grouping = (allSites.Where(x => x.Sites.Name.ToLowerInvariant().Contains(searchCriteria)).Take(20).GroupBy(x => x.Sites.ParentSiteId));
                foreach (var item in grouping)
                {
                    GroupT t = new GroupT
                    {
                        Bins = new List<SiteExCount>()
                    };
                    var areaBackStock = Warehouse.MyWarehouse.PickingArea.FirstOrDefault(x => x.Site.Id == item.Key);
                    if (areaBackStock == null)
                    {
                        t.Area = item.First().Sites.Name;
                    }
                    else
                    {
                        t.Area = areaBackStock.Site.Name;
                    }

                    foreach (var subItem in item)
                    {
                        t.Bins.Add(subItem);
                    }

                    sites.Add(t);
                }
            }

            ((sitesLV.Adapter as ListAdapter)).NotifyDataSetChanged();
        }

        // Loads all candidate sites and their stock on a thread-pool thread, then regroups them on
        // the UI thread.
        void RefreshSites()
        {
            lock (lockedObject)
            {
                // A load already in progress is left to finish; this call does nothing.
                if (isRunning)
                {
                    return;
                }

                isRunning = true;

                // Empties both lists and refreshes the view, so the list shows nothing while the
                // progress dialog is up.
                sites.Clear();
                allSites.Clear();
                (sitesLV.Adapter as ListAdapter).NotifyDataSetChanged();

                ProgressDialog progress = ProgressDialog.Show(this, "", "Loading", true);

                ThreadPool.QueueUserWorkItem((state) =>
                {
                    bool error = false;

                    try
                    {
                        foreach (Area area in Warehouse.MyWarehouse.PickingArea)
                        {
                            // An area with no bins adds its own site; otherwise only its bins are
                            // added, not the area itself.
                            if (area.Bins.Count == 0)
                            {
                                allSites.Add(new SiteExCount { Sites = area.Site });
                                continue;
                            }
                            area.Bins.ForEach(bins => allSites.Add(new SiteExCount { Sites = bins }));
                        }

                        // One request fetches inventory for every collected site at once.
                        var inventoryForSites = DataAccessEx.GetInventoryForSites(allSites.Select(x => x.Sites).ToList());

                        allSites.ForEach(item =>
                        {
                            // Sums Qty over all rows whose Siteid matches this site; a site with
                            // no rows gets 0.
                            var sumInventory = inventoryForSites.FindAll(x => item.Sites.Id == x.Siteid).Sum(y => y.Qty);
                            item.OutOfStok = sumInventory;
                        });
                        
                    }
                    catch (Exception ex)
                    {
                        Logger.CreateLog(ex);
                        error = true;
                    }
                    finally
                    {
                        // Runs on every outcome. It dismisses the dialog and clears isRunning so
                        // that a later resume can reload. On error, sites is not rebuilt, so the
                        // list stays empty.
                        RunOnUiThread(() =>
                        {
                            progress.Dismiss();

                            lock (lockedObject) { isRunning = false; }

                            if (error)
                            {
                                this.DisplayDialog(GetString(Resource.String.error), "Error getting available site to transfer the product");
                            }
                            else
                            {
                                RefreshAdapter();
                            }
                        });
                    }
                });

            }
        }

        // Handles the Back key by asking for confirmation: Yes calls GoBack and No does nothing.
        // Because it returns true for every key, no key reaches the default handling, including
        // Back.
        public override bool OnKeyDown([GeneratedEnum] Keycode keyCode, KeyEvent e)
        {
            switch (keyCode)
            {
                case Keycode.Back:
                    {
                        this.DisplayDialog(GetString(Resource.String.confirm), "Going back will make you lose the selected product. Do you want to continue?", false, GetString(Resource.String.yes), GetString(Resource.String.no),
                            (a, b) =>
                            {
                                GoBack();
                            },
                            (a, b) =>
                            {
                            });
                        break;
                    }

                default:
                    break;
            }

            return true;
        }

        // Deletes the saved check-in and removes activity states down to NewCheckInActivity. It
        // then starts that activity with ClearTop, so an existing instance comes forward and the
        // activities above it are finished.
        void GoBack()
        {
            CheckInEx.Delete();

            Type t = typeof(NewCheckInActivity);
            Intent backIntent = new Intent(this, t);
            ActivityState.RemoveStatesUntilGetType(t.FullName);
            backIntent.AddFlags(ActivityFlags.ClearTop);
            StartActivity(backIntent);
        }

        // Scanner callback, handled on the UI thread. The scanner is marked busy first, and each
        // path releases it. Codes that are valid but are not bins are ignored without a message.
        public override void OnDecodeDataQR(object sender, EventArgs e)
        {
            RunOnUiThread(
                () =>
                {
                    Logger.CreateLog("NewCheckInDetailsActivity OnDecodeData");

                    try
                    {
                        SetScannerWorking();
                        BarcodeDecoder qr = sender as BarcodeDecoder;
                        // The decoder is cast with as, and only its IsValid and IsBin flags decide
                        // the path taken.
                        if (!qr.IsValid)
                        {
                            this.DisplayDialog(GetString(Resource.String.error), "The scanned barcode is not in the correct format");
                            ReleaseScanner();
                            return;
                        }

                        if (qr.IsBin)
                        {
                            ScanBin(qr);
                        }
                        else
                            ReleaseScanner();
                    }
                    catch (Exception ex)
                    {
                        ActivityExtensionMethods.ManageException(ex);
                        ReleaseScanner();
                    }
                });
        }

        // Resolves the scanned bin to a site, then takes the matching entry already loaded in
        // allSites and passes on its SiteEx.
        void ScanBin(BarcodeDecoder qr)
        {
            var site = SiteEx.FindScannedSite(qr);

            if (site == null)
            {
                this.DisplayDialog(GetString(Resource.String.error), "Inventory Site Not Found");
                ReleaseScanner();
                return;
            }

            SiteExCount siteExCount = allSites.FirstOrDefault(x => x.Sites.Id == site.Id);

            GoToSummary(siteExCount.Sites, true);

            // The scanner is released as soon as GoToSummary has queued its work, not when that
            // work completes.
            ReleaseScanner();
        }

        // Checks on a worker thread that the source site still holds enough of the product for the
        // first detail, lowering the quantity if not. Only then, on the UI thread, does it set the
        // destination and send.
        void GoToSummary(SiteEx site, bool fromScanner)
        {
            ProgressDialog progress = ProgressDialog.Show(this, "", "Loading", true);

            ThreadPool.QueueUserWorkItem((state) =>
            {
                string error = "";

                bool err = false;

                try
                {
                    var invSite = DataAccessEx.GetItemInventory(checkIn.Details[0].SiteFrom.Id, checkIn.Details[0].Product.Id, checkIn.Details[0].QrUniqueId, checkIn.Details[0].Soli);

                    // Converts the requested quantity to base units. For example, QtyToTransfer 3
                    // with a Conversion of 12 needs 36 units.
                    double qty = checkIn.Details[0].QtyToTransfer;
                    if (checkIn.Details[0].UoM != null)
                        qty *= checkIn.Details[0].UoM.Conversion;

                    // With 20 units in stock and 36 needed, QtyToTransfer becomes 20 / 12 ≈ 1.67
                    // in the chosen unit and is saved. With no inventory record it becomes 0.
                    if (invSite == null || invSite.Qty < qty)
                    {
                        double q = invSite == null ? 0 : invSite.Qty;
                        if (checkIn.Details[0].UoM != null)
                            q /= checkIn.Details[0].UoM.Conversion;
                        checkIn.Details[0].QtyToTransfer = q;
                        checkIn.Save();
                    }
                }
                catch (Exception ex)
                {
                    Logger.CreateLog(ex);
                    error = "Error checking site restrictions.";
                    err = true;
                }
                finally
                {
                    RunOnUiThread(() =>
                    {
                        progress.Dismiss();

                        // On error the destination is not set and nothing is sent; the user only
                        // sees the message.
                        if (err)
                        {
                            this.DisplayDialog(GetString(Resource.String.error), error);
                            return;
                        }

                        checkIn.SetSiteTo(site);
                        checkIn.Save();

                        ContinueSending();
                    });
                }
            });
        }

        // Sends the check-in on a worker thread and then reacts on the UI thread according to the
        // kind of failure.
        void ContinueSending()
        {
            ProgressDialog progress = ProgressDialog.Show(this, "", "Loading", true);

            ThreadPool.QueueUserWorkItem((state) =>
            {
                WarehouseException ex = null;
                Exception other = null;

                // Save in temp file
                string path = System.IO.Path.GetTempFileName();
                // File layout: the first line is the check-in's serialization, followed by one
                // line for each detail, in list order.
                try
                {
                    using (System.IO.StreamWriter file = new System.IO.StreamWriter(path))
                    {
                        file.WriteLine(checkIn.Serialize());
                        checkIn.Details.ForEach(item =>
                        {
                            file.WriteLine(item.Serialize());
                        });
                    }

                    // Send
                    DataAccessEx.SendCheckIn(path);
                }
                catch (WarehouseException wex)
                {
                    Logger.CreateLog(wex);
                    ex = wex;
                }
                catch (Exception oex)
                {
                    Logger.CreateLog(oex);
                    other = oex;
                }
                finally
                {
                    // Delete file
                    if (System.IO.File.Exists(path))
                        System.IO.File.Delete(path);

                    RunOnUiThread(delegate ()
                    {
                        progress.Dismiss();

                        // A general exception is only shown, and the user stays on this screen. A
                        // WarehouseException is handled by type once OK is pressed.
                        if (other != null)
                        {
                            this.DisplayDialog(GetString(Resource.String.error), other.Message);
                        }
                        else if (ex != null)
                        {
                            this.DisplayDialog(GetString(Resource.String.error), ex.Message, GetString(Resource.String.ok), (a, b) =>
                            {
                                // TransactionStatus returns to the previous screen, and
                                // NotEnoughInventory saves the check-in again and stays. Any other
                                // type only closes the dialog.
                                if (ex.Type == WarehouseExceptionType.TransactionStatus)
                                {
                                    GoBack();
                                }
                                else if (ex.Type == WarehouseExceptionType.NotEnoughInventory)
                                {
                                    checkIn.Save();
                                }
                            });
                        }
                        else
                        {
                            // On success GoBack also deletes the saved check-in.
                            GoBack();
                        }
                    });
                }
            });
        }

        // Outer adapter with one header per group. It keeps one SitesListAdapter per group, in the
        // same order as sites, so adapters[position] matches sites[position].
        class ListAdapter : Android.Widget.BaseAdapter
        {
            NewCheckInLocationActivity activity = null;
            List<SitesListAdapter> adapters = new List<SitesListAdapter>();

            public ListAdapter(NewCheckInLocationActivity context)
                : base()
            {
                activity = context;
                adapters = new List<SitesListAdapter>();
                foreach (var item in activity.sites)
                {
                    adapters.Add(new SitesListAdapter(activity, item.Bins));
                }
            }

            public override int Count
            {
                get { return activity.sites.Count; }
            }
            public override Java.Lang.Object GetItem(int position)
            {
                return activity.sites[position];
            }
            public override long GetItemId(int position)
            {
                return position;
            }
            public override View GetView(int position, View convertView, ViewGroup parent)
            {
                var view = convertView;
                bool isNew = (null == view);
                // A recycled header view is rebound: it gets the new title and has its inner
                // adapter replaced.
                var v = view ?? activity.LayoutInflater.Inflate(Resource.Layout.SitesHeader, parent, false);

                var tempItem = activity.sites[position];

                TextView titleTV = v.FindViewById<TextView>(Resource.Id.titleTextView);
                titleTV.Text = tempItem.Area;

                var nonscrollListview = v.FindViewById<NonScrollListView>(Resource.Id.sitesLV);

                nonscrollListview.Adapter = adapters[position];

                return v;
            }

            /// <summary>
            /// Rebuilds the inner adapters before notifying, so that GetView never pairs a new
            /// sites list with stale adapters.
            /// </summary>
            public override void NotifyDataSetChanged()
            {
                adapters = new List<SitesListAdapter>();
                foreach (var item in activity.sites)
                {
                    adapters.Add(new SitesListAdapter(activity, item.Bins));
                }
                base.NotifyDataSetChanged();
            }
        }

        // Inner adapter for one group's sites. It keeps a reference to that group's Bins list
        // rather than a copy.
        class SitesListAdapter : Android.Widget.BaseAdapter
        {
            NewCheckInLocationActivity activity = null;
            List<SiteExCount> sites = null;

            public SitesListAdapter(NewCheckInLocationActivity context, List<SiteExCount> sites)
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
                return position;
            }
            public override View GetView(int position, View convertView, ViewGroup parent)
            {
                var view = convertView;
                bool isNew = (null == view);
                var v = view ?? activity.LayoutInflater.Inflate(Resource.Layout.SiteItem, parent, false);

                SiteExCount s = sites[position];

                LinearLayout itemLayout = v.FindViewById<LinearLayout>(Resource.Id.itemLayout);
                TextView nameTextView = v.FindViewById<TextView>(Resource.Id.textView1);
                TextView pickingOrBackStockTextView = v.FindViewById<TextView>(Resource.Id.pickingOrBackStockTextView);
                TextView outOfStockView = v.FindViewById<TextView>(Resource.Id.outOfStockTextView);

                nameTextView.Text = s.Sites.Name;

                // Picking sites are labelled in green and back-stock sites in orange.
                if (s.Sites.UsedForPicking)
                {
                    pickingOrBackStockTextView.Text = "Picking";
                    pickingOrBackStockTextView.SetTextColor(activity.Resources.GetColor(Resource.Color.green));
                }
                else
                {
                    pickingOrBackStockTextView.Text = "Back-stock";
                    pickingOrBackStockTextView.SetTextColor(activity.Resources.GetColor(Resource.Color.orange));
                }

                outOfStockView.Text = "QTY in Stock: " + s.OutOfStok;

                if (!String.IsNullOrEmpty(s.Sites.Color))
                {
                    // The site's Color string is parsed with Convert.ToInt32 and used as a packed
                    // ARGB colour value; an empty value gives white.
                    nameTextView.SetBackgroundColor(new Android.Graphics.Color(Convert.ToInt32(s.Sites.Color)));
                }
                else
                {
                    nameTextView.SetBackgroundColor(Android.Graphics.Color.White);
                }

                // Tag is reset on every bind, so a recycled row's click always acts on the site it
                // currently shows.
                v.Tag = s;

                // The click handler is attached only when the row is first inflated, so a recycled
                // row never gets a second handler.
                if (isNew)
                {
                    v.Click += View_Click;
                }

                return v;
            }

            /// <summary>
            /// Tapping a row sets the destination, saves it and sends straight away. It skips the
            /// inventory check that GoToSummary does for scanned bins.
            /// </summary>
            void View_Click(object sender, EventArgs e)
            {
                View v = sender as View;
                SiteExCount site = v.Tag as SiteExCount;
                activity.checkIn.SetSiteTo(site.Sites);
                activity.checkIn.Save();
                activity.ContinueSending();
            }
        }
    }
}
