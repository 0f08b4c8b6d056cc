/*
 * First step of the scanner setup: turns Bluetooth on if it is off, takes the bonded devices,
 * removes the bond of each whose name starts with "Socket CHS", then lets the user go on to
 * SetupSocketScannerActivity2. AvailableDevices must run before UnpairSocket, which filters the
 * list it fills. Without a Bluetooth adapter the list is empty and nothing is unpaired.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Android.Content.PM;
using Android.Graphics;
using Android.Bluetooth;

namespace BelnoLix
{
	[Activity (Label = "@string/setupScannerStep1")]			
	public class SetupSocketScannerActivity : Activity
	{
		/// <summary>
		/// Holds a device's name, address and paired flag; every entry built here has Paired set to
		/// true.
		/// </summary>
		public class DeviceDescriptionEx : Java.Lang.Object
		{
			public string Address { get; set; }
			public string Name { get; set; }
			public bool Paired { get; set; }
		}

		private BluetoothAdapter bluetoothAdapter;
		private List<DeviceDescriptionEx> devices;

		Button nextButton;

		protected override void OnCreate (Bundle bundle)
		{
			base.OnCreate (bundle);

			SetContentView(Resource.Layout.SetupSocketScanner);

			nextButton = FindViewById<Button>(Resource.Id.logoutBtnSetupScan);
			
			bluetoothAdapter = BluetoothAdapter.DefaultAdapter;

			EnableBluetooth ();

			devices = AvailableDevices ();

			UnpairSocket ();

			nextButton.Click += NextButtonClick;
		}

		protected void NextButtonClick (object o, EventArgs args)
		{
			var intent = new Intent (this, typeof(SetupSocketScannerActivity2));

			StartActivity (intent);
		}

		public List<DeviceDescriptionEx> AvailableDevices ()
		{			
			List<DeviceDescriptionEx> deviceList = new List<DeviceDescriptionEx> ();

			if (bluetoothAdapter != null) 
			{
				var pairedDevices = bluetoothAdapter.BondedDevices;
				// Loop through paired devices
				foreach (var device in pairedDevices)
				{
					deviceList.Add (new DeviceDescriptionEx { Name = device.Name, Address = device.Address, Paired = true });
				}
			}

		
			return deviceList;
		}

		public void EnableBluetooth ()
		{
			if (bluetoothAdapter != null && !bluetoothAdapter.IsEnabled)
			{
				bluetoothAdapter.Enable();
			}
		}

		public void UnpairSocket ()
		{
			string socketName = "Socket CHS";

			var socketDevices = devices.Where (x => x.Name.StartsWith (socketName));

			foreach (var socketDevice in socketDevices)
				UnpairDevice (socketDevice.Address);
		}

		/// <summary>
		/// Calls the device's removeBond method through Java reflection; any failure is shown as a
		/// long toast with the exception message, and the loop goes on with the next device.
		/// </summary>
		private void UnpairDevice(string address)
		{
			try
			{
				BluetoothDevice device = bluetoothAdapter.GetRemoteDevice(address);
				var method = device.Class.GetMethod("removeBond", null);
				method.Invoke(device, null);
			}
			catch (Exception e)
			{
				Toast.MakeText(this, e.Message, ToastLength.Long).Show();
			}
		}

		protected override void OnDestroy ()
		{
			base.OnDestroy ();

			// Detaches the click handler and disposes the button before forcing a garbage
			// collection.
			if (nextButton != null)
			{
				nextButton.Click -= NextButtonClick;
				nextButton.Dispose ();
			}
			nextButton = null;

			GC.Collect ();
		}
	}
}
