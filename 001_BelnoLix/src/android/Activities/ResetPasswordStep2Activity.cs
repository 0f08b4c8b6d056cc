/*
 * Runs the second step of a password reset: the user types a four-character code into four
 * separate fields. Typing into fields 1 to 3 calls the next layout's click handler, which reveals
 * and focuses the next field, but only if the field before it is visible. Verify joins the fields,
 * checks the length, confirms the code on a pool thread and then opens step 3 with the username.
 * Resend requests a new code for the same username and updates the shown email. Server errors are
 * handled as in step 1.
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
using Android.Text;

namespace BelnoLix
{
    [Activity(Label = "@string/loginLabel", MainLauncher = false, LaunchMode = Android.Content.PM.LaunchMode.SingleInstance, ConfigurationChanges = Android.Content.PM.ConfigChanges.Keyboard | Android.Content.PM.ConfigChanges.KeyboardHidden | Android.Content.PM.ConfigChanges.ScreenSize, ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait, Exported = true)]
    [IntentFilter(new[] { "elmetro.ResetPassword2" }, Categories = new[] { Intent.CategoryDefault })]
    public class ResetPasswordStep2Activity : ElmetroActivityEx
    {
        TextView textInfo;
        ImageView backImg;
        Button verifyButton;
        TextView resendCode;

        // Set from the Username extra sent by step 1 and used by both verify and resend.
        string username;

        // Set from the Email extra, and replaced by the address returned when a code is resent.
        string email;

        LinearLayout code1Layout;
        EditText code1;

        LinearLayout code2Layout;
        EditText code2;

        LinearLayout code3Layout;
        EditText code3;

        LinearLayout code4Layout;
        EditText code4;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            RequestWindowFeature(WindowFeatures.NoTitle);
            Window.SetFlags(WindowManagerFlags.Fullscreen, WindowManagerFlags.Fullscreen);

            base.OnCreate(savedInstanceState);

            InitializeActivity();

            username = Intent.GetStringExtra("Username");
            email = Intent.GetStringExtra("Email");

            textInfo.Text = "Please enter the 4 digit code sent to\n" + email;
        }

        void InitializeActivity()
        {
            SetContentView(Resource.Layout.ResetPasswordStep2);

            RequestedOrientation = Android.Content.PM.ScreenOrientation.Portrait;

            textInfo = FindViewById<TextView>(Resource.Id.textInfo);
            backImg = FindViewById<ImageView>(Resource.Id.backImg);

            code1Layout = FindViewById<LinearLayout>(Resource.Id.code1Layout);
            code2Layout = FindViewById<LinearLayout>(Resource.Id.code2Layout);
            code3Layout = FindViewById<LinearLayout>(Resource.Id.code3Layout);
            code4Layout = FindViewById<LinearLayout>(Resource.Id.code4Layout);

            code1 = FindViewById<EditText>(Resource.Id.code1);
            code2 = FindViewById<EditText>(Resource.Id.code2);
            code3 = FindViewById<EditText>(Resource.Id.code3);
            code4 = FindViewById<EditText>(Resource.Id.code4);

            verifyButton = FindViewById<Button>(Resource.Id.verifyButton);
            resendCode = FindViewById<TextView>(Resource.Id.resendCode);

            backImg.Click += BackImg_Click;
            resendCode.Click += ResendCode_Click;
            verifyButton.Click += VerifyButton_Click;

            code1Layout.Click += Code1Layout_Click;
            code2Layout.Click += Code2Layout_Click;
            code3Layout.Click += Code3Layout_Click;
            code4Layout.Click += Code4Layout_Click;

            // Field 4 has no handler because nothing follows it; the user presses Verify.
            code1.TextChanged += Code1_TextChanged;
            code2.TextChanged += Code2_TextChanged;
            code3.TextChanged += Code3_TextChanged;
        }

        // Any non-empty text in field 3 moves the user on to field 4 through its layout handler.
        void Code3_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (!string.IsNullOrEmpty(code3.Text))
            {
                Code4Layout_Click(code4Layout, null);
            }
        }

        void Code2_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (!string.IsNullOrEmpty(code2.Text))
            {
                Code3Layout_Click(code3Layout, null);
            }
        }

        void Code1_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (!string.IsNullOrEmpty(code1.Text))
            {
                Code2Layout_Click(code2Layout, null);
            }
        }

        // Field 4 is revealed only once field 3 is visible, so the fields open strictly in order.
        void Code4Layout_Click(object sender, EventArgs e)
        {
            if (code3.Visibility == ViewStates.Invisible)
                return;

            if (code4.Visibility == ViewStates.Invisible)
            {
                code4.Visibility = ViewStates.Visible;
                code4.RequestFocus();
            }
        }

        // Same rule as for field 4: field 3 opens only after field 2 is visible.
        void Code3Layout_Click(object sender, EventArgs e)
        {
            if (code2.Visibility == ViewStates.Invisible)
                return;

            if (code3.Visibility == ViewStates.Invisible)
            {
                code3.Visibility = ViewStates.Visible;
                code3.RequestFocus();
            }
        }

        void Code2Layout_Click(object sender, EventArgs e)
        {
            if (code1.Visibility == ViewStates.Invisible)
                return;

            if (code2.Visibility == ViewStates.Invisible)
            {
                code2.Visibility = ViewStates.Visible;
                code2.RequestFocus();
            }
        }

        // Field 1 has no predecessor, so tapping its layout always reveals it if it is hidden.
        void Code1Layout_Click(object sender, EventArgs e)
        {
            if (code1.Visibility == ViewStates.Invisible)
            {
                code1.Visibility = ViewStates.Visible;
                code1.RequestFocus();
            }
        }

        void VerifyButton_Click(object sender, EventArgs e)
        {
            // Only the total length is checked, not each field. For example, "1", "2", "" and "4"
            // join to "124", which has length 3 and is rejected.
            string code = code1.Text + code2.Text + code3.Text + code4.Text;
            if (string.IsNullOrEmpty(code) || code.Length != 4)
            {
                this.DisplayDialog(GetString(Resource.String.message), "Invalid code");
                return;
            }
			
            var prog = ProgressDialog.Show(this, GetString(Resource.String.please_wait), GetString(Resource.String.wait_authentication), true);

            ThreadPool.QueueUserWorkItem((object state) =>
            {
                try
                {
                    // No return value is used; success is simply the absence of an exception.
                    DataAccessEx.ConfirmVerificationCode(username, code);
                }
                catch (Exception ee)
                {
                    Logger.CreateLog(ee);
                    RunOnUiThread(() =>
                    {
                        prog.Dismiss();
                        if (ee is AuthorizationException)
                        {
                            this.DisplayDialog(GetString(Resource.String.login_failed), GetString(Resource.String.login_failed_msg2));
                            return;
                        }

                        this.DisplayDialog(GetString(Resource.String.login_failed), ee.Message);

                    });

                    // Stops the worker so step 3 is opened only after a confirmed code.
                    return;
                }

				RunOnUiThread(() =>
				{
					prog.Dismiss();

					Intent newActivity = new Intent(this, typeof(ResetPasswordStep3Activit));
					newActivity.PutExtra("Username", username);
					StartActivity(newActivity);
				});
            });
        }

        // Requests a new code for the same username. The returned address is stored in email on
        // the worker thread, and the info text is rewritten on the UI thread.
        void ResendCode_Click(object sender, EventArgs e)
        {
            var prog = ProgressDialog.Show(this, GetString(Resource.String.please_wait), GetString(Resource.String.wait_authentication), true);

            ThreadPool.QueueUserWorkItem((object state) =>
            {
                try
                {
                    email = DataAccessEx.RequestVerificationCode(username);
                }
                catch (Exception ee)
                {
                    Logger.CreateLog(ee);
                    RunOnUiThread(() =>
                    {
                        prog.Dismiss();
                        if (ee is AuthorizationException)
                        {
                            this.DisplayDialog(GetString(Resource.String.login_failed), GetString(Resource.String.login_failed_msg2));
                            return;
                        }

                        this.DisplayDialog(GetString(Resource.String.login_failed), ee.Message);

                    });

                    return;
                }

                RunOnUiThread(() =>
                {
                    prog.Dismiss();
                    textInfo.Text = "Please enter the 4 digit code sent to\n" + email;
                });
            });
        }

        // Closes only this step. The step 1 screen is not finished here.
        void BackImg_Click(object sender, EventArgs e)
        {
            Finish();
        }
    }
}
