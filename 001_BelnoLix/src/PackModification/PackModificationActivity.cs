/*
 * Shows one pack being modified. It resolves the pack id from the launching intent or from saved
 * activity state, then finds the matching ShipOrder in the in-memory list. On every resume it
 * reloads the pack's pick lines from the server on a pool thread, then fills the header and the
 * list. Each line opens a product screen and the add button opens an add-product screen, both for
 * result. Leaving by Done or Back completes the modification on the server and returns to the ship
 * order screen, but a transaction-status error from either server call unwinds to the shipment
 * list instead.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.Nfc;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using DrameTia;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Threading;

namespace BelnoLix
{
	[Activity(Label = "Package Modification", MainLauncher = false, LaunchMode = LaunchMode.SingleTop, ConfigurationChanges = ConfigChanges.Locale
		 | ConfigChanges.Orientation | ConfigChanges.ScreenSize, ScreenOrientation = ScreenOrientation.Portrait, Exported = true)]
	[IntentFilter (new string [] { "elmetro.PackModification" }, Categories=new string [] {"android.intent.category.DEFAULT"})]
	public class PackModificationActivity : ElmetroActivityEx
	{
		TextView packNumber, pickNumber, salesOrder, shipmentNumber;
		ListView listview;
		Button refreshButton, doneButton, addProductButton;

		// Zero means no id is known. OnCreate then falls back to saved state, and OnResume stores
		// this value as the state when none exists yet.
		int packId;

		// First ShipOrder in ShipOrder.List whose PackId matches, or null when none does. Refresh
		// passes it to the loader and UpdateUI reads it after each load.
		ShipOrder order;

		protected override void OnCreate (Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);

			InitializeActivity ();

			// The intent extra wins. The saved state is consulted only when the extra is absent or
			// zero, such as when the screen is recreated without its original extras.
			packId = Intent.GetIntExtra ("PackId", 0);

			if (packId == 0)
			{
				var state = ActivityState.GetState (this.GetType().FullName);

				if (state != null) {

					if (state.State.ContainsKey ("PackId"))
						packId = Convert.ToInt32 (state.State ["PackId"]);
				}
			}

			order = ShipOrder.List.FirstOrDefault (x => x.PackId == packId);
		}

		void UpdateUI ()
		{
			packNumber.Text = "Pack #: " + order.RefNumber;
			shipmentNumber.Text = "Shipment #: " + order.ShipmentNumber;

            // The customization reuses the same field but relabels it, overwriting the text set
            // just above.
            if (Config.BrarenoCustomization)
                shipmentNumber.Text = "Job #: " + order.ShipmentNumber;

			salesOrder.Text = "Order #: " + order.SalesOrders;
			pickNumber.Text = "Pick #: " + order.PickNumber;

			// A new adapter is built on every successful load, so the list shows the details that
			// the latest GetModificationPack call left on order.
			listview.Adapter = new LinesAdapter (this, order.PickDetails);
		}

		void InitializeActivity ()
		{

			SetContentView (Resource.Layout.PackModificationActivity);

			RequestedOrientation = ScreenOrientation.Portrait;

			packNumber = FindViewById<TextView> (Resource.Id.packNumber);
			pickNumber = FindViewById<TextView> (Resource.Id.pickNumber);
			salesOrder = FindViewById<TextView> (Resource.Id.salesOrder);
			shipmentNumber = FindViewById<TextView> (Resource.Id.shipmentNumber);
			listview = FindViewById<ListView> (Resource.Id.listView);
			refreshButton = FindViewById<Button> (Resource.Id.refreshBtn);
			doneButton = FindViewById<Button> (Resource.Id.doneBtn);
			addProductButton = FindViewById<Button> (Resource.Id.addProductBtn);
		
			refreshButton.Click += RefreshButton_Click;
			doneButton.Click += DoneButton_Click;
			addProductButton.Click += AddProductButton_Click;
		}

		void AddProductButton_Click (object sender, EventArgs e)
		{
			var intent = new Intent (this, typeof (PackModificationAddProductActivity));
			intent.PutExtra ("OrderIdIntent", order.PickUniqueId);
			intent.PutExtra ("PackId", order.PackId);
			// Request code 456 marks the add-product screen, while line taps use 123.
			StartActivityForResult (intent, 456);
		}

		void DoneButton_Click (object sender, EventArgs e)
		{
			// Done and Back share GoBack, so either one completes the modification on the server
			// before leaving.
			GoBack ();
		}

		void RefreshButton_Click (object sender, EventArgs e)
		{
			Refresh ();
		}

		protected override void OnResume ()
		{
			base.OnResume ();

			if (ElmetroActivityEx.loguedOut)
				return;

			try {
				// Only the first resume records state. An existing entry for this activity type is
				// left as it is.
				var state = ActivityState.GetState (this.GetType ().FullName);

				// new state
				if (state == null) {
					state = new ActivityState ();
					state.ActivityType = this.GetType ().FullName;
					state.State ["PackId"] = packId.ToString ();
					ActivityState.AddState (state);
				}
			} catch (Exception ex) {
				Logger.CreateLog (ex);
			}

			// Runs on every resume, so coming back from the product or add-product screens reloads
			// the pack.
			Refresh ();
		}

		private void Refresh() {
			// The dialog blocks the screen while the pool thread works. It is dismissed on the UI
			// thread in the finally block whether the load failed or not.
			var loadingDlg = ProgressDialog.Show (this, "", "Loading", true);
			ThreadPool.QueueUserWorkItem(state => {

				// Only WarehouseException is caught. It is kept here so the UI-thread callback can
				// choose between showing the error and refreshing the views.
				WarehouseException wex = null;
				try {
					DataAccessEx.GetModificationPack (order);
				} catch (WarehouseException ex )
				{
                    Logger.CreateLog(ex);
					wex = ex;
				} finally {
					RunOnUiThread(() => {
						loadingDlg.Dismiss();

						if (wex != null) {
							this.DisplayDialog(GetString(Resource.String.error), wex.Message, GetString(Resource.String.ok), (a,e) => {
								// On a transaction-status error, once the dialog is confirmed, the
								// saved states above the shipment list are dropped and ClearTop
								// brings that screen forward, finishing any activities above it in
								// the task.
								if (wex.Type == WarehouseExceptionType.TransactionStatus) {
									var type = typeof(ShipmentListActivity);
									ActivityState.RemoveStatesUntilGetType(type.FullName);
									var intent = new Intent (this, type);
									intent.AddFlags(ActivityFlags.ClearTop);	// set it to finish if open
									StartActivity (intent);
								}
							});
						} else {
							UpdateUI();
						}
					});
				}
			});
		}

		public override bool OnKeyDown(Android.Views.Keycode keyCode, KeyEvent e)
		{
			if(keyCode == Keycode.Back)
			{
				GoBack();
			}

			// Every key, not only Back, is reported as handled.
			return true;
		}

		void GoBack()
		{
			var loadingDlg = ProgressDialog.Show (this, "", "Loading", true);
			ThreadPool.QueueUserWorkItem(state => {

				WarehouseException wex = null;
				try {
					// Passes packId rather than order, so completion does not need the ShipOrder
					// lookup to have succeeded.
					DataAccessEx.CompletePackModification (packId);
				} catch (WarehouseException ex )
				{
					Logger.CreateLog(ex);
					wex = ex;
				} finally {
					RunOnUiThread(() => {
						loadingDlg.Dismiss();

						if (wex != null) {
							this.DisplayDialog(GetString(Resource.String.error), wex.Message, GetString(Resource.String.ok), (a,e) => {
								if (wex.Type == WarehouseExceptionType.TransactionStatus) {
									var type = typeof(ShipmentListActivity);
									ActivityState.RemoveStatesUntilGetType(type.FullName);
									var intent = new Intent (this, type);
									intent.AddFlags(ActivityFlags.ClearTop);	// set it to finish if open
									StartActivity (intent);
								}
							});
						} else {
							// On success the saved states above the ship order screen are removed,
							// and that screen is brought forward with the same PackId.
							var type = typeof(ShipOrderActivity);
							ActivityState.RemoveStatesUntilGetType(type.FullName);
							var intent = new Intent (this, type);
							intent.AddFlags(ActivityFlags.ClearTop);	// set it to finish if open
							intent.PutExtra ("PackId", packId);
							StartActivity (intent);
						}
					});
				}
			});
		}

		protected override void OnActivityResult(int requestCode, global::Android.App.Result resultCode, Intent data)
		{
			if (resultCode == Result.Ok && requestCode != 123)
			{
			}
		}

		// Binds order.PickDetails to rows. Item ids are list positions, and GetItem returns the
		// detail object itself.
		class LinesAdapter: BaseAdapter
		{
			PackModificationActivity activity;

			List<OrderDetailMasterEx> list;

			public LinesAdapter (PackModificationActivity context, List<OrderDetailMasterEx> list)
			{
				this.activity = context;
				this.list = list;
			}

			public override int Count {
				get {
					return list.Count;
				}
			}

			public override Java.Lang.Object GetItem (int position)
			{
				return list [position];
			}

			public override long GetItemId (int position)
			{
				return position;
			}

			public override View GetView (int position, View convertView, ViewGroup parent)
			{
				// Tracks recycling so that a click handler is attached only to freshly inflated
				// rows. A reused row keeps its single handler instead of gaining another one.
				var useConvert = convertView != null;
				View view = convertView ?? activity.LayoutInflater.Inflate (Resource.Layout.WarehousePackModificationLine, parent, false);

				OrderDetailMasterEx detail = list [position];

				var productName = view.FindViewById<TextView> (Resource.Id.productName);
				var parameterValueText = view.FindViewById<TextView> (Resource.Id.parameterValueText);
				var packedLabel = view.FindViewById<TextView> (Resource.Id.packedLabel);
				var pickedLabel = view.FindViewById<TextView> (Resource.Id.pickedLabel);
				var swapLabel = view.FindViewById<TextView> (Resource.Id.swapLabel);

				productName.Text = detail.Product.Name;
				// Turns the pipe-separated pairs into one line each. For example
				// "Size=L|Color=Red" becomes "Size: L" and "Color: Red" on separate lines.
				parameterValueText.Text = detail.ParameterValueSt.Replace ('|', '\n').Replace("=", ": ");

				var pickedQty = detail.PickedQty;

				pickedLabel.Text = "Picked: " + pickedQty;
				// Hidden when PickedQty is zero or less.
				pickedLabel.Visibility = pickedQty > 0 ? ViewStates.Visible : ViewStates.Gone;

				packedLabel.Text = "Ordered: " + detail.OrderedQty;
				if (detail.UoM != null)
					packedLabel.Text += " " + detail.UoM.Name;

				if (detail.SwapFrom != null) {
					swapLabel.Visibility = ViewStates.Visible;
					swapLabel.Text = "Swapped For: " + detail.SwapFrom.Name;
				} else
					swapLabel.Visibility = ViewStates.Gone;

				// Green when the picked quantity equals the ordered one, red when nothing is
				// picked, and black for a partial pick. For example, ordered 5 and picked 0 gives
				// red, picked 3 gives black and picked 5 gives green. Ordered 0 and picked 0 gives
				// green because the equality test comes first.
				if (detail.OrderedQty == detail.PickedQty)
					productName.SetTextColor (activity.Resources.GetColor (Resource.Color.dark_green));
				else {
					if (detail.PickedQty == 0)
						productName.SetTextColor (activity.Resources.GetColor (Resource.Color.dark_red));
					else
						productName.SetTextColor (activity.Resources.GetColor (Resource.Color.black));
				}

				// Set again on every bind, so the handler on a recycled row reads the detail now
				// shown, not the one the row was first created for.
				view.Tag = detail;
				if (!useConvert)
					view.Click += View_Click;

				return view;
			}

			void View_Click (object sender, EventArgs e)
			{
				// The product screen receives the pack id and the tapped detail's UniqueId, and is
				// started with request code 123.
				OrderDetailMasterEx detail = (sender as View).Tag as OrderDetailMasterEx;

				var intent = new Intent (activity, typeof (PackModificationProductActivity));
				intent.PutExtra ("PackId", activity.order.PackId);
				intent.PutExtra ("MasterDetId", detail.UniqueId);
				activity.StartActivityForResult (intent, 123);
			}
		}
	}
}
