/*
 * Builds the main dashboard: a grid of eleven feature tiles, each opening its own activity, and a
 * right-side drawer menu for refreshing settings, downloading data, switching warehouse, scanner
 * and printer setup, sending the log, exporting data and logging out. OnCreate inflates the layout
 * and wires every view through InitializeActivity. DisableButtons then turns each tile on or off
 * from the WarehouseModule flags, and it runs again after a successful settings refresh. Tiles are
 * MyButtons wrappers that swap icon and text colour with their enabled state and drop clicks while
 * disabled. The Back key and the drawer's logout entry share one confirmation dialog that returns
 * to LoginActivity.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using ElmeTroMobileClassesAndroid;
using DrameTia;
using System.Drawing;
using Android.Graphics;
using Android.Content.PM;
using System.Threading;
using Android.Text;
using System.IO;
using Android.Support.V4.Widget;

namespace BelnoLix
{
	/// <summary>
	/// The activity is portrait-only and single-top. Listing locale, orientation and screen-size
	/// changes in ConfigurationChanges hands those changes to the running activity instead of
	/// restarting it, so the fields wired in OnCreate stay valid. The intent filter lets other code
	/// start it through the "elmetro.NewMain" action.
	/// </summary>
	[Activity (Label = "Main",MainLauncher = false, LaunchMode=Android.Content.PM.LaunchMode.SingleTop, ConfigurationChanges=Android.Content.PM.ConfigChanges.Locale | Android.Content.PM.ConfigChanges.Orientation | Android.Content.PM.ConfigChanges.ScreenSize, ScreenOrientation=Android.Content.PM.ScreenOrientation.Portrait, Exported=true)]
    [IntentFilter(new string[] { "elmetro.NewMain" }, Categories = new string[] { Intent.CategoryDefault })]		
	public class NewMainActivity : ElmetroActivityEx
	{
		// Feature tiles: each is created in InitializeActivity, given its state by DisableButtons
		// and disposed in OnDestroy.
		MyButtons _itemReceiptButton;
		MyButtons _cycleCountButton;
		MyButtons _checkInButton;
		MyButtons _pickingButton;
		MyButtons _transferButton;
		MyButtons _productsButton;
		MyButtons _routeReturnButton;
		MyButtons _loadTruckButton;
		MyButtons _checkInventoryButton;
		MyButtons _printLabelButton;
		MyButtons _packOrderButton;

		// Drawer views, assigned in InitializeActivity; every open and close call in this class
		// uses the right edge.
		DrawerLayout drawerLayout;
		ImageView menuImage;
		LinearLayout closeMenu;
		LinearLayout updateSettings , downloadData, switchWarehouse, setupScanner;
		TextView setupPrinter;
		LinearLayout sendLogFile, exportData, logOut, mainMenu;
		TextView dashboardLabel, versionTV;


		protected override void OnCreate(Bundle savedInstanceState)
		{
			// Android requires window features to be requested before any content view is set, so
			// both calls stay ahead of base.OnCreate and InitializeActivity.
			RequestWindowFeature(WindowFeatures.NoTitle);
			Window.SetFlags(WindowManagerFlags.Fullscreen, WindowManagerFlags.Fullscreen);								
			base.OnCreate(savedInstanceState);

			InitializeActivity();

			Logger.CreateLog(string.Format("{0} Initialized", GetType().Name));

			// versionTV and switchWarehouse are read below, so InitializeActivity must already
			// have assigned them.
			var welcome = FindViewById<TextView>(Resource.Id.welcome);
			welcome.Text = "Welcome, " + Config.SalesmanName;
			versionTV.Text = "Version: " + Config.Version;
			// Switching only makes sense when there is a choice, so with zero or one assigned
			// warehouse the entry is hidden.
			switchWarehouse.Visibility = WarehouseAssignedToUser.List.Count > 1 ? ViewStates.Visible : ViewStates.Gone;

			// MyButtons sets its icon and colour only in the Enabled setter, so this call gives
			// every tile its first visible state.
			DisableButtons();		

			Intent.Dispose();
		}


		// Inflates the layout and assigns the view fields. Each tile gets its layout, icon, label
		// and a pair of drawables: the first is shown when enabled, the second when disabled.
		void InitializeActivity()
		{
			SetContentView(Resource.Layout.NewMainActivity);

			RequestedOrientation = Android.Content.PM.ScreenOrientation.Portrait;
			mainMenu = FindViewById<LinearLayout>(Resource.Id.mainMenuLayout);
			mainMenu.Click += MainMenu_Click;

			_itemReceiptButton = new MyButtons(this, FindViewById<LinearLayout>(Resource.Id.itemReceiptLayout),
				FindViewById<ImageView>(Resource.Id.itemReceiptImage), FindViewById<TextView>(Resource.Id.itemReceiptText), 
				Resource.Drawable.itemrec, Resource.Drawable.itemrecd);
			_itemReceiptButton.Click += ItemReceiptClick;

			_cycleCountButton = new MyButtons(this, FindViewById<LinearLayout>(Resource.Id.cycleCountLayout),
				FindViewById<ImageView>(Resource.Id.cycleCountImage), FindViewById<TextView>(Resource.Id.cycleCountText),
				Resource.Drawable.buttonCouncl, Resource.Drawable.buttonCouncld);
			_cycleCountButton.Click += CycleCountClick;

			_checkInButton = new MyButtons(this, FindViewById<LinearLayout>(Resource.Id.checkLayout),
				FindViewById<ImageView>(Resource.Id.checkImage), FindViewById<TextView>(Resource.Id.checkinText),
				Resource.Drawable.buttonCheckIn, Resource.Drawable.buttonCheckInd);
			_checkInButton.Click += CheckInButton_Click;

			_pickingButton = new MyButtons(this, FindViewById<LinearLayout>(Resource.Id.pickLayout),
				FindViewById<ImageView>(Resource.Id.pickImage), FindViewById<TextView>(Resource.Id.cancelCount),
				Resource.Drawable.buttonPick, Resource.Drawable.buttonPickd);
			_pickingButton.Click += PickingButton_Click;

			_transferButton = new MyButtons(this, FindViewById<LinearLayout>(Resource.Id.transferLayout),
				FindViewById<ImageView>(Resource.Id.transferImage), FindViewById<TextView>(Resource.Id.transferTex),
				Resource.Drawable.buttonTransfer, Resource.Drawable.buttonTransferd);
			_transferButton.Click += TransferButton_Click;

			_productsButton = new MyButtons(this, FindViewById<LinearLayout>(Resource.Id.productslayout),
				FindViewById<ImageView>(Resource.Id.productImage), FindViewById<TextView>(Resource.Id.productsText),
				Resource.Drawable.buttonProducts, Resource.Drawable.buttonProductsd);
			_productsButton.Click += ProductsButton_Click;

			_routeReturnButton = new MyButtons(this, FindViewById<LinearLayout>(Resource.Id.routereturnLayout),
				FindViewById<ImageView>(Resource.Id.routereturnImage), FindViewById<TextView>(Resource.Id.routeReturnText),
				Resource.Drawable.buttonReturns, Resource.Drawable.buttonReturnsd);
			_routeReturnButton.Click += RouteReturnButtonClick;

			_loadTruckButton = new MyButtons(this, FindViewById<LinearLayout>(Resource.Id.shipLayout),
				FindViewById<ImageView>(Resource.Id.shipImage), FindViewById<TextView>(Resource.Id.LoadText),
				Resource.Drawable.buttonShip, Resource.Drawable.buttonShipd);
			_loadTruckButton.Click += LoadTruckButton_Click;

			_checkInventoryButton = new MyButtons(this, FindViewById<LinearLayout>(Resource.Id.invLayout),
				FindViewById<ImageView>(Resource.Id.invImage), FindViewById<TextView>(Resource.Id.invText),
				Resource.Drawable.buttonInv, Resource.Drawable.buttonInvd);
			_checkInventoryButton.Click += CheckInventoryButton_Click;

			_printLabelButton = new MyButtons(this, FindViewById<LinearLayout>(Resource.Id.printLayout),
				FindViewById<ImageView>(Resource.Id.printImage), FindViewById<TextView>(Resource.Id.printText),
				Resource.Drawable.buttonPrint, Resource.Drawable.buttonPrintd);
			_printLabelButton.Click += PrintLabelButton_Click;

			_packOrderButton = new MyButtons(this, FindViewById<LinearLayout>(Resource.Id.packLayout),
				FindViewById<ImageView>(Resource.Id.packImage), FindViewById<TextView>(Resource.Id.packText),
				Resource.Drawable.buttonPack, Resource.Drawable.buttonPackd);
			_packOrderButton.Click += PackOrdersButton_Click;

			menuImage = FindViewById<ImageView>(Resource.Id.menuImage);
			closeMenu = FindViewById<LinearLayout>(Resource.Id.closeMenuLayout);
			drawerLayout = FindViewById<DrawerLayout>(Resource.Id.drawerLayout);

			updateSettings = FindViewById<LinearLayout>(Resource.Id.updateLayout);
			downloadData = FindViewById<LinearLayout>(Resource.Id.downloadLayout);
			switchWarehouse = FindViewById<LinearLayout>(Resource.Id.switchWarehouseLayout);
			setupScanner = FindViewById<LinearLayout>(Resource.Id.scanSetupLayout);
			setupPrinter = FindViewById<TextView>(Resource.Id.printSetupLayout);
			sendLogFile = FindViewById<LinearLayout>(Resource.Id.logLayout);
			exportData = FindViewById<LinearLayout>(Resource.Id.exportLayout);
			logOut = FindViewById<LinearLayout>(Resource.Id.logoutLayout);
			dashboardLabel = FindViewById<TextView>(Resource.Id.dashboard);

			menuImage.Click += OpenMenu_Click;
			closeMenu.Click += CloseMenu_Click;
			updateSettings.Click += UpdateSettings_Click;
			downloadData.Click += DownloadData_Click;
			setupScanner.Click += SetupScanner_Click;
			setupPrinter.Click += SetupPrinter_Click;
			sendLogFile.Click += SendLogFile_Click;
			exportData.Click += ExportData_Click;
			logOut.Click += LogOut_Click;
			switchWarehouse.Click += SwitchWarehouse_Click;
			// Assigned after the click wiring but before OnCreate writes the version text into it.
			versionTV = FindViewById<TextView>(Resource.Id.txtVersion);

		}

		// Refreshes user settings off the UI thread, then re-evaluates which tiles are enabled.
		void UpdateSettings_Click (object sender, EventArgs e)
		{
			// Closes the drawer first so it does not stay open behind the progress dialog.
			if (drawerLayout.IsDrawerOpen((int)GravityFlags.Right))
			{
				drawerLayout.CloseDrawer((int)GravityFlags.Right);
			}

			// Indeterminate progress dialog; it stays up until the finally block dismisses it.
			ProgressDialog progress22 = ProgressDialog.Show(this, GetString(Resource.String.information), "Udating User Settings", true);
			// The worker captures this variable. It stays null on success, so a non-empty value in
			// the finally block marks a failure.
			string dialogResult = null;

			// DataAccess.UpdateSettings runs on a pool thread, and every view access is posted
			// back through RunOnUiThread.
			ThreadPool.QueueUserWorkItem(delegate
				{

					try
					{
						DataAccess.UpdateSettings();
					}
					catch (Exception ex)
					{
						// On failure the dialog is hidden at once; the finally block still
						// dismisses it afterwards.
						RunOnUiThread(() => { progress22.Hide(); });
						Logger.CreateLog(ex);
						// Builds the text shown to the user: the localized "can't update" string,
						// a new line, then the exception message after a text replacement.
						dialogResult = GetString(Resource.String.cantupdate) + System.Environment.NewLine + ex.Message.Replace("(555)-010-0100", "(555)-010-0199");
					}
					finally
					{
						// Runs on both success and failure. It dismisses the dialog, then either
						// shows the error or re-reads every tile's flag from WarehouseModule.
						RunOnUiThread(() => {
							progress22.Dismiss();
							if (!String.IsNullOrEmpty(dialogResult))
							{
								this.DisplayDialog(GetString(Resource.String.cantupdate), dialogResult);
							}
							else
							{
								DisableButtons();
							}
						});
					}
				});
		}

		void SwitchWarehouse_Click(object sender, EventArgs e)
		{
			StartActivity(new Intent(this, typeof(SwitchWarehouseActivity)));
		}



		void MainMenu_Click(object sender, EventArgs e)
		{
		}

		// This handler and the other feature handlers below only start an activity. A disabled
		// tile never reaches them, because MyButtons drops the click.
		void PackOrdersButton_Click(object sender, EventArgs e)
		{
			StartActivity(new Intent(this, typeof(PackOrdersActivity)));
		}

		void PrintLabelButton_Click(object sender, EventArgs e)
		{
			StartActivity(new Intent(this, typeof(PrintLabelTypeActivity)));
		}

		void CheckInventoryButton_Click(object sender, EventArgs e)
		{
			StartActivity(new Intent(this, typeof(CheckInventoryActivity)));
		}

		void LoadTruckButton_Click(object sender, EventArgs e)
		{
			StartActivity(new Intent(this, typeof(ShipmentListActivity)));
		}


        // Back does not leave the dashboard; it opens the logout confirmation, and returning true
        // consumes the key. Other keys go to the base class.
        public override bool OnKeyDown([GeneratedEnum] Keycode keyCode, KeyEvent e)
        {
			if (keyCode == Keycode.Back)
			{
				LogOut();

				return true;
			}

            return base.OnKeyDown(keyCode, e);
        }




		void ItemReceiptClick(object sender, EventArgs e)
		{
			StartActivity(new Intent(this, typeof(ItemReceiptTypeActivity)));
		}

		void CycleCountClick(object sender, EventArgs e)
		{
			StartActivity(new Intent(this, typeof(CycleCountActivity)));
		}

		void CheckInButton_Click(object sender, EventArgs e)
		{
			StartActivity(new Intent(this, typeof(NewCheckInActivity)));
		}

		void PickingButton_Click(object sender, EventArgs e)
		{			
			StartActivity(new Intent(this, typeof(NewOrderHeaderActivity)));
		}

		void TransferButton_Click(object sender, EventArgs e)
		{
			StartActivity(new Intent(this, typeof(StartTransferActivity)));
		}

		void ProductsButton_Click(object sender, EventArgs e)
		{
			StartActivity(new Intent(this, typeof(NewCategoriesActivity)));
		}		

		void RouteReturnButtonClick(object sender, EventArgs e)
		{
			StartActivity(new Intent(this, typeof(ReturnTypeActivity)));
		}

		protected override void OnResume()
		{
			base.OnResume();
			
			// Once the base class flags a logout, nothing below runs: no state is registered and
			// LoadNextActivity is not called.
			if (ElmetroActivityEx.loguedOut)
				return;		
			
			try
			{
				// Registers this activity in ActivityState at most once per full type name. A
				// failure here is only logged, and the resume carries on.
				var currentState = ActivityState.GetState(GetType().FullName);
				if (currentState == null)
				{
					currentState = new ActivityState();
					currentState.ActivityType = GetType().FullName;
					ActivityState.AddState(currentState);
				}					
			}
			catch (Exception ex)
			{
				Logger.CreateLog(ex);
			}

			// Refreshed on every resume, so a warehouse change made on another screen shows when
			// the user comes back.
			dashboardLabel.Text = DrameTia.Warehouse.MyWarehouse.Site.Name;

			LoadNextActivity();
		}

		// Returning false keeps the options menu from being shown; the drawer serves as the menu.
		public override bool OnCreateOptionsMenu(IMenu menu)
		{
			return false;
		}
	
		// Disposes the tile wrappers and the drawer views listed below, sets each of those fields
		// to null, then forces a garbage collection.
		protected override void OnDestroy()
		{
			base.OnDestroy();

			if (_itemReceiptButton != null)
				_itemReceiptButton.Dispose();
			_itemReceiptButton = null;

			if (_cycleCountButton != null)
				_cycleCountButton.Dispose();
			_cycleCountButton = null;

			if (_checkInButton != null)
				_checkInButton.Dispose();
			_checkInButton = null;

			if (_pickingButton != null)
				_pickingButton.Dispose();
			_pickingButton = null;

			if (_transferButton != null)
				_transferButton.Dispose();
			_transferButton = null;

			if (_productsButton != null)
				_productsButton.Dispose();
			_productsButton = null;

			if (_routeReturnButton != null)
				_routeReturnButton.Dispose();
			_routeReturnButton = null;

			if (_loadTruckButton != null)
				_loadTruckButton.Dispose();
			_loadTruckButton = null;

			if (_checkInventoryButton != null)
				_checkInventoryButton.Dispose();
			_checkInventoryButton = null;

			if (_printLabelButton != null)
				_printLabelButton.Dispose();
			_printLabelButton = null;

			if (_packOrderButton != null)
				_packOrderButton.Dispose();
			_packOrderButton = null;

			if (drawerLayout != null)
				drawerLayout.Dispose();
			drawerLayout = null;

			if (menuImage != null)
				menuImage.Dispose();
			menuImage = null;

			if (closeMenu != null)
				closeMenu.Dispose();
			closeMenu = null;

			if (downloadData != null)
				downloadData.Dispose();
			downloadData = null;

			if (setupPrinter != null)
				setupPrinter.Dispose();
			setupPrinter = null;

			if (sendLogFile != null)
				sendLogFile.Dispose();
			sendLogFile = null;

			if (exportData != null)
				exportData.Dispose();
			exportData = null;

			if (logOut != null)
				logOut.Dispose();
			logOut = null;

			if (mainMenu != null)
				mainMenu.Dispose();
			mainMenu = null;

			GC.Collect();
		}

		// Despite the name, this both enables and disables: each tile takes its WarehouseModule
		// flag, and the Enabled setter also updates its icon and text colour.
		void DisableButtons()
		{
			_itemReceiptButton.Enabled = WarehouseModule.ItemReceiptEnabled;
			_checkInButton.Enabled = WarehouseModule.CheckInEnabled;
			_pickingButton.Enabled = WarehouseModule.PickOrderEnabled;
			_cycleCountButton.Enabled = WarehouseModule.CycleCountEnabled;
			_transferButton.Enabled = WarehouseModule.TransferEnabled;
			_productsButton.Enabled = WarehouseModule.ProductsEnabled;
			_loadTruckButton.Enabled = WarehouseModule.ShippingEnabled;
			_routeReturnButton.Enabled = WarehouseModule.RouteReturnEnabled;
			_checkInventoryButton.Enabled = WarehouseModule.CheckInventoryEnabled;
			_printLabelButton.Enabled = WarehouseModule.PrintLabelEnabled;
			_packOrderButton.Enabled = WarehouseModule.PackOrderEnabled;
		}

		void LogOut_Click(object sender, EventArgs e)
		{
			LogOut();
		}

		void ExportData_Click(object sender, EventArgs e)
		{
			// Export and log sending are handled by inherited helpers.
			ExportFile("");
		}

		void SendLogFile_Click(object sender, EventArgs e)
		{
			SendLogFile("");
		}

		void SetupPrinter_Click(object sender, EventArgs e)
		{
			StartActivity(new Intent(this, typeof(SetupPrinterActivity)));
		}

		void SetupScanner_Click(object sender, EventArgs e)
		{
			StartActivity(new Intent(this, typeof(SetupScannerActivity)));
		}
		
		// Returns to the data-loading screen. The state stack is trimmed back to LoginActivity,
		// and ClearTop closes any activities above LoadingForMain if it is already in the task.
		void DownloadData_Click (object sender, EventArgs e)
		{
			var clstype = typeof(LoadingForMain);
			var mainView = new Intent(this, clstype);
			ActivityState.RemoveStatesUntilGetType(typeof(LoginActivity).FullName);
			mainView.AddFlags(ActivityFlags.ClearTop);

			StartActivity(mainView);
		}

		// Close and open each check the drawer's state first, so a repeated tap has no effect.
		void CloseMenu_Click(object sender, EventArgs e)
		{
			if (drawerLayout.IsDrawerOpen((int)GravityFlags.Right))
			{
				drawerLayout.CloseDrawer((int)GravityFlags.Right);
			}
		}

		void OpenMenu_Click(object sender, EventArgs e)
		{
			if (!drawerLayout.IsDrawerOpen((int)GravityFlags.Right))
			{
				drawerLayout.OpenDrawer((int)GravityFlags.Right);
			}
		}

		// Shared by the Back key and the drawer's logout entry. The dialog is not cancelable, so
		// the user must pick Yes or Cancel.
		void LogOut()
		{			
			var alert = new AlertDialog.Builder(this);
			alert.SetTitle(GetString(Resource.String.logout));
			alert.SetMessage(GetString(Resource.String.logoutquestion));
			alert.SetCancelable(false);			
			// permite asignar ok
			alert.SetPositiveButton (GetString(Resource.String.yes), (sender, e1) => 
				{
					// On Yes, ActivityState is trimmed back to LoginActivity, and starting it with
					// ClearTop removes this dashboard and everything above login from the task.
					var clstype = typeof(LoginActivity);
					var mainView = new Intent(this, clstype);
					ActivityState.RemoveStatesUntilGetType(clstype.FullName);
					mainView.AddFlags(ActivityFlags.ClearTop);

					StartActivity(mainView);
				});
			// permite asignar cancel
			alert.SetNegativeButton (GetString(Resource.String.cancel), (sender, e1) => 
				{
				});

			AlertDialog alertView = alert.Create ();
			alertView.Show ();
		}

		// Wraps one tile's layout, icon and label so the three act as a single button with an
		// enabled state. Clicks on the layout are forwarded through Click only while the tile is
		// enabled.
		class MyButtons : IDisposable
		{
			public event EventHandler Click;

			Activity activity;
			LinearLayout Layout;
			ImageView Image;
			TextView Text;
			/// <summary>
			/// Drawable resource ids for the enabled and disabled icons.
			/// </summary>
			int enabledImage;
			int desabledImage;

			/// <summary>
			/// Starts as true, but no icon or colour is applied until Enabled is assigned.
			/// </summary>
			bool enabled = true;

			public MyButtons(Activity a, LinearLayout l, ImageView i, TextView t, int ei, int di)
			{
				this.activity = a;
				this.Layout = l;
				this.Image = i;
				this.Text = t;
				this.enabledImage = ei;
				this.desabledImage = di;

				// Subscribes once in the constructor; changing Enabled never re-wires the handler.
				Layout.Click += Layout_Click;
			}

			void Layout_Click (object sender, EventArgs e)
			{
				// A disabled tile swallows the click, and the null check covers a tile with no
				// subscriber.
				if (enabled)
				{
					if (Click != null)
						Click(sender, e);
				}
			}

			/// <summary>
			/// Every assignment swaps the icon resource and the text colour (black when enabled,
			/// gray when disabled), even when the value does not change.
			/// </summary>
			public bool Enabled
			{
				get { return enabled; }
				set 
				{ 
					enabled = value;
					if (enabled)
					{
						Image.SetImageResource(enabledImage);
						Text.SetTextColor(activity.Resources.GetColor(Resource.Color.black));
					}
					else
					{
						Image.SetImageResource(desabledImage);
						Text.SetTextColor(activity.Resources.GetColor(Resource.Color.gray));
					}
				}
			}

			/// <summary>
			/// Disposes the layout, image and text wrappers, sets those fields to null, then forces
			/// a collection.
			/// </summary>
			public void Dispose()
			{
				if (Layout != null)
					Layout.Dispose();
				Layout = null;
				if (Image != null)
					Image.Dispose();
				Image = null;
				if (Text != null)
					Text.Dispose();
				Text = null;

				GC.Collect();
			}
		}

	}
}
