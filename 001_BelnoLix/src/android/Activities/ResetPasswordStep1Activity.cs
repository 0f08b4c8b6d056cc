/*
 * Runs the first step of a password reset: the user enters a username, and Continue asks the
 * server for a verification code. RequestVerificationCode runs on a pool thread behind a progress
 * dialog and returns an email address. On success, step 2 is started with the username and that
 * email as extras. On failure the error is logged, and a dialog shows a fixed message for
 * AuthorizationException or the exception's own message for anything else.
 */
using System;
using System.Threading;

using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;

using BelnoLix;
using DrameTia;

namespace BelnoLix
{
    [Activity(Label = "@string/loginLabel", MainLauncher = false, LaunchMode = Android.Content.PM.LaunchMode.SingleInstance, ConfigurationChanges = Android.Content.PM.ConfigChanges.Keyboard | Android.Content.PM.ConfigChanges.KeyboardHidden | Android.Content.PM.ConfigChanges.ScreenSize, ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait, Exported = true)]
    [IntentFilter(new[] { "elmetro.ResetPassword1" }, Categories = new[] { Intent.CategoryDefault })]
    public class ResetPasswordStep1Activity : ElmetroActivityEx
    {
        ImageView backImg;
        LinearLayout usernameLayout;
        EditText usernameET;
        Button continueButton;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            // The title bar must be removed before base.OnCreate and SetContentView, because
            // Android rejects a window feature request once content has been added.
            RequestWindowFeature(WindowFeatures.NoTitle);
            Window.SetFlags(WindowManagerFlags.Fullscreen, WindowManagerFlags.Fullscreen);

            base.OnCreate(savedInstanceState);

            InitializeActivity();
        }



        void InitializeActivity()
        {
            SetContentView(Resource.Layout.ResetPasswordStep1);

            RequestedOrientation = Android.Content.PM.ScreenOrientation.Portrait;

            backImg = FindViewById<ImageView>(Resource.Id.backImg);
            usernameLayout = FindViewById<LinearLayout>(Resource.Id.usernameLayout);
            usernameET = FindViewById<EditText>(Resource.Id.usernameET);
            continueButton = FindViewById<Button>(Resource.Id.continueButton);

            backImg.Click += BackImg_Click;
            usernameLayout.Click += UsernameLayout_Click;
            continueButton.Click += ContinueButton_Click;
        }

        void BackImg_Click(object sender, EventArgs e)
        {
            Finish();
        }

        // Every UI change from the worker thread goes through RunOnUiThread, both on failure and
        // on success.
        void ContinueButton_Click(object sender, EventArgs e)
        {
            var prog = ProgressDialog.Show(this, GetString(Resource.String.please_wait), GetString(Resource.String.wait_authentication), true);

            ThreadPool.QueueUserWorkItem((object state) =>
            {
                string email = "";
                try
                {
                    email = DataAccessEx.RequestVerificationCode(usernameET.Text);
                }
                catch (Exception ee)
                {
                    Logger.CreateLog(ee);
                    RunOnUiThread(() =>
                    {
                        prog.Dismiss();
                        // Authorization failures show a fixed resource message rather than the
                        // server text.
                        if (ee is AuthorizationException)
                        {
                            this.DisplayDialog(GetString(Resource.String.login_failed), GetString(Resource.String.login_failed_msg2));
                            return;
                        }

                        this.DisplayDialog(GetString(Resource.String.login_failed), ee.Message);

                    });

                    // Stops the worker here so the success branch below does not also run and open
                    // step 2.
                    return;
                }

				RunOnUiThread(() =>
				{
					prog.Dismiss();

					Intent newActivity = new Intent(this, typeof(ResetPasswordStep2Activity));
					newActivity.PutExtra("Username", usernameET.Text);
					// This is the address returned by the server, which step 2 shows to the user.
					newActivity.PutExtra("Email", email);
					StartActivity(newActivity);
				});
            });
        }

        // Tapping the surrounding layout reveals the username field and focuses it, but only while
        // the field is still Invisible.
        void UsernameLayout_Click(object sender, EventArgs e)
        {
            if (usernameET.Visibility == ViewStates.Invisible)
            {
                usernameET.Visibility = ViewStates.Visible;
                usernameET.RequestFocus();
            }
        }
    }
}
