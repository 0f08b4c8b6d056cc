/*
 * Shows, for one order and one source site, each order line that has matching stock or recorded
 * work at that site, and lets the user pick, mark damaged, mark short, swap, edit or undo.
 * OnCreate loads the order and site from the intent, and Refresh then builds the `lines` list on a
 * thread-pool thread through RefreshData before RefreshUI binds it on the UI thread. Every change
 * follows one pattern: show a progress dialog, call DataAccessEx in the background, rebuild with
 * RefreshData, then on the UI thread dismiss the dialog, release the scanner, rebind and report
 * any error. A TransactionStatus error deletes the order and returns to NewOrderHeaderActivity.
 * Barcode scans find the scanned product's line and add a Picked detail without a dialog.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using DrameTia;

namespace BelnoLix
{
	/// <summary>
	/// The activity is reached through the "elmetro.PickOrderConfirmation" action, runs SingleTop
	/// in portrait, and handles orientation and keyboard changes itself, so those changes do not
	/// recreate it.
	/// </summary>
	[Activity(Label = "Pick Order", MainLauncher = false, 
		ConfigurationChanges = Android.Content.PM.ConfigChanges.Orientation | Android.Content.PM.ConfigChanges.KeyboardHidden, LaunchMode = Android.Content.PM.LaunchMode.SingleTop, ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait, Exported = true)]
	[IntentFilter(new[] { "elmetro.PickOrderConfirmation" }, Categories = new[] { "android.intent.category.DEFAULT" })]
	public class PickConfirmationBinActivity: PickingActivity
	{
		Button refreshButton;
		Button doneButton;
		ListView detailsLV;
		TextView locationTV;
		// The source site whose inventory and order details are listed. It is set once in OnCreate
		// and read by RefreshData, the edit paths and the adapters.
		SiteEx site;
		
		
		// InitializeActivity must run first because locationTV is bound there. If the intent has
		// no site id, SiteIdIntent defaults to 0.
		protected override void OnCreate (Bundle savedInstanceState)
		{
			base.OnCreate (savedInstanceState);

			InitializeActivity();
		
			orderId = Intent.GetStringExtra ("OrderIdIntent");
			int siteId = Intent.GetIntExtra ("SiteIdIntent", 0);

			// `order` and `orderId` are assigned here and are read by every later data call, so
			// they must be set before Refresh runs.
			order = OrderEx.Find(orderId);

			site = SiteEx.Find (siteId);
			locationTV.Text = site.Name;
			
			FillPickingFields();
			
			// First load. It runs asynchronously, so `lines` is only ready once RefreshData has
			// finished on the worker thread.
			Refresh ();
		}
		
		// Binds views and click handlers before the base initialisation runs.
		protected override void InitializeActivity ()
		{	
			SetContentView (Resource.Layout.NewPickOrderConfirmationBin);
			RequestedOrientation = Android.Content.PM.ScreenOrientation.Portrait;
			refreshButton = FindViewById<Button> (Resource.Id.refresh_button);
			doneButton = FindViewById<Button> (Resource.Id.doneButton);
			detailsLV = FindViewById<ListView> (Resource.Id.details_lv);
			locationTV = FindViewById<TextView> (Resource.Id.location_tv);

			refreshButton.Click += RefreshButton_Click;
			doneButton.Click += DoneButton_Click;
			
			base.InitializeActivity ();
		}

		// Closes the screen and returns Ok to the caller with an empty result intent.
		void DoneButton_Click (object sender, EventArgs e)
		{
			Intent resultIntent = new Intent ();

			SetResult (Result.Ok, resultIntent);
			Finish ();
		}

		void RefreshButton_Click (object sender, EventArgs e)
		{
			Refresh ();
		}
		// Holds one entry per displayed order line. RefreshData replaces it with a new list on a
		// worker thread; RefreshUI and the scan handlers read it on the UI thread.
		List<Line> lines;

		// The finally block posts to the UI thread whether or not the load failed, so the progress
		// dialog is always dismissed. A failure is logged and shown as a dialog; success rebinds
		// the list.
		void Refresh ()
		{
			ProgressDialog progress;
			progress = ProgressDialog.Show (this, "", "Loading", true);

			ThreadPool.QueueUserWorkItem (o => 
			{
				bool error = false;
				try
				{
					RefreshData ();
				}
				catch (Exception err)
				{
					Logger.CreateLog (err);
					error = true;
				}
				finally
				{
					RunOnUiThread (() => 
					{

						progress.Dismiss ();


						if (error) {
							this.DisplayDialog (GetString (Resource.String.error_title), "Error getting sites for picking");
						} else {
							RefreshUI ();
						}
					});
				}


			});
		}

		// A new adapter is built on each refresh, which also rebuilds one nested detail adapter
		// per line.
		void RefreshUI()
		{
			detailsLV.Adapter = new OrderMastersAdapter (this, lines);
		}
			
		// Rebuilds `lines` from the site's inventory and the order's details. Inventory is ordered
		// so that rows with a non-zero Soli come first, then rows whose site is used for picking,
		// then rows by PickingOrder. Later code that takes the first inventory row of a line
		// therefore gets the highest-ranked one, because Where keeps this order.
		void RefreshData ()
		{
			List<SiteInventoryEx> siteInventories = DataAccessEx.GetInventoryForSite (site.Id).OrderBy (x => x.Soli != 0 ? 1 : 2).ThenBy (x => x.Site.UsedForPicking ? 1 : 2).ThenBy (x => x.Site.PickingOrder).ToList();

			lines = new List<Line> ();

			foreach (var master in order.Details) {
				// Loads the details for this master before master.Details is filtered below.
				DataAccessEx.GetOrderDetails (order.UniqueId, master);

				// Only details whose source is this site belong to the line. The adjustments among
				// them are the recorded "Short" entries.
				List<OrderDetailEx> details = master.Details.Where (x => x.SourceSite.Id == site.Id).ToList ();
				var adjustments = details.Where (x => x.Type == OrderDetailType.Adjustment).ToList ();

				List<SiteInventoryEx> inventories = siteInventories.Where (x => x.ProductId == master.Product.Id).ToList ();
				
				// RemoveAt followed by --i keeps the index on the element that moved into the
				// removed slot. Each removal uses continue or break so the same row is not removed
				// twice.
				for (int i = 0; i < inventories.Count; i++) {
					var inv = inventories [i];
					
					// Inventory rows whose QR id already has an adjustment for this line are
					// dropped, so stock already reported short is not offered again.
					var invDetails = adjustments.FirstOrDefault (x => x.QrUniqueId == inv.QRUniqueId);
					if (invDetails != null) {
						inventories.RemoveAt (i);
						--i;
						continue;
					}

					// A row with Soli 0 matches any master. A row with a non-zero Soli is kept
					// only when it equals the master's Soli.
					if (inv.Soli != 0) {
						if (inv.Soli != master.Soli) {
							inventories.RemoveAt (i);
							--i;
							continue;
						}
					}

					// Every parameter on the master must exist on the inventory row, matched by
					// name case-insensitively and by exact value. One missing or different value
					// removes the row, and break leaves the parameter loop so the outer loop
					// rechecks the shifted index.
					foreach (var par in master.ParameterValue) {
						var value = inv.ParameterValues.FirstOrDefault (x => x.Parameter.Name.ToLower () == par.Key.ToLower ());
						if (value == null || value.Value != par.Value) {
							inventories.RemoveAt (i);
							--i;
							break;
						}
					}
				}
				
				// A line is skipped when it has neither stock nor details here, or when it has
				// stock but no details and is already fully picked. For example, with ordered 5,
				// picked 5, two stock rows and no details, the line is skipped; with one detail it
				// stays.
				if ((inventories.Count == 0 && details.Count == 0) || (inventories.Count > 0 && details.Count == 0 && master.OrderedQty <= master.PickedQty))
					continue;
				
				var line  = new Line () { Site = site, Master = master, Details = details, Inventories = inventories };
				lines.Add (line);
			}
		}

		// Starts SwapActivity with request code 123. OnActivityResult matches that code, so a
		// successful swap also closes this screen with Ok.
		void Swap (Line line)
		{
			Intent i = new Intent (this, typeof (SwapActivity));
			
			i.PutExtra ("OrderIdIntent", order.UniqueId);
			i.PutExtra ("MasterDetId", line.Master.UniqueId);
			
			StartActivityForResult(i, 123);
		}

		// Records a short for the line against all of its remaining filtered inventory.
		void Adjust (Line line)
		{
			var master = line.Master;
			
			ContinueAdjustment (master, line.Inventories);
			
		}

		// Works out the short quantity in the background and stores it as an adjustment detail.
		// The total inventory quantity is divided by the UoM conversion, capped at the remaining
		// ordered amount and floored at 0. For example, 24 units with conversion 12 give 2; with
		// ordered 5 and picked 4 this is capped to 1.
		void ContinueAdjustment (OrderDetailMasterEx master, List<SiteInventoryEx> selected)
		{
			ProgressDialog progress;
			progress = ProgressDialog.Show (this, "", "Loading", true);
			
			ThreadPool.QueueUserWorkItem (o => 
			{
				WarehouseException exception = null;
				try
				{
					var qty = selected.Sum (x => x.Qty);
					
					if (master.UoM != null)
						qty = qty/master.UoM.Conversion;
					
					if (qty > master.OrderedQty - master.PickedQty)
						qty = master.OrderedQty - master.PickedQty;
					
					if (qty < 0)
						qty = 0;
					
					// The adjustment records the expected quantity with Qty 0, uses the same site
					// as source and target, and has an empty QR id, no parameters and Soli 0.
					var detail = new OrderDetailEx () { Product = master.Product, ExpectedQty = qty, Qty = 0, UoM = master.UoM, SourceSite = site, TargetSite = site, QrUniqueId = "", ParameterValues = new List<ParameterValue> (), Type = OrderDetailType.Adjustment, Soli = 0 };
					
					DataAccessEx.AddOrderDetailAdjustment (this.order, detail, master.UniqueId);
					
				}
				catch (WarehouseException err)
				{
					Logger.CreateLog (err);
					
					exception = err;
				}

				// RefreshData runs even after a failed add, so the list matches the stored state.
				// Its own failure is reported only when the add did not fail already, so the first
				// error is the one shown.
				try
				{
					RefreshData ();
				}
				catch (Exception err)
				{
					if (exception == null)
						exception = new WarehouseException (WarehouseExceptionType.Error, err.Message);
				}
				
				RunOnUiThread (() => 
				{
					progress.Dismiss ();
					ReleaseScanner ();
					RefreshUI ();
					
					if (exception != null)
						this.DisplayDialog (GetString (Resource.String.error_title), exception.Message, GetString (Resource.String.ok), (a, b) => 
						{
							// A TransactionStatus error deletes the local order, trims saved
							// activity states back to NewOrderHeaderActivity, and starts it with
							// ClearTop so the screens above it close.
							if(exception.Type == WarehouseExceptionType.TransactionStatus)
							{
								order.Delete();
								
								var newOrderType1 = typeof(NewOrderHeaderActivity);
								
								Intent newOrder = new Intent(this, newOrderType1);
								ActivityState.RemoveStatesUntilGetType(newOrderType1.FullName);
								newOrder.AddFlags(ActivityFlags.ClearTop);
								StartActivity(newOrder);
							}
						});
				});
				
				
			});			
		}

		// Undoes a short by deleting the adjustment detail, using the same background, refresh and
		// error pattern as ContinueAdjustment.
		void ContinueDeletingAdjustment (OrderDetailMasterEx master, OrderDetailEx detail)
		{
			ProgressDialog progress;
			progress = ProgressDialog.Show (this, "", "Loading", true);
			
			ThreadPool.QueueUserWorkItem (o => 
			{
				WarehouseException exception = null;
				try
				{
					DataAccessEx.DeleteOrderDetailAdjustment (this.order, detail, master.UniqueId);
					
				}
				catch (WarehouseException err)
				{
					Logger.CreateLog (err);
					
					exception = err;
				}

				try
				{
					RefreshData ();
				}
				catch (Exception err)
				{
					if (exception == null)
						exception = new WarehouseException (WarehouseExceptionType.Error, err.Message);
				}
				
				RunOnUiThread (() => 
				{
					progress.Dismiss ();
					ReleaseScanner ();
					RefreshUI ();
					
					if (exception != null)
						this.DisplayDialog (GetString (Resource.String.error_title), exception.Message, GetString (Resource.String.ok), (a, b) => 
						{
							if(exception.Type == WarehouseExceptionType.TransactionStatus)
							{
								order.Delete();
								
								var newOrderType2 = typeof(NewOrderHeaderActivity);
								
								Intent newOrder = new Intent(this, newOrderType2);
								ActivityState.RemoveStatesUntilGetType(newOrderType2.FullName);
								newOrder.AddFlags(ActivityFlags.ClearTop);
								StartActivity(newOrder);
							}
						});
				});
				
				
			});
		}

		// Dialog for recording damaged stock, with a default quantity of 1. Inventory rows are
		// merged per QRUniqueId into new SiteInventoryEx objects whose Qty is summed. The first
		// merged row is the default choice, which relies on the line having inventory; the action
		// menu offers Damaged only in that case.
		void AddDamaged (Line line)
		{
			var master = line.Master;
			
			AlertDialog.Builder builder = new AlertDialog.Builder (this);
			
			builder.SetTitle ("Picking");
			
			LayoutInflater inflater = LayoutInflater.From (this);
			View view = inflater.Inflate (Resource.Layout.addproductdetail, null);
			
			var inventories = new List<SiteInventoryEx> ();
			foreach (var item in line.Inventories) {
				var existing = inventories.FirstOrDefault (x => x.QRUniqueId == item.QRUniqueId);
				if (existing == null) {
					existing = new SiteInventoryEx (item);
					inventories.Add (existing);
				} else {
					existing.Qty += item.Qty;
				}
			}
			var inv = inventories [0];			
			
			var qtyTV = view.FindViewById<EditText> (Resource.Id.qtyEditText);
			qtyTV.Text = "1";	
			qtyTV.SetSelectAllOnFocus (true);
			
					
			var unitTV = view.FindViewById<TextView> (Resource.Id.unitTextView);
			unitTV.Text = master.UoM != null ? master.UoM.Name : "";			
			
			var optionsBtn = view.FindViewById<Button> (Resource.Id.optionsButton);
			optionsBtn.Text = inv.ParameterValueToString (false, false);
			
			
			// The chooser opens only when the line has more than one inventory row. It lists
			// line.Inventories, the unmerged rows, and replaces the captured `inv` used by the OK
			// handler.
			if (line.Inventories.Count > 1) {
				optionsBtn.Click += (sender, e) => 
				{
					SelectItem (line.Inventories, selected => 
					{
						inv = selected;
					});
				};
			}
			
			var deleteBtn = view.FindViewById<Button> (Resource.Id.deleteButton);
			deleteBtn.Visibility = ViewStates.Gone;
			
			qtyTV.RequestFocus ();
			
			builder.SetView (view);

			// An empty or zero quantity closes the dialog without a change. A value that cannot be
			// parsed throws inside the try and is only logged. A valid quantity is recorded as
			// Damaged, moving from the chosen row's site into the warehouse damaged area.
			builder.SetPositiveButton (GetString (Resource.String.ok), (sender1, e1) => 
			{
				try
				{
					double qty = string.IsNullOrEmpty (qtyTV.Text) ? 0 : Convert.ToDouble (qtyTV.Text);					
					
					if (qty == 0)
						return;					
					
					ContinueAdding (master, qty, inv, OrderDetailType.Damaged, DrameTia.Warehouse.MyWarehouse.DamagedArea.Site);		
				}
				catch (Exception err)
				{
					Logger.CreateLog (err);
				}
				
			});
			
			builder.SetNegativeButton (GetString (Resource.String.cancel), (sender1, e1) => 
			{
			});
			
			builder.SetCancelable (false);
			
			AlertDialog dialog = builder.Create ();
			dialog.Show ();
			
			// The soft keyboard is shown at once and the window resizes, so the focused quantity
			// field is ready for typing.
			dialog.Window.SetSoftInputMode (SoftInput.StateVisible | SoftInput.AdjustResize);			
		}

		// Dialog for recording a pick. The default quantity is the first merged QR group's total,
		// converted by the UoM and capped at the remaining amount; if nothing remains, it falls
		// back to 1. For example, 30 units with conversion 10 give 3; with ordered 5 and picked 4
		// the default is 1, and with ordered 5 and picked 5 it is also 1.
		void AddDetail (Line line)
		{
			var master = line.Master;
			
			AlertDialog.Builder builder = new AlertDialog.Builder (this);
			
			builder.SetTitle ("Picking");
			
			LayoutInflater inflater = LayoutInflater.From (this);
			View view = inflater.Inflate (Resource.Layout.addproductdetail, null);
			
			var inventories = new List<SiteInventoryEx> ();
			foreach (var item in line.Inventories) {
				var existing = inventories.FirstOrDefault (x => x.QRUniqueId == item.QRUniqueId);
				if (existing == null) {
					existing = new SiteInventoryEx (item);
					inventories.Add (existing);
				} else {
					existing.Qty += item.Qty;
				}
			}
			var inv = inventories [0];
			
			var qty = inv.Qty;
			
			if (master.UoM != null)
				qty = qty/master.UoM.Conversion;
			
			if (qty > master.OrderedQty - master.PickedQty) {
				if( master.OrderedQty - master.PickedQty > 0)
					qty = master.OrderedQty - master.PickedQty;
				else
					qty = 1;
			}
				
			
			var qtyTV = view.FindViewById<EditText> (Resource.Id.qtyEditText);
			qtyTV.Text = qty.ToString ();	
			qtyTV.SetSelectAllOnFocus (true);
			
					
			var unitTV = view.FindViewById<TextView> (Resource.Id.unitTextView);
			unitTV.Text = master.UoM != null ? master.UoM.Name : "";			
			
			var optionsBtn = view.FindViewById<Button> (Resource.Id.optionsButton);			
			optionsBtn.Text = inv.ParameterValueToString (false, false);
			
			// Choosing another merged row recomputes the default quantity with the same conversion
			// and cap, and writes it into the field.
			if (line.Inventories.Count > 1) {
				optionsBtn.Click += (sender, e) => 
				{
					SelectItem (inventories, selected => 
					{
						inv = selected;
						
						var qtty = inv.Qty;
						
						if (master.UoM != null)
							qtty = qtty/master.UoM.Conversion;
						
						if (qtty > master.OrderedQty - master.PickedQty) {
							if( master.OrderedQty - master.PickedQty > 0)
								qtty = master.OrderedQty - master.PickedQty;
							else
								qtty = 1;
					}
						
						qtyTV.Text = qtty.ToString ();
					});
				};
			}
			
			var deleteBtn = view.FindViewById<Button> (Resource.Id.deleteButton);
			deleteBtn.Visibility = ViewStates.Gone;
			
			qtyTV.RequestFocus ();
			
			builder.SetView (view);

			// A zero or empty quantity does nothing. Otherwise a Picked detail is added from the
			// chosen row into the order's site.
			builder.SetPositiveButton (GetString (Resource.String.ok), (sender1, e1) => 
			{
				try
				{
					double qty2 = string.IsNullOrEmpty (qtyTV.Text) ? 0 : Convert.ToDouble (qtyTV.Text);					
					
					if (qty2 == 0)
						return;					
					
					ContinueAdding (master, qty2, inv, OrderDetailType.Picked, order.Site);		
				}
				catch (Exception err)
				{
					Logger.CreateLog (err);
				}
				
			});
			
			builder.SetNegativeButton (GetString (Resource.String.cancel), (sender1, e1) => 
			{
			});
			
			builder.SetCancelable (false);
			
			AlertDialog dialog = builder.Create ();
			dialog.Show ();
			
			dialog.Window.SetSoftInputMode (SoftInput.StateVisible | SoftInput.AdjustResize);
		}

		// Builds a detail from the chosen inventory row: its site as source, its QR id and
		// parameter values, and both Qty and ExpectedQty set to qty. It then stores the detail in
		// the background.
		void ContinueAdding (OrderDetailMasterEx master, double qty, SiteInventoryEx inv, OrderDetailType type, SiteEx targetSite)
		{
			ProgressDialog progress;
			progress = ProgressDialog.Show (this, "", "Loading", true);
			
			ThreadPool.QueueUserWorkItem (o => 
			{
				WarehouseException exception = null;
				try
				{
					var detail = new OrderDetailEx () { Product = master.Product, ExpectedQty = qty, Qty = qty, UoM = master.UoM, SourceSite = inv.Site, TargetSite = targetSite, QrUniqueId = inv.QRUniqueId, ParameterValues = inv.ParameterValues, Type = type };

					// If the master already has a detail with the same source, target, type and QR
					// id, the new detail takes its UniqueId before AddOrderDetail is called.
					var found = master.Details.FirstOrDefault (x => x.SourceSite.Id == detail.SourceSite.Id && x.TargetSite.Id == detail.TargetSite.Id && x.Type == detail.Type && x.QrUniqueId == detail.QrUniqueId);
					
					if (found != null)
						detail.UniqueId = found.UniqueId;
					
					DataAccessEx.AddOrderDetail (order, detail, master.UniqueId);
					
				}
				catch (WarehouseException err)
				{
					Logger.CreateLog (err);
					
					exception = err;
				}

				try
				{
					RefreshData ();
				}
				catch (Exception err)
				{
					if (exception == null)
						exception = new WarehouseException (WarehouseExceptionType.Error, err.Message);
				}					
				
				RunOnUiThread (() => 
				{
					progress.Dismiss ();
					ReleaseScanner ();
					RefreshUI ();
					
					if (exception != null)
						this.DisplayDialog (GetString (Resource.String.error_title), exception.Message, GetString (Resource.String.ok), (a, b) => 
						{
							if(exception.Type == WarehouseExceptionType.TransactionStatus)
							{
								order.Delete();
								
								var newOrderType3 = typeof(NewOrderHeaderActivity);
								
								Intent newOrder = new Intent(this, newOrderType3);
								ActivityState.RemoveStatesUntilGetType(newOrderType3.FullName);
								newOrder.AddFlags(ActivityFlags.ClearTop);
								StartActivity(newOrder);
							}
						});
					
				});
				
				
			});		
			
		}

		// Single-choice picker that starts with nothing selected (which = -1). The click handler
		// updates the captured index. The dialog cannot be cancelled, and OK calls the action only
		// when a row was chosen.
		void SelectItem (List<SiteInventoryEx> inventories, Action<SiteInventoryEx> action)
		{
			AlertDialog.Builder builder = new AlertDialog.Builder (this);
			
			builder.SetTitle ("Select Item");		
			
			int which = -1;			
			
			builder.SetSingleChoiceItems (inventories.Select (x => x.ParameterValueToString (false, false)).ToArray (), which, delegate(object sender1, DialogClickEventArgs e1) 
			{
				which = e1.Which;
			});
			
			builder.SetCancelable (false);
			
			builder.SetPositiveButton (GetString (Resource.String.ok), delegate(object sender2, DialogClickEventArgs e2) 
			{
				if (which > -1) {
					action (inventories [which]);
				}
				
			});
			
			AlertDialog dialog = builder.Create ();
			dialog.Show ();
		}

		// Only an Ok result for request 123, the swap, closes this screen with Ok. Other results
		// leave it open without a refresh.
		protected override void OnActivityResult (int requestCode, [GeneratedEnum] Result resultCode, Intent data)
		{
			if (resultCode == Result.Ok) {
				if (requestCode == 123) {
					Intent resultIntent = new Intent ();

					SetResult (Result.Ok, resultIntent);
					Finish ();
				}
			}
		}
		
		// Tapping a detail's button comes here. For an adjustment the button reads UNDO and the
		// short is deleted at once without a dialog; other details open a quantity editor.
		void EditLine (Line line, OrderDetailEx detail)
		{
			if (detail.Type == OrderDetailType.Adjustment) {
				ContinueDeletingAdjustment (line.Master, detail);
				return;
			}
			
			var master = line.Master;
			
			AlertDialog.Builder builder = new AlertDialog.Builder (this);
			
			builder.SetTitle ("Edit");
			
			LayoutInflater inflater = LayoutInflater.From (this);
			View view = inflater.Inflate (Resource.Layout.addproductdetail, null);
			
			var qtyTV = view.FindViewById<EditText> (Resource.Id.qtyEditText);
			qtyTV.Text = detail.Qty.ToString ();	
			qtyTV.SetSelectAllOnFocus (true);
			
					
			var unitTV = view.FindViewById<TextView> (Resource.Id.unitTextView);
			unitTV.Text = master.UoM != null ? master.UoM.Name : "";			
			
			var optionsBtn = view.FindViewById<Button> (Resource.Id.optionsButton);
			optionsBtn.Text = detail.ParameterValuesToString ();
			// The options button is disabled, so an edit changes only the quantity and never the
			// parameter set.
			optionsBtn.Enabled = false;
			
			var deleteBtn = view.FindViewById<Button> (Resource.Id.deleteButton);
			deleteBtn.Visibility = ViewStates.Gone;
			
			qtyTV.RequestFocus ();
			
			builder.SetView (view);
			
			builder.SetPositiveButton (GetString (Resource.String.ok), (sender1, e1) => 
			{
				try
				{
					double qty = string.IsNullOrEmpty (qtyTV.Text) ? 0 : Convert.ToDouble (qtyTV.Text);
					
					// A quantity of 0 deletes the detail. An unchanged quantity does nothing. Any
					// other value builds a replacement from the old detail's target, QR id,
					// parameters, type and Soli, with this screen's site as source.
					if (qty == 0) {
						ContinueDeleting (master, detail);
						return;
					}
					
					if (qty == detail.Qty)
						return;
					
					var newDetail = new OrderDetailEx () { Product = master.Product, ExpectedQty = qty, Qty = qty, UoM = master.UoM, SourceSite = site, TargetSite = detail.TargetSite, QrUniqueId = detail.QrUniqueId, ParameterValues = detail.ParameterValues, Type = detail.Type, Soli = detail.Soli };
					
					ContinueEditing (master, detail, newDetail);
					
				}
				catch (Exception err)
				{
					Logger.CreateLog (err);
				}
				
			});
			
			builder.SetNegativeButton (GetString (Resource.String.cancel), (sender1, e1) => 
			{
			});
			
			builder.SetCancelable (false);
			
			AlertDialog dialog = builder.Create ();
			dialog.Show ();
			
			dialog.Window.SetSoftInputMode (SoftInput.StateVisible | SoftInput.AdjustResize);
		}

		// Replaces a detail in the background. Another detail (with a different UniqueId) that has
		// the same source, target, type and QR id lends its UniqueId to the replacement before
		// EditOrderDetail is called.
		void ContinueEditing (OrderDetailMasterEx master, OrderDetailEx detail, OrderDetailEx newDetail)
		{
			ProgressDialog progress;
			progress = ProgressDialog.Show (this, "", "Loading", true);
			
			ThreadPool.QueueUserWorkItem (o => 
			{
				WarehouseException exception = null;
				try
				{
					var found = master.Details.FirstOrDefault (x => x.SourceSite.Id == detail.SourceSite.Id && x.TargetSite.Id == detail.TargetSite.Id && x.Type == detail.Type && x.QrUniqueId == detail.QrUniqueId && x.UniqueId != detail.UniqueId);
					
					if (found != null)
						newDetail.UniqueId = found.UniqueId;
					
					DataAccessEx.EditOrderDetail (order, detail, newDetail, master.UniqueId);
					
				}
				catch (WarehouseException err)
				{
					Logger.CreateLog (err);
					
					exception = err;
				}

				try
				{
					RefreshData ();
				}
				catch (Exception err)
				{
					if (exception == null)
						exception = new WarehouseException (WarehouseExceptionType.Error, err.Message);
				}
				
				RunOnUiThread (() => 
				{
					progress.Dismiss ();						
					ReleaseScanner ();
					RefreshUI ();
					
					if (exception != null)
						this.DisplayDialog (GetString (Resource.String.error_title), exception.Message, GetString (Resource.String.ok), (a, b) => 
						{
							if(exception.Type == WarehouseExceptionType.TransactionStatus)
							{
								order.Delete();
								
								var newOrderType4 = typeof(NewOrderHeaderActivity);
								
								Intent newOrder = new Intent(this, newOrderType4);
								ActivityState.RemoveStatesUntilGetType(newOrderType4.FullName);
								newOrder.AddFlags(ActivityFlags.ClearTop);
								StartActivity(newOrder);
							}
						});
				});
				
				
			});
		}

		// Deletes a picked or damaged detail. Here the UI update sits in a finally block, so it is
		// posted after the refresh attempt whether or not that attempt threw.
		void ContinueDeleting (OrderDetailMasterEx master, OrderDetailEx detail)
		{
			ProgressDialog progress;
			progress = ProgressDialog.Show (this, "", "Loading", true);
			
			ThreadPool.QueueUserWorkItem (o => 
			{
				WarehouseException exception = null;
				try
				{
					DataAccessEx.DeleteOrderDetail (this.order, detail, master.UniqueId);
					
				}
				catch (WarehouseException err)
				{
					Logger.CreateLog (err);
					
					exception = err;
				}

				try
				{
					RefreshData ();
				}
				catch (Exception err)
				{
					if (exception == null)
						exception = new WarehouseException (WarehouseExceptionType.Error, err.Message);
				}
				finally
				{
					RunOnUiThread (() => 
					{
						progress.Dismiss ();
						ReleaseScanner ();
						RefreshUI ();
						
						if (exception != null)
							this.DisplayDialog (GetString (Resource.String.error_title), exception.Message, GetString (Resource.String.ok), (a, b) => 
							{
								if(exception.Type == WarehouseExceptionType.TransactionStatus)
								{
									order.Delete();
									
									var newOrderType5 = typeof(NewOrderHeaderActivity);
									
									Intent newOrder = new Intent(this, newOrderType5);
									ActivityState.RemoveStatesUntilGetType(newOrderType5.FullName);
									newOrder.AddFlags(ActivityFlags.ClearTop);
									StartActivity(newOrder);
								}
							});
					});
				}
				
				
			});
		}
		
		// One displayed order line: a master, the details recorded from this site, and the site
		// inventory that still qualifies for it. It derives from Java.Lang.Object so the adapter
		// can return it from GetItem.
		class Line : Java.Lang.Object
		{
			public SiteEx Site { get; set; }
			
			public OrderDetailMasterEx Master { get; set; }
			
			public List<OrderDetailEx> Details { get; set; }
			
			public List<SiteInventoryEx> Inventories { get; set; }
			
			
			/// <summary>
			/// Total qualifying inventory, divided by the UoM conversion when the master has one.
			/// </summary>
			public double Available
			{ 
				get
				{
					var available = Inventories.Sum (x => x.Qty);
					
					if (Master.UoM != null)
						available = available/Master.UoM.Conversion;		
					
					return available;
				}
			}
			
			/// <summary>
			/// Sum of Picked details from this site across all of the master's details, in the
			/// master's quantity units.
			/// </summary>
			public double Picked
			{
				get
				{
					return Master.Details.Where (x => x.Type == OrderDetailType.Picked && x.SourceSite.Id == Site.Id).Sum (x => x.Qty);	
				}
			}
			
			/// <summary>
			/// The remaining ordered amount, capped at Available, plus what this site has already
			/// picked. For example, with ordered 10 and picked 4, 6 remain; if Available is 5 this
			/// becomes 5, and adding 4 already picked here gives 9.
			/// </summary>
			public double ToPick
			{ 
				get
				{
					var val = Master.OrderedQty - Master.PickedQty;
					
					if (val > Available)
						val = Available;
					
					val += Picked;
					
					return val;
				}
			}
		}
		
		// Adapter for the outer list, with one row per Line. The constructor builds every nested
		// detail adapter up front, and GetView assigns them by the same position.
		class OrderMastersAdapter: BaseAdapter
		{
			readonly PickConfirmationBinActivity activity;
			readonly List<Line> list;
			readonly List<OrderDetailsAdapter> adapters;
			
			public OrderMastersAdapter (PickConfirmationBinActivity context, List<Line> list): base ()
			{
				this.activity = context;
				this.list = list;

				adapters = new List<OrderDetailsAdapter> ();
				foreach (var detail in list) {
					adapters.Add(new OrderDetailsAdapter(activity, detail));	
				}
			}
			
			#region implemented abstract members of BaseAdapter
			
			public override Java.Lang.Object GetItem (int position)
			{
				return list [position];
			}
			
			public override long GetItemId (int position)
			{
				return position;
			}
			
			public override int Count
			{
				get
				{
					return list.Count;
				}
			}
			
			/// <summary>
			/// Rows are recycled. Click handlers are attached only to newly inflated views, while
			/// the Tags are reset on every call, so a recycled handler always reads the row's
			/// current line.
			/// </summary>
			public override Android.Views.View GetView (int position, Android.Views.View convertView, Android.Views.ViewGroup parent)
			{	
				bool newView = convertView == null;
				
				View view = convertView ?? activity.LayoutInflater.Inflate (Resource.Layout.NewPickProductOrderCell, parent, false);				
				
				var line = list [position];
				
				var actionBtn = view.FindViewById<Button> (Resource.Id.actionButton);			
				var productTV = view.FindViewById<TextView> (Resource.Id.productTextView);
				var availTV = view.FindViewById<TextView> (Resource.Id.avaliableQtyTextView);
				var qtyTV = view.FindViewById<TextView> (Resource.Id.qtyTextView);
				var totalTV = view.FindViewById<TextView> (Resource.Id.totalPickedTextView);
				var statusTV = view.FindViewById<TextView> (Resource.Id.statusTextView);
				var addButton = view.FindViewById<Button> (Resource.Id.addButton);
				var detailLV = view.FindViewById<NonScrollListView> (Resource.Id.details_lv);
				var swapTV = view.FindViewById<TextView> (Resource.Id.swap_tv);
				
				// The available text is computed here in raw inventory units and converted below.
				// The label is visible only when the master has a UoM.
				var available = line.Inventories.Sum (x => x.Qty);
				productTV.Text = line.Master.Product.Name;				
				
				if (line.Master.UoM != null) {
					availTV.Text = line.Master.UoM.Name;					
					
					availTV.Visibility = ViewStates.Visible;
				} else
					availTV.Visibility = ViewStates.Gone;
				
				qtyTV.Text = "Qty To Pick: " + line.ToPick;
				
				totalTV.Text = "Total Picked: " + line.Picked;
				
				if (line.Master.UoM != null) {
					available = available/line.Master.UoM.Conversion;
					availTV.Text = "Avalable: " + available + " " + line.Master.UoM.Name;
				} else
					availTV.Text = "Avalable: " + available;
				
				// Status is Picked when the ordered amount is reached, Partially Picked when some
				// is picked, and Ready To Pick otherwise.
				if (line.Master.OrderedQty <= line.Master.PickedQty) {
					statusTV.Text = "Picked";
					statusTV.SetTextColor (activity.Resources.GetColor (Resource.Color.lockGreen));
				} else if(line.Master.PickedQty > 0) {
					statusTV.Text = "Partially Picked";
					statusTV.SetTextColor (activity.Resources.GetColor (Resource.Color.lockOrange));
				} else {
					statusTV.Text = "Ready To Pick";
					statusTV.SetTextColor (activity.Resources.GetColor (Resource.Color.darkRed));
				}
				
				if (line.Master.SwapFrom != null) {
					swapTV.Visibility = ViewStates.Visible;
					swapTV.Text = "Swapped For: " + line.Master.SwapFrom.Name;
				} else {
					swapTV.Visibility = ViewStates.Gone;
				}
				
				// Adding is allowed only with inventory present, and then only if quantity remains
				// or Config.PickMoreThanOrdered is set.
				addButton.Enabled = line.Inventories.Count > 0 && (Config.PickMoreThanOrdered || line.Master.OrderedQty - line.Master.PickedQty > 0);
				
				detailLV.Adapter = adapters[position];
				
				addButton.Tag = line;
				actionBtn.Tag = line;
				// A swapped line with no inventory left has its action button disabled.
				actionBtn.Enabled = line.Master.SwapFrom == null || line.Inventories.Count > 0;
				
				
				if (newView) {
					addButton.Click += AddButton_Click;
					actionBtn.Click += ActionButton_Click;
				}
				
				return view;
			}
			
			
			/// <summary>
			/// Builds the action menu from the line's state. Swap appears only for a line that is
			/// not already swapped and whose product is not Allocated; when
			/// Config.BrarenoCustomization is set, transfer orders also exclude it. Damaged needs
			/// inventory, and Short additionally needs that no adjustment from this site exists
			/// yet. If no action applies, the dialog shows only Cancel.
			/// </summary>
			void ActionButton_Click (object sender, EventArgs e)
			{
				var view = sender as View;
				
				var line = view.Tag as Line;
				
				List<string> actions = new List<string>();
				
				if (line.Master.SwapFrom == null && line.Master.Product.ItemType != ProductType.Allocated)
				{
					if (!Config.BrarenoCustomization || activity.order.OrderType != OrderType.TransferOrder)
						actions.Add ("Swap");
				}
				
				if (line.Inventories.Count > 0) {
					actions.Add ("Damaged");
					if (line.Master.Details.FirstOrDefault (x => x.Type == OrderDetailType.Adjustment && x.SourceSite.Id == activity.site.Id) == null)
						actions.Add ("Short");
				}
				
				AlertDialog.Builder builder = new AlertDialog.Builder (activity);
				
				builder.SetTitle ("Actions");
				
				builder.SetItems (actions.ToArray (), (s, e1) => 
				{
					// The chosen label is mapped back through the same `actions` list, so menu
					// positions always match the actions that were offered.
					if (e1.Which != -1)
					{	
						var action = actions [e1.Which];
						
						switch (action) {
						case "Swap":
							activity.Swap (line);
							break;
						case "Damaged":
							activity.AddDamaged (line);						
							break;
						case "Short":
							activity.Adjust (line);						
							break;
						}						
					}
					
				});
				
				builder.SetNegativeButton (activity.GetString (Resource.String.cancel), (a, b) => 
				{
				});
				
				builder.SetCancelable (false);
				
				var dialog = builder.Create ();
				dialog.Show ();
			}
			
			/// <summary>
			/// Opens the pick dialog for the line stored in the button's Tag.
			/// </summary>
			void AddButton_Click (object sender, EventArgs e)
			{
				var view = sender as View;
				
				var line = view.Tag as Line;
				
				activity.AddDetail (line);
			}
			
			#endregion
		}
		
		// Adapter for one line's details. showTote is read once at construction, so the
		// target-site label is shown only when more than one tote existed at that moment.
		class OrderDetailsAdapter: BaseAdapter
		{
			readonly PickConfirmationBinActivity activity;
			readonly Line line;
			readonly bool showTote;
			
			public OrderDetailsAdapter (PickConfirmationBinActivity context, Line line)
			{
				this.activity = context;
				this.line = line;
				this.showTote = DrameTia.Tote.Totes.Count > 1;
			}
			
			#region implemented abstract members of BaseAdapter
			
			public override Java.Lang.Object GetItem (int position)
			{
				return line.Details [position];
			}
			
			public override long GetItemId (int position)
			{
				return position;
			}
			
			public override int Count
			{
				get
				{
					return line.Details.Count;
				}
			}
			
			
			public override Android.Views.View GetView (int position, Android.Views.View convertView, Android.Views.ViewGroup parent)
			{		
				bool newView = convertView == null;
				
				View view = convertView ?? activity.LayoutInflater.Inflate (Resource.Layout.NewPickProductOrderDetailCell, parent, false);				
				
				var detail = line.Details [position];	
				
				var descriptionTV = view.FindViewById<TextView> (Resource.Id.description_tv);
				var statusTV = view.FindViewById<TextView> (Resource.Id.status_tv);
				var actionBtn = view.FindViewById<Button> (Resource.Id.action_button);
				var toteTV = view.FindViewById<TextView> (Resource.Id.tote_number_tv);
				
				descriptionTV.Text = detail.ParameterValuesToString ();
				
				actionBtn.Text = detail.Qty.ToString ();
				toteTV.Text = detail.TargetSite.Name;
				toteTV.Visibility = showTote ? ViewStates.Visible : ViewStates.Gone;
				
				// Picked and Damaged details show their quantity on the button. An adjustment
				// replaces that text with UNDO, which EditLine treats as a delete.
				switch (detail.Type) {
				case OrderDetailType.Picked:				
					statusTV.Text = "Qty Picked";
					actionBtn.SetBackgroundResource (Resource.Drawable.rounded_green_button);
					break;				
				case OrderDetailType.Damaged:					
					statusTV.Text = "Qty Damaged";
					actionBtn.SetBackgroundResource (Resource.Drawable.rounded_orange_button);
					break;				
				case OrderDetailType.Adjustment:	
					statusTV.Text = "Short";
					actionBtn.Text = "UNDO";
					actionBtn.SetBackgroundResource (Resource.Drawable.rounded_red_button);
					break;
				}
				
				actionBtn.Tag = detail;
				
				if (newView) {
					actionBtn.Click += QtyButton_Click;
				}				
				return view;
			}
			
			/// <summary>
			/// Passes the tapped detail, taken from the button's Tag, to EditLine together with
			/// this adapter's line.
			/// </summary>
			void QtyButton_Click (object sender, EventArgs e)
			{
				var view = sender as View;
				
				var detail = view.Tag as OrderDetailEx;
				
				activity.EditLine (line, detail);
			}
			
			#endregion
		}
		
		// Returns true for every key, so all keys are consumed. Back finishes the screen with
		// Canceled, and other keys get no default handling.
		public override bool OnKeyDown (Keycode keyCode, KeyEvent e)
		{
			if (keyCode == Keycode.Back) {
				Intent i = new Intent ();				
				SetResult (Result.Canceled, i);
				
				Finish ();
			}
			
			return true;
		}
		
		// Handles a plain barcode whose text arrives as the sender. The product is matched to the
		// first line carrying it, and ContinueScanning adds a pick. Each exit path calls
		// ReleaseScanner, and exceptions go to ManageException.
		public override void OnDecodeData (object sender, EventArgs e)
		{
			RunOnUiThread (() => {
				DrameTia.Logger.CreateLog ("NewItemReceiptActivity OnDecodeData");
				
				try {
					SetScannerWorking();
					
					string data = (string)sender;				
					
					var product = this.FindScannedProductEx (data);
					
					if (product == null) {
						this.DisplayDialog (GetString (Resource.String.message_title), "Product not found");
						
						ReleaseScanner ();
						
						return;
					}
					
					var line = lines.FirstOrDefault (x => x.Master.Product.Id == product.Id);
					
					if (line == null) {
						this.DisplayDialog (GetString (Resource.String.message_title), "The scanned product is not in the pick list. If you want to add it please go to Add Product");
						
						ReleaseScanner ();
						
						return;
					}
					
					ContinueScanning (line);			
				} catch (Exception ex) {
					ActivityExtensionMethods.ManageException (ex);
				}				
				
				ReleaseScanner ();
			});
		}
		
		// Handles a decoded QR barcode. It rejects invalid barcodes and bin barcodes, looks the
		// product up by the decoded ProductId, and then follows the same line match and pick as
		// OnDecodeData.
		public override void OnDecodeDataQR (object sender, EventArgs e)
		{
			RunOnUiThread (() => {
				DrameTia.Logger.CreateLog ("NewItemReceiptActivity OnDecodeData");
				
				SetScannerWorking();
				
				try {
					var r = sender as BarcodeDecoder;
					
					if (!r.IsValid) {
						this.DisplayDialog (GetString (Resource.String.message_title), "The scanned barcode is not in the correct format");
						
						ReleaseScanner ();
						
						return;
					}
					
					if (r.IsBin) {
						this.DisplayDialog (GetString (Resource.String.message_title), "Please scan a product barcode");
						
						ReleaseScanner ();
						
						return;
					}
					
					var product = ProductEx.Find (r.ProductId);
					
					if (product == null) {
						this.DisplayDialog (GetString (Resource.String.message_title), "Product not found");
						
						ReleaseScanner ();
						
						return;
					}
					
					
					var line = lines.FirstOrDefault (x => x.Master.Product.Id == product.Id);
					
					if (line == null) {
						this.DisplayDialog (GetString (Resource.String.message_title), "The scanned product is not in the pick list. If you want to add it please go to Add Product");
						
						ReleaseScanner ();
						
						return;
					}
					
					ContinueScanning (line);
					
				} catch (Exception ex) {
					ActivityExtensionMethods.ManageException (ex);
				}				
				
				ReleaseScanner ();
			});
		}
		
		// Adds a pick without a dialog, using the line's first (highest-ranked) inventory row. All
		// rows sharing that row's QR id are summed, then converted and capped as in AddDetail,
		// with 1 when nothing remains. The detail is stored as Picked into the order's site.
		void ContinueScanning (Line line)
		{
			var inv = line.Inventories [0];
			
			var inventories = line.Inventories.Where (x => x.QRUniqueId == inv.QRUniqueId).ToList ();
			
			var qty = inventories.Sum (x => x.Qty);
			
			if (line.Master.UoM != null)
				qty = qty/line.Master.UoM.Conversion;
			
			if (qty > line.Master.OrderedQty - line.Master.PickedQty)
			{
				if ( line.Master.OrderedQty - line.Master.PickedQty > 0)
					qty = line.Master.OrderedQty - line.Master.PickedQty;
				else
					qty = 1;
			}
			ContinueAdding (line.Master, qty, inv, OrderDetailType.Picked, order.Site);
		}
	}
}
