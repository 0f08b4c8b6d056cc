/*
 * Lists products in a paged list and opens the label-printing screen for the tapped product.
 * OnCreate builds the inherited paging UI and calls RefreshButton. RefreshButton loads a page of
 * products from DatabaseEx into the products field, then calls Refresh to bind a new ListAdapter
 * to that list. Tapping a row passes that row's product Id to NewPrintLabelActivity, and the Back
 * key returns to NewMainActivity with ClearTop.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using BelnoLix.Activities;
using DrameTia;

namespace BelnoLix
{
    [
		Activity(Label = "Product List", ConfigurationChanges = global::Android.Content.PM.ConfigChanges.Locale | global::Android.Content.PM.ConfigChanges.Orientation | global::Android.Content.PM.ConfigChanges.ScreenSize, MainLauncher = false, LaunchMode = LaunchMode.SingleTop, ScreenOrientation = ScreenOrientation.Portrait, Exported=true)]
	[IntentFilter(new[] { "elmetro.StartPrintLabel" }, Categories = new[] { Intent.CategoryDefault })]
    public class StartPrintLabelActivity : PagingActivity
    {
        List<ProductEx> products;

        // Binds the products list to rows and stores each product's Id in its row's Tag, so one
        // shared click handler can tell which product was tapped.
        class ListAdapter : BaseAdapter
        {
            StartPrintLabelActivity activity;
            List<ProductEx> products;

            public ListAdapter(StartPrintLabelActivity context, List<ProductEx> products)
                : base()
            {
                activity = context;
                this.products = products;
            }

            public override int Count
            {
                get { return products.Count; }
            }

            public override Java.Lang.Object GetItem(int position)
            {
                return products[position];
            }

            public override long GetItemId(int position)
            {
                return products[position].Id;
            }

            /// <summary>
            /// Click handlers are attached only to newly inflated rows, and recycled rows keep the
            /// handler they already have. Because the Tag is rewritten on every call, the handler
            /// reads the Id of the product the row currently shows.
            /// </summary>
            public override View GetView(int position, View convertView, ViewGroup parent)
            {
                bool check = convertView == null;

                View view = convertView ?? activity.LayoutInflater.Inflate(Resource.Layout.PrintLabelRow, parent, false);

                ProductEx product = products[position];
                TextView txt = view.FindViewById<TextView>(Resource.Id.productNameTV);

                txt.Text = product.Name;

                view.Tag = product.Id;
                if (check)
                {
                    view.Click += View_Click;
                }

                return view;
            }

            private void View_Click(object sender, EventArgs e)
            {
                var view = sender as View;
                int id = (int)view.Tag;

                var intent = new Android.Content.Intent(activity, typeof(NewPrintLabelActivity));
                intent.PutExtra("ProdIdIntent", id);
                activity.StartActivity(intent);
            }
        }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            SetContentView(Resource.Layout.StartPrintLabel);

            RequestedOrientation = ScreenOrientation.Portrait;
            
            InitializeActivity();

            // Invisible hides the search-by control but it still takes its space in the layout.
            searchByButton.Visibility = Android.Views.ViewStates.Invisible;
            RefreshButton();

            Intent.Dispose();
        }

        protected override void RefreshButton(Action action = null)
        {
            // Requests 20 products at the inherited index, filtered by the inherited search
            // criteria. The total count is taken with an empty filter.
            products = DatabaseEx.GetProducts(index, 20, searchCriteria);

            count = DatabaseEx.GetProductCount("");

            Refresh();
        }

        protected override void Refresh()
        {
            listView.Adapter = new ListAdapter(this, products);

            base.Refresh();
        }

        // Every key press is reported as handled. Keys other than Back do nothing, and Back opens
        // NewMainActivity with ClearTop instead of finishing this activity normally.
        public override bool OnKeyDown([GeneratedEnum] Keycode keyCode, KeyEvent e)
        {
            if (keyCode != Keycode.Back)
                return true;

            System.Type type = typeof(NewMainActivity);
            Intent intent = new Intent(this, type);
            intent.AddFlags(ActivityFlags.ClearTop);
            StartActivity(intent);

            return true;
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            System.GC.Collect();
        }
    }
}
