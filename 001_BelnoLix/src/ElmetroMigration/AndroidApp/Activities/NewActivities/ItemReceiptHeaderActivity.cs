/*
 * Shows one vendor's item receipts in a searchable list. It lets the user download them again in
 * the background, create a new receipt, or open an existing one. The vendor id comes from the
 * launching intent or, failing that, from the saved ActivityState entry that OnResume writes.
 * OnResume then starts a download whose success path calls Refresh to rebuild the list. A new
 * receipt goes through a receiving-site choice, and a tapped row opens directly; both end by
 * starting LoadingForItemReceipt with the receipt's unique id, type and vendor id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Widget;
using DrameTia;
using Android.Views;
using Android.Runtime;
using System.Threading;

namespace BelnoLix
{
	/// <summary>
	/// The listed configuration changes are handled by this instance instead of recreating it, so
	/// OnCreate does not rerun on rotation or locale change.
	/// </summary>
	[Activity(Label = "Item Receipts", Exported = true, MainLauncher = false, LaunchMode = LaunchMode.SingleTop, ConfigurationChanges = Android.Content.PM.ConfigChanges.Orientation | Android.Content.PM.ConfigChanges.ScreenSize | Android.Content.PM.ConfigChanges.Locale, ScreenOrientation = ScreenOrientation.Portrait)]
	[IntentFilter(new[] { "elmetro.ItemReceiptHeader" }, Categories = new[] { "android.intent.category.DEFAULT" })]
	public class ItemReceiptHeaderActivity : ElmetroActivityEx
	{
		int vendorId;
		TextView vendorName;
		ListView list;
		SearchView searchView;
		Button createItemReceipt;
		Button refresh;

		List<ItemReceiptHeader> itemReceipts = new List<ItemReceiptHeader>();
		string searchCriteria = "";
		protected override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);

			SetContentView(Resource.Layout.NewVendorsActivityView);
			RequestedOrientation = ScreenOrientation.Portrait;

			// GetIntExtra returns 0 when the extra is absent, so 0 is treated as "not passed" and
			// the id is taken from saved state, where it was stored as a string.
			vendorId = Intent.GetIntExtra("VendorId", 0);

			if (vendorId == 0)
			{
				ActivityState s = ActivityState.GetState(GetType().FullName);
				if (s != null && s.State.ContainsKey("VendorId"))
				{
					vendorId = Convert.ToInt32(s.State["VendorId"]);
				}
			}

			var vendor = VendorEx.Find(vendorId);

			vendorName = FindViewById<TextView>(Resource.Id.vendorNameTextView);
			vendorName.Text = vendor.Name;

			list = FindViewById<ListView>(Resource.Id.listView1);

			searchView = FindViewById<SearchView>(Resource.Id.searchViewPo);
			searchView.SetQueryHint("Search Item Receipt");
			searchView.SetIconifiedByDefault(true);
			searchView.QueryTextChange += SearchBar_QueryTextChange;

			createItemReceipt = FindViewById<Button>(Resource.Id.createPo);
			createItemReceipt.Click += CreateItemReceipt;

			refresh = FindViewById<Button>(Resource.Id.refresh);
			refresh.Click += Refresh_Click;

			Intent.Dispose();
		}

		private void Refresh_Click(object sender, EventArgs e)
		{
			// The dialog is shown on the UI thread before the work is queued and is always
			// dismissed in the finally block, whether the download succeeds or fails.
			var progressDialog = ProgressDialog.Show(this, "", "Loading", true);

			ThreadPool.QueueUserWorkItem((state) =>
			{
				// This flag is captured by the UI-thread callback below, which uses it to choose
				// between the error dialog and Refresh.
				bool error = false;

				try
				{
					// Refresh the data!!
					DataAccessEx.GetIRHeadersForVendor(new List<object> { vendorId });
				}
				catch (Exception ex)
				{
					Logger.CreateLog(ex);
					error = true;
				}
				finally
				{
					// Dialogs and the list adapter must be touched on the UI thread, so the result
					// is applied there rather than on the pool thread.
					RunOnUiThread(() =>
					{
						progressDialog.Dismiss();

						if (error)
						{
							this.DisplayDialog(GetString(Resource.String.Error), "Error Downloading Item Receipts for Vendor");
						}
						else
                            Refresh();
                    });
				}
			});
		}

		protected override void OnResume()
		{
			base.OnResume();

			// After a logout, state saving, the download and LoadNextActivity are all skipped.
			if (ElmetroActivityEx.loguedOut)
			{
				return;
			}

			try
			{
				// State is written only when none exists for this activity type, so an entry saved
				// earlier is never overwritten on later resumes.
				ActivityState s = ActivityState.GetState(GetType().FullName);
				if (s == null)
				{
					s = new ActivityState();
					s.ActivityType = GetType().FullName;
					s.State["VendorId"] = vendorId.ToString();
					ActivityState.AddState(s);
				}
			}
			catch (Exception e)
			{
				Logger.CreateLog(e);
			}

			// Refresh_Click does not read its arguments, so passing nulls here is harmless.
			Refresh_Click(null, null);
			LoadNextActivity();

		}

		void SearchBar_QueryTextChange (object sender, SearchView.QueryTextChangeEventArgs e)
		{
			// Lowercasing here and on TransactionNumber in Refresh makes the match
			// case-insensitive; an empty query keeps every receipt.
			searchCriteria = e.NewText.ToLowerInvariant ();
			Refresh ();
		}

        void Refresh()
        {
            itemReceipts = ItemReceiptHeader.GetItemReceiptForVendor(vendorId);

            // For example, the query "12" keeps "IR-0012" and "ir-1200" but drops "IR-0021"; the
            // matches are then ordered by TransactionNumber.
            list.Adapter = new PoHeaderAdapter(this, itemReceipts.Where(x => x.TransactionNumber.ToLowerInvariant().Contains(searchCriteria)).OrderBy(x => x.TransactionNumber).ToList());
        }

		// Returning true consumes every key, and only Back has any effect.
		public override bool OnKeyDown ([GeneratedEnum] Keycode keyCode, KeyEvent e)
		{
			if (keyCode == Keycode.Back) {
				GoBack ();
			}

			return true;
		}

		void GoBack()
		{
			var mainActivity = typeof(NewVendorsActivity);
			// Saved state entries are trimmed back to the vendors screen, and ClearTop brings an
			// existing NewVendorsActivity to the front instead of stacking a new one.
			ActivityState.RemoveStatesUntilGetType (mainActivity.FullName);
			var intent = new Android.Content.Intent (this, typeof (NewVendorsActivity));
			intent.AddFlags (Android.Content.ActivityFlags.ClearTop);
			StartActivity (intent);
		}

		// Branches on the number of receiving areas: with none it only informs the user, with one
		// it uses that site without asking, and with more it asks the user to pick.
		public void SelectSiteForPo(ItemReceiptHeader po)
		{
            if (Warehouse.MyWarehouse.ReceivingAreas.Count == 0)
            {
                this.DisplayDialog(GetString(Resource.String.Info), "There is no site available to receive the PO.");
                return;
            }

            if (Warehouse.MyWarehouse.ReceivingAreas.Count == 1)
            {
                var siteId = Warehouse.MyWarehouse.ReceivingAreas[0].Site.Id;
                po.SiteId = siteId;

                // Start the "scanner activity" to start scanning.
                var intent = new Android.Content.Intent(this, typeof(LoadingForItemReceipt));
                intent.PutExtra("PoIdIntent", po.UniqueId);
                intent.PutExtra("ReceivingType", (int)po.Type);
                intent.PutExtra("VendorId", po.VendorId);
                StartActivity(intent);
                return;
            }

            var dialog = new Android.App.AlertDialog.Builder(this);
            dialog.SetTitle("Select Receiving Location");
            // Stays -1 until a row is tapped; the confirm handler checks it so that confirming
            // without a choice shows a message instead of opening the receipt.
            int which = -1;
            List<SiteEx> recAreas = Warehouse.MyWarehouse.ReceivingAreas.Select(x => x.Site).ToList();
            dialog.SetSingleChoiceItems(recAreas.Select(x => x.Name).ToArray(), -1, (s, e) =>
            {
                which = e.Which;
            });

            // With cancel disabled, the dialog closes only through its buttons, and the negative
            // button does nothing else.
            dialog.SetCancelable(false);
            dialog.SetPositiveButton(GetString(Resource.String.yes), (s, e) =>
            {
                if (which > -1)
                {
                    po.SiteId = recAreas[which].Id;

                    // Start the "scanner activity" to start scanning.
                    var intent = new Android.Content.Intent(this, typeof(LoadingForItemReceipt));
                    intent.PutExtra("PoIdIntent", po.UniqueId);
                    intent.PutExtra("ReceivingType", (int)po.Type);
                    intent.PutExtra("VendorId", po.VendorId);
                    StartActivity(intent);
                }
                else
                {
                    this.DisplayDialog(GetString(Resource.String.Info), "You must select a site to create the item receipt");
                }
            });
            dialog.SetNegativeButton(GetString(Resource.String.cancel), (s, e) =>
            {
            });




            var d = dialog.Create();
            d.Show();
        }



        void CreateItemReceipt(object sender, EventArgs e)
		{

            // The receipt gets a fresh GUID and is added to ItemReceiptHeader.List before a site
            // is chosen, so it stays in that list whether or not the site dialog is confirmed.
            ItemReceiptHeader h = new ItemReceiptHeader()
            {
                UniqueId = Guid.NewGuid().ToString(),
                VendorId = vendorId,
                CreatedOn = DateTime.Now,
            };

            ItemReceiptHeader.List.Add (h);
            SelectSiteForPo(h);
		}

        // Disposes the managed wrappers of the views and the adapter and clears the fields, then
        // forces a garbage collection.
        protected override void OnDestroy()
        {
            base.OnDestroy();

            if (vendorName != null)
                vendorName.Dispose();
            vendorName = null;

            if (list != null && list.Adapter != null)
                list.Adapter.Dispose();
            if (list != null)
                list.Dispose();
            list = null;

            if (searchView != null)
                searchView.Dispose();
            searchView = null;

            if (createItemReceipt != null)
                createItemReceipt.Dispose();
            createItemReceipt = null;

            if (refresh != null)
                refresh.Dispose();
            refresh = null;

            GC.Collect();
        }

        void GoToPO (ItemReceiptHeader poHeader)
		{
			// Start the "scanner activity" to start scanning.
			var intent = new Android.Content.Intent (this, typeof (LoadingForItemReceipt));
			intent.PutExtra ("PoIdIntent", poHeader.UniqueId);
			intent.PutExtra ("ReceivingType", (int)poHeader.Type);
			intent.PutExtra ("VendorId", poHeader.VendorId);
			StartActivity (intent);
		}

        // Binds the filtered, sorted receipt list; each row shows its number and creation date,
        // and a tap opens that receipt.
        class PoHeaderAdapter : BaseAdapter
        {
            private ItemReceiptHeaderActivity activity;
            List<ItemReceiptHeader> pos;

            public PoHeaderAdapter(ItemReceiptHeaderActivity context, List<ItemReceiptHeader> pos)
            {
                this.activity = context;
                this.pos = pos;
            }

            public override int Count
            {
                get { return pos.Count; }
            }

            public override Java.Lang.Object GetItem(int position)
            {
                return pos[position];
            }

            public override long GetItemId(int position)
            {
                // Row ids are just positions, so they change whenever the filter changes.
                return position;
            }

            public override View GetView(int position, View convertView, ViewGroup parent)
            {
                // Click is subscribed only when a row is first inflated; recycled rows keep that
                // handler, and Tag is reset on every bind so a tap always opens the receipt now
                // shown.
                var isNewView = convertView == null;
                View view2 = convertView ?? activity.LayoutInflater.Inflate(Resource.Layout.PurchaseOrdersActivityRow, parent, false);
                ItemReceiptHeader poHeader = pos[position];

                LinearLayout linearLayout = view2.FindViewById<LinearLayout>(Resource.Id.linearLayout);
                TextView textView3 = view2.FindViewById<TextView>(Resource.Id.textView3);
                textView3.Text = activity.GetString(Resource.String.NumberColon) + poHeader.TransactionNumber;
                TextView textView2 = view2.FindViewById<TextView>(Resource.Id.textView2);
                textView2.Text = activity.GetString(Resource.String.Date) + poHeader.CreatedOn.ToShortDateString();
                TextView textView4 = view2.FindViewById<TextView>(Resource.Id.textView4);
                textView4.Text = "";
                // In this row layout the extra section is hidden and textView4 is blanked, because
                // receipt rows use only the number and date fields.
                linearLayout.Visibility = ViewStates.Gone;                
                view2.Tag = poHeader;
                if (isNewView)
                {
                    view2.Click += View_Click;
                }
                return view2;
            }

            void View_Click(object sender, EventArgs e)
            {
                // The receipt is read from the row's Tag rather than from a position, so the tap
                // still resolves correctly after the row view has been recycled.
                ItemReceiptHeader poHeader = (sender as View).Tag as ItemReceiptHeader;
                activity.GoToPO (poHeader);
            }

        }
    }
}
