/*
 * Collects a contact name, company, phone number and problem description, and when the send button
 * is pressed hands them to an external mail app as a support email. SendClick requires a name and
 * a company. It builds an ActionSend intent with a fixed recipient and a labelled plain-text body.
 * If anything in that path throws, it shows an error dialog and logs the exception. OnDestroy
 * disposes the text-field wrappers and clears the references.
 */
namespace BelnoLix
{
	using System;
	using Android.App;
	using Android.Content;
	using Android.OS;
	using Android.Util;
	using Android.Views;
	using Android.Widget;
	using DrameTia;
	using DisplayMetrics = Android.Util.DisplayMetrics;
	using Orientation = Android.Content.Res.Orientation;
	using PixelFormat = Android.Graphics.PixelFormat;

	/// <summary>
	/// Listing keyboard, orientation and screen-size changes in ConfigurationChanges means Android
	/// does not recreate the activity for them, so text typed into the fields stays in place.
	/// </summary>
	[Activity(Label = "@string/contactSupport", MainLauncher = false, Exported = true,LaunchMode = Android.Content.PM.LaunchMode.SingleInstance,ConfigurationChanges=Android.Content.PM.ConfigChanges.Keyboard | Android.Content.PM.ConfigChanges.KeyboardHidden | Android.Content.PM.ConfigChanges.Orientation | Android.Content.PM.ConfigChanges.ScreenSize,ScreenOrientation= Android.Content.PM.ScreenOrientation.Portrait)]
	public class EmailSupportActivity : ElmetroActivityEx
	{
		EditText personName;
		EditText companyName;
		EditText phone;
		EditText description;
		Button sendButton;

		protected override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);
			InitializeActivity();
		}

		private void InitializeActivity()
		{
			SetContentView(Resource.Layout.custom_mail_activity);
			RequestedOrientation = Android.Content.PM.ScreenOrientation.Portrait;

			personName = FindViewById<EditText>(Resource.Id.editText1);
			companyName = FindViewById<EditText>(Resource.Id.editText2);
			phone = FindViewById<EditText>(Resource.Id.editText3);
			description = FindViewById<EditText>(Resource.Id.editText4);
			sendButton = FindViewById<Button>(Resource.Id.okButton);

			sendButton.Click += new EventHandler(SendClick);
		}

		protected void SendClick(object o, EventArgs args)
		{
			try
			{
				string personStr = personName.Text;
				string compStr = companyName.Text;
				string phoneStr = phone.Text;
				string descriptionStr = description.Text;

				// Phone and description may be left empty. Only an empty name or company stops the
				// send, with an error dialog.
				if (personStr == "" || compStr == "")
				{
					this.DisplayDialog(GetString(Resource.String.ble_error), GetString(Resource.String.enterNameAndCompany));
					return;
				}
					
				var email = new Intent(Android.Content.Intent.ActionSend);
				email.PutExtra (Android.Content.Intent.ExtraEmail, new string[]{ "support@mail.example"});
				email.PutExtra (Android.Content.Intent.ExtraSubject, "Email Support");
                // Puts each field on its own labelled line of the message body, in the order name,
                // company, phone, description.
                string desc = string.Format ("Name: {0}\n Company Name: {1}\n Phone: {2}\n Description: {3}\n", personStr, compStr, phoneStr, descriptionStr);
				email.PutExtra(Android.Content.Intent.ExtraText, desc);
				// The message/rfc822 type narrows the apps Android offers to those that handle
				// email messages.
				email.SetType("message/rfc822");
				StartActivity(email);
			}
			catch (Exception err)
			{
				// StartActivity throws when no installed app accepts the intent. That case, like
				// any other exception in the handler, ends here with an error dialog and a log
				// entry.
				this.DisplayDialog(GetString(Resource.String.ble_error), GetString(Resource.String.cantSendEmail));
				Logger.CreateLog (err);
			}
		}

		protected override void OnDestroy()
		{
			base.OnDestroy();

			// Each EditText wrapper is disposed and its field set to null, so the managed side no
			// longer references the Java views once the activity is destroyed.
			if (personName != null)
				personName.Dispose();

			personName = null;

			if (companyName != null)
				companyName.Dispose();

			companyName = null;

			if (phone != null)
				phone.Dispose();

			phone = null;

			if (description != null)
				description.Dispose();

			description = null;
            
            // Forces a garbage collection right after the wrappers are released.
            System.GC.Collect();
		}
	}
}
