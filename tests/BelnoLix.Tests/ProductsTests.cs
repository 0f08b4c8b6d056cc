using System.Collections.Generic;
using Android.App;
using Android.Views;
using Android.Widget;
using Communicator;
using Xunit;

namespace BelnoLix.Tests
{
	public class ProductsTests
	{
		/// <summary>
		/// Both UPCs must equal the upc of seeded products, since the tests scan them and compare
		/// them with what the screens show.
		/// </summary>
		const string OrangeJuiceUpc = "012345678905";
		const string PotatoChipsUpc = "012345678929";

		/// <summary>
		/// `as` gives null when the top dialog is not an AlertDialog, so reading Message then
		/// throws NullReferenceException.
		/// </summary>
		static AlertDialog TopAlert()
		{
			return Host.TopDialog as AlertDialog;
		}

		static string Text(View view, string id)
		{
			return ((TextView)view.FindViewById(Host.IdOf(id))).Text;
		}

		// Rows of the list nested in each row of the outer list: "outer row text: inner texts".
		static List<string> NestedRows(string listId, string rowTextId, string innerListId, params string[] innerTextIds)
		{
			var rows = new List<string>();
			var list = (ListView)Host.Top.FindViewById(Host.IdOf(listId));

			// GetView is called with no view to reuse, so every adapter row is built, including
			// rows that would be off screen.
			for (int i = 0; i < list.Adapter.Count; i++)
			{
				var row = list.Adapter.GetView(i, null, list);
				var inner = (ListView)row.FindViewById(Host.IdOf(innerListId));

				for (int j = 0; j < inner.Adapter.Count; j++)
				{
					var innerRow = inner.Adapter.GetView(j, null, inner);
					var texts = new List<string>();
					foreach (var id in innerTextIds)
						texts.Add(Text(innerRow, id));

					// One entry per inner row, so an outer row with an empty inner list adds
					// nothing. For example, outer text "A-01-01" with inner texts "OH: 36 Each"
					// and "Lot: LOT-OJ-2401" gives "A-01-01: OH: 36 Each Lot: LOT-OJ-2401".
					rows.Add(Text(row, rowTextId) + ": " + string.Join(" ", texts));
				}
			}

			return rows;
		}

		// Main menu -> Products -> Beverages.
		static string OpenBeverages(AppFixture app)
		{
			app.OpenMainMenu();
			var screen = app.Do("tap productslayout");
			Assert.Contains("NewCategoriesActivity", screen);
			// Beverages must stay at row 1, because the next step opens "item listView 1".
			Assert.Contains("row 1: Beverages", screen);
			return app.Do("item listView 1");
		}

		[Fact]
		public void Products_CategoryProductsAndDetails()
		{
			using (var app = new AppFixture())
			{
				var screen = OpenBeverages(app);
				Assert.Contains("NewProductsActivity \"Beverages\"", screen);
				Assert.Contains("Orange Juice 1L", screen);
				Assert.Contains("Sparkling Water 500ml", screen);
				Assert.DoesNotContain("Potato Chips", screen);

				// A long press opens the details screen, while a plain tap opens the edit screen.
				screen = app.Do("longitem listView 0");
				Assert.Contains("ProductDetailsActivity", screen);
				Assert.Contains("TextView sku \"BEV-OJ-1L\"", screen);
				Assert.Contains("TextView upc \"" + OrangeJuiceUpc + "\"", screen);
				Assert.Contains("TextView category \"Beverages\"", screen);

				screen = app.Do("key Back");
				Assert.Contains("NewProductsActivity", screen);
			}
		}

		[Fact]
		public void Products_EditUpcAndCapacity_KeptByCommunicator()
		{
			using (var app = new AppFixture())
			{
				OpenBeverages(app);

				var screen = app.Do("item listView 0");
				Assert.Contains("NewEditProductActivity", screen);
				Assert.Contains("EditText editPalletCapacity \"480\"", screen);

				var inventory = NestedRows("inventoryList", "siteTextView", "siteInventoryList", "siteTextView", "lotTextView");
				Assert.Contains("A-01-01: OH: 36 Each Lot: LOT-OJ-2401", inventory);
				Assert.Contains("B-01-01: OH: 120 Each Lot: LOT-OJ-2402", inventory);

				app.Do("type editUpc 012345678999");
				app.Do("type editPalletCapacity 500");
				screen = app.Do("tap save");
				Assert.Contains("NewProductsActivity", screen);

				// Read from the server state, so the save must have reached the communicator. Id 1
				// is the Orange Juice row shown first.
				var product = app.Server.State["products"].ById(1);
				Assert.Equal("012345678999", product["upc"]);
				Assert.Equal(500, product.Int("palletsize"));
				// The SKU was not edited and must come back unchanged.
				Assert.Equal("BEV-OJ-1L", product["sku"]);

				// Download again; the app reopens the screens it had open when it keeps their states.
				screen = app.Do("start LoadingForMain");
				// When the screen states are not restored, the download ends on the main menu and
				// the screens are opened again.
				if (!screen.Contains("NewProductsActivity"))
				{
					app.Do("tap productslayout");
					app.Do("item listView 1");
				}
				screen = app.Do("longitem listView 0");
				Assert.Contains("TextView upc \"012345678999\"", screen);
			}
		}

		[Fact]
		public void Products_ScanWithoutFieldSelected_AsksToSelectUpcOrSku()
		{
			using (var app = new AppFixture())
			{
				OpenBeverages(app);
				app.Do("item listView 0");

				// No field has focus yet, so the scan only raises the prompt.
				app.Do("scan " + OrangeJuiceUpc);
				Assert.Equal("Please select the UPC or SKU to enter a value", TopAlert().Message);

				var screen = app.Do("dialog positive");
				Assert.Contains("EditText editUpc \"" + OrangeJuiceUpc + "\"", screen);
				// Confirming fills the field, but nothing is saved, so the server still holds the
				// old UPC.
				Assert.Equal(OrangeJuiceUpc, app.Server.State["products"].ById(1)["upc"]);
			}
		}

		[Fact]
		public void Products_Image_ShownFromTheDownloadedImages()
		{
			using (var app = new AppFixture())
			{
				// Set before navigating so the downloaded data already carries the image name.
				app.Server.State["products"].ById(1).Set("image", "orange-juice.png");
				OpenBeverages(app);
				app.Do("item listView 0");

				var screen = app.Do("tap imageProduct");
				Assert.Contains("NewProductImageActivity", screen);
				var image = (ImageView)Host.Top.FindViewById(Host.IdOf("productImage"));
				Assert.EndsWith("orange-juice.png", image.ImageUri.Path);

				screen = app.Do("key Back");
				Assert.Contains("NewEditProductActivity", screen);
			}
		}

		[Fact]
		public void CheckInventory_ScanUpc_ShowsOnHandPerSite()
		{
			using (var app = new AppFixture())
			{
				app.OpenMainMenu();
				var screen = app.Do("tap invLayout");
				Assert.Contains("CheckInventoryActivity", screen);

				screen = app.Do("scan " + PotatoChipsUpc);
				Assert.Contains("searchedText \"potato chips 200g\"", screen);
				Assert.Contains("row 0: Potato Chips 200g", screen);
				Assert.DoesNotContain("row 1:", screen);

				var inventory = NestedRows("listView", "text1", "listView", "text1", "text2");
				// Equal also checks order: A-01-02 must come before B-01-01.
				Assert.Equal(new[] { "Potato Chips 200g: OH: 60 Each A-01-02", "Potato Chips 200g: OH: 144 Each B-01-01" }, inventory);

				// Taken on the server after the first scan, so the second scan must read it again:
				// 60 - 10 = 50 at A-01-02.
				CommandHandlers.AdjustInventory(app.Server.State, 5, 3, "QR-0003", 0, -10);
				screen = app.Do("scan " + PotatoChipsUpc);
				inventory = NestedRows("listView", "text1", "listView", "text1", "text2");
				Assert.Contains("Potato Chips 200g: OH: 50 Each A-01-02", inventory);
			}
		}

		[Fact]
		public void CheckInventory_TypedSearch_NarrowsTheList()
		{
			using (var app = new AppFixture())
			{
				app.OpenMainMenu();
				app.Do("tap invLayout");

				app.Do("tap searchLayout");
				app.Do("type searchBar juice");
				var screen = app.Do("ime searchBar");
				Assert.Contains("searchedText \"juice\"", screen);
				Assert.Contains("row 0: Orange Juice 1L", screen);
				Assert.DoesNotContain("row 1:", screen);

				// The search bar is tapped open again before each new search.
				app.Do("tap searchLayout");
				app.Do("type searchBar zzzz");
				screen = app.Do("ime searchBar");
				Assert.DoesNotContain("row 0:", screen);
			}
		}

		[Fact]
		public void CheckInventory_UnknownUpc_SaysThereIsNoInventory()
		{
			using (var app = new AppFixture())
			{
				app.OpenMainMenu();
				app.Do("tap invLayout");

				app.Do("scan 000000000000");
				Assert.Equal("There is no inventory for the scanned product.", TopAlert().Message);

				var screen = app.Do("dialog positive");
				Assert.Contains("CheckInventoryActivity", screen);
			}
		}
	}
}
