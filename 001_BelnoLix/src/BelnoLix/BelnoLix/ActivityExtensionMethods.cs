/*
 * Provides Activity helpers that send a soft-scan broadcast, take trimmed barcode text out of a
 * received scan intent, look up the first product whose barcode matches that text, and show modal
 * alert dialogs. FindScannedProductEx connects the lookup steps: it calls GetProduct, which asks
 * DrameTia.DatabaseEx through GetProducts, and it shows a warning dialog when nothing matches.
 * Exceptions are logged through DrameTia.Logger and also sent to App Center Crashes, with the
 * source line number attached as a property.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;
using Microsoft.AppCenter.Crashes;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace BelnoLix
{
	static class ActivityExtensionMethods
	{
		/// <summary>
		/// Intent extra keys for scanner broadcasts; of these three, only DATA_STRING_TAG is read
		/// in this class.
		/// </summary>
		public const string SOURCE_TAG = "com.motorolasolutions.emdk.datawedge.source";
		public const string LABEL_TYPE_TAG = "com.motorolasolutions.emdk.datawedge.label_type";
		public const string DATA_STRING_TAG = "com.motorolasolutions.emdk.datawedge.data_string";
		public const string ACTION_SOFTSCANTRIGGER = "com.motorolasolutions.emdk.datawedge.api.ACTION_SOFTSCANTRIGGER";
		public const string EXTRA_PARAM = "com.motorolasolutions.emdk.datawedge.api.EXTRA_PARAMETER";
		public const string DWAPI_TOGGLE_SCANNING = "TOGGLE_SCANNING";

		/// <summary>
		/// Sends a broadcast with the trigger action and the TOGGLE_SCANNING parameter; nothing
		/// here waits for or receives a reply.
		/// </summary>
		public static void CreateMotorolaScannerIntent(Activity activity)
		{
			Intent i = new Intent();
			i.SetAction(ACTION_SOFTSCANTRIGGER);
			i.PutExtra(EXTRA_PARAM, DWAPI_TOGGLE_SCANNING);
			activity.SendBroadcast(i);
		}

		/// <summary>
		/// Returns the trimmed data-string extra only when the intent's action equals the expected
		/// action passed in as intent. A null or different action gives string.Empty. The sender
		/// parameter is not used.
		/// </summary>
		public static string GetScannerData(Activity sender, string intent, Intent i)
		{
			DrameTia.Logger.CreateLog("handleDecodeData called");
			DrameTia.Logger.CreateLog(i.Action ?? "no action defined");

			string data = string.Empty;
			if (i.Action != null && i.Action.Equals(intent))
			{
				data = i.GetStringExtra(ActivityExtensionMethods.DATA_STRING_TAG).Trim();
			}

			return data;
		}

		/// <summary>
		/// Shows a single button, labelled from the Ok string resource, whose empty handler only
		/// dismisses the dialog. SetCancelable(false) stops the back key from closing it.
		/// </summary>
		public static void DisplayDialog(this Activity activity, string title, string message)
		{
			AlertDialog.Builder alert = new AlertDialog.Builder(activity);
			alert.SetMessage(message);
			alert.SetTitle(title);
			alert.SetPositiveButton(activity.GetString(Resource.String.Ok), (sender1, e1) => { });
			alert.SetCancelable(false);
			AlertDialog dialog = alert.Create();
			dialog.Show();
		}

		public static void DisplayDialog(this Activity activity, string title, string message, string positiveText, EventHandler<DialogClickEventArgs> positiveHandler)
		{
			AlertDialog.Builder alert = new AlertDialog.Builder(activity);
			alert.SetMessage(message);
			alert.SetTitle(title);
			alert.SetPositiveButton(positiveText, positiveHandler);
			alert.SetCancelable(false);
			AlertDialog dialog = alert.Create();
			dialog.Show();
		}

		/// <summary>
		/// Two-button variant; the cancelable flag lets the caller choose whether the back key may
		/// close the dialog.
		/// </summary>
		public static void DisplayDialog(this Activity activity, string title, string message, bool cancelable, string okTitle, string cancelTitle, EventHandler<DialogClickEventArgs> okHandler, EventHandler<DialogClickEventArgs> cancelHandler)
		{
			AlertDialog.Builder alert = new AlertDialog.Builder(activity);
			alert.SetMessage(message);
			alert.SetTitle(title);
			alert.SetPositiveButton(okTitle, okHandler);
			alert.SetNegativeButton(cancelTitle, cancelHandler);
			alert.SetCancelable(cancelable);
			AlertDialog dialog = alert.Create();
			dialog.Show();
		}

		public static void DisplayDialog(this Activity activity, string title, string message, bool cancelable, string positiveText, EventHandler<DialogClickEventArgs> positiveHandler)
		{
			AlertDialog.Builder alert = new AlertDialog.Builder(activity);
			alert.SetMessage(message);
			alert.SetTitle(title);
			alert.SetPositiveButton(positiveText, positiveHandler);
			alert.SetCancelable(cancelable);
			AlertDialog dialog = alert.Create();
			dialog.Show();
		}


		/// <summary>
		/// Sends one property to Crashes, with key v and value s.ToString(), or the literal "null"
		/// when s is null; for example ("line#", 42) becomes {"line#": "42"}.
		/// </summary>
		public static void TrackError(Exception ee, string v, object s)
		{
            Dictionary<string, string> prop = new Dictionary<string, string>();
            prop.Add(v, s == null ? "null" : s.ToString());

            Crashes.TrackError(ee, prop);
        }

        /// <summary>
        /// Logs the exception, then takes frame 0 of its stack trace, which is where it was thrown,
        /// and reports that frame's source line under "line#". GetFileLineNumber gives 0 when no
        /// debug symbols are present.
        /// </summary>
        public static void ManageException(this Exception ex)
		{
			DrameTia.Logger.CreateLog(ex);

            System.Diagnostics.StackTrace st = new System.Diagnostics.StackTrace(ex, true);
			System.Diagnostics.StackFrame sf = st.GetFrame(0);

			int lineNumber = sf.GetFileLineNumber();

			TrackError(ex, "line#", lineNumber);			
		}

		/// <summary>
		/// Returns the first matching product, or null after a warning dialog. The dialog's message
		/// joins the ScannedItem resource, the raw data and the isnotlistedinapricelist resource
		/// with no spaces added.
		/// </summary>
		public static DrameTia.ProductEx FindScannedProductEx(this Activity sender, string data)
		{
			DrameTia.Logger.CreateLog("OnDecodeData called for Scanner");

			DrameTia.ProductEx productEx = GetProduct(data);
			if (productEx == null)
			{
				DisplayDialog(sender, sender.GetString(Resource.String.Warning), sender.GetString(Resource.String.ScannedItem) + data + sender.GetString(Resource.String.isnotlistedinapricelist));

				return null;
			}

			return productEx;
		}

		private static List<DrameTia.ProductEx> GetProducts(string data)
		{
			return DrameTia.DatabaseEx.GetBarcodeMatchingProducts(data);
		}

		/// <summary>
		/// String extension that returns the first product from the barcode match list, or null
		/// when the list is empty.
		/// </summary>
		public static DrameTia.ProductEx GetProduct(this string data)
		{
			List<DrameTia.ProductEx> res = GetProducts(data);

			return res.FirstOrDefault();
		}
	}
}
