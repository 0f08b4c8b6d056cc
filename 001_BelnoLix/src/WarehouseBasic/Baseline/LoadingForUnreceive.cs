/*
 * Runs the step that reverts a purchase order's changes, then opens the item receipt screen for
 * that PO or shows an error page. CreateSteps reads the PO id, vendor id and receiving type from
 * the intent and queues one UndoPO step. DoIt runs the steps on a pool thread and then checks on
 * the UI thread whether the PO can be found. The retry handler reruns the steps once. After that
 * it unwinds saved screen states and restarts loading for item receipt.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Android.Content;
using Android.Content.PM;

using DrameTia;

namespace BelnoLix
{
    [global::Android.App.Activity(Label = "LoadingForUnreceive", ConfigurationChanges = ConfigChanges.ScreenSize | ConfigChanges.Orientation | ConfigChanges.Locale, ScreenOrientation = ScreenOrientation.Portrait)]
    public class LoadingForUnreceive : LoadingActivity
    {
        /// <summary>
        /// The fields are filled here because DoIt and the retry handler both need them later.
        /// Vendor id and receiving type default to 0 when the extras are missing. UndoPO receives
        /// its arguments in the order PO id, type, vendor.
        /// </summary>
        protected override void CreateSteps()
        {
            steps = new List<Step>();
            poId = Intent.GetStringExtra("PoIdIntent");
            vendorId = Intent.GetIntExtra("VendorId", 0);
            poType = Intent.GetIntExtra("ReceivingType", 0);

            steps.Add(new Step()
            {
                StepText = "Reverting PO Changes",
                StepErrorText = "Error Reverting PO Changes",
                Action = DataAccessEx.UndoPO,
                Args = new List<object>() { poId, poType, vendorId },
            });
        }

        string poId;
        int vendorId;
        int poType;

        protected override void DoIt()
        {
            // The work runs on a pool thread. Only the posted lambdas touch the view.
            System.Threading.ThreadPool.QueueUserWorkItem((state) =>
                {
                    int stepPos = 0;
                    try
                    {
                        while (stepPos != steps.Count)
                        {
                            // The text is copied into a local first, so the UI lambda does not
                            // read the list after RemoveAt has changed it.
                            var currentText = steps[stepPos].StepText;
                            RunOnUiThread(() => { text.Text = currentText; });

                            steps[stepPos].ToDo();
                            steps.RemoveAt(stepPos);
                        }
                    }
                    catch (Exception e)
                    {
                        // Exceptions are logged and not rethrown. The result is judged by whether
                        // ItemReceiptEx.Find returns the PO.
                        Logger.CreateLog(e);
                    }
                    finally
                    {
                        RunOnUiThread(() =>
                            {
                                // Skips the UI work if the activity was destroyed while the step
                                // was running.
                                if (IsDestroyed)
                                    return;

                                var po = ItemReceiptEx.Find(poId);
                                if (po != null)
                                {
                                    text.Text = "";
                                    Intent intent = new Intent(this, typeof(NewItemReceiptActivity));
                                    intent.PutExtra("PoIdIntent", poId);
                                    StartActivity(intent);
                                }
                                else
                                {
                                    // For example, if UndoPO threw, one step remains and the text
                                    // is "Error Reverting PO Changes". If it completed but the PO
                                    // is not found, the list is empty and "Error finding the PO"
                                    // is shown.
                                    text.Text = steps.Count == 0 ? "Error finding the PO" : steps[stepPos].StepErrorText;
                                    ShowErrorPage();
                                }
                            });
                    }
                });
        }

        protected override void RetryButton_Click(object sender, EventArgs e)
        {
            // On the first press, count goes from 0 to 1 and the base handler reruns the steps.
            if (count > 0)
            {
                Type theType = typeof(NewPOHeaderActivity);
                // theType only decides how far back the saved states are cleared. It is
                // ItemReceiptHeaderActivity when the receiving type is 2, and NewPOHeaderActivity
                // otherwise.
                if (poType == 2)
                    theType = typeof(ItemReceiptHeaderActivity);

                // The new intent always targets LoadingForItemReceipt. It carries the same PO id,
                // receiving type and vendor id that this screen received.
                Intent intent = new Intent(this, typeof(LoadingForItemReceipt));

                ActivityState.RemoveStatesUntilGetType(theType.FullName);
                intent.AddFlags(ActivityFlags.ClearTop);
                intent.PutExtra("PoIdIntent", poId);
                intent.PutExtra("ReceivingType", poType);
                intent.PutExtra("VendorId", vendorId);

                this.StartActivity(intent);
            }
            else
            {
                ++count;
                base.RetryButton_Click(sender, e);
            }
        }

        int count;
    }
}
