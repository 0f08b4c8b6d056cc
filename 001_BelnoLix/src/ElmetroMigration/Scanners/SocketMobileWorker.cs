using System;
using Android.OS;
using SocketMobile.Capture;

namespace DrameTia
{
	public class SocketMobileWorker
	{
		const string AppId = "android:com.elmetro.belnolix";
		const string DeveloperId = "7b3c1a52-9d4e-4f1b-8a60-2e5d0c9f4b71";
		const string AppKey = "MC0YAKZ5utOgxDHdppvO+uZ4kT5+4LaUYWRAOwrSfnqBoIjktgxtdlrlGrK7mnd=";

		readonly CaptureHelper capture;
		CaptureHelperDevice connectedDevice;
		EventHandler deviceConnected;

		public event EventHandler DecodeData;
		public event EventHandler DecodeDataQR;
		public event EventHandler DeviceRemoved;

		/// <summary>
		/// The custom add accessor ignores a handler that is already subscribed, so subscribing
		/// again does not make it fire twice. A handler added while a device is already connected
		/// gets one notification, posted to the main looper.
		/// </summary>
		public event EventHandler DeviceConnected
		{
			add
			{
				if (deviceConnected != null && Array.IndexOf(deviceConnected.GetInvocationList(), value) >= 0)
					return;
				deviceConnected += value;
				if (connectedDevice != null)
					new Handler(Looper.MainLooper).Post(() => value(this, EventArgs.Empty));
			}
			remove
			{
				deviceConnected -= value;
			}
		}

		public bool Isworking { get; set; }

		public string DeviceName
		{
			get { return connectedDevice != null ? connectedDevice.FriendlyName : null; }
		}

		public SocketMobileWorker()
		{
			capture = new CaptureHelper();
			capture.DeviceArrival += Capture_DeviceArrival;
			capture.DeviceRemoval += Capture_DeviceRemoval;
			capture.DecodedData += Capture_DecodedData;

			new Handler(Looper.MainLooper).Post(OpenCapture);
		}

		async void OpenCapture()
		{
			try
			{
				long result = await capture.OpenAsync(AppId, DeveloperId, AppKey);
				// ESKT_ALREADYDONE counts as success, so opening an already opened capture is not
				// logged as a failure.
				if (result != SktErrors.ESKT_NOERROR && result != SktErrors.ESKT_ALREADYDONE)
					Logger.CreateLog("Socket Mobile Capture not opened: " + result);
			}
			catch (Exception ex)
			{
				Logger.CreateLog(ex);
			}
		}

		public async void Close()
		{
			try
			{
				await capture.CloseAsync();
			}
			catch (Exception ex)
			{
				Logger.CreateLog(ex);
			}
		}

		void Capture_DeviceArrival(object sender, CaptureHelper.DeviceArgs e)
		{
			connectedDevice = e.CaptureDevice;
			Logger.CreateLog("Socket scanner connected: " + connectedDevice.FriendlyName);

			var handler = deviceConnected;
			if (handler != null)
				handler(this, EventArgs.Empty);
		}

		void Capture_DeviceRemoval(object sender, CaptureHelper.DeviceArgs e)
		{
			// The current device is cleared only when the removed scanner has the same Guid.
			// Removing a different scanner keeps it.
			if (connectedDevice != null && connectedDevice.Guid == e.CaptureDevice.Guid)
				connectedDevice = null;
			Logger.CreateLog("Socket scanner removed: " + e.CaptureDevice.FriendlyName);

			var handler = DeviceRemoved;
			if (handler != null)
				handler(this, EventArgs.Empty);
		}

		void Capture_DecodedData(object sender, CaptureHelper.DecodedDataArgs e)
		{
			// While Isworking is set, scans are logged and dropped, not queued.
			if (Isworking)
			{
				Logger.CreateLog("Scanner busy, barcode ignored: " + e.DecodedData.DataToUTF8String);
				return;
			}

			ScannedBarcode.Deliver(this, e.DecodedData.DataToUTF8String, e.DecodedData.SymbologyID == DecodedData.SymbologyQrCode, DecodeData, DecodeDataQR);
		}
	}
}
