/*
 * Offers the receiving transaction types as tappable layouts. Receiving a purchase order and item
 * receipt both open NewVendorsActivity with a ReceivingType extra, while transfer orders open
 * TransferOrdersActivity. The create-PO option and the continue button are hidden from the start.
 * On resume it registers an ActivityState entry for itself unless the user has logged out, then
 * calls LoadNextActivity. Back returns to NewMainActivity after clearing the saved states above
 * it. Step bundles message texts with an action and its argument list.
 */
using System;
using System.Collections.Generic;

using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Views;
using Android.Widget;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Provider;
using Android.Runtime;
using DrameTia;

namespace BelnoLix
{
	[Activity (Label = "Transaction Type", LaunchMode = Android.Content.PM.LaunchMode.SingleTop, MainLauncher = false, ScreenOrientation = ScreenOrientation.Portrait, ConfigurationChanges = Android.Content.PM.ConfigChanges.Locale | Android.Content.PM.ConfigChanges.ScreenSize | Android.Content.PM.ConfigChanges.Orientation, Exported = true)]
	[IntentFilter (new[]{ "elmetro.ItemReceiptType" }, Categories = new[]{ Intent.CategoryDefault })]
	public class ItemReceiptTypeActivity : ElmetroActivityEx
	{
		LinearLayout createPoLayout;
		ImageView createPoCheck;

		LinearLayout receivePoLayout;
		ImageView receivePoCheck;

		LinearLayout itemReceiptLayout;
		ImageView itemReceiptCheck;

		LinearLayout toLayout;
		ImageView toCheck;

		Button continueButton;

		protected override void OnCreate (Bundle savedInstanceState)
		{
			base.OnCreate (savedInstanceState);

			InitializeActivity ();
		}

		private void InitializeActivity ()
		{				
			SetContentView (Resource.Layout.poType);

			RequestedOrientation = ScreenOrientation.Portrait;

			createPoLayout = FindViewById<LinearLayout> (Resource.Id.createPoLayout);
			createPoCheck = FindViewById<ImageView> (Resource.Id.createPoCheck);
			receivePoLayout = FindViewById<LinearLayout> (Resource.Id.receivePoLayout);
			receivePoCheck = FindViewById<ImageView> (Resource.Id.receivePoCheck);
			itemReceiptLayout = FindViewById<LinearLayout> (Resource.Id.itemreceipt);
			itemReceiptCheck = FindViewById<ImageView> (Resource.Id.itemreceiptCheck);
			toLayout = FindViewById<LinearLayout> (Resource.Id.toLayout);
			toCheck = FindViewById<ImageView> (Resource.Id.toCheck);
			continueButton = FindViewById<Button> (Resource.Id.continueButton);

			createPoLayout.Click += CreatePoLayout_Click;
			receivePoLayout.Click += PoLayout_Click;
			itemReceiptLayout.Click += ItemReceiptLayout_Click;
			toLayout.Click += ToLayout_Click;

			// These stay hidden, so the create-PO handler is not reachable through the layout as
			// shown.
			createPoLayout.Visibility = ViewStates.Gone;
			continueButton.Visibility = ViewStates.Gone;
		}

		void ItemReceiptLayout_Click (object sender, EventArgs e)
		{
            Intent intent = new Intent (this, typeof (NewVendorsActivity));
			intent.PutExtra ("ReceivingType", (int) EntityType.ItemReceipt);
			StartActivity (intent);
		}

		// Only moves the check mark to this option; it starts no screen.
		void CreatePoLayout_Click (object sender, EventArgs e)
		{
			createPoCheck.Visibility = ViewStates.Visible;
			receivePoCheck.Visibility = ViewStates.Gone;
			itemReceiptCheck.Visibility = ViewStates.Gone;
			toCheck.Visibility = ViewStates.Gone;
		}

		protected override void OnResume ()
		{
			base.OnResume ();

			// If user pressed back button while logout process was in background, we need to avoid app to restore this activity state. We already dismissed the
			// dialog and when StartActivity is performed app crashs.
			if (ElmetroActivityEx.loguedOut)
				return;

			// A state entry is added only when none exists for this type, so repeated resumes do
			// not add duplicates; failures are logged and do not stop LoadNextActivity.
			try {
				var state = ActivityState.GetState (GetType ().FullName);
				if (state == null) {
					state = new ActivityState ();
					state.ActivityType = GetType ().FullName;
					ActivityState.AddState (state);
				}

			}
			catch (System.Exception ex) {
				Logger.CreateLog (ex);
			}

			LoadNextActivity ();

		}

		void ToLayout_Click (object sender, EventArgs e)
		{
			StartActivity (new Intent (this, typeof (TransferOrdersActivity)));
		}

		void PoLayout_Click (object sender, EventArgs e)
		{
            Intent intent = new Intent (this, typeof (NewVendorsActivity));
			intent.PutExtra ("ReceivingType", (int) EntityType.Po);
			StartActivity (intent);
        }

		// Back clears saved states down to NewMainActivity and restarts it with ClearTop;
		// returning true consumes every key, including non-Back keys.
		public override bool OnKeyDown (Keycode keyCode, KeyEvent e)
		{
			if (keyCode == Keycode.Back) {
				var n = typeof (NewMainActivity);
				Intent intent = new Intent (this, n);
				ActivityState.RemoveStatesUntilGetType (n.FullName);
				intent.AddFlags (ActivityFlags.ClearTop);
				StartActivity (intent);
			}

			return true;
		}

		// Disposes the held view wrappers, nulls the fields, then forces a garbage collection.
		protected override void OnDestroy ()
		{
			base.OnDestroy ();
			if (receivePoLayout != null)
				receivePoLayout.Dispose ();
			receivePoLayout = null;
			if (receivePoCheck != null)
				receivePoCheck.Dispose ();
			receivePoCheck = null;
			if (toLayout != null)
				toLayout.Dispose ();
			toLayout = null;
			if (toCheck != null)
				toCheck.Dispose ();
			toCheck = null;
			if (continueButton != null)
				continueButton.Dispose ();
			continueButton = null;
			GC.Collect ();
		}
	}

	/// <summary>
	/// Bundles a step's text and error text with an action and the arguments it receives, plus
	/// picking and PO flags.
	/// </summary>
	public class Step
	{
		public string StepText {
			get;
			set;
		}
		public string StepErrorText {
			get;
			set;
		}
		public Action<List<object>> Action {
			get;
			set;
		}
		public List<object> Args {
			get;
			set;
		}

		public Step ()
		{
			Args = new List<object> ();
		}

		public void ToDo ()
		{
			Action (Args);
		}

		public bool IsPicking {
			get;
			set;
		}

		public bool IsPO {
			get;
			set;
		}
	}
}
