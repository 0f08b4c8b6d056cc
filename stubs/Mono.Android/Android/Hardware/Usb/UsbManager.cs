// Stand-in of Android's android.hardware.usb.UsbManager: no USB devices are attached to the host device.
using System.Collections.Generic;

namespace Android.Hardware.Usb
{
	public partial class UsbManager : Java.Lang.Object
	{
		public IDictionary<string, UsbDevice> DeviceList { get; } = new Dictionary<string, UsbDevice>();
	}

	public partial class UsbDevice : Java.Lang.Object
	{
		public string DeviceName { get; set; }

		public int VendorId { get; set; }

		public int ProductId { get; set; }
	}
}
