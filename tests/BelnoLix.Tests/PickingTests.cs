/*
 * Drives the picking screens end to end against the in-process server state. Each test builds an
 * AppFixture, and most then open order SO-5001 through OpenFirstOrder. They act on the phone with
 * app.Do commands and TapIn taps, then read orders, lines, picks and inventory back through the
 * small State helpers. The constants are row ids of bins, totes, a dock and products in that
 * state, so assertions compare site and product fields against them. The helpers depend on order:
 * OpenChipsBin needs the order screen that OpenFirstOrder leaves on top, and PickChips needs the
 * bin screen that OpenChipsBin opens.
 */
using System;
using System.IO;
using System.Linq;
using Android.App;
using Android.Widget;
using Communicator;
using Device;
using DrameTia;
using Xunit;

namespace BelnoLix.Tests
{
	public class PickingTests
	{
		/// <summary>
		/// Site ids used by these tests: the two bins of SO-5001, the bin B-01-01 that a swap takes
		/// from, the totes reached through rows 0 and 1 of the tote list, and the dock that the
		/// located tote is sent to.
		/// </summary>
		const int BinA0101 = 4;
		const int BinA0102 = 5;
		const int BinB0101 = 7;
		const int ToteBlue = 14;
		const int ToteRed = 15;
		const int Dock2 = 17;
		/// <summary>
		/// Product ids as the inventory and order line rows store them; the UPC scans to Orange
		/// Juice, the first line of SO-5001.
		/// </summary>
		const int OrangeJuice = 1;
		const int PotatoChips = 3;
		const int MixedNuts = 4;
		const string OrangeJuiceUpc = "012345678905";

		static WarehouseState State(AppFixture app)
		{
			return app.Server.State;
		}

		static double OnHand(AppFixture app, int siteId, int productId)
		{
			// Adds qty over every inventory row for the site and product, so several rows at one
			// place count together; with no match Sum gives 0, which is what the emptied tote
			// reads in the undo test.
			return State(app)["inventory"].Where(x => x.Int("site") == siteId && x.Int("product") == productId).Sum(x => x.Double("qty"));
		}

		static Row Line(AppFixture app, string uniqueId)
		{
			// Looks an order line up by its uniqueid; SOD-UID-1 is the juice line and SOD-UID-2
			// the chips line.
			return State(app)["orderdetails"].Find("uniqueid", uniqueId);
		}

		static Row[] Picks(AppFixture app, string line)
		{
			// The picks of one line are the orderpicks rows whose master field holds that line's
			// uniqueid.
			return State(app)["orderpicks"].Where("master", line).ToArray();
		}

		// A tap on a view inside row N of a list (and inside row M of the list that row holds)
		static string TapIn(AppFixture app, string list, int row, string view, string subList = null, int subRow = 0)
		{
			// Runs on the phone's thread and returns the screen text that Run reports after the
			// click; row indexes the rows LayoutRows returns, so an index past the end throws
			// instead of tapping.
			return app.Phone.Run(() =>
			{
				var rowView = ((ListView)Phone.Find(list)).LayoutRows()[row];
				if (subList != null)
					rowView = ((ListView)rowView.FindViewById(Host.IdOf(subList))).LayoutRows()[subRow];
				rowView.FindViewById(Host.IdOf(view)).PerformClick();
			});
		}

		// Past the licence check that refuses the stand-in, the app's "logged out" flag stays set; screens that refresh in OnResume check it.
		// Opens SO-5001 (Corner Market: 6 Orange Juice at A-01-01, 12 Potato Chips at A-01-02) and puts it in a tote.
		static string OpenFirstOrder(AppFixture app, int toteRow = 0)
		{
			app.OpenMainMenu();
			ElmetroActivityEx.loguedOut = false;

			var list = app.Do("start NewOrderHeaderActivity");
			// The screen text is passed as the message, so a failed check prints what the list
			// showed.
			Assert.True(list.Contains("Corner Market | Pick #: PK-0001 | Order #: SO-5001"), list);

			// Row 0 of the list is SO-5001, and opening it lands on the order's confirmation
			// screen.
			var screen = app.Do("item listView 0");
			Assert.Contains("== PickOrderConfirmationActivity", screen);

			app.Do("menu pick_menu_alloc_cancel");
			// toteRow chooses the tote the order goes into: row 0 ends up as ToteBlue and row 1 as
			// ToteRed in the tests below.
			TapIn(app, "list", toteRow, "radioButton");
			return app.Do("tap doneButton");
		}

		// The bin screen of A-01-02, the second location of the order
		static string OpenChipsBin(AppFixture app)
		{
			// A-01-02 is row 1 of the location list, after A-01-01; the assertion stops the helper
			// early if the rows come in another order.
			var screen = TapIn(app, "detailsLV", 1, "linearLayout");
			Assert.Contains("TextView location_tv \"A-01-02\"", screen);
			return screen;
		}

		static string PickChips(AppFixture app, string qty)
		{
			// Row 0 of the bin screen's list is the chips line; the typed quantity is sent when
			// the dialog is confirmed, and an amount over the order comes back as an alert
			// instead.
			TapIn(app, "details_lv", 0, "addButton");
			app.Do("type qtyEditText " + qty);
			return app.Do("dialog positive");
		}

		[Fact]
		public void PickByProductAndBinMarkShortAndSend()
		{
			using (var app = new AppFixture())
			{
				State(app)["warehouses"].ById(1).Set("workflow", "");
				OpenFirstOrder(app);

				// The single scan picks the whole 6 ordered, so bin A-01-01 goes from 36 to 30; 36
				// is the amount the undo test restores.
				app.Do("scan " + OrangeJuiceUpc);
				Assert.Equal(6, Picks(app, "SOD-UID-1").Sum(x => x.Double("qty")));
				Assert.Equal(30, OnHand(app, BinA0101, OrangeJuice));

				OpenChipsBin(app);
				// Picking 10 of the 12 ordered leaves the line partly picked, and A-01-02 goes
				// from 60 to 50, as asserted at the end.
				var bin = PickChips(app, "10");
				Assert.Contains("Total Picked: 10 | Partially Picked", bin);

				// Item 2 of the line's action menu records the short reason; the differences
				// screen shows it as Out of stock and the line stores it as reason 1.
				TapIn(app, "details_lv", 0, "actionButton");
				app.Do("dialog 2");
				app.Do("tap doneButton");

				// Because the chips are short, sending passes through the differences summary
				// before the tote is located; the tote test picks all 12 and goes straight to
				// locating.
				var differences = app.Do("tap sendButton");
				Assert.Contains("== PickingDifferencesSummaryActivity", differences);
				Assert.Contains("Potato Chips 200g | PARTIALLY PICKED | Ordered: 12 | Picked: 10", differences);
				Assert.Contains("Reason: Out of stock", differences);

				var locate = app.Do("tap continueButton");
				Assert.Contains("== LocateToteActivity", locate);
				TapIn(app, "listview", 1, "radioButton");
				var summary = app.Do("tap finalizebutton");
				Assert.Contains("== PickPackSummaryActivity", summary);

				// Status 4 is the value the finalized order is expected to hold, the same as in
				// the tote test.
				var order = State(app)["orders"].ById(1);
				Assert.Equal(4, order.Int("status"));
				Assert.Equal(6, Line(app, "SOD-UID-1").Double("picked"));
				Assert.Equal(10, Line(app, "SOD-UID-2").Double("picked"));
				Assert.Equal(1, Line(app, "SOD-UID-2").Int("reason"));
				Assert.Equal(50, OnHand(app, BinA0102, PotatoChips));
			}
		}

		[Fact]
		public void ScanningAProductWithoutTheLinesParameter_OpensTheProductScreen()
		{
			using (var app = new AppFixture())
			{
				// Giving the juice line a parameter makes the scan open the product screen instead
				// of picking, so no pick rows appear.
				Line(app, "SOD-UID-1").Set("parameters", "Grade=A");
				OpenFirstOrder(app);

				var screen = app.Do("scan " + OrangeJuiceUpc);
				Assert.Contains("== PickConfirmationProductActivity", screen);
				Assert.Empty(Picks(app, "SOD-UID-1"));
			}
		}

		[Fact]
		public void PickingMoreThanOrderedIsRefused()
		{
			using (var app = new AppFixture())
			{
				OpenFirstOrder(app);
				OpenChipsBin(app);

				// 20 is over the 12 ordered, so the dialog is refused with the alert, and both the
				// picks and the bin's 60 stay as they were.
				var screen = PickChips(app, "20");

				Assert.Contains("message: You cannot add over the quantity ordered.", screen);
				Assert.Empty(Picks(app, "SOD-UID-2"));
				Assert.Equal(60, OnHand(app, BinA0102, PotatoChips));
			}
		}

		[Fact]
		public void OutOfStockFilter_ListsOnlyOrdersShortInTheBins()
		{
			using (var app = new AppFixture())
			{
				// Single demands exactly one inventory row for Mixed Nuts at A-01-02; dropping it
				// to 2 should leave only PK-0002 listed as short.
				State(app)["inventory"].Rows.Single(x => x.Int("site") == BinA0102 && x.Int("product") == MixedNuts).Set("qty", 2);
				app.OpenMainMenu();
				// This test opens the list itself rather than through OpenFirstOrder, so it
				// repeats the same flag reset before starting the list.
				ElmetroActivityEx.loguedOut = false;
				app.Do("start NewOrderHeaderActivity");

				app.Do("tap filterButton");
				app.Do("check showOutOfStockRb");
				var screen = app.Do("tap applyButton");

				Assert.Contains("Pick #: PK-0002", screen);
				Assert.DoesNotContain("PK-0001", screen);
				Assert.DoesNotContain("PK-0003", screen);
			}
		}

		[Fact]
		public void SwapTakesAnotherProduct()
		{
			using (var app = new AppFixture())
			{
				OpenFirstOrder(app);
				OpenChipsBin(app);

				// Item 0 of the chips line's action menu opens the swap screen, where row 1 offers
				// Orange Juice by lot.
				TapIn(app, "details_lv", 0, "actionButton");
				var swap = app.Do("dialog 0");
				Assert.Contains("== SwapActivity", swap);
				Assert.Contains("row 1: Orange Juice 1L | Lot: LOT-OJ-2402", swap);

				// Taking 2 of that juice shows it as row 0 of the summary; saving puts B-01-01,
				// the bin it comes from, on the order screen.
				TapIn(app, "listView", 1, "qtyToTake");
				app.Do("type qtyTV 2");
				app.Do("dialog positive");
				var summary = app.Do("tap saveBtn");
				Assert.Contains("row 0: Orange Juice 1L | Lot: LOT-OJ-2402", summary);
				Assert.Contains("| Qty To Swap: 2", summary);

				var order = app.Do("tap saveButton");
				Assert.Contains("== PickOrderConfirmationActivity", order);
				Assert.Contains("B-01-01", order);

				// The swap adds one new order line marked in extrafields and picks 2 into it. The
				// chips line's ordered amount drops by the same 2, from 12 to 10, and B-01-01 is
				// expected at 118 afterwards.
				var swapped = State(app)["orderdetails"].Rows.Single(x => x["extrafields"] == "swappedFrom=3");
				Assert.Equal(OrangeJuice, swapped.Int("product"));
				Assert.Equal(2, Picks(app, swapped["uniqueid"]).Sum(x => x.Double("qty")));
				Assert.Equal(10, Line(app, "SOD-UID-2").Double("ordered"));
				Assert.Equal(118, OnHand(app, BinB0101, OrangeJuice));
			}
		}

		[Fact]
		public void AddItemToTheOrder()
		{
			using (var app = new AppFixture())
			{
				OpenFirstOrder(app);

				// The add screen lists products with their available quantity; row 4 is Mixed Nuts
				// with 25.
				var add = app.Do("tap addProductButton");
				Assert.Contains("row 4: Mixed Nuts | Available Qty: 25", add);

				TapIn(app, "listView", 4, "qtyToTakeButton");
				app.Do("type qtyTV 3");
				app.Do("dialog positive");
				var order = app.Do("tap saveBtn");
				Assert.Contains("== PickOrderConfirmationActivity", order);

				// Single requires exactly one Mixed Nuts line on order 1; it carries the 3 taken
				// as ordered and added=1 in extrafields.
				var added = State(app)["orderdetails"].Rows.Single(x => x.Int("order") == 1 && x.Int("product") == MixedNuts);
				Assert.Equal(3, added.Double("ordered"));
				Assert.Equal("added=1", added["extrafields"]);
			}
		}

		[Fact]
		public void TotePickedIntoIsLocated()
		{
			using (var app = new AppFixture())
			{
				State(app)["warehouses"].ById(1).Set("workflow", "");
				// Tote row 1 is tote id 2, which the assertion shows now holds the order's
				// uniqueid.
				OpenFirstOrder(app, 1);
				Assert.Equal("SO-UID-5001", State(app)["totes"].ById(2)["order"]);

				var scanned = app.Do("scan " + OrangeJuiceUpc);
				// Here the scan returns to the order screen, from which the bin screen can then be
				// opened.
				Assert.True(scanned.Contains("== PickOrderConfirmationActivity"), scanned);
				OpenChipsBin(app);
				PickChips(app, "12");
				app.Do("tap doneButton");

				// Every pick of both lines targets the red tote, the one chosen at row 1.
				Assert.All(Picks(app, "SOD-UID-1").Concat(Picks(app, "SOD-UID-2")), x => Assert.Equal(ToteRed, x.Int("target")));

				var locate = app.Do("tap sendButton");
				Assert.Contains("== LocateToteActivity", locate);
				// Nothing is short after all 12 chips are picked, so sending goes straight to
				// locating the tote; row 1 is Dock 2, still unchecked.
				Assert.Contains("row 1: [ ] Dock 2", locate);

				TapIn(app, "listview", 1, "radioButton");
				app.Do("tap finalizebutton");

				var tote = State(app)["totes"].ById(2);
				// Finalizing moves tote 2 to the Dock 2 site and leaves the order at status 4 with
				// allocated 1.
				Assert.Equal(Dock2, tote.Int("currentlocation"));
				Assert.Equal(4, State(app)["orders"].ById(1).Int("status"));
				Assert.Equal(1, State(app)["orders"].ById(1).Int("allocated"));
			}
		}

		[Fact]
		public void UndoPickingReturnsTheInventory()
		{
			using (var app = new AppFixture())
			{
				OpenFirstOrder(app);
				// The scan moves the 6 juice from A-01-01 (36 down to 30) into the blue tote, the
				// one at row 0.
				app.Do("scan " + OrangeJuiceUpc);
				Assert.Equal(30, OnHand(app, BinA0101, OrangeJuice));
				Assert.Equal(6, OnHand(app, ToteBlue, OrangeJuice));

				var undo = app.Do("menu pick_menu_delete_item");
				Assert.Contains("Orange Juice 1L | Each | Ordered: 6 | Picked: 6 | Picked", undo);

				// Undoing all removes every pick of order 1 and puts the 6 back, so the bin
				// returns to 36 and the tote to 0.
				app.Do("tap undoAllButton");
				var order = app.Do("dialog positive");
				Assert.Contains("== PickOrderConfirmationActivity", order);

				Assert.Empty(State(app)["orderpicks"].Where("order", 1));
				Assert.Equal(36, OnHand(app, BinA0101, OrangeJuice));
				Assert.Equal(0, OnHand(app, ToteBlue, OrangeJuice));
			}
		}
	}
}
