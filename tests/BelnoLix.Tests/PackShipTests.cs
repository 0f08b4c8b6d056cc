using System.Linq;
using Android.App;
using Android.Views;
using Android.Widget;
using Communicator;
using DrameTia;
using Xunit;

namespace BelnoLix.Tests
{
	public class PackShipTests
	{
		/// <summary>
		/// Site and product ids of the seeded data file. The picking tests use the same ids for the
		/// bins these picks come from.
		/// </summary>
		const int Dock1 = 11;
		const int ReturnsSite = 13;
		const int ToteBlue = 14;
		const int ToteRed = 15;
		const int OrangeJuice = 1;
		const int PotatoChips = 3;
		const int GlassCleaner = 5;
		const int FloorSoap = 6;

		static WarehouseState State(AppFixture app)
		{
			return app.Server.State;
		}

		static double OnHand(AppFixture app, int siteId, int productId)
		{
			// Sums every inventory row of the site and product, whatever their QR or order-line
			// link.
			return State(app)["inventory"].Where(x => x.Int("site") == siteId && x.Int("product") == productId).Sum(x => x.Double("qty"));
		}

		// Orders SO-5001 (shipment SH-1001) and SO-5003 picked from their bins into Tote Blue and Tote Red, as the picking screens leave them.
		static void SeedPickedOrders(AppFixture app, string workFlow = "")
		{
			var state = State(app);
			// Taken so that code locking the same object sees the picks, order statuses and
			// workflow all together.
			lock (state.Lock)
			{
				// For example, 6 orange juice taken from site 4 (bin A-01-01) into Tote Blue for
				// line SOD-UID-1 of order 1.
				Pick(state, 1, "SOD-UID-1", OrangeJuice, 6, 4, ToteBlue, "QR-0001", 1);
				Pick(state, 1, "SOD-UID-2", PotatoChips, 12, 5, ToteBlue, "QR-0003", 2);
				Pick(state, 3, "SOD-UID-5", GlassCleaner, 6, 5, ToteRed, "", 5);
				Pick(state, 3, "SOD-UID-6", FloorSoap, 2, 7, ToteRed, "", 6);
				// The same order status the picking tests read after a tote is located.
				state["orders"].ById(1).Set("status", 4);
				state["orders"].ById(3).Set("status", 4);
				state["warehouses"].ById(1).Set("workflow", workFlow);
			}
		}

		static void Pick(WarehouseState state, int orderId, string line, int productId, double qty, int source, int tote, string qr, int soli)
		{
			// Only the source deduction is asserted, so seeding fails at once if the bin lacks the
			// stock. The tote addition carries the order-line link soli.
			Assert.True(CommandHandlers.AdjustInventory(state, source, productId, qr, 0, -qty));
			CommandHandlers.AdjustInventory(state, tote, productId, qr, soli, qty);

			var picks = state["orderpicks"];
			// Expected equals qty, so the seeded picks show no picking difference.
			picks.Add("id", picks.NextId(), "uniqueid", CommandHandlers.NewUniqueId(), "order", orderId, "master", line, "product", productId, "uom", 1,
				"qty", qty, "expected", qty, "source", source, "target", tote, "qr", qr, "type", 0, "reason", 0, "picker", 1, "date", 0, "soli", soli, "extrafields", "");
			state["orderdetails"].Find("uniqueid", line).Set("picked", qty).Set("pickstatus", 6);
		}

		// Past the licence check that refuses the stand-in, the app's "logged out" flag stays set; screens that refresh in OnResume check it.
		static string OpenMainMenu(AppFixture app)
		{
			var screen = app.OpenMainMenu();
			ElmetroActivityEx.loguedOut = false;
			return screen;
		}

		// Pack Orders: the first listed order, all of it (or qtyFirst of its first item) at Dock 1
		static string PackFirstOrder(AppFixture app, string qtyFirst = null)
		{
			app.Do("tap checkBoxImageView");
			app.Do("tap packButton");
			app.Do("tap shippingLocationButton");
			app.Do("tap radioButton");
			app.Do("tap doneButton");
			if (qtyFirst != null)
				app.Do("type qtyET " + qtyFirst);
			return app.Do("tap packButton");
		}

		// The packs of the seeded orders (the data file holds older, shipped packs of other orders)
		static Row[] Packs(AppFixture app)
		{
			// Orders 1 and 3 are the two seeded ones.
			return State(app)["packs"].Rows.Where(x => x.IntList("orders").Any(o => o == 1 || o == 3)).ToArray();
		}

		static double Packed(AppFixture app, Row pack, int productId)
		{
			return State(app)["packdetails"].Where(x => x.Int("pack") == pack.Id && x.Int("product") == productId).Sum(x => x.Double("qty"));
		}

		static View Nested(string listId, int row, string id)
		{
			var list = (ListView)Host.Top.FindViewById(Host.IdOf(listId));
			list.Adapter.GetView(0, null, list);
			return list.GetChildAt(row).FindViewById(Host.IdOf(id));
		}

		[Fact]
		public void PackAndFinalize_PickedOrderInTwoPacks_AtTheShippingBin()
		{
			using (var app = new AppFixture())
			{
				SeedPickedOrders(app);
				OpenMainMenu(app);

				var screen = app.Do("tap packLayout");
				Assert.Contains("Pick Order #: PK-0001 | Customer: Corner Market", screen);

				app.Do("tap checkBoxImageView");
				screen = app.Do("tap packButton");
				Assert.Contains("FinalizePackActivity", screen);
				Assert.Contains("shipViaButton \"Own Truck\"", screen);
				app.Do("tap shippingLocationButton");
				app.Do("tap radioButton");
				screen = app.Do("tap doneButton");
				Assert.Contains("shippingLocationButton \"Dock 1\"", screen);
				// 4 of the 6 orange juice go in the first pack; the other 2 are left for a second
				// pack.
				app.Do("type qtyET 4");
				app.Do("type packageWeightET 7.5");
				screen = app.Do("tap packButton");
				Assert.Contains("PackOrdersActivity", screen);
				Assert.Contains("PK-0001", screen);

				// Packing the remainder finishes PK-0001, so it leaves the list and PK-0003 stays.
				screen = PackFirstOrder(app);
				Assert.DoesNotContain("PK-0001", screen);
				Assert.Contains("PK-0003", screen);

				var packs = Packs(app);
				Assert.Equal(2, packs.Length);
				Assert.All(packs, x => Assert.Equal(1, x.Int("status")));
				Assert.All(packs, x => Assert.Equal(Dock1, x.Int("site")));
				Assert.All(packs, x => Assert.Equal(1, x.Int("shipment")));
				// Packs are listed in creation order: the first holds 4 orange juice, 12 chips and
				// the weight typed above.
				Assert.Equal(7.5, packs[0].Double("weight"));
				Assert.Equal(4, Packed(app, packs[0], OrangeJuice));
				Assert.Equal(12, Packed(app, packs[0], PotatoChips));
				Assert.Equal(2, Packed(app, packs[1], OrangeJuice));
				// Dock stock equals what was packed (4 + 2 orange juice, 12 chips), and the tote
				// is emptied.
				Assert.Equal(6, OnHand(app, Dock1, OrangeJuice));
				Assert.Equal(12, OnHand(app, Dock1, PotatoChips));
				Assert.Equal(0, OnHand(app, ToteBlue, OrangeJuice));
			}
		}

		[Fact]
		public void Pack_WithoutShippingLocation_ShowsTheWarning()
		{
			using (var app = new AppFixture())
			{
				SeedPickedOrders(app);
				OpenMainMenu(app);

				app.Do("tap packLayout");
				app.Do("tap checkBoxImageView");
				app.Do("tap packButton");
				app.Do("tap shippingLocationButton");
				// Leaving the location picker with Back leaves no location chosen, so no pack may
				// be created.
				app.Do("key Back");
				var screen = app.Do("tap packButton");

				Assert.Contains("FinalizePackActivity", screen);
				Assert.Contains("You must select a shipping location first", screen);
				Assert.Empty(Packs(app));
			}
		}

		[Fact]
		public void CancelPickedItem_GoesFromToteToReturns()
		{
			using (var app = new AppFixture())
			{
				SeedPickedOrders(app);
				OpenMainMenu(app);

				app.Do("tap packLayout");
				app.Do("type searchView sunrise");
				app.Do("tap checkBoxImageView");
				var screen = app.Do("tap cancelButton");
				Assert.Contains("PackCancelActivity", screen);
				Assert.Contains("Floor Soap 5L | Qty: 2 | Location: Tote Red", screen);

				app.Do("tap qtytocancel");
				app.Do("type editText1 0");
				app.Do("dialog positive");
				app.Do("tap continueButton");
				screen = app.Do("dialog 2");
				Assert.Contains("Not packed", screen);
				app.Do("dialog positive");
				screen = app.Do("dialog 0");
				Assert.Contains("Select Return Location", screen);
				screen = app.Do("dialog positive");

				Assert.Contains("PackOrdersActivity", screen);
				// Only the cancelled Floor Soap moves to Returns; the Glass Cleaner in the same
				// tote stays.
				Assert.Equal(2, OnHand(app, ReturnsSite, FloorSoap));
				Assert.Equal(0, OnHand(app, ToteRed, FloorSoap));
				Assert.Equal(6, OnHand(app, ToteRed, GlassCleaner));
				Assert.Equal(0, State(app)["orderdetails"].Find("uniqueid", "SOD-UID-6").Double("picked"));
				Assert.Equal(8, State(app)["orderdetails"].Find("uniqueid", "SOD-UID-6").Int("reason"));
			}
		}

		[Fact]
		public void Ship_ShipmentPacksLeaveTheDock()
		{
			using (var app = new AppFixture())
			{
				SeedPickedOrders(app);
				OpenMainMenu(app);

				app.Do("tap packLayout");
				// Two calls give two packs for shipment SH-1001: 4 orange juice first, then the
				// rest.
				PackFirstOrder(app, "4");
				PackFirstOrder(app);
				app.Do("key Back");

				var screen = app.Do("tap shipLayout");
				Assert.Contains("Shipment: SH-1001", screen);
				Assert.Contains("Packs Ready To Be Shipped: 2", screen);

				screen = app.Do("item shipping_listview 0");
				Assert.Contains("ShipActivity", screen);
				Assert.Contains("Pack #: " + Packs(app)[0]["refnumber"], screen);
				Assert.Contains("Ready To Ship", screen);

				app.Do("tap checkBox1");
				screen = app.Do("tap shipButton");
				Assert.Contains("ShipmentListActivity", screen);
				Assert.Contains("Shipment: SH-1001 | Packs Ready To Be Shipped: 0 | Pending Pick Orders: 1", screen);

				Assert.All(Packs(app), x => Assert.Equal(2, x.Int("status")));
				Assert.Equal(0, State(app)["shipments"].ById(1).Int("status"));
				// Shipping takes the packed stock off the dock.
				Assert.Equal(0, OnHand(app, Dock1, OrangeJuice));
				Assert.Equal(0, OnHand(app, Dock1, PotatoChips));
			}
		}

		[Fact]
		public void ShipOrder_UnreadableWeight_IsRefused()
		{
			using (var app = new AppFixture())
			{
				SeedPickedOrders(app, "Pick,Pack");
				OpenMainMenu(app);

				app.Do("tap packLayout");
				PackFirstOrder(app);
				app.Do("key Back");
				app.Do("tap shipLayout");
				app.Do("item shipping_listview 0");
				app.Do("tap detailLayout");
				// A lone "." cannot be parsed as a number.
				app.Do("type packageweightET .");

				var screen = app.Do("tap ship_button");
				Assert.Contains("Please enter valid numeric values", screen);
				Assert.Contains("ShipOrderActivity", screen);
			}
		}

		[Fact]
		public void Split_ThenUnpackTheNewPack()
		{
			using (var app = new AppFixture())
			{
				SeedPickedOrders(app, "Pick,Pack");
				OpenMainMenu(app);

				app.Do("tap packLayout");
				PackFirstOrder(app);
				app.Do("key Back");
				app.Do("tap shipLayout");
				app.Do("item shipping_listview 0");
				var screen = app.Do("tap detailLayout");
				Assert.Contains("ShipOrderActivity", screen);
				Assert.Contains("Pack #: " + Packs(app)[0]["refnumber"], screen);

				screen = app.Do("tap splitbutton");
				Assert.Contains("ShipSplitActivity", screen);
				app.Do("tap txtQtyToCancel");
				// Splitting 2 leaves the first pack with 4 orange juice. The new pack gets the
				// other 2 and all 12 chips.
				app.Do("type qtyToCancelET 2");
				app.Do("dialog positive");
				screen = app.Do("tap continueButton");
				Assert.Contains("ShipOrderActivity", screen);
				Assert.Contains("Pack #: " + Packs(app)[1]["refnumber"], screen);

				var packs = Packs(app);
				Assert.Equal(2, packs.Length);
				Assert.Equal(4, Packed(app, packs[0], OrangeJuice));
				Assert.Equal(0, Packed(app, packs[0], PotatoChips));
				Assert.Equal(2, Packed(app, packs[1], OrangeJuice));
				Assert.Equal(12, Packed(app, packs[1], PotatoChips));

				app.Do("tap cancel_button");
				screen = app.Do("dialog positive");
				Assert.Contains("ShipActivity", screen);
				Assert.Contains(Packs(app)[0]["refnumber"], screen);
				Assert.DoesNotContain(Packs(app)[1]["refnumber"], screen);

				// Unpacking the new pack returns its 2 orange juice and 12 chips to Returns. The 4
				// in the remaining pack stay at the dock.
				Assert.Equal(6, Packs(app)[1].Int("status"));
				Assert.Equal(2, OnHand(app, ReturnsSite, OrangeJuice));
				Assert.Equal(12, OnHand(app, ReturnsSite, PotatoChips));
				Assert.Equal(4, OnHand(app, Dock1, OrangeJuice));
			}
		}

		[Fact]
		public void ModifyPack_AddProduct_ChangeQty_RemoveLine_Complete()
		{
			using (var app = new AppFixture())
			{
				SeedPickedOrders(app);
				OpenMainMenu(app);

				app.Do("tap packLayout");
				PackFirstOrder(app);
				app.Do("key Back");
				app.Do("tap shipLayout");
				app.Do("item shipping_listview 0");
				app.Do("tap detailLayout");
				var screen = app.Do("tap edit_button");
				Assert.Contains("PackModificationActivity", screen);
				Assert.Contains("Orange Juice 1L", screen);
				// A pack under modification has status 0 and returns to 1 when done.
				Assert.Equal(0, Packs(app)[0].Int("status"));

				// change a quantity: 6 orange juice -> 5, one goes back to its bin
				screen = app.Do("item listView 0");
				Assert.Contains("PackModificationProductActivity", screen);
				((Button)Nested("listview", 0, "listview").FindViewById(Host.IdOf("actionButton"))).PerformClick();
				// Lets the UI finish handling the click before the quantity dialog is typed into.
				Host.Settle();
				app.Do("type qtyEditText 5");
				app.Do("dialog positive");
				Assert.Equal(5, Packed(app, Packs(app)[0], OrangeJuice));
				// Bin A-01-01 held 36, the seeding took 6, and the 1 taken out of the pack comes
				// back: 31.
				Assert.Equal(31, OnHand(app, 4, OrangeJuice));
				screen = app.Do("key Back");
				Assert.Contains("PackModificationActivity", screen);

				// remove a line: the potato chips go back to their bin
				app.Do("item listView 1");
				((Button)Nested("listview", 0, "listview").FindViewById(Host.IdOf("actionButton"))).PerformClick();
				Host.Settle();
				app.Do("type qtyEditText 0");
				app.Do("dialog positive");
				Assert.Equal(0, Packed(app, Packs(app)[0], PotatoChips));
				// Bin A-01-02 held 60, the seeding took 12, and all 12 come back: 60.
				Assert.Equal(60, OnHand(app, 5, PotatoChips));
				app.Do("key Back");

				// add a product from the bins
				screen = app.Do("tap addProductBtn");
				Assert.Contains("PackModificationAddProductActivity", screen);
				app.Do("tap isNewPieceTextView");
				app.Do("type qtyTxt 2");
				app.Do("dialog positive");
				screen = app.Do("tap saveButton");
				Assert.Contains("PackModificationActivity", screen);
				var contents = State(app)["packdetails"].Where(x => x.Int("pack") == Packs(app)[0].Id);
				// 5 orange juice plus the 2 added give 7, all of it on hand at Dock 1 when done.
				Assert.Equal(7, contents.Sum(x => x.Double("qty")));
				// The added product gets its own order line marked added=1.
				Assert.Contains(contents, x => State(app)["orderdetails"].Find("uniqueid", x["master"])["extrafields"] == "added=1" && x.Double("qty") == 2);

				screen = app.Do("tap doneBtn");
				Assert.Contains("ShipOrderActivity", screen);
				Assert.Equal(1, Packs(app)[0].Int("status"));
				Assert.Equal(7, State(app)["inventory"].Where(x => x.Int("site") == Dock1).Sum(x => x.Double("qty")));
			}
		}
	}
}
