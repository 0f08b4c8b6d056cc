/*
 * Loading screens that run an ordered list of Step work items on a thread-pool thread and then
 * either move to the next screen or show a retry page. The base activity finds the views, then
 * calls CreateSteps and DoIt from OnCreate; each subclass fills the shared steps list and
 * overrides DoIt. The worker takes steps from the front of the list and removes each one that
 * succeeds. Whatever is left after a failure is the failed step and those after it, so Retry
 * resumes from there.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Android.App;
using Android.Content.PM;
using Lsjwzh.Widget.MaterialLoadingProgressBar;
using Microsoft.AppCenter.Analytics;
using DrameTia;
using Android.OS;
using Android.Widget;
using Android.Content;
using Android.Views;

namespace BelnoLix
{
	[Activity (Label = "LoadingActivity", ConfigurationChanges = Android.Content.PM.ConfigChanges.Orientation | Android.Content.PM.ConfigChanges.KeyboardHidden | Android.Content.PM.ConfigChanges.ScreenSize, ScreenOrientation = ScreenOrientation.Portrait)]			
	public class LoadingActivity : ElmetroActivityEx
	{
		/// <summary>
		/// Shows the current step's text, or its error text after a failure, and is cleared before
		/// navigating away.
		/// </summary>
		protected TextView text;
		Button retryButton;
		TextView needHelp;
		protected CircleProgressBar loadingBox;
		/// <summary>
		/// Work queue shared between the UI thread and the worker. Index 0 is always the next step
		/// to run, because each successful step is removed.
		/// </summary>
		protected List<Step> steps = new List<Step>();

		protected override void OnCreate (Bundle savedInstanceState)
		{
			// Window features must be requested before SetContentView, so this comes ahead of the
			// layout being set.
			RequestWindowFeature (WindowFeatures.NoTitle);
			Window.SetFlags (WindowManagerFlags.LayoutNoLimits, WindowManagerFlags.LayoutNoLimits);
			base.OnCreate (savedInstanceState);

			SetContentView (Resource.Layout.LoadingLayout);
			RequestedOrientation = ScreenOrientation.Portrait;
			
			text = FindViewById<TextView> (Resource.Id.textView);

			needHelp = FindViewById<TextView> (Resource.Id.needhelp);

			retryButton = FindViewById<Button> (Resource.Id.goback);
			retryButton.Click += RetryButton_Click;
			needHelp.Click += NeedHelp_Click;

			loadingBox = FindViewById<CircleProgressBar> (Resource.Id.circleprogress);
			
			loadingBox.SetColorSchemeResources (Resource.Color.colorPrimary, 
				Android.Resource.Color.HoloOrangeDark,
				Android.Resource.Color.HoloGreenDark,
				Android.Resource.Color.HoloBlueDark
				);
			
			loadingBox.ShowProgressText = false;

			// CreateSteps must run before DoIt, because DoIt only consumes what CreateSteps put
			// into steps.
			CreateSteps();

			DoIt ();
		}
		
		void NeedHelp_Click (object sender, EventArgs e)
		{
			AlertDialog.Builder builder = new AlertDialog.Builder (this);
			builder.SetTitle ("Select an option");
			
			List<string> items = new List<string> ();
			items.Add (GetString (Resource.String.sendLog));
			items.Add (GetString (Resource.String.sendData));
			
			// Which is the index into items, so 0 is the send-log entry and 1 is the send-data
			// entry, in the order they were added above.
			builder.SetItems (items.ToArray (), delegate(object sender1, DialogClickEventArgs e1) {
				if (e1.Which == 0) {
					DataAccessEx.SendLog (this, "");
				} else if (e1.Which == 1) {
					DataAccessEx.SendData (this, "");
				}
				
			});
			
			builder.SetNegativeButton (GetString (Resource.String.cancel), delegate(object sender1, DialogClickEventArgs e1) {
				
			});
			
			var alert = builder.Create ();
			builder.SetCancelable (true);
			alert.Show ();
		}
		
		protected virtual void CreateSteps()
		{
		}
		
		protected virtual void DoIt()
		{			
		}
		
		/// <summary>
		/// Swaps the spinner for the retry button. Callers reach it inside RunOnUiThread, because
		/// it changes view state.
		/// </summary>
		protected void ShowErrorPage()
		{
			loadingBox.Visibility = ViewStates.Invisible;
			retryButton.Visibility = ViewStates.Visible;
		}

		/// <summary>
		/// Runs DoIt again on the steps that are still queued. Steps that already succeeded are not
		/// repeated, because they were removed from the list.
		/// </summary>
		protected virtual void RetryButton_Click (object sender, EventArgs e)
		{			
			loadingBox.Visibility = ViewStates.Visible;
			retryButton.Visibility = ViewStates.Invisible;
			
			DoIt ();
		}
		

					
		/// <summary>
		/// Disposes the managed wrappers of the views and nulls the fields after the base teardown.
		/// Later UI callbacks rely on the IsDestroyed check before touching them.
		/// </summary>
		protected override void OnDestroy ()
		{									
			base.OnDestroy ();

			if (text != null)
				text.Dispose ();
			text = null;

			if (retryButton != null)
				retryButton.Dispose ();
			retryButton = null;

			if (loadingBox != null)
				loadingBox.Dispose ();
			loadingBox = null;

			GC.Collect ();
		}
		
		/// <summary>
		/// Consumes every key, including Back, so the user cannot leave the loading screen with
		/// hardware keys.
		/// </summary>
		public override bool OnKeyDown (Keycode keyCode, KeyEvent e)
		{			
			return true;
		}
	}

	[Activity (Label = "LoadingForMain", ConfigurationChanges = Android.Content.PM.ConfigChanges.Orientation | Android.Content.PM.ConfigChanges.KeyboardHidden | Android.Content.PM.ConfigChanges.ScreenSize, ScreenOrientation = ScreenOrientation.Portrait)]			
	public class LoadingForMain : LoadingActivity
	{
		/// <summary>
		/// Default set of data kinds to refresh. It leaves out ProductParameters and
		/// ParameterProduct, so those steps are only added when the intent asks for them.
		/// </summary>
		UpdateDataEnum ud = UpdateDataEnum.Categories
			| UpdateDataEnum.UnitOfMeasures
				| UpdateDataEnum.Products
				| UpdateDataEnum.ProductsImg
				| UpdateDataEnum.InventorySites
				| UpdateDataEnum.LabelFormats
				| UpdateDataEnum.Reasons
				| UpdateDataEnum.Totes
				| UpdateDataEnum.ShipVia
				| UpdateDataEnum.Vendors	
				| UpdateDataEnum.Parameters
				| UpdateDataEnum.QR; 	
		
		
		protected override void CreateSteps()
		{
			// A positive DataToUpdate extra replaces the whole mask rather than adding to it. A
			// missing extra gives 0 and keeps the default mask.
			int dataUpdate = Intent.GetIntExtra ("DataToUpdate", 0);
			if (dataUpdate > 0)
				ud = (UpdateDataEnum)dataUpdate;
			
			// When SwitchWarehouse is set, a ClearData step goes first, so local data is cleared
			// before anything is downloaded again.
			bool switchWarehouse = Intent.GetIntExtra ("SwitchWarehouse", 0) > 0 ? true : false;

			steps = new List<Step>();
			
			if (switchWarehouse) {
				steps.Add (new Step () {
					StepText = "Preparing Data", StepErrorText = "Error Preparing Data", Action = DataAccessEx.ClearData, Args = new List <object>()
				});
			}
			
			// Warehouses are downloaded on every run, whatever the mask holds.
			steps.Add(new Step() { StepText = "Downloading Warehouses", StepErrorText = "Error Downloading Warehouses", Action = DataAccessEx.GetWarehousesForUser, Args = new List<object>() });
				
			
			if ((ud & UpdateDataEnum.Categories) > 0) {
				// Some steps receive the progress bar as their single argument. The others get no
				// Args.
				steps.Add(new Step() { StepText = "Downloading Categories", StepErrorText = "Error Downloading Categories", Action = DataAccessEx.GetCategories, Args = new List<object>() { loadingBox } });
			}
			
			if ((ud & UpdateDataEnum.UnitOfMeasures) > 0) {
				steps.Add(new Step() { StepText = "Downloading Unit of Measures", StepErrorText = "Error Downloading Unit of Measures", Action = DataAccessEx.GetUoM });
			}
			
			if ((ud & UpdateDataEnum.Parameters) > 0) {
				steps.Add(new Step() { StepText = "Downloading Parameters", StepErrorText = "Error Downloading Parameters", Action = DataAccessEx.GetParameters });
			}
			
			// Products are added without checking the mask, so they are downloaded even when a
			// DataToUpdate value leaves out the Products flag.
			steps.Add(new Step() { StepText = "Downloading Products", StepErrorText = "Error Downloading Products", Action = DataAccessEx.GetProducts, Args = new List<object>() { loadingBox } });
					
			if ((ud & UpdateDataEnum.ProductsImg) > 0) {
				steps.Add(new Step() { StepText = "Downloading Product Images", StepErrorText = "Error Downloading Product Images", Action = DataAccessEx.GetProductImages });
			}
			
			if ((ud & UpdateDataEnum.ProductParameters) > 0) {
				steps.Add(new Step() { StepText = "Downloading Product Parameters", StepErrorText = "Error Downloading Product Parameters", Action = DataAccessEx.GetProductParameters, Args = new List<object>() { loadingBox } });
			}
			
			if ((ud & UpdateDataEnum.InventorySites) > 0) {
				steps.Add(new Step() { StepText = "Downloading Inventory Sites", StepErrorText = "Error Downloading Inventory Sites", Action = DataAccessEx.GetSites });
			}
			
			if ((ud & UpdateDataEnum.ParameterProduct) > 0) {
				steps.Add(new Step() { StepText = "Downloading Inventory Details", StepErrorText = "Error Downloading Inventory Details", Action = DataAccessEx.GetProductParameterValues });
			}
			
			if ((ud & UpdateDataEnum.LabelFormats) > 0) {
				steps.Add(new Step() { StepText = "Downloading Zebra Labels Format", StepErrorText = "Error Downloading Zebra Labels Format", Action = DataAccessEx.GetZebraLabels });
			}
			
			if ((ud & UpdateDataEnum.Reasons) > 0) {
				steps.Add(new Step() { StepText = "Downloading Reasons", StepErrorText = "Error Downloading Reasons", Action = DataAccessEx.GetReasons });
			}
			
			if ((ud & UpdateDataEnum.Totes) > 0) {
				steps.Add(new Step() { StepText = "Downloading Totes", StepErrorText = "Error Downloading Totes", Action = DataAccessEx.GetTotes });
			}
			
			if ((ud & UpdateDataEnum.ShipVia) > 0) {
				steps.Add(new Step() { StepText = "Downloading Ship Via", StepErrorText = "Error Downloading Ship Via", Action = DataAccessEx.GetShipViasAndTrucks });
			}
			
			if ((ud & UpdateDataEnum.Vendors) > 0) {
				steps.Add(new Step() { StepText = "Downloading Vendors", StepErrorText = "Error Downloading Vendors", Action = DataAccessEx.GetVendors, Args = new List<object>() { loadingBox } });
			}
			
			
			// Building the warehouse structure is the last fixed step, after every download that
			// was selected.
			steps.Add(new Step() { StepText = "Building Warehouse Structure", StepErrorText = "Error Building Warehouse Structure", Action = Warehouse.BuildWarehouse });
			
			// Assumes Warehouses, LabelFormat, Products, Products Img have already been downloaded if necessary
			for (int i = 2; i < ActivityState.States.Count; i++) {
				ActivityState tActivityState = ActivityState.States[i];
				switch (tActivityState.ActivityType) {
				case "BelnoLix.ItemReceiptHeaderActivity":				
					// The saved value is converted rather than cast, because the state dictionary
					// holds objects.
					int vendorId = Convert.ToInt32(tActivityState.State["VendorId"]);
					
					steps.Add(new Step() { StepText = "Downloading Item Receipts", StepErrorText = "Error Downloading Item Receipts", Action = DataAccessEx.GetIRHeadersForVendor, Args = new List<object>(){ vendorId} });
					break;
					
				case "BelnoLix.NewItemReceiptActivity":
					string poId = Convert.ToString(tActivityState.State["PoIdIntent"]);
					int receivingType = Convert.ToInt32(tActivityState.State["ReceivingType"]);
					int vendorId2 = Convert.ToInt32(tActivityState.State["VendorId"]);

					// IsPO marks this step, so a failure here unwinds the saved states back to the
					// PO header screen.
					steps.Add(new Step() { StepText = "Downloading PO", StepErrorText = "Error Downloading PO", Action = DataAccessEx.GetFullItemReceipt, Args = new List<object>(){ poId, receivingType, vendorId2 }, IsPO = true });
					break;
					
				case "BelnoLix.NewMultItemReceiptsActivity":					
					string ids = Convert.ToString(tActivityState.State["PoIdsIntent"]);
					string groupId = Convert.ToString(tActivityState.State["PoGroupId"]);

					// The group name argument is passed as an empty string, because only the group
					// id and the PO ids are saved in this state.
					steps.Add(new Step() { StepText = "Downloading PO", StepErrorText = "Error Downloading PO", Action = DataAccessEx.GetItemReceiptsForGroup, Args = new List<object>(){ groupId, "", ids }, IsPO = true });
					break;
					
				case "BelnoLix.NewCheckInActivity":
					steps.Add(new Step() { StepText = "Loading Current Check In", StepErrorText = "Error Loading Current Check In", Action = DataAccessEx.LoadCheckInInStorage, Args = new List<object>() });
					break;
					
				case "BelnoLix.PickOrderConfirmationActivity":
					// A step is added only when an order id was saved. A missing site id falls
					// back to 0.
					if (tActivityState.State.ContainsKey ("OrderIdIntent")) {
						string orderId = Convert.ToString (tActivityState.State ["OrderIdIntent"]);
						int siteId = 0;
						if (tActivityState.State.ContainsKey ("SiteIdIntent"))
							siteId = Convert.ToInt32 (tActivityState.State ["SiteIdIntent"]);
						steps.Add (new Step () {
							StepText = "Downloading Order",
							StepErrorText = "Error Downloading Order",
							Action = DataAccessEx.GetFullOrder,
							Args = new List<object> () { orderId, siteId },
							IsPicking = true
						});
					}
					break;
					
				case "BelnoLix.TransferActivity":				
					// The transfer is reloaded only when a site id was saved, although the step
					// itself takes no arguments.
					if (tActivityState.State.ContainsKey ("SiteIdIntent")) {						
						steps.Add (new Step () {
							StepText = "Loading Current Transfer", StepErrorText = "Error Loading Current Transfer", Action = DataAccessEx.LoadTransferInStorage, Args = new List<object> ()
						});					
					}						
					break;
					
				case "BelnoLix.PacksReturnActivity":
                    steps.Add(new Step() { StepText = "Loading orders for return", StepErrorText = "Error Loading orders for return", Action = DataAccessEx.GetOrdersForReturn, Args = new List<object>() });

                    break;
				}
			}
		}
		
		protected override void DoIt()
		{		
			// The steps run on a pool thread so that network and storage work does not block the
			// UI. stepPos stays 0, and the loop ends once every step has been removed. Any
			// exception stops the loop and is logged, and the finally block then decides on the UI
			// thread what to show.
			ThreadPool.QueueUserWorkItem (new WaitCallback ((object state) => {
				int stepPos = 0;
				
				try {
					while (stepPos != steps.Count) {
						// The text is copied to a local before it is posted, because by the time
						// the UI lambda runs this step may already be removed, and steps[stepPos]
						// would then be the next step.
						string currentText = steps [stepPos].StepText;
						
						RunOnUiThread (() => {
							text.Text = currentText;
						});						
						
						// Runs synchronously on the worker thread. If it throws, the RemoveAt
						// below is skipped, so the failed step stays at index 0.
						steps [stepPos].ToDo ();
						
						steps.RemoveAt (stepPos);
					}
				} catch (Exception e) {
					DrameTia.Logger.CreateLog (e);
				} finally {
					// The worker can finish after the activity was closed, so the UI work is
					// skipped for a destroyed activity.
					RunOnUiThread (() => {						
						// if destroyed, leave
						if (IsDestroyed)
							return;
						
						// An empty list means every step succeeded, so the main screen is opened.
						if (steps.Count == 0) {							
							text.Text = "";
							StartActivity (new Intent (this, typeof(NewMainActivity)));
							return;
						}
						
						// Otherwise steps[0] is the step that threw, and its error text is shown.
						text.Text = steps [stepPos].StepErrorText;
						
						ShowErrorPage ();
												
						// When an order download fails, the saved states are unwound back to the
						// order header and the failed step and all later ones are dropped. For
						// example, with [Downloading Order, Downloading PO] left after a failure,
						// both are removed. A retry then finds the list empty and opens the main
						// screen.
						if (steps [stepPos].IsPicking) {							
							Type expectedActivity = typeof(NewOrderHeaderActivity);
							
							ActivityState.RemoveStatesUntilGetType (expectedActivity.FullName);
							
							// Removes from the end toward stepPos, so earlier indexes do not shift
							// during the loop.
							for (int i = steps.Count - 1; i >= stepPos; i--)
								steps.RemoveAt (i);
							
							return;
						}
						
						if (steps [stepPos].IsPO) {
							 Type expectedActivity = typeof(NewPOHeaderActivity);
							
							ActivityState.RemoveStatesUntilGetType (expectedActivity.FullName);
							
							for (int i = steps.Count - 1; i >= stepPos; i--)
								steps.RemoveAt (i);
						}
					});
				}
			}));
		}
	}

	[Activity (Label = "LoadingForItemReceipt", ConfigurationChanges = Android.Content.PM.ConfigChanges.Orientation | Android.Content.PM.ConfigChanges.KeyboardHidden | Android.Content.PM.ConfigChanges.ScreenSize, ScreenOrientation = ScreenOrientation.Portrait)]			
	public class LoadingForItemReceipt : LoadingActivity
	{
		string poId;
		int receivingType;
		int vendorId;
		
		protected override void CreateSteps()
		{
			steps = new List<Step>();
			
			poId = Intent.GetStringExtra ("PoIdIntent");
			receivingType = Intent.GetIntExtra ("ReceivingType", 0);
			vendorId = Intent.GetIntExtra ("VendorId", 0);
			
			steps.Add (new Step () {
				StepText = "Downloading PO", StepErrorText = "Error Downloading PO", Action = DataAccessEx.GetFullItemReceipt, Args = new List <object>() { poId, receivingType, vendorId }
			});
		}
		
		/// <summary>
		/// Downloads one PO. Success is judged by whether the receipt can be found locally
		/// afterwards, not only by the step list.
		/// </summary>
		protected override void DoIt ()
		{
			ThreadPool.QueueUserWorkItem (new WaitCallback ((object state) => {
				WarehouseException transactionException = null;
				int stepPos = 0;
				
				try {
					while (stepPos != steps.Count) {
						string currentText = steps [stepPos].StepText;
						
						RunOnUiThread (() => {
							text.Text = currentText;
						});						
						
						steps [stepPos].ToDo ();
						
						steps.RemoveAt (stepPos);
					}
				} catch (WarehouseException e) {
					DrameTia.Logger.CreateLog (e);
					transactionException = e;
				} catch (Exception e) {
					DrameTia.Logger.CreateLog (e);
				} finally {
					RunOnUiThread (() => {
						// if destroyed, leave
						if (IsDestroyed)
							return;
						
						// On a transaction-status failure the screen closes without showing an
						// error or opening the receipt.
						if (transactionException != null && transactionException.Type == WarehouseExceptionType.TransactionStatus) {
							Finish ();
							return;
						}
						
						// If the receipt exists locally, for example from an earlier download, the
						// receipt screen opens even when the step failed.
						ItemReceiptEx itemReceipt = ItemReceiptEx.Find (poId);
										
						if (itemReceipt != null) {						
							
							text.Text = "";							
							
							Intent intent = new Intent (this, typeof(NewItemReceiptActivity));
							intent.PutExtra ("PoIdIntent", poId);
							StartActivity (intent);
							
							return;
						}
						
						// An empty list with no receipt found means the download finished but
						// produced nothing for this poId, so a generic message is used in place of
						// the step's error text.
						text.Text = steps.Count == 0 ? "Error finding the PO" : steps [stepPos].StepErrorText;
						
						ShowErrorPage ();
					});
				}
			}));
		}		
	}
	
	[Activity (Label = "LoadingForOrder", ConfigurationChanges = Android.Content.PM.ConfigChanges.Orientation | Android.Content.PM.ConfigChanges.KeyboardHidden | Android.Content.PM.ConfigChanges.ScreenSize, ScreenOrientation = ScreenOrientation.Portrait)]			
	public class LoadingForOrder : LoadingActivity
	{
		string orderId;
		int siteId;
		
		protected override void CreateSteps()
		{
			steps = new List<Step>();
			
			orderId = Intent.GetStringExtra ("OrderIdIntent");
			siteId = Intent.GetIntExtra ("SiteIdIntent", 0);
			
			steps.Add (new Step () {
				StepText = "Downloading Order", StepErrorText = "Error Downloading Order", Action = DataAccessEx.GetFullOrder, Args = new List <object>() { orderId, siteId }
			});
		}
		
		/// <summary>
		/// Downloads one order, then opens the pick confirmation screen if the order exists
		/// locally, or shows the retry page if it does not.
		/// </summary>
		protected override void DoIt ()
		{
			ThreadPool.QueueUserWorkItem (new WaitCallback ((object state) => {				
				int stepPos = 0;
				
				try {
					while (stepPos != steps.Count) {
						string currentText = steps [stepPos].StepText;
						
						RunOnUiThread (() => {
							text.Text = currentText;
						});						
						
						steps [stepPos].ToDo ();
						
						steps.RemoveAt (stepPos);
					}
				} catch (WarehouseException e) {
					// Only the TransactionStatus type is handled here. The local copy of the order
					// is deleted and the app returns to the order header, with ClearTop and the
					// saved states pruned to match. This post is queued before the one in finally,
					// so it runs first on the UI thread.
					if (e.Type == WarehouseExceptionType.TransactionStatus) {
						RunOnUiThread (() => {
							OrderEx o = OrderEx.Find (orderId);
							if (o != null)							
								o.Delete ();
							
							Type cl = typeof(NewOrderHeaderActivity);
							
							Intent intent = new Intent (this, cl);
							
							ActivityState.RemoveStatesUntilGetType (cl.FullName);	
							intent.AddFlags (ActivityFlags.ClearTop);
									
							StartActivity (intent);
						});
					}					
				} catch (Exception e) {
					DrameTia.Logger.CreateLog (e);
				} finally {
					RunOnUiThread (() => {
						// if destroyed, leave
						if (IsDestroyed)
							return;
						
						// Looked up again after any deletion above, so it decides between opening
						// the confirmation screen and showing the retry page.
						OrderEx order = OrderEx.Find (orderId);
                        
						if (order != null) {						
							
							text.Text = "";							
							
							Intent intent = new Intent (this, typeof(PickOrderConfirmationActivity));
							// The local order's UniqueId is passed on, not the raw id from the
							// intent.
							intent.PutExtra ("OrderIdIntent", order.UniqueId);
							StartActivity (intent);
							
							return;
						}
						
						text.Text = steps.Count == 0 ? "Error finding the Order" : steps [stepPos].StepErrorText;
						
						ShowErrorPage ();
					});
				}
			}));
		}		
	}
	
	[Activity (Label = "LoadingForMultipleOrders", ConfigurationChanges = Android.Content.PM.ConfigChanges.Orientation | Android.Content.PM.ConfigChanges.KeyboardHidden | Android.Content.PM.ConfigChanges.ScreenSize, ScreenOrientation = ScreenOrientation.Portrait)]			
	public class LoadingForMultipleOrders : LoadingActivity
	{
		string ordersId;
		int siteId;
		
		protected override void CreateSteps()
		{
			steps = new List<Step>();
			
			ordersId = Intent.GetStringExtra ("OrdersIdIntent");
			siteId = Intent.GetIntExtra ("SiteIdIntent", 0);
			
			steps.Add (new Step () {
				StepText = "Creating Group", StepErrorText = "Error Creating Group", Action = DataAccessEx.GetFullOrders, Args = new List <object>() { ordersId, siteId }
			});
		}
		
		/// <summary>
		/// Builds a group from several orders. Success is judged by whether every listed order now
		/// exists locally.
		/// </summary>
		protected override void DoIt ()
		{
			ThreadPool.QueueUserWorkItem (new WaitCallback ((object state) => {
				int stepPos = 0;
				
				try {					
					while (stepPos != steps.Count) {
						string currentText = steps [stepPos].StepText;
						
						RunOnUiThread (() => {
							text.Text = currentText;
						});						
						
						steps [stepPos].ToDo ();
						
						steps.RemoveAt (stepPos);
					}					
				} catch (Exception e) {
					DrameTia.Logger.CreateLog (e);
				} finally {
					RunOnUiThread (() => {
						// if destroyed, leave
						if (IsDestroyed)
							return;						
						
						
						// The ids are '|'-separated and empty pieces are skipped. For example,
						// "A|B|" checks A and B. The first id without a local order shows the
						// error and stops the check.
						foreach (string orderId in ordersId.Split ('|')) {
							if (!string.IsNullOrEmpty (orderId)) {							
								OrderEx order = OrderEx.Find (orderId);	
								
								if (order == null) {									
									text.Text = steps.Count == 0 ? "Error creating the group" : steps [stepPos].StepErrorText;
									
									ShowErrorPage ();
									
									return;
								}
							}
						}
						
						// When all orders are found the text is only cleared, and this screen
						// starts no other activity.
						text.Text = "";						
					});
				}
			}));
		}		
	}
	
	[Activity (Label = "LoadingForMultipleItemReceipt", ConfigurationChanges = Android.Content.PM.ConfigChanges.Orientation | Android.Content.PM.ConfigChanges.KeyboardHidden | Android.Content.PM.ConfigChanges.ScreenSize, ScreenOrientation = ScreenOrientation.Portrait)]			
	public class LoadingForMultipleItemReceipt : LoadingActivity
	{
		string groupUniqueId;		
		string name;
		string poIds;
		
		protected override void CreateSteps()
		{
			steps = new List<Step>();
			groupUniqueId = Intent.GetStringExtra ("PoGroupId");		
			name = Intent.GetStringExtra ("Name");
			poIds = Intent.GetStringExtra ("PoIdsIntent");
			
			steps.Add (new Step () {
				StepText = "Downloading PO", StepErrorText = "Error Downloading Group", Action = DataAccessEx.GetItemReceiptsForGroup, Args = new List <object>() { groupUniqueId, name, poIds }
			});
		}
		
		/// <summary>
		/// Downloads a group of POs. It then opens the multi-receipt screen with the same group and
		/// PO ids whether or not the step succeeded; only a destroyed activity skips navigation,
		/// and no error page is shown.
		/// </summary>
		protected override void DoIt ()
		{
			ThreadPool.QueueUserWorkItem (new WaitCallback ((object state) => {
				int stepPos = 0;
				
				try {					
					while (stepPos != steps.Count) {
						string currentText = steps [stepPos].StepText;
						
						RunOnUiThread (() => {
							text.Text = currentText;
						});						
						
						steps [stepPos].ToDo ();
						
						steps.RemoveAt (stepPos);
					}
				} catch (Exception e) {
					DrameTia.Logger.CreateLog (e);
				} finally {
					RunOnUiThread (() => {                           
						// if destroyed, leave
						if (IsDestroyed)
							return;															
						
						text.Text = "";						
						
						Intent intent = new Intent (this, typeof(NewMultItemReceiptsActivity));
						intent.PutExtra ("PoIdsIntent", poIds);
						intent.PutExtra ("PoGroupId", groupUniqueId);
						StartActivity (intent);
					});
				}
			}));
		}		
	}
}
