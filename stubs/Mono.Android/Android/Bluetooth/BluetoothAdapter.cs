// Stand-in of Android's android.bluetooth.BluetoothAdapter: the paired devices are the lines "Name|Address" of bluetooth.txt in the device's data folder.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;

namespace Android.Bluetooth
{
	public sealed partial class BluetoothAdapter : Java.Lang.Object
	{
		public const string PairedDevicesFileName = "bluetooth.txt";

		static readonly object sync = new object();
		static readonly BluetoothAdapter defaultAdapter = new BluetoothAdapter();
		static readonly Regex addressPattern = new Regex("^[0-9A-F]{2}(:[0-9A-F]{2}){5}$");

		bool enabled = true;

		// The adapter's system service, read by apps through reflection for the adapter's own address.
		readonly AdapterService mService = new AdapterService();

		BluetoothAdapter() { }

		public static BluetoothAdapter DefaultAdapter => defaultAdapter;

		public bool IsEnabled
		{
			get { lock (sync) return enabled; }
		}

		/// <summary>
		/// The state changes at once and no state broadcast is sent; Android turns the adapter on
		/// or off asynchronously, passing through TurningOn or TurningOff.
		/// </summary>
		public bool Enable()
		{
			lock (sync) enabled = true;
			return true;
		}

		public bool Disable()
		{
			lock (sync) enabled = false;
			return true;
		}

		// Android 6 and later hide the adapter's own address behind this constant.
		public string Address => "02:00:00:00:00:00";

		public string Name => "Android";

		public BluetoothAdapterState State => IsEnabled ? BluetoothAdapterState.On : BluetoothAdapterState.Off;

		public bool IsDiscovering => false;

		public static bool CheckBluetoothAddress(string address) => address != null && addressPattern.IsMatch(address);

		// Raised with the address of a device that was unpaired: its links drop, as a real device's do.
		public static event Action<string> DeviceUnpaired;

		internal static void OnUnpaired(string address) => DeviceUnpaired?.Invoke(address);

		internal static string PairedDevicesFile => Path.Combine(Android.App.Host.DataDir, PairedDevicesFileName);

		public ICollection<BluetoothDevice> BondedDevices
		{
			get
			{
				if (!IsEnabled)
					return new List<BluetoothDevice>();
				var list = new List<BluetoothDevice>();
				foreach (var pair in ReadPaired())
					list.Add(new BluetoothDevice(pair.Key, pair.Value));
				return list;
			}
		}

		public BluetoothDevice GetRemoteDevice(string address)
		{
			if (!CheckBluetoothAddress(address))
				throw new ArgumentException(address + " is not a valid Bluetooth address");
			foreach (var pair in ReadPaired())
				if (string.Equals(pair.Value, address, StringComparison.OrdinalIgnoreCase))
					return new BluetoothDevice(pair.Key, pair.Value);
			return new BluetoothDevice(null, address);
		}

		internal static List<KeyValuePair<string, string>> ReadPaired()
		{
			var list = new List<KeyValuePair<string, string>>();
			lock (sync)
			{
				var file = PairedDevicesFile;
				if (!File.Exists(file))
					return list;
				foreach (var raw in File.ReadAllLines(file))
				{
					var line = raw.Trim();
					if (line.Length == 0 || line.StartsWith("#"))
						continue;
					int bar = line.LastIndexOf('|');
					if (bar < 0)
						continue;
					var address = line.Substring(bar + 1).Trim().ToUpperInvariant();
					if (!CheckBluetoothAddress(address))
						continue;
					list.Add(new KeyValuePair<string, string>(line.Substring(0, bar).Trim(), address));
				}
			}
			return list;
		}

		internal static bool RemovePaired(string address)
		{
			lock (sync)
			{
				var file = PairedDevicesFile;
				if (!File.Exists(file))
					return false;
				var kept = new List<string>();
				bool removed = false;
				foreach (var raw in File.ReadAllLines(file))
				{
					int bar = raw.LastIndexOf('|');
					if (bar >= 0 && string.Equals(raw.Substring(bar + 1).Trim(), address, StringComparison.OrdinalIgnoreCase))
					{
						removed = true;
						continue;
					}
					kept.Add(raw);
				}
				if (removed)
					File.WriteAllLines(file, kept);
				return removed;
			}
		}

		public sealed partial class AdapterService : Java.Lang.Object
		{
			public string GetAddress() => DefaultAdapter.Address;
		}
	}

	public enum BluetoothAdapterState
	{
		Off = 10,
		TurningOn = 11,
		On = 12,
		TurningOff = 13,
	}
}
