using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Android.App;
using Android.Graphics;
using Android.Widget;
using DrameTia;
using Xunit;

namespace BelnoLix.Tests
{
	public class DevicesTests
	{
		/// <summary>
		/// Entries of the paired devices file, as "name|address"; PrinterFile uses the name part.
		/// </summary>
		const string ZebraScanner = "CS4070 Zebra|00:15:83:0A:11:22";
		const string SocketScanner = "Socket CHS 7Ci|00:06:66:71:33:44";
		const string LabelPrinter = "ZQ520 Labels|AC:3F:A4:52:00:01";
		const string ReportPrinter = "QLn420 Reports|AC:3F:A4:52:00:02";

		/// <summary>
		/// Overwrites the file, so only the listed devices are paired.
		/// </summary>
		static void Paired(AppFixture app, params string[] devices)
		{
			File.WriteAllLines(System.IO.Path.Combine(app.DataDir, Android.Bluetooth.BluetoothAdapter.PairedDevicesFileName), devices);
		}

		/// <summary>
		/// Besides saving the choice, this drops the scanner workers cached in static fields and
		/// the connected scanner, so the next screen starts the chosen one.
		/// </summary>
		static void UseScanner(ScannerToUse scanner)
		{
			Config.ScannerToUse = (int)scanner;
			Config.SaveSettings();
			foreach (var name in new[] { "socketScanner", "emdkWorker", "honeywellWorker", "zebraScanners" })
				typeof(ElmetroScanActivityEx).GetField(name, BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
			BarcodeSannerApp.API.Globals.ConnectedScanner = null;
			BarcodeSannerApp.API.Globals.ConnectedId = "-1";
			BarcodeSannerApp.API.Globals.ConnectedRow = -1;
		}

		static AlertDialog TopAlert()
		{
			return Host.TopDialog as AlertDialog;
		}

		/// <summary>
		/// The cast throws if the id belongs to another kind of view.
		/// </summary>
		static T View<T>(string id) where T : Android.Views.View
		{
			return (T)Host.Top.FindViewById(Host.IdOf(id));
		}

		static string PrinterFile(AppFixture app, string device)
		{
			// For LabelPrinter this gives DataDir/printer-ZQ520 Labels.zpl, the file that device's
			// output goes to.
			return System.IO.Path.Combine(app.DataDir, "printer-" + device.Split('|')[0] + ".zpl");
		}

		[Theory]
		[InlineData(ScannerToUse.SocketMobile)]
		[InlineData(ScannerToUse.EMDK)]
		[InlineData(ScannerToUse.ZebraSPP)]
		[InlineData(ScannerToUse.DatawedgeHoneywell)]
		public void Scan_ReachesSetupSocketScannerActivity4_ThroughSelectedScanner(ScannerToUse scanner)
		{
			using (var app = new AppFixture())
			{
				app.Launch();
				Paired(app, ZebraScanner, SocketScanner);
				// The two lines the Zebra setup writes for the remembered scanner, as
				// SetupZebraScanner_ConnectsThePairedScannerAndRemembersIt checks.
				File.WriteAllLines(Config.CurrentScannerPath, new[] { "CS4070 Zebra", "1" });
				UseScanner(scanner);

				var screen = app.Do("start SetupSocketScannerActivity4");
				Assert.Contains("SetupSocketScannerActivity4", screen);
				Assert.NotNull(View<ImageView>("barcodeImg").ImageBitmap);
				// Only Socket Mobile is set up at once, with finish enabled and a success message;
				// the others keep finish disabled.
				if (scanner == ScannerToUse.SocketMobile)
				{
					Assert.True(View<Button>("finishButton").Enabled);
					Assert.Equal(Host.Top.GetString(Resource.String.scannerConfSuccess), TopAlert().Message);
					app.Do("dialog positive");
				}
				else
				{
					Assert.False(View<Button>("finishButton").Enabled);
				}

				// Whatever the scanner, a plain code ends in the barcode dialog.
				app.Do("scan 0123456789012");

				Assert.Equal(Host.Top.GetString(Resource.String.DialogBarcodeTitle), TopAlert().Title);
				Assert.Equal("0123456789012", TopAlert().Message);
			}
		}

		[Fact]
		public void Scan_WorkerTellsQrAndGs1FromPlainCodes()
		{
			using (var app = new AppFixture())
			{
				app.Launch();
				UseScanner(ScannerToUse.DatawedgeHoneywell);
				object plain = null, structured = null;
				// The events pass the decoded value as sender: the raw string for plain codes, a
				// decoder for QR and GS1.
				var worker = new HoneywellWorker();
				worker.HandleData += (sender, e) => plain = sender;
				worker.HandleDataQR += (sender, e) => structured = sender;
				worker.OpenBarcodeReader();

				Device.Scanner.Scan("0123456789012");
				Assert.Equal("0123456789012", plain);
				Assert.Null(structured);

				Device.Scanner.Scan("bin=A-01-02|siteid=12|");
				var qr = Assert.IsType<QRContainer>(structured);
				Assert.True(qr.IsBin);

				// GS1 data comes through the same QR event.
				Device.Scanner.Scan("(01)09506000134352(10)LOT42");
				Assert.Equal("LOT42", Assert.IsType<GS1Decoder>(structured).Lot);

				// A text without key=value pairs still raises the QR event, with an invalid
				// container.
				Device.Scanner.Scan("qr:no key here");
				Assert.False(Assert.IsType<QRContainer>(structured).IsValid);

				// Reset, so a dropped scan shows as null.
				plain = null;
				// While IsWorking is set, scans are dropped.
				worker.IsWorking = true;
				Device.Scanner.Scan("999");
				Assert.Null(plain);
				worker.CloseBarcodeReader();
			}
		}

		[Fact]
		public void SetupScanner_ChoiceIsSavedAndSurvivesRestart()
		{
			using (var app = new AppFixture())
			{
				app.Launch();
				UseScanner(ScannerToUse.ZebraSPP);

				app.Do("start SetupScannerActivity");
				Assert.True(View<RadioButton>("zebraScanner").Checked);
				app.Do("check honeywell");
				app.Do("tap saveBtn");
				Assert.Equal((int)ScannerToUse.DatawedgeHoneywell, Config.ScannerToUse);

				// Changing the value in memory and clearing Initialized shows that the reopened
				// screen reads the saved setting.
				Config.ScannerToUse = (int)ScannerToUse.SocketMobile;
				Config.Initialized = false;
				app.Do("start SetupScannerActivity");
				Assert.Equal((int)ScannerToUse.DatawedgeHoneywell, Config.ScannerToUse);
				Assert.True(View<RadioButton>("honeywell").Checked);
				Assert.False(View<RadioButton>("zebraScanner").Checked);
			}
		}

		[Fact]
		public void SetupSocketScanner_StepsUnpairSocketAndShowPairingBarcode()
		{
			using (var app = new AppFixture())
			{
				app.Launch();
				Paired(app, SocketScanner, LabelPrinter);
				UseScanner(ScannerToUse.SocketMobile);

				app.Do("start SetupSocketScannerActivity");
				// Opening the setup unpairs Socket scanners and leaves other devices paired.
				Assert.DoesNotContain(Android.Bluetooth.BluetoothAdapter.DefaultAdapter.BondedDevices, x => x.Name.StartsWith("Socket CHS"));
				Assert.Single(Android.Bluetooth.BluetoothAdapter.DefaultAdapter.BondedDevices);

				Assert.Contains("SetupSocketScannerActivity2", app.Do("tap logoutBtnSetupScan"));
				Assert.Contains("SetupSocketScannerActivity3", app.Do("tap logoutBtnSetupScan2"));
				Assert.Contains("SetupSocketScannerActivity4", app.Do("tap logoutBtnSetupScan3"));

				Assert.EndsWith("020000000000", View<TextView>("bluetoothAddress").Text);
				Bitmap barcode = View<ImageView>("barcodeImg").ImageBitmap;
				Assert.NotNull(barcode);
				Assert.True(barcode.Width > 0 && barcode.Height > 0);
			}
		}

		[Fact]
		public void SetupZebraScanner_ConnectsThePairedScannerAndRemembersIt()
		{
			using (var app = new AppFixture())
			{
				app.Launch();
				Paired(app, ZebraScanner);
				UseScanner(ScannerToUse.ZebraSPP);
				// No scanner is remembered at the start, so the file checked below comes from this
				// run.
				if (File.Exists(Config.CurrentScannerPath))
					File.Delete(Config.CurrentScannerPath);

				app.Do("start SetupZebraScannerActivity");
				Assert.Equal(1, View<ListView>("listViewParents").Adapter.Count);
				Assert.False(View<Button>("saveButton").Enabled);
				// On these screens cancelButton and saveButton lead to the next step.
				Assert.Contains("SetupZebraScannerActivity2", app.Do("tap cancelButton"));
				Assert.Contains("SetupZebraScannerActivity3", app.Do("tap saveButton"));

				Assert.Equal(1, View<ListView>("listViewParents").Adapter.Count);
				// The row is clicked on the phone's side, as Do would do it.
				app.Phone.Run(() => View<ListView>("listViewParents").ClickRow(0));
				Assert.True(View<Button>("cancelButton").Enabled);
				app.Do("tap cancelButton");
				Assert.True(View<Button>("thirdButton").Enabled);
				Assert.True(BarcodeSannerApp.API.Globals.ConnectedScanner.IsConnected);

				app.Do("tap thirdButton");
				Assert.Equal(new[] { "CS4070 Zebra", "1" }, File.ReadAllLines(Config.CurrentScannerPath));
			}
		}

		[Fact]
		public void SetupPrinter_WithoutPairedDevice_SaysSo()
		{
			using (var app = new AppFixture())
			{
				app.Launch();
				app.Do("start SetupPrinterActivity");
				// Nothing is paired in this test.
				app.Do("tap saveBtn");

				Assert.Equal("There is no paired device", TopAlert().Message);
			}
		}

		[Fact]
		public void SetupPrinter_OnePairedPrinter_IsConfiguredAndReceivesZpl()
		{
			using (var app = new AppFixture())
			{
				app.Launch();
				Paired(app, LabelPrinter);
				app.Do("start SetupPrinterActivity");
				app.Do("check zpl");
				app.Do("check fourInches");
				app.Do("tap saveBtn");

				Assert.Equal(typeof(ZebraFourInchesPrinter).FullName, Config.PrinterToUse);
				Assert.Equal("AC:3F:A4:52:00:01", Config.LabelPrinterAddress);
				Assert.Equal("ZQ520 Labels", Config.LabelPrinterName);
				// Setup sends the printer a command that sets its language to zpl.
				Assert.Contains("! U1 setvar \"device.languages\" \"zpl\"", File.ReadAllText(PrinterFile(app, LabelPrinter)));

				var printer = (ZebraPrinter)PrinterProvider.CurrentPrinter();
				Assert.IsType<ZebraFourInchesPrinter>(printer);
				printer.PrintBarcode("0123456789012");
				// PrintBarcode sends a Code 128 label to the same printer's file.
				Assert.Contains("^XA^FO100,30^BCN,130^FD0123456789012^FS^XZ", File.ReadAllText(PrinterFile(app, LabelPrinter)));
			}
		}

		[Fact]
		public void SetupPrinter_SeveralPairedPrinters_AsksWhichOne()
		{
			using (var app = new AppFixture())
			{
				app.Launch();
				Paired(app, LabelPrinter, ReportPrinter);
				app.Do("start SetupPrinterActivity");
				app.Do("check zpl");
				app.Do("check threeInches");
				app.Do("tap saveBtn");

				// With two printers the choice lists their names in the file's order; item 1 is
				// the second printer, the only one written to.
				Assert.Equal(new[] { "ZQ520 Labels", "QLn420 Reports" }, TopAlert().Items);
				app.Do("dialog 1");

				Assert.Equal("AC:3F:A4:52:00:02", Config.LabelPrinterAddress);
				Assert.IsType<ZebraThreeInchesPrinter>(PrinterProvider.CurrentPrinter());
				Assert.True(File.Exists(PrinterFile(app, ReportPrinter)));
				Assert.False(File.Exists(PrinterFile(app, LabelPrinter)));
			}
		}

		[Fact]
		public void TestActivity_CircleProgressCountsTo100()
		{
			using (var app = new AppFixture())
			{
				app.Launch();
				app.Do("start TestActivity");
				var progress = View<Lsjwzh.Widget.MaterialLoadingProgressBar.CircleProgressBar>("progress2");
				var watch = Stopwatch.StartNew();
				// Polls every 200 ms for up to 30 s; the progress runs on its own.
				while (progress.Progress < 100 && watch.ElapsedMilliseconds < 30000)
					Thread.Sleep(200);
				Assert.Equal(100, progress.Progress);
			}
		}

		[Fact]
		public void Decoders_TellCode128Gs1AndQrApart()
		{
			using (var app = new AppFixture())
			{
				app.Launch();

				// QR containers are key=value pairs, each ended by '|'; bin makes it a bin label,
				// and siteid is read as a number.
				var bin = BarcodeDecoder.CreateDecoder("bin=A-01-02|binname=Aisle A|siteid=12|", BarcodeType.QR);
				Assert.IsType<QRContainer>(bin);
				Assert.True(bin.IsValid);
				Assert.True(bin.IsBin);
				Assert.Equal("A-01-02", bin.SiteCode);
				Assert.Equal(12, bin.SiteId);

				var product = BarcodeDecoder.CreateDecoder("ProductIdKey=7|QRKey=abc-123|", BarcodeType.QR);
				Assert.Equal(7, product.ProductId);
				Assert.Equal("abc-123", product.QRUniqueId);
				Assert.False(product.IsBin);

				// Text without that shape gives an invalid container.
				Assert.False(BarcodeDecoder.CreateDecoder("not a qr container", BarcodeType.QR).IsValid);

				// GS1 with application identifiers in brackets: 01 GTIN, 17 expiry (day 00 means
				// the month's last day), 10 lot, 30 count.
				var gs1 = (GS1Decoder)BarcodeDecoder.CreateDecoder("(01)09506000134352(17)260300(10)LOT42(30)12", BarcodeType.GS1);
				Assert.True(gs1.IsValid);
				Assert.Equal("09506000134352", gs1.Gtin);
				Assert.Equal("LOT42", gs1.Lot);
				Assert.Equal(new DateTime(2026, 3, 31), gs1.ExpirationDate);
				Assert.Equal(12, gs1.Qty);

				// ]C1 marks GS1-128; the group separator ends the variable-length lot; 3103 is net
				// weight with 3 decimals, so 001250 gives 1.25.
				var gs128 = BarcodeDecoder.CreateDecoder("]C1010950600013435217260300" + "10LOT42\u001d3103001250", BarcodeType.GS128);
				Assert.IsType<GS1_128Decoder>(gs128);
				var raw = (GS1Decoder)gs128;
				Assert.Equal("09506000134352", raw.Gtin);
				Assert.Equal("LOT42", raw.Lot);
				Assert.Equal(1.25, raw.Weight);

				// A cut-short GTIN is invalid.
				Assert.False(BarcodeDecoder.CreateDecoder("]C101095060", BarcodeType.GS128).IsValid);

				// An unknown code keeps its text and gets product id 0.
				var code128 = BarcodeDecoder.CreateDecoder("NO-SUCH-UPC", BarcodeType.Code128);
				Assert.IsType<Code128Decoder>(code128);
				Assert.Equal("NO-SUCH-UPC", code128.Data);
				Assert.Equal(0, code128.ProductId);
			}
		}
	}
}
