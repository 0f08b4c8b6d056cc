/*
 * Shows one product's editable fields (weight, UPC, SKU, pallet capacity) next to its on-hand
 * inventory grouped by site, and saves edits on a background thread through DataAccessEx. OnCreate
 * reads the product id and a pipe-delimited inventory string from the Intent, falling back to the
 * saved ActivityState when either is missing. LoadListOfInventories then parses that string into
 * per-site lists, which InventoryAdapter renders with a nested ListAdapter2 inside each site row.
 * The selected unit of measure (currentUoM) is shared by both adapters, and choosing another unit
 * rebuilds the list so quantities are re-divided by its conversion factor. Scanned codes go to
 * whichever of UPC or SKU has focus, and Back uses Changed to decide whether to ask before
 * returning to NewProductsActivity.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using DrameTia;

namespace BelnoLix
{
	[IntentFilter(new string[] { "elmetro.NewEditProduct" }, Categories = new string[] { "android.intent.category.DEFAULT" })]
	public class NewEditProductActivity : ElmetroScanActivityEx
	{
		Button save;
		ImageView image;
		Button changeImage;
		TextView productName;
		TextView productCategory;
		EditText weight;
		EditText upc;
		EditText sku;
		TextView ohMainSite;
		NonScrollListView inventoryList;
		string inventoryResult = "";
		int productId;
		ProductEx product;
		EditText palletCapacity;
		Button uomFamily;
		UnitOfMeasure currentUoM;
		Button setEditable;

		// Empty weight or pallet text counts as 0, so a product with PalletSize 0 and an empty
		// field is unchanged. Non-numeric text makes the Convert calls throw. With no product
		// loaded this is always false.
		public bool Changed
		{
			get
			{
				double _weight = string.IsNullOrEmpty(weight.Text) ? 0 : Convert.ToDouble(weight.Text);
				int _palletCapacity = string.IsNullOrEmpty(palletCapacity.Text) ? 0 : Convert.ToInt32(palletCapacity.Text);

				return product != null && (product.AverageWeight != _weight || product.UPC != upc.Text || product.SKU != sku.Text || product.PalletSize != _palletCapacity);
			}
		}

		// One lot row within a site, with its quantity already expressed in the current unit. It
		// derives from Java.Lang.Object so ListAdapter2.GetItem can return it.
		private class T : Java.Lang.Object
		{
			public string Lot { get; set; }
			public DateTime Expiration { get; set; }
			public double OH { get; set; }
		}

		// Renders one row per site and holds one ListAdapter2 per site, built in the order of
		// items.Values. That keeps adapters[position] paired with items.ElementAt(position) as
		// long as the dictionary is not modified afterwards.
		class InventoryAdapter : BaseAdapter
		{
			NewEditProductActivity activity;
			Dictionary<SiteEx, List<T>> items;
			List<ListAdapter2> adapters = new List<ListAdapter2>();

			public InventoryAdapter(NewEditProductActivity context, Dictionary<SiteEx, List<T>> items)
			{
				activity = context;
				this.items = items;

				foreach (var list in items.Values)
				{
					adapters.Add(new ListAdapter2(activity, list));
				}
			}

			public override int Count
			{
				get
				{
					return items.Count;
				}
			}

			public override Java.Lang.Object GetItem(int position)
			{
				return items.ElementAt(position).Key;
			}

			public override long GetItemId(int position)
			{
				return position;
			}

			public override View GetView(int position, View convertView, ViewGroup parent)
			{
				bool newView = convertView == null;
				View view = convertView;
				if (newView)
				{
					view = activity.LayoutInflater.Inflate(Resource.Layout.newitemlistviewitem, parent, false);
				}

				var kv = items.ElementAt(position);

				var s = kv.Key;

				var site = view.FindViewById<TextView>(Resource.Id.siteTextView);
				site.Text = s.Name;

				NonScrollListView inventoryList = view.FindViewById<NonScrollListView>(Resource.Id.siteInventoryList);
				// The nested adapter is reassigned on every bind, including recycled rows, so a
				// reused view never shows another site's lots.
				inventoryList.Adapter = adapters[position];

				// A non-empty Color is parsed as a decimal integer and used as a packed ARGB
				// value. The else branch resets recycled rows to white.
				if (!string.IsNullOrEmpty(s.Color))
				{
					site.SetBackgroundColor(new Android.Graphics.Color(Convert.ToInt32(s.Color)));
				}
				else
				{
					site.SetBackgroundColor(Android.Graphics.Color.White);
				}

				return view;
			}
		}

		class ListAdapter2 : BaseAdapter
		{
			NewEditProductActivity activity;
			List<T> inventories;

			public ListAdapter2(NewEditProductActivity context, List<T> inventories)
			{
				activity = context;
				this.inventories = inventories;
			}

			public override int Count
			{
				get
				{
					return inventories.Count;
				}
			}

			public override Java.Lang.Object GetItem(int position)
			{
				return inventories[position];
			}

			public override long GetItemId(int position)
			{
				return position;
			}

			public override View GetView(int position, View convertView, ViewGroup parent)
			{
				bool newView = convertView == null;
				View view = convertView;
				if (newView)
				{
					view = activity.LayoutInflater.Inflate(Resource.Layout.newitemlistviewitem2, parent, false);
				}

				var inv = inventories[position];

				TextView oh = view.FindViewById<TextView>(Resource.Id.siteTextView);
				TextView lot = view.FindViewById<TextView>(Resource.Id.lotTextView);
				TextView expDate = view.FindViewById<TextView>(Resource.Id.expTextView);

				// The unit name is read from the activity at bind time, while the quantity was
				// already converted when the list was built.
				oh.Text = "OH: " + inv.OH.ToString() + " " + (activity.currentUoM != null ? activity.currentUoM.Name : "");
				lot.Text = "Lot: " + inv.Lot;
				expDate.Text = "Exp: " + inv.Expiration.ToShortDateString();
				expDate.Visibility = ViewStates.Gone;

				return view;
			}
		}

		#region Activity methods

		protected override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);

			InitializeActivity();

			// A zero id means the Intent had no extra, for example after the activity is
			// recreated, so the id saved by OnResume is used instead.
			productId = Intent.GetIntExtra("ProdIdIntent", 0);
			if (productId == 0)
			{
				var state = ActivityState.GetState(this.GetType().FullName);
				if (state != null && state.State.ContainsKey("ProdIdIntent"))
				{
					productId = Convert.ToInt32(state.State["ProdIdIntent"]);
				}
			}

			// The inventory string is recovered the same way, so it can be reparsed whenever the
			// unit changes.
			inventoryResult = Intent.GetStringExtra("Result");
			if (string.IsNullOrEmpty(inventoryResult))
			{
				var state = ActivityState.GetState(this.GetType().FullName);
				if (state != null && state.State.ContainsKey("Result"))
				{
					inventoryResult = state.State["Result"].ToString();
				}
			}

			product = ProductEx.Find(productId);
			// For an unknown product the method stops before filling any field or building the
			// inventory list.
			if (product == null)
			{
				return;
			}

			// Starting from the base unit shows quantities unconverted. If no unit is marked as
			// base, currentUoM stays null and the quantities stay raw.
			currentUoM = product.UoMFamily.FirstOrDefault(x => x.IsBase);

			productName.Text = product.Name;

			if (!string.IsNullOrEmpty(product.Image) && File.Exists(product.Image))
			{
				Android.Net.Uri uri = Android.Net.Uri.FromFile(new Java.IO.File(product.Image));
				image.SetImageURI(uri);
			}
			else
			{
				image.SetImageResource(Resource.Drawable.product);
			}

			productCategory.Text = "Category: " + (product.Category != null ? product.Category.Name : "");
			// A weight of 0 or less shows as an empty field, which Changed reads back as 0.
			weight.Text = product.AverageWeight > 0 ? product.AverageWeight.ToString() : "";
			upc.Text = product.UPC;
			sku.Text = product.SKU;
			palletCapacity.Text = product.PalletSize.ToString();
			uomFamily.Text = currentUoM != null ? currentUoM.Name : "";

			// The unit picker only makes sense when the family has more than one unit.
			uomFamily.Enabled = product.UoMFamily.Count > 1;

			Intent.Dispose();

			LoadListOfInventories();
		}

		private void LoadListOfInventories()
		{
			// Each '|'-separated entry is expected to be "siteId:lot:expirationTicks:quantity".
			// Empty entries, such as one left by a trailing '|', are skipped.
			string[] resultList = inventoryResult.Split('|');

			Dictionary<SiteEx, List<T>> inventories = new Dictionary<SiteEx, List<T>>();

			foreach (string s in resultList)
			{
				if (string.IsNullOrEmpty(s))
				{
					continue;
				}

				// An entry with fewer than four ':' parts throws on the index accesses below.
				string[] parts = s.Split(':');

				// Entries are grouped under one site only if SiteEx.Find returns keys that compare
				// equal for the same id.
				var site = SiteEx.Find(Convert.ToInt32(parts[0]));

				if (site == null)
				{
					continue;
				}

				double oh = Convert.ToDouble(parts[3]);

				// Zero quantities are dropped, so a site whose lots are all zero gets no row.
				if (oh == 0)
				{
					continue;
				}

				// Non-base units divide the raw quantity by their conversion factor. For example,
				// 24 with a unit whose Conversion is 12 shows as 2.
				if (currentUoM != null && !currentUoM.IsBase)
				{
					oh = oh / currentUoM.Conversion;
				}

				if (!inventories.ContainsKey(site))
				{
					inventories.Add(site, new List<T>());
				}

				// The expiration is rebuilt from a tick count with DateTime(long).
				inventories[site].Add(new T() { OH = oh, Lot = parts[1], Expiration = new DateTime(Convert.ToInt64(parts[2])) });
			}

			inventoryList.Adapter = new InventoryAdapter(this, inventories);
		}

		void InitializeActivity()
		{
			SetContentView(Resource.Layout.NewlyCreatedProductLayout);
			RequestedOrientation = ScreenOrientation.Portrait;

			save = FindViewById<Button>(Resource.Id.save);
			image = FindViewById<ImageView>(Resource.Id.imageProduct);
			productCategory = FindViewById<TextView>(Resource.Id.productCategory);
			changeImage = FindViewById<Button>(Resource.Id.changeImage);
			productName = FindViewById<TextView>(Resource.Id.productName);
			weight = FindViewById<EditText>(Resource.Id.editWeight);
			upc = FindViewById<EditText>(Resource.Id.editUpc);
			sku = FindViewById<EditText>(Resource.Id.editSku);
			ohMainSite = FindViewById<TextView>(Resource.Id.ohmain);
			inventoryList = FindViewById<NonScrollListView>(Resource.Id.inventoryList);
			palletCapacity = FindViewById<EditText>(Resource.Id.editPalletCapacity);
			uomFamily = FindViewById<Button>(Resource.Id.uomFamilySpinner);
			setEditable = FindViewById<Button>(Resource.Id.setEditable);

			// The edit toggle is hidden.
			setEditable.Visibility = ViewStates.Invisible;

			// Tapping the image opens NewProductImageActivity only when the product has an image
			// path.
			image.Click += Image_Click;

			// Select-all on focus makes typing replace the current value instead of appending to
			// it.
			weight.SetSelectAllOnFocus(true);
			upc.SetSelectAllOnFocus(true);
			sku.SetSelectAllOnFocus(true);
			palletCapacity.SetSelectAllOnFocus(true);

			save.Click += Save_Click;
			uomFamily.Click += UomFamily_Click;
		}

		void SetEditable_Click(object sender, EventArgs e)
		{
			weight.Enabled = palletCapacity.Enabled = upc.Enabled = sku.Enabled = true;
			upc.SetSelectAllOnFocus(true);

			upc.RequestFocus();
		}

		void UomFamily_Click(object sender, EventArgs e)
		{
			AlertDialog.Builder builder = new AlertDialog.Builder(this);
			builder.SetTitle(GetString(Resource.String.choose));

			// The names are projected in UoMFamily order, so the tapped index maps straight back
			// to UoMFamily.
			builder.SetItems(product.UoMFamily.Select(x => x.Name).ToArray(), (s1, e1) =>
			{
				if (e1.Which != -1)
				{
					currentUoM = product.UoMFamily[e1.Which];
					uomFamily.Text = currentUoM.Name;

					// The list is rebuilt from the saved raw string, so quantities are converted
					// from raw values rather than from the previously shown ones.
					LoadListOfInventories();
				}
			});

			// The dialog cannot be dismissed without choosing a unit.
			builder.SetCancelable(false);

			var alert = builder.Create();
			alert.Show();
		}

		#endregion

		void Save_Click(object sender, EventArgs e)
		{
			// Both numbers are parsed on the UI thread before the progress dialog appears. A parse
			// failure therefore throws here, and nothing is queued.
			double _weight = string.IsNullOrEmpty(weight.Text) ? 0 : Convert.ToDouble(weight.Text);
			int _palletCapacity = string.IsNullOrEmpty(palletCapacity.Text) ? 0 : Convert.ToInt32(palletCapacity.Text);
			var progressDialog = ProgressDialog.Show(this, "", "Loading", true);

			// The update runs on the thread pool. The finally block always returns to the UI
			// thread, so the dialog is dismissed on both success and error.
			ThreadPool.QueueUserWorkItem(state =>
			{
				bool error = false;
				try
				{
					DataAccessEx.UpdateProductFields(product, _weight, upc.Text,
						sku.Text, _palletCapacity);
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
						progressDialog.Dismiss();

						if (error)
						{
							this.DisplayDialog(GetString(Resource.String.error), "Error updating product fields");
							return;
						}

						// Only a successful save leaves the screen.
						GoBack();
					});
				}
			});
		}

		void Image_Click(object sender, EventArgs e)
		{
			if (string.IsNullOrEmpty(product.Image))
				return;

			Intent intent = new Intent(this, typeof(NewProductImageActivity));
			intent.PutExtra("ProdIdIntent", productId);
			StartActivity(intent);
		}

		public override bool OnKeyDown([GeneratedEnum] Keycode keyCode, KeyEvent e)
		{
			if (keyCode == Keycode.Back)
			{
				// Save runs Save_Click, which navigates back only if the update succeeds. Discard
				// goes back without saving.
				if (Changed)
				{
					this.DisplayDialog(GetString(Resource.String.atention), "You have some changes that need to be saved. Do you want to save or discard those changes?", false, "Save", "Discard",
					(a, b) =>
					{
						Save_Click(null, null);
					},
					(a, b) =>
					{
						GoBack();
					});

					return true;
				}

				GoBack();
			}

			// Returning true for every key stops all keys, not only Back, from reaching the base
			// handling.
			return true;
		}

		void GoBack()
		{
			var actType = typeof(NewProductsActivity);

			Intent intent = new Intent(this, actType);

			// Saved states are cleared down to the product list. ClearTop then brings an existing
			// NewProductsActivity forward and finishes the activities above it.
			ActivityState.RemoveStatesUntilGetType(actType.FullName);

			intent.AddFlags(ActivityFlags.ClearTop);
			StartActivity(intent);
		}

		#region Activity methods

		protected override void OnResume()
		{
			base.OnResume();

			if (loguedOut)
				return;

			try
			{
				ActivityState state = ActivityState.GetState(this.GetType().FullName);

				// State is written only when none exists yet, so the first id and result string
				// are kept. OnCreate reads them back when the Intent lacks them.
				if (state == null)
				{
					state = new ActivityState();
					state.ActivityType = this.GetType().FullName;
					state.State["ProdIdIntent"] = productId.ToString();
					state.State["Result"] = inventoryResult;

					ActivityState.AddState(state);
				}
			}
			catch (Exception ex)
			{
				Logger.CreateLog(ex);
			}
		}
		#endregion

		public override void OnDecodeData(object sender, EventArgs e)
		{

			// The scanned text arrives as sender, and all view access happens on the UI thread.
			RunOnUiThread(() =>
			{
				Logger.CreateLog("NewItemReceiptActivity OnDecodeData");


				try
				{
					// The scanner is marked busy until ReleaseScanner is called. Paths that open a
					// dialog return early and release the scanner in the dialog callbacks, so it
					// stays busy until the user answers.
					SetScannerWorking();

					string data = (string)sender;
				 
					if (upc.HasFocus)
					{
						if (string.IsNullOrEmpty(upc.Text))
						{
							upc.Text = data;
						}
						else
						{
							this.DisplayDialog(GetString(Resource.String.atention), "The product UPC already has a value. Do you want to add a new UPC or override it?", false, "Add", "Override",
							(a, b) =>
							{
								// Add keeps the existing codes and appends the new one with a
								// comma separator.
								upc.Text += "," + data;
								ReleaseScanner();
							},
							(a, b) =>
							{
								upc.Text = data;
								ReleaseScanner();
							});
							return;
						}
					}
					else if (sku.HasFocus)
					{
						if (string.IsNullOrEmpty(sku.Text))
						{
							sku.Text = data;
						}
						else
						{
							this.DisplayDialog(GetString(Resource.String.atention), "The product SKU already has a value. Do you want to add a new SKU or override it?", false, "Add", "Override",
							(a, b) =>
							{
								sku.Text += "," + data;
								ReleaseScanner();
							},
							(a, b) =>
							{
								sku.Text = data;
								ReleaseScanner();
							});
							return;
						}
					}
					else
					{
						// When neither UPC nor SKU has focus, the scan is not stored anywhere.
						this.DisplayDialog(GetString(Resource.String.notification), "Please select the UPC or SKU to enter a value", GetString(Resource.String.ok),
							(a, b) =>
							{
								ReleaseScanner();
							});
						return;
					}

					ReleaseScanner();
				}
				catch (Exception ex)
				{
					ActivityExtensionMethods.ManageException(ex);
				}
			});
		}

		protected override void OnDestroy()
		{
			base.OnDestroy();

			if (save != null)
				save.Dispose();
			save = null;

			if (image != null)
				image.Dispose();
			image = null;

			if (changeImage != null)
				changeImage.Dispose();
			changeImage = null;

			if (productName != null)
				productName.Dispose();
			productName = null;

			if (productCategory != null)
				productCategory.Dispose();
			productCategory = null;

			if (weight != null)
				weight.Dispose();
			weight = null;

			if (upc != null)
				upc.Dispose();
			upc = null;

			if (sku != null)
				sku.Dispose();
			sku = null;

			if (ohMainSite != null)
				ohMainSite.Dispose();
			ohMainSite = null;

			if (inventoryList != null)
			{
				// The adapter is released together with the list that owns it.
				if (inventoryList.Adapter != null)
					inventoryList.Adapter.Dispose();

				inventoryList.Dispose();
			}
			inventoryList = null;

			if (palletCapacity != null)
				palletCapacity.Dispose();
			palletCapacity = null;

			if (setEditable != null)
				setEditable.Dispose();
			setEditable = null;

			// A collection is forced after all view references are dropped.
			GC.Collect();
		}
	}
}
