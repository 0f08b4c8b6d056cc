/*
 * Picks a barcode scanner backend (Zebra SPP, Honeywell DataWedge, EMDK or Socket Mobile) from
 * Config.ScannerToUse and routes its decode events into the current activity. The worker objects
 * are static, so every activity deriving from this class shares the same scanner instance.
 * OnCreate builds the worker, OnResume opens it and attaches OnDecodeData and OnDecodeDataQR, and
 * OnPause closes it and detaches them, so only the foreground activity receives scans. If EMDK
 * cannot be constructed, the activity falls back to the Socket Mobile worker.
 */
using System;
using Android.Content;
using Android.OS;
using Android.Content.PM;
using BelnoLix;

namespace DrameTia
{
	public abstract class ElmetroScanActivityEx : ElmetroActivityEx
	{
		/// <summary>
		/// Static, so a worker created by one activity is reused by the next. The null checks in
		/// OnCreate keep that single instance, except for the Honeywell worker, which is replaced
		/// on every OnCreate.
		/// </summary>
		protected static SocketMobileWorker socketScanner;
		protected static EMDKWorker emdkWorker;
		protected static HoneywellWorker honeywellWorker;
		protected static ZebraBluetoothScanner zebraScanners;

		/// <summary>
		/// Per-activity flag, set only when the EMDK constructor throws. While it is true, the
		/// Socket Mobile branches are used in place of EMDK.
		/// </summary>
		protected bool errorScanner;

        protected override void OnCreate(Android.OS.Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);

            if (Config.ScannerToUse == (int)ScannerToUse.ZebraSPP && zebraScanners == null)
            {
                zebraScanners = new ZebraBluetoothScanner();
            }
            else if (Config.ScannerToUse == (int)ScannerToUse.DatawedgeHoneywell)
            {
                honeywellWorker = new HoneywellWorker();
            }
            else if (Config.ScannerToUse == (int)ScannerToUse.EMDK)
            {
                if (emdkWorker == null)
                {
                    try
                    {
                        // A failure is logged and not rethrown. emdkWorker stays null, so a later
                        // activity's OnCreate will try to build it again.
                        emdkWorker = new EMDKWorker(Android.App.Application.Context);
                    }
                    catch (Exception ex)
                    {
                        Logger.CreateLog(ex);
                        errorScanner = true;
                    }
                }
            }

            // Also reached when EMDK failed. In that case a new Socket Mobile worker is created
            // even if one already exists.
            if (errorScanner || (Config.ScannerToUse == (int)ScannerToUse.SocketMobile && socketScanner == null))
            {
                socketScanner = new SocketMobileWorker();
            }
        }

        /// <summary>
        /// These no-op handlers are what the scanner events call. Derived activities override them
        /// to process scanned data.
        /// </summary>
        public virtual void OnDecodeData(object sender, EventArgs e)
        {
        }

        public virtual void OnDecodeDataQR(object sender, EventArgs e)
        {
        }

        protected override void OnResume()
        {
            base.OnResume();
            if (Config.ScannerToUse == (int)ScannerToUse.ZebraSPP && zebraScanners != null)
            {
                // Subscribed on resume and removed on pause, so a backgrounded activity gets no
                // scans. This also stops handlers from stacking up on the shared static worker.
                zebraScanners.HandleData += new EventHandler(this.OnDecodeData);
                zebraScanners.HandleDataQR += new EventHandler(this.OnDecodeDataQR);
            }
            else if (Config.ScannerToUse == (int)ScannerToUse.DatawedgeHoneywell && honeywellWorker != null)
            {
                // The reader is opened before the handlers are attached. OnPause closes it again.
                honeywellWorker.OpenBarcodeReader();
                honeywellWorker.HandleData += new EventHandler(this.OnDecodeData);
                honeywellWorker.HandleDataQR += new EventHandler(this.OnDecodeDataQR);
            }
            else if (!errorScanner && Config.ScannerToUse == (int)ScannerToUse.EMDK && emdkWorker != null)
            {
                emdkWorker.InitScanner();
                emdkWorker.HandleData += new EventHandler(this.OnDecodeData);
                emdkWorker.HandleDataQR += new EventHandler(this.OnDecodeDataQR);
            }
            else if ((errorScanner || Config.ScannerToUse == (int)ScannerToUse.SocketMobile) && socketScanner != null)
            {
                socketScanner.DecodeData += OnDecodeData;
                socketScanner.DecodeDataQR += OnDecodeDataQR;
            }
        }

        protected override void OnStart()
        {
            base.OnStart();
        }

        protected override void OnPause()
        {
            base.OnPause();

            if (Config.ScannerToUse == (int)ScannerToUse.ZebraSPP && zebraScanners != null)
            {
                zebraScanners.ClearBarcodeList();
                // Removing a newly built delegate still works, because delegates compare equal
                // when they have the same target and method.
                zebraScanners.HandleData -= new EventHandler(this.OnDecodeData);
                zebraScanners.HandleDataQR -= new EventHandler(this.OnDecodeDataQR);
            }
            else if (Config.ScannerToUse == (int)ScannerToUse.DatawedgeHoneywell && honeywellWorker != null)
            {
                honeywellWorker.CloseBarcodeReader();
                honeywellWorker.HandleData -= new EventHandler(this.OnDecodeData);
                honeywellWorker.HandleDataQR -= new EventHandler(this.OnDecodeDataQR);
            }
            else if (Config.ScannerToUse == (int)ScannerToUse.EMDK && emdkWorker != null)
            {
                // The scanner is deinitialised on every pause. OnResume initialises it again with
                // InitScanner.
                emdkWorker.DeinitScanner();
                emdkWorker.HandleData -= new EventHandler(this.OnDecodeData);
                emdkWorker.HandleDataQR -= new EventHandler(this.OnDecodeDataQR);
            }
            else if (errorScanner || Config.ScannerToUse == (int)ScannerToUse.SocketMobile)
            {
                if (socketScanner != null)
                {
                    socketScanner.DecodeData -= OnDecodeData;
                    socketScanner.DecodeDataQR -= OnDecodeDataQR;
                }
            }
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
        }

        /// <summary>
        /// Clears only the working flag of the configured worker. Handlers and the reader stay
        /// attached, which lets a derived activity pause scanning without leaving the screen.
        /// </summary>
        protected void ReleaseScanner()
		{
            if (Config.ScannerToUse == (int)ScannerToUse.ZebraSPP && zebraScanners != null)
            {
                zebraScanners.IsWorking = false;
            }
            else if (Config.ScannerToUse == (int)ScannerToUse.DatawedgeHoneywell && honeywellWorker != null)
            {
                honeywellWorker.IsWorking = false;
            }
            else if (Config.ScannerToUse == (int)ScannerToUse.SocketMobile && socketScanner != null)
			{
				socketScanner.Isworking = false;
			}
            else if (Config.ScannerToUse == (int)ScannerToUse.EMDK && emdkWorker != null)
			{				
				emdkWorker.Isworking = false;
			}

			Logger.CreateLog("Scanner released");
		}

		/// <summary>
		/// Mirror of ReleaseScanner: sets the same flag back to true for the configured worker and
		/// logs the change.
		/// </summary>
		protected void SetScannerWorking()
		{
            if (Config.ScannerToUse == (int)ScannerToUse.ZebraSPP && zebraScanners != null)
            {
                zebraScanners.IsWorking = true;
            }
            else if (Config.ScannerToUse == (int)ScannerToUse.DatawedgeHoneywell && honeywellWorker != null)
            {
                honeywellWorker.IsWorking = true;
            }
            else if (Config.ScannerToUse == (int)ScannerToUse.SocketMobile && socketScanner != null)
			{
				socketScanner.Isworking = true;
			}
            else if (Config.ScannerToUse == (int)ScannerToUse.EMDK && emdkWorker != null)
			{
				emdkWorker.Isworking = true;
			}
			
			Logger.CreateLog("Set scanner working");
		}
	}
}
