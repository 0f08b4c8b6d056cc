/*
 * Lets the user set a new password for the account named in the launching intent's "Username"
 * extra, then signs in again with it. As the user types in the new-password field,
 * ValidatePassword recolors the rule labels. While the confirm field differs from the new
 * password, the validation area is shown and the confirm field gets a red border. Save runs the
 * same check and the match test, then makes the server calls on a worker thread. It returns to the
 * UI thread to dismiss the progress dialog and either show the error or open LoadingForMain.
 */
using System;
using System.Reflection.Emit;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using DrameTia;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Java.Lang;
using System.Threading;
using System.Linq;
using Android.Graphics;
using Android.Text;

namespace BelnoLix
{
	[Activity(Label = "@string/loginLabel", MainLauncher = false, ConfigurationChanges = global::Android.Content.PM.ConfigChanges.Locale | global::Android.Content.PM.ConfigChanges.Orientation | global::Android.Content.PM.ConfigChanges.ScreenSize, LaunchMode = global::Android.Content.PM.LaunchMode.SingleTop, ScreenOrientation = ScreenOrientation.Portrait, Exported = false)]
	[IntentFilter(new[] { "elmetro.ResetPassword2" }, Categories = new string[] { "android.intent.category.DEFAULT" })]
	public class ResetPasswordStep3Activit : ElmetroActivityEx
	{
		LinearLayout newPasswordLayout;
		EditText newPasswordET;
		LinearLayout confirmPasswordLayout;
		EditText confirmPasswordET;

		LinearLayout validationLayout;
		TextView passwordLength;
		TextView threeRestrictions;
		TextView restrictionNumber;
		TextView restrictionUpper;
		TextView restrictionLower;
		TextView restrictionSpecialCharacter;

		// Only ASCII digits and letters count toward a class, so accented letters add to the
		// length but satisfy no rule. The order of these arrays has no effect because only
		// membership is tested.
		private char[] numbers = new char[] { '0', '1', '2', '3', '4', '5', '6', '7', '8', '9' };

		private char[] lowers = new char[] { 'q', 'a', 'z', 'w', 's', 'x', 'e', 'd', 'c', 'r', 'f', 'v', 't', 'g', 'b', 'y', 'h', 'n', 'u', 'j', 'm', 'i', 'k', 'o', 'l', 'p' };

		private char[] uppers = new char[] { 'Q', 'A', 'Z', 'W', 'S', 'X', 'E', 'D', 'C', 'R', 'F', 'V', 'T', 'G', 'B', 'Y', 'H', 'N', 'U', 'J', 'M', 'I', 'K', 'O', 'L', 'P' };

		// Only these eight symbols count as special; a '-' or '_' still adds to the length but
		// meets no class.
		private char[] specialCharacters = new char[] { '@', '!', '#', '$', '%', '&', '*', '.' };

		string username;

		Button saveButton;

		protected override void OnCreate(Bundle savedInstanceState)
		{
			// Window features must be requested before any content is set, so this call comes
			// ahead of base.OnCreate and the SetContentView in InitializeActivity.
			RequestWindowFeature(WindowFeatures.NoTitle);
			Window.SetFlags(WindowManagerFlags.Fullscreen, WindowManagerFlags.Fullscreen);
			base.OnCreate(savedInstanceState);

			// Null when the launching intent has no "Username" extra; the value is passed
			// unchanged to both the change-password call and the login call.
			username = Intent.GetStringExtra("Username");

			InitializeActivity();
		}

		void InitializeActivity()
		{
			SetContentView(Resource.Layout.ResetPasswordStep3ActivityLayout);
			RequestedOrientation = global::Android.Content.PM.ScreenOrientation.Portrait;
			newPasswordLayout = FindViewById<LinearLayout>(Resource.Id.newPasswordLayout);
			newPasswordET = FindViewById<EditText>(Resource.Id.newPasswordET);
			confirmPasswordLayout = FindViewById<LinearLayout>(Resource.Id.confirmPasswordLayout);
			confirmPasswordET = FindViewById<EditText>(Resource.Id.confirmPasswordET);

			validationLayout = FindViewById<LinearLayout>(Resource.Id.validationLayout);
			passwordLength = FindViewById<TextView>(Resource.Id.passwordLength);
			threeRestrictions = FindViewById<TextView>(Resource.Id.threeRestrictions);
			restrictionNumber = FindViewById<TextView>(Resource.Id.restrictionNumber);
			restrictionUpper = FindViewById<TextView>(Resource.Id.restrictionUpper);
			restrictionLower = FindViewById<TextView>(Resource.Id.restrictionLower);
			restrictionSpecialCharacter = FindViewById<TextView>(Resource.Id.restrictionSpecialCharacter);

			// Tapping a field's surrounding layout reveals and focuses its text box, but only when
			// that box is currently invisible.
			newPasswordLayout.Click += NewPasswordLayout_Click;
			newPasswordET.TextChanged += NewPasswordET_TextChanged;
			confirmPasswordLayout.Click += ConfirmPasswordLayout_Click;
			confirmPasswordET.TextChanged += ConfirmPasswordET_TextChanged;

			saveButton = FindViewById<Button>(Resource.Id.saveButton);
			saveButton.Click += SaveButton_Click;
		}

		void SaveButton_Click(object sender, EventArgs e)
		{
			// The same check that colors the labels decides here, and it recolors them too, so a
			// rejected save still shows which rules failed.
			if (!ValidatePassword())
			{
				DisplayDialog(GetString(Resource.String.reset_password), "This password do not meet the requirements.");
				return;
			}

			if (newPasswordET.Text != confirmPasswordET.Text)
			{
				DisplayDialog(GetString(Resource.String.reset_password), "Those passwords do not match.");
				return;
			}

			// Shown before the work is queued, and dismissed on the UI thread on both the success
			// path and the failure path.
			var dialog = ProgressDialog.Show(this, GetString(Resource.String.wait), GetString(Resource.String.logging_in), true);

			ThreadPool.QueueUserWorkItem(state =>
			{
				// The calls run in sequence and stop at the first exception. The password is
				// changed before the login that uses it. Settings, company info and device info
				// are fetched only after that login succeeds.
				try
				{
					// Update password
					DataAccessEx.ChangePassword(username, newPasswordET.Text);

					DataAccessEx.GetCommunicatorVersion();
					// Loging with the new password
					DataAccessEx.LogInUser(username, newPasswordET.Text);

					DataAccess.UpdateSettings();
					DataAccessEx.GetCompanyInfo();

					DataAccessEx.SendSalesmanDeviceInfo();
				}
				catch (System.Exception ee)
				{
					// Every failure is logged and keeps the user on this screen. An
					// AuthorizationException shows the wrong-credentials text, and any other
					// exception shows its own message.
					Logger.CreateLog(ee);
					RunOnUiThread(() =>
					{
						dialog.Dismiss();

						if (ee is AuthorizationException)
						{
							DisplayDialog(GetString(Resource.String.error), GetString(Resource.String.username_password_wrong));
							return;
						}

						DisplayDialog(GetString(Resource.String.error), ee.Message);
					});
					// Returns so that the success block below is not posted after a failure.
					return;
				}

				RunOnUiThread(() =>
				{
					dialog.Dismiss();

					// ClearTop removes any activities above an existing LoadingForMain in the
					// task, and this screen then finishes itself.
					var intent = new Intent(this, typeof(LoadingForMain));
					intent.AddFlags(ActivityFlags.ClearTop);
					StartActivity(intent);

					// Clears the static flag shared through ElmetroActivityEx; other activities'
					// OnResume, such as the returns list, skip their work while it is set.
					loguedOut = false;

					this.Finish();
				});
			});
		}

		void ConfirmPasswordET_TextChanged(object sender, global::Android.Text.TextChangedEventArgs e)
		{
			// Only this handler changes the validation area's visibility. Editing the new-password
			// field after confirming does not re-test the match until the confirm text changes
			// again.
			if (confirmPasswordET.Text != newPasswordET.Text)
			{
				validationLayout.Visibility = ViewStates.Visible;
				confirmPasswordLayout.SetBackgroundResource(Resource.Drawable.edit_text_red_layout);
			}
			else
			{
				validationLayout.Visibility = ViewStates.Gone;
				confirmPasswordLayout.SetBackgroundResource(Resource.Drawable.edit_text_layout);
			}
		}

		void ConfirmPasswordLayout_Click(object sender, EventArgs e)
		{
			if (confirmPasswordET.Visibility == ViewStates.Invisible)
			{
				confirmPasswordET.Visibility = ViewStates.Visible;
				confirmPasswordET.RequestFocus();
			}
		}

		void NewPasswordET_TextChanged(object sender, global::Android.Text.TextChangedEventArgs e)
		{
			// This will change checks info
			ValidatePassword();
		}

		void NewPasswordLayout_Click(object sender, EventArgs e)
		{
			if (newPasswordET.Visibility == ViewStates.Invisible)
			{
				newPasswordET.Visibility = ViewStates.Visible;
				newPasswordET.RequestFocus();
			}
		}

		// Returns true only when the text has at least 10 characters and at least three of the
		// four classes. Each label turns primary_color when its rule is met and label_color when
		// not. For example, "Abcdefghi1" has length 10 plus upper, lower and digit, so it passes.
		// "abcdefgh!1" passes with lower, special and digit. "abcdefghij" has only one class and
		// fails.
		bool ValidatePassword()
		{
			var newPassword = newPasswordET.Text;
			var valid = true;

			if (newPassword.Length < 10)
			{
				passwordLength.SetTextColor(Resources.GetColor(Resource.Color.label_color));
				valid = false;
			}
			else
				passwordLength.SetTextColor(Resources.GetColor(Resource.Color.primary_color));

			// Counts how many of the four classes appear; each class adds one no matter how many
			// of its characters occur.
			int counter = 0;

			if (!newPassword.Any(x => numbers.Contains(x)))
				restrictionNumber.SetTextColor(Resources.GetColor(Resource.Color.label_color));
			else
			{
				restrictionNumber.SetTextColor(Resources.GetColor(Resource.Color.primary_color));
				counter++;
			}

			if (!newPassword.Any(x => lowers.Contains(x)))
				restrictionLower.SetTextColor(Resources.GetColor(Resource.Color.label_color));
			else
			{
				restrictionLower.SetTextColor(Resources.GetColor(Resource.Color.primary_color));
				counter++;
			}

			if (!newPassword.Any(x => uppers.Contains(x)))
				restrictionUpper.SetTextColor(Resources.GetColor(Resource.Color.label_color));
			else
			{
				restrictionUpper.SetTextColor(Resources.GetColor(Resource.Color.primary_color));
				counter++;
			}

			if (!newPassword.Any(x => specialCharacters.Contains(x)))
				restrictionSpecialCharacter.SetTextColor(Resources.GetColor(Resource.Color.label_color));
			else
			{
				restrictionSpecialCharacter.SetTextColor(Resources.GetColor(Resource.Color.primary_color));
				counter++;
			}

			if (counter < 3)
			{
				threeRestrictions.SetTextColor(Resources.GetColor(Resource.Color.label_color));
				valid = false;
			}
			else
				threeRestrictions.SetTextColor(Resources.GetColor(Resource.Color.primary_color));

			return valid;
		}
	}
}
