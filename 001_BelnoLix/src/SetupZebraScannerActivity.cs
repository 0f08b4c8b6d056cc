/*
 * Runs a three-step pairing flow for a scanner. The first activity lists the phone's bonded
 * Bluetooth devices, lets the user pick one and remove its bond, then opens the second, which only
 * offers a button to the third. The third loads scanners from the SDK handler on each resume,
 * connects the chosen one on a worker thread while tracking the current connection in shared
 * static globals, and on finish writes the scanner's name and Id to a file before returning to the
 * main screen. Both adapters keep the picked row in SelectedDevice and show an image on that row.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Android.App;
using Android.Bluetooth;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using MetroUI;
using ElmetroMigration;
using DrameTia;
using System.Reflection;
using Java.Lang.Reflect;
using Java.Lang;
using BarcodeSannerApp.Model;

namespace BelnoLix
{
	[Activity(Label = "@string/setupScannerStep1")]
	public class SetupZebraScannerActivity : Activity
	{
		/// <summary>
		/// Wraps a bonded device as a Java object so GetItem can return it; AvailableDevices fills
		/// Name and Address but not Device.
		/// </summary>
		public class DeviceDescription : Java.Lang.Object
		{
			public string Address { get; set; }
			public string Name { get; set; }
			public BluetoothDevice Device { get; set; }
		}

		private class DevicesAdapter : BaseAdapter
		{
			private List<DeviceDescription> devices;
			private SetupZebraScannerActivity activity;
			/// <summary>
			/// Set by a row click and compared by reference in GetView, so only that exact instance
			/// shows its image.
			/// </summary>
			public DeviceDescription SelectedDevice { get; set; }

			public DevicesAdapter(SetupZebraScannerActivity context, List<DeviceDescription> dev)
			{
				activity = context;
				devices = dev;
			}

			public override int Count
			{
				get
				{
					return devices.Count;
				}
			}

			public override Java.Lang.Object GetItem(int position)
			{
				return devices[position];
			}
			public override long GetItemId(int position)
			{
				return position;
			}

			public override View GetView(int position, View convertView, ViewGroup parent)
			{
				// Reuses the recycled row when the list supplies one, so every field set below
				// must be reset for the new position.
				View view = convertView ?? activity.LayoutInflater.Inflate(Resource.Layout.complete_scanner_list, parent, false);
				TextView textView = view.FindViewById<TextView>(Resource.Id.textView);
				ImageView imageView = view.FindViewById<ImageView>(Resource.Id.imageView);

				var device = devices[position];
				textView.Text = device.Name;
				if (device == SelectedDevice)
				{
					imageView.Visibility = ViewStates.Visible;
				}
				else
				{
					imageView.Visibility = ViewStates.Invisible;
				}
				view.Tag = device;

				// Removing before adding keeps one click handler per row; a recycled view would
				// otherwise gain another handler each time it is rebound.
				view.Click -= View_Click;
				view.Click += View_Click;
				return view;
			}

			void View_Click(object sender, EventArgs e)
			{
				View view = sender as View;
				DeviceDescription dev = view.Tag as DeviceDescription;

				// Enables unpair and redraws every row so the image moves to the new selection.
				SelectedDevice = dev;
				activity.unpair.Enabled = true;
				NotifyDataSetChanged();
			}
		}

		BluetoothAdapter bluetoothAdapter;
		List<DeviceDescription> devices;
		private ListView listView;
		private DevicesAdapter adapter;
		private Button unpair;
		private Button doNotSeeDevice;

		protected override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);

			SetContentView(Resource.Layout.setup_scanner_step1);

			// DefaultAdapter is null on hardware without Bluetooth; EnableBluetooth and
			// AvailableDevices both check for that, giving an empty list.
			bluetoothAdapter = BluetoothAdapter.DefaultAdapter;
			EnableBluetooth();
			
			// The bonded list is read once here and not refreshed later in this activity.
			devices = AvailableDevices();

			listView = FindViewById<ListView>(Resource.Id.listViewParents);
			adapter = new DevicesAdapter(this, devices);
			listView.Adapter = adapter;

			unpair = FindViewById<Button>(Resource.Id.saveButton);
			doNotSeeDevice = FindViewById<Button>(Resource.Id.cancelButton);


			unpair.Enabled = false;
			unpair.Click += Unpair_Click;

			doNotSeeDevice.Click += DoNotSeeDevice_Click;
		}

		private void DoNotSeeDevice_Click(object sender, EventArgs e)
		{
			StartActivity(new Intent(this, typeof(SetupZebraScannerActivity2)));
		}

		private void Unpair_Click(object sender, EventArgs e)
		{
			var device = adapter.SelectedDevice;
			// SelectedDevice is set before this can run, since the button is enabled only from a
			// row click.
			UnpairDevice(device.Address);

			// Moves to the next step whether or not removing the bond succeeded; a failure only
			// shows a toast.
			StartActivity(new Intent(this, typeof(SetupZebraScannerActivity2)));
		}

		public void EnableBluetooth()
		{
			if (bluetoothAdapter != null && !bluetoothAdapter.IsEnabled)
			{
				bluetoothAdapter.Enable();
			}
		}

		public List<DeviceDescription> AvailableDevices()
		{
			var list = new List<DeviceDescription>();

			if (bluetoothAdapter != null)
			{
				var pairedDevices = bluetoothAdapter.BondedDevices;
				foreach (var device in pairedDevices)
				{
					list.Add(new DeviceDescription() { Name = device.Name, Address = device.Address });
				}
			}

			return list;
		}

		private void UnpairDevice(string address)
		{
			try
			{
				BluetoothDevice device = bluetoothAdapter.GetRemoteDevice(address);

				// removeBond is called by reflection on the remote device for this address; any
				// exception's message is shown in a long toast instead of propagating.
				Method m = device.Class.GetMethod("removeBond", null);
				m.Invoke(device, null);
			}
			catch (System.Exception e)
			{
				Toast.MakeText(this, e.Message, ToastLength.Long).Show();
			}
		}
    }

	[Activity(Label = "@string/setupScannerStep2")]
	public class SetupZebraScannerActivity2 : Activity
	{
		protected override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);
			SetContentView(Resource.Layout.setup_scanner_step2);

			Button continueButton = FindViewById<Button>(Resource.Id.saveButton);

			continueButton.Click += delegate 
			{
				StartActivity(new Intent(this, typeof(SetupZebraScannerActivity3)));
			};
		}
	}

	[Activity(Label = "@string/setupScannerStep3")]
	public class SetupZebraScannerActivity3 : ElmetroScanActivityEx
	{
		/// <summary>
		/// Same row behaviour as the first step's adapter, plus ReadOnly, which blocks selection
		/// changes once a connection has been made.
		/// </summary>
		private class DevicesAdapter : BaseAdapter
		{
			public List<ScannerModel> devices;
			private SetupZebraScannerActivity3 activity;
			public ScannerModel SelectedDevice { get; set; }

			public DevicesAdapter(SetupZebraScannerActivity3 context, List<ScannerModel> dev)
			{
				activity = context;
				devices = dev;
			}

			public override int Count
			{
				get
				{
					return devices.Count;
				}
			}

			public bool ReadOnly { get; internal set; }

			public override Java.Lang.Object GetItem(int position)
			{
				return devices[position];
			}
			public override long GetItemId(int position)
			{
				return position;
			}

			public override View GetView(int position, View convertView, ViewGroup parent)
			{
				View view = convertView ?? activity.LayoutInflater.Inflate(Resource.Layout.complete_scanner_list, parent, false);
				TextView textView = view.FindViewById<TextView>(Resource.Id.textView);
				ImageView imageView = view.FindViewById<ImageView>(Resource.Id.imageView);

				var device = devices[position];
				textView.Text = device.Name;
				if (device == SelectedDevice)
				{
					imageView.Visibility = ViewStates.Visible;
				}
				else
				{
					imageView.Visibility = ViewStates.Invisible;
				}
				view.Tag = device;

				view.Click -= View_Click;
				view.Click += View_Click;
				return view;
			}

			void View_Click(object sender, EventArgs e)
			{
				if (ReadOnly)
					return;

				View view = sender as View;
				ScannerModel dev = view.Tag as ScannerModel;

				SelectedDevice = dev;
				activity.connect.Enabled = true;
				NotifyDataSetChanged();
			}
		}

		/// <summary>
		/// Static, so it outlives this activity; OnResume replaces it with a fresh SDK list, and
		/// Finish_Click and Connect_Click search it.
		/// </summary>
		public static List<ScannerModel> customScannerList = new List<ScannerModel>();

		private ListView listView;
		private DevicesAdapter adapter;
		private Button doNotSeeDevice;
		private Button connect;
		private Button finish;

		protected override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);

			SetContentView(Resource.Layout.setup_scanner_step3);

			doNotSeeDevice = FindViewById<Button>(Resource.Id.saveButton);
			doNotSeeDevice.Click += DoNotSeeDevice_Click;

			connect = FindViewById<Button>(Resource.Id.cancelButton);
			connect.Enabled = false;
			connect.Click += Connect_Click;

			finish = FindViewById<Button>(Resource.Id.thirdButton);
			finish.Enabled = false;
			finish.Click += Finish_Click;
		}

		protected override void OnResume()
		{
			base.OnResume();

			// Runs on every resume, including the return from Bluetooth settings, and rebuilds the
			// adapter, which clears SelectedDevice and ReadOnly.
			customScannerList = ScannerControlApp.API.SdkHandler.GetScanerList();

			listView = FindViewById<ListView>(Resource.Id.listViewParents);
			adapter = new DevicesAdapter(this, customScannerList);
			listView.Adapter = adapter;
		}

		private void Finish_Click(object sender, EventArgs e)
		{
			// With nothing selected, falls back to the scanner whose Id matches the globally
			// connected one; if neither exists, finishing does nothing.
			var device = adapter.SelectedDevice ?? customScannerList.Find(x => x.Id == BarcodeSannerApp.API.Globals.ConnectedId);
			if (device == null)
				return;

			// The file ends up holding two lines, name then Id, replacing any earlier content.
			if (System.IO.File.Exists(Config.CurrentScannerPath))
				System.IO.File.Delete(Config.CurrentScannerPath);
			using (var file = new System.IO.StreamWriter(Config.CurrentScannerPath))
			{
				file.WriteLine(device.Name);
				file.WriteLine(device.Id);
			}

			GotoMainActivity();
		}

		private void DoNotSeeDevice_Click(object sender, EventArgs e)
		{
			var intent = new Intent();
			intent.SetAction(Android.Provider.Settings.ActionBluetoothSettings);
			// Opens the system Bluetooth settings; no result is read here, but OnResume reloads
			// the scanner list on return.
			StartActivityForResult(intent, 1);
		}

		private void Connect_Click(object sender, EventArgs e)
		{
			ScannerModel customScanner = adapter.SelectedDevice;

			// Indeterminate dialog shown on the UI thread; both outcomes of the worker dismiss it
			// through RunOnUiThread.
			ProgressDialog progressDialog = ProgressDialog.Show(this, GetString(Resource.String.wait), GetString(Resource.String.connectingNow), true);
			System.Threading.ThreadPool.QueueUserWorkItem(state =>
			{
				try
				{
					if (customScanner != null)
					{
						// Nothing is connected, marked by the "-1" Id and -1 row sentinels; e.g.
						// with globals "-1"/-1 and selected Id "5", scanner 5 is connected and its
						// list index and Id recorded.
						if (BarcodeSannerApp.API.Globals.ConnectedId != customScanner.Id && BarcodeSannerApp.API.Globals.ConnectedId == "-1" && BarcodeSannerApp.API.Globals.ConnectedRow == -1)
						{
							//Connect Device 
							try
							{
								customScanner.ScannerObject.Connect();
								BarcodeSannerApp.API.Globals.ConnectedScanner = customScanner.ScannerObject; 
								BarcodeSannerApp.API.Globals.ConnectedRow = customScannerList.FindIndex(x => x.Id == customScanner.Id);
								BarcodeSannerApp.API.Globals.ConnectedId = customScanner.Id;
							
							}
							catch
							{
								throw;
							}

						}
						else if (BarcodeSannerApp.API.Globals.ConnectedId != customScanner.Id && BarcodeSannerApp.API.Globals.ConnectedId != customScanner.Id
							&& BarcodeSannerApp.API.Globals.ConnectedScanner != null 
							&& BarcodeSannerApp.API.Globals.ConnectedScanner.Id != Convert.ToInt32(customScanner.Id))
						{
							// Reached when another scanner is connected; its numeric Id was
							// compared via Convert.ToInt32, which throws for a non-numeric Id into
							// the outer catch. Globals are reset to the sentinels before the new
							// connect, so a failed connect leaves nothing recorded as connected.
							try
							{
								//Disconnect previously connected device 
								BarcodeSannerApp.API.Globals.ConnectedScanner.Disconnect();
								BarcodeSannerApp.API.Globals.ConnectedScanner = null;
								BarcodeSannerApp.API.Globals.ConnectedId = "-1";
								BarcodeSannerApp.API.Globals.ConnectedRow = -1;

								customScanner.ScannerObject.Connect();
								BarcodeSannerApp.API.Globals.ConnectedScanner = customScanner.ScannerObject;
								BarcodeSannerApp.API.Globals.ConnectedId = customScanner.Id;
								BarcodeSannerApp.API.Globals.ConnectedRow = customScannerList.FindIndex(x => x.Id == customScanner.Id);
							
							}
							catch
							{
								throw;
							}
						}

					}
				}
				catch (System.Exception ex)
				{
					// Any failure, including a rethrown connect error, is logged and reported, and
					// the return skips enabling finish.
					Logger.CreateLog(ex);
					this.RunOnUiThread(() =>
					{
						progressDialog.Dismiss();
						this.DisplayDialog(this.GetString(Resource.String.attentionKeyWord), 
							"Error connecting the scanner. Please try again");
					});
					return;
				}

				// Also reached when no branch ran, e.g. the selected scanner is already connected
				// or none is selected; finish is enabled and the list becomes read-only so the
				// selection cannot change.
				this.RunOnUiThread(() =>
				{
					progressDialog.Dismiss();
					finish.Enabled = true;
					adapter.ReadOnly = true;
					adapter.NotifyDataSetChanged();
				});

			});
		}
	}
}
