/*
 * A menu of four tappable rows, each starting a different return activity; the continue button is
 * hidden. On each resume, unless the logged-out flag is set, it makes sure an ActivityState entry
 * exists under this class's full type name and then calls LoadNextActivity. The Back key returns
 * to NewMainActivity, first trimming saved states back to that screen's entry.
 */
using System;
using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Widget;
using Android.Views;
using Android.Content;
using DrameTia;

namespace BelnoLix
{
	/// <summary>
	/// The intent filter lets other code start this screen by the action "elmetro.ReturnType" with
	/// the default category.
	/// </summary>
	[Activity (Label = "Return Type", MainLauncher = false, LaunchMode= LaunchMode.SingleTop, ConfigurationChanges= ConfigChanges.Orientation | ConfigChanges.ScreenSize | ConfigChanges.KeyboardHidden, ScreenOrientation = ScreenOrientation.Portrait, Exported = true)]			
	[IntentFilter( new string[]{"elmetro.ReturnType"}, Categories = new string[]{"android.intent.category.DEFAULT"})]
	public class ReturnTypeActivity : ElmetroActivityEx
	{
		LinearLayout truckSessionLayout;
		LinearLayout returnByOrderLayout;
		LinearLayout returnByCustomerLayout;
		LinearLayout returnByPackLayout;
		Button continueButton;

		protected override void OnCreate (Bundle savedInstanceState)
		{
			base.OnCreate (savedInstanceState);

			InitializeActivity ();
		}

		void InitializeActivity ()
		{
			SetContentView (Resource.Layout.NewReturnType);

			RequestedOrientation =  ScreenOrientation.Portrait;

			truckSessionLayout = FindViewById<LinearLayout> (Resource.Id.truckSessionLayout);
			returnByOrderLayout = FindViewById<LinearLayout> (Resource.Id.returnByOrderLayout);
			returnByCustomerLayout = FindViewById<LinearLayout> (Resource.Id.returnByCustomerLayout);
			returnByPackLayout = FindViewById<LinearLayout> (Resource.Id.returnPackLayout);
			continueButton = FindViewById<Button> (Resource.Id.continueButton);

			truckSessionLayout.Click += TruckSessionLayout_Click;
			returnByOrderLayout.Click += ReturnByOrderLayout_Click;
			returnByCustomerLayout.Click += ReturnByCustomerLayout_Click;
			returnByPackLayout.Click += ReturnByPackLayout_Click;

			// The continue button is never used on this screen.
			continueButton.Visibility = ViewStates.Gone;
		}


		protected override void OnResume ()
		{
			base.OnResume ();

			// After logout, both the state registration and LoadNextActivity are skipped.
			if (ElmetroActivityEx.loguedOut)
				return;
			
			try
			{
				ActivityState state = ActivityState.GetState (this.GetType ().FullName);
				// A new entry is added only when GetState finds none for this name, so repeated
				// resumes do not add duplicates.
				if (state == null) {
					state = new ActivityState ();
					state.ActivityType = this.GetType ().FullName;
					ActivityState.AddState (state);
				} 
			}
			catch (Exception ex)
			{
				// A failure in the state lookup is logged and does not stop LoadNextActivity
				// below.
				Logger.CreateLog (ex);
			}
			LoadNextActivity ();
		}

		void ReturnByCustomerLayout_Click (object sender, EventArgs e)
		{
			this.StartActivity (typeof(ReturnByCustomerActivity));
		}

		void ReturnByOrderLayout_Click (object sender, EventArgs e)
		{
			this.StartActivity (typeof(ReturnBySalesOrderActivity));
		}

		void TruckSessionLayout_Click (object sender, EventArgs e)
		{
			this.StartActivity (typeof(ReturnByShipmentActivity));
		}

		void ReturnByPackLayout_Click (object sender, EventArgs e)
		{
			this.StartActivity (typeof(PacksReturnActivity));
		}

		// Returns true for every key, which marks each key event as handled, so Back never reaches
		// the default finish behaviour.
		public override bool OnKeyDown ([Android.Runtime.GeneratedEnum] Keycode keyCode, KeyEvent e)
		{
			if (keyCode == Keycode.Back) {
				GoBack ();
			}
			return true;
		}

		void GoBack()
		{
			Type nextActivity = typeof(NewMainActivity);
			
			Intent i = new Intent (this, nextActivity);
			// Saved states are trimmed to the main screen's entry to match ClearTop, which
			// finishes the activities above an existing NewMainActivity in the task.
			ActivityState.RemoveStatesUntilGetType(nextActivity.FullName);
			i.AddFlags (ActivityFlags.ClearTop);
			this.StartActivity (i);
		}
	}
}
