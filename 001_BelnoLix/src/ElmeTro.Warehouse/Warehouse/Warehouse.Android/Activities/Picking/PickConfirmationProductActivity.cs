/*
 * Drives the pick-confirmation screen for one product line of a picking order: it loads the order
 * and the chosen master detail from intent extras, then fetches that master's details and
 * candidate stock from DataAccessEx. RefreshData filters and sorts that stock and groups details
 * and inventories into one Line per site. RefreshUI binds the lines to a nested pair of adapters.
 * Every change (pick, damaged, short, edit, delete) runs on a thread-pool thread, reloads the
 * data, then repaints on the UI thread, sharing one error dialog path. The last site acted on
 * travels back to the caller in the "SiteIdIntent" extra.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using DrameTia;

namespace BelnoLix
{
	/// <summary>
	/// Single-top, portrait-only activity that handles its own orientation and keyboard changes, so
	/// it is not recreated for them; it can also be started through the
	/// "elmetro.PickOrderConfirmation" action.
	/// </summary>
	[Activity(Label = "Pick Order", MainLauncher = false, ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait, ConfigurationChanges = Android.Content.PM.ConfigChanges.Orientation | Android.Content.PM.ConfigChanges.KeyboardHidden | Android.Content.PM.ConfigChanges.ScreenSize, LaunchMode = Android.Content.PM.LaunchMode.SingleTop, Exported = true)]
	[IntentFilter(new[] { "elmetro.PickOrderConfirmation" }, Categories = new[] { "android.intent.category.DEFAULT" })]
	public class PickConfirmationProductActivity : PickingActivity
	{
		Button refreshButton;
		Button doneButton;
		ListView detailsLV;
		TextView productName;
		TextView parameters;
		TextView qtyToPickTV;
		TextView qtyPickedTV;
		TextView swapped;

		// The master detail being picked, taken from the loaded order;
		// DataAccessEx.GetOrderDetails refreshes it in place, and its OrderedQty and PickedQty
		// drive every quantity cap on this screen.
		OrderDetailMasterEx master;
		// Candidate stock for the master after RefreshData has filtered and sorted it; it is
		// rebuilt on every refresh.
		List<SiteInventoryEx> inventories;
		// Per-site rows shown in the list, sorted by the site's PickingOrder; this list is
		// replaced, not mutated, on each refresh.
		List<Line> lines;

		// Id of the site of the last row acted on; it is returned to the caller however the screen
		// closes, and stays 0 if no row was touched.
		int lastBinSelected;

		// Views must be bound by InitializeActivity before the order fields are filled in, and the
		// data load starts only after the static header text is set.
		protected override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);

			InitializeActivity();

			orderId = Intent.GetStringExtra("OrderIdIntent");
			var masterId = Intent.GetStringExtra("MasterDetId");

			order = OrderEx.Find(orderId);
			master = order.Details.FirstOrDefault(x => x.UniqueId == masterId);

			productName.Text = master.Product.Name;
			// Turns the pipe-separated parameter string into one "name: value" per line, e.g.
			// "Size=L|Color=Red" becomes "Size: L" and "Color: Red" on two lines.
			parameters.Text = master.ParameterValueSt.Replace('|', '\n').Replace("=", ": ");

			// The "Swapped For" banner shows only when this master replaced another product.
			if (master.SwapFrom != null)
			{
				swapped.Visibility = ViewStates.Visible;
				swapped.Text = $"Swapped For: {master.SwapFrom.Name}";
			}
			else
				swapped.Visibility = ViewStates.Gone;

			FillPickingFields();
			Refresh();
		}

		// Inflates the layout, caches the views and wires both buttons before the base class runs
		// its own setup.
		protected override void InitializeActivity()
		{
			SetContentView(Resource.Layout.PickOrderConfirmation);
			this.RequestedOrientation = Android.Content.PM.ScreenOrientation.Portrait;

			refreshButton = FindViewById<Button>(Resource.Id.refreshButton);
			doneButton = FindViewById<Button>(Resource.Id.doneButton);
			detailsLV = FindViewById<ListView>(Resource.Id.detailsLV);
			productName = FindViewById<TextView>(Resource.Id.productName);
			parameters = FindViewById<TextView>(Resource.Id.parameters);
			qtyToPickTV = FindViewById<TextView>(Resource.Id.qtyToPickTV);
			qtyPickedTV = FindViewById<TextView>(Resource.Id.qtyPickedTV);
			swapped = FindViewById<TextView>(Resource.Id.swapped);

			refreshButton.Click += RefreshButton_Click;
			doneButton.Click += DoneButton_Click;

			base.InitializeActivity();
		}

		// Finishing with Ok and the last touched site id tells the caller the product was
		// confirmed.
		void DoneButton_Click(object sender, EventArgs e)
		{
			var data = new Intent();
			data.PutExtra("SiteIdIntent", lastBinSelected);
			SetResult(Result.Ok, data);
			Finish();
		}

		void RefreshButton_Click(object sender, EventArgs e)
		{
			Refresh();
		}

		// Loads data off the UI thread behind a modal progress dialog. Only WarehouseException is
		// caught and shown; on success the list is repainted.
		void Refresh()
		{
			var progress = ProgressDialog.Show(this, "", "Loading", true);
			ThreadPool.QueueUserWorkItem(state =>
			{
				WarehouseException ex = null;
				try
				{
					RefreshData();
				}
				catch (WarehouseException err)
				{
					Logger.CreateLog(err);
					ex = err;
				}
				finally
				{
					// The dialog is dismissed and the UI touched only through RunOnUiThread,
					// because this code runs on a pool thread.
					RunOnUiThread(() =>
					{
						progress.Dismiss();
						if (ex != null)
						{
							this.DisplayDialog(GetString(Resource.String.error), ex.Message, GetString(Resource.String.ok), (ss, ee) =>
							{
								// A TransactionStatus error deletes the local order and clears the
								// activity stack back to NewOrderHeaderActivity; a LineNotFound
								// error closes this screen as cancelled. Other error types only
								// show the message.
								if (ex.Type == WarehouseExceptionType.TransactionStatus)
								{
									order.Delete();

									var newWindow = typeof(NewOrderHeaderActivity);
									var intent = new Intent(this, newWindow);
									DrameTia.ActivityState.RemoveStatesUntilGetType(newWindow.FullName);
									intent.AddFlags(ActivityFlags.ClearTop);
									StartActivity(intent);
								}
								else if (ex.Type == WarehouseExceptionType.LineNotFound)
								{
									GoBack();
								}
							});
						}
						else
						{
							RefreshUI();
						}
					});
				}
			});
		}

		// Closes as Canceled but still reports the last touched site, the same as the hardware
		// back key.
		void GoBack()
		{
			var data = new Intent();
			data.PutExtra("SiteIdIntent", lastBinSelected);
			SetResult(Result.Canceled, data);
			Finish();
		}

		// Shows the ordered and picked totals and builds a fresh adapter from the current lines,
		// so every refresh replaces the whole list view content.
		void RefreshUI()
		{
			qtyToPickTV.Text = "Qty To Pick: " + master.OrderedQty;
			qtyPickedTV.Text = "Total Picked: " + master.PickedQty;

			detailsLV.Adapter = new OrderMastersAdapter(this, lines);
		}

		// Runs on a background thread, so it must not touch views. It reloads the master's
		// details, rebuilds the filtered inventory list, then regroups everything into lines by
		// site.
		void RefreshData()
		{
			DataAccessEx.GetOrderDetails(order.UniqueId, master);

			// Sort keys in order: stock with a non-zero Soli first, then sites used for picking,
			// then ascending PickingOrder. For example, a Soli 5 item at PickingOrder 9 comes
			// before a Soli 0 item at PickingOrder 1.
			inventories = DataAccessEx.GetInventoriesForOrderMaster(master).OrderBy(x => x.Soli != 0 ? 1 : 2).ThenBy(x => x.Site.UsedForPicking ? 1 : 2).ThenBy(x => x.Site.PickingOrder).ToList();
			var detailsAdjustments = master.Details.Where(x => x.Type == OrderDetailType.Adjustment).ToList();

			// Items are removed in place. The i-- after each RemoveAt makes the loop revisit the
			// same index, which now holds the next item, so none is skipped.
			for (var i = 0; i < inventories.Count; i++)
			{
				var item = inventories[i];

				// Stock that already has a short adjustment for the same site, product and QR id
				// is dropped, so a shorted bin stops offering quantity.
				var adj = detailsAdjustments.FirstOrDefault(x => x.SourceSite.Id == item.Site.Id && x.Product.Id == item.ProductId && x.QrUniqueId == item.QRUniqueId);
				if (adj != null)
				{
					inventories.RemoveAt(i);
					i--;
					continue;
				}

				// Stock tied to a Soli is kept only when it matches the master's Soli; Soli 0
				// stock is open to any master.
				if (item.Soli != 0 && item.Soli != master.Soli)
				{
					inventories.RemoveAt(i);
					i--;
					continue;
				}

				// Every parameter of the master must appear on the item, with the name matched
				// case-insensitively and the value matched exactly. The first mismatch removes the
				// item and breaks out, so the item is removed at most once.
				foreach (var pp in master.ParameterValue)
				{
					var param = item.ParameterValues.FirstOrDefault(x => x.Parameter.Name.ToLower() == pp.Key.ToLower());
					if (param == null || param.Value != pp.Value)
					{
						inventories.RemoveAt(i);
						i--;
						break;
					}
				}
			}

			// Details are grouped first, so every site that already has picks, damages or shorts
			// gets a row even if it has no remaining stock.
			lines = new List<Line>();

			foreach (var item in master.Details)
			{
				var line = lines.FirstOrDefault(x => x.Site.Id == item.SourceSite.Id);
				if (line == null)
				{
					line = new Line { Site = item.SourceSite, Details = new List<OrderDetailEx>(), Inventories = new List<SiteInventoryEx>() };
					lines.Add(line);
				}

				line.Details.Add(item);
			}

			// Only stock at sites used for picking becomes a row, either joining the row of an
			// existing detail site or opening a new one.
			foreach (var item in inventories)
			{
				if (item.Site.UsedForPicking)
				{
					var line = lines.FirstOrDefault(x => x.Site.Id == item.Siteid);
					if (line == null)
					{
						line = new Line { Site = item.Site, Details = new List<OrderDetailEx>(), Inventories = new List<SiteInventoryEx>() };
						lines.Add(line);
					}

					line.Inventories.Add(item);
				}
			}

			// Rows appear in site PickingOrder, whatever order the details and stock were found
			// in.
			lines = lines.OrderBy(x => x.Site.PickingOrder).ToList();
		}

		// Opens the swap screen for the master under request code 123, which OnActivityResult
		// checks; the line argument is not sent.
		void Swap(Line line)
		{
			var intent = new Intent(this, typeof(SwapActivity));
			intent.PutExtra("OrderIdIntent", order.UniqueId);
			intent.PutExtra("MasterDetId", master.UniqueId);

			StartActivityForResult(intent, 123);
		}

		// Records the site as the last touched bin, then records a short for all of that row's
		// stock.
		void Adjust(Line line)
		{
			lastBinSelected = line.Site.Id;

			ContinueAdjustment(line.Inventories, line.Site);
		}

		// Adds a short (Adjustment) detail for the site, then reloads. An error from the add takes
		// priority over one from the reload. Scanner and UI are released and repainted even when
		// an error is shown.
		void ContinueAdjustment(List<SiteInventoryEx> selected, SiteEx site)
		{
			var progress = ProgressDialog.Show(this, "", "Loading", true);
			ThreadPool.QueueUserWorkItem(state =>
			{
				WarehouseException ex = null;
				try
				{
					// The short amount is the row's stock converted into the master's unit and
					// capped to what is still to pick. For example, 24 units with a conversion of
					// 12 gives 2; with 5 ordered and 4 picked it is capped to 1, and a negative
					// remainder gives 0.
					double qty = selected.Sum(x => x.Qty);
					if (master.UoM != null)
						qty /= master.UoM.Conversion;

					if (qty > master.OrderedQty - master.PickedQty)
						qty = master.OrderedQty - master.PickedQty;
					if (qty < 0)
						qty = 0;

					// The adjustment carries the shortfall only in ExpectedQty, with Qty 0, the
					// same source and target site, and no QR id, parameters or Soli.
					var orderDetailEx = new OrderDetailEx
					{
						Product = master.Product,
						ExpectedQty = qty,
						Qty = 0,
						UoM = master.UoM,
						SourceSite = site,
						TargetSite = site,
						QrUniqueId = "",
						ParameterValues = new List<ParameterValue>(),
						Type = OrderDetailType.Adjustment,
						Soli = 0,
					};

					DataAccessEx.AddOrderDetailAdjustment(order, orderDetailEx, master.UniqueId);
				}
				catch (WarehouseException err)
				{
					Logger.CreateLog(err);
					ex = err;
				}

				// The reload runs whether or not the add failed, so the screen reflects the server
				// state either way.
				try
				{
					RefreshData();
				}
				catch (WarehouseException err)
				{
					// A reload error is kept only when the add itself succeeded.
					if (ex == null)
						ex = err;
				}
				finally
				{
					RunOnUiThread(() =>
					{
						progress.Dismiss();
						ReleaseScanner();
						RefreshUI();
						if (ex != null)
						{
							this.DisplayDialog(GetString(Resource.String.error), ex.Message, GetString(Resource.String.ok), (ss, ee) =>
							{
								if (ex.Type == WarehouseExceptionType.TransactionStatus)
								{
									order.Delete();

									var newWindow = typeof(NewOrderHeaderActivity);
									var intent = new Intent(this, newWindow);
									DrameTia.ActivityState.RemoveStatesUntilGetType(newWindow.FullName);
									intent.AddFlags(ActivityFlags.ClearTop);
									StartActivity(intent);
								}
								else if (ex.Type == WarehouseExceptionType.LineNotFound)
								{
									GoBack();
								}
							});
						}
					});
				}
			});
		}


		// Removes a short adjustment (the "UNDO" button) and reloads, using the same error
		// priority and UI handling as ContinueAdjustment.
		void ContinueDeletingAdjustment(OrderDetailEx detail)
		{
			var progress = ProgressDialog.Show(this, "", "Loading", true);
			ThreadPool.QueueUserWorkItem(state =>
			{
				WarehouseException ex = null;
				try
				{
					DrameTia.DataAccessEx.DeleteOrderDetailAdjustment(order, detail, master.UniqueId);
				}
				catch (WarehouseException err)
				{
					Logger.CreateLog(err);
					ex = err;
				}

				try
				{
					RefreshData();
				}
				catch (WarehouseException err)
				{
					if (ex == null)
						ex = err;
				}
				finally
				{
					RunOnUiThread(() =>
					{
						progress.Dismiss();
						ReleaseScanner();
						RefreshUI();
						if (ex != null)
						{
							this.DisplayDialog(GetString(Resource.String.error), ex.Message, GetString(Resource.String.ok), (ss, ee) =>
							{
								if (ex.Type == WarehouseExceptionType.TransactionStatus)
								{
									order.Delete();

									var newWindow = typeof(NewOrderHeaderActivity);
									var intent = new Intent(this, newWindow);
									DrameTia.ActivityState.RemoveStatesUntilGetType(newWindow.FullName);
									intent.AddFlags(ActivityFlags.ClearTop);
									StartActivity(intent);
								}
								else if (ex.Type == WarehouseExceptionType.LineNotFound)
								{
									GoBack();
								}
							});
						}
					});
				}
			});
		}


		// Prompts for a damaged quantity at this row's site and sends it to the warehouse's
		// damaged area. The Actions menu offers "Damaged" only when the row has stock, so at least
		// one grouped inventory exists.
		void AddDamaged(Line line)
		{
			lastBinSelected = line.Site.Id;

			AlertDialog.Builder alert = new AlertDialog.Builder(this);
			alert.SetTitle("Picking");

			LayoutInflater inflater = LayoutInflater.From(this);
			View view = inflater.Inflate(Resource.Layout.EnterPickAmount, null);

			// Merges the row's stock by QR id into copies, adding up quantities, so each QR item
			// appears once. The copies leave the row's own inventories unchanged.
			List<SiteInventoryEx> inventories = new List<SiteInventoryEx>();
			foreach (var item in line.Inventories)
			{
				var mainInventory = inventories.FirstOrDefault(x => x.QRUniqueId == item.QRUniqueId);
				if (mainInventory == null)
				{
					mainInventory = new SiteInventoryEx(item);
					inventories.Add(mainInventory);
				}
				else
				{
					mainInventory.Qty += item.Qty;
				}
			}
			// The first QR group is preselected.
			var inv = inventories[0];

			var qtyTV = view.FindViewById<EditText>(Resource.Id.qtyTV);
			// Damaged quantity defaults to 1, not to the available amount.
			qtyTV.Text = "1";
			qtyTV.SetSelectAllOnFocus(true);

			var uomTV = view.FindViewById<TextView>(Resource.Id.uomTV);
			uomTV.Text = master.UoM != null ? master.UoM.Name : "";

			var productNameTV = view.FindViewById<Button>(Resource.Id.parameters);
			productNameTV.Text = inv.ParameterValueToString(false, false);

			// The picker button only opens a choice list when there is more than one QR group.
			if (inventories.Count > 1)
			{
				productNameTV.Click += (a, b) =>
				{
					SelectItem(inventories, selected =>
					{
						inv = selected;
					});
				};
			}

			var cleanTV = view.FindViewById<Button>(Resource.Id.toSiteTV);
			cleanTV.Visibility = ViewStates.Gone;

			qtyTV.RequestFocus();

			alert.SetView(view);
			alert.SetPositiveButton(GetString(Resource.String.ok), (sender1, e1) =>
								{
									try
									{
										double qty = string.IsNullOrEmpty(qtyTV.Text) ? 0 : Convert.ToDouble(qtyTV.Text);
										if (qty == 0)
											return;

										// A damaged entry moves stock from the chosen item's site
										// to the damaged area's site. An empty or zero quantity
										// does nothing, and a parse failure is only logged.
										ContinueAdding(qty, inv, OrderDetailType.Damaged, Warehouse.MyWarehouse.DamagedArea.Site);
									}
									catch (Exception ex)
									{
										Logger.CreateLog(ex);
									}
								});

			alert.SetNegativeButton(GetString(Resource.String.cancel), (sender1, e1) =>
								{

								});

			alert.SetCancelable(false);

			var dialog = alert.Create();
			dialog.Show();
			dialog.Window.SetSoftInputMode(SoftInput.StateVisible | SoftInput.AdjustResize);
		}

		// Prompts for a pick quantity at this row's site and records it as Picked into the order's
		// own site. It is reached from the add button, which is enabled only when the row has
		// stock.
		void AddDetail(Line line)
		{
			lastBinSelected = line.Site.Id;

			AlertDialog.Builder alert = new AlertDialog.Builder(this);
			alert.SetTitle("Picking");

			LayoutInflater inflater = LayoutInflater.From(this);
			View view = inflater.Inflate(Resource.Layout.EnterPickAmount, null);

			List<SiteInventoryEx> inventories = new List<SiteInventoryEx>();
			foreach (var item in line.Inventories)
			{
				var mainInventory = inventories.FirstOrDefault(x => x.QRUniqueId == item.QRUniqueId);
				if (mainInventory == null)
				{
					mainInventory = new SiteInventoryEx(item);
					inventories.Add(mainInventory);
				}
				else
				{
					mainInventory.Qty += item.Qty;
				}
			}
			var inv = inventories[0];
			// The default is the first QR group's stock capped to the remaining order quantity.
			// For example, 10 in stock with 6 ordered and 2 picked gives 4; when nothing remains
			// it falls back to 1.
			double qtyToPick = inv.Qty;

			if (qtyToPick > master.OrderedQty - master.PickedQty)
			{
				if (master.OrderedQty - master.PickedQty > 0)
					qtyToPick = master.OrderedQty - master.PickedQty;
				else
					qtyToPick = 1;
			}

			var qtyTV = view.FindViewById<EditText>(Resource.Id.qtyTV);
			qtyTV.Text = qtyToPick.ToString();
			qtyTV.SetSelectAllOnFocus(true);

			var uomTV = view.FindViewById<TextView>(Resource.Id.uomTV);
			uomTV.Text = master.UoM != null ? master.UoM.Name : "";

			var productNameTV = view.FindViewById<Button>(Resource.Id.parameters);
			productNameTV.Text = inv.ParameterValueToString(false, false);

			// Choosing another QR item recomputes the default with the same cap and overwrites the
			// quantity field.
			if (line.Inventories.Count > 1)
			{
				productNameTV.Click += (a, b) =>
				{
					SelectItem(inventories, selected =>
					{
						inv = selected;
						double selectedQty = inv.Qty;

						if (selectedQty > master.OrderedQty - master.PickedQty)
						{
							if (master.OrderedQty - master.PickedQty > 0)
								selectedQty = master.OrderedQty - master.PickedQty;
							else
								selectedQty = 1;
						}

						qtyTV.Text = selectedQty.ToString();
					});
				};
			}

			var cleanTV = view.FindViewById<Button>(Resource.Id.toSiteTV);
			cleanTV.Visibility = ViewStates.Gone;

			qtyTV.RequestFocus();

			alert.SetView(view);
			alert.SetPositiveButton(GetString(Resource.String.ok), (sender1, e1) =>
								{
									try
									{
										// An empty or zero entry closes the dialog without saving;
										// text that is not a number throws, and the error is only
										// logged.
										double qty = string.IsNullOrEmpty(qtyTV.Text) ? 0 : Convert.ToDouble(qtyTV.Text);
										if (qty == 0)
											return;

										ContinueAdding(qty, inv, OrderDetailType.Picked, order.Site);
									}
									catch (Exception ex)
									{
										Logger.CreateLog(ex);
									}
								});

			alert.SetNegativeButton(GetString(Resource.String.cancel), (sender1, e1) =>
								{

								});

			alert.SetCancelable(false);

			var dialog = alert.Create();
			dialog.Show();
			dialog.Window.SetSoftInputMode(SoftInput.StateVisible | SoftInput.AdjustResize);
		}

		// Saves a Picked or Damaged detail for the chosen stock item, reloads, then repaints on
		// the UI thread, with the same error handling and priority as the other background
		// operations.
		void ContinueAdding(double qty, SiteInventoryEx inv, OrderDetailType type, SiteEx targetSite)
		{
			var progress = ProgressDialog.Show(this, "", "Loading", true);
			ThreadPool.QueueUserWorkItem(state =>
			{
				WarehouseException ex = null;
				try
				{
					OrderDetailEx detail = new OrderDetailEx
					{
						Product = master.Product,
						ExpectedQty = qty,
						Qty = qty,
						UoM = master.UoM,
						SourceSite = inv.Site,
						TargetSite = targetSite,
						QrUniqueId = inv.QRUniqueId,
						ParameterValues = inv.ParameterValues,
						Type = type,
					};

					// If the master already has a detail with the same source site, target site,
					// type and QR id, the new detail takes its UniqueId before it is passed to
					// AddOrderDetail.
					var current = master.Details.FirstOrDefault(x => x.SourceSite.Id == detail.SourceSite.Id &&
																x.TargetSite.Id == detail.TargetSite.Id &&
																x.Type == detail.Type &&
																x.QrUniqueId == detail.QrUniqueId);

					if (current != null)
						detail.UniqueId = current.UniqueId;

					DataAccessEx.AddOrderDetail(order, detail, master.UniqueId);
				}
				catch (WarehouseException err)
				{
					Logger.CreateLog(err);
					ex = err;
				}

				// The reload runs even after a failed add, so the list matches the stored state.
				try
				{
					RefreshData();
				}
				catch (WarehouseException err)
				{
					if (ex == null)
						ex = err;
				}

				RunOnUiThread(() =>
				{
					progress.Dismiss();
					ReleaseScanner();
					RefreshUI();
					if (ex != null)
					{
						this.DisplayDialog(GetString(Resource.String.error), ex.Message, GetString(Resource.String.ok), (ss, ee) =>
						{
							if (ex.Type == WarehouseExceptionType.TransactionStatus)
							{
								order.Delete();

								var newWindow = typeof(NewOrderHeaderActivity);
								var intent = new Intent(this, newWindow);
								DrameTia.ActivityState.RemoveStatesUntilGetType(newWindow.FullName);
								intent.AddFlags(ActivityFlags.ClearTop);
								StartActivity(intent);
							}
							else if (ex.Type == WarehouseExceptionType.LineNotFound)
							{
								GoBack();
							}
						});
					}
				});
			});
		}

		// Shows a single-choice list of the inventories' parameter strings. The callback runs only
		// when OK is pressed after a selection; OK with no choice does nothing.
		void SelectItem(List<SiteInventoryEx> inventories, Action<SiteInventoryEx> action)
		{
			var alert = new AlertDialog.Builder(this);
			alert.SetTitle("Select Item");

			// -1 means no row selected yet; it is updated on each tap and read when OK is pressed.
			var which = -1;

			alert.SetSingleChoiceItems(inventories.Select(x => x.ParameterValueToString(false, false)).ToArray(), which, (s1, e1) => { which = e1.Which; });
			alert.SetCancelable(false);
			alert.SetPositiveButton(GetString(Resource.String.ok), (s2, e2) =>
			{
				if (which > -1)
				{
					action(inventories[which]);
				}
			});

			var dialog = alert.Create();
			dialog.Show();
		}

		// Only a successful swap (request 123) closes this screen, passing Ok upward; any other
		// result leaves it open.
		protected override void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data)
		{
			if (resultCode == Result.Ok && requestCode == 123)
			{
				var resultIntent = new Intent();
				SetResult(Result.Ok, resultIntent);
				Finish();
			}
		}

		// Handles a tap on a detail's quantity button. Adjustments are undone at once; picked and
		// damaged details open an edit dialog where 0 deletes the detail.
		void EditLine(Line line, OrderDetailEx detail)
		{
			// Short rows show "UNDO" instead of a number, so tapping one removes the adjustment
			// without prompting.
			if (detail.Type == OrderDetailType.Adjustment)
			{
				ContinueDeletingAdjustment(detail);
				return;
			}

			AlertDialog.Builder alert = new AlertDialog.Builder(this);
			alert.SetTitle("Edit");

			LayoutInflater inflater = LayoutInflater.From(this);

			View view = inflater.Inflate(Resource.Layout.EnterPickAmount, null);

			var inv = line.Inventories.FirstOrDefault(x => x.QRUniqueId == detail.QrUniqueId);
			if (inv == null)
			{
				inv = new SiteInventoryEx
				{
					Qty = 0,
					QRUniqueId = detail.QrUniqueId,
					ParameterValues = detail.ParameterValues,
					ProductId = detail.Product.Id,
					Siteid = detail.SourceSite.Id,
					Soli = detail.Soli,
				};
			}

			var qtyTV = view.FindViewById<EditText>(Resource.Id.qtyTV);
			qtyTV.Text = detail.Qty.ToString();
			qtyTV.SetSelectAllOnFocus(true);

			var uomTV = view.FindViewById<TextView>(Resource.Id.uomTV);
			uomTV.Text = master.UoM != null ? master.UoM.Name : "";

			var productNameTV = view.FindViewById<Button>(Resource.Id.parameters);
			productNameTV.Text = inv.ParameterValueToString(false, false);
			productNameTV.Enabled = true;

			var cleanTV = view.FindViewById<Button>(Resource.Id.toSiteTV);
			cleanTV.Visibility = ViewStates.Gone;

			qtyTV.RequestFocus();

			alert.SetView(view);
			alert.SetPositiveButton(GetString(Resource.String.ok), (sender1, e1) =>
			{
				try
				{
					// Entering 0 or leaving the field empty deletes the detail instead of editing
					// it.
					double qty = string.IsNullOrEmpty(qtyTV.Text) ? 0 : Convert.ToDouble(qtyTV.Text);
					if (qty == 0)
					{
						ContinueDeleting(master, detail);
						return;
					}

					// The replacement keeps the original type and target site but takes the source
					// from the row's site and the QR id, parameters and Soli from the matched
					// inventory.
					OrderDetailEx newDetail = new OrderDetailEx
					{
						Product = master.Product,
						ExpectedQty = qty,
						Qty = qty,
						UoM = master.UoM,
						SourceSite = line.Site,
						TargetSite = detail.TargetSite,
						QrUniqueId = inv.QRUniqueId,
						ParameterValues = inv.ParameterValues,
						Type = detail.Type,
						Soli = inv.Soli,
					};

					ContinueEditing(master, detail, newDetail);
				}
				catch (Exception ex)
				{
					Logger.CreateLog(ex);
				}
			});

			alert.SetNegativeButton(GetString(Resource.String.cancel), (sender1, e1) =>
			{

			});

			alert.SetCancelable(false);

			var dialog = alert.Create();
			dialog.Show();
			dialog.Window.SetSoftInputMode(SoftInput.StateVisible | SoftInput.AdjustResize);
		}

		// Sends the old and new versions of a detail to EditOrderDetail, then reloads and
		// repaints, with the same error handling as the other background operations.
		void ContinueEditing(OrderDetailMasterEx master, OrderDetailEx detail, OrderDetailEx newDetail)
		{
			var progress = ProgressDialog.Show(this, "", "Loading", true);
			ThreadPool.QueueUserWorkItem(state =>
			{
				WarehouseException ex = null;
				try
				{
					// Looks for a different detail with the same key as the edited one; if found,
					// the new detail takes that detail's UniqueId. The UniqueId check stops the
					// edited detail from matching itself.
					OrderDetailEx current = master.Details.FirstOrDefault(x => x.SourceSite.Id == detail.SourceSite.Id &&
																				x.TargetSite.Id == detail.TargetSite.Id &&
																				x.Type == detail.Type &&
																				x.QrUniqueId == detail.QrUniqueId &&
																				x.UniqueId != detail.UniqueId);
					if (current != null)
						newDetail.UniqueId = current.UniqueId;

					DrameTia.DataAccessEx.EditOrderDetail(order, detail, newDetail, master.UniqueId);
				}
				catch (WarehouseException err)
				{
					Logger.CreateLog(err);
					ex = err;
				}

				try
				{
					RefreshData();
				}
				catch (WarehouseException err)
				{
					if (ex == null)
						ex = err;
				}

				RunOnUiThread(() =>
				{
					progress.Dismiss();
					ReleaseScanner();
					RefreshUI();
					if (ex != null)
					{
						this.DisplayDialog(GetString(Resource.String.error), ex.Message, GetString(Resource.String.ok), (ss, ee) =>
						{
							if (ex.Type == WarehouseExceptionType.TransactionStatus)
							{
								order.Delete();

								var newWindow = typeof(NewOrderHeaderActivity);
								var intent = new Intent(this, newWindow);
								DrameTia.ActivityState.RemoveStatesUntilGetType(newWindow.FullName);
								intent.AddFlags(ActivityFlags.ClearTop);
								StartActivity(intent);
							}
							else if (ex.Type == WarehouseExceptionType.LineNotFound)
							{
								GoBack();
							}
						});
					}
				});
			});
		}

		// Deletes one picked or damaged detail and reloads, with the error from the delete winning
		// over one from the reload.
		void ContinueDeleting(OrderDetailMasterEx master, OrderDetailEx detail)
		{
			var progress = ProgressDialog.Show(this, "", "Loading", true);
			ThreadPool.QueueUserWorkItem(state =>
			{
				WarehouseException ex = null;
				try
				{
					DrameTia.DataAccessEx.DeleteOrderDetail(order, detail, master.UniqueId);
				}
				catch (WarehouseException err)
				{
					Logger.CreateLog(err);
					ex = err;
				}

				try
				{
					RefreshData();
				}
				catch (WarehouseException err)
				{
					if (ex == null)
						ex = err;
				}
				finally
				{
					RunOnUiThread(() =>
					{
						progress.Dismiss();
						ReleaseScanner();
						RefreshUI();
						if (ex != null)
						{
							this.DisplayDialog(GetString(Resource.String.error), ex.Message, GetString(Resource.String.ok), (ss, ee) =>
							{
								if (ex.Type == WarehouseExceptionType.TransactionStatus)
								{
									order.Delete();

									var newWindow = typeof(NewOrderHeaderActivity);
									var intent = new Intent(this, newWindow);
									DrameTia.ActivityState.RemoveStatesUntilGetType(newWindow.FullName);
									intent.AddFlags(ActivityFlags.ClearTop);
									StartActivity(intent);
								}
								else if (ex.Type == WarehouseExceptionType.LineNotFound)
								{
									GoBack();
								}
							});
						}
					});
				}
			});
		}

		// Back finishes as Canceled with the last touched site. Returning true for every key means
		// this activity consumes all key-down events, including back.
		public override bool OnKeyDown([GeneratedEnum] Keycode keyCode, KeyEvent e)
		{
			if (keyCode == Keycode.Back)
			{
				var data = new Intent();
				data.PutExtra("SiteIdIntent", lastBinSelected);
				SetResult(Result.Canceled, data);
				Finish();
			}

			return true;
		}

		// Handles a scanner decode on the UI thread. A valid bin barcode for a site that has a row
		// picks that site's first QR item straight away, with no dialog.
		public override void OnDecodeDataQR(object sender, EventArgs e)
		{
			RunOnUiThread(() =>
			{
				Logger.CreateLog("NewItemReceiptActivity OnDecodeData");
				SetScannerWorking();

				try
				{
					var decoder = sender as BarcodeDecoder;
					if (!decoder.IsValid)
					{
						this.DisplayDialog(GetString(Resource.String.warning), "The scanned barcode is not in the correct format");
						ReleaseScanner();
						return;
					}

					// Only bin barcodes are accepted; any other valid code just shows a warning.
					if (decoder.IsBin)
					{
						var site = SiteEx.FindScannedSite(decoder);
						if (site == null)
						{
							this.DisplayDialog(GetString(Resource.String.warning), "Scanned site not found");
							ReleaseScanner();
							return;
						}

						// A site that is known but has no row (no stock and no details for this
						// master) cannot be picked from.
						var line = lines.FirstOrDefault(x => x.Site.Id == site.Id);
						if (line == null)
						{
							this.DisplayDialog(GetString(Resource.String.warning), "The scanned location is not available to pick");
							ReleaseScanner();
							return;
						}

						// Assumes the matched row has stock. The quantity is the sum over every
						// inventory sharing the first item's QR id, capped the same way as in
						// AddDetail.
						var inv = line.Inventories[0];
						var selected = line.Inventories.Where(x => x.QRUniqueId == inv.QRUniqueId).ToList();

						double qty = selected.Sum(x => x.Qty);
						if (qty > master.OrderedQty - master.PickedQty)
						{
							if (master.OrderedQty - master.PickedQty > 0)
								qty = master.OrderedQty - master.PickedQty;
							else
								qty = 1;
						}

						ContinueAdding(qty, inv, OrderDetailType.Picked, order.Site);
					}
					else
					{
						this.DisplayDialog(GetString(Resource.String.warning), "Please scan a Location barcode");
					}
				}
				catch (Exception ex)
				{
					ActivityExtensionMethods.ManageException(ex);
				}

				ReleaseScanner();
			});
		}

		// One site row: the site, the master's details whose source is that site, and the filtered
		// stock held there. It derives from Java.Lang.Object so the adapter's GetItem can return
		// it.
		class Line : Java.Lang.Object
		{
			public SiteEx Site { get; set; }
			public List<OrderDetailEx> Details { get; set; }
			public List<SiteInventoryEx> Inventories { get; set; }
		}

		// Outer list adapter with one view per site row, each holding a nested list of that site's
		// details.
		class OrderMastersAdapter : BaseAdapter
		{
			PickConfirmationProductActivity activity;
			List<Line> list;
			List<OrderDetailsAdapter> adapters;

			public OrderMastersAdapter(PickConfirmationProductActivity context, List<Line> list)
			{
				activity = context;
				this.list = list;

				// Child adapters are built once per data set and matched to rows by position. This
				// is valid because RefreshUI builds a new adapter whenever lines changes.
				adapters = new List<OrderDetailsAdapter>();
				foreach (var item in list)
				{
					adapters.Add(new OrderDetailsAdapter(activity, item));
				}
			}

			public override int Count
			{
				get
				{
					return list.Count;
				}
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
				var isNew = convertView == null;
				View view = convertView ?? activity.LayoutInflater.Inflate(Resource.Layout.PickOrderConfirmationRowSiteItem, parent, false);

				var line = list[position];

				var actionButton = view.FindViewById<Button>(Resource.Id.actionButton);
				var nameTV = view.FindViewById<TextView>(Resource.Id.nameTV);
				var limitTV = view.FindViewById<TextView>(Resource.Id.limitTV);
				var qtyTV = view.FindViewById<TextView>(Resource.Id.qtyPickedTV);
				var statusTV = view.FindViewById<TextView>(Resource.Id.statusTV);
				var addButton = view.FindViewById<Button>(Resource.Id.addButton);
				var lv = view.FindViewById<NonScrollListView>(Resource.Id.container);

				// Available stock is shown in raw inventory quantity, with the master's unit name
				// appended after it.
				double available = line.Inventories.Sum(x => x.Qty);

				nameTV.Text = line.Site.Name;
				limitTV.Text = "Available: " + available;
				// The picked total counts only Picked details; damaged and short rows add nothing
				// here.
				qtyTV.Text = "Total Picked: " + line.Details.Sum(x => x.Type == OrderDetailType.Picked ? x.Qty : 0);

				if (activity.master.UoM != null)
					limitTV.Text = limitTV.Text + " " + activity.master.UoM.Name;

				statusTV.Text = "";

				// Adding is allowed only when the site has stock, and either the config allows
				// over-picking or the master still has quantity to pick.
				addButton.Enabled = line.Inventories.Count > 0 && (Config.PickMoreThanOrdered || activity.master.OrderedQty - activity.master.PickedQty > 0);
				// For a master that is already a swap, the actions button works only at sites with
				// stock.
				actionButton.Enabled = activity.master.SwapFrom == null || line.Inventories.Count > 0;

				lv.Adapter = adapters[position];
				addButton.Tag = line;
				actionButton.Tag = line;

				// Recycled views already have their handlers. The handlers read the row from the
				// button's Tag, which is reset on every bind, so they always act on the row
				// currently shown.
				if (isNew)
				{
					addButton.Click += AddButton_Click;
					actionButton.Click += ActionButton_Click;
				}

				return view;
			}

			/// <summary>
			/// Builds the Actions menu for a site row from the master and row state and dispatches
			/// the chosen label.
			/// </summary>
			void ActionButton_Click(object sender, EventArgs e)
			{
				var line = (sender as View).Tag as Line;
				var actions = new List<string>();

				// Swap is offered only for a master that is not already a swap and whose product
				// is not Allocated; with the Brareno customization it is also hidden on transfer
				// orders.
				if (activity.master.SwapFrom == null && activity.master.Product.ItemType != ProductType.Allocated)
				{
					if (!Config.BrarenoCustomization || activity.order.OrderType != OrderType.TransferOrder)
						actions.Add("Swap");
				}

				// Damaged and Short need stock at the site, and Short is offered only while the
				// site has no adjustment yet.
				if (line.Inventories.Count > 0)
				{
					actions.Add("Damaged");

					var added = activity.master.Details.FirstOrDefault(x => x.Type == OrderDetailType.Adjustment && x.SourceSite.Id == line.Site.Id);
					if (added == null)
						actions.Add("Short");
				}

				AlertDialog.Builder alert = new AlertDialog.Builder(activity);
				alert.SetTitle("Actions");

				alert.SetItems(actions.ToArray(), (s1, e1) =>
				{
					if (e1.Which != -1)
					{
						switch (actions[e1.Which])
						{
							case "Swap":
								activity.Swap(line);
								break;
							case "Damaged":
								activity.AddDamaged(line);
								break;
							case "Short":
								activity.Adjust(line);
								break;
						}
					}
				});

				alert.SetNegativeButton(activity.GetString(Resource.String.cancel), (a, b) => { });

				alert.SetCancelable(false);

				var dialog = alert.Create();
				dialog.Show();
			}

			void AddButton_Click(object sender, EventArgs e)
			{
				var line = (sender as View).Tag as Line;
				activity.AddDetail(line);
			}
		}

		// Inner list adapter that renders one site row's details, labelled and coloured by detail
		// type.
		class OrderDetailsAdapter : BaseAdapter
		{
			PickConfirmationProductActivity activity;
			Line line;
			bool showTote;

			public OrderDetailsAdapter(PickConfirmationProductActivity context, Line line)
			{
				activity = context;
				this.line = line;

				// The target-site (tote) label is shown only when more than one tote exists; the
				// count is read when the adapter is built.
				showTote = Tote.Totes.Count > 1;
			}

			public override int Count
			{
				get
				{
					return line.Details.Count;
				}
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
				var isNew = convertView == null;
				View view = convertView ?? activity.LayoutInflater.Inflate(Resource.Layout.PickOrderConfirmationRowDetailItem, parent, false);

				var detail = line.Details[position];

				var productTV = view.FindViewById<TextView>(Resource.Id.parameters);
				var parametersTV = view.FindViewById<TextView>(Resource.Id.parametersTV);
				var qtyButton = view.FindViewById<Button>(Resource.Id.qtyButton);
				var toSiteTV = view.FindViewById<TextView>(Resource.Id.toSiteTV);

				productTV.Text = detail.ParameterValuesToString();
				qtyButton.Text = detail.Qty.ToString();

				toSiteTV.Text = detail.TargetSite.Name;
				toSiteTV.Visibility = showTote ? ViewStates.Visible : ViewStates.Gone;

				// Each detail type gets its own label and background. Adjustments replace the
				// quantity with "UNDO", matching the immediate undo in EditLine.
				switch (detail.Type)
				{
					case OrderDetailType.Picked:
						parametersTV.Text = "Qty Picked";
						qtyButton.SetBackgroundResource(Resource.Drawable.orderscreendetailborder);
						break;
					case OrderDetailType.Damaged:
						parametersTV.Text = "Qty Damaged";
						qtyButton.SetBackgroundResource(Resource.Drawable.orderscreendetailborderdamaged);
						break;
					case OrderDetailType.Adjustment:
						parametersTV.Text = "Short";
						qtyButton.Text = "UNDO";
						qtyButton.SetBackgroundResource(Resource.Drawable.orderscreendetailborderadjusted);
						break;
				}

				qtyButton.Tag = detail;

				// As in the outer adapter, the click handler is attached once per inflated view
				// and reads the current detail from the Tag.
				if (isNew)
				{
					qtyButton.Click += QtyButton_Click;
				}

				return view;
			}

			/// <summary>
			/// Passes this adapter's row and the tapped detail to EditLine, which decides between
			/// undo, edit and delete.
			/// </summary>
			void QtyButton_Click(object sender, EventArgs e)
			{
				var detail = (sender as View).Tag as OrderDetailEx;
				activity.EditLine(line, detail);
			}
		}
	}
}
