/*
 * Lists a vendor's purchase orders and PO groups, lets the user filter, search, select, group and
 * ungroup them, and opens the receiving screens for a chosen PO or group. A background reload
 * (Refresh_Click, or UnGroupButton_Click after ungrouping) downloads groups and headers and
 * rebuilds the shared lines list. Refresh then runs on the UI thread to derive filtered and
 * searched copies for the adapter. LineAdapter shows one row per line and nests a PoHeaderAdapter
 * for that line's POs. Checkbox taps flip Selected on both the displayed copy and the matching
 * entry in lines, which the group and ungroup buttons read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using ElmetroMigration;
using DrameTia;
using System.Threading;

namespace BelnoLix
{
	[Activity (Label = "Purchase Orders", MainLauncher = false, LaunchMode = Android.Content.PM.LaunchMode.SingleInstance, Exported = true, ConfigurationChanges = Android.Content.PM.ConfigChanges.Orientation | Android.Content.PM.ConfigChanges.ScreenSize, ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait)]
    [IntentFilter(new String[] { "elmetro.NewPoHeader" }, Categories = new String[] { "android.intent.category.DEFAULT" })]
	public class NewPOHeaderActivity : ElmetroActivityEx
    {

		// Set from the "VendorId" intent extra, or else from the saved activity state; zero means
		// neither supplied one.
		int vendorId = 0;
		TextView vendorName;
		ListView list;
		SearchView searchView;
		Button searchByButton;
        Button refresh;
        Button groupButton;
        Button filterBtn;
        // Lower-cased search text; empty means no search filtering in Refresh.
        string searchCriteria = "";
        string poId = "";
        string lastSelectedPo = "";
        LineAdapter adapter;
        SearchBy searchBy = SearchBy.Po;
        // Starts with all three statuses set, so every PO passes the status filter until the user
        // changes it.
        FilterBy currentFilter = FilterBy.ReadyToReceive | FilterBy.PartiallyReceived | FilterBy.Received;
        // Full, unfiltered data rebuilt by the reload methods; Refresh only reads it and shows
        // copies, so selection must be written back here through SelectLine.
        List<Line> lines = new List<Line>();
        Button unGroupButton;

        // Bit flags so several statuses can be combined; the filter dialog maps checkbox index i
        // to value 2^i, which relies on these values staying 1, 2 and 4 in this order.
        [Flags]
        enum FilterBy
        {
            None = 0,
            ReadyToReceive = 0x1,
            PartiallyReceived = 0x02,
            Received = 0x04,
        }

        // Values start at 1 because SearchByButton_Click converts them to a zero-based dialog
        // index by subtracting 1.
        enum SearchBy
        {
            Po = 1,
            Shipment = 2
        }

        class Header : Java.Lang.Object
        {
            public POHeader PO { get; set; }

            /// <summary>
            /// Derives the status from completion: 0 gives ReadyToReceive, exactly 100 gives
            /// Received, and any other value, e.g. 40, gives PartiallyReceived.
            /// </summary>
            public FilterBy Status
            {
                get
                {
                    if (PO.PercentageCompleted == 0)
                        return FilterBy.ReadyToReceive;
                    else if (PO.PercentageCompleted == 100)
                        return FilterBy.Received;
                    else
                        return FilterBy.PartiallyReceived;
                }
            }
        }

        // One row in the outer list: either a group with its POs or a single ungrouped PO with a
        // null Group.
        class Line : Java.Lang.Object
        {
            public List<Header> POs { get; set; }
            public PoGroup Group { get; set; }
            public bool Selected { get; set; }
            public string UniqueId { get; set; }

            public Line()
            {
                // A fresh GUID per instance; Refresh passes the original UniqueId to its filtered
                // copies so SelectLine can find the source line.
                UniqueId = Guid.NewGuid().ToString();
            }
        }


        protected override void OnCreate (Bundle savedInstanceState)
		{
			base.OnCreate (savedInstanceState);
			SetContentView (Resource.Layout.PoHeaderListActivity);

            RequestedOrientation = Android.Content.PM.ScreenOrientation.Portrait;

            // A saved state is consulted only when the intent carries no vendor, such as when the
            // activity is recreated without extras.
            vendorId = Intent.GetIntExtra("VendorId", 0);

			if (vendorId == 0)
			{
				ActivityState state = ActivityState.GetState(this.GetType().FullName);

				if (state != null && state.State.ContainsKey("VendorId"))
				{
					vendorId = Convert.ToInt32(state.State["VendorId"]);
				}

			}

            poId = Intent.GetStringExtra("PoIdIntent");

			VendorEx vendor = VendorEx.Find(vendorId);
			vendorName = FindViewById<TextView>(Resource.Id.vendorName);
			vendorName.Text = vendor.Name;
			list = FindViewById<ListView>(Resource.Id.list);

			searchView = FindViewById<SearchView>(Resource.Id.searchView);
			searchView.SetIconifiedByDefault(true);
			searchView.QueryTextChange += SearchBar_QueryTextChange;

            refresh = FindViewById<Button>(Resource.Id.refresh);
            refresh.Click += Refresh_Click;

            groupButton = FindViewById<Button>(Resource.Id.btnGroup);
            groupButton.Click += GroupButton_Click;

            unGroupButton = FindViewById<Button>(Resource.Id.btnUnGroup);
            unGroupButton.Click += UnGroupButton_Click;

            searchByButton = FindViewById<Button>(Resource.Id.searchBy);
            searchByButton.Click += SearchByButton_Click;

            filterBtn = FindViewById<Button>(Resource.Id.filterBtn);
            filterBtn.Click += FilterBtn_Click;

            // The intent is disposed after all its extras have been read; nothing later in this
            // activity reads Intent.
            Intent.Dispose();
        }

        void UnGroupButton_Click(object sender, EventArgs e)
        {
            // Taken on the UI thread before the worker starts, so later changes to lines do not
            // affect which groups are ungrouped.
            var selectedOrders = lines.Where(x => x.Selected).ToList();

            var pd = Android.App.ProgressDialog.Show(this, "", "Loading", true);

            // Holds the first error only: the reload catch below keeps an ungroup failure instead
            // of replacing it.
            string errorMessage = "";
            ThreadPool.QueueUserWorkItem((object state) =>
            {
                try
                {
                    foreach (var item in selectedOrders)
                    {
                        // Only lines with a group are ungrouped; selected single POs are skipped.
                        if (item.Group != null)
                            DataAccessEx.UngroupPo(item.Group.UniqueId);
                    }
                }
                catch (Exception ex)
                {
                    errorMessage = ex.Message;
                }

                // The reload runs even if ungrouping failed, so the list reflects whatever the
                // server now holds.
                try
                {
                    DataAccessEx.GetPoGroups();
                    DataAccessEx.GetPoHeadersForVendor(vendorId);

                    lines = new List<Line>();
                    // Groups come first, each with its POs ordered by transaction number; groups
                    // left with no POs are dropped.
                    foreach (PoGroup item in PoGroup.Groups)
                    {
                        Line tmp = new Line { POs = item.Pos.OrderBy(x => x.TransactionNumber).Select(x => new Header { PO = x }).ToList(), Group = item };
                        if (tmp.POs.Count > 0)
                            lines.Add(tmp);
                    }

                    // POs
                    var sortedPos = POHeader.List.Where(x => x.GroupId == 0).OrderBy(x => x.TransactionNumber);
                    foreach (var item in sortedPos)
                        lines.Add(new Line { POs = new List<Header> { new Header { PO = item } } });

                    // OrderBy is stable, so lines with more than one PO move to the top and keep
                    // their order. A group holding exactly one PO gets key 2 and sorts among the
                    // single POs.
                    lines = lines.OrderBy(x => x.POs.Count > 1 ? 1 : 2).ToList();
                }
                catch (Exception ex)
                {
                    if (string.IsNullOrEmpty(errorMessage))
                        errorMessage = ex.Message;
                }

                // UI work must run on the UI thread; Refresh is skipped on error, so the display
                // keeps its previous content.
                RunOnUiThread(() =>
                {
                    pd.Dismiss();

                    if (!string.IsNullOrEmpty(errorMessage))
                        this.DisplayDialog(Resources.GetString(Resource.String.alert), errorMessage);
                    else
                        Refresh();
                });
            });
        }

        void FilterBtn_Click(object sender, EventArgs e)
        {
            var options = new List<string>() { "Ready To Receive", "Partially Received", "Fully Received" };

            Android.App.AlertDialog.Builder alert = new Android.App.AlertDialog.Builder(this);
            alert.SetTitle("Search By");

            // Pre-checks each option from the bit it stands for; index 0, 1 and 2 match values 1,
            // 2 and 4.
            List<bool> selected = new List<bool> { (currentFilter & FilterBy.ReadyToReceive) > 0,  (currentFilter & FilterBy.PartiallyReceived) > 0, (currentFilter & FilterBy.Received) > 0 };
            alert.SetMultiChoiceItems(options.ToArray(), selected.ToArray(), (a, i) =>
            {
                // Only this local list changes while the dialog is open; cancelling discards it
                // and leaves currentFilter as it was.
                selected[i.Which] = i.IsChecked;
            });


            alert.SetCancelable(false);

            alert.SetPositiveButton(GetString(Resource.String.yes), (l, o) =>
            {
                currentFilter = FilterBy.None;
                // Example: checks {false, true, true} give first = 1, so currentFilter starts at 2
                // and the loop ORs in 2 and 4, giving 6. With nothing checked the filter stays
                // None and Refresh shows no lines.
                var first = selected.FindIndex(x => x);
                if (first != -1)
                {
                    currentFilter = (FilterBy) (int) Math.Pow(2, first);

                    for (int i = first; i < selected.Count; ++i)
                    {
                        if (selected[i])
                            currentFilter |= (FilterBy) (int) Math.Pow(2, i);
                    }
                }

                Refresh();
            });
            alert.SetNegativeButton(GetString(Resource.String.no), (t, u) =>
            {
            });

            Dialog dlg = alert.Create();
            dlg.Show();
        }

        void SearchByButton_Click(object sender, EventArgs e)
        {
            Android.App.AlertDialog.Builder alert = new Android.App.AlertDialog.Builder(this);
            alert.SetTitle("Search By");

            var options = new List<string>()
            {
                "PO Number",
                Config.BrarenoCustomization ? "Job Number" : "Shipment Number"
            };

            int which = (int)searchBy;
            // Converts the enum (1 or 2) to the zero-based index of the preselected option.
            --which;

            alert.SetSingleChoiceItems(options.ToArray(), which, (a, l) =>
            {
                which = l.Which;
            });

            alert.SetCancelable(false);

            alert.SetPositiveButton(GetString(Resource.String.yes), (o, s) =>
            {
                // Reverses the index conversion: index 0 gives Po and index 1 gives Shipment.
                searchBy = (SearchBy)(which + 1);

                if (searchBy == SearchBy.Po)
                {
                    searchView.SetQueryHint("Search By PO");
                }
                else 
                {
                    if (Config.BrarenoCustomization)
                        searchView.SetQueryHint("Search By Job");
                    else
                        searchView.SetQueryHint("Search By Shipment");
                }

                Refresh();
            });
            alert.SetNegativeButton(GetString(Resource.String.no), (t, u) =>
            {
            });

            Dialog dlg = alert.Create();
            dlg.Show();
        }

        void GroupButton_Click(object sender, EventArgs e)
        {
            var selectedOrders = lines.Where(x => x.Selected).ToList();

            // Rejects any selected line with more than one PO. A selected group of one PO passes
            // this check and is treated like a single PO below.
            var anyGroup = selectedOrders.Any(x => x.POs.Count>1);
            if (anyGroup)
            {
                this.DisplayDialog(GetString(Resource.String.app_name), "You cannot select a group");
                return;
            }

            // Counts selected lines, not POs, so at least two single-PO lines are needed.
            if (selectedOrders.Count < 2)
            {
                this.DisplayDialog(GetString(Resource.String.app_name), "A group of orders to pick must have at least 2 orders. Please select 2 or more orders to create the group");
                return;
            }

            Android.App.AlertDialog.Builder alert = new Android.App.AlertDialog.Builder(this);

            LinearLayout layout = new LinearLayout(this);
            layout.Orientation = Orientation.Vertical;

            alert.SetMessage("");
            alert.SetTitle("Group Name");

            var comment = new EditText(this);
            layout.AddView(comment);

            alert.SetView(layout);

            alert.SetCancelable(false);
            comment.Text = "Group";
            alert.SetPositiveButton(GetString(Resource.String.yes), (a, e1) =>
            {
                if (string.IsNullOrEmpty(comment.Text))
                {
                    this.DisplayDialog(GetString(Resource.String.app_name), "The name cannot be empty");
                    // The Android dialog has already closed after this positive click, so
                    // returning here drops the group and the user must press Group again.
                    return;
                }

                // Each selected line is a single PO at this point, so its first entry is its only
                // PO.
                PoGroup group = new PoGroup { Name = comment.Text, Pos = selectedOrders.Select(x => x.POs[0].PO).ToList() };

                // The new group is added to the shared group list before the loading activity
                // starts, and its id, name and PO ids are passed in the intent.
                PoGroup.Groups.Add(group);

                var intent = new Intent(this, typeof(LoadingForMultipleItemReceipt));
                intent.PutExtra("PoGroupId", group.UniqueId);
                intent.PutExtra("Name", group.Name);
                intent.PutExtra("PoIdsIntent", group.POIds);
                StartActivity(intent);
            });
            alert.SetNegativeButton(GetString(Resource.String.no), (o, e1) =>
            {
            });

            Dialog dlg = alert.Create();

            dlg.Show();

            // Shows the keyboard at once so the user can edit the default name "Group" without
            // tapping the field.
            dlg.Window.SetSoftInputMode(SoftInput.StateAlwaysVisible);
        }

        void Refresh_Click(object sender, EventArgs e)
        {
            var pd = Android.App.ProgressDialog.Show(this, "", "Loading", true);

            // Written on the worker thread and read only in the UI callback queued from the
            // finally block.
            bool error = false;
            ThreadPool.QueueUserWorkItem((object state) =>
            {
                try
                {
                    DataAccessEx.GetPoGroups();
                    DataAccessEx.GetPoHeadersForVendor(vendorId);

                    // Replaces the shared list, not clearing it in place; Refresh runs afterwards
                    // on the UI thread and reads the new list.
                    lines = new List<Line>();
                    foreach (PoGroup item in PoGroup.Groups)
                    {
                        Line tmp = new Line { POs = item.Pos.OrderBy(x => x.TransactionNumber).Select(x => new Header { PO = x }).ToList(), Group = item };
                        if (tmp.POs.Count > 0)
                            lines.Add(tmp);
                    }

                    // POs
                    var sortedPos = POHeader.List.Where(x => x.GroupId == 0).OrderBy(x => x.TransactionNumber);
                    foreach (var item in sortedPos)
                        lines.Add(new Line { POs = new List<Header> { new Header { PO = item } } });

                    lines = lines.OrderBy(x => x.POs.Count > 1 ? 1 : 2).ToList();
                }
                catch (Exception ex)
                {
                    Logger.CreateLog(ex);
                    error = true;
                }
                finally
                {
                    // In finally, so the progress dialog is dismissed on both success and failure.
                    RunOnUiThread(() =>
                    {
                        pd.Dismiss();

                        if (error)
                            this.DisplayDialog(Resources.GetString(Resource.String.alert), "Error Downloading POs for Vendor");
                        else
                            Refresh();
                    });
                }
            });
        }

        protected override void OnResume ()
		{
			base.OnResume ();

			// A logged-out session skips saving state and reloading.
			if (loguedOut)
			{
				return;
			}

            #region Save activity state

            Type type = this.GetType();
			ActivityState state = null;
			try
			{
				state = ActivityState.GetState(type.FullName);
				// State is saved only when none exists for this activity type, so an existing
				// saved vendor id is not overwritten.
				if (state == null)
				{
					state = new ActivityState();
					state.ActivityType = type.FullName;
					state.State["VendorId"] = vendorId.ToString();
					ActivityState.AddState(state);
				}                
			}
			catch (Exception ex) {
				Logger.CreateLog (ex);
			}

            #endregion

            // Reloads from the server every time the activity resumes, e.g. after returning from a
            // receiving screen.
            Refresh_Click(null, null);

            LoadNextActivity();
		}


		void SearchBar_QueryTextChange (object sender, SearchView.QueryTextChangeEventArgs e)
		{
			// Lower-cased so the comparison in Refresh, which lower-cases the PO fields too,
			// ignores case.
			searchCriteria = e.NewText.ToLowerInvariant();
			Refresh ();
		}


		// Builds what is shown in two passes over copies: status filter first, then the search
		// text. Lines whose POs all drop out are hidden, and a group shows only its matching POs.
		void Refresh ()
        {
            var tmpLines = new List<Line>();

            foreach (var item in lines)
            {
                // A PO passes when its single status bit is in the filter; e.g. a 100% PO has
                // Received (4), which fails a filter of 3.
                var posFiltered = item.POs.Where(x => ((x.Status & currentFilter) > 0)).ToList();
                if (posFiltered.Count > 0)
                    tmpLines.Add(new Line { Group = item.Group, Selected = item.Selected, POs = posFiltered, UniqueId = item.UniqueId });
            }

            if (!string.IsNullOrEmpty(searchCriteria))
			{
                var tmpLines2 = new List<Line>();
                var po = new List<Header>();

				foreach (var item in tmpLines)
				{
                    if (searchBy == SearchBy.Po)
                        po = item.POs.Where(x => x.PO.TransactionNumber.ToLowerInvariant().Contains(searchCriteria)).ToList();
                    else
                        po = item.POs.Where(x => x.PO.ShipmentNumber.ToLowerInvariant().Contains(searchCriteria)).ToList();
                    
                    if (po.Count > 0)
                        tmpLines2.Add(new Line { Group = item.Group, Selected = item.Selected, POs = po, UniqueId = item.UniqueId });
                }

                tmpLines = tmpLines2;
			}

			
            // A new adapter is built on every refresh because LineAdapter prepares its nested
            // adapters only in its constructor.
            adapter = new LineAdapter (this, tmpLines);
			list.Adapter = adapter;
            SetViewToLine();
        }

        public override bool OnKeyDown([GeneratedEnum] Keycode keyCode, KeyEvent e)
        {
            if (keyCode == Keycode.Back)
            {
                GoBack();
            }
            // Returns true for every key, so all key presses are consumed here, not only Back.
            return true;
        }

        void GoBack()
		{
            Type type = typeof(NewVendorsActivity);
            
            // Drops saved activity states above the vendors screen, so this screen's saved vendor
            // id is not reused.
            DrameTia.ActivityState.RemoveStatesUntilGetType(type.FullName);

            var intent = new Intent(this, typeof(NewVendorsActivity));
            // ClearTop returns to an existing vendors screen and finishes activities above it,
            // including this one.
            intent.AddFlags(ActivityFlags.ClearTop);
            StartActivity(intent);
        }

		protected override void OnDestroy ()
		{
			base.OnDestroy ();

			if (vendorName != null)
				vendorName.Dispose ();
			vendorName = null;

			if (list.Adapter != null)
				list.Adapter.Dispose ();
			if (list != null)
				list.Dispose ();
			list = null;

			if (searchView != null)
				searchView.Dispose ();
			searchView = null;

			if (refresh != null)
				refresh.Dispose ();
			refresh = null;

            // Forces a collection after the Java-backed views are released.
            GC.Collect();
		}

       
        class PoHeaderAdapter : BaseAdapter
        {
            NewPOHeaderActivity activity;
            /// <summary>
            /// One line's POs; public, but used only inside this file through the constructor and
            /// FindIndex.
            /// </summary>
            public List<Header> pos;
            /// <summary>
            /// When set, tapping any PO row opens the whole group, not the single PO.
            /// </summary>
            PoGroup group;

            public PoHeaderAdapter(NewPOHeaderActivity context, List<Header> pos, PoGroup g)
            {
                this.activity = context;
                this.pos = pos;
                group = g;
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
                return position;
            }

            public override View GetView(int position, View convertView, ViewGroup parent)
            {
                // True only for a newly inflated view; used below to attach the click handler
                // once, since recycled views keep theirs.
                var added = convertView == null;

                View view = convertView;
                if (view == null) // no view to re-use, create new
                    view = activity.LayoutInflater.Inflate(Resource.Layout.poheader_simple_row, parent, false);

                var currentLine = pos[position];

                TextView text1 = view.FindViewById<TextView>(Resource.Id.poNumber);
                text1.Text = "PO #: " + currentLine.PO.TransactionNumber;

                TextView orderQuantities = view.FindViewById<TextView>(Resource.Id.OrdersQuantity);

                string orderQty = "";
                if (!string.IsNullOrEmpty(currentLine.PO.OrderNumber))
                    orderQty = "Order #: " + currentLine.PO.OrderNumber;

                if (DrameTia.Config.BrarenoCustomization && !string.IsNullOrEmpty(currentLine.PO.ShipmentNumber))
                {
                    if (!string.IsNullOrEmpty(orderQty))
                        orderQty += "\n";

                    orderQty += "Job #: " + currentLine.PO.ShipmentNumber;
                }

                orderQuantities.Visibility = string.IsNullOrEmpty(orderQty) ? ViewStates.Invisible : ViewStates.Visible;
                orderQuantities.Text = orderQty;

                TextView createdOn = view.FindViewById<TextView>(Resource.Id.createdOn);
                createdOn.Text = activity.GetString(Resource.String.created_on) + currentLine.PO.CreatedOn.ToShortDateString();

                TextView percentage = view.FindViewById<TextView>(Resource.Id.PercentageCompleted);
                var percent = currentLine.PO.PercentageCompleted;
                percentage.Text = percent.ToString() + "%";
               
                if (percent == 100)
                    percentage.SetTextColor(activity.Resources.GetColor(Resource.Color.red));
                else
                    percentage.SetTextColor(activity.Resources.GetColor(Resource.Color.green));

                // The tag is refreshed on every bind, so the handler attached once reads the PO
                // currently shown in a recycled view.
                view.Tag = currentLine;

                if (added)
                {
                    view.Click += View_Click;
                }

                return view;
            }

            private void View_Click(object sender, EventArgs e)
            {
                var holder = (sender as View).Tag as Header;

                if (group != null)
                    activity.GoToPOGroup(group);
                else
                    activity.GoToPO(holder.PO);
            }

            public int FindIndex(string poId)
            {
                // Returns -1 when no PO has that id.
                return pos.FindIndex(x => x.PO.UniqueId == poId);
            }
        }

        void GoToPO(POHeader poHeader)
		{
            // Locked POs are not opened; the user gets a message instead.
            if (poHeader.Locked)
            {
                this.DisplayDialog(GetString(Resource.String.app_name), "This PO is being received by other user.");
                return;
            }

            // Recorded before the receiving screen is started.
            lastSelectedPo = poHeader.UniqueId;

            var intent = new Intent(this, typeof(LoadingForItemReceipt));
            intent.PutExtra("PoIdIntent", poHeader.UniqueId);
            // The enum is passed as its integer value because intent extras cannot carry the
            // managed enum.
            intent.PutExtra("ReceivingType", (int)poHeader.Type);
            intent.PutExtra("VendorId", poHeader.VendorId);
            StartActivity (intent);
		}
       
		void GoToPOGroup(PoGroup group)
		{
            var intent = new Intent(this, typeof(LoadingForMultipleItemReceipt));
            intent.PutExtra("PoGroupId", group.UniqueId);
			intent.PutExtra("Name", group.Name);
			intent.PutExtra("PoIdsIntent", group.POIds);
			StartActivity(intent);
		}

        void SetViewToLine()
        {
        }

        // Flips Selected on the source line in lines that matches the displayed copy by UniqueId,
        // so the group and ungroup buttons see the choice.
        void SelectLine(Line tag)
        {
            var line = lines.FirstOrDefault(x => x.UniqueId == tag.UniqueId);
            line.Selected = !line.Selected;
        }

        class LineAdapter : BaseAdapter
        {
            NewPOHeaderActivity activity;
            List<Line> lines;
            /// <summary>
            /// One nested adapter per line, built up front and indexed by the same position as
            /// lines.
            /// </summary>
            List<PoHeaderAdapter> adapters;

            public LineAdapter(NewPOHeaderActivity context, List<Line> pos)
            {
                this.activity = context;
                lines = pos;
                adapters = new List<PoHeaderAdapter>();

                foreach (var item in pos)
                {
                    adapters.Add(new PoHeaderAdapter(context, item.POs, item.Group));
                }
            }

            public override int Count
            {
                get { return lines.Count; }
            }

            public override Java.Lang.Object GetItem(int position)
            {
                return lines[position];
            }

            public override long GetItemId(int position)
            {
                return position;
            }

            public override View GetView(int position, View convertView, ViewGroup parent)
            {
                var added = convertView == null;

                View view = convertView;
                if (view == null) // no view to re-use, create new
                    view = activity.LayoutInflater.Inflate(Resource.Layout.POs_and_group_row, parent, false);

                var currentLine = lines[position];

                CheckBox cb = view.FindViewById<CheckBox>(Resource.Id.cb);

                cb.Checked = currentLine.Selected;

                NonScrollListView list = view.FindViewById<NonScrollListView>(Resource.Id.list2);
                // Each row's nested list gets the prebuilt adapter for its position, so a recycled
                // row view switches to the right POs.
                list.Adapter = adapters[position];

                TextView groupName = view.FindViewById<TextView>(Resource.Id.groupName);
                if (currentLine.Group != null)
                {
                    groupName.Text = currentLine.Group.Name;
                    groupName.Visibility = ViewStates.Visible;
                }
                else
                    groupName.Visibility = ViewStates.Gone;

                LinearLayout ll = view.FindViewById<LinearLayout>(Resource.Id.ll);

                // The checkbox and layout are tagged with the current line on every bind, so their
                // handlers, attached once, act on the line now shown.
                cb.Tag = currentLine;
                ll.Tag = currentLine;

                if (added)
                {
                    cb.Click += CheckBox_Click;
                    ll.Click += Ll_Click;
                }
                

                return view;
            }

            private void Ll_Click(object sender, EventArgs e)
            {
                var holder = (sender as LinearLayout).Tag as Line;

                // Tapping the row area opens a group only; single-PO rows open through the nested
                // PO row instead.
                if (holder.Group != null)
                    activity.GoToPOGroup(holder.Group);

            }

            private void CheckBox_Click(object sender, EventArgs e)
            {
                var holder = (sender as CheckBox).Tag as Line;

                // Toggles the displayed copy and then, through SelectLine, the source line,
                // keeping both in step until the next Refresh rebuilds the copies.
                holder.Selected = !holder.Selected;
                activity.SelectLine(holder);
            }
        }
    }
}
