/*
 * Runs the check-in screen, which lists inventory that can be received, grouped by product, and
 * lets the user enter a quantity for each inventory line. RefreshButton loads one page of
 * inventory on a worker thread and groups it into T rows. ListAdapter shows each row with a nested
 * ListAdapter2 for its lines. Quantities entered through each line's qty button go into
 * checkInDetails. Continue saves them as one CheckInEx, and barcode or QR scans set searchBy and
 * searchCriteria and then reload the list through Search.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Android.OS;
using Android.Graphics;

using System.Threading;

using DrameTia;
using BelnoLix.Activities;

namespace BelnoLix
{
	/// <summary>
	/// Single-instance portrait activity that other components can also start through the
	/// "elmetro.NewCheckIn" intent action in the default category.
	/// </summary>
	[Activity (Label = "Check In", MainLauncher=false, LaunchMode=LaunchMode.SingleInstance, ConfigurationChanges= Android.Content.PM.ConfigChanges.KeyboardHidden | Android.Content.PM.ConfigChanges.Orientation, ScreenOrientation=Android.Content.PM.ScreenOrientation.Portrait, Exported = true)]
	[IntentFilter (new [] {
		"elmetro.NewCheckIn"
	}, Categories = new [] {
		"android.intent.category.DEFAULT"
	})]
    public class NewCheckInActivity : PagingActivity
    {
        // Re-entry guard for AddProduct, read and set only while holding lockedObject.
        bool isRunning = false;
		readonly object lockedObject = new object();
        // Inventory lines from the most recent RefreshButton call; AddValue(BarcodeDecoder)
        // searches this page by QRUniqueId.
        List<SiteInventoryEx> inventoriesInFromSite = new List<SiteInventoryEx>();
        // Index into searchOptions; the option text, not the index, is passed to the data access
        // call. The scan handlers find indexes with IndexOf, so those strings must match
        // searchOptions exactly.
        protected int searchBy = 0;
		protected List<string> searchOptions = new List<string> () { "Product","Location","Inventory Parameter" };
        // Entered quantities keyed by the inventory line's Id as a string, one entry per line. The
        // map lives across refreshes and searches, so entries persist until continueBtnClick or
        // OnDestroy clears them.
        Dictionary<string, CheckInExDetail> checkInDetails = new Dictionary<string, CheckInExDetail>();

        ListAdapter adapter;
        Button continueBtn;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);


            // The content view is set before InitializeActivity and the FindViewById calls so that
            // view lookups resolve against NewCheckInLayout.
            SetContentView(Resource.Layout.NewCheckInLayout);
            RequestedOrientation = Android.Content.PM.ScreenOrientation.Portrait;

            InitializeActivity();
            
            continueBtn = FindViewById<Button>(Resource.Id.continueBtn);
            continueBtn.Click += continueBtnClick;

            searchByButton.Click += SearchByBtn_Click;

            Intent.Dispose();
        }




        

        // Saves every entered detail as one CheckInEx and opens the detail list screen. ToList
        // copies the values before Clear, so clearing the map does not empty the saved details.
        private void continueBtnClick(object sender, EventArgs e)
        {
            CheckInEx checkIn = new CheckInEx();
            checkIn.Details = checkInDetails.Values.ToList();
            checkIn.Save();

            checkInDetails.Clear();

            // The chained assignment blanks the label, the search box and the criteria, so the
            // next visit loads unfiltered.
            searchedText.Text = searchBar.Text = searchCriteria = "";

            Intent intent = new Intent(this, typeof(NewCheckInDetailListActivity));
            StartActivity(intent);
        }

        // Lets the user pick a search field. The choice is held in the local which and is
        // committed to searchBy only on OK; Cancel discards it.
        void SearchByBtn_Click(object sender, EventArgs e)
        {
            Android.App.AlertDialog.Builder dialog = new Android.App.AlertDialog.Builder(this);

            dialog.SetTitle("Search By");
            int which = searchBy;

            dialog.SetSingleChoiceItems(searchOptions.ToArray(), which, delegate(object sender1, DialogClickEventArgs e1)
            {
                which = e1.Which;
            });

            dialog.SetCancelable(false);
            dialog.SetPositiveButton(GetString(Resource.String.ok), delegate(object sender2, DialogClickEventArgs e2)
            {
                searchBy = which;

                // The list reloads only when a filter is active, because with empty criteria the
                // chosen field does not change the result.
                if (!string.IsNullOrEmpty(searchCriteria))
                {
                    RefreshButton(null);
                }

            });

            dialog.SetNegativeButton(GetString(Resource.String.cancel), delegate { });

            AlertDialog alertDialog = dialog.Create();
            alertDialog.Show();
        }

        // Does nothing when logged out. Otherwise it registers an ActivityState for this type if
        // none exists, then reloads the list. A failure while registering is logged and the reload
        // still runs.
        protected override void OnResume()
        {
            base.OnResume();
            if (ElmetroActivityEx.loguedOut)
                return;

            try
            {
                var activityState = ActivityState.GetState(GetType().FullName);
                if (activityState == null)
                {
                    activityState = new ActivityState();
                    activityState.ActivityType = GetType().FullName;
                    ActivityState.AddState(activityState);
                }
            }
            catch (System.Exception ex)
            {
                Logger.CreateLog(ex);
            }

            RefreshButton();
        }

        // Loads one page on a worker thread and binds it on the UI thread. When action is given,
        // it runs in place of the default adapter binding.
        protected override void RefreshButton(System.Action action = null)
        {

            pagesLayout.Visibility = ViewStates.Invisible;
            var pd = ProgressDialog.Show(this, "", "Loading", true);

            ThreadPool.QueueUserWorkItem(state =>
            {
                var error = false;
                try
                {
                    // count is passed by ref, so the data access call may update it for paging.
                    inventoriesInFromSite = DataAccessEx.GetInventoryInReceiving(ref count, qtyToShow, index, searchCriteria, searchOptions[searchBy]);

                    list = new List<T>();

                    // Groups lines by product in order of first appearance. For example, lines for
                    // products 5, 7 and 5 give two rows: product 5 with two lines and product 7
                    // with one.
                    foreach (SiteInventoryEx item in inventoriesInFromSite)
                    {
                        var obj = list.FirstOrDefault(x => x.Product.Id == item.Product.Id);
                        if (obj == null)
                        {
                            obj = new T() { Product = item.Product, Lines = new List<SiteInventoryEx>() };
                            list.Add(obj);
                        }

                        obj.Lines.Add(item);

                    }
                }
                catch (Exception je)
                {
                    Logger.CreateLog(je);
                    error = true;
                }
                finally
                {
                    // Runs from finally so the progress dialog is dismissed on the UI thread
                    // whether or not the fetch threw.
                    RunOnUiThread(() =>
                    {
                        pd.Dismiss();

                        // Re-derived on every reload so the button matches the current
                        // checkInDetails.
                        continueBtn.Enabled = checkInDetails.Count > 0;

                        if (error)
                        {
                            this.DisplayDialog(GetString(Resource.String.warning), "Error getting inventories");
                            return;
                        }

                        // If another activity has come to the front during the load, control
                        // passes to LoadNextActivity and the list is not bound.
                        if (!IsActivityOnTop())
                        {
                            LoadNextActivity();
                            return;
                        }

                        if (null != action)
                        {
                            action();
                            return;
                        }

                        adapter = new ListAdapter(this, list);
                        listView.Adapter = adapter;
                        Refresh();
                    });
                }
            });
        }

        // Returns true for every key, so this activity consumes all key-down events; Back goes to
        // the main screen instead of finishing.
        public override bool OnKeyDown(Keycode keyCode, KeyEvent e)
        {
            if (keyCode == Keycode.Back)
            {
                GoBack();
            }

            return true;
        }

        // Trims the ActivityState records back to NewMainActivity, and ClearTop brings an existing
        // instance of that activity to the front.
        private void GoBack()
        {
            var type = typeof(NewMainActivity);
            Intent intent = new Intent(this, type);
            ActivityState.RemoveStatesUntilGetType(type.FullName);
            intent.AddFlags(ActivityFlags.ClearTop);
            StartActivity(intent);
        }

        // Clearing checkInDetails here drops any quantities that were never saved.
        protected override void OnDestroy()
        {
            base.OnDestroy();

            if (listView != null)
                listView.Dispose();
            listView = null;

            checkInDetails.Clear();
            System.GC.Collect();
        }

        // Looks up a line's product off the UI thread and filters the list by the product name.
        // isRunning is checked and set under lockedObject and is set back to false after the work
        // item has been queued, once the lock is released.
        void AddProduct(SiteInventoryEx inv)
        {
            lock (lockedObject)
            {
                if (isRunning)
                {
                    return;
                }
                isRunning = true;
                var pd = ProgressDialog.Show(this, "", "Loading", true);
                
                ThreadPool.QueueUserWorkItem(state =>
                {
                    ProductEx product = ProductEx.Find(inv.ProductId);

                    if (null == product)
                    {
                        RunOnUiThread(() =>
                        {
                            pd.Dismiss();
                            this.DisplayDialog(GetString(Resource.String.error), "There is no inventory for the scanned product.");
                            ReleaseScanner();
                        });

                        return;
                    }

                    RunOnUiThread(() =>
                    {
                        // searchBy 0 is "Product" in searchOptions.
                        searchBy = 0;
                        index = 0;
                        searchCriteria = product.Name.ToLower();

                        Search();

                        pd.Dismiss();

                        ReleaseScanner();
                    });

                });
            }

            isRunning = false;
        }

        // Saves the current details and opens NewCheckInDetailsActivity; unlike continueBtnClick,
        // it leaves checkInDetails intact.
        void AddValue(SiteInventoryEx inv)
        {

            CheckInEx checkIn = new CheckInEx();
            checkIn.Details = checkInDetails.Values.ToList();
            checkIn.Save();

            Intent intent = new Intent(this, typeof(NewCheckInDetailsActivity));
            StartActivity(intent);
        }

        // Checks that a scanned QR still appears in the last loaded page; if not, it shows an
        // error, and OK reloads the list.
        void AddValue(BarcodeDecoder qr)
        {
            var currentInventory = inventoriesInFromSite.FirstOrDefault(x => x.QRUniqueId == qr.QRUniqueId);

            if (currentInventory == null)
            {
                this.DisplayDialog(GetString(Resource.String.error), "This item is no longer available to transfer", GetString(Resource.String.ok),
                    delegate(object sender, DialogClickEventArgs e) { RefreshButton(null); });
                return;
            }
        }

        // sender carries the scanned text; the work moves to the UI thread because
        // ScanProductBarcode shows dialogs.
        public override void OnDecodeData(object sender, EventArgs e)
        {

            RunOnUiThread(() =>
            {
                ScanProductBarcode((string)sender);
            });

        }

        // Resolves scanned text to a product on a worker thread, then filters on the UI thread.
        // Every path that ends the scan calls ReleaseScanner.
        private void ScanProductBarcode(string data)
        {
            SetScannerWorking();
			
			var pd = ProgressDialog.Show(this, "", "Loading", true);
			ThreadPool.QueueUserWorkItem(state =>
			{
				ProductEx product = ActivityExtensionMethods.GetProduct(data);

				if (null == product)
				{
					RunOnUiThread(() =>
					{
						pd.Dismiss();
						this.DisplayDialog(GetString(Resource.String.error), "There is no inventory for the scanned product.");
						ReleaseScanner();
					});

					return;
				}

				RunOnUiThread(() =>
				{
					// An exact UPC or SKU match filters by product name. Any other match filters
					// by inventory parameter only when Config.BrarenoCustomization is set;
					// otherwise no search runs.
					if (product.UPC == data || product.SKU == data)
					{
						searchBy = 0;
						index = 0;
						searchCriteria = product.Name.ToLower();

						Search();
					}
					else if (Config.BrarenoCustomization)
					{
						searchBy = searchOptions.IndexOf("Inventory Parameter");
						index = 0;
						searchCriteria = data.ToLower();

						Search();
					}

					pd.Dismiss();

					ReleaseScanner();
				});

			});

        }

        // Shows the criteria as a read-only label, hides the search input and the keyboard, clears
        // the searching flag, then reloads and rebinds the list.
        void Search()
        {
            searchedText.Text = searchCriteria;
            searchedText.Visibility = ViewStates.Visible;

            searchClose.Visibility = ViewStates.Gone;
            searchBar.Visibility = ViewStates.Gone;

            HideKeyBoard();

            searching = false;

            RefreshButton(() =>
            {
                adapter = new ListAdapter(this, list);
                listView.Adapter = adapter;
                Refresh();
            });
        }

        // Handles a decoded QR on the UI thread. Product codes filter by the stored parameter
        // value, and bin codes filter by location name. Early exits call ReleaseScanner
        // themselves; other paths, including exceptions, reach the final ReleaseScanner call.
        public override void OnDecodeDataQR(object sender, System.EventArgs e)
        {

            RunOnUiThread(() =>
            {
                Logger.CreateLog("NewItemReceiptActivity OnDecodeData");

                SetScannerWorking();

                try
                {
                    BarcodeDecoder code = sender as BarcodeDecoder;
                    if (!code.IsValid)
                    {
                        this.DisplayDialog(GetString(Resource.String.error), "The scanned barcode is not in the correct format");
                        ReleaseScanner();
                        return;
                    }
                    if (!code.IsBin)
                    {
                        ProductEx product = ProductEx.Find(code.ProductId);

                        if (null == product)
                        {
                            this.DisplayDialog(GetString(Resource.String.error), "Product not found");
                            ReleaseScanner();
                            return;
                        }

                        // With no stored value, the criteria become an empty string, so the
                        // inventory-parameter search runs with an empty filter.
                        var param = DatabaseEx.GetParameterValue(code.QRUniqueId).FirstOrDefault();
                        if (null == param)
                        {
                            param = new ParameterValue();
                            param.Value = "";
                        }

                        var entry = param.Value;

                        searchBy = searchOptions.IndexOf("Inventory Parameter");
                        index = 0;
                        searchCriteria = entry.ToLower();

                        Search();
                    }
                    else
                    {
                        SiteEx site = SiteEx.FindScannedSite(code);

                        if (null == site)
                        {
                            this.DisplayDialog(GetString(Resource.String.error), "Scanned location not found");
                            ReleaseScanner();
                            return;
                        }

                        searchBy = searchOptions.IndexOf("Location");
                        index = 0;
                        searchCriteria = site.Name.ToLower();

                        Search();
                    }
                }
                catch (System.Exception ex)
                {
                    ex.ManageException();
                }

                ReleaseScanner();
            });
        }

        private void AddQtyClick()
        {
             
        }

        // One list row: a product with all of its inventory lines from the current page. It
        // derives from Java.Lang.Object so GetItem can return it.
        class T : Java.Lang.Object
        {
            public ProductEx Product { get; set; }
			public List<SiteInventoryEx> Lines { get; set; }
        }
        // Replaced with a new list on each RefreshButton call on the worker thread. A ListAdapter
        // keeps the list it was built with, so a new adapter is created after each reload.
        List<T> list = new List<T>();
        // Builds one ListAdapter2 per product up front, index-aligned with list, so each position
        // always gets the same nested adapter.
        class ListAdapter : BaseAdapter
        {

            NewCheckInActivity activity;
            List<T> list;

            List<ListAdapter2> productAdapters = new List<ListAdapter2>();

			public ListAdapter(NewCheckInActivity context, List<T> list)
            {
                activity = context;
                this.list = list;

                foreach (var item in list)
                {
                    productAdapters.Add(new ListAdapter2(context, item.Lines));
                }
            }

            public override int Count
            {
                get { return list.Count; }
            }

            public override Java.Lang.Object GetItem(int position)
            {
                return list[position];
            }

            /// <summary>
            /// Product Id is unique per row because the rows are grouped by product.
            /// </summary>
            public override long GetItemId(int position)
            {
                return list[position].Product.Id;
            }

            /// <summary>
            /// Inflates a view only when none is recycled. The nested NonScrollListView gets the
            /// prebuilt adapter for this position, and the name TextView's Tag holds the T for
            /// Header_Click.
            /// </summary>
            public override Android.Views.View GetView(int position, Android.Views.View convertView, Android.Views.ViewGroup parent)
            {
                var newView = convertView == null;
                var view = convertView ?? activity.LayoutInflater.Inflate(Resource.Layout.ProductInInventoryParameterListItemLayout, parent, false);

                var item = list[position];

                var productname = view.FindViewById<TextView>(Resource.Id.text1);
				productname.Text = item.Product.Name;


				var nonscrollListView = view.FindViewById<NonScrollListView>(Resource.Id.listViewForLines);
                nonscrollListView.Adapter = productAdapters[position];

				productname.Tag = item;

                return view;
            }

            /// <summary>
            /// Acts only for products with a single line and passes that line to AddProduct. Lines
            /// is never empty, because each T is created together with its first line.
            /// </summary>
            void Header_Click(object sender, EventArgs e)
            {
                var templeate = sender as View;
				var item = templeate.Tag as T;

                if (item.Lines.Count > 1)
                    return;

                activity.AddProduct(item.Lines[0]);
            }
        }

		// Shows the inventory lines of one product, each with a qty button that edits
		// checkInDetails.
		class ListAdapter2 : BaseAdapter
		{

            NewCheckInActivity activity;
            List<SiteInventoryEx> inventories;

            public ListAdapter2(NewCheckInActivity context, List<SiteInventoryEx> inventories)
            {
                activity = context;
                this.inventories = inventories;
            }

            public override int Count
            {
                get { return inventories.Count; }
            }

            public override Java.Lang.Object GetItem(int position)
            {
                return inventories[position];
            }

            /// <summary>
            /// Returns ProductId, so every row in one nested list has the same id.
            /// </summary>
            public override long GetItemId(int position)
            {
                return inventories[position].ProductId;

            }

            /// <summary>
            /// Tags are reassigned on every bind so recycled views point at the current line. The
            /// click handler is attached only when the view is inflated, so recycling does not
            /// stack handlers.
            /// </summary>
            public override Android.Views.View GetView(int position, Android.Views.View convertView, Android.Views.ViewGroup parent)
            {
                var newView = convertView == null;
                var view = convertView ?? activity.LayoutInflater.Inflate(Resource.Layout.ProductRelationshipListItemLayout, parent, false);

                var line = inventories[position];

                var desc = view.FindViewById<TextView>(Resource.Id.text1);
                var data = view.FindViewById<TextView>(Resource.Id.text2);
                var qtyButton = view.FindViewById<Button>(Resource.Id.qtyBtn);

                // For example, 12 on hand of a product whose base UoM is EA at site North reads
                // "OH: 12 EA" and then "Location: North".
                desc.Text = "OH: " + line.Qty.ToString() + " " + line.Product.BaseUoM;
				desc.Text += "\nLocation: " + line.Site.Name;

                data.Text = line.ParameterValueToString(true, true);

                view.Tag = line;
                qtyButton.Tag = line;

                if (newView)
                {
                    qtyButton.Click += QtyBtnClick;
                }

                return view;
            }

            /// <summary>
            /// Opens a quantity dialog for the tapped line and records the result in the activity's
            /// checkInDetails.
            /// </summary>
            void QtyBtnClick(object sender, EventArgs e)
            {
                var qtyButton = sender as Button;
                var inv = qtyButton.Tag as SiteInventoryEx;

                ProductEx p = ProductEx.Find(inv.ProductId);

                string checkInDetailId = string.Format("{0}", inv.Id);

                AlertDialog.Builder builder = new AlertDialog.Builder(activity);

                builder.SetTitle(p.Name);

                // An existing entry is reused, so the dialog shows the quantity entered earlier. A
                // new entry defaults to the full on-hand quantity in the product's base UoM.
                var checkInDetail = (activity.checkInDetails.ContainsKey(checkInDetailId))
                    ? activity.checkInDetails[checkInDetailId]
                    : new CheckInExDetail()
                    {
                        SiteFrom = inv.Site,
                        Product = inv.Product,
                        QtyToTransfer = inv.Qty,
                        UoM = inv.Product.UoMFamily.FirstOrDefault(x => x.IsBase),
                        QrUniqueId = inv.QRUniqueId,
						ParameterValues = inv.ParameterValues,
						Soli = inv.Soli,
						SalesOrder  = inv.SalesOrder,
						ShipmentNumber = inv.ShipmentNumber
                    };

                LayoutInflater layoutInflater = LayoutInflater.From(activity);
                View viewlayout = layoutInflater.Inflate(Resource.Layout.EditTextLayout, null);
                var qtyTV = viewlayout.FindViewById<EditText>(Resource.Id.edit_text);

                qtyTV.Text = checkInDetail.QtyToTransfer.ToString();
                qtyTV.SetSelectAllOnFocus(true);


                // EditTextLayout is shared; the ordered, price, total and lot fields are hidden so
                // only the quantity shows.
                var row1 = viewlayout.FindViewById<LinearLayout>(Resource.Id.columnordered);
                row1.Visibility = ViewStates.Gone;
                var row2 = viewlayout.FindViewById<LinearLayout>(Resource.Id.columnpriceper);
                row2.Visibility = ViewStates.Gone;
                var row3 = viewlayout.FindViewById<LinearLayout>(Resource.Id.columntotal);
                row3.Visibility = ViewStates.Gone;
                var lot = viewlayout.FindViewById<EditText>(Resource.Id.lotEntry);
                lot.Visibility = ViewStates.Gone;

                qtyTV.RequestFocus();

                builder.SetView(viewlayout);

                builder.SetPositiveButton(activity.GetString(Resource.String.yes), delegate(object sender1, DialogClickEventArgs e1)
                {
                    try
                    {

                        double qty = Convert.ToDouble(qtyTV.Text);

                        if (qty > 0)
                        {
                            // A quantity above on-hand asks to adjust. For example, with 10 on
                            // hand and 15 entered, Adjust stores 10 and Cancel changes nothing.
                            // The return skips the shared update below, so the Adjust callback
                            // repeats that update itself.
                            if (inv.Qty < qty)
                            {
                                ActivityExtensionMethods.DisplayDialog(activity, activity.GetString(Resource.String.error),
                                    "You can move only " + inv.Qty.ToString() + " from " + checkInDetail.SiteFrom.Name + ". Do you want to adjust the qty and continue or cancel the process?",
                                    false, "Adjust", activity.GetString(Resource.String.cancel),
                                    (object sender2, DialogClickEventArgs e2) =>
                                    {
                                        qty = inv.Qty;
                                        checkInDetail.QtyToTransfer = qty;
                                        qtyButton.Text = checkInDetail.QtyToTransfer.ToString();
                                        activity.checkInDetails.Remove(checkInDetailId);
                                        activity.checkInDetails.Add(checkInDetailId, checkInDetail);
                                        activity.continueBtn.Enabled = activity.checkInDetails.Count > 0;
                                    },
                                    (object sender2, DialogClickEventArgs e2) => { }
                                    );
                                return;
                            }
                            else
                                checkInDetail.QtyToTransfer = qty;

                            // Remove then Add either replaces the entry or inserts it if the key
                            // was absent.
                            activity.checkInDetails.Remove(checkInDetailId);
                            activity.checkInDetails.Add(checkInDetailId, checkInDetail);

                            qtyButton.Text = checkInDetail.QtyToTransfer.ToString();
                        }
                        else
                        {
                            // Zero or a negative quantity removes the line from the check-in and
                            // resets the button to "+".
                            qtyButton.Text = "+";
                            activity.checkInDetails.Remove(checkInDetailId);
                        }

                        activity.continueBtn.Enabled = activity.checkInDetails.Count > 0;
                    }
                    catch (Exception ex)
                    {
                        Logger.CreateLog(ex);
                    }
                });

                builder.SetNegativeButton(activity.GetString(Resource.String.cancel), delegate { });

                builder.SetCancelable(false);
                var dialog = builder.Create();
                dialog.Show();
                // Keeps the soft keyboard open so the quantity can be typed at once.
                dialog.Window.SetSoftInputMode(SoftInput.StateAlwaysVisible);          
            }

            /// <summary>
            /// Passes the tapped row's inventory line, taken from its Tag, to AddProduct.
            /// </summary>
            void View_Click(object sender, EventArgs e)
            {
                var templeate = sender as View;
                var inv = templeate.Tag as SiteInventoryEx;

                activity.AddProduct(inv);
            }
        }
    }
}
