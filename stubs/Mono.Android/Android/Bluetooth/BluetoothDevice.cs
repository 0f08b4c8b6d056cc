// Stand-in of Android's android.bluetooth.BluetoothDevice: a paired device's name and address; its RFCOMM socket writes to a file named after the device.
using System;
using System.IO;

namespace Android.Bluetooth
{
	public enum Bond
	{
		None = 10,
		Bonding = 11,
		Bonded = 12,
	}

	public sealed partial class BluetoothDevice : Java.Lang.Object
	{
		internal BluetoothDevice(string name, string address)
		{
			Name = name;
			Address = address;
		}

		public string Name { get; private set; }

		public string Address { get; private set; }

		public Bond BondState => Name != null ? Bond.Bonded : Bond.None;

		/// <summary>
		/// The UUID is ignored in this stub; Android uses it to look up the service's RFCOMM
		/// channel on the remote device.
		/// </summary>
		public BluetoothSocket CreateRfcommSocketToServiceRecord(Java.Util.UUID uuid) => new BluetoothSocket(this);

		public BluetoothSocket CreateInsecureRfcommSocketToServiceRecord(Java.Util.UUID uuid) => new BluetoothSocket(this);

		// The hidden removeBond() call that apps reach through reflection: unpairs the device.
		public bool RemoveBond()
		{
			// The device is unpaired at once and the result is final; Android's removeBond only
			// starts the unpairing and reports the outcome later through a bond state broadcast.
			bool removed = BluetoothAdapter.RemovePaired(Address);
			if (removed)
			{
				Name = null;
				BluetoothAdapter.OnUnpaired(Address);
			}
			return removed;
		}

		public override bool Equals(object obj) => obj is BluetoothDevice d && string.Equals(d.Address, Address, StringComparison.OrdinalIgnoreCase);

		public override int GetHashCode() => Address.ToUpperInvariant().GetHashCode();

		public override string ToString() => Address;
	}

	// Connects only to a paired device; what is written goes to <DataDir>/printer-<Name>.zpl; the device sends nothing back.
	public sealed partial class BluetoothSocket : Java.Lang.Object
	{
		FileStream output;
		Stream input;

		internal BluetoothSocket(BluetoothDevice device)
		{
			RemoteDevice = device;
		}

		public BluetoothDevice RemoteDevice { get; private set; }

		public bool IsConnected { get; private set; }

		public static string OutputFileFor(string deviceName)
		{
			var name = deviceName ?? string.Empty;
			foreach (var c in Path.GetInvalidFileNameChars())
				name = name.Replace(c, '_');
			return Path.Combine(Android.App.Host.DataDir, "printer-" + name + ".zpl");
		}

		public void Connect()
		{
			if (IsConnected)
				return;
			if (!BluetoothAdapter.DefaultAdapter.IsEnabled)
				throw new Java.IO.IOException("Bluetooth is off");
			string name = null;
			foreach (var pair in BluetoothAdapter.ReadPaired())
				if (string.Equals(pair.Value, RemoteDevice.Address, StringComparison.OrdinalIgnoreCase))
					name = pair.Key;
			if (name == null)
				throw new Java.IO.IOException("read failed, socket might closed or timeout, read ret: -1");
			output = new FileStream(OutputFileFor(name), FileMode.Append, FileAccess.Write, FileShare.Read);
			input = new MemoryStream(new byte[0], false);
			IsConnected = true;
		}

		public Stream OutputStream
		{
			get
			{
				if (!IsConnected)
					throw new Java.IO.IOException("socket closed");
				return output;
			}
		}

		public Stream InputStream
		{
			get
			{
				if (!IsConnected)
					throw new Java.IO.IOException("socket closed");
				return input;
			}
		}

		public void Close()
		{
			IsConnected = false;
			if (output != null)
			{
				output.Dispose();
				output = null;
			}
			if (input != null)
			{
				input.Dispose();
				input = null;
			}
		}

		public override void Dispose()
		{
			Close();
			base.Dispose();
		}
	}
}
