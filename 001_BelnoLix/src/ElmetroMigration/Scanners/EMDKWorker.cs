/*
 * Drives the EMDK barcode scanner. The constructor only requests the EMDK manager, which arrives
 * later in OnOpened, so InitScanner may run before a manager exists. In that case initRequested
 * remembers the request and OnOpened completes it. Once enabled, the scanner is re-armed each time
 * it reports idle, and decoded data goes to ScannedBarcode.Deliver unless Isworking is set.
 */
using System;
using Android.Content;
using Symbol.XamarinEMDK;
using Symbol.XamarinEMDK.Barcode;

namespace DrameTia
{
	public class EMDKWorker : Java.Lang.Object, EMDKManager.IEMDKListener
	{
		EMDKManager emdkManager;
		BarcodeManager barcodeManager;
		Scanner scanner;
		bool initRequested;

		public event EventHandler HandleData;
		public event EventHandler HandleDataQR;

		public bool Isworking { get; set; }

		public EMDKWorker(Context context)
		{
			// Throws when the request is refused; success still leaves barcodeManager null until
			// OnOpened runs.
			EMDKResults results = EMDKManager.GetEMDKManager(context, this);
			if (results.StatusCode != EMDKResults.STATUS_CODE.Success)
				throw new InvalidOperationException("EMDK manager request failed: " + results.StatusCode);
		}

		public void OnOpened(EMDKManager emdkManager)
		{
			this.emdkManager = emdkManager;
			barcodeManager = (BarcodeManager)emdkManager.GetInstance(EMDKManager.FEATURE_TYPE.Barcode);

			if (initRequested)
				InitScanner();
		}

		/// <summary>
		/// DeinitScanner clears initRequested, so after a close and reopen the scanner stays off
		/// until InitScanner is called again.
		/// </summary>
		public void OnClosed()
		{
			DeinitScanner();
			barcodeManager = null;
			emdkManager = null;
		}

		public void InitScanner()
		{
			initRequested = true;

			// Without a manager, the request is kept for OnOpened; with a scanner already running,
			// a second call does nothing.
			if (barcodeManager == null || scanner != null)
				return;

			try
			{
				scanner = barcodeManager.GetDevice(BarcodeManager.DeviceIdentifier.Default);
				scanner.Data += Scanner_Data;
				scanner.Status += Scanner_Status;
				scanner.TriggerType = Scanner.TriggerTypes.Hard;
				scanner.Enable();
				if (!scanner.IsReadPending)
					scanner.Read();
			}
			catch (Exception ex)
			{
				Logger.CreateLog(ex);
			}
		}

		public void DeinitScanner()
		{
			initRequested = false;

			if (scanner == null)
				return;

			try
			{
				scanner.Data -= Scanner_Data;
				scanner.Status -= Scanner_Status;
				scanner.CancelRead();
				scanner.Disable();
			}
			catch (Exception ex)
			{
				Logger.CreateLog(ex);
			}

			// Cleared even when disabling throws, so the next InitScanner gets a fresh device.
			scanner = null;
		}

		void Scanner_Status(object sender, Scanner.StatusEventArgs e)
		{
			var current = scanner;
			if (current == null)
				return;

			// Starting a new read whenever the enabled scanner goes idle with nothing pending
			// keeps it reading after each scan.
			if (e.P0.State == StatusData.ScannerStates.Idle && current.IsEnabled && !current.IsReadPending)
			{
				try
				{
					current.Read();
				}
				catch (Exception ex)
				{
					Logger.CreateLog(ex);
				}
			}
		}

		void Scanner_Data(object sender, Scanner.DataEventArgs e)
		{
			var scanDataCollection = e.P0;
			if (scanDataCollection == null || scanDataCollection.Result != ScannerResults.Success)
				return;

			foreach (var scanData in scanDataCollection.GetScanData())
			{
				// Codes that arrive while Isworking is set are logged and dropped, not queued.
				if (Isworking)
				{
					Logger.CreateLog("Scanner busy, barcode ignored: " + scanData.Data);
					continue;
				}

				ScannedBarcode.Deliver(this, scanData.Data, scanData.LabelType == ScanDataCollection.LabelType.Qrcode, HandleData, HandleDataQR);
			}
		}
	}
}
