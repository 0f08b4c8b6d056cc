/*
 * Lists the lines of an order that are not fully picked, lets the user close, cancel or undo
 * lines, and on continue sends the order or routes it to tote allocation. OnCreate reads the order
 * id from the intent, loads the order, fills the header and calls Refresh. Refresh reloads the
 * order on a pool thread, gives each line a status, keeps the unpicked ones in lines, then rebinds
 * the list on the UI thread. Tapping a row opens SelectAction. Undo deletes detail records through
 * ContinueToUnpick. Server calls run on pool threads, and every UI change goes back through
 * RunOnUiThread.
 */
using DrameTia;
using System;
using System.Collections.Generic;
using System.Linq;

using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;

using Android.App;
using Android.Content.PM;
using BelnoLix.Activities;

namespace BelnoLix
{
	[Activity(Label = "Picking Differences", MainLauncher = false, LaunchMode = LaunchMode.SingleTop, ConfigurationChanges = Android.Content.PM.ConfigChanges.Orientation | Android.Content.PM.ConfigChanges.Locale | Android.Content.PM.ConfigChanges.ScreenSize, ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait, Exported = true)]
	[IntentFilter(new[] { "elmetro.PickOrderDifferences" }, Categories = new[] { "android.intent.category.DEFAULT" })]
	public class PickingDifferencesSummaryActivity : PickingActivity
	{
		private Button refreshButton;
		private Button continueButton;
		private ListView detailsLV;

		// Replaced with a new list on each RefreshData. The adapter keeps the list it was given,
		// so RefreshUI must build a new adapter to show a rebuilt list.
		List<OrderDetailMasterEx> lines = new List<OrderDetailMasterEx>();

		protected override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);
			// Views must be bound before FillPickingFields writes to them, and order must be found
			// first.
			InitializeActivity();

			orderId = Intent.GetStringExtra("OrderIdIntent");
			order = OrderEx.Find(orderId);

			FillPickingFields();

			Refresh();

		}

		protected override void InitializeActivity()
		{
			// The layout must be set before base.InitializeActivity, which looks up the header
			// views in it.
			SetContentView(Resource.Layout.PickDifferencesSummary);
			RequestedOrientation = ScreenOrientation.Portrait;

			refreshButton = FindViewById<Button>(Resource.Id.refreshButton);
			continueButton = FindViewById<Button>(Resource.Id.continueButton);
			detailsLV = FindViewById<ListView>(Resource.Id.listView);

			refreshButton.Click += RefreshButton_Click;
			continueButton.Click += ContinueButton_Click;
			continueButton.Text = "Continue To Finalize";

			base.InitializeActivity();
		}

		// Does the server work on a pool thread and then picks the next screen on the UI thread.
		// goToAllocate and totes carry the outcome across.
		void ContinueButton_Click(object sender, EventArgs e)
		{
			ProgressDialog progress = ProgressDialog.Show(this, "", "Loading", true);

			System.Threading.ThreadPool.QueueUserWorkItem(state =>
			{
				WarehouseException err = null;
				bool goToAllocate = false;
				List<Tote> totes = new List<Tote>();
				try
				{
					foreach (var line in order.Details)
						DataAccessEx.SetMainDetailStatusCommand(order, line);

					// When no line has picked quantity the order is marked allocated, so it is
					// sent straight away with no tote step and the flow later returns to
					// NewOrderHeaderActivity.
					if (order.Details.All(x => x.PickedQty == 0))
					{
						order.Allocated = true;
					}

					if (order.Allocated)
					{
						DataAccessEx.SendOrder(order);
					}
					else
					{
						#region Get bins or sites to allocate

						// Collects the places totes may go. A workflow containing "Pack" uses
						// packing areas; otherwise shipping areas are used. An area without bins
						// adds its site, and an area with bins adds each bin. For example, one
						// packing area with three bins gives three candidates, so the user
						// allocates by hand.
						List<SiteEx> tmp = new List<SiteEx>();
						if (Config.SystemWorkFlow.Contains("Pack"))
						{
							foreach (var area in Warehouse.MyWarehouse.PackingArea)
							{
								if (area.Bins.Count == 0)
								{
									tmp.Add(area.Site);
								}
								else
								{
									tmp.AddRange(area.Bins);
								}
							}
						}
						else
						{
							foreach (var area in Warehouse.MyWarehouse.ShippingArea)
							{
								if (area.Bins.Count == 0)
								{
									tmp.Add(area.Site);
								}
								else
								{
									tmp.AddRange(area.Bins);
								}
							}
						}

						#endregion

						#region auto allocate to the only site to allocate in

						// Get totes in orders
						totes = DataAccessEx.GetTotesInOrders(order.UniqueId);

						// With exactly one candidate, every tote is assigned to it, written to a
						// temp file, allocated on the server, and then the order is sent.
						if (tmp.Count == 1)
						{
							// It mean that there is only one bin in packing area and the system will try to allocate the order automatically
							string tmpfilename = System.IO.Path.GetTempFileName();
							using (System.IO.StreamWriter sw = new System.IO.StreamWriter(tmpfilename))
							{
								foreach (var tote in totes)
								{
									tote.CurrentLocationId = tmp[0].Id;

									// The format arguments put the tote id first, then the
									// separator character, then the location id.
									sw.WriteLine("{1}{0}{2}", '\u0014', tote.Id, tote.CurrentLocationId);
								}
							}

							DataAccessEx.AllocateTotes(tmpfilename, order.UniqueId);

							DataAccessEx.SendOrder(order);

							System.IO.File.Delete(tmpfilename);
						}
						else
						{
							// Get the totes now because some of them may changed
							totes = DataAccessEx.GetTotesInOrders(order.UniqueId);
							// Zero candidates or more than one means the user must place the totes
							// on the next screen.
							goToAllocate = true;
						}

						#endregion
					}
				}
				catch (WarehouseException x)
				{
					Logger.CreateLog(x);
					err = x;
				}
				finally
				{
					// Runs on both success and failure, so the progress dialog is always dismissed
					// on the UI thread.
					RunOnUiThread(delegate { progress.Dismiss();

						if (err != null)
						{
							this.DisplayDialog(GetString(Resource.String.error), err.Message, GetString(Resource.String.close), (a, b) =>
							{
								// A transaction-status error discards the local order and clears
								// the back stack down to NewOrderHeaderActivity once the dialog is
								// closed.
								if (err.Type == WarehouseExceptionType.TransactionStatus)
								{
									// go back to the first activity in warehouse
									order.Delete();

									var type = typeof(NewOrderHeaderActivity);
									Intent ll = new Intent(this, type);
									ActivityState.RemoveStatesUntilGetType(type.FullName);
									ll.AddFlags(ActivityFlags.ClearTop);
									StartActivity(ll);
								}
							});
							return;
						}

						#region go to next activity
						if(goToAllocate)
						{
							// A single tote opens LocateToteActivity, and any other count opens
							// LocateTotesActivity.
							Intent ll = new Intent(this, typeof(LocateTotesActivity));
							if (totes.Count == 1)
								ll = new Intent(this, typeof(LocateToteActivity));
							
							ll.PutExtra("OrdersIdIntent", order.UniqueId);
							StartActivity(ll);
							return;
						}

						// The order has been sent by this point, so the local copy is deleted
						// before moving on.
						order.Delete();

						// The pack workflow, or an order with nothing picked, returns to the
						// header screen. Otherwise PickPackSummaryActivity opens for the sent
						// order.
						if (Config.SystemWorkFlow.Contains("Pack") || order.Details.All(x => x.PickedQty == 0))
						{
							var type = typeof(NewOrderHeaderActivity);
							Intent ll = new Intent(this, type);
							ActivityState.RemoveStatesUntilGetType(type.FullName);
							ll.AddFlags(ActivityFlags.ClearTop);
							StartActivity(ll);
							return;
						}

						Intent intent = new Intent(this, typeof(PickPackSummaryActivity));
						intent.PutExtra("OrdersIdIntent", order.UniqueId);
						StartActivity(intent);
						#endregion
					});
				}
			});
		}

		void RefreshButton_Click(object sender, EventArgs e)
		{
			Refresh();
		}

		// Any exception from RefreshData ends with the same fixed message and leaves the list as
		// it was.
		private void Refresh()
		{
			ProgressDialog progress = ProgressDialog.Show(this, "", "Loading", true);
			System.Threading.ThreadPool.QueueUserWorkItem((state) =>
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
					RunOnUiThread(() => { progress.Dismiss();
						if (error)
						{
							this.DisplayDialog(GetString(Resource.String.error), "Error getting sites for picking");
							return;
						}
						RefreshUI();
					});
				}
			});
		}

		// Repeated refresh taps can queue overlapping work items, so the lock keeps their
		// reload-and-rebuild steps from interleaving.
		object lockObject = new object();
		void RefreshData()
		{
			lock (lockObject)
			{
				DataAccessEx.UpdateFullOrder(order);
				lines = new List<OrderDetailMasterEx>();

				// define the status of each line
				foreach (var d in order.Details)
				{
					// Only lines still at None get a computed status, so Closed or Canceled values
					// already on a line are kept here.
					if (d.Status == PickDetailStatus.None)
					{
						// Example: ordered 10 and picked 4, with some inventory at a picking site,
						// gives PartiallyPicked. Picked 10 gives Picked. No inventory gives
						// OutOfStock. Inventory only at non-picking sites gives Replenish.
						// Inventory at a picking site with nothing picked gives Open.
						if (d.OrderedQty <= d.PickedQty)
						{
							d.Status = PickDetailStatus.Picked;
						}
						else
						{
							if (d.Inventories.Count == 0)
								d.Status = PickDetailStatus.OutOfStock;
							else
							{
                                if (d.Inventories.All(x => !x.Site.UsedForPicking))
                                    d.Status = PickDetailStatus.Replenish;
                                else if (d.PickedQty > 0)
									d.Status = PickDetailStatus.PartiallyPicked;
								else
									d.Status = PickDetailStatus.Open;
							}
						}
					}

					// Fully picked lines are left out, so the list shows only differences.
					if (d.Status != PickDetailStatus.Picked)
						lines.Add(d);
				}
			}
		}

		private void RefreshUI()
		{
			detailsLV.Adapter = new LineAdapter(this, lines);
		}

        // Back returns a Canceled result and finishes. Every key press, Back or not, is reported
        // as handled.
        public override bool OnKeyDown([GeneratedEnum] Keycode keyCode, KeyEvent e)
        {
            if (keyCode == Keycode.Back)
            {
                Intent resultIntent = new Intent();
                SetResult(Result.Canceled, resultIntent);
                this.Finish();
            }

            return true;
        }

		private class LineAdapter : BaseAdapter
		{
			PickingDifferencesSummaryActivity activity;
			List<OrderDetailMasterEx> list;
			public LineAdapter(PickingDifferencesSummaryActivity context, List<OrderDetailMasterEx> list)
			{
				this.activity = context;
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
				return position;
			}

			public override View GetView(int position, View convertView, ViewGroup parent)
			{
				// A recycled view already has View_Click attached, so the handler is added only to
				// newly inflated views. Tag is reset on every call, so the handler always reads
				// the current line.
				bool newView = convertView == null;
				View view = convertView ?? activity.LayoutInflater.Inflate(Resource.Layout.PickDifferenceRow, parent, false);
				var line = list[position];

				var ordDesc = view.FindViewById<TextView>(Resource.Id.descText);
				var ordQty = view.FindViewById<TextView>(Resource.Id.ordered);
				var qty = view.FindViewById<TextView>(Resource.Id.picked);
				var mem = view.FindViewById<TextView>(Resource.Id.damaged);
				var price = view.FindViewById<TextView>(Resource.Id.textView1);
				var pending = view.FindViewById<TextView>(Resource.Id.pendingQty);
				var status = view.FindViewById<TextView>(Resource.Id.statusText);
				var reason = view.FindViewById<TextView>(Resource.Id.reasonText);
				ordDesc.Text = line.Product.Name;
				ordQty.Text = "Ordered: " + line.OrderedQty.ToString();
				// Picked and damaged total the Qty of detail records of each type, while
				// adjustments count records. Pending uses PickedQty: ordered 10 and picked 4 shows
				// "Pending: 6".
				qty.Text = "Picked: " + line.Details.Sum(x => x.Type == OrderDetailType.Picked ? x.Qty : 0).ToString();
				mem.Text = "Damaged: " + line.Details.Sum(x => x.Type == OrderDetailType.Damaged ? x.Qty : 0).ToString();
				price.Text = "Adjustments: " + line.Details.Count(x => x.Type == OrderDetailType.Adjustment).ToString();
				pending.Text = "Pending: " + (line.OrderedQty - line.PickedQty).ToString();

				if (line.Reason != null)
				{
					reason.Text = "Reason: " + line.Reason.Description;
					reason.Visibility = ViewStates.Visible;
				}
				else
					reason.Visibility = ViewStates.Gone;

				switch (line.Status)
				{
					case PickDetailStatus.Open:

						status.Text = "OPEN";
						status.SetTextColor(activity.Resources.GetColor(Resource.Color.sincronizado));
						break;
					case PickDetailStatus.PartiallyPicked:
						status.Text = "PARTIALLY PICKED";
						status.SetTextColor(activity.Resources.GetColor(Resource.Color.whitishyellow));
						break;
					case PickDetailStatus.Replenish:
						status.Text = "REPLENISH";
						status.SetTextColor(Android.Graphics.Color.Purple);
						break;
					case PickDetailStatus.OutOfStock:
						status.Text = "OUT OF STOCK";
						status.SetTextColor(activity.Resources.GetColor(Resource.Color.nosincronizado));
						break;
					case PickDetailStatus.Closed:
						status.Text = "CLOSED";
						status.SetTextColor(activity.Resources.GetColor(Resource.Color.nosincronizado));
						break;
					case PickDetailStatus.Picked:
						status.Text = "PICKED";
						status.SetTextColor(activity.Resources.GetColor(Resource.Color.totalmentesincronizado));
						break;
					case PickDetailStatus.Canceled:
						status.Text = "CANCELED";
						status.SetTextColor(activity.Resources.GetColor(Resource.Color.nosincronizado));
						break;
				}

				view.Tag = line;
				if (newView)
					view.Click += View_Click;

				return view;
			}

			void View_Click(object sender, EventArgs e)
			{
				View parent = (View)sender;
				OrderDetailMasterEx det = parent.Tag as OrderDetailMasterEx;

				activity.SelectAction(det);
			}
		}

		#region ActionPopup

		// Offers close or undo when something is picked, and cancel otherwise. Close and cancel
		// only change the in-memory status and redraw the list.
		private void SelectAction(OrderDetailMasterEx line)
		{
			List<string> actions = new List<string>();

			if (line.PickedQty > 0)
			{
				actions.Add("Close Line");
				actions.Add("Undo Picked Quantity");
			}
			else
			{
				actions.Add("Cancel line");
			}

			AlertDialog.Builder builder = new AlertDialog.Builder(this);
			builder.SetTitle(line.Product.Name);
			builder.SetItems(actions.ToArray(), delegate(object s1, DialogClickEventArgs e1)
			{
				// Guards the index into actions before it is used.
				if (e1.Which != -1)
				{
					string action = actions[e1.Which];
					if (action == "Close Line")
					{
						line.Status = PickDetailStatus.Closed;
						RefreshUI();
					}
					else if (action == "Cancel line")
					{
						line.Status = PickDetailStatus.Canceled;
						RefreshUI();
					}
					else if (action == "Undo Picked Quantity")
						Undo(line);
				}
			});


			builder.SetNegativeButton(GetString(Resource.String.close), (sender1, e2) => { });
			builder.SetCancelable(false);

			Android.App.AlertDialog dialog = builder.Create();
			dialog.Show();
		}

		// Nothing is deleted until the user confirms with yes.
		private void Undo(OrderDetailMasterEx line)
		{
			this.DisplayDialog(GetString(Resource.String.undo), "Are you sure you want to undo the quatity picked for this line?", false, GetString(Resource.String.yes), GetString(Resource.String.no), (a, b) =>
			{
				ContinueToUnpick(line);
			}, (a, b) => { });
		}

		// Deletes each detail record on the server, using the adjustment call for adjustments,
		// then removes it locally. It loops over a copy because removing from line.Details during
		// its own foreach would throw. If a deletion fails, records removed before it stay removed
		// and the status is not reset.
		private void ContinueToUnpick(OrderDetailMasterEx line)
		{
			ProgressDialog progress = ProgressDialog.Show(this, "", "Loading", true);

			System.Threading.ThreadPool.QueueUserWorkItem(state =>
			{
				string error = string.Empty;
				try
				{
					foreach (var det in line.Details.ToList())
					{
						if (det.Type == OrderDetailType.Adjustment)
							DataAccessEx.DeleteOrderDetailAdjustment(order, det, line.UniqueId);
						else
							DataAccessEx.DeleteOrderDetail(order, det, line.UniqueId);

						line.Details.Remove(det);
					}

					line.Status = PickDetailStatus.Open;
				}
				catch (Exception e)
				{
					Logger.CreateLog(e);
					error = e.Message;
				}
				finally
				{
					RunOnUiThread(() => { progress.Dismiss();
						ReleaseScanner();

						if (!string.IsNullOrEmpty(error))
						{
							this.DisplayDialog(GetString(Resource.String.error), error);
							return;
						}
						RefreshUI();
					});
				}
			});
		}

		#endregion

		// Any returning activity triggers a reload, whatever the request or result code.
		protected override void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data)
		{
			Refresh();
		}
	}
}
