// Stand-in of Socket Mobile's Capture SDK (SocketMobile.Capture.CaptureHelper): the Socket Mobile scanner paired with the device (bluetooth.txt) arrives when Capture opens or when it scans and leaves when it is unpaired; the device feeds scans in through CaptureHelper.SimulateScan.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace SocketMobile.Capture
{
	public static partial class SktErrors
	{
		public const long ESKT_NOERROR = 0;
		public const long ESKT_ALREADYDONE = 1;
		public const long ESKT_NOTINITIALIZED = -3;
	}

	public partial class CaptureHelperDevice
	{
		internal CaptureHelperDevice(string friendlyName, string guid)
		{
			FriendlyName = friendlyName;
			Guid = guid;
		}

		public string FriendlyName { get; private set; }

		public string Guid { get; private set; }

		internal string Address { get; set; }
	}

	public partial class DecodedData
	{
		public const int SymbologyCode128 = 16;
		public const int SymbologyQrCode = 35;

		internal DecodedData(string data, int symbologyId, string symbologyName)
		{
			DataToUTF8String = data;
			SymbologyID = symbologyId;
			SymbologyName = symbologyName;
		}

		public string DataToUTF8String { get; private set; }

		public int SymbologyID { get; private set; }

		public string SymbologyName { get; private set; }
	}

	public partial class CaptureHelper
	{
		public partial class DeviceArgs : EventArgs
		{
			public DeviceArgs(CaptureHelperDevice device) { CaptureDevice = device; }

			public CaptureHelperDevice CaptureDevice { get; private set; }
		}

		public partial class DecodedDataArgs : EventArgs
		{
			public DecodedDataArgs(CaptureHelperDevice device, DecodedData decodedData)
			{
				CaptureDevice = device;
				DecodedData = decodedData;
			}

			public CaptureHelperDevice CaptureDevice { get; private set; }

			public DecodedData DecodedData { get; private set; }
		}

		static readonly List<CaptureHelper> openHelpers = new List<CaptureHelper>();

		readonly List<CaptureHelperDevice> devices = new List<CaptureHelperDevice>();

		public event EventHandler<DeviceArgs> DeviceArrival;

		public event EventHandler<DeviceArgs> DeviceRemoval;

		public event EventHandler<DecodedDataArgs> DecodedData;

		public bool IsOpen { get; private set; }

		// An unpaired scanner drops its link: each open Capture that has it reports its removal.
		static CaptureHelper()
		{
			Android.Bluetooth.BluetoothAdapter.DeviceUnpaired += address =>
			{
				CaptureHelper[] helpers;
				lock (openHelpers)
					helpers = openHelpers.ToArray();
				foreach (var helper in helpers)
					helper.RemoveDevices(x => string.Equals(x.Address, address, StringComparison.OrdinalIgnoreCase));
			};
		}

		public IList<CaptureHelperDevice> GetDevicesList()
		{
			lock (devices) return devices.ToArray();
		}

		/// <summary>
		/// The returned task is already complete, and a paired scanner's DeviceArrival fires inside
		/// this call, so handlers attached after OpenAsync miss it; the Capture SDK reports
		/// scanners through DeviceArrival after opening.
		/// </summary>
		public Task<long> OpenAsync(string appId, string developerId, string appKey)
		{
			if (string.IsNullOrEmpty(appId) || string.IsNullOrEmpty(appKey))
				return Task.FromResult(SktErrors.ESKT_NOTINITIALIZED);
			if (IsOpen)
				return Task.FromResult(SktErrors.ESKT_ALREADYDONE);
			IsOpen = true;
			lock (openHelpers)
				openHelpers.Add(this);
			ConnectPairedScanner();
			return Task.FromResult(SktErrors.ESKT_NOERROR);
		}

		// A Socket Mobile scanner paired with the device connects to an open Capture that has none.
		void ConnectPairedScanner()
		{
			// Only the first bonded device whose name starts with "Socket" is used, and the early
			// return below keeps a helper at one scanner at most, whereas the Capture SDK can
			// report several.
			var paired = Android.Bluetooth.BluetoothAdapter.DefaultAdapter.BondedDevices.FirstOrDefault(x => x.Name.StartsWith("Socket"));
			if (paired == null || GetDevicesList().Count > 0)
				return;
			var device = new CaptureHelperDevice(paired.Name, System.Guid.NewGuid().ToString()) { Address = paired.Address };
			lock (devices)
				devices.Add(device);
			DeviceArrival?.Invoke(this, new DeviceArgs(device));
		}

		public Task<long> CloseAsync()
		{
			if (!IsOpen)
				return Task.FromResult(SktErrors.ESKT_NOTINITIALIZED);
			IsOpen = false;
			lock (openHelpers)
				openHelpers.Remove(this);
			RemoveDevices(x => true);
			return Task.FromResult(SktErrors.ESKT_NOERROR);
		}

		void RemoveDevices(Func<CaptureHelperDevice, bool> which)
		{
			CaptureHelperDevice[] gone;
			lock (devices)
			{
				gone = devices.Where(which).ToArray();
				devices.RemoveAll(x => which(x));
			}
			foreach (var device in gone)
				DeviceRemoval?.Invoke(this, new DeviceArgs(device));
		}

		// The connected scanner read a barcode: each open Capture with a device reports it.
		public static void SimulateScan(string data, bool isQr)
		{
			CaptureHelper[] helpers;
			lock (openHelpers)
				helpers = openHelpers.ToArray();
			foreach (var helper in helpers)
			{
				helper.ConnectPairedScanner();
				var list = helper.GetDevicesList();
				if (list.Count == 0)
					continue;
				var decoded = new DecodedData(data, isQr ? SocketMobile.Capture.DecodedData.SymbologyQrCode : SocketMobile.Capture.DecodedData.SymbologyCode128, isQr ? "QR Code" : "Code 128");
				helper.DecodedData?.Invoke(helper, new DecodedDataArgs(list[0], decoded));
			}
		}
	}
}
