/*
 * Lets the user choose how much of each line of a packed shipping order to take into a split, then
 * performs the split and opens the resulting order. OnCreate finds the order in ShipOrder.List by
 * the PackId extra and wraps each detail in a SplitItem whose QtyToTake starts at the detail's
 * full quantity. The adapter shows these items and edits QtyToTake through a quantity dialog. The
 * continue button writes the quantities to a temporary file on a worker thread and passes it to
 * DataAccessEx.SplitPackedItems, and on success it opens ShipOrderActivity for the returned order
 * id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.OS;
using Android.Views;
using Android.Widget;
using DrameTia;
using Android.Runtime;
using System.Threading;

namespace BelnoLix
{
	[
		Activity(Label = "Split Packed Items", ConfigurationChanges = global::Android.Content.PM.ConfigChanges.Locale | global::Android.Content.PM.ConfigChanges.Orientation | global::Android.Content.PM.ConfigChanges.ScreenSize, MainLauncher = false, LaunchMode = LaunchMode.SingleTop, ScreenOrientation = ScreenOrientation.Portrait, Exported = true)]
	[IntentFilter(new[] { "elmetro.ShipSplit" }, Categories = new[] { Intent.CategoryDefault })]
	public class ShipSplitActivity : ElmetroActivityEx 
	{
		// Derives from Java.Lang.Object so it can be returned from the adapter's GetItem and
		// stored in a button's Tag.
		class SplitItem : Java.Lang.Object
		{
			public ShipOrderDetail Detail { get; set; }
			public double QtyToTake { get; set; }
		}

		
		List<SplitItem> items = new List<SplitItem>();
		ShipOrder order;
		Button continueButton;
		ListView listView;
		
		protected override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);
			
			SetContentView(Resource.Layout.ShipSplit);            
			
			RequestedOrientation = ScreenOrientation.Portrait;

			int packId = Intent.GetIntExtra("PackId", 0);
			order = ShipOrder.List.FirstOrDefault(x => x.PackId == packId);
			
			continueButton = FindViewById<Button>(Resource.Id.continueButton);
			listView = FindViewById<ListView>(Resource.Id.listView);

			items = order.Details.Select(x =>
				new SplitItem()
				{
					Detail = x,
					QtyToTake = x.Qty,
				}).ToList();

			listView.Adapter = new ShipOrderDetailsAdapter(this);
			continueButton.Click += ContinueButton_Click;
		}

		void ContinueButton_Click(object sender, EventArgs e)
		{
			var progressDialog = ProgressDialog.Show(this, "", "Loading", true);

			// Writing the file and making the split call run off the UI thread. Dismissing the
			// dialog and navigating are posted back through RunOnUiThread, because views may only
			// be touched on that thread.
			ThreadPool.QueueUserWorkItem(delegate
			{
				bool error = false;
				string filename = System.IO.Path.GetTempFileName();
				string newOrderId = "";

				try
				{
					using (var stream = new System.IO.StreamWriter(filename))
					{
						// Lines whose quantity to take is zero or less are left out of the file.
						foreach (var item in items.Where(x => x.QtyToTake > 0))
						{
							// Each line holds the detail id, then the character with code 20 as a
							// separator, then the quantity. For example, detail 15 taking 3 writes
							// 15, that separator, then 3.
							stream.WriteLine("{1}{0}{2}", (char)20, item.Detail.DetailId, item.QtyToTake);
						}
					}

					newOrderId = DataAccessEx.SplitPackedItems(order, filename);
				}
				catch (Exception exc)
				{
					// Any failure, including one while writing the file, is logged here and then
					// shown as an error dialog on the UI thread.
					Logger.CreateLog(exc);
					error = true;
				}

				RunOnUiThread(delegate
				{
					progressDialog.Dismiss();

					if (error)
					{
						this.DisplayDialog(GetString(Resource.String.error), "Error canceling items");
						return;
					}

					System.Type type = typeof(ShipActivity);
					// The back-stack states kept by ActivityState are trimmed down to ShipActivity
					// before the new order opens. The returned id string is converted with
					// Convert.ToInt32, so it has to be an integer.
					ActivityState.RemoveStatesUntilGetType(type.FullName);
					Intent intent = new Intent(this, typeof(ShipOrderActivity));
					intent.AddFlags(ActivityFlags.ClearTop);
					intent.PutExtra("PackId", System.Convert.ToInt32(newOrderId));
					StartActivity(intent);
				});
			});
		}

		public override bool OnKeyDown([GeneratedEnum] Keycode keyCode, KeyEvent e)
		{
			if (keyCode == Keycode.Back)
				OnBackPressed();
			return true;
		}
		
		protected override void OnDestroy()
		{
			base.OnDestroy();
			
			// The list view and the button are disposed and cleared before a garbage collection is
			// forced.
			if (listView != null)
				listView.Dispose();
			listView = null;

			if (continueButton != null)
				continueButton.Dispose();
			continueButton = null;
			
			System.GC.Collect();
		}
		
		class ShipOrderDetailsAdapter : BaseAdapter
		{
			protected ShipSplitActivity activity;

			public ShipOrderDetailsAdapter(ShipSplitActivity activity)
			{
				this.activity = activity;
			}

			public override int Count
			{
				get { return activity.items.Count; }
			}
			
			public override Java.Lang.Object GetItem(int position)
			{
				return activity.items[position];
			}

			/// <summary>
			/// Items have no id of their own, so the row position is used as the id.
			/// </summary>
			public override long GetItemId(int position)
			{
				return position;
			}
			
			public override View GetView(int position, View convertView, ViewGroup parent)
			{
				bool check = convertView == null;
				
				View view = convertView ?? activity.LayoutInflater.Inflate(Resource.Layout.ShipOrderItemsOrderRow, parent, false);

				SplitItem item = activity.items[position];
				ShipOrderDetail detail = item.Detail;
				TextView txtItem = view.FindViewById<TextView>(Resource.Id.txtItem);
				TextView txtQty = view.FindViewById<TextView>(Resource.Id.txtQty);
				Button txtQtyToCancel = view.FindViewById<Button>(Resource.Id.txtQtyToCancel);
				TextView qtyToCancelTextView = view.FindViewById<TextView>(Resource.Id.qtyToCancelTextView);
				TextView extraTextTV = view.FindViewById<TextView>(Resource.Id.extraTextTV);
				TextView cancelQtyHeaderTV = view.FindViewById<TextView>(Resource.Id.cancelQtyHeaderTV);
				cancelQtyHeaderTV.Visibility = ViewStates.Gone;

				qtyToCancelTextView.Text = "Qty To Take: ";

				txtItem.Text = detail.Product.Name;
				txtQty.Text = "Qty: " + detail.Qty.ToString();
				extraTextTV.Text = detail.ParameterValuesToString();
				
				txtQtyToCancel.Text = item.QtyToTake.ToString();
				txtQtyToCancel.Tag = item;

				// Handlers are attached only to newly inflated rows. The Tag is reset on every
				// call, so a recycled row's handler edits the item that row now shows.
				if(check)
				{
					txtQtyToCancel.Click += QtytoCancel_Click;
				}
				
				return view;
			}

			void QtytoCancel_Click(object sender, EventArgs e)
			{
				Button cb = sender as Button;
				SplitItem detail = cb.Tag as SplitItem;

				AlertDialog.Builder builder = new AlertDialog.Builder(activity);
				builder.SetTitle(detail.Detail.Product.Name);

				LayoutInflater factory = LayoutInflater.From(activity);
				View v = factory.Inflate(Resource.Layout.CancelQty, null);
				TextView cancelQtyHeaderTV = v.FindViewById<TextView>(Resource.Id.cancelQtyHeaderTV);
				cancelQtyHeaderTV.Text = "Qty To Take: ";
				EditText qtyET = v.FindViewById<EditText>(Resource.Id.qtyToCancelET);
				qtyET.Text = detail.QtyToTake.ToString();
				builder.SetView(v);

				builder.SetPositiveButton(activity.GetString(Resource.String.ok), (sender1, e1) =>
				{
					try
					{
						// The input must be a whole number. For example, 2.5 fails the conversion
						// and shows the invalid-quantity message, leaving QtyToTake unchanged.
						int a = System.Convert.ToInt32(qtyET.Text);

						// The detail's quantity is the upper bound. With a Qty of 5, entering 6 is
						// rejected, while 0 is accepted and drops the line from the split file.
						if (a > detail.Detail.Qty)
						{
							activity.DisplayDialog(activity.GetString(Resource.String.error), "You can take up to " + detail.Detail.Qty.ToString());
							return;
						}
						
						detail.QtyToTake = a;
						cb.Text = a.ToString();
					}
					catch
					{
						activity.DisplayDialog(activity.GetString(Resource.String.error), activity.GetString(Resource.String.invalidquantity));
					}
				});

				builder.SetNegativeButton(activity.GetString(Resource.String.cancel), (sender1, e1) =>
				{
				});
				
				// The dialog can be closed only by its buttons, and the keyboard is forced visible
				// so the quantity can be typed at once.
				builder.SetCancelable(false);
				AlertDialog dialog = builder.Create();
				dialog.Show();
				dialog.Window.SetSoftInputMode(SoftInput.StateAlwaysVisible);
			}
		}
	}
}
