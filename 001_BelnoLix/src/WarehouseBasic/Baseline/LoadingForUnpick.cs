/*
 * Runs the step that downloads a pick order for unpicking, then opens the order's confirmation
 * screen or shows an error page. CreateSteps reads the order and site ids from the intent and
 * queues one step. DoIt runs the queued steps on a pool thread. It then checks on the UI thread
 * whether the order now exists locally. The retry handler reruns the steps once; after that it
 * returns to the order header screen.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Android.Content;
using Android.Content.PM;

using DrameTia;

namespace BelnoLix
{
    [global::Android.App.Activity(Label = "LoadingForUnpick", ConfigurationChanges = ConfigChanges.ScreenSize | ConfigChanges.Orientation | ConfigChanges.Locale, ScreenOrientation = ScreenOrientation.Portrait)]
    public class LoadingForUnpick : LoadingActivity
    {
        /// <summary>
        /// Stores the intent extras in fields so that DoIt and the retry handler can reuse them; a
        /// missing site id defaults to 0. The single step calls UnpickOrder with the order id and
        /// site id as its arguments.
        /// </summary>
        protected override void CreateSteps()
        {
            steps = new List<Step>();
            orderId = Intent.GetStringExtra("OrderIdIntent");
            siteId = Intent.GetIntExtra("SiteIdIntent", 0);

            steps.Add(new Step()
            {
                StepText = "Downloading Pick Order",
                StepErrorText = "Error Downloading Pick Order",
                Action = DataAccessEx.UnpickOrder,
                Args = new List<object>() { orderId, siteId },
            });
        }

        string orderId;
        int siteId;

        protected override void DoIt()
        {
            // The steps run off the UI thread, and every change to the view is posted back through
            // RunOnUiThread.
            System.Threading.ThreadPool.QueueUserWorkItem((state) =>
                {
                    // stepPos is never advanced. Each finished step is removed, so the loop ends
                    // when the list is empty. A step that throws stays at index 0 and is used for
                    // the error text below.
                    int stepPos = 0;
                    try
                    {
                        while (stepPos != steps.Count)
                        {
                            // The text is copied into a local first, because the posted lambda may
                            // run after RemoveAt has already changed the list.
                            var currentText = steps[stepPos].StepText;
                            RunOnUiThread(() => { text.Text = currentText; });

                            steps[stepPos].ToDo();
                            steps.RemoveAt(stepPos);
                        }
                    }
                    catch (Exception e)
                    {
                        // Failures are only logged. The finally block decides the outcome by
                        // looking the order up locally.
                        Logger.CreateLog(e);
                    }
                    finally
                    {
                        RunOnUiThread(() =>
                            {
                                // The activity can be destroyed while the step runs, so no view
                                // update or navigation happens then.
                                if (IsDestroyed)
                                    return;

                                var order = OrderEx.Find(orderId);
                                if (order != null)
                                {
                                    text.Text = "";
                                    Intent intent = new Intent(this, typeof(PickOrderConfirmationActivity));
                                    intent.PutExtra("OrderIdIntent", order.UniqueId);

                                    this.StartActivity(intent);
                                }
                                else
                                {
                                    // If the step threw, one step is left and the text is "Error
                                    // Downloading Pick Order". If the step succeeded but the order
                                    // is still missing, the list is empty and the generic message
                                    // is shown.
                                    text.Text = steps.Count == 0 ? "Error finding the Order" : steps[stepPos].StepErrorText;
                                    ShowErrorPage();
                                }
                            });
                    }
                });
        }

        protected override void RetryButton_Click(object sender, EventArgs e)
        {
            // The first press increments count and reruns the steps through the base handler.
            // Every later press drops saved states back to the order header and reopens it with
            // ClearTop, passing both ids back.
            if (count > 0)
            {
                var theType = typeof (NewOrderHeaderActivity);
                var intent = new Intent(this, theType);
                ActivityState.RemoveStatesUntilGetType(typeof(NewOrderHeaderActivity).FullName);
                intent.AddFlags(ActivityFlags.ClearTop);
                intent.PutExtra("OrderIdIntent", orderId);
                intent.PutExtra("SiteIdIntent", siteId);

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
