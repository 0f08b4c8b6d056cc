using System.Linq;
using Android.App;
using Android.Widget;
using Communicator;
using Xunit;

namespace BelnoLix.Tests
{
	/// <summary>
	/// xUnit builds and disposes one instance per test, so Dispose runs after each test.
	/// </summary>
	public class CheckInTransferTests : System.IDisposable
	{
		// The saved activity chain of one test would be replayed by the next one's LoadingForMain.
		public void Dispose()
		{
			ForgetSavedActivities();
		}

		// Also the transfer file name that TransferEx keeps for the process: each test has its own data folder.
		static void ForgetSavedActivities()
		{
			DrameTia.ActivityState.States.Clear();
			if (System.IO.File.Exists(DrameTia.Config.ActivitiesStatePath))
				System.IO.File.Delete(DrameTia.Config.ActivitiesStatePath);
			typeof(DrameTia.TransferEx).GetField("fileName", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).SetValue(null, null);
			DrameTia.TransferEx.CurrentTransfer = null;
		}

		/// <summary>
		/// Ids of sites and products in the data the server loads from warehouse.txt.
		/// </summary>
		const int Receiving = 2;
		const int A0101 = 4;
		const int A0102 = 5;
		const int B0101 = 7;
		const int OrangeJuice = 1;
		const int SparklingWater = 2;

		/// <summary>
		/// A missing inventory row reads as 0, as it does for a bin that a transfer has emptied.
		/// </summary>
		static double OnHand(AppFixture app, int siteId, int productId, string qr = "")
		{
			var row = CommandHandlers.FindInventory(app.Server.State, siteId, productId, qr, 0);
			return row == null ? 0 : row.Double("qty");
		}

		/// <summary>
		/// This is null when the top dialog is no AlertDialog, so reading its Message then fails
		/// the test.
		/// </summary>
		static AlertDialog TopAlert()
		{
			return Host.TopDialog as AlertDialog;
		}

		// Past the licence check that refuses the stand-in, the session goes on as a signed-in one.
		static void OpenMainMenu(AppFixture app)
		{
			// Clearing first keeps LoadingForMain from replaying an earlier test's chain.
			ForgetSavedActivities();
			ContinueSessionOn<NewMainActivity>(app);
		}

		static void ContinueSessionOn<T>(AppFixture app) where T : Activity
		{
			app.OpenMainMenu();
			DrameTia.ElmetroActivityEx.loguedOut = false;
			// Reads the screen up to 50 times for T to come on top before the type is asserted.
			for (int i = 0; i < 50 && !(Host.Top is T); i++)
				app.Do("screen");
			Assert.IsType<T>(Host.Top);
		}

		// A QR label scanned: it reaches the screen on top the way the scanner SDK's event does.
		static string ScanQr(AppFixture app, string code)
		{
			// The cast fails when the screen on top takes no scans; the screen after the handler
			// ran is returned.
			return app.Phone.Run(() => ((DrameTia.ElmetroScanActivityEx)Host.Top).OnDecodeDataQR(new DrameTia.QRContainer(code), System.EventArgs.Empty));
		}

		// Check In: the sparkling water in receiving, qty typed on its line.
		static string TypeCheckInQty(AppFixture app, double qty)
		{
			OpenMainMenu(app);
			var screen = app.Do("tap checkLayout");
			Assert.Contains("NewCheckInActivity", screen);
			// Receiving holds 24 before the move; moving 10 leaves 14.
			Assert.Contains("OH: 24 Each", screen);

			app.Do("tap qtyBtn");
			app.Do("type edit_text " + qty);
			return app.Do("dialog positive");
		}

		// Transfer: the orange juice of lot QR-0001 in A-01-01, found by scanning its label on the product's sites.
		static string OpenOrangeJuiceInA0101(AppFixture app)
		{
			OpenMainMenu(app);
			app.Do("tap transferLayout");
			var screen = app.Do("tap label1");
			Assert.Contains("TransferActivity", screen);

			// Product 1 is OrangeJuice; its lot QR-0001 holds 36 in A-01-01, and the qty starts at
			// that.
			screen = ScanQr(app, "ProductIdKey=1|QRKey=QR-0001");
			Assert.Contains("TransferDetailsActivity", screen);
			Assert.Contains("Button qtyButton \"36\"", screen);
			return screen;
		}

		static string TypeTransferQty(AppFixture app, double qty)
		{
			app.Do("tap qtyButton");
			app.Do("type reasonEditText " + qty);
			return app.Do("dialog positive");
		}

		// A tap on the target site's row, as the finger reaches a row of the area's inner list.
		static string TapTargetSite(AppFixture app, string siteName)
		{
			return app.Phone.Run(() =>
			{
				var areas = Host.Top.FindViewById<ListView>(Host.IdOf("sitesLV"));
				foreach (var area in areas.LayoutRows())
				{
					var bins = area.FindViewById<ListView>(Host.IdOf("childrenListView"));
					// Only the first row of that name in each area is tapped.
					var row = bins.LayoutRows().FirstOrDefault(x => x.FindViewById<TextView>(Host.IdOf("nameTextView")).Text == siteName);
					if (row != null)
					{
						row.PerformClick();
						return;
					}
				}
				Assert.Fail("no site " + siteName + " on the screen");
			});
		}

		[Fact]
		public void CheckIn_PartOfReceivedProductToScannedBin_MovesItFromReceiving()
		{
			using (var app = new AppFixture())
			{
				var screen = TypeCheckInQty(app, 10);
				// A qty within the 24 on hand enables Continue.
				Assert.DoesNotContain("(disabled)", screen.Split('\n').First(x => x.Contains("continueBtn")));

				screen = app.Do("tap continueBtn");
				Assert.Contains("NewCheckInDetailListActivity", screen);
				Assert.Contains("Sparkling Water 500ml | UoM: Each | 10", screen);

				screen = app.Do("tap continueBtn");
				Assert.Contains("NewCheckInLocationActivity", screen);
				Assert.Contains("A-01-02", screen);

				screen = ScanQr(app, "bin=A0102");
				Assert.Contains("NewCheckInActivity", screen);
				Assert.Contains("OH: 14 Each", screen);

				// 24 - 10 = 14 left in receiving, 10 in A-01-02, and a single checkin movement.
				Assert.Equal(14, OnHand(app, Receiving, SparklingWater));
				Assert.Equal(10, OnHand(app, A0102, SparklingWater));
				var move = app.Server.State["movements"].Rows.Single();
				Assert.Equal("checkin", move["type"]);
				Assert.Equal(10, move.Double("qty"));
			}
		}

		[Fact]
		public void CheckIn_MoreThanInReceiving_ShowsTheMessageAndMovesNothing()
		{
			using (var app = new AppFixture())
			{
				// 30 is over the 24 in receiving.
				TypeCheckInQty(app, 30);

				Assert.Equal("You can move only 24 from Receiving. Do you want to adjust the qty and continue or cancel the process?", TopAlert().Message);
				var screen = app.Do("dialog negative");
				// Cancelling the adjust keeps Continue disabled and sends nothing to the server.
				Assert.Contains("Button continueBtn \"Continue\" (disabled)", screen);

				Assert.Equal(24, OnHand(app, Receiving, SparklingWater));
				Assert.Equal(0, OnHand(app, A0102, SparklingWater));
				Assert.Empty(app.Server.State["movements"].Rows);
			}
		}

		[Fact]
		public void Transfer_PartToOneSiteRestToAnother_SummaryThenSend_MovesTheQuantities()
		{
			using (var app = new AppFixture())
			{
				OpenOrangeJuiceInA0101(app);
				var screen = TypeTransferQty(app, 10);
				// Of the 36, 10 go to A-01-02; the other 26 stay for a second target.
				Assert.Contains("Button qtyButton \"10\"", screen);

				TapTargetSite(app, "A-01-02");
				Assert.Equal("Please confirm the selected location called A-01-02.", TopAlert().Message);
				screen = app.Do("dialog positive");
				Assert.Contains("NewTransferSummaryActivity", screen);
				Assert.Contains("From: A-01-01", screen);
				Assert.Contains("To: A-01-02", screen);

				app.Do("tap sendButton");
				Assert.Equal("Transfer sent successfully", TopAlert().Message);
				screen = app.Do("dialog positive");
				// After the first send the same screen stays open for the rest.
				Assert.Contains("TransferDetailsActivity", screen);
				Assert.Equal(26, OnHand(app, A0101, OrangeJuice, "QR-0001"));
				Assert.Equal(10, OnHand(app, A0102, OrangeJuice, "QR-0001"));

				// Scanning a bin label picks it as the target and goes straight to the summary for
				// the remaining 26.
				screen = ScanQr(app, "bin=B0101");
				Assert.Contains("NewTransferSummaryActivity", screen);
				Assert.Contains("Button qtyButton \"26\"", screen);
				Assert.Contains("To: B-01-01", screen);
				Assert.Contains("A-01-02 | Transferred Qty: 10", screen);

				app.Do("tap sendButton");
				Assert.Equal("Transfer sent successfully", TopAlert().Message);
				screen = app.Do("dialog positive");
				Assert.Contains("StartTransferActivity", screen);

				// The two sends empty A-01-01: 10 to A-01-02 and 26 to B-01-01, where the 120 of
				// lot QR-0002 are untouched.
				Assert.Equal(0, OnHand(app, A0101, OrangeJuice, "QR-0001"));
				Assert.Equal(10, OnHand(app, A0102, OrangeJuice, "QR-0001"));
				Assert.Equal(26, OnHand(app, B0101, OrangeJuice, "QR-0001"));
				Assert.Equal(120, OnHand(app, B0101, OrangeJuice, "QR-0002"));
				Assert.Equal(2, app.Server.State["movements"].Where("type", "transfer").Count);
			}
		}

		[Fact]
		public void Transfer_AfterAProcessRestart_ComesBackOnTransferSiteAndSends()
		{
			using (var app = new AppFixture())
			{
				OpenOrangeJuiceInA0101(app);

				// The process ends: its statics are gone, its files stay.
				Host.Reset();
				DrameTia.ActivityState.States.Clear();
				DrameTia.TransferEx.CurrentTransfer = null;
				DrameTia.Config.Initialized = false;
				// Unlike OpenMainMenu, this skips ForgetSavedActivities, so the saved chain on
				// disk is what brings the transfer screen back.
				ContinueSessionOn<TransferDetailsActivity>(app);

				var screen = app.Do("screen");
				Assert.Contains("Orange Juice 1L", screen);
				Assert.Contains("Lot: LOT-OJ-2401", screen);
				Assert.Contains("Button qtyButton \"36\"", screen);
				Assert.Contains("Backstock | B-01-01 | Back-stock | Product OH: 120", screen);

				TapTargetSite(app, "A-01-02");
				app.Do("dialog positive");
				app.Do("tap sendButton");
				Assert.Equal("Transfer sent successfully", TopAlert().Message);
				// The qty was left at 36, so all of the lot moves.
				Assert.Equal(36, OnHand(app, A0102, OrangeJuice, "QR-0001"));
			}
		}

		[Fact]
		public void Transfer_MoreThanThere_ShowsTheMessageAndMovesNothing()
		{
			using (var app = new AppFixture())
			{
				OpenOrangeJuiceInA0101(app);
				// 50 is over the 36 in A-01-01; cancelling keeps 36 and moves nothing.
				TypeTransferQty(app, 50);

				Assert.Equal("You can move only 36 from A-01-01. Do you want to adjust the qty and continue or cancel the process?", TopAlert().Message);
				var screen = app.Do("dialog negative");
				Assert.Contains("Button qtyButton \"36\"", screen);

				Assert.Equal(36, OnHand(app, A0101, OrangeJuice, "QR-0001"));
				Assert.Empty(app.Server.State["movements"].Rows);
			}
		}
	}
}
