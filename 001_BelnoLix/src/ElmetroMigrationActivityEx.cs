/*
 * Serves as a base Android activity that runs one-time app startup, logs the user out after
 * inactivity and supplies shared menu actions. OnCreate records the activity as the current
 * context and calls InitializeApplication, whose setup runs only until Config.Initialized is set.
 * OnPause and OnResume share the static lastChecked timestamp, and a resume later than
 * Config.InactivityMinutes after it leads through HandleIdleTime back to LoginActivity. Sending
 * logs, exporting data, refreshing settings and configuring a printer run on the thread pool
 * behind a progress dialog that is closed on the UI thread. The navigation helpers trim
 * ActivityState's saved list to match the activity they start.
 */
using System;
using System.IO;
using System.Linq;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;
using System.Reflection;
using System.Collections.Generic;
using Microsoft.AppCenter;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using System.Threading;
using Android.Content.PM;
using BelnoLix;

namespace DrameTia
{
	public class ElmetroActivityEx : Activity
	{		
		/// <summary>
		/// Each value is a distinct power of two, so several can be OR-ed into one int; for example
		/// Categories|Products|Totes = 1+4+0x80 = 0x85.
		/// </summary>
		[Flags]
		protected enum UpdateDataEnum
		{
			None = 0,
			Categories = 1,
			UnitOfMeasures = 2,
			Products = 4,
			ProductsImg = 8,
			InventorySites = 0x10,       
			LabelFormats = 0x20,         
			Reasons = 0x40,              
			Totes = 0x80,                
			ShipVia = 0x100,
			Vendors = 0x200,
			Parameters = 0x400,
			QR = 0x800,
			/// <summary>
			/// Both aliases reuse the Parameters bit 0x400, so they compare equal to Parameters and
			/// to each other.
			/// </summary>
			ProductParameters = Parameters,
			ParameterProduct = Parameters
		}

		/// <summary>
		/// Static, so every activity reads the same flag; it starts true, and HandleIdleTime does
		/// nothing while it is true.
		/// </summary>
		public static bool loguedOut = true;
		public const string APPCENTER_APPID = "YOUR_APPCENTER_APP_ID";

		protected override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);

			// ActionBar is null when the theme has no action bar, so the icon and the up button
			// are set only when one exists.
			if (ActionBar != null)
			{
				ActionBar.SetIcon(Android.Resource.Color.Transparent);

				ActionBar.SetDisplayHomeAsUpEnabled(true);
			}

			RequestedOrientation = ScreenOrientation.Portrait;

			// This is set on every creation, before the one-time setup, so it names the newest
			// activity even once Config.Initialized is true.
			Config.CurrentContext = this;
			InitializeApplication();
		}

		public  void InitializeApplication()
		{			
			// Initialized is set only after ActivityState, Config and DataAccessEx have all
			// loaded, so if one of them throws, the flag stays false and the next OnCreate runs
			// the whole block again.
			if (!Config.Initialized)
			{
				ActivityState.Load();
				Config.Initialize(this);
				DataAccessEx.Initialize();
				Config.Initialized = true;	
				Logger.CreateLog("Application Initialized");

				AppCenter.Start(APPCENTER_APPID, typeof(Analytics), typeof(Crashes));
			
				// Registered inside the guard, so the process gets one logging handler instead of
				// one per activity.
				AppDomain.CurrentDomain.UnhandledException += (object sender, UnhandledExceptionEventArgs e) => {
					Logger.CreateLog(e.ExceptionObject as Exception);
				};

				// The embedded database is written to the external storage root, and
				// FileMode.Create replaces any file already there. Any failure, including a
				// missing resource stream, is logged and not rethrown, so startup goes on.
				try
				{
					string path = Path.Combine(Android.OS.Environment.ExternalStorageDirectory.AbsolutePath, "datawedge.db");
					using (Stream input = Assembly.GetExecutingAssembly().GetManifestResourceStream("BelnoLix.USEDLLs.datawedge.db"))
					{
						using (Stream output = File.Open(path, FileMode.Create))
						{
							input.CopyTo(output);
						}
					}
				}
				catch (Exception)
				{
					Logger.CreateLog("Error Loading datawedge.db");
				}
			}
		}

		/// <summary>
		/// DateTime.MinValue, the default, means no pause has been recorded yet, and OnResume then
		/// skips the idle check.
		/// </summary>
		private static DateTime lastChecked;

		/// <summary>
		/// Static, so the crash-report handler in SendingErrorReport is attached once per process
		/// and not once per activity.
		/// </summary>
		private static bool reportError = false;

		protected override void OnResume ()
		{			
			base.OnResume ();

			var now = DateTime.Now;
			// Example: with InactivityMinutes 10 and a pause at 9:00, a resume at 9:11 compares
			// 9:10 < 9:11 and logs out. A resume at 9:05 only refreshes lastChecked.
			if (lastChecked != DateTime.MinValue && lastChecked.AddMinutes(Config.InactivityMinutes) < now) {
				HandleIdleTime();
				// Returning here leaves lastChecked at the old pause time until the next OnPause
				// overwrites it.
				return;
			}

			lastChecked = DateTime.Now;
		}

		void HandleIdleTime ()
		{		
			// When the user is already logged out, this returns early, so memory is not cleared
			// and LoginActivity is not started a second time.
			if (loguedOut)
				return;

			loguedOut = true;
			DataAccessEx.ClearMemory();
			LogOut();
		}

		protected override void OnPause ()
		{
			base.OnPause ();

			lastChecked = DateTime.Now;
		}

		/// <summary>
		/// Finds this activity's type in ActivityState.States and starts the entry after it,
		/// passing that entry's saved State pairs as Intent extras. With states [Main, Pick, Ship],
		/// calling from Pick starts Ship. Calling from Ship or from a type not in the list does
		/// nothing. Lookup or start errors are logged, not thrown.
		/// </summary>
		protected void LoadNextActivity()
		{
			try
			{
				if (ActivityState.States.Count == 0)
					return;
				
				ActivityState newState = null;
				var index1 = -1;
				var i = 0; 
				// The first matching entry wins, so a type saved twice continues from its earlier
				// position.
				for (; i < ActivityState.States.Count; ++i)
				{
					var act = ActivityState.States[i];
					if (act.ActivityType == this.GetType().FullName)
					{
						index1 = i;
						break;
					}			
				}		

				if (index1 == -1 || index1 == ActivityState.States.Count-1)
					return;

				newState = ActivityState.States[index1 + 1];

				Intent newactivity = new Intent(this, System.Type.GetType(newState.ActivityType));
				foreach (var st in newState.State.Keys)
				{
					newactivity.PutExtra(st, newState.State[st]);
				}

				StartActivity(newactivity);			
			}
			catch (Exception ex)
			{
				Logger.CreateLog(ex);
			}

		}

		protected bool IsActivityOnTop()
		{
			return ActivityState.GetLastActivity() == this.GetType().FullName;
		}

		/// <summary>
		/// The handler is attached only on the first call in the process, and later calls just set
		/// reportError again. When App Center raises SendingErrorReport, the states are trimmed
		/// back to NewMainActivity, and the log and the data are then sent in the background behind
		/// a dialog.
		/// </summary>
		protected void SendingErrorReport()
		{			
			if (reportError == false)
			{
				// The lambda captures the activity that made the first call, and that activity
				// shows the dialog for every later report.
				Crashes.SendingErrorReport += (sender, e) => {
					var pd = ProgressDialog.Show(this, "", "Loading", true);	
					ThreadPool.QueueUserWorkItem (state => 
						{									
							try
							{
								Type type = typeof(NewMainActivity);
								ActivityState.RemoveStatesUntilGetType(type.FullName);

								DataAccessEx.SendLog(this, "WAREHOUSE CRASHED APP "); 
								DataAccessEx.SendData(this, "WAREHOUSE CRASHED APP DATA "); 
							}
							catch (Exception ex)
							{
								Logger.CreateLog(ex);
							}
							finally 
							{
								RunOnUiThread(()=> 
									{ 
										pd.Hide(); 
									}
								);
							}
						}
					);

				};

			}
			reportError = true;
		}

		public void SendLogFile(string subject = "")
		{			
			var pd = ProgressDialog.Show(this, "", "Loading", true);			
			// Sending runs off the UI thread. The finally block makes sure the dialog is hidden on
			// the UI thread whether or not SendLog throws.
			ThreadPool.QueueUserWorkItem (state => 
				{

					try
					{
						DataAccessEx.SendLog(this, subject);										
					}
					catch (Exception ex)
					{
						Logger.CreateLog(ex);
					}
					finally 
					{
						RunOnUiThread(()=> 
							{ 
								pd.Hide(); 
							}
						);
					}

				}
			);
		}

		/// <summary>
		/// Follows the same pattern as SendLogFile, but uploads data through DataAccessEx.SendData.
		/// </summary>
		public void ExportFile(string subject = "")
		{			
			var pd = ProgressDialog.Show(this, "", "Loading", true);			
			ThreadPool.QueueUserWorkItem (state => 
				{

					try
					{
						DataAccessEx.SendData(this, subject);										
					}
					catch (Exception ex)
					{
						Logger.CreateLog(ex);
					}
					finally 
					{
						RunOnUiThread(()=> 
							{ 
								pd.Hide(); 
							}
						);
					}

				}
			);
		}

		public virtual void RecordACAEvent(string eventName)
		{
			Logger.CreateLog(eventName);
			// Prefixing the activity's full type name lets the same event from different
			// subclasses be told apart in Analytics.
			Analytics.TrackEvent(this.GetType().ToString() + " " + eventName);
		}

		public override bool OnCreateOptionsMenu(Android.Views.IMenu menu)
		{
			MenuInflater.Inflate (Resource.Menu.fragment_options, menu);			
			return true;
		}
		
		public override bool OnOptionsItemSelected (IMenuItem item)
		{			
			if (item.ItemId == Android.Resource.Id.Home) 
			{								
				// The up arrow is turned into a synthetic Back key press, so a subclass's
				// OnKeyDown handling covers both.
				return OnKeyDown(Keycode.Back, new KeyEvent(KeyEventActions.Down, Keycode.Back));				
			}

			if (item.ItemId == Resource.Id.menu_bugreport) 
			{								
				SendLogFile();
				return true;
			}

			if (item.ItemId == Resource.Id.menu_exportdata) {
				ExportFile();
				return true;
			}

			if (item.ItemId == Resource.Id.menu_updatesettings) 
			{								
				UpdateSettings();
				return true;
			}

			if (item.ItemId == Resource.Id.menu_invalidate) {
				UpdateData();
				return true;
			}

			// Returning false for items not handled here lets other handlers process them.
			return false;
		}

		public void UpdateSettings()
		{
			var pd = ProgressDialog.Show(this, GetString(Resource.String.please_wait), GetString (Resource.String.loading), true);
			string responseMessage = null;
			ThreadPool.QueueUserWorkItem(state =>
			{
				try
				{
					DataAccess.UpdateSettings();
				}
				catch (Exception ex)
				{
					RunOnUiThread(() => { pd.Hide(); });
					Logger.CreateLog(ex);
					// The message is kept in responseMessage and shown in the finally block, after
					// one substring in the exception text has been replaced.
					responseMessage = GetString(Resource.String.error) + System.Environment.NewLine + ex.Message.Replace("(555)-010-0100", "(555)-010-0199");
				}
				finally
				{
					RunOnUiThread(() => 
					{ 
						// responseMessage is still null when UpdateSettings succeeded, so then
						// only the dialog is hidden.
						if (!string.IsNullOrEmpty(responseMessage))
							this.DisplayDialog(GetString(Resource.String.error), responseMessage);
						
						RunOnUiThread(() => { pd.Hide(); });
					});

				}
			});
		}

		public void DisplayDialog(string title, string message)
		{
			ActivityExtensionMethods.DisplayDialog(this, title, message);
		}

		/// <summary>
		/// Trims ActivityState back to LoginActivity. ClearTop finishes any activities above an
		/// existing LoginActivity in the task.
		/// </summary>
		protected void LogOut()
		{   
			Type type = typeof(LoginActivity);
			Intent intent = new Intent(this, type);
			ActivityState.RemoveStatesUntilGetType(type.FullName);
			intent.AddFlags(ActivityFlags.ClearTop);
			StartActivity(intent);
		}

		/// <summary>
		/// Unlike LogOut, this empties the whole saved state list and calls ClearData with an empty
		/// list before going to login.
		/// </summary>
		protected void ForcedLogOut()
		{   
			DataAccessEx.ClearData(new List<object>());
			ActivityState.States.Clear();
			Type type = typeof(LoginActivity);
			Intent intent = new Intent(this, type);			

			intent.AddFlags(ActivityFlags.ClearTop);

			StartActivity(intent);
		}

		protected void GotoMainActivity()
		{
			Type type = typeof(NewMainActivity);
			Intent intent = new Intent(this, type);
			ActivityState.RemoveStatesUntilGetType(type.FullName);
			intent.AddFlags(ActivityFlags.ClearTop);
			StartActivity(intent);
		}

		public void SetupPrinter()
		{		
			var list = PrinterProvider.AvailablePrinters();

			// With no printers, a message is shown. With exactly one, it is chosen without asking.
			// With more than one, the user picks from a list.
			switch (list.Count)
			{
				case 0:
					this.DisplayDialog(GetString(Resource.String.printers) , "There is no paired device");
					break;
				case 1:
					PrinterProvider.PrinterAddress = list[0].Address;
					ConfigurePrinter();
					break;
				default:
					SelectPrinter(list, true);
					break;
			}

		}

		private void SelectPrinter(IList<PrinterDescription> printers, bool preOrder)
		{			
			var alert = new Android.App.AlertDialog.Builder(this);
			alert.SetTitle(GetString(Resource.String.select_printer));
		
			// e.Which indexes printers directly because the names array is built from the same
			// list in the same order.
			alert.SetItems(printers.Select(x=>x.Name).ToArray(), (sender, e)=> {

					var pritner = printers[e.Which];

					PrinterProvider.PrinterAddress = pritner.Address;

					ConfigurePrinter();
			});

			// The empty handler just closes the dialog and leaves PrinterAddress unchanged. Since
			// SetCancelable(false) is set, only this button or a selection can close the dialog.
			alert.SetNegativeButton(GetString(Resource.String.cancel), (sender1, e1) =>
				{
				}
			);

			alert.SetCancelable(false);

			var dialog = alert.Create();

			dialog.Show();
		}

		private void ConfigurePrinter()
		{			
			var pd = ProgressDialog.Show(this, GetString(Resource.String.please_wait), GetString (Resource.String.loading), true);	
			ThreadPool.QueueUserWorkItem (state => 
			{	
				// Connecting to the printer runs on a pool thread, and the result is then reported
				// as an error or a success dialog on the UI thread.
				var printer = PrinterProvider.CurrentPrinter();
				bool printerConfigured = printer.ConfigurePrinter();

				RunOnUiThread(() => 
					{		
						if (!printerConfigured)
						{
							pd.Dismiss();
							this.DisplayDialog(GetString(Resource.String.error), GetString(Resource.String.cannot_connect));		
						}
						else
						{
							pd.Dismiss();
							this.DisplayDialog(GetString(Resource.String.information), GetString(Resource.String.success_op));		
						}
					});
				});
		}
		
		protected override void OnDestroy()
		{
			base.OnDestroy();

			GC.Collect();
		}

		protected void UpdateData()
		{
			Android.App.AlertDialog.Builder builder = new AlertDialog.Builder(this);
			builder.SetTitle("Update Data");
			var inflater = LayoutInflater.From(this);
			var view = inflater.Inflate(Resource.Layout.updatedata, null);
			var all = view.FindViewById<CheckBox>(Resource.Id.checkBoxAllProducts);
			var categories = view.FindViewById<CheckBox>(Resource.Id.checkBoxCategories);
			var uoms = view.FindViewById<CheckBox>(Resource.Id.checkBoxUOMs);
			var products = view.FindViewById<CheckBox>(Resource.Id.checkBoxProducts);
			var inventorySites = view.FindViewById<CheckBox>(Resource.Id.checkBoxInvSites);
			var labelsFormat = view.FindViewById<CheckBox>(Resource.Id.checkBoxLabelFormats);
			var reasons = view.FindViewById<CheckBox>(Resource.Id.checkBoxReasons);
			var totes = view.FindViewById<CheckBox>(Resource.Id.checkBoxTote);
			var trucks = view.FindViewById<CheckBox>(Resource.Id.checkBoxTruck);

			// Checking or unchecking All copies its state to every box, but changing a single box
			// later does not change All.
			all.CheckedChange += (a, b) =>
			{
				categories.Checked = uoms.Checked = products.Checked =  inventorySites.Checked = labelsFormat.Checked = reasons.Checked = totes.Checked = trucks.Checked = all.Checked;
			};

			builder.SetView(view);

			builder.SetPositiveButton("Update", (sender1, e1) =>
			{				
				// Example: with Categories and Totes checked, flag = 1|0x80 = 0x81, sent as int
				// 129. With nothing checked, the dialog closes and no update starts.
				UpdateDataEnum flag = UpdateDataEnum.None;

				if (categories.Checked)
					flag |= UpdateDataEnum.Categories;

				if (uoms.Checked)
					flag |= UpdateDataEnum.UnitOfMeasures;

				if (products.Checked)
					flag |= UpdateDataEnum.Products;

				if (inventorySites.Checked)
					flag |= UpdateDataEnum.InventorySites;

				if (labelsFormat.Checked)
					flag |= UpdateDataEnum.LabelFormats;

				if (reasons.Checked) 
					flag |= UpdateDataEnum.Reasons;

				if (totes.Checked) 
					flag |= UpdateDataEnum.Totes;

				// The truck box sets ShipVia. This dialog never sets ProductsImg, Vendors,
				// Parameters or QR.
				if (trucks.Checked)
					flag |= UpdateDataEnum.ShipVia;

				if (flag == UpdateDataEnum.None)
					return;

				Type type = typeof (LoadingForMain);
				Intent intent = new Intent(this, type);
				intent.PutExtra("DataToUpdate", (int)flag);
				intent.AddFlags(ActivityFlags.ClearTop);
				StartActivity(intent);
			});

			builder.SetNegativeButton(GetString(Resource.String.cancel), (sender1, e1) =>
			{
				// cancel
			}
			);

			builder.SetCancelable(false);
			var dialog = builder.Create();
			dialog.Show();
			// The window is created only by Create, so the soft input mode is applied to the
			// dialog that was just shown.
			dialog.Window.SetSoftInputMode(Android.Views.SoftInput.StateAlwaysVisible);
		}
	}
}
