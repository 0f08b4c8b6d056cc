/*
 * Third step of the scanner setup: shows the SetupSocketScanner3 layout, and its button opens
 * SetupSocketScannerActivity4.
 */
using System;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Android.Content.PM;
using Android.Graphics;

namespace BelnoLix
{
	[Activity (Label = "@string/setupScannerStep3", MainLauncher = false)]			
	public class SetupSocketScannerActivity3 : Activity
	{
		Button nextButton;

		protected override void OnCreate (Bundle bundle)
		{
			base.OnCreate (bundle);

			SetContentView(Resource.Layout.SetupSocketScanner3);
			
			nextButton = FindViewById<Button>(Resource.Id.logoutBtnSetupScan3);

			nextButton.Click += NextButtonClick;
		}

		protected void NextButtonClick (object o, EventArgs args)
		{
			var intent = new Intent (this, typeof(SetupSocketScannerActivity4));
			
			StartActivity (intent);
		}

		protected override void OnDestroy ()
		{
			base.OnDestroy ();
			
			// On destroy the click handler is removed and the button disposed before a forced
			// collection, as in the earlier steps.
			if (nextButton != null)
			{
				nextButton.Click -= NextButtonClick;
				nextButton.Dispose ();
			}
			nextButton = null;

			GC.Collect ();
		}
	}
}
