// Stand-in of Zebra's Scanner Control sample library (BarcodeSannerApp.API, ScannerControlApp.API): the connected scanner and the SDK handler that lists scanners and delivers their barcodes.
using System;
using System.Collections.Generic;
using BarcodeSannerApp.Model;

namespace BarcodeSannerApp.API
{
	public static partial class Globals
	{
		public static string ConnectedId = "-1";

		public static int ConnectedRow = -1;

		public static Scanner ConnectedScanner;
	}
}

namespace ScannerControlApp.API
{
	public partial class BarcodeEventArgs : EventArgs
	{
		public BarcodeEventArgs(string data, int barcodeType, int scannerId)
		{
			Data = data;
			BarcodeType = barcodeType;
			ScannerId = scannerId;
		}

		public string Data { get; private set; }

		public int BarcodeType { get; private set; }

		public int ScannerId { get; private set; }

		public bool IsQr => BarcodeType == SdkHandler.BarcodeTypeQr;
	}

	public static partial class SdkHandler
	{
		public const int BarcodeTypeCode128 = 0x03;
		public const int BarcodeTypeQr = 0x1C;

		// Raised for each barcode read by the connected scanner.
		public static event EventHandler<BarcodeEventArgs> BarcodeReceived;

		// The scanners available over Bluetooth: the paired devices, numbered from 1 in pairing order.
		public static List<ScannerModel> GetScanerList()
		{
			var list = new List<ScannerModel>();
			var adapter = Android.Bluetooth.BluetoothAdapter.DefaultAdapter;
			if (adapter == null || !adapter.IsEnabled)
				return list;
			int id = 1;
			foreach (var device in adapter.BondedDevices)
			{
				var connected = BarcodeSannerApp.API.Globals.ConnectedScanner;
				var scanner = connected != null && connected.Id == id ? connected : new Scanner(id, device.Name, device.Address);
				list.Add(new ScannerModel { Id = id.ToString(), Name = device.Name, ScannerObject = scanner });
				id++;
			}
			return list;
		}

		// The scan engine of the connected scanner read a barcode.
		public static void SimulateScan(string data, bool isQr)
		{
			var scanner = BarcodeSannerApp.API.Globals.ConnectedScanner;
			if (scanner == null || !scanner.IsConnected)
				return;
			BarcodeReceived?.Invoke(scanner, new BarcodeEventArgs(data, isQr ? BarcodeTypeQr : BarcodeTypeCode128, scanner.Id));
		}
	}
}
