/*
 * Lists the picked lines of one order so that single pick, damage or adjustment records can be
 * undone, or the whole order discarded and unpicked. OnCreate reads the order id and an optional
 * pipe-separated list of line ids from the intent, loads the order, then calls Refresh. Refresh
 * and DeleteLine do their data work on a thread-pool worker, then dismiss the progress dialog and
 * rebuild the list on the UI thread. Each outer row is one order line and holds an inner
 * non-scrolling list of that line's detail records, and each record has its own Undo button.
 * Continue finishes with an Ok result and Back finishes with Canceled.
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
using DrameTia;

namespace BelnoLix
{
	[Activity(Label = "Pick Order Undo", MainLauncher = false, LaunchMode = LaunchMode.SingleTop, ConfigurationChanges = ConfigChanges.ScreenSize | ConfigChanges.Orientation | ConfigChanges.Locale, ScreenOrientation = ScreenOrientation.Portrait, Exported = true)]
	[IntentFilter(new string[] { "elmetro.PickOrderUndo" }, Categories = new string[] { Android.Content.Intent.CategoryDefault })]
	public class PickingUndoActivity : PickingActivity
    {
		private Button refreshButton;
		private Button continueButton;
		private Button undoAllButton;
		private ListView detailsLV;
		// Taken by RefreshData so that a Refresh worker and a DeleteLine worker cannot reload the
		// order and rebuild lines at the same time.
		private object lockObject = new object();

		// The lines currently shown. Workers rebuild it inside the lock, and RefreshUI reads it
		// later on the UI thread.
		List<OrderDetailMasterEx> lines;
		// Line ids this screen is limited to. Lines outside this set are never shown, even if they
		// have picks.
		List<string> uniquesIds;

		protected override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);
			InitializeActivity();

			orderId = Intent.GetStringExtra("OrderIdIntent");

			string list = Intent.GetStringExtra("uniqueIds");
			order = OrderEx.Find(orderId);
			// With no list in the intent, every line of the order qualifies. Otherwise "A|B"
			// becomes ["A","B"] with no trimming.
			if (string.IsNullOrEmpty(list))
				uniquesIds = order.Details.Select(x => x.UniqueId).ToList();
			else
			{
				uniquesIds = new List<string>();
				foreach (var item in list.Split('|'))
					uniquesIds.Add(item);
			}

			FillPickingFields();
			Refresh();
		}

		protected override void InitializeActivity()
		{
			SetContentView(Resource.Layout.OrderPickUndo);
			RequestedOrientation = Android.Content.PM.ScreenOrientation.Portrait;

			refreshButton = FindViewById<Button>(Resource.Id.refreshButton);
			continueButton = FindViewById<Button>(Resource.Id.continueButton);
			undoAllButton = FindViewById<Button>(Resource.Id.undoAllButton);
			detailsLV = FindViewById<ListView>(Resource.Id.detailsLV);

			refreshButton.Click += RefreshButton_Click;
			continueButton.Click += ContinueButton_Click;
			undoAllButton.Click += UndoAllButton_Click;

			base.InitializeActivity();
		}

		void UndoAllButton_Click(object sender, EventArgs e)
		{
			// Asks for confirmation first. Only Yes goes on to unpick; the Cancel handler is
			// empty, so the dialog just closes.
			this.DisplayDialog(GetString(Resource.String.app_name), "Are you sure you want to undo the entire order?", false,
				GetString(Resource.String.generic_yes),
				GetString(Resource.String.btn_cancel),
				(object a, DialogClickEventArgs b) =>
				{
					ContinueToUnpick();
				},
				(object a, DialogClickEventArgs b) => {

				});
		}

		void ContinueToUnpick()
		{
			// Deletes the order here, then LoadingForUnpick receives the order and site ids to
			// carry on.
			order.Delete();

			Type type = typeof(LoadingForUnpick);
			Intent intent = new Intent(this, type);

			// Drops saved activity states back to NewOrderHeaderActivity, and ClearTop also
			// removes activities above the target in the task.
			ActivityState.RemoveStatesUntilGetType(typeof(NewOrderHeaderActivity).FullName);
			intent.AddFlags(ActivityFlags.ClearTop);
			intent.PutExtra("OrderIdIntent", orderId);
			intent.PutExtra("SiteIdIntent", order.Site.Id);

			StartActivity(intent);
		}

		void ContinueButton_Click(object sender, EventArgs e)
		{
			Intent result = new Intent();

			SetResult(Result.Ok, result);
			Finish();
		}

		void RefreshButton_Click(object sender, EventArgs e)
		{
			Refresh();
		}

		void Refresh()
		{
			// The progress dialog is created on the UI thread and is dismissed in finally, so it
			// closes whether the reload succeeds or throws. On error, only a message is shown and
			// the existing list stays as it was.
			var progress = ProgressDialog.Show(this, "", "Loading", true);
			ThreadPool.QueueUserWorkItem((state) =>
			{
				bool error = false;
				try
				{
					RefreshData();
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
						progress.Dismiss();
						if (error)
						{
							this.DisplayDialog(GetString(Resource.String.app_name), "Error getting sites for picking");
							return;
						}

						RefreshUI();
					});
				}
			});
		}

		void RefreshData()
		{
			lock (lockObject)
			{
				DataAccessEx.UpdateFullOrder(order);

				// Keeps only lines that are in uniquesIds and have at least one detail record. A
				// line whose last record was undone drops out on the next reload.
				lines = order.Details.Where(x => uniquesIds.Contains(x.UniqueId) && x.Details.Count > 0).ToList();
			}
		}

		void RefreshUI()
		{
			// A new adapter is built each time because lines is replaced by a new list rather than
			// changed in place.
			detailsLV.Adapter = new OrderMastersAdapter(this, lines);
		}

		public override bool OnKeyDown([GeneratedEnum] Keycode keyCode, KeyEvent e)
		{
			// Back reports Canceled, while Continue reports Ok. The method returns true for every
			// key, so all keys are consumed here.
			if (keyCode == Keycode.Back)
			{
				Intent result = new Intent();

				SetResult(Result.Canceled, result);
				Finish();
			}


			return true;
		}


		void DeleteLine(OrderDetailMasterEx master, OrderDetailEx detail)
		{

			var progress = ProgressDialog.Show(this, "", "Loading", true);
			ThreadPool.QueueUserWorkItem((state) =>
			{
				string error = string.Empty;

				try
				{
					// Adjustment records go through their own delete call, and all other record
					// types use the general one. Both receive the parent line's UniqueId.
					if (detail.Type == OrderDetailType.Adjustment)
						DataAccessEx.DeleteOrderDetailAdjustment(order, detail, master.UniqueId);
					else
						DataAccessEx.DeleteOrderDetail(order, detail, master.UniqueId);

					// Reloads in the same worker, so the redrawn list shows the order as it stands
					// after the delete.
					RefreshData();
				}
				catch (Exception ex)
				{
					Logger.CreateLog(ex);
					error = ex.Message;
				}
				finally
				{
					RunOnUiThread(() =>
					{
						progress.Dismiss();

						// Runs whether the delete succeeded or failed, before the error or the
						// refreshed list is shown.
						ReleaseScanner();
						if (!string.IsNullOrEmpty(error))
							this.DisplayDialog(GetString(Resource.String.app_name), error);
						else
							RefreshUI();
					});
				}
			});
		}
		
		// Outer list adapter. It creates one detail adapter per line up front and matches them by
		// position, so a redrawn row reuses the same inner adapter.
		class OrderMastersAdapter : BaseAdapter
		{
			PickingUndoActivity activity;
			List<OrderDetailMasterEx> list;
			List<OrderDetailsAdapter> adapters = new List<OrderDetailsAdapter>();

			public OrderMastersAdapter(PickingUndoActivity context, List<OrderDetailMasterEx> list)
			{
				this.activity = context;
				this.list = list;

				foreach (var item in list)
					adapters.Add(new OrderDetailsAdapter(activity, item));
			}

			public override int Count
			{
				get { return this.list.Count; }
			}

			public override Java.Lang.Object GetItem(int position)
			{
				return list[position];
			}
			public override long GetItemId(int position)
			{
				return position;
			}

			public override View GetView(int position, View convertView, ViewGroup parent)
			{
				var view = convertView;
				if (view == null)
					view = activity.LayoutInflater.Inflate(Resource.Layout.OrderPickUndoItem, parent, false);

				var item = list[position];

				var noLabelButton = view.FindViewById<Button>(Resource.Id.noLabelButton);
				var productName = view.FindViewById<TextView>(Resource.Id.productName);
				var productCode = view.FindViewById<TextView>(Resource.Id.productCode);
				var orderedTextView = view.FindViewById<TextView>(Resource.Id.orderedTextView);
				var pickedTextView = view.FindViewById<TextView>(Resource.Id.pickedTextView);
				var pickingStatus = view.FindViewById<TextView>(Resource.Id.pickingStatus);
				var editButton = view.FindViewById<Button>(Resource.Id.editButton);
				var detailsLV = view.FindViewById<NonScrollListView>(Resource.Id.detailsLV);
				var swapForTV = view.FindViewById<TextView>(Resource.Id.swapForTV);

				productName.Text = item.Product.Name;
				if (item.UoM != null)
				{
					productCode.Text = item.UoM.Name;
					productCode.Visibility = ViewStates.Visible;
				}
				else
					productCode.Visibility = ViewStates.Gone;

				orderedTextView.Text = "Ordered: " + item.OrderedQty.ToString();
				pickedTextView.Text = "Picked: " + item.PickedQty.ToString();

				// For example, ordered 10 and picked 7 shows red "Partially Picked". Ordered 10
				// with 10 or 12 picked shows green "Picked".
				if (item.OrderedQty > item.PickedQty)
				{
					pickingStatus.Text = "Partially Picked";
					pickingStatus.SetTextColor(activity.Resources.GetColor(Resource.Color.red));
				}
				else
				{
					pickingStatus.Text = "Picked";
					pickingStatus.SetTextColor(activity.Resources.GetColor(Resource.Color.green));
				}

				editButton.Enabled = item.Inventories.Count > 0;

				detailsLV.Adapter = adapters[position];

				// On this screen the edit and no-label buttons are hidden for every row, whatever
				// their enabled state.
				editButton.Visibility  = ViewStates.Gone;
				noLabelButton.Visibility = ViewStates.Gone; ;

				// A swapped line also names the product recorded in SwapFrom.
				if (item.SwapFrom != null)
				{
					swapForTV.Visibility = ViewStates.Visible;
					swapForTV.Text = "Swapped For: " + item.SwapFrom.Name;
				}
				else
					swapForTV.Visibility = ViewStates.Gone;

				return view;
			}
		}

		// Inner adapter over one line's Details. It forwards Undo taps to the activity together
		// with its line.
		class OrderDetailsAdapter : BaseAdapter
		{
			PickingUndoActivity activity;
			OrderDetailMasterEx line;

			public OrderDetailsAdapter(PickingUndoActivity context, OrderDetailMasterEx line)
			{
				this.activity = context;
				this.line = line;
			}

			public override int Count
			{
				get { return this.line.Details.Count; }
			}

			public override Java.Lang.Object GetItem(int position)
			{
				return line.Details[position];
			}
			public override long GetItemId(int position)
			{
				return position;
			}

			public override View GetView(int position, View convertView, ViewGroup parent)
			{
				var view = convertView;
				if (view == null)
					view = activity.LayoutInflater.Inflate(Resource.Layout.OrderPickUndoDetailsItem, parent, false);

				var item = line.Details[position];

				var siteTV = view.FindViewById<TextView>(Resource.Id.siteTV);
				var parametersTextView = view.FindViewById<TextView>(Resource.Id.parametersTextView);
				var qtyTV = view.FindViewById<TextView>(Resource.Id.qtyTV);
				var undoButton = view.FindViewById<Button>(Resource.Id.undoButton);

				siteTV.Text = item.SourceSite.Name;
				undoButton.Text = "Undo";

				parametersTextView.Text = item.ParameterValuesToString();

				switch (item.Type)
				{
					case OrderDetailType.Picked:
						qtyTV.Text = "Qty Picked: " + item.Qty.ToString();
						undoButton.SetBackgroundResource(Resource.Drawable.green_rounded_button);
						break;
					case OrderDetailType.Damaged:
						qtyTV.Text = "Qty Damaged: " + item.Qty.ToString();
						undoButton.SetBackgroundResource(Resource.Drawable.red_rounded_button);
						break;
					case OrderDetailType.Adjustment:
						// For an adjustment, expected 5 with qty 3 shows "Short: 3". Expected 5
						// with qty 5 or more shows "Over: qty".
						if (item.ExpectedQty > item.Qty)
						{
							qtyTV.Text = "Short: " + item.Qty.ToString();
						}
						else
						{
							qtyTV.Text = "Over: " + item.Qty.ToString();
						}
						undoButton.SetBackgroundResource(Resource.Drawable.orange_rounded_button);
						break;
				}

				// Set on every bind, so a recycled button always points at the record now shown in
				// its row.
				undoButton.Tag = item;

				// The click handler is attached only to freshly inflated views, so recycled rows
				// do not pile up duplicate handlers. The handler finds its record through Tag.
				if (convertView == null)
				{
					undoButton.Click += QtyButton_Click;
				}

				// The site colour string is converted to an integer and used as a packed Android
				// colour value. An empty or null colour falls back to black.
				if (!string.IsNullOrEmpty(item.SourceSite.Color))
					siteTV.SetTextColor(new Android.Graphics.Color(Convert.ToInt32(item.SourceSite.Color)));
				else
					siteTV.SetTextColor(Android.Graphics.Color.Black);

				return view;
			}

			void QtyButton_Click(object sender, EventArgs e)
			{
				OrderDetailEx item = (sender as View).Tag as OrderDetailEx;
				activity.DeleteLine(line, item);
			}
		}
	}
}
