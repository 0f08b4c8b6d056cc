/*
 * Shows the swap candidates for one order line and submits them. OnCreate finds the order and its
 * detail line from intent extras, then binds the static SwapItem list to the list view. Continue
 * writes each item with a positive QtyToTake to a temp file on a pool thread and passes that file
 * to DataAccessEx.SwapItems. The caller gets the outcome through SetResult: Ok on success, and
 * Canceled on missing data, Back or an over-quantity error. Other warehouse errors delete the
 * order and restart navigation.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using DrameTia;

namespace BelnoLix
{
	[Activity (Label = "Swap Summary", MainLauncher = false, LaunchMode = LaunchMode.SingleTask, Exported = true, ScreenOrientation=ScreenOrientation.Portrait, ConfigurationChanges=Android.Content.PM.ConfigChanges.KeyboardHidden|Android.Content.PM.ConfigChanges.Orientation|Android.Content.PM.ConfigChanges.ScreenSize)]   
	[IntentFilter (new[]{"elmetro.SwapSummaryActivity"}, Categories=new[]{"android.intent.category.DEFAULT"})]   
	public class SwapSummaryActivity : PickingActivity
	{
		// Because the list is static, its contents outlive any one activity instance. The adapter
		// binds this same list object, and the save handler reads it when Continue is tapped.
		public static List<SwapItem> list = new List<SwapItem>();
		protected class ItemsAdapter : BaseAdapter
		{
			protected SwapSummaryActivity activity;
			protected List<SwapItem> items;

			public ItemsAdapter(SwapSummaryActivity activity, List<SwapItem> items)
				: base()
			{
				this.activity = activity;
				this.items = items;
			}

			public override int Count
			{
				get { return items.Count; }
			}

			public override Java.Lang.Object GetItem(int position)
			{
				return items[position];
			}

			public override long GetItemId(int position)
			{
				return position;
			}

			public override View GetView(int position, View convertView, ViewGroup parent)
			{
				bool newView = convertView == null;
				// Rows are recycled, so a non-null convertView is reused. Every text and
				// visibility is set again below, so values from a previous row do not remain.
				View view = convertView ?? activity.LayoutInflater.Inflate(Resource.Layout.SwapSummaryItemLayout, parent, false);

				var item = items[position];

				TextView nameTV = view.FindViewById<TextView>(Resource.Id.productName);
				TextView qtyTV = view.FindViewById<TextView>(Resource.Id.qtyTV);
				TextView parameters = view.FindViewById<TextView>(Resource.Id.parameters);
				TextView customerTV = view.FindViewById<TextView>(Resource.Id.customerTV);
				TextView shipTV = view.FindViewById<TextView>(Resource.Id.shipTV);
				TextView soTV = view.FindViewById<TextView>(Resource.Id.soTV);


				nameTV.Text = item.Inventory.Product.Name;
				qtyTV.Text = "Qty To Swap: " + item.QtyToTake.ToString();
				customerTV.Text = item.CustomerName;
				shipTV.Text = "Ship Date: " + item.ShipDate.ToShortDateString();
				soTV.Text = "SO #: " + item.SalesOrderNumber;

				customerTV.Visibility = !string.IsNullOrEmpty(item.CustomerName) ? ViewStates.Visible : ViewStates.Gone;
				soTV.Visibility = !string.IsNullOrEmpty(item.SalesOrderNumber) ? ViewStates.Visible : ViewStates.Gone;
				// MinValue and MaxValue both count as no ship date, and the ship date line is
				// hidden for them.
				shipTV.Visibility = item.ShipDate != DateTime.MinValue && item.ShipDate != DateTime.MaxValue ? ViewStates.Visible : ViewStates.Gone;

				parameters.Text = item.Inventory.ParameterValueToString(false, false);

				return view;
			}
		}

		TextView productName;
		TextView qtyTV;
		NonScrollListView listView;
		Button saveButton;
		TextView parameters;
		OrderDetailMasterEx master;
		
		double qtyToSwap;

		protected override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);

			InitializeActivity();
			// InitializeActivity has already run, so the views exist before the early exits and
			// before FillPickingFields.
			orderId = Intent.GetStringExtra("OrderIdIntent");
			string masterId = Intent.GetStringExtra("MasterDetId");
			order = OrderEx.Find(orderId);
			if (order == null)
			{
				Intent intent = new Intent();
				SetResult(Result.Canceled, intent);
				Finish();
				return;
			}

			master = order.Details.FirstOrDefault(x => x.UniqueId == masterId);
			// A detail id that is not on the order is treated like a missing order: Canceled is
			// returned and the screen closes.
			if (master == null)
			{
				Intent intent = new Intent();
				SetResult(Result.Canceled, intent);
				Finish();
				return;
			}

			// This is the quantity still open on the line. For example, 10 ordered and 4 picked
			// gives qtyToSwap 6, shown as "Qty: 6".
			qtyToSwap = master.OrderedQty - master.PickedQty;

			// The string "Color=Red|Size=L" becomes two lines, "Color: Red" and "Size: L".
			parameters.Text = master.ParameterValueSt.Replace('|','\n').Replace("=", ": ");

			FillPickingFields();

			productName.Text = master.Product.Name;
			qtyTV.Text = "Qty: " + qtyToSwap.ToString();
			listView.Adapter = new ItemsAdapter(this, list);
		}

		protected override void InitializeActivity()
		{
			SetContentView(Resource.Layout.SwapSummaryLayout);
			RequestedOrientation = ScreenOrientation.Portrait;

			productName = FindViewById<TextView>(Resource.Id.productName);
			qtyTV = FindViewById<TextView>(Resource.Id.qtyTV);

			LinearLayout buttonsLayout = FindViewById<LinearLayout>(Resource.Id.buttonsLayout);
			Button takeButton = FindViewById<Button>(Resource.Id.takeButton);

			listView = FindViewById<NonScrollListView>(Resource.Id.listView);

			saveButton = FindViewById<Button>(Resource.Id.saveButton);

			parameters = FindViewById<TextView>(Resource.Id.parameters);

			buttonsLayout.Visibility = ViewStates.Gone;
			takeButton.Visibility = ViewStates.Gone;

			saveButton.Click += SaveButton_Click;
			saveButton.Text = "Continue";

			base.InitializeActivity();
		}

		void SaveButton_Click(object sender, EventArgs e)
		{
			ProgressDialog progress = ProgressDialog.Show(this, "", "Loading", true);

			// The swap call runs off the UI thread. All UI work comes back through RunOnUiThread,
			// where the progress dialog is dismissed on both the error and the success path.
			ThreadPool.QueueUserWorkItem(o =>
			{
				WarehouseException wex = null;
				var tempFile = Path.GetTempFileName();

				try
				{
					using (StreamWriter writer = new StreamWriter(tempFile))
					{
						// Items with a zero or negative quantity are left out of the file.
						foreach (SwapItem item in list.Where(x => x.QtyToTake > 0))
						{
							writer.WriteLine(string.Format("{1}{0}{2}{0}{3}{0}{4}{0}{5}", '\u0014', item.Inventory.ProductId, item.Inventory.Siteid, item.Inventory.QRUniqueId, item.Inventory.Soli, item.QtyToTake));
						}
					}

					DataAccessEx.SwapItems(order, master, tempFile);
				}
				catch (WarehouseException ex)
				{
					Logger.CreateLog(ex);
					// Only a WarehouseException is kept in wex, and it drives the dialog shown
					// below.
					wex = ex;
				}
				// The temp file is removed whether the swap succeeded or not.
				if (File.Exists(tempFile))
					File.Delete(tempFile);

				if (wex != null && wex.Type == WarehouseExceptionType.SwapOverQty)
				{
					try
					{
						// After an over-quantity rejection, the order's detail lines are reloaded
						// so the caller sees current quantities. A failed reload is only logged.
						DataAccessEx.GetOrderMasterDetails(order);
					}
					catch (Exception ex)
					{
						Logger.CreateLog(ex);
					}
				}

				RunOnUiThread(() =>
				{
					progress.Dismiss();

					if (wex != null)
					{
						this.DisplayDialog(GetString(Resource.String.error), wex.Message, GetString(Resource.String.ok), (_sender, _args) =>
						{
							// A transaction status error discards the local order and returns to
							// NewOrderHeaderActivity.
							if (wex.Type == WarehouseExceptionType.TransactionStatus)
							{
								order.Delete();

								Type type = typeof(NewOrderHeaderActivity);

								Intent intent = new Intent(this, type);
								ActivityState.RemoveStatesUntilGetType(type.FullName);
								intent.AddFlags(ActivityFlags.ClearTop);
								StartActivity(intent);
								return;
							}

							if (wex.Type == WarehouseExceptionType.SwapOverQty)
							{
								Intent ri = new Intent();
								SetResult(Result.Canceled, ri);
								Finish();
								return;
							}

							// Any other warehouse error also deletes the local order. It then
							// starts LoadingForOrder with the same order id and site id, after
							// clearing tracked states down to NewOrderHeaderActivity.
							order.Delete();

							Type Ntype = typeof(LoadingForOrder);

							Intent Nintent = new Intent(this, Ntype);
							ActivityState.RemoveStatesUntilGetType(typeof(NewOrderHeaderActivity).FullName);
							Nintent.AddFlags(ActivityFlags.ClearTop);

							Nintent.PutExtra("OrderIdIntent", order.UniqueId);
							Nintent.PutExtra("SiteIdIntent", order.Site.Id);
							StartActivity(Nintent);
						});

						return;
					}

					Intent intent = new Intent();
					// Ok tells the caller the swap went through.
					SetResult(Result.Ok, intent);
					Finish();
				});
			});
		}

		public override bool OnKeyDown([GeneratedEnum] Keycode keyCode, KeyEvent e)
		{
			if (keyCode == Keycode.Back)
			{
				Intent intent = new Intent();
				SetResult(Result.Canceled, intent);
				Finish();
			}

			// All keys are consumed here. Back also reports Canceled and closes the screen.
			return true;
		}
	}
}
