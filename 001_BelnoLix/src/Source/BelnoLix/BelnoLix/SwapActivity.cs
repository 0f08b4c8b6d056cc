/*
 * An Android screen that lets the user pick replacement inventory for one order line, covering the
 * part of its ordered quantity not yet picked. OnCreate resolves the order and line from intent
 * extras and works out the remaining quantity. RefreshButton then loads candidates on a worker
 * thread through RefreshData and binds them with ItemsAdapter. Tapping a row's quantity button
 * goes through QtyButtonClicked, which records the choice in ToSwap, and scans replace the search
 * text and reload. Save validates ToSwap, passes it to SwapSummaryActivity through a static field
 * with request code 456, and closes this screen with OK when the summary returns OK.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Database.Sqlite;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;
using DrameTia;
using Java.Lang;
using Xamarin.Essentials;
using Console = System.Console;
using Debug = System.Diagnostics.Debug;
using Exception = System.Exception;

namespace BelnoLix
{
	[Activity (Label = "Swap", MainLauncher = false, LaunchMode = Android.Content.PM.LaunchMode.SingleTop,
		ConfigurationChanges=Android.Content.PM.ConfigChanges.Locale | Android.Content.PM.ConfigChanges.Orientation | Android.Content.PM.ConfigChanges.ScreenSize, Exported = true,
		ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait)]
	[IntentFilter(new[] { "elmetro.SwapActivity" }, Categories = new[] { "android.intent.category.DEFAULT" })]
	public class SwapActivity : PickingPagingActivity
	{
		// Binds SwapItem rows to the AdvanceSwap layout. It keeps the list reference it was given,
		// so RefreshButton builds a new adapter whenever the list is replaced.
		protected class ItemsAdapter: BaseAdapter
		{
			protected SwapActivity activity;
			protected List<SwapItem> items;

			public ItemsAdapter(SwapActivity activity, List<SwapItem> items)
			{
				this.activity = activity;
				this.items = items;
			}

			public override int Count
			{
				get { return items.Count; }
			}

			public override Java.Lang.Object GetItem (int position)
			{
				return items [position];
			}

			public override long GetItemId (int position)
			{
				return position;
			}

			public override View GetView (int position, View convertView, ViewGroup parent)
			{
				var view = convertView;
				// The click handler is attached only to freshly inflated views, so a recycled view
				// never gets a second handler. Because the Tag is reset on every call, that one
				// handler always reads the row's current item.
				bool created = view == null;

				if (view == null)
					view = activity.LayoutInflater.Inflate (Resource.Layout.AdvanceSwap, parent, false);

				var item = items[position];

				var nameLbl = view.FindViewById<TextView> (Resource.Id.pickLayout_name);
				var qtyTV = view.FindViewById<TextView> (Resource.Id.originalQtyTV);
				var attributes = view.FindViewById<TextView> (Resource.Id.attributesTV);
				var qtyCaptionTV = view.FindViewById<TextView>(Resource.Id.qtyCaption);
				var qtyToTake = view.FindViewById<Button> (Resource.Id.qtyToTake);
				var customerName = view.FindViewById<TextView>(Resource.Id.customerNameTV);
				var shipdateTextView = view.FindViewById<TextView>(Resource.Id.shipdateTV);
				var orderNumtTextView = view.FindViewById<TextView>(Resource.Id.ordernumTV);
				var totalQtyTV = view.FindViewById<TextView>(Resource.Id.totalQty);

				nameLbl.Text = item.Inventory.Product.Name;
				qtyTV.Text = "Original Qty: " + item.Inventory.Qty;
				qtyCaptionTV.Text = "Qty To Swap";
				customerName.Text = item.CustomerName;

				shipdateTextView.Text = $"Ship Date: {item.ShipDate.ToShortDateString()}";
				orderNumtTextView.Text = $"Order #: {item.SalesOrderNumber}";

				customerName.Visibility = !string.IsNullOrEmpty(item.CustomerName) ? ViewStates.Visible : ViewStates.Gone;
				orderNumtTextView.Visibility = !string.IsNullOrEmpty(item.SalesOrderNumber) ? ViewStates.Visible : ViewStates.Gone;
				// MinValue and MaxValue both count as no ship date, and the label is hidden.
				shipdateTextView.Visibility = item.ShipDate != DateTime.MinValue && item.ShipDate != DateTime.MaxValue ? ViewStates.Visible : ViewStates.Gone;

				attributes.Text = item.Inventory.ParameterValueToString (false, false);
				qtyToTake.Text = item.QtyToTake.ToString ();

				// A blue background marks rows that already have a quantity chosen.
				if (item.QtyToTake > 0)
					qtyToTake.SetBackgroundResource (Resource.Drawable.edittext_blue);
				else
					qtyToTake.SetBackgroundResource (Resource.Drawable.edittext);


				qtyToTake.Tag = item as Java.Lang.Object;

				if (created)
					qtyToTake.Click += QtyButton_Click;

				return view;
			}

			void QtyButton_Click (object sender, EventArgs e)
			{
				// Returns the same SwapItem instance held in the list, so QtyButtonClicked edits
				// the row's item directly.
				var detail = (sender as View).Tag as Java.Lang.Object as SwapItem;
				activity.QtyButtonClicked(detail);
			}
		}

		// searchBy indexes this list, and the selected string is passed to GetSwapItems. Index 0
		// is assumed to be Product by the scan handlers, and "Inventory Parameter" is looked up by
		// its text.
		List<string> searchOptions = new List<string>() { "Product", "Inventory Parameter", "Customer" };

		int searchBy;
		List<SwapItem> list = new List<SwapItem>();
		// Selections build up here across refreshes and paging, and entries are matched by Id
		// rather than by reference.
		public List<SwapItem> ToSwap = new List<SwapItem>();

		TextView productName;
		TextView qtyTV;
		private Button saveButton;
		TextView parameters;

		ItemsAdapter adapter;

		OrderDetailMasterEx master;

		// Remaining quantity for the line, ordered minus picked. For example, 10 ordered and 4
		// picked gives 6.
		double qtyToSwap;

		protected override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate (savedInstanceState);
			InitializeActivity ();

			orderId = Intent.GetStringExtra ("OrderIdIntent");
			var masterId = Intent.GetStringExtra ("MasterDetId");

			order = OrderEx.Find (orderId);

			// If the order or the line cannot be resolved, the screen closes with Canceled before
			// any view is filled.
			if (order == null) {
				var dataIntent = new Intent ();
				SetResult (Result.Canceled, dataIntent);
				Finish ();
				return;
			}

			master = order.Details.FirstOrDefault(x => x.UniqueId == masterId);
			if (master == null)
			{
				var dataIntent = new Intent();
				SetResult(Result.Canceled, dataIntent);
				Finish();
				return;
			}

			qtyToSwap = master.OrderedQty - master.PickedQty;

			// Turns a value such as "Color=Red|Size=L" into one "Color: Red" line per parameter.
			parameters.Text = master.ParameterValueSt.Replace ('|', '\n').Replace ("=", ": ");

			FillPickingFields ();

			productName.Text = master.Product.Name;
			qtyTV.Text = "Qty: " + qtyToSwap;

			RefreshButton (null);
		}

		protected override void InitializeActivity()
		{
			// The layout must be set before the FindViewById calls below can find these views.
			SetContentView (Resource.Layout.AdvanceSwapList);
			this.RequestedOrientation = Android.Content.PM.ScreenOrientation.Portrait;
			base.InitializeActivity ();

			productName = FindViewById<TextView> (Resource.Id.productNameLbl);
			qtyTV = FindViewById<TextView> (Resource.Id.rightTV);
			parameters = FindViewById<TextView> (Resource.Id.attributesTV);

			saveButton = FindViewById<Button> (Resource.Id.saveBtn);
			saveButton.Click += SaveButton_Click;

			searchByButton.Click += SearchByButton_Click;
		}

		void SearchByButton_Click (object sender, EventArgs e)
		{
			AlertDialog.Builder alert = new AlertDialog.Builder (this);

			alert.SetTitle("Search By");

			// The choice is held in a local copy and applied only on OK, so Cancel leaves searchBy
			// unchanged. Data reloads only when a search is active.
			var local = searchBy;

			alert.SetSingleChoiceItems(searchOptions.ToArray(), searchBy,  (o, args) => { local = args.Which; });

			alert.SetCancelable (false);
			alert.SetPositiveButton (GetString(Resource.String.Ok_), (object s1, DialogClickEventArgs e1) =>
				{
					searchBy = local;
					if (!string.IsNullOrEmpty(searchCriteria))
						RefreshButton (null);
				});

			alert.SetNegativeButton (GetString(Resource.String.Cancel_), (object s1, DialogClickEventArgs e1) => {	});
			Dialog dialog = alert.Create ();
			dialog.Show ();
		}

		protected override void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data)
		{
			// 456 is the request code used by SaveButton_Click. When the summary succeeds, this
			// screen also closes with OK; any other result keeps it open.
			if (resultCode == Result.Ok && requestCode == 456)
			{
				var dataIntent = new Intent();
				SetResult(Result.Ok, dataIntent);
				Finish();
			}
		}

		void SaveButton_Click (object sender, EventArgs e)
		{
			// Zero-quantity entries are dropped first, so the checks below see only real
			// selections.
			ToSwap = ToSwap.Where (x => x.QtyToTake > 0).ToList ();

			if (!Config.PickMoreThanOrdered) {
				// For example, with qtyToSwap 6, selections of 4 and 3 total 7 and are rejected,
				// unless the config allows picking more than ordered.
				if (ToSwap.Sum (x => x.QtyToTake) > qtyToSwap) {
					this.DisplayDialog (GetString (Resource.String.GenericError), "You cannot swap more than " + qtyToSwap);
					return;
				}
			}

			if (ToSwap.Count == 0) {
				this.DisplayDialog (GetString (Resource.String.GenericError), "Please select at least one item to swap.");
				return;
			}

			// The static field is how the selections reach the summary screen, so it must be set
			// before that screen starts.
			SwapSummaryActivity.list = ToSwap;

			var intent = new Intent(this, typeof(SwapSummaryActivity));
			intent.PutExtra ("OrderIdIntent", order.UniqueId);
			intent.PutExtra ("MasterDetId", master.UniqueId);

			StartActivityForResult (intent, 456);
		}

		public override bool OnKeyDown([GeneratedEnum] Keycode keyCode, KeyEvent e)
		{
			// Back closes with Canceled. The method returns true for every key, so all other keys
			// are consumed as well.
			if (keyCode == Keycode.Back)
			{
				var dataIntent = new Intent();
				SetResult(Result.Canceled, dataIntent);
				Finish();
			}

			return true;
		}

		protected override void  RefreshButton(Action action = null)
		{
			pagesLayout.Visibility = ViewStates.Invisible;

			var dialog = ProgressDialog.Show (this, "", "Loading", true);

			// RefreshData runs on a pool thread, and view changes are sent back through
			// RunOnUiThread. On an exception the error is logged and shown, and the old adapter
			// stays in place.
			System.Threading.ThreadPool.QueueUserWorkItem (delegate {
				bool error = false;
				try {
					RefreshData ();
				} catch (Exception ex) {
					Logger.CreateLog(ex);
					error = true;
				}

				this.RunOnUiThread (() => {
					dialog.Dismiss ();

					if (error) {
						this.DisplayDialog (GetString (Resource.String.thereWasError), "Error getting the current inventory");
					} else {
						adapter = new ItemsAdapter(this, list);
						listView.Adapter = adapter;
						Refresh();
					}
				});
			});

		}

		protected virtual void RefreshData()
		{
			// The Soli values of every order detail are joined with commas. The last argument
			// tells the query whether this line already has picked quantity.
			var string_ids = string.Join(',',order.Details.Select(x => x.Soli));

			list = DataAccessEx.GetSwapItems (ref count, qtyToShow, index, searchCriteria, searchOptions[searchBy],
				master.Product.Id, qtyToSwap, string_ids, master.PickedQty > 0);

			// Remove the items from search that have already been picked as damaged or short
			var missing = new List<Tuple<int, string>>();

			// Collects (site id, QR id) pairs from picked sub-details whose reason is Damaged or
			// Short.
			foreach (var detail in order.Details)
			{
				foreach (var _detail in detail.Details)
				{
					if (_detail.PickedDate != DateTime.MinValue && _detail.Reason != null)
					{
						if (_detail.Reason.Usage == ReasonUsage.Damaged || _detail.Reason.Usage == ReasonUsage.Short)
						{
							missing.Add(new Tuple<int, string>(_detail.SourceSite.Id, _detail.QrUniqueId));
						}
					}
				}
			}

			for (int i = 0; i < list.Count; i++)
			{
				var detail = list[i];

				if (missing.FirstOrDefault(x=> x.Item1 == detail.Inventory.Siteid && x.Item2 == detail.Inventory.QRUniqueId) is { } item)
				{
					list.RemoveAt(i);
					// Steps back after RemoveAt so the element that slid into slot i is not
					// skipped.
					i--;
				}
			}


		}

		void QtyButtonClicked (SwapItem detail)
		{
			// Works out the value to prefill. An item that already has a quantity shows that
			// quantity. Otherwise it shows the remaining amount, qtyToSwap minus all selected,
			// floored at 0 and capped at the item's inventory. When the remaining amount is 0, it
			// shows the inventory quantity instead. For example, remaining 6 with 4 selected and
			// inventory 5 gives 2, and inventory 1 gives 1.
			var qtyAlreadyPicked = ToSwap.Sum (x=> x.QtyToTake);

			var maxCanPick = qtyToSwap - qtyAlreadyPicked;

			if (maxCanPick < 0)
				maxCanPick = 0;

			AlertDialog.Builder alert = new AlertDialog.Builder (this);

			alert.SetTitle (detail.Inventory.Product.Name);

			var inflater = LayoutInflater.From (this);
			var view = inflater.Inflate (Resource.Layout.AdvanceSwapEditQty, null);

			if (detail.QtyToTake > 0)
				maxCanPick = detail.QtyToTake;
			else {
				if (maxCanPick == 0 || detail.Inventory.Qty < maxCanPick)
					maxCanPick = detail.Inventory.Qty;
			}
				
			var qtyTV = view.FindViewById<EditText> (Resource.Id.qtyTV);
			qtyTV.Text = maxCanPick.ToString();
			qtyTV.SetSelectAllOnFocus(true);

			var uomTV = view.FindViewById<TextView> (Resource.Id.uomTV);
			uomTV.Text = master.UoM != null ? master.UoM.Name : "";

			view.FindViewById<Button> (Resource.Id.parameterBtn).Visibility = ViewStates.Gone;
			var parameterTV = view.FindViewById<Button> (Resource.Id.parameterTV);
			parameterTV.Text = detail.Inventory.ParameterValueToString (false, false);

			qtyTV.RequestFocus ();
        
			alert.SetView (view);

			alert.SetPositiveButton (GetString(Resource.String.Ok_), (sender1, e1) => {

				try
				{
					// Empty text counts as 0, while non-numeric text throws and the catch below
					// only logs it. Only the item's inventory limits the value here; the total
					// against qtyToSwap is checked on save.
					var qty = string.IsNullOrEmpty(qtyTV.Text) ? 0 : System.Convert.ToDouble(qtyTV.Text);

					if (qty > detail.Inventory.Qty)
					{
						this.DisplayDialog(GetString(Resource.String.GenericError), "You cannot swap more than what’s in available inventory");
						return;
					}

					detail.QtyToTake = qty;

					// A new item is added even when qty is 0; such entries are removed when
					// saving. For an existing entry, 0 removes it and any other value updates it.
					var orderDetailFound = ToSwap.FirstOrDefault(x => x.Id == detail.Id);

					if (orderDetailFound == null)
						ToSwap.Add(detail);
					else if (qty == 0)
						ToSwap.Remove(orderDetailFound);
					else
						orderDetailFound.QtyToTake = qty;

					adapter.NotifyDataSetChanged();
				}
				catch (Exception ex)
				{
					Logger.CreateLog(ex);
				}
			});

			alert.SetNegativeButton (GetString(Resource.String.Cancel_), (sender1, e1) => { });
			alert.SetCancelable (false);

			Dialog dialog = alert.Create ();
			dialog.Show ();

			// Keeps the soft keyboard open for the quantity field.
			dialog.Window.SetSoftInputMode (SoftInput.StateAlwaysVisible);
		}

		// The sender carries the scanned text, and scanProduct must start on the UI thread because
		// it shows a dialog.
		public override void OnDecodeData (object sender, EventArgs e)
		{
			this.RunOnUiThread (() => {
				scanProduct((string)sender);
			});
		}

		void scanProduct(string data)
		{
			var dialog = ProgressDialog.Show(this, "", "Loading", true);

			// The product lookup runs off the UI thread. A UPC or SKU match searches by product
			// name. A non-matching code searches by inventory parameter with the raw text only
			// under BrarenoCustomization, and otherwise does nothing. The scanner is released on
			// every path.
			System.Threading.ThreadPool.QueueUserWorkItem (state => {

				try
				{
					SetScannerWorking();
					var product = ActivityExtensionMethods.GetProduct (data);

					if (product == null)
					{
						ReleaseScanner();
						RunOnUiThread (() => {
							dialog.Dismiss ();
							this.DisplayDialog (GetString (Resource.String.GenericError), "There is no inventory for the scanned product.");
						});
						return;
					}
					else {
						RunOnUiThread (() => {
							dialog.Dismiss ();

							if (product.UPC == data || product.SKU == data)
							{
								searchBy = 0;
								index = 0;
								searchCriteria = product.Name.ToLower();
								Search ();
							}
							else if (Config.BrarenoCustomization)
							{
								searchBy = searchOptions.IndexOf("Inventory Parameter");
								index = 0;
								searchCriteria = data.ToLower();
								Search ();
							}

						});
					}
				}
				catch (Exception e)
				{
					RunOnUiThread (() => {
						dialog.Dismiss ();
						ActivityExtensionMethods.ManageException (e);
					});
				}

				ReleaseScanner ();
			});
		}

		// Shows the criteria as the active search, hides the input bar and keyboard, and reloads
		// the data.
		void Search()
		{
			searchedText.Text = searchCriteria;
			searchedText.Visibility = ViewStates.Visible;
			searchClose.Visibility = ViewStates.Gone;
			searchBar.Visibility = ViewStates.Gone;
			HideKeyBoard();
			searching = false;

			RefreshButton();
		}

		// Everything here runs on the UI thread. A malformed code shows an error, and bin codes
		// cause no search. A product code searches by that product's name starting from page 0.
		// The scanner is released on the early-return paths as well as at the end.
		public override void OnDecodeDataQR (object sender, EventArgs e)
		{
			RunOnUiThread (() =>
			{
				DrameTia.Logger.CreateLog ("ProductsFragment Activity_HandleData");
				try
				{
					SetScannerWorking();
					var decoder = sender as DrameTia.BarcodeDecoder;
					if (!decoder.IsValid)
					{
						this.DisplayDialog(GetString(Resource.String.GenericError), "The scanned barcode is not in the correct format");
						ReleaseScanner();
						return;
					}
					if (!decoder.IsBin)
					{
						var product = ProductEx.Find(decoder.ProductId);
						if (product == null)
						{
							this.DisplayDialog(GetString(Resource.String.GenericError), "There is no inventory for the scanned product.");
							ReleaseScanner();
							return;
						}

						searchBy = 0;
						index = 0;
						searchCriteria = product.Name.ToLower();
					
						Search ();
					}

				}
				catch (Exception error)
				{
					ActivityExtensionMethods.ManageException(error);
				}

				ReleaseScanner();
			});
		}
	}
}
