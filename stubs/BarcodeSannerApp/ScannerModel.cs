// Stand-in of Zebra's Scanner Control sample library (BarcodeSannerApp.Model): a Bluetooth scanner that the Zebra scanner SDK reports and connects to.
using System;

namespace BarcodeSannerApp.Model
{
	public partial class Scanner
	{
		internal Scanner(int id, string name, string address)
		{
			Id = id;
			Name = name;
			Address = address;
		}

		public int Id { get; private set; }

		public string Name { get; private set; }

		public string Address { get; private set; }

		public bool IsConnected { get; private set; }

		public void Connect()
		{
			bool paired = false;
			foreach (var device in Android.Bluetooth.BluetoothAdapter.DefaultAdapter.BondedDevices)
				if (string.Equals(device.Address, Address, StringComparison.OrdinalIgnoreCase))
					paired = true;
			if (!paired)
				throw new InvalidOperationException("Scanner " + Name + " is not available");
			IsConnected = true;
		}

		public void Disconnect()
		{
			IsConnected = false;
		}
	}

	public partial class ScannerModel : Java.Lang.Object
	{
		public string Id { get; set; }

		public string Name { get; set; }

		public Scanner ScannerObject { get; set; }
	}
}
