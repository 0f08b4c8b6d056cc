/*
 * Shows a searchable list of product categories with an "All Products" entry at the top, and opens
 * the products screen for whichever row is tapped. OnCreate builds the list and hooks up the
 * search box. Each search keystroke swaps in a new adapter over the matching categories. OnResume
 * records this activity in ActivityState, and the Back key returns to the main screen.
 */
using System;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Android.OS;
using System.Collections.Generic;
using Android.Graphics;
using System.Linq;

using DrameTia;

namespace BelnoLix
{
	[Activity (Label = "Categories", MainLauncher=false, LaunchMode=LaunchMode.SingleInstance, ConfigurationChanges= Android.Content.PM.ConfigChanges.KeyboardHidden | Android.Content.PM.ConfigChanges.Orientation, ScreenOrientation=Android.Content.PM.ScreenOrientation.Portrait, Exported = true)]
	[IntentFilter(new[] {"elmetro.NewCategoriesActivity"}, Categories = new[] {"android.intent.category.DEFAULT"})]
    public class NewCategoriesActivity : ElmetroActivityEx
    {
        private ListView list;
        private SearchView searchView;
        protected string poId;
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            SetContentView(Resource.Layout.NewCategsLayout);
            RequestedOrientation = Android.Content.PM.ScreenOrientation.Portrait;

            // The extra is read here because the incoming Intent is disposed at the end of
            // OnCreate.
            poId = Intent.GetStringExtra("PoIdIntent");

            categories = CategoryEx.Categories;
            // The -1 id marks the "All Products" row, and that id is what a tap on it passes on.
            // It sits at index 0, so it heads both the full list and any filtered list whose text
            // matches it.
            categories.Insert(0, new CategoryEx ()
                {
                    Name = "All Products",
                    Id = -1
                });

            list = FindViewById<ListView>(Resource.Id.listView);
            list.Adapter = new ListAdapter(this, categories);

            searchView = FindViewById<SearchView>(Resource.Id.newbarcode);
            searchView.SetIconifiedByDefault(true);
            searchView.SetQueryHint("Search Category");
            searchView.QueryTextChange += SearchBar_QueryTextChange;

            Intent.Dispose();
        }
        List<CategoryEx> categories;
        private void SearchBar_QueryTextChange(object sender, SearchView.QueryTextChangeEventArgs e)
        {
            // Matching is a case-insensitive substring test against the full list. Empty text
            // matches every name, so clearing the box shows all rows again. For example, "ALL"
            // keeps "All Products" and any name containing "all".
            list.Adapter = new ListAdapter(this, categories.Where(x => x.Name.ToLowerInvariant().Contains(e.NewText.ToLowerInvariant())).ToList());
        }
        
        
        public override bool OnKeyDown(Keycode keyCode, KeyEvent e)
        {
            // Back trims ActivityState down to the main activity's entry and uses ClearTop so that
            // screen is reused. Every key, Back or not, reports true, so it is treated as handled
            // here.
            if (keyCode == Keycode.Back)
            {
                var type = typeof(NewMainActivity);
                Intent intent = new Intent(this, type);
                ActivityState.RemoveStatesUntilGetType(type.FullName);
                intent.AddFlags(ActivityFlags.ClearTop);
                StartActivity(intent);
            }
            return true;
        }
        
        protected override void OnDestroy()
        {
            base.OnDestroy();
            if (list != null)
                list.Dispose();
            list = null;

            if (searchView != null)
                searchView.Dispose();
            searchView = null;

            System.GC.Collect();
        }
        
        protected override void OnResume()
        {
            base.OnResume();
            // A logged-out session skips both the state registration and LoadNextActivity.
            if (loguedOut)
                return;
            
            try 
            {
                var activityState = ActivityState.GetState (GetType ().FullName);
                // A state is added only when none exists for this type, so resuming several times
                // keeps a single entry.
                if (activityState == null) 
                {
                    activityState = new ActivityState ();
                    activityState.ActivityType = GetType ().FullName;
                    ActivityState.AddState (activityState);
                }
            } catch (System.Exception ex) 
            {
                // A failure is only logged, and LoadNextActivity still runs.
                Logger.CreateLog (ex);
            }
            
            LoadNextActivity();
        }
        

        private class ListAdapter : BaseAdapter
        {

            NewCategoriesActivity activity;
            List<CategoryEx> categories;

            public ListAdapter(NewCategoriesActivity context, List<CategoryEx> categories)
            {
                activity = context;
                this.categories = categories;
            }

            public override int Count
            {
                get { return categories.Count; }
            }

            public override Java.Lang.Object GetItem(int position)
            {
                return categories[position];
            }

            public override long GetItemId(int position)
            {
                return categories[position].Id;
            }

            public override Android.Views.View GetView(int position, Android.Views.View convertView, Android.Views.ViewGroup parent)
            {
                // Remembered before the null-coalesce below, because convertView alone can no
                // longer tell whether the view was just inflated.
                var newView = convertView == null;
                var view = convertView ?? activity.LayoutInflater.Inflate(Resource.Layout.CategoryListItemLayout, parent, false);

                var category = categories[position];

                var name = view.FindViewById<TextView>(Resource.Id.text_view);
                name.Text = category.Name;
				// Both tags are rewritten on every bind, so a recycled row clicks through to its
				// current category. For example, a row reused from id 3 for id 7 opens category 7.
				view.Tag = category.Id;
                name.Tag = category.Id;

                if (newView)
                {
                    // The click handler is attached only when the view is inflated, so recycled
                    // rows never collect duplicate handlers.
                    view.Click += View_Click;
                }
                
                return view;
            }
            
            void View_Click (object sender, EventArgs e)
            {
				// Reads the id from the row's tag rather than its position, which is why GetView
				// refreshes the tag.
				int id = (int)(sender as View).Tag;

                Intent intent = new Intent(activity, typeof(NewProductsActivity));

				intent.PutExtra("CatIdIntent", id);
                activity.StartActivity(intent);
            }
        }
    }
}
