/*
 * Walks purchase order receiving, grouped receipts, pallets and transfer packs through the phone
 * screens, then checks the server's PO lines, receipts and inventory. OpenMainMenu resets the
 * app's static state and waits for the main menu. The Open helpers navigate on from there, and
 * each test calls one of them before it acts on a screen. Scan feeds a UPC straight into the top
 * screen's decode handler, and Receive adds a quantity and saves on top of that. ReceivingSite is
 * the site whose inventory direct receipts add to.
 */
using System.Linq;
using System.Reflection;
using Android.App;
using Android.Widget;
using Communicator;
using Xunit;

namespace BelnoLix.Tests
{
	public class ReceivingTests
	{
		/// <summary>
		/// The two UPCs scan to Glass Cleaner (product 5) and Floor Soap (product 6) on PO 1002.
		/// </summary>
		const string GlassCleanerUpc = "012345678943";
		const string FloorSoapUpc = "012345678950";
		const int ReceivingSite = 2;

		static Row PoLine(AppFixture app, string uniqueId)
		{
			// PO lines are found by uniqueid: POD-UID-3 and POD-UID-4 are PO 1002's cleaner and
			// soap lines, and POD-UID-5 is the cleaner line of PO 1003.
			return app.Server.State["podetails"].Find("uniqueid", uniqueId);
		}

		static double Received(AppFixture app, string lineUniqueId)
		{
			return PoLine(app, lineUniqueId).Double("received");
		}

		static double OnHand(AppFixture app, int siteId, int productId)
		{
			// Reads the one row FindInventory returns for these arguments instead of summing rows,
			// and counts a missing row as 0, so a site with no stock yet can still be compared
			// before and after.
			var row = CommandHandlers.FindInventory(app.Server.State, siteId, productId, "", 0);
			return row == null ? 0 : row.Double("qty");
		}

		static AlertDialog TopAlert()
		{
			// Null when the top dialog is not an AlertDialog, so a caller that reads Message then
			// throws.
			return Host.TopDialog as AlertDialog;
		}

		// Past the refused licence check the session goes on as a signed-in one, as LoginActivity.ContinueSignIn leaves it.
		static void OpenMainMenu(AppFixture app)
		{
			app.SignIn("admin", "admin123");
			app.Do("dialog positive");
			// Static caches and scanner workers live on from earlier tests in the same process, so
			// they are cleared here. The workers are private static fields reached by reflection,
			// and a renamed field makes GetField return null and throw.
			DrameTia.DataAccessEx.ClearMemory();
			foreach (var name in new[] { "socketScanner", "emdkWorker", "honeywellWorker", "zebraScanners" })
				typeof(DrameTia.ElmetroScanActivityEx).GetField(name, BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
			// Saved activity states are emptied and written back, so screens from a previous test
			// are not restored.
			DrameTia.ActivityState.States.Clear();
			DrameTia.ActivityState.Save();
			DrameTia.ElmetroActivityEx.loguedOut = false;
			app.Do("start LoadingForMain");
			// Up to 50 screen refreshes wait for the loading screen to hand over; if the main menu
			// never comes up, the IsType check fails and reports the screen that is on top.
			for (int i = 0; i < 50 && !(Host.Top is NewMainActivity); i++)
				app.Do("screen");
			Assert.IsType<NewMainActivity>(Host.Top);
		}

		// Main menu -> receive PO -> the CleanCo vendor -> its POs.
		static string OpenCleanCoPos(AppFixture app)
		{
			OpenMainMenu(app);
			app.Do("start ItemReceiptTypeActivity");
			// Opens Receive PO, then row 0 of the vendor list, which is CleanCo.
			app.Do("tap receivePoLayout");
			return app.Do("item vendorsList 0");
		}

		static string OpenPo1002(AppFixture app)
		{
			OpenCleanCoPos(app);
			// Row 0 of CleanCo's POs is PO 1002.
			return app.Do("item list2 0");
		}

		// POs 1002 and 1003 of CleanCo received as one group.
		static string OpenGroup(AppFixture app)
		{
			OpenCleanCoPos(app);
			// Each PO is found by search and ticked; the search is cleared before grouping, and
			// the group is confirmed in the dialog.
			app.Do("type searchView 1002");
			app.Do("tap cb");
			app.Do("type searchView 1003");
			app.Do("tap cb");
			app.Do("type searchView ");
			app.Do("tap btnGroup");
			return app.Do("dialog positive");
		}

		// The scan reaches the screen on top the way the scanner SDK's event does.
		static string Scan(AppFixture app, string upc)
		{
			// Calls the top screen's decode handler on the phone's thread; the top screen must be
			// a scan activity, or the cast throws.
			return app.Phone.Run(() => ((DrameTia.ElmetroScanActivityEx)Host.Top).OnDecodeData(upc, System.EventArgs.Empty));
		}

		static string Receive(AppFixture app, string upc, double qty)
		{
			Scan(app, upc);
			app.Do("type qtyET " + qty);
			return app.Do("tap saveButton");
		}

		[Fact]
		public void SingleReceipt_PartAndRestWithReason_UpdatesPoAndReceivingInventory()
		{
			using (var app = new AppFixture())
			{
				var screen = OpenPo1002(app);
				Assert.Contains("NewItemReceiptActivity", screen);
				Assert.Contains("Glass Cleaner 750ml", screen);

				double cleanerBefore = OnHand(app, ReceivingSite, 5);
				double soapBefore = OnHand(app, ReceivingSite, 6);

				// Receiving 10 cleaner and then 8 soap stays on the receipt screen and shows each
				// received amount.
				screen = Receive(app, GlassCleanerUpc, 10);
				Assert.Contains("NewItemReceiptActivity", screen);
				Assert.Contains("Received: 10", screen);

				screen = Receive(app, FloorSoapUpc, 8);
				Assert.Contains("Received: 8", screen);

				// Confirming the send opens the reasons screen; item 2 of the note dialog is the
				// reason stored as 5 on the cleaner line.
				app.Do("tap sendButton");
				screen = app.Do("dialog positive");
				Assert.Contains("ItemReceiptReasonsActivity", screen);

				app.Do("tap noteButton");
				app.Do("dialog 2");
				app.Do("dialog positive");
				screen = app.Do("tap continueButton");
				Assert.Equal("Item Receipt sent successfully", TopAlert().Message);
				screen = app.Do("dialog positive");
				Assert.Contains("NewPOHeaderActivity", screen);

				// The lines hold what was received, PO 1002 moves to status 2, the receiving site
				// gains 10 and 8, and two receipt detail rows whose receipt starts with IR- are
				// written.
				Assert.Equal(10, Received(app, "POD-UID-3"));
				Assert.Equal(8, Received(app, "POD-UID-4"));
				Assert.Equal(5, PoLine(app, "POD-UID-3").Int("reason"));
				Assert.Equal(2, app.Server.State["pos"].Find("uniqueid", "PO-UID-1002").Int("status"));
				Assert.Equal(cleanerBefore + 10, OnHand(app, ReceivingSite, 5));
				Assert.Equal(soapBefore + 8, OnHand(app, ReceivingSite, 6));
				Assert.Equal(2, app.Server.State["irdetails"].Rows.Count(x => x["receipt"].StartsWith("IR-")));
			}
		}

		[Fact]
		public void OverReceipt_IsRefusedWithTheCodesMessage()
		{
			using (var app = new AppFixture())
			{
				OpenPo1002(app);

				// 30 is over the cleaner line, so the receive screen stays on top with the alert;
				// once the alert is dismissed, the quantity field reads 24 and nothing has been
				// received.
				var screen = Receive(app, GlassCleanerUpc, 30);
				Assert.Contains("ReceiveItemActivity", screen);
				Assert.Equal("You cannot add over the quantity ordered.", TopAlert().Message);

				screen = app.Do("dialog positive");
				Assert.Equal("24", ((EditText)Host.Top.FindViewById(Host.IdOf("qtyET"))).Text);
				Assert.Equal(0, Received(app, "POD-UID-3"));
			}
		}

		[Fact]
		public void DamagedCheckedAndUnchecked_ReceivesIntoReceiving()
		{
			using (var app = new AppFixture())
			{
				OpenPo1002(app);
				Scan(app, GlassCleanerUpc);
				// Ticking and then unticking damaged leaves the box off, so the receipt's one
				// detail still goes to the receiving site; Single fails if the receipt holds any
				// other detail.
				app.Do("tap damagedCB");
				app.Do("tap damagedCB");
				app.Do("type qtyET 10");
				var screen = app.Do("tap saveButton");
				Assert.Contains("NewItemReceiptActivity", screen);

				var detail = DrameTia.ItemReceiptEx.Find("PO-UID-1002").Details.SelectMany(x => x.Details).Single();
				Assert.Equal(ReceivingSite, detail.SiteId);
			}
		}

		[Fact]
		public void PoDownloadWithTheServerDown_ShowsTheRetryPage()
		{
			using (var app = new AppFixture())
			{
				OpenCleanCoPos(app);
				// The server stops after the PO list has loaded, so only the download of the
				// chosen PO fails.
				app.Server.Stop();

				var screen = app.Do("item list2 0");
				Assert.Contains("Error Downloading PO", screen);
			}
		}

		[Fact]
		public void Undo_TakesTheReceiptBack()
		{
			using (var app = new AppFixture())
			{
				OpenPo1002(app);
				// Receiving 10 raises both the line and the site by 10; undoing all brings both
				// back to where they were.
				double before = OnHand(app, ReceivingSite, 5);

				Receive(app, GlassCleanerUpc, 10);
				Assert.Equal(10, Received(app, "POD-UID-3"));
				Assert.Equal(before + 10, OnHand(app, ReceivingSite, 5));

				var screen = app.Do("menu undoAll");
				Assert.Contains("ReceivingUndoActivity", screen);
				app.Do("tap undoButton");
				screen = app.Do("dialog positive");
				Assert.Contains("NewItemReceiptActivity", screen);

				Assert.Equal(0, Received(app, "POD-UID-3"));
				Assert.Equal(before, OnHand(app, ReceivingSite, 5));
			}
		}

		[Fact]
		public void SeveralReceipts_GroupReceivesAcrossPos()
		{
			using (var app = new AppFixture())
			{
				var screen = OpenGroup(app);
				Assert.Contains("NewMultItemReceiptsActivity", screen);

				Scan(app, GlassCleanerUpc);
				// The scan asks for a choice; item 1 puts the 12 on POD-UID-5 and leaves POD-UID-3
				// at 0.
				app.Do("dialog 1");
				app.Do("type qtyET 12");
				screen = app.Do("tap saveButton");
				Assert.Contains("NewMultItemReceiptsActivity", screen);

				app.Do("tap sendButton");
				screen = app.Do("dialog positive");
				Assert.Contains("ItemReceiptMultReasonActivity", screen);
				app.Do("tap sendButton");
				Assert.Equal("Item Receipt sent successfully", TopAlert().Message);

				Assert.Equal(12, Received(app, "POD-UID-5"));
				Assert.Equal(0, Received(app, "POD-UID-3"));
			}
		}

		[Fact]
		public void SeveralReceipts_ReasonOfAShortLineClosesItsPo()
		{
			using (var app = new AppFixture())
			{
				OpenGroup(app);

				Scan(app, GlassCleanerUpc);
				// Item 0 puts both receipts on PO 1002: 20 cleaner and 8 soap.
				app.Do("dialog 0");
				app.Do("type qtyET 20");
				app.Do("tap saveButton");
				Scan(app, FloorSoapUpc);
				app.Do("dialog 0");
				app.Do("type qtyET 8");
				app.Do("tap saveButton");

				app.Do("tap sendButton");
				var screen = app.Do("dialog positive");
				Assert.Contains("ItemReceiptMultReasonActivity", screen);
				// The not-received reason, dialog item 2, is stored as reason 5 on the short
				// cleaner line; PO 1002 is then expected at status 2, while the untouched PO 1003
				// stays at 0.
				app.Do("tap notReceivedReasonText");
				app.Do("dialog 2");
				app.Do("dialog positive");
				app.Do("tap sendButton");
				Assert.Equal("Item Receipt sent successfully", TopAlert().Message);

				Assert.Equal(5, PoLine(app, "POD-UID-3").Int("reason"));
				Assert.Equal(2, app.Server.State["pos"].Find("uniqueid", "PO-UID-1002").Int("status"));
				Assert.Equal(0, app.Server.State["pos"].Find("uniqueid", "PO-UID-1003").Int("status"));
			}
		}

		[Fact]
		public void Pallet_ReceivedGoodsAreStoredAtALocation()
		{
			using (var app = new AppFixture())
			{
				// The paired devices file gets one entry before the PO opens.
				System.IO.File.WriteAllLines(System.IO.Path.Combine(app.DataDir, Android.Bluetooth.BluetoothAdapter.PairedDevicesFileName), new[] { "Socket CHS 7Ci|00:06:66:71:33:44" });
				OpenPo1002(app);

				var screen = app.Do("menu createPallet");
				Assert.Contains("PalletActivity", screen);
				// Creating the pallet writes a pallet row on the server, and Single requires
				// exactly one.
				var pallet = app.Server.State["pallets"].Rows.Single();

				app.Do("tap productsBtn");
				// Row 0 of the products, dialog item 0 and 6 units make one receipt detail tied to
				// the pallet's id.
				app.Do("item listView 0");
				app.Do("dialog 0");
				app.Do("type qtyET 6");
				screen = app.Do("tap saveButton");
				Assert.Contains("PalletActivity", screen);

				var detail = app.Server.State["irdetails"].Rows.Single();
				Assert.Equal(pallet.Id, detail.Int("pallet"));
				double binBefore = OnHand(app, 4, 5);

				// Saving the pallet asks for its location, and A-01-01 is listed with 84 on stock.
				screen = app.Do("tap btnSave");
				Assert.Contains("PalletLocationActivity", screen);
				Assert.Contains("A-01-01 | Picking | QTY on Stock: 84", screen);
				app.Do("start PalletLocationActivity");
				// Scanning the A-01-01 bin code narrows the list so that B-01-01 is not shown.
				Assert.DoesNotContain("B-01-01", app.Do("scan bin=A0101|siteid=4|"));
				app.Do("type searchView A-01");
				// Choosing A-01-01 (site 4) stores the pallet and its detail there and adds the 6
				// cleaner to that bin's stock.
				screen = app.Do("item listView 0");
				Assert.Contains("NewItemReceiptActivity", screen);

				Assert.Equal(4, pallet.Int("location"));
				Assert.Equal(4, detail.Int("site"));
				Assert.Equal(binBefore + 6, OnHand(app, 4, 5));
			}
		}

		[Fact]
		public void TransferOrder_CompletedPackIsReceived()
		{
			using (var app = new AppFixture())
			{
				OpenMainMenu(app);
				app.Do("start ItemReceiptTypeActivity");
				// The transfer list shows TP-3001; completing it and confirming both dialogs
				// returns to the list without it.
				var screen = app.Do("tap toLayout");
				Assert.Contains("TransferOrdersActivity", screen);
				Assert.Contains("TP-3001", screen);

				double before = OnHand(app, ReceivingSite, 2);

				screen = app.Do("tap linearLayout");
				Assert.Contains("TransferOrderActivity", screen);
				Assert.Contains("Sparkling Water 500ml", screen);
				app.Do("tap completeButton");
				app.Do("dialog positive");
				screen = app.Do("dialog positive");
				Assert.Contains("TransferOrdersActivity", screen);
				Assert.DoesNotContain("TP-3001", screen);

				// Transfer pack 1 moves to status 2, and product 2 gains 12 at the receiving site.
				Assert.Equal(2, app.Server.State["transferpacks"].ById(1).Int("status"));
				Assert.Equal(before + 12, OnHand(app, ReceivingSite, 2));
			}
		}
	}
}
