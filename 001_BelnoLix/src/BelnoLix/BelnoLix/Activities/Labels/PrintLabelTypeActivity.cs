/*
 * Offers a choice between printing an item label and a location label, and each tap starts its own
 * activity. On resume it registers an ActivityState for its own type if none exists yet, then
 * calls LoadNextActivity. Back clears the stack down to NewMainActivity.
 */
using System;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using DrameTia;

namespace BelnoLix
{
	[Activity (Label = "Print Label", MainLauncher = false, LaunchMode = LaunchMode.SingleTask, Exported = true, ScreenOrientation=ScreenOrientation.Portrait, ConfigurationChanges=Android.Content.PM.ConfigChanges.KeyboardHidden|Android.Content.PM.ConfigChanges.Orientation|Android.Content.PM.ConfigChanges.ScreenSize)]
	[IntentFilter (new[]{"elmetro.PrintLabel"}, Categories=new[]{"android.intent.category.DEFAULT"})]   
	public class PrintLabelTypeActivity : ElmetroActivityEx
	{

		LinearLayout itemLabel, locationLabel, returnByCustomerLayout, returnByPackLayout;
		Button continueButton;

		protected override void OnCreate (Bundle savedInstanceState)
		{
			base.OnCreate (savedInstanceState);

			InitializeActivity();

		}

		private void InitializeActivity()
		{
			SetContentView (Resource.Layout.PrintLabelTypeLayout);

			RequestedOrientation = ScreenOrientation.Portrait;

			itemLabel = FindViewById<LinearLayout>(Resource.Id.itemLabel);
			locationLabel = FindViewById<LinearLayout>(Resource.Id.locationLabel);

			continueButton = FindViewById<Button>(Resource.Id.continueBtn);
			itemLabel.Click += ItemLabel_Click;
			locationLabel.Click += LocationLabel_Click;

			// The choice is made by tapping a layout, so the continue button is hidden on this
			// screen.
			continueButton.Visibility = ViewStates.Gone;
		}

		protected override void OnResume ()
		{
			base.OnResume ();

			// After logout, nothing is registered and LoadNextActivity is not reached.
			if (ElmetroActivityEx.loguedOut)
				return;

			try
			{
				// State is keyed by the full type name, so this adds at most one entry per
				// activity type. A failed lookup or add is only logged, and LoadNextActivity still
				// runs.
				ActivityState activityState = ActivityState.GetState(GetType().FullName);

				if (activityState == null)
				{
					activityState = new ActivityState();
					activityState.ActivityType = GetType().FullName;
					ActivityState.AddState(activityState);
				}
			}
			catch (Exception ex)
			{
				Logger.CreateLog (ex);
			}

			LoadNextActivity ();
		}

		private void LocationLabel_Click (object sender, EventArgs e)
		{
			StartActivity (new Intent (this, typeof(PrintLocationLabelActivity)));
		}

		private void ItemLabel_Click (object sender, EventArgs e)
		{
			StartActivity(new Intent(this, typeof(StartPrintLabelActivity)));
		}

		public override bool OnKeyDown (Android.Views.Keycode keyCode, Android.Views.KeyEvent e)
		{
			if (keyCode == Android.Views.Keycode.Back)
			{
				GoBack();
			}

			// Every key returns true, not only Back, so no key event reaches the base handler.
			return true;
		}

		private void GoBack()
		{
			Type type = typeof(NewMainActivity);

			Intent intent = new Intent(this, type);
			// Removing tracked states down to NewMainActivity keeps ActivityState in step with
			// ClearTop. ClearTop closes the activities above an existing NewMainActivity instance.
			ActivityState.RemoveStatesUntilGetType(type.FullName);
			intent.AddFlags(ActivityFlags.ClearTop);
			StartActivity(intent);
		}
	}
}
