/*
 * Shows one transfer order from ShipOrder.List, found by the PackId intent extra, along with its
 * detail lines. Complete asks for confirmation and then calls the server on a worker thread. On
 * success it removes the order from the shared list and finishes with Ok. Done and Back finish
 * with Canceled.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;
using DrameTia;

namespace BelnoLix
{
	[Activity(Label = "Transfer Order", MainLauncher = false, LaunchMode = Android.Content.PM.LaunchMode.SingleTop, ConfigurationChanges = Android.Content.PM.ConfigChanges.Locale | Android.Content.PM.ConfigChanges.Orientation | Android.Content.PM.ConfigChanges.ScreenSize,
		ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait, Exported = true)]
	public class TransferOrderActivity : ElmetroActivityEx
	{
		TextView packNumberTV;
		TextView ordersTV;
		TextView shipmentTV;
		TextView shipViaTV;
		TextView shippedDateTV;
		ListView detailsLV;
		Button completeButton;
		Button doneButton;

		int packId;
		ShipOrder order;

		protected override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);

			SetContentView(Resource.Layout.transferOrder);

			RequestedOrientation = Android.Content.PM.ScreenOrientation.Portrait;

			packNumberTV = FindViewById<TextView>(Resource.Id.textView1);
			ordersTV = FindViewById<TextView>(Resource.Id.textView2);
			shipmentTV = FindViewById<TextView>(Resource.Id.textView3);
			shipViaTV = FindViewById<TextView>(Resource.Id.textView4);
			shippedDateTV = FindViewById<TextView>(Resource.Id.textView5);
			detailsLV = FindViewById<ListView>(Resource.Id.listView);
			completeButton = FindViewById<Button>(Resource.Id.completeButton);
			doneButton = FindViewById<Button>(Resource.Id.doneButton);

			completeButton.Click += CompleteButton_Click;
			doneButton.Click += DoneButton_Click;

			// A missing extra gives 0, which is then looked up like any other id.
			packId = Intent.GetIntExtra("PackId", 0);
			order = ShipOrder.List.FirstOrDefault(x => x.PackId == packId);

			if (order == null)
			{
				this.DisplayDialog(GetString(Resource.String.error), "The transfer order was not found.", GetString(Resource.String.ok), (s, e) => Finish());
				// When no order matches, the views stay empty and the dialog's button closes the
				// activity.
				return;
			}

			packNumberTV.Text = "Pack #: " + order.RefNumber;
			ordersTV.Text = "Orders #: " + order.SalesOrders;
			// BrarenoCustomization only changes the label; the line is hidden below when there is
			// no shipment number.
			shipmentTV.Text = (Config.BrarenoCustomization ? "Job #: " : "Shipment #: ") + order.ShipmentNumber;
			shipmentTV.Visibility = String.IsNullOrEmpty(order.ShipmentNumber) ? ViewStates.Gone : ViewStates.Visible;
			shipViaTV.Text = order.ShipVia != null ? "Ship Via: " + order.ShipVia.Name : "";
			// DateTime.MinValue means there is no shipped date, so the line is left blank.
			shippedDateTV.Text = order.ShippedDate != DateTime.MinValue ? "Shipped Date: " + order.ShippedDate.ToShortDateString() : "";

			detailsLV.Adapter = new DetailsAdapter(this, order.Details);
		}

		void DoneButton_Click(object sender, EventArgs e)
		{
			// Done returns Canceled, so the caller can tell the order was not completed.
			SetResult(Result.Canceled, new Intent());
			Finish();
		}

		void CompleteButton_Click(object sender, EventArgs e)
		{
			if (order == null)
				return;

			this.DisplayDialog(GetString(Resource.String.warning), "Are you sure you want to complete this transfer order?", false, GetString(Resource.String.yes), GetString(Resource.String.no), (a, b) => Complete(), (a, b) => { });
		}

		void Complete()
		{
			var pd = ProgressDialog.Show(this, "", "Loading", true);

			ThreadPool.QueueUserWorkItem((state) =>
			{
				string error = null;

				try
				{
					// The order leaves the shared list only after the server call returns without
					// an exception.
					DataAccessEx.CompleteTransferOrders(order.PackId.ToString());
					ShipOrder.List.Remove(order);
				}
				catch (Exception ex)
				{
					Logger.CreateLog(ex);
					// Messages from WarehouseException are shown as they are; any other error
					// shows a generic text.
					error = ex is WarehouseException ? ex.Message : "Error completing Orders";
				}

				RunOnUiThread(() =>
				{
					pd.Dismiss();

					if (error != null)
					{
						this.DisplayDialog(GetString(Resource.String.error), error);
						return;
					}

					this.DisplayDialog(GetString(Resource.String.infomessage), "Transfer order " + order.RefNumber + " completed", GetString(Resource.String.ok), (s, e) =>
					{
						// Ok is returned only after the user dismisses the confirmation.
						SetResult(Result.Ok, new Intent());
						Finish();
					});
				});
			});
		}

		public override bool OnKeyDown(Keycode keyCode, KeyEvent e)
		{
			// Back returns Canceled; every key returns true and is consumed.
			if (keyCode == Keycode.Back)
			{
				SetResult(Result.Canceled, new Intent());
				Finish();
			}

			return true;
		}

		class DetailsAdapter : BaseAdapter
		{
			TransferOrderActivity activity;
			List<ShipOrderDetail> list;

			public DetailsAdapter(TransferOrderActivity context, List<ShipOrderDetail> list)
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
				// Row ids are positions, not detail ids.
				return position;
			}

			public override View GetView(int position, View convertView, ViewGroup parent)
			{
				// Recycled rows are reused, and every text field is rewritten below so no stale
				// values remain.
				var view = convertView ?? activity.LayoutInflater.Inflate(Resource.Layout.pack_detail_row, parent, false);

				var item = list[position];

				view.FindViewById<TextView>(Resource.Id.clickLabel).Text = item.ClientName;
				view.FindViewById<TextView>(Resource.Id.textView8).Text = "Order #: " + item.SalesOrder;
				view.FindViewById<TextView>(Resource.Id.textView5).Text = item.Product.Name;
				view.FindViewById<TextView>(Resource.Id.textView6).Text = "Qty: " + item.Qty.ToString();
				// An empty string is shown when the line has no unit.
				view.FindViewById<TextView>(Resource.Id.textView7).Text = item.UoM != null ? "UoM: " + item.UoM.Name : "";
				view.FindViewById<TextView>(Resource.Id.textView3).Text = item.ParameterValuesToString();

				return view;
			}
		}
	}
}
