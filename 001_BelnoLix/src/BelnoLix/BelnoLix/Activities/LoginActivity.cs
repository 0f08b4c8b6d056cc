/*
 * Login screen that pre-fills the username from saved settings, asks for storage or Bluetooth and
 * location permissions, and shows only one input field at a time when the user taps a field's
 * layout. Pressing login runs a fixed chain of server calls on a thread-pool thread. Each result
 * is then handed back to the UI thread, which closes the progress dialog and then shows an error,
 * moves to the second password-reset step, or continues to the loading screen. OnResume always
 * clears and hides the password, so it must be typed again after every return to this screen.
 */
using System;
using System.Threading;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;
using DrameTia;

namespace BelnoLix
{
	/// <summary>
	/// Single-task launch keeps one instance. It can also be started by the custom action in the
	/// intent filter. The listed configuration changes are handled without recreating the activity.
	/// </summary>
	[Activity (Label = "@string/loginLabel", MainLauncher = false, LaunchMode = LaunchMode.SingleTask, Exported = true, ScreenOrientation=ScreenOrientation.Portrait, ConfigurationChanges=Android.Content.PM.ConfigChanges.KeyboardHidden|Android.Content.PM.ConfigChanges.Orientation|Android.Content.PM.ConfigChanges.ScreenSize)]
	[IntentFilter (new[]{"elmetro.NewLogin"}, Categories=new[]{"android.intent.category.DEFAULT"})]   
	public class LoginActivity : ElmetroActivityEx
	{
		private readonly string[] PERMISSIONS_STORAGE = {
			Android.Manifest.Permission.ReadExternalStorage,
			Android.Manifest.Permission.WriteExternalStorage,
            Android.Manifest.Permission.BluetoothScan,
            Android.Manifest.Permission.BluetoothConnect,
            Android.Manifest.Permission.BluetoothPrivileged
        };

        private static String[] PERMISSIONS_LOCATION = {
            Android.Manifest.Permission.AccessFineLocation,
            Android.Manifest.Permission.AccessCoarseLocation,
            Android.Manifest.Permission.AccessLocationExtraCommands,
            Android.Manifest.Permission.BluetoothScan,
            Android.Manifest.Permission.BluetoothConnect,
            Android.Manifest.Permission.BluetoothPrivileged
        };

		// These view fields are filled by InitializeActivity, which OnCreate calls before any of
		// them is used.
		LinearLayout usernameLayout;
		EditText usernameET;
		LinearLayout passwordLayout;
		EditText passwordET;
		Button loginBtn;
		TextView configurationTv;
		ImageView backImg;
		TextView resetPassword;
		bool changeUser = false;

		protected override void OnCreate (Bundle savedInstanceState)
		{
			RequestWindowFeature(WindowFeatures.NoTitle);
			Window.SetFlags (WindowManagerFlags.Fullscreen, WindowManagerFlags.Fullscreen);   
			
			base.OnCreate (savedInstanceState);			
			
			InitializeActivity();

			// If the extra is missing, the default of 0 applies, so the back image stays invisible
			// and the user cannot leave this screen through it.
			changeUser = Intent.GetIntExtra("changeUser", 0) > 0;

			backImg.Visibility = changeUser ? ViewStates.Visible : ViewStates.Invisible;
			
			// When both conditions hold, the block at 86 runs later and replaces this text with
			// Config.Username. The password made visible here is hidden again by OnResume, which
			// runs after OnCreate.
			if (Config.SalesmanId != 0 && !string.IsNullOrEmpty(Config.UserPassword))
			{
				usernameET.Visibility = ViewStates.Visible;
				usernameET.Text = Config.SalesmanName;
				passwordET.Visibility = ViewStates.Visible;
				passwordET.RequestFocus();
			}

			try
			{
				Android.Content.PM.Permission permission = CheckSelfPermission(Android.Manifest.Permission.WriteExternalStorage);
                Android.Content.PM.Permission permission1 = CheckSelfPermission(Android.Manifest.Permission.BluetoothScan);
                // Only one request is made per creation. The storage set is requested first, and
                // the location set only if write-storage is already granted but Bluetooth scan is
                // not. Both requests use code 1.
                if (permission != Android.Content.PM.Permission.Granted)
				{
					RequestPermissions(PERMISSIONS_STORAGE, 1);
				}
				else if(permission1 != Android.Content.PM.Permission.Granted)
				{
					RequestPermissions(PERMISSIONS_LOCATION, 1);
				}
			}
			catch (Exception ex)
			{
				Logger.CreateLog(ex);
			}
			

			if (Config.SalesmanId != 0)
			{
				usernameET.Text = Config.Username;
				usernameET.Visibility = ViewStates.Visible;
			}

			Intent.Dispose();
		}

		private void InitializeActivity()
		{
			SetContentView (Resource.Layout.LoginLayout);

			RequestedOrientation = ScreenOrientation.Portrait;

			backImg = FindViewById<ImageView>(Resource.Id.backImg);
			usernameLayout = FindViewById<LinearLayout>(Resource.Id.usernameLayout);
			passwordLayout = FindViewById<LinearLayout>(Resource.Id.passwordLayout);
			usernameET = FindViewById<EditText> (Resource.Id.usernameET);
			passwordET = FindViewById<EditText> (Resource.Id.passwordET);
			loginBtn = FindViewById<Button> (Resource.Id.loginBtn);
			configurationTv = FindViewById<TextView> (Resource.Id.configurationTv);

			usernameLayout.Click += UsernameLayout_Click;
			passwordLayout.Click += PasswordLayout_Click;
			loginBtn.Click += LoginBtn_Click;
			configurationTv.Click += ConfigurationTv_Click;
			backImg.Click += BackImg_Click;

			resetPassword = FindViewById<TextView>(Resource.Id.resetPassword);
			resetPassword.Click += ResetPassword_Click;
		}

		protected override void OnResume()
		{
			base.OnResume ();

			try
			{
				// Registers a state entry for this activity type only if none exists yet, so
				// resuming again does not add duplicates.
				ActivityState activityState = ActivityState.GetState(GetType().FullName);

				if (activityState == null) 
				{
					activityState = new ActivityState();
					activityState.ActivityType = GetType().FullName;
					ActivityState.AddState(activityState,0);
				}

			}
			catch (Exception ex)
			{
				Logger.CreateLog(ex);
			}

			// Forces the user to re-enter the password each time the screen comes back to the
			// foreground.
			passwordET.Text = "";
			passwordET.Visibility = ViewStates.Invisible;
		}

		void ResetPassword_Click (object sender, EventArgs args)
		{
			Intent intent = new Intent (this, typeof(ResetPasswordStep1Activity));
			StartActivity (intent);
		}

		void BackImg_Click (object sender, EventArgs e)
		{
			Finish ();
		}

		void ConfigurationTv_Click (object sender, EventArgs e)
		{			
			StartActivity (new Intent (this, typeof(ConfigurationActivity)));
		}

		void LoginBtn_Click (object sender, EventArgs e)
		{

			// Uses the username field's window token. Both fields share one window, so the
			// keyboard is hidden whichever field has focus.
			HideKeyBoard (null, null);

			// Reads the text on the UI thread before queuing the work, so the background code
			// works only with these captured strings.
			string login = usernameET.Text;
			string passw = passwordET.Text;

			ProgressDialog progress = ProgressDialog.Show (this, GetString(Resource.String.PleaseWait), GetString(Resource.String.loggingin), true);

			ThreadPool.QueueUserWorkItem (o => {

				try
				{
					// The calls run in this order. The first exception skips the remaining calls
					// and the success path.
					DataAccessEx.GetCommunicatorVersion();
					DataAccessEx.LogInUser (login, passw);
					DataAccess.UpdateSettings();
					DataAccessEx.GetCompanyInfo();
					DataAccessEx.SendSalesmanDeviceInfo();
				}
				catch (WarehouseException wex)
				{
					// A password-reset response requests a verification code for the typed
					// username. The returned email and the username go to the second reset step as
					// extras.
					if (wex.Type == WarehouseExceptionType.UserPasswordReset)
					{
						string email;
						try
						{
							email = DataAccessEx.RequestVerificationCode(login);
						}
						catch (Exception rex)
						{
							Logger.CreateLog(rex);
							RunOnUiThread(() =>
							{
								progress.Dismiss();
								this.DisplayDialog(GetString(Resource.String.error), rex.Message);
							});
							return;
						}
						RunOnUiThread(() =>
						{
							progress.Dismiss();

							Intent intent = new Intent(this, typeof(ResetPasswordStep2Activity));
							intent.PutExtra("Username", login);
							intent.PutExtra("Email", email);
							StartActivity(intent);
						});
					}
					else
					{
						Logger.CreateLog(wex);
						RunOnUiThread(() =>
						{
							progress.Dismiss();
							this.DisplayDialog(GetString(Resource.String.error), wex.Message);
						});
					}

					return;
				}
				catch (Exception ee)
				{
					Logger.CreateLog (ee);

					RunOnUiThread (() => {

                        progress.Dismiss();
						// Bad credentials show a localized message instead of the exception text.
						// Every other error shows its own message.
						if (ee is AuthorizationException)
						{
							this.DisplayDialog(GetString(Resource.String.error), GetString(Resource.String.invalidCredentials));
						}
						else
                            this.DisplayDialog(GetString(Resource.String.error), ee.Message);
					});

					return;
				}
                
                // This path is reached only when all five calls succeed. Every path dismisses the
                // progress dialog on the UI thread.
                RunOnUiThread(() =>
                {
                    progress.Dismiss();

                    // If this check returns false, the refusal dialog is shown and sign-in stops.
                    var comVer = DataAccessEx.CheckCommunicatorVersion("100.0.0.0");

                    if (!comVer)
                    {
                        this.DisplayDialog(GetString(Resource.String.cannotConnect), "You are not allowed to use this application. Please install the BelnoLix app or call ElmeTro to get a quote.");
                    }
                    else
                    {
                        ContinueSignIn();
                    }
                });

                
            });
		}

		// Starts the loading screen without finishing this activity, and clears the inherited
		// logged-out flag.
		void ContinueSignIn()
		{
			Intent intent = new Intent (this, typeof(LoadingForMain));
			StartActivity (intent);

			loguedOut = false;
		}

		protected void HideKeyBoard (object o, EventArgs args)
		{
			InputMethodManager imm = (InputMethodManager)GetSystemService(Context.InputMethodService);
			imm.HideSoftInputFromWindow(usernameET.WindowToken, 0);
		}

		// Reveals the password field only while it is hidden. It hides an empty username field, so
		// at most one empty field is visible. For example, with the username blank, tapping here
		// shows the password field and hides the username field.
		void PasswordLayout_Click (object sender, EventArgs e)
		{
			if (passwordET.Visibility == ViewStates.Invisible) 
			{
				passwordET.Visibility = ViewStates.Visible;
				passwordET.RequestFocus ();

				if (usernameET.Visibility == ViewStates.Visible && string.IsNullOrEmpty (usernameET.Text))
					usernameET.Visibility = ViewStates.Invisible;
			}				
		}

		// Mirrors PasswordLayout_Click. It shows the username field and hides the password field
		// if that field is visible and still empty.
		void UsernameLayout_Click (object sender, EventArgs e)
		{
			if (usernameET.Visibility== ViewStates.Invisible) 
			{
				usernameET.Visibility = ViewStates.Visible;
				usernameET.RequestFocus ();

				if (passwordET.Visibility == ViewStates.Visible && string.IsNullOrEmpty (passwordET.Text))
					passwordET.Visibility = ViewStates.Invisible;
			}				
		}
	}
}
