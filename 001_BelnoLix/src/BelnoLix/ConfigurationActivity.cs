/*
 * Lets the user view and edit the gateway address and port held in Config, and start data
 * clearing, log sending and data export. OnCreate builds the view through InitializeActivity,
 * which finds the widgets and wires each click handler, then fills the fields from Config, showing
 * a short numeric code for known gateway hosts. Each button handler shows a progress dialog, runs
 * its DataAccessEx or Config work on a thread-pool thread, logs any exception and returns to the
 * UI thread to close the dialog. Saving turns a code back into a host when address mapping throws,
 * then stores the settings and closes the screen.
 */
using System;
using System.Threading;
using Android.App;
using Android.Content.Res;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using DrameTia;
using System.Collections.Generic;

namespace BelnoLix
{
	/// <summary>
	/// The listed configuration changes are handled without recreating the activity, so the field
	/// contents survive a locale or orientation change.
	/// </summary>
	[Activity(Label = "@string/configuration", MainLauncher = false, LaunchMode = LaunchMode.SingleTop, ConfigurationChanges = ConfigChanges.Locale | ConfigChanges.Orientation | ConfigChanges.ScreenSize, ScreenOrientation = ScreenOrientation.Portrait, Exported = true)]
	public class ConfigurationActivity : Activity
	{
		#region Fields

		ImageView backImg;

		EditText serverIdET;

		EditText companyIdET;

		Button saveBtn;

		TextView currentVersionTv;

		Button sendLogBtn;

		Button exportDataBtn;
		Button clearDataBtn;
		#endregion

		#region Methods
		/// <summary>
		/// On create
		/// </summary>
		/// <param name="savedInstanceState">Bundle.</param>
		protected override void OnCreate(Bundle savedInstanceState)
		{
			// The title feature has to be requested before the content view is set, which happens
			// later in InitializeActivity.
			base.RequestWindowFeature(WindowFeatures.NoTitle);  

			Window.SetFlags (WindowManagerFlags.Fullscreen, WindowManagerFlags.Fullscreen);

			base.OnCreate(savedInstanceState);

			InitializeActivity();

			currentVersionTv.Text = "Current App Version: " + Config.Version;
			serverIdET.Text = Config.IPAddressGateway;

			// Known hosts appear as codes 1 to 6, the reverse of the table in SaveBtn_Click's
			// catch block; for example, a gateway of demo.example shows as 2. Any other value is
			// shown as stored.
			if (Config.IPAddressGateway == "app.example")
			{
				serverIdET.Text = "1";
			}
			if (Config.IPAddressGateway == "demo.example")
			{
				serverIdET.Text = "2";
			}
			if (Config.IPAddressGateway == "server18.example")
			{
				serverIdET.Text = "3";
			}
			if (Config.IPAddressGateway == "server21.example")
			{
				serverIdET.Text = "4";
			}
			if (Config.IPAddressGateway == "server23.example")
			{
				serverIdET.Text = "5";
			}
			if (Config.IPAddressGateway == "regional.example")
			{
				serverIdET.Text = "6";
			}
			// The second field edits Config.Port as text.
			companyIdET.Text = Config.Port.ToString();

			Intent.Dispose();
		}

		void InitializeActivity()
		{
			SetContentView(Resource.Layout.configurationLayout);

			RequestedOrientation = ScreenOrientation.Portrait;

			backImg = FindViewById<ImageView>(Resource.Id.configurationLayout_imgBack);

			serverIdET = FindViewById<EditText>(Resource.Id.configurationLayout_etServerId);

			companyIdET = FindViewById<EditText>(Resource.Id.configurationLayout_etCompanyId);

			saveBtn = FindViewById<Button>(Resource.Id.configurationLayout_btnSave);

			currentVersionTv = FindViewById<TextView>(Resource.Id.configurationLayout_tvCurrentVersion);

			sendLogBtn = FindViewById<Button>(Resource.Id.configurationLayout_btnSendLog);

			exportDataBtn = FindViewById<Button>(Resource.Id.configurationLayout_btnExportData);
			clearDataBtn = FindViewById<Button>(Resource.Id.configurationLayout_btnClearData);

			backImg.Click += BackImg_Click;
			exportDataBtn.Click += ExportDataBtn_Click;
			sendLogBtn.Click += SendLogBtn_Click;
			saveBtn.Click += SaveBtn_Click;
			clearDataBtn.Click += ClearDataBtn_Click;
			// Focusing either field selects its whole text, so typing replaces the current value.
			serverIdET.SetSelectAllOnFocus(true);
			companyIdET.SetSelectAllOnFocus(true);
		}

		void ClearDataBtn_Click(object sender, EventArgs e)
		{
			// The indeterminate dialog covers the screen while the work runs. The finally block
			// dismisses it on the UI thread whether the clear succeeded or threw.
			var progress = ProgressDialog.Show(this, "", "Loading", true);

			ThreadPool.QueueUserWorkItem(state =>
			{
				try
				{
					DataAccessEx.ClearData(new List<object>());
				}
				catch (Exception exc)
				{
					Logger.CreateLog(exc);
				}
				finally
				{
					RunOnUiThread(() =>
					{
						progress.Dismiss();
					});
				}
			});
		}

		/// <summary>
		/// Backs the image click.
		/// </summary>
		/// <param name="sender">Sender.</param>
		/// <param name="e">EventArgs.</param>
		void BackImg_Click (object sender, EventArgs e)
		{
			Finish();
		}

		/// <summary>
		/// Saves the btn click.
		/// </summary>
		/// <param name="sender">Sender.</param>
		/// <param name="e">E.</param>
		void SaveBtn_Click(object sender, EventArgs e)
		{
			var progress = ProgressDialog.Show(this, "", "Loading", true);

			ThreadPool.QueueUserWorkItem(state =>
			{
				try
				{
					// The typed value is stored before mapping is tried. If GetMappedAddress
					// leaves the address empty, the typed text is put back.
					Config.IPAddressGateway = serverIdET.Text;

					try
					{
						DataAccessEx.GetMappedAddress();

						if (string.IsNullOrEmpty(Config.IPAddressGateway))
							Config.IPAddressGateway = serverIdET.Text;
					}
					catch
					{
						// A code becomes a host only when mapping throws: typing 3 stores
						// server18.example, and any other text is kept as typed.
						if (Config.IPAddressGateway == "1")
						{
							Config.IPAddressGateway = "app.example";
						}
						if (Config.IPAddressGateway == "2")
						{
							Config.IPAddressGateway = "demo.example";
						}
						if (Config.IPAddressGateway == "3")
						{
							Config.IPAddressGateway = "server18.example";
						}
						if (Config.IPAddressGateway == "4")
						{
							Config.IPAddressGateway = "server21.example";
						}
						if (Config.IPAddressGateway == "5")
						{
							Config.IPAddressGateway = "server23.example";
						}
						if (Config.IPAddressGateway == "6")
						{
							Config.IPAddressGateway = "regional.example";
						}
					}

					try
					{
						// A non-numeric port is ignored, so the previous Config.Port stays and the
						// save below still runs.
						Config.Port = Convert.ToInt32(companyIdET.Text);
					}
					catch
					{

					}

					// Persists both values. A failure here is logged, and the screen still closes
					// through the finally block.
					Config.SaveSettings();
				}
				catch (Exception exc)
				{
					Logger.CreateLog(exc);
				}
				finally
				{
					// Dismiss and Finish run on the UI thread even after an exception, so the
					// screen closes after every save attempt.
					RunOnUiThread(() =>
					{
						progress.Dismiss();

						Finish();
					});
				}
			});
		}
		/// <summary>
		/// Sends the log button click.
		/// </summary>
		/// <param name="sender">Sender.</param>
		/// <param name="e">E.</param>
		void SendLogBtn_Click(object sender, EventArgs e)
		{
			var progress = ProgressDialog.Show(this, "", "Loading", true);

			ThreadPool.QueueUserWorkItem(state =>
			{
				try
				{
					DataAccessEx.SendLog(this, "");
				}
				catch (Exception exc)
				{
					Logger.CreateLog(exc);
				}
				finally
				{
					RunOnUiThread(() =>
					{
						// The dialog is hidden but the screen stays open, unlike after a save.
						progress.Hide();
					});
				}
			});
		}

		/// <summary>
		/// Handles the Click event of the exportDataBtn control.
		/// </summary>
		/// <param name="sender">Sender.</param>
		/// <param name="e">EventArgs.</param>
		void ExportDataBtn_Click(object sender, EventArgs e)
		{
			var progress = ProgressDialog.Show(this, "", "Loading", true);

			ThreadPool.QueueUserWorkItem(state =>
			{
				try
				{
					// Follows the same pattern as SendLogBtn_Click, passing this activity and an
					// empty string.
					DataAccessEx.SendData(this, "");
				}
				catch (Exception exc)
				{
					Logger.CreateLog(exc);
				}
				finally
				{
					RunOnUiThread(() =>
					{
						progress.Hide();
					});
				}
			});
		}
		#endregion
	}
}
