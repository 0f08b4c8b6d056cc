/*
 * Covers returns of shipped packs by customer, by sales order, by shipment and by route. Each test
 * drives the phone screens, then checks pack status, the returned amount on order lines and the
 * inventory at the returns and damaged sites. The pack screens repeat view ids in every row, so
 * NthView walks the view tree to reach a given row's button. EnterLine uses it to enter a returned
 * or damaged quantity. The pack status constants name the values the assertions compare pack rows
 * against.
 */
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Views;
using Communicator;
using Xunit;

namespace BelnoLix.Tests
{
	public class ReturnsTests
	{
		/// <summary>
		/// The sites that returned goods and damaged goods go to.
		/// </summary>
		const int ReturnsSite = 13;
		const int DamagedSite = 12;

		const int PackShipped = 2;
		const int PackDelivered = 4;
		const int PackCompleted = 5;
		const int PackCanceled = 6;

		static Row Pack(AppFixture app, int id)
		{
			return app.Server.State["packs"].ById(id);
		}

		/// <summary>
		/// Reads the single row FindInventory finds for the site, product and QR code, and treats a
		/// missing row as 0; the juice and chips lines carry QR-0001 and QR-0003.
		/// </summary>
		static double OnHand(AppFixture app, int siteId, int productId, string qr = "")
		{
			var row = CommandHandlers.FindInventory(app.Server.State, siteId, productId, qr, 0);
			return row == null ? 0 : row.Double("qty");
		}

		static double Returned(AppFixture app, string orderLine)
		{
			// The returned amount on an order line; the tests below count both returned and
			// damaged quantities in it, for example 2 plus 1 gives 3.
			return app.Server.State["orderdetails"].Find("uniqueid", orderLine).Double("returned");
		}

		static AlertDialog TopAlert()
		{
			return Host.TopDialog as AlertDialog;
		}

		// The Nth view with that id on the screen (rows of nested lists repeat their ids)
		static View NthView(string idName, int n)
		{
			// Views are gathered parent first and then children in order, so n counts matches in
			// layout order from the top; an n past the last match throws.
			var found = new List<View>();
			Collect(Host.Top.Window.DecorView, Host.IdOf(idName), found);
			return found[n];
		}

		static void Collect(View view, int id, List<View> found)
		{
			if (view.Id == id)
				found.Add(view);

			// Only view groups have children, so the walk stops at other views.
			var group = view as ViewGroup;
			if (group != null)
				for (int i = 0; i < group.ChildCount; i++)
					Collect(group.GetChildAt(i), id, found);
		}

		static string OpenReturnType(AppFixture app)
		{
			app.OpenMainMenu();
			return app.Do("tap routereturnLayout");
		}

		// Return type -> by customer -> Corner Market -> its shipped packs
		static string OpenCornerMarketPacks(AppFixture app)
		{
			// Each list is refreshed before it is read: the customer list, then Corner Market's
			// packs.
			OpenReturnType(app);
			app.Do("tap returnByCustomerLayout");
			var screen = app.Do("tap refreshButton");
			Assert.Contains("row 0: Corner Market", screen);

			app.Do("item listView 0");
			return app.Do("tap refreshButton");
		}

		static string EnterLine(AppFixture app, string button, int line, string field, double qty)
		{
			// The click runs on the phone's thread; line picks the button among those sharing the
			// id, then the quantity is typed and confirmed.
			app.Phone.Run(() => NthView(button, line).PerformClick());
			app.Do("type " + field + " " + qty);
			return app.Do("dialog positive");
		}

		[Fact]
		public void ByCustomer_PartOfPackWithAnAddedProduct_GoesBackToReturnsAndDamaged()
		{
			using (var app = new AppFixture())
			{
				var screen = OpenCornerMarketPacks(app);
				Assert.Contains("PacksReturnActivity", screen);
				Assert.Contains("Pack #: PCK-00001", screen);
				Assert.Contains("Pack #: PCK-00004", screen);
				Assert.DoesNotContain("PCK-00002", screen);

				// Item 1 of the products with dialog item 0 adds Glass Cleaner to pack 1 and
				// returns to the packs list.
				app.Do("start AddProductsActivity PackId=1");
				app.Do("item listView 1");
				screen = app.Do("dialog 0");
				Assert.Contains("PacksReturnActivity", screen);

				app.Do("tap refreshButton");
				screen = app.Do("tap descriptionLayout");
				Assert.Contains("ReturnPackActivity", screen);
				Assert.Contains("Orange Juice 1L | Qty Shipped: 6 Each", screen);
				Assert.Contains("Glass Cleaner 750ml | Qty Shipped: 1 Each", screen);

				screen = EnterLine(app, "returnBtn", 0, "returnedQty", 2);
				Assert.Contains("Returned Qty: 2 | Returned Loc: Returns", screen);
				screen = EnterLine(app, "damageBtn", 0, "damagedQty", 1);
				Assert.Contains("Damaged Qty: 1", screen);
				screen = EnterLine(app, "returnBtn", 2, "returnedQty", 1);

				double cleanerBefore = OnHand(app, ReturnsSite, 5);
				screen = app.Do("tap completeBtn");
				Assert.Contains("PacksReturnActivity", screen);

				// Completing splits the juice 2 to Returns and 1 to Damaged under QR-0001, so
				// SOD-UID-7 counts 3 returned. The cleaner adds 1 at Returns and is recorded on a
				// pack detail row for product 5, and SOD-UID-8 stays at 0.
				Assert.Equal(PackCompleted, Pack(app, 1).Int("status"));
				Assert.Equal(2, OnHand(app, ReturnsSite, 1, "QR-0001"));
				Assert.Equal(1, OnHand(app, DamagedSite, 1, "QR-0001"));
				Assert.Equal(cleanerBefore + 1, OnHand(app, ReturnsSite, 5));
				Assert.Equal(3, Returned(app, "SOD-UID-7"));
				Assert.Equal(0, Returned(app, "SOD-UID-8"));
				Assert.Contains(app.Server.State["packdetails"].Rows, x => x.Int("pack") == 1 && x.Int("product") == 5 && x.Double("returned") == 1);

				// The completed pack drops out of the refreshed list, while PCK-00004 stays.
				screen = app.Do("tap refreshButton");
				Assert.DoesNotContain("PCK-00001", screen);
				Assert.Contains("Pack #: PCK-00004", screen);
			}
		}

		[Fact]
		public void ByCustomer_AddedProductWithoutUnit_JoinsThePack()
		{
			using (var app = new AppFixture())
			{
				// With product 6's unit family cleared, choosing it joins pack 1 straight away,
				// with a pack detail whose uom is 0.
				app.Server.State["products"].ById(6).Set("uomfamily", "");
				OpenCornerMarketPacks(app);

				app.Do("start AddProductsActivity PackId=1");
				var screen = app.Do("item listView 0");

				Assert.Contains("PacksReturnActivity", screen);
				Assert.Contains(app.Server.State["packdetails"].Rows, x => x.Int("pack") == 1 && x.Int("product") == 6 && x.Int("uom") == 0);
			}
		}

		[Fact]
		public void ByCustomer_FileLeftByAnotherPack_IsNotReadIntoThisOne()
		{
			using (var app = new AppFixture())
			{
				OpenCornerMarketPacks(app);
				// A saved return file is written before the pack opens; the pack screen must still
				// show its own juice line with 6 shipped.
				System.IO.File.WriteAllLines(System.IO.Path.Combine(DrameTia.Config.DataPath, "currentRouteReturnByOrder.txt"), new[] { "99", "999\u00142\u001413\u00140\u00140" });

				var screen = app.Do("tap descriptionLayout");
				Assert.Contains("ReturnPackActivity", screen);
				Assert.Contains("Orange Juice 1L | Qty Shipped: 6 Each", screen);
			}
		}

		[Fact]
		public void BySalesOrder_CompletedPackIsDeliveredAndLeavesTheList()
		{
			using (var app = new AppFixture())
			{
				OpenReturnType(app);
				app.Do("tap returnByOrderLayout");
				var screen = app.Do("tap refreshButton");
				// Row 2 of the by-order list is SO-5006, whose pack is PCK-00003.
				Assert.Contains("row 2: Order #: SO-5006", screen);

				app.Do("item listView 2");
				screen = app.Do("tap refreshButton");
				Assert.Contains("Order #: SO-5006", screen);
				Assert.Contains("Pack #: PCK-00003", screen);

				double before = OnHand(app, ReturnsSite, 5);
				// Ticking the pack and completing it marks it Delivered without touching returns
				// stock, and the order leaves the refreshed list.
				app.Do("tap checkbox");
				screen = app.Do("tap completeButton");
				Assert.Contains("ReturnBySalesOrderActivity", screen);

				Assert.Equal(PackDelivered, Pack(app, 3).Int("status"));
				Assert.Equal(before, OnHand(app, ReturnsSite, 5));

				screen = app.Do("tap refreshButton");
				Assert.DoesNotContain("SO-5006", screen);
			}
		}

		[Fact]
		public void ByShipment_ReturnAllCancelsThePackIntoReturns()
		{
			using (var app = new AppFixture())
			{
				OpenReturnType(app);
				app.Do("tap truckSessionLayout");
				var screen = app.Do("tap refreshButton");
				// Shipments list their orders; SH-0990 holds packs 1 and 2 but not PCK-00004.
				Assert.Contains("Shipment #: SH-0990 | Orders #: SO-5004,SO-5005", screen);
				Assert.Contains("Shipment #: SH-0991", screen);

				app.Do("item listView 0");
				screen = app.Do("tap refreshButton");
				Assert.Contains("Shipment #: SH-0990", screen);
				Assert.Contains("Pack #: PCK-00001", screen);
				Assert.Contains("Pack #: PCK-00002", screen);
				Assert.DoesNotContain("PCK-00004", screen);

				app.Do("tap descriptionLayout");
				// Cancelling pack 1 returns everything shipped: 6 juice and 12 chips go to Returns
				// under their QR codes, both lines count them as returned, and the pack records
				// Returns as its return site. Pack 2 stays shipped.
				screen = app.Do("tap cancelBtn");
				Assert.Contains("PacksReturnActivity", screen);

				Assert.Equal(PackCanceled, Pack(app, 1).Int("status"));
				Assert.Equal(ReturnsSite, Pack(app, 1).Int("returnsite"));
				Assert.Equal(6, OnHand(app, ReturnsSite, 1, "QR-0001"));
				Assert.Equal(12, OnHand(app, ReturnsSite, 3, "QR-0003"));
				Assert.Equal(6, Returned(app, "SOD-UID-7"));
				Assert.Equal(12, Returned(app, "SOD-UID-8"));
				Assert.Equal(PackShipped, Pack(app, 2).Int("status"));

				screen = app.Do("tap refreshButton");
				Assert.DoesNotContain("PCK-00001", screen);
				Assert.Contains("Pack #: PCK-00002", screen);
			}
		}

		[Fact]
		public void RouteReturn_LineByLine_PutsEachLineBack()
		{
			using (var app = new AppFixture())
			{
				app.OpenMainMenu();
				var screen = app.Do("start StartRouteReturnByOrderActivity");
				// Row 3 of the route return list is PCK-00004 for SO-5007.
				Assert.Contains("row 3: [ ]  | Pack #: PCK-00004 | Orders #: SO-5007", screen);

				screen = app.Do("item listView 3");
				Assert.Contains("RouteReturnByOrderDetailActivity", screen);
				Assert.Contains("Floor Soap 5L | Order #: SO-5007 | Qty: 2", screen);

				// For the soap line, 1 of the 2 is returned and 1 damaged; for the water line, 4
				// of the 12 are returned.
				app.Do("item detailsLV 0");
				app.Do("type addPallet_Quantity 1");
				app.Do("type addPallet_Damaged 1");
				screen = app.Do("dialog positive");
				Assert.Contains("Floor Soap 5L | Order #: SO-5007 | Qty: 2 | UoM: Each | Returned Qty: 1 | Returned Loc: Returns | Damaged Qty: 1", screen);

				app.Do("item detailsLV 1");
				app.Do("type addPallet_Quantity 4");
				screen = app.Do("dialog positive");
				Assert.Contains("Sparkling Water 500ml | Order #: SO-5007 | Qty: 12 | UoM: Each | Returned Qty: 4", screen);

				double waterBefore = OnHand(app, ReturnsSite, 2);
				screen = app.Do("tap completeButton");
				Assert.Contains("StartRouteReturnByOrderActivity", screen);

				// Completing sets pack 4 to Completed. The soap splits 1 to Returns and 1 to
				// Damaged, so SOD-UID-11 counts 2, and the water adds 4 at Returns, with
				// SOD-UID-12 at 4.
				Assert.Equal(PackCompleted, Pack(app, 4).Int("status"));
				Assert.Equal(1, OnHand(app, ReturnsSite, 6));
				Assert.Equal(1, OnHand(app, DamagedSite, 6));
				Assert.Equal(waterBefore + 4, OnHand(app, ReturnsSite, 2));
				Assert.Equal(2, Returned(app, "SOD-UID-11"));
				Assert.Equal(4, Returned(app, "SOD-UID-12"));

				screen = app.Do("tap refreshButton");
				Assert.DoesNotContain("PCK-00004", screen);
			}
		}

		[Fact]
		public void ReturningMoreThanTheLine_ShowsTheCodesMessageAndChangesNothing()
		{
			using (var app = new AppFixture())
			{
				OpenCornerMarketPacks(app);
				app.Do("tap descriptionLayout");

				// 7 is over the 6 juice shipped, so the alert is shown, and after it is dismissed
				// no returned amount appears on the line.
				var screen = EnterLine(app, "returnBtn", 0, "returnedQty", 7);
				Assert.Contains("ReturnPackActivity", screen);
				Assert.Equal("You cannot return more than the qty in the line", TopAlert().Message);

				screen = app.Do("dialog positive");
				Assert.DoesNotContain("Returned Qty:", screen);

				// Back on the packs list, completing with no pack selected is refused with its own
				// alert, leaving pack 1 shipped and nothing returned.
				app.Do("key Back");
				screen = app.Do("tap completeButton");
				Assert.Equal("Please select at least one pack to complete", TopAlert().Message);

				Assert.Equal(PackShipped, Pack(app, 1).Int("status"));
				Assert.Equal(0, OnHand(app, ReturnsSite, 1, "QR-0001"));
				Assert.Equal(0, Returned(app, "SOD-UID-7"));
			}
		}
	}
}
