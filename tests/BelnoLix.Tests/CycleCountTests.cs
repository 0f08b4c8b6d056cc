using System.Linq;
using Android.App;
using Communicator;
using DrameTia;
using Xunit;

namespace BelnoLix.Tests
{
	public class CycleCountTests
	{
		/// <summary>
		/// Codes and site ids of the data the server loads.
		/// </summary>
		const string GlassCleanerUpc = "012345678943";
		const string PotatoChipsUpc = "012345678929";
		const int ReceivingSite = 2;
		const int BinA0101 = 4;
		const int BinA0102 = 5;
		const int BinB0101 = 7;

		// Past the refused licence check the session goes on as a signed-in one.
		static void OpenMainMenu(AppFixture app)
		{
			app.OpenMainMenu();
			ElmetroActivityEx.loguedOut = false;
			for (int i = 0; i < 50 && !(Host.Top is NewMainActivity); i++)
				app.Do("screen");
			Assert.IsType<NewMainActivity>(Host.Top);
		}

		/// <summary>
		/// The first counted line of a detail at a site, or null when there is none, which the
		/// delete check relies on.
		/// </summary>
		static Row CountedLine(AppFixture app, int detailId, int siteId)
		{
			return app.Server.State["cyclecountlines"].Rows.FirstOrDefault(x => x.Int("detail") == detailId && x.Int("site") == siteId);
		}

		static double OnHand(AppFixture app, int siteId, int productId, string qr = "")
		{
			var row = CommandHandlers.FindInventory(app.Server.State, siteId, productId, qr, 0);
			return row == null ? 0 : row.Double("qty");
		}

		// The scanner and the saves answer from worker threads: the screen is read again until the expected one is on top.
		static string WaitFor<T>(AppFixture app, string screen) where T : Activity
		{
			for (int i = 0; i < 50 && !(Host.Top is T); i++)
				screen = app.Do("screen");
			Assert.True(Host.Top is T, screen);
			return screen;
		}

		static string Scan(AppFixture app, string code)
		{
			// Every scan, of a product or of a site, opens the add screen.
			return WaitFor<CycleCountAddActivity>(app, app.Do("scan " + code));
		}

		/// <summary>
		/// T is the screen the save must lead back to.
		/// </summary>
		static string Save<T>(AppFixture app, string qty) where T : Activity
		{
			app.Do("type qtyET " + qty);
			return WaitFor<T>(app, app.Do("tap saveButton"));
		}

		static string Count(AppFixture app, string upc, string qty)
		{
			Scan(app, upc);
			return Save<CycleCountByLocationActivity>(app, qty);
		}

		/// <summary>
		/// addButton opens the sites list, and scanning "siteid=N" picks the site to count.
		/// </summary>
		static string CountAtSite(AppFixture app, int siteId, string qty)
		{
			WaitFor<CycleCountSitesListActivity>(app, app.Do("tap addButton"));
			Scan(app, "siteid=" + siteId);
			return Save<CycleCountByProductActivity>(app, qty);
		}

		[Fact]
		public void ByLocation_ScanTwoProducts_CountsAndAsksForRecount()
		{
			using (var app = new AppFixture())
			{
				OpenMainMenu(app);

				var screen = app.Do("start CycleCountByLocationActivity SiteIdIntent=" + BinA0102);
				Assert.True(screen.Contains("A-01-02"), screen);
				Assert.True(screen.Contains("Glass Cleaner 750ml | Task: CC-1001 | Count"), screen);
				Assert.True(screen.Contains("Potato Chips 200g | Lot=LOT-PC-11 | Task: CC-1001 | Count"), screen);

				screen = Count(app, GlassCleanerUpc, "30");
				Assert.True(screen.Contains("Glass Cleaner 750ml | Task: CC-1001 | Count | COUNTED | Counted Qty: | 30"), screen);

				Scan(app, PotatoChipsUpc);
				// With no value the field is left empty, and the save is refused.
				app.Do("type qtyET");
				screen = app.Do("tap saveButton");
				Assert.True(screen.Contains("The qty field cannot be empty."), screen);
				app.Do("dialog positive");

				screen = Save<CycleCountByLocationActivity>(app, "58");
				// 58 against the 60 expected asks for a recount; the glass cleaner's 30 was final
				// at once.
				Assert.True(screen.Contains("Potato Chips 200g | Lot=LOT-PC-11 | Task: CC-1001 | Count | Lot: LOT-PC-11 | RECOUNT | Counted Qty: | 58"), screen);

				var chips = CountedLine(app, 3, BinA0102);
				Assert.Equal("QR-0003", chips["qr"]);
				Assert.Equal(60, chips.Double("expected"));
				Assert.Equal(58, chips.Double("counted"));
				Assert.Equal("counted=1", chips["extrafields"]);
				Assert.Equal("counted=1|finalized=1", CountedLine(app, 2, BinA0102)["extrafields"]);

				// A second count equal to the first is accepted, though it still differs from the
				// 60 expected.
				screen = Count(app, PotatoChipsUpc, "58");
				Assert.True(screen.Contains("Lot: LOT-PC-11 | COUNTED | Counted Qty: | 58"), screen);
				Assert.Equal("counted=2|finalized=1", CountedLine(app, 3, BinA0102)["extrafields"]);
				// Counting alone leaves the inventory at 60.
				Assert.Equal(60, OnHand(app, BinA0102, 3, "QR-0003"));
			}
		}

		[Fact]
		public void ByLocation_CountButtonOfARow_OpensTheCount()
		{
			using (var app = new AppFixture())
			{
				OpenMainMenu(app);
				app.Do("start CycleCountByLocationActivity SiteIdIntent=" + BinA0102);

				// On this screen addButton opens the count.
				WaitFor<CycleCountAddActivity>(app, app.Do("tap addButton"));
			}
		}

		[Fact]
		public void ByProduct_CountsEachSite_AndDeletesACountedLine()
		{
			using (var app = new AppFixture())
			{
				OpenMainMenu(app);

				// Product 2 of master detail 1 is the sparkling water, counted in receiving and in
				// A-01-01.
				var screen = app.Do("start CycleCountByProductActivity MasterDetId=1 ProdIdIntent=2");
				Assert.True(screen.Contains("Sparkling Water 500ml"), screen);
				Assert.True(screen.Contains("row 0: Receiving | Count"), screen);
				Assert.True(screen.Contains("row 1: A-01-01 | Count"), screen);

				screen = CountAtSite(app, BinA0101, "48");
				Assert.True(screen.Contains("A-01-01 | Count | COUNTED"), screen);

				// 20 differs from the expected qty, so a recount is asked for while the line is
				// already stored.
				screen = CountAtSite(app, ReceivingSite, "20");
				Assert.True(screen.Contains("CycleCountByProductActivity"), screen);
				Assert.True(screen.Contains("Receiving | Count | RECOUNT"), screen);
				Assert.NotNull(CountedLine(app, 1, ReceivingSite));

				// Undoing the counted line deletes only the receiving line; the A-01-01 line
				// stays.
				screen = app.Do("tap countedButton");
				Assert.True(screen.Contains("CycleCountAddActivity"), screen);
				app.Do("tap undoBtn");
				screen = WaitFor<CycleCountByProductActivity>(app, app.Do("dialog positive"));
				Assert.True(screen.Contains("row 0: Receiving | Count"), screen);
				Assert.DoesNotContain("RECOUNT", screen);
				Assert.Null(CountedLine(app, 1, ReceivingSite));
				Assert.NotNull(CountedLine(app, 1, BinA0101));
			}
		}

		[Fact]
		public void OutOfStock_SetToZero_CountsZeroInTheWarehouse()
		{
			using (var app = new AppFixture())
			{
				OpenMainMenu(app);

				var screen = app.Do("start CycleCountOutOfStockActivity");
				Assert.True(screen.Contains("Mixed Nuts | Lot=LOT-NUT-9 | Task: CC-1002 | Actions"), screen);
				Assert.True(screen.Contains("Orange Juice 1L | Lot=LOT-OJ-2399 | Task: CC-1002 | Actions"), screen);

				// addBtn sets every listed line to 0 at once.
				screen = app.Do("tap addBtn");
				Assert.True(screen.Contains("Mixed Nuts | Lot=LOT-NUT-9 | Task: CC-1002 | Ready to finalize | 0"), screen);
				Assert.True(screen.Contains("Orange Juice 1L | Lot=LOT-OJ-2399 | Task: CC-1002 | Ready to finalize | 0"), screen);

				foreach (int detail in new[] { 5, 6 })
				{
					// Lines for details 5 and 6 are stored at site 1, and no other line exists.
					var line = CountedLine(app, detail, 1);
					Assert.NotNull(line);
					Assert.Equal(0, line.Double("counted"));
				}
				Assert.Equal(2, app.Server.State["cyclecountlines"].Rows.Count);
			}
		}

		[Fact]
		public void Finalize_InventoryTakesTheCountedQuantities()
		{
			using (var app = new AppFixture())
			{
				OpenMainMenu(app);

				app.Do("start CycleCountByProductActivity MasterDetId=1 ProdIdIntent=2");
				CountAtSite(app, BinA0101, "48");
				// Two equal counts of 22 are accepted, as the chips' two counts of 58 were.
				CountAtSite(app, ReceivingSite, "22");
				var screen = CountAtSite(app, ReceivingSite, "22");
				Assert.True(screen.Contains("Receiving | Count | COUNTED"), screen);
				// Back leaves the by-product screen before the cycle count list opens.
				app.Do("key Back");

				screen = app.Do("start CycleCountActivity");
				// warningLayout shows while counted lines wait to be finalized.
				Assert.True(screen.Contains("LinearLayout warningLayout"), screen);
				Assert.DoesNotContain("warningLayout (gone)", screen);

				screen = WaitFor<CycleCountSummaryActivity>(app, app.Do("tap warningLayout"));
				Assert.True(screen.Contains("CycleCountSummaryActivity"), screen);
				// Total 70 = 48 in A-01-01 + 22 in receiving.
				Assert.True(screen.Contains("Sparkling Water 500ml | CC-1001 | Total Counted: 70 | A-01-01 | Counted Qty: 48 | COUNTED | Receiving | Counted Qty: 22 | COUNTED"), screen);

				screen = WaitFor<CycleCountActivity>(app, app.Do("tap finalizeButton"));
				Assert.True(screen.Contains("CycleCountActivity"), screen);
				Assert.DoesNotContain("Sparkling Water", screen);

				// Finalizing writes the counted quantities into the inventory.
				Assert.Equal(22, OnHand(app, ReceivingSite, 2));
				Assert.Equal(48, OnHand(app, BinA0101, 2));
				Assert.Equal(1, app.Server.State["cyclecountdetails"].ById(1).Int("status"));
				Assert.Equal(0, app.Server.State["cyclecounttasks"].ById(1).Int("status"));
			}
		}
	}
}
