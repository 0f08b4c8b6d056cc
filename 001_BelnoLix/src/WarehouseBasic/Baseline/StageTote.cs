/*
 * Base screen for staging the totes of one or more orders and then allocating them. OnCreate
 * resolves a '|'-separated list of order ids from the intent or saved state. It loads each order
 * and the totes those orders hold. Subclasses supply the finalize behaviour. They can call
 * AllocateTotes, which writes tote locations to a temp file, allocates them and sends each order
 * from a pool thread. On the UI thread it then deletes the local orders and navigates. Pressing
 * back first resets every tote's location to 0.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;

using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;

using DrameTia;
using Exception = System.Exception;

namespace BelnoLix
{
    public abstract class StageTote : ElmetroScanActivityEx
    {
        protected Button finalizeButton;
        protected ListView detailsLV;

        /// <summary>
        /// Filled from ordersUniqueId in OnCreate. AllocateTotes writes these totes' locations, and
        /// the back key resets them.
        /// </summary>
        protected List<Tote> totesInOrder = new List<Tote>();

        private List<OrderEx> orders = new List<OrderEx>();

        /// <summary>
        /// One or more order unique ids joined by '|'. The same string is passed on to
        /// GetTotesInOrders, AllocateTotes and the summary screen.
        /// </summary>
        protected string ordersUniqueId;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            InitializeActivity();

            ActivityState state = ActivityState.GetState(GetType().FullName);
            ordersUniqueId = Intent.GetStringExtra("OrdersIdIntent");

            // The intent extra takes priority. The saved ActivityState is used only when the extra
            // is null or empty.
            if (string.IsNullOrEmpty(ordersUniqueId) && state != null && state.State.ContainsKey("OrdersIdIntent"))
                ordersUniqueId = Convert.ToString(state.State["OrdersIdIntent"]);

            // Empty segments are skipped, so "A||B|" yields orders A and B. If any listed id is
            // not found, the screen logs it and goes to the main activity without loading totes.
            foreach (var ordUniqueId in ordersUniqueId.Split('|', StringSplitOptions.None))
            {
                if (!string.IsNullOrEmpty(ordUniqueId))
                {
                    var order = OrderEx.Find(ordUniqueId);
                    if (order == null)
                    {
                        Logger.CreateLog("Order not found with id=" + ordersUniqueId);
                        GotoMainActivity();
                        return;
                    }
                    else
                    {
                        orders.Add(order);
                    }
                }
            }

            totesInOrder = DataAccessEx.GetTotesInOrders(ordersUniqueId);
            Intent.Dispose();
        }

        /// <summary>
        /// Subclasses can override this to use another layout, but they must still set
        /// finalizeButton and detailsLV, because other code uses them.
        /// </summary>
        protected virtual void InitializeActivity()
        {
            SetContentView(Resource.Layout.StageTote);
            RequestedOrientation = ScreenOrientation.Portrait;
            finalizeButton = FindViewById<Button>(Resource.Id.finalizebutton);
            detailsLV = FindViewById<ListView>(Resource.Id.listview);
            finalizeButton.Click += Finalize_Click; ;
        }

        /// <summary>
        /// Empty here; subclasses provide what finalizing does, for example calling AllocateTotes.
        /// </summary>
        protected virtual void Finalize_Click(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Each order is flagged Allocated before it is sent. AllocateTotes checks that flag, so a
        /// retry after a partial failure skips the tote allocation call once any order has been
        /// sent.
        /// </summary>
        protected void SendOrder()
        {
            foreach (var order in orders)
            {
                order.Allocated = true;
                DataAccessEx.SendOrder(order);
            }
        }

        public override bool OnKeyDown([GeneratedEnum] Keycode keyCode, KeyEvent e)
        {
            // Returns true for every key, so only the back key does anything here and all other
            // keys are consumed.
            if (keyCode == Keycode.Back)
                GoBack();

            return true;
        }

        private void GoBack()
        {
            // Clears each tote's current location to 0 before leaving, so the staging done on this
            // screen is not kept.
            foreach (var tote in totesInOrder)
                tote.SetCurrentLocation(0);

            OnBackPressed();
        }

        protected void AllocateTotes()
        {
            // The progress dialog is dismissed in the finally block's UI callback, after both
            // success and a WarehouseException.
            var progressDialog = ProgressDialog.Show(this, "", "Loading", true);
            System.Threading.ThreadPool.QueueUserWorkItem((state) =>
                {
                    WarehouseException lacException = null;
                    string filePath = Path.GetTempFileName();

                    try
                    {
                        using (StreamWriter sw = new StreamWriter(filePath))
                        {
                            foreach (var tote in totesInOrder)
                                sw.WriteLine("{1}{0}{2}", '\u0014', tote.Id, tote.CurrentLocationId);
                        }

                        // Allocation runs only when no order is flagged Allocated yet; SendOrder
                        // then sets the flag on each order.
                        if (orders.All(x => !x.Allocated))
                            DataAccessEx.AllocateTotes(filePath, ordersUniqueId);

                        SendOrder();
                    }
                    catch (WarehouseException exc)
                    {
                        Logger.CreateLog(exc);
                        lacException = exc;
                    }
                    finally
                    {
                        // The temp file is removed whether the allocation succeeded or failed.
                        if (File.Exists(filePath))
                            File.Delete(filePath);

                        RunOnUiThread(() =>
                            {
                                progressDialog.Dismiss();

                                if (lacException != null)
                                {
                                    this.DisplayDialog(GetString(Resource.String.alert), lacException.Message, GetString(Resource.String.ok), (a, b) =>
                                        {
                                            // Only a TransactionStatus failure deletes the local
                                            // orders and returns to the order header. Other
                                            // failures leave the user on this screen after the
                                            // dialog.
                                            if (lacException.Type == WarehouseExceptionType.TransactionStatus)
                                            {
                                                foreach (var order in orders)
                                                    order.Delete();

                                                var theType = typeof (NewOrderHeaderActivity);
                                                var intent = new Intent(this, theType);
                                                ActivityState.RemoveStatesUntilGetType(theType.FullName);
                                                intent.AddFlags(ActivityFlags.ClearTop);

                                                StartActivity(intent);
                                            }
                                        });
                                }
                                else
                                {
                                    // On success the local orders are deleted in every case. The
                                    // workflow setting then picks the next screen: the order
                                    // header when it contains "Pack", otherwise the pick-pack
                                    // summary with the same order id list.
                                    foreach (var order in orders)
                                        order.Delete();

                                    if (Config.SystemWorkFlow.Contains("Pack"))
                                    {
                                        var theType = typeof(NewOrderHeaderActivity);
                                        var intent = new Intent(this, theType);
                                        ActivityState.RemoveStatesUntilGetType(theType.FullName);
                                        intent.AddFlags(ActivityFlags.ClearTop);

                                        StartActivity(intent);
                                    }
                                    else
                                    {
                                        Intent intent = new Intent(this, typeof(PickPackSummaryActivity));
                                        intent.PutExtra("OrdersIdIntent", ordersUniqueId);

                                        StartActivity(intent);
                                    }
                                }
                            });
                    }
                });
        }
    }
}
