/*
 * Shows the device's own Bluetooth address as a Code 128 barcode for a scanner to read, then waits
 * for the scanner's connection event before letting the user finish. OnCreate resolves the address
 * and builds the bitmap; when no address is found it falls back to manual entry. OnStart and
 * OnPause attach and detach the DeviceConnected handler, which enables the finish button. Until
 * that happens, a key press asks for confirmation before leaving for the main screen.
 */
using System;
using System.Text;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Preferences;
using Android.Provider;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using DrameTia;
using Java.Lang.Reflect;
using Java.Lang;
using Android.Bluetooth;
using ZXing;
using ZXing.Common;
using ElmetroMigration;

namespace BelnoLix
{
	[Activity(Label = "@string/setupScannerStep4", ConfigurationChanges = Android.Content.PM.ConfigChanges.Orientation | Android.Content.PM.ConfigChanges.KeyboardHidden)]
	public class SetupSocketScannerActivity4 : ElmetroScanActivityEx
	{
		TextView bluetoothAddress;
		ImageView barcodeImg;
		Bitmap bm;
		Button finishButton;
		LinearLayout checkDigLayout;
		LinearLayout enterAddresslayout;
		EditText enteredAddr;
		Button generateButton;

		/// <summary>
		/// Holds the address with colons stripped; an empty value means it is not resolved yet, and
		/// once set GetBluetoothAddress returns it unchanged.
		/// </summary>
		string address = "";

		protected override void OnCreate(Bundle bundle)
		{
			base.OnCreate(bundle);
			SetContentView(Resource.Layout.setup_scanner_step4);

			bluetoothAddress = FindViewById<TextView>(Resource.Id.bluetoothAddress);
			barcodeImg = FindViewById<ImageView>(Resource.Id.barcodeImg);
			finishButton = FindViewById<Button>(Resource.Id.finishButton);
			checkDigLayout = FindViewById<LinearLayout>(Resource.Id.checkDigLayout);
			enterAddresslayout = FindViewById<LinearLayout>(Resource.Id.enterAddresslayout);
			enteredAddr = FindViewById<EditText>(Resource.Id.enteredAddr);
			generateButton = FindViewById<Button>(Resource.Id.generateButton);

			address = GetBluetoothAddress();
			// No address could be read, so the entry row is shown and the barcode is built only
			// when generate is pressed; the typed text loses its colons but is not upper-cased or
			// checked.
			if (string.IsNullOrEmpty(address))
			{
				enterAddresslayout.Visibility = Android.Views.ViewStates.Visible;
				generateButton.Click += delegate
				{
					address = enteredAddr.Text.Replace(":", "");
					// Appends to the label's existing text from the layout rather than replacing
					// it.
					bluetoothAddress.Text += address;
					CreateBarcode();
					
					if (bm != null)
					{
						barcodeImg.SetImageBitmap(bm);
					}
				};
			}
			else
			{
				bluetoothAddress.Text += address;
				CreateBarcode();
			}

			// Only the automatic path has a bitmap at this point; on the manual path bm stays null
			// until generate is clicked.
			if (bm != null)
			{
				barcodeImg.SetImageBitmap(bm);
			}

			// Stays disabled until ConnectedDevice runs.
			finishButton.Enabled = false;
			finishButton.Click += FinishClick;

			if (socketScanner != null)
				socketScanner.DeviceConnected += ConnectedDevice;
		}

		protected override void OnStart()
		{
			base.OnStart();

			// Re-attaches the handler that OnPause removes, so events after a pause and restart
			// still reach ConnectedDevice.
			if (socketScanner != null)
				socketScanner.DeviceConnected += ConnectedDevice;
		}

		protected override void OnPause()
		{
			base.OnPause();

			if (socketScanner != null)
				socketScanner.DeviceConnected -= ConnectedDevice;
		}

		/// <summary>
		/// Consumes every key, not only back: before a scanner has connected it asks for
		/// confirmation, and the yes handler detaches the event before leaving; once connected it
		/// goes straight to the main screen.
		/// </summary>
		public override bool OnKeyDown([GeneratedEnum] Keycode keyCode, KeyEvent e)
		{
			if (!finishButton.Enabled)
			{
				this.DisplayDialog(this.GetString(Resource.String.attentionKeyWord), this.GetString(Resource.String.scannerNotConfigured),
						false, this.GetString(Resource.String.yesKeyWord), this.GetString(Resource.String.noKeyWord),
						(a, b) => {
							if (socketScanner != null)
								socketScanner.DeviceConnected -= ConnectedDevice;
							GotoMainActivity();
						},
						(a, b) => {
						});
				return true;
			}

			GotoMainActivity();
			return true;
		}

		string GetBluetoothAddress() 
		{
			if (!string.IsNullOrEmpty(address) && address.Length > 0)
			{
				return address;
			}

			// Stays empty if every lookup fails, which sends OnCreate down the manual-entry path.
			string bdAddress = string.Empty;
			// From API 23 the adapter's Address property is not used; the address comes from the
			// adapter's private mService field and its getAddress method via reflection, and any
			// exception is swallowed.
			if ((int)Build.VERSION.SdkInt >= 23) {
				BluetoothAdapter bluetoothAdapter = BluetoothAdapter.DefaultAdapter;
				try {
					Java.Lang.Reflect.Field mServiceField = bluetoothAdapter.Class.GetDeclaredField("mService");
					mServiceField.Accessible = true;

					Java.Lang.Object btManagerService = mServiceField.Get(bluetoothAdapter);

					if (btManagerService != null)
					{
						bdAddress = btManagerService.Class.GetMethod("getAddress").Invoke(btManagerService).ToString();
						bdAddress = bdAddress.Replace(":", "").ToUpper();
					}
				}
				catch { }
			} else {
				// Older versions try a cached bdaddress preference first, then the adapter
				// address, then the secure setting when the adapter reports the fixed
				// 02:00:00:00:00:00 value.
				string temp = PreferenceManager.GetDefaultSharedPreferences(this).GetString("bdaddress", null);
				if (temp == null) {
					BluetoothAdapter bluetoothAdapter = BluetoothAdapter.DefaultAdapter;
					if (bluetoothAdapter != null) {
						temp = bluetoothAdapter.Address;
						if (temp.Equals("02:00:00:00:00:00"))
							temp = Settings.Secure.GetString(ContentResolver, "bluetooth_address");
						if (temp != null)
							bdAddress = temp.Replace(":","").ToUpper();
					}
				}

				if (temp != null)
					bdAddress = temp.Replace(":", "").ToUpper();
			}
			return bdAddress;
		}

		void CreateBarcode()
		{
			var metrics = new DisplayMetrics();
			WindowManager.DefaultDisplay.GetMetrics(metrics);

			int dpi = (int)metrics.Xdpi;

			// For address A1B2C3D4E5F6 the encoded text is #FNIA1B2C3D4E5F6#.
			string textToEncode = "#FNI" + address + "#";

			// Sizes are pixels derived from the horizontal dpi; GetBarcodeCode takes height before
			// width, so a 400 dpi screen yields a barcode 1600 pixels wide and 400 tall.
			int height = dpi * 4;
			int weight = dpi;

			bm = GetBarcodeCode(textToEncode, weight, height);
		}

		private Android.Graphics.Bitmap GetBarcodeCode(string s, int imgHeight, int imgWeight)
		{
			// The writer may return a matrix of a different size than requested, so the loop uses
			// the matrix dimensions.
			BitMatrix bitMatrix = (new MultiFormatWriter()).encode(s, ZXing.BarcodeFormat.CODE_128, imgWeight, imgHeight);
			int width = bitMatrix.Width;
			int height = bitMatrix.Height;
			int[] pixels = new int[width * height];

			for (int y = 0; y < height; y++)
			{
				for (int x = 0; x < width; x++)
				{
					// Set modules become opaque black and others opaque white; converting through
					// long then int turns the ARGB constants into the signed ints SetPixels
					// expects, stored row-major at y * width + x.
					if (bitMatrix[x, y])
						pixels[y * width + x] = (int)Convert.ToInt64(0xff000000);
					else
						pixels[y * width + x] = (int)Convert.ToInt64(0xffffffff);
				}
			}

			Bitmap bitmap = Android.Graphics.Bitmap.CreateBitmap(width, height, Android.Graphics.Bitmap.Config.Argb8888);
			bitmap.SetPixels(pixels, 0, width, 0, 0, width, height);
			return bitmap;
		}

		protected void ConnectedDevice(object o, EventArgs args) {
			// The event may arrive off the UI thread, so the dialog and button change are posted
			// to it.
			this.RunOnUiThread(() =>
			{
				this.DisplayDialog(this.GetString(Resource.String.infoKeyWord), this.GetString(Resource.String.scannerConfSuccess));
				finishButton.Enabled = true;
			});

		}

		protected void FinishClick(object o, EventArgs args)
		{
			GotoMainActivity();
		}

		public override void OnDecodeData(object sender, EventArgs e)
		{
			this.RunOnUiThread(() => {
				// The decoded text arrives as the sender object, not in the event args.
				string data = (string)sender;
				this.DisplayDialog(this.GetString(Resource.String.DialogBarcodeTitle), data);
			});
		}

		protected override void OnDestroy()
		{
			base.OnDestroy();

			if (finishButton != null)
			{
				finishButton.Click -= FinishClick;
				finishButton.Dispose();
			}
			finishButton = null;
			if (bluetoothAddress != null)
				bluetoothAddress.Dispose();
			bluetoothAddress = null;
			if (barcodeImg != null)
				barcodeImg.Dispose();
			barcodeImg = null;
			if (checkDigLayout != null)
				checkDigLayout.Dispose();
			checkDigLayout = null;
			GC.Collect();
		}
	}
}
