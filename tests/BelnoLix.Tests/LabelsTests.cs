using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Android.App;
using DrameTia;
using Xunit;

namespace BelnoLix.Tests
{
	public class LabelsTests
	{
		/// <summary>
		/// The entry is the printer's name and its address split by '|'. It is written as the only
		/// paired device, and PrinterFile takes its output file name from the name part.
		/// </summary>
		const string LabelPrinter = "ZQ520 Labels|AC:3F:A4:52:00:01";

		/// <summary>
		/// Null when no dialog is open or the top dialog is not an AlertDialog.
		/// </summary>
		static AlertDialog TopAlert()
		{
			return Host.TopDialog as AlertDialog;
		}

		static string PrinterFile(AppFixture app)
		{
			// For example "printer-ZQ520 Labels.zpl" under the app's data directory.
			return Path.Combine(app.DataDir, "printer-" + LabelPrinter.Split('|')[0] + ".zpl");
		}

		// Signed in past the refused licence check, and the paired label printer set up as a 4 inches ZPL printer.
		static string OpenMainMenuWithPrinter(AppFixture app)
		{
			app.SignIn("admin", "admin123");
			app.Do("dialog positive");
			// The paired list is written after sign-in and before the main menu and printer setup
			// are opened.
			File.WriteAllLines(Path.Combine(app.DataDir, Android.Bluetooth.BluetoothAdapter.PairedDevicesFileName), new[] { LabelPrinter });
			var screen = app.Do("start LoadingForMain");
			Assert.True(Host.Top is NewMainActivity, screen);

			app.Do("start SetupPrinterActivity");
			app.Do("check zpl");
			app.Do("check fourInches");
			app.Do("tap saveBtn");
			app.Do("dialog positive");
			// The setting holds the printer class's full type name. The ZPL and 4 inches choices
			// together select ZebraFourInchesPrinter.
			Assert.Equal(typeof(ZebraFourInchesPrinter).FullName, Config.PrinterToUse);

			return app.Do("start NewMainActivity");
		}

		// Main menu -> Print Labels -> products, searched for "juice" -> the orange juice's label screen.
		static string OpenOrangeJuiceLabel(AppFixture app)
		{
			var screen = app.Do("tap printLayout");
			Assert.True(screen.Contains("PrintLabelTypeActivity"), screen);
			screen = app.Do("tap itemLabel");
			Assert.True(screen.Contains("StartPrintLabelActivity"), screen);
			// Before the search the list shows every product. Row 5 is checked here so the
			// filtering below is seen to narrow it.
			Assert.True(screen.Contains("row 5: Sparkling Water 500ml"), screen);

			app.Do("tap searchLayout");
			app.Do("type searchBar juice");
			screen = app.Do("ime searchBar");
			Assert.True(screen.Contains("searchedText \"juice\""), screen);
			Assert.True(screen.Contains("row 0: Orange Juice 1L"), screen);
			// The search leaves a single row, so item 0 is the orange juice.
			Assert.DoesNotContain("row 1:", screen);

			screen = app.Do("item listView 0");
			Assert.True(screen.Contains("NewPrintLabelActivity"), screen);
			Assert.True(screen.Contains("tvProductName \"Orange Juice 1L\""), screen);
			return screen;
		}

		[Fact]
		public void ProductLabel_ThreeCopiesWithLotAndExpiration_ReachThePrinter()
		{
			using (var app = new AppFixture())
			{
				OpenMainMenuWithPrinter(app);
				OpenOrangeJuiceLabel(app);

				// Parameter rows follow the quantity and UoM rows: Lot (text) then Expiration (month, day, year spinners).
				app.Do("type parameterLayout/2/2 LOT-OJ-7");
				// Spinner positions are zero-based. As the asserts below show, 10 selects
				// November, 14 the 15th, and 12 the year two ahead of the current one.
				app.Do("item parameterLayout/3/2/0 10");
				app.Do("item parameterLayout/3/2/1 14");
				var screen = app.Do("item parameterLayout/3/2/2 12");
				// Built from the clock, so the expected year moves with the date the test runs.
				var expiration = new DateTime(DateTime.Now.Year + 2, 11, 15);
				Assert.True(screen.Contains("selected: November"), screen);
				// The spacing is the spinner's padded text and must match exactly.
				Assert.True(screen.Contains("selected:   15"), screen);
				Assert.True(screen.Contains("selected:  " + expiration.Year), screen);
				app.Do("type qtyEditText 6");

				screen = app.Do("tap buttonPrint");
				Assert.Equal("Labels to print", TopAlert().Title);
				// The third choice of the copies dialog gives three labels. Each label still shows
				// Qty: 6, so the copy count and the quantity are independent.
				screen = app.Do("dialog 2");
				Assert.Null(Host.TopDialog);

				var zpl = File.ReadAllText(PrinterFile(app));
				// Lazy match, so each ^XA...^XZ block is one label. Without
				// RegexOptions.Singleline a block that spans lines would not match. Only labels
				// naming the product are counted.
				var labels = Regex.Matches(zpl, @"\^XA.*?\^XZ").Cast<Match>().Select(x => x.Value).Where(x => x.Contains("Orange Juice 1L")).ToList();
				Assert.Equal(3, labels.Count);

				// The lot and the expiration are stored as separate qrvalues rows under one
				// uniqueid. The expiration is stored as DateTime ticks.
				var values = app.Server.State["qrvalues"].Rows.Where(x => x["value"] == "LOT-OJ-7").ToList();
				Assert.Single(values);
				string uniqueId = values[0]["uniqueid"];
				Assert.Contains(app.Server.State["qrvalues"].Rows, x => x["uniqueid"] == uniqueId && x["value"] == expiration.Ticks.ToString());

				foreach (var label in labels)
				{
					Assert.Contains("^FDOrange Juice 1L^FS", label);
					Assert.Contains("^FDUPC: 012345678905^FS", label);
					Assert.Contains("^FDQty: 6^FS", label);
					Assert.Contains("^FDLot: LOT-OJ-7^FS", label);
					Assert.Contains("^FDExpiration: " + expiration.ToShortDateString() + "^FS", label);
					// The QR code carries the product id and that shared uniqueid, not the lot
					// itself.
					Assert.Contains("^BQN,2,6^FD   ProductIdKey=1|QRKey=" + uniqueId + "|^FS", label);
				}
			}
		}

		[Fact]
		public void ProductLabel_WithoutTheMandatoryLot_SaysSoAndPrintsNothing()
		{
			using (var app = new AppFixture())
			{
				OpenMainMenuWithPrinter(app);
				OpenOrangeJuiceLabel(app);
				// Counted before printing, so the check below shows that the refusal stores no
				// values.
				int qrValues = app.Server.State["qrvalues"].Rows.Count();

				app.Do("tap buttonPrint");
				var screen = app.Do("dialog 0");

				Assert.True(screen.Contains("message: The Lot is mandatory"), screen);
				Assert.Equal(Host.Top.GetString(Resource.String.error), TopAlert().Title);
				Assert.DoesNotContain("Orange Juice", File.ReadAllText(PrinterFile(app)));
				Assert.Equal(qrValues, app.Server.State["qrvalues"].Rows.Count());
			}
		}

		[Fact]
		public void LocationLabels_TwoBinsOfThePickingArea_ReachThePrinter()
		{
			using (var app = new AppFixture())
			{
				OpenMainMenuWithPrinter(app);

				app.Do("tap printLayout");
				var screen = app.Do("tap locationLabel");
				Assert.True(screen.Contains("PrintLocationLabelActivity"), screen);
				Assert.True(screen.Contains("row 1: [ ]  | Picking Area"), screen);

				screen = app.Do("tap list/1/0/1");
				// Selecting the area row lists its bins, A-01-01 and A-01-02, unchecked.
				Assert.True(screen.Contains("row 1: [ ]  | Picking Area | [ ]  | A-01-01 | [ ]  | A-01-02"), screen);
				screen = app.Do("item list 1");
				// Choosing the area row checks the area and both of its bins.
				Assert.True(screen.Contains("row 1: [x]  | Picking Area | [x]  | A-01-01 | [x]  | A-01-02"), screen);

				app.Do("tap printButton");
				Assert.Equal("Labels to print", TopAlert().Title);
				app.Do("dialog 0");
				Assert.Null(Host.TopDialog);

				var zpl = File.ReadAllText(PrinterFile(app));
				var labels = Regex.Matches(zpl, @"\^XA.*?\^XZ").Cast<Match>().Select(x => x.Value).Where(x => x.Contains("SITEID=")).ToList();
				Assert.Equal(2, labels.Count);
				// Labels come out in bin order: A-01-01 is site 4 and A-01-02 is site 5.
				Assert.Contains("^FD   SITEID=4^FS", labels[0]);
				Assert.Contains("^FDA-01-01^FS", labels[0]);
				Assert.Contains("^FD   SITEID=5^FS", labels[1]);
				Assert.Contains("^FDA-01-02^FS", labels[1]);
				// Only the bins get labels; the area itself never reaches the printer.
				Assert.DoesNotContain("Picking Area", zpl);
			}
		}
	}
}
