/*
 * Shows a paged list of products, optionally limited to one category, and opens a product when it
 * is tapped or scanned. The category id comes from the intent extra, or from this activity's saved
 * ActivityState when the extra is missing. OnResume writes the id back so a later OnCreate can
 * restore it. RefreshButton loads the current page into products and count, and Refresh binds that
 * page to a new ListAdapter. Tapping or scanning a product fetches its per-site on-hand data on a
 * worker thread, then starts NewEditProductActivity. A long press opens ProductDetailsActivity
 * instead.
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
using BelnoLix.Activities;
using DrameTia;

namespace BelnoLix
{
	[Activity(Label = "Products", MainLauncher = false, LaunchMode = LaunchMode.SingleTop, ConfigurationChanges = ConfigChanges.Locale | ConfigChanges.Orientation | ConfigChanges.ScreenSize, ScreenOrientation = ScreenOrientation.Portrait, Exported = true)]
	public class NewProductsActivity : PagingActivity
	{
		List<ProductEx> products;
		/// <summary>
		/// Positive values filter the list by category; -1 means no category filter.
		/// </summary>
		int categoryId = -1;

		protected override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);

			SetContentView(Resource.Layout.ProductListPaging);

			RequestedOrientation = ScreenOrientation.Portrait;
			InitializeActivity();

			searchByButton.Visibility = ViewStates.Invisible;

			// GetIntExtra returns 0 when the extra is absent, and only then is saved state
			// consulted. For example, a saved value "7" gives categoryId 7, and no saved value
			// gives -1.
			categoryId = Intent.GetIntExtra(IntentString.CatIdIntent, 0);
			if (categoryId == 0)
			{
				var state = ActivityState.GetState(GetType().FullName);
				if (state != null && state.State.ContainsKey(IntentString.CatIdIntent))
					categoryId = Convert.ToInt32(state.State[IntentString.CatIdIntent]);
				else
					categoryId = -1;
			}

			// Only positive ids are looked up; otherwise the title keeps the activity label.
			var category = categoryId > 0 ? CategoryEx.Find(categoryId) : null;
			if (category != null)
				Title = category.Name;

			RefreshButton();

			Intent.Dispose();
		}

		protected override void RefreshButton(Action action = null)
		{
			if (categoryId > 0)
			{
				// With a category, every product matching the search is loaded and filtered in
				// memory, then paged here. For example, index 2 with qtyToShow 20 skips 40 and
				// takes 20, while count is the filtered total.
				var all = DatabaseEx.GetProducts(0, int.MaxValue, searchCriteria).Where(x => x.CategoryId == categoryId).ToList();
				count = all.Count;
				products = all.Skip(index * qtyToShow).Take(qtyToShow).ToList();
			}
			else
			{
				// Without a category, paging and counting are left to the database calls.
				products = DatabaseEx.GetProducts(index, qtyToShow, searchCriteria);
				count = DatabaseEx.GetProductCount(searchCriteria);
			}

			Refresh();
		}

		protected override void Refresh()
		{
			// A fresh adapter is built over the current page each time.
			listView.Adapter = new ListAdapter(this, products);

			base.Refresh();
		}

		protected override void OnResume()
		{
			base.OnResume();

			// When loguedOut is set, the category is not saved.
			if (loguedOut)
				return;

			try
			{
				var state = ActivityState.GetState(GetType().FullName);
				if (state == null)
				{
					state = new ActivityState();
					state.ActivityType = GetType().FullName;
					ActivityState.AddState(state);
				}
				// The id is stored as text and parsed back with Convert.ToInt32 in OnCreate; this
				// overwrites the most recent state entry of this type.
				state.State[IntentString.CatIdIntent] = categoryId.ToString();
			}
			catch (Exception ex)
			{
				Logger.CreateLog(ex);
			}
		}

		void GoToProduct(ProductEx product)
		{
			// The dialog is shown on the UI thread and dismissed there on both the success and
			// error paths.
			var progressDialog = ProgressDialog.Show(this, "", "Loading", true);

			ThreadPool.QueueUserWorkItem(state =>
			{
				string result = "";
				string error = null;
				try
				{
					// The returned string is passed unchanged to the edit activity as the Result
					// extra.
					result = DataAccessEx.GetProductOHPerSite(product.Id);
				}
				catch (Exception ex)
				{
					Logger.CreateLog(ex);
					error = ex.Message;
				}

				RunOnUiThread(() =>
				{
					progressDialog.Dismiss();

					if (error != null)
					{
						// On failure only the error is shown; no navigation happens.
						this.DisplayDialog(GetString(Resource.String.error), error);
						return;
					}

					Intent intent = new Intent(this, typeof(NewEditProductActivity));
					intent.PutExtra(IntentString.ProdIdIntent, product.Id);
					intent.PutExtra(IntentString.Result, result ?? "");
					StartActivity(intent);
				});
			});
		}

		public override void OnDecodeData(object sender, EventArgs e)
		{
			// Scanner callbacks are moved onto the UI thread; sender carries the decoded text.
			RunOnUiThread(() =>
			{
				Logger.CreateLog("NewProductsActivity OnDecodeData");
				try
				{
					// The scanner is marked busy before lookup; because the catch swallows errors,
					// ReleaseScanner below runs whether the lookup succeeds or fails.
					SetScannerWorking();

					string data = (string)sender;

					// A scan that matches no product does nothing.
					ProductEx product = this.FindScannedProductEx(data);
					if (product != null)
						GoToProduct(product);
				}
				catch (Exception ex)
				{
					ActivityExtensionMethods.ManageException(ex);
				}
				ReleaseScanner();
			});
		}

		public override bool OnKeyDown([GeneratedEnum] Keycode keyCode, KeyEvent e)
		{
			// Back trims ActivityState down to the last categories entry and returns there with
			// ClearTop. The method returns true for every key, so other keys are consumed too.
			if (keyCode == Keycode.Back)
			{
				var type = typeof(NewCategoriesActivity);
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

			GC.Collect();
		}

		class ListAdapter : BaseAdapter
		{
			NewProductsActivity activity;
			List<ProductEx> products;

			public ListAdapter(NewProductsActivity context, List<ProductEx> products)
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
				// Row ids are product ids, not positions.
				return products[position].Id;
			}

			public override View GetView(int position, View convertView, ViewGroup parent)
			{
				// Click handlers are attached only to newly inflated rows, so recycled rows don't
				// collect duplicate handlers. The Tag is rewritten on every bind, so the handler
				// always reads the current product.
				bool newView = convertView == null;
				View view = convertView ?? activity.LayoutInflater.Inflate(Resource.Layout.ProductListItem, parent, false);

				var product = products[position];

				var name = view.FindViewById<TextView>(Resource.Id.nameTextView);
				name.Text = product.Name;

				view.Tag = product.Id;

				if (newView)
				{
					view.Click += View_Click;
					view.LongClick += View_LongClick;
				}

				return view;
			}

			void View_Click(object sender, EventArgs e)
			{
				int id = (int)(sender as View).Tag;
				// The product is fetched again by id rather than taken from the list; a null
				// result means no navigation.
				var product = ProductEx.Find(id);
				if (product != null)
					activity.GoToProduct(product);
			}

			void View_LongClick(object sender, View.LongClickEventArgs e)
			{
				// A long press opens details directly, without the on-hand fetch that a tap does.
				int id = (int)(sender as View).Tag;

				Intent intent = new Intent(activity, typeof(ProductDetailsActivity));
				intent.PutExtra(IntentString.ProdIdIntent, id);
				activity.StartActivity(intent);
			}
		}
	}
}
