/*
 * Chooses which scanner type the app uses. The two radio buttons start from Config.ScannerToUse,
 * and Save writes the checked one back and persists settings before finishing. Back finishes
 * without saving.
 */
using System;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.Nfc;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;
using DrameTia;

namespace BelnoLix
{
	[Activity(Label = "Setup Scanner", MainLauncher = false, LaunchMode = LaunchMode.SingleTop, ConfigurationChanges = ConfigChanges.Locale
		 | ConfigChanges.Orientation | ConfigChanges.ScreenSize, ScreenOrientation = ScreenOrientation.Portrait, Exported = true)]
	public class SetupScannerActivity : ElmetroActivityEx
	{

		RadioButton zebraScanner;
		RadioButton honeywell;
		Button saveBtn;

		protected override void OnCreate (Bundle savedInstanceState)
		{
			base.OnCreate (savedInstanceState);

			SetContentView (Resource.Layout.SetupScanner);

			RequestedOrientation = ScreenOrientation.Portrait;

			zebraScanner = FindViewById<RadioButton> (Resource.Id.zebraScanner);
			honeywell = FindViewById<RadioButton> (Resource.Id.honeywell);
			saveBtn = FindViewById<Button> (Resource.Id.saveBtn);

			saveBtn.Click += SaveBtn_Click;

			// Any other configured scanner type leaves both buttons unchecked.
			zebraScanner.Checked = DrameTia.Config.ScannerToUse == ScannerType.FromApplicationZebra;
			honeywell.Checked = DrameTia.Config.ScannerToUse == ScannerType.FromApplicationHoneywell;

		}

		void SaveBtn_Click (object sender, EventArgs e)
		{
			Save ();
			Finish ();
		}

		public override bool OnKeyDown(Android.Views.Keycode keyCode, KeyEvent e)
		{
			if(keyCode == Keycode.Back)
			{
				Finish ();
			}

			// Every key is reported handled, and only Back acts.
			return true;
		}

		void Save ()
		{
			// With neither button checked, ScannerToUse keeps its value, but settings are still
			// saved.
			if (zebraScanner.Checked)
			{
				DrameTia.Config.ScannerToUse = ScannerType.FromApplicationZebra;
			}
			else if (honeywell.Checked)
			{
				DrameTia.Config.ScannerToUse = ScannerType.FromApplicationHoneywell;
			}
			DrameTia.Config.SaveSettings ();
		}
	}
}
