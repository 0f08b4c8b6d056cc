/*
 * Lets the user pick one of the warehouses assigned to them from a searchable list and switch to
 * it. OnCreate loads the shared WarehouseAssignedToUser.List, takes the current warehouse as the
 * starting selection and binds a ListAdapter over it. Tapping a row's radio button moves the
 * Selected flag and the activity's selected field to that item. The save button then changes the
 * current warehouse if needed and relaunches LoadingForMain. Back puts every Selected flag back to
 * match CurrentWarehouse before closing.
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

using DrameTia;

namespace BelnoLix
{
	[Activity (Label = "Switch Warehouse", MainLauncher = false, LaunchMode=LaunchMode.SingleTop, 
		ConfigurationChanges=ConfigChanges.Locale | ConfigChanges.Orientation | ConfigChanges.ScreenSize, 
		ScreenOrientation=ScreenOrientation.Portrait, Exported=true)]			
	public class SwitchWarehouseActivity : ElmetroActivityEx
	{		
		ListView listview;
		SearchView searchView;
		Button saveWereHouseBtn;
		/// <summary>
		/// The warehouse the user last ticked; it starts as the current warehouse and is replaced
		/// by the adapter's click handler.
		/// </summary>
		WarehouseAssignedToUser selected;
		protected override void OnCreate (Bundle savedInstanceState)
		{
			base.OnCreate (savedInstanceState);
			
			SetContentView (Resource.Layout.SwitchWarehouseLayout);
			
			RequestedOrientation = ScreenOrientation.Portrait;
			
			listview = FindViewById<ListView>(Resource.Id.switchWarehouseList);
			searchView = FindViewById<SearchView>(Resource.Id.setSearchBar1);
            saveWereHouseBtn = FindViewById<Button>(Resource.Id.saveWereHouseBtn);

            searchView.SetQueryHint("Search Location");
            searchView.SetIconifiedByDefault(true);
            searchView.QueryTextChange += SearchBar_QueryTextChange;

            // The lines below read WarehouseAssignedToUser.List after this call.
            DataAccessEx.GetWarehousesForUser(new List<object>());
            selected = WarehouseAssignedToUser.List.FirstOrDefault(x => x.CurrentWarehouse);
            // The current warehouse gets key 1 and the others 2, so it sorts first and the rest
            // follow by Name; with current "Zeta" and others "Beta" and "Alpha" the order is Zeta,
            // Alpha, Beta.
            listview.Adapter = new ListAdapter(this, WarehouseAssignedToUser.List.OrderBy(x => x.CurrentWarehouse?1:2).ThenBy(x => x.Name).ToList());
            saveWereHouseBtn.Click += SaveWareHouseBtn_Click;
        }

        private void SearchBar_QueryTextChange(object sender, SearchView.QueryTextChangeEventArgs e)
        {
            var searchCriteria = e.NewText.ToLower();
            // This is a case-insensitive substring filter with the same ordering; each keystroke
            // builds a new adapter over the same item objects, so ticks made before filtering are
            // kept.
            listview.Adapter = new ListAdapter(this, WarehouseAssignedToUser.List.Where(x => x.Name.ToLower().Contains(searchCriteria)).OrderBy(x => x.CurrentWarehouse ? 1 : 2).ThenBy(x => x.Name).ToList());
        }

        private void SaveWareHouseBtn_Click(object sender, EventArgs e)
        {
            SelectWarehouse(selected);
        }

        public override bool OnKeyDown([GeneratedEnum] Keycode keyCode, KeyEvent e)
        {
            // Back drops any unsaved choice by restoring Selected from CurrentWarehouse; since
            // true is returned for every key, other keys are consumed as well.
            if (keyCode == Keycode.Back)
            {
                foreach (var item in WarehouseAssignedToUser.List)
                {
                    item.Selected = item.CurrentWarehouse;
                }

                Finish();
            }
            
            return true;
        }
		
		private void SelectWarehouse(WarehouseAssignedToUser wu)
        {
            // The data layer is only asked to change anything when a different warehouse was
            // picked; the app reloads either way.
            if(!wu.CurrentWarehouse)
            {
                DataAccessEx.ChangeCurrentWarehouse(wu.Id);
            }
			Intent i = new Intent (this, typeof(LoadingForMain));
			ActivityState.RemoveStatesUntilGetType (typeof(LoginActivity).FullName);
			// The SwitchWarehouse extra marks this launch of LoadingForMain as a warehouse switch.
			i.AddFlags (ActivityFlags.ClearTop);
			i.PutExtra ("SwitchWarehouse", 1);
			this.StartActivity (i);
			Finish ();
			return;
		}

        class ListAdapter : BaseAdapter
        {
            SwitchWarehouseActivity activity;
            List<WarehouseAssignedToUser> list;
            public ListAdapter(SwitchWarehouseActivity context, List<WarehouseAssignedToUser> list)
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
                return list[position].Id;
            }

            public override View GetView(int position, View convertView, ViewGroup parent)
            {
                // The click handler is attached only when a row is first inflated, because
                // recycled views already carry it; Tag is reset on every call so the handler reads
                // the row's current item.
                bool create = convertView == null;
                var view = convertView ?? activity.LayoutInflater.Inflate(Resource.Layout.SwitchWarehouseRow, parent, false);

                var item = list[position];
                var radio = view.FindViewById<RadioButton>(Resource.Id.textView1);
                radio.Text = item.Name;
                radio.Checked = item.Selected;
                radio.Tag = item;
                if (create)
                {
                    radio.Click += View_Click;
                } 

                return view;
            }

            void View_Click(object sender, EventArgs e)
            {
                RadioButton rb = sender as RadioButton;
                // The previous choice is cleared before the new one is marked, so only one row
                // shows checked once NotifyDataSetChanged redraws the list.
                activity.selected.Selected = false;
                WarehouseAssignedToUser wu  =rb.Tag as WarehouseAssignedToUser;
                wu.Selected = rb.Checked;
                activity.selected = wu;
				NotifyDataSetChanged ();
            }
        }
    }
}
