// Stand-in of the communicator's inventory commands: on-hand per site, product, category, picking and receiving areas, bins.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Communicator
{
	public partial class CommandHandlers
	{
		// Inventory line read by DataAccessEx.LoadInventoriesFromFile:
		// id^site^product^qty^qr^extrafields^soli^salesorder^shipment^palletid^palletnumber
		public static string InventoryLine(Row row)
		{
			return CommandContext.Join20(row.Id, row.Int("site"), row.Int("product"), row.Double("qty"), row["qr"], row["extrafields"],
				row.Int("soli"), row["salesorder"], row["shipment"], row.Int("palletid"), row["palletnumber"]);
		}

		static void SendInventory(CommandContext c, IEnumerable<Row> rows)
		{
			c.SendLines(rows.Where(x => x.Double("qty") > 0).Select(InventoryLine));
		}

		static List<Row> Page(List<Row> rows, string[] fields, int qtyIndex, int indexIndex)
		{
			int qtyToShow = CommandContext.Int(CommandContext.Field(fields, qtyIndex));
			int index = CommandContext.Int(CommandContext.Field(fields, indexIndex));

			var page = rows.Skip(Math.Max(0, index) * Math.Max(0, qtyToShow));
			return (qtyToShow > 0 ? page.Take(qtyToShow) : page).ToList();
		}

		static List<Row> Search(WarehouseState state, List<Row> rows, string criteria, string searchBy)
		{
			criteria = (criteria ?? string.Empty).Trim();
			if (criteria.Length == 0)
				return rows;

			return rows.Where(x =>
			{
				var product = Product(state, x.Int("product"));
				var site = Site(state, x.Int("site"));
				var texts = new List<string> { x["qr"] };

				if (product != null)
					texts.AddRange(new[] { product["name"], product["code"], product["upc"], product["sku"] });
				if (site != null && !string.Equals(searchBy, "product", StringComparison.OrdinalIgnoreCase))
					texts.AddRange(new[] { site["name"], site["code"] });

				texts.AddRange(state["qrvalues"].Where("uniqueid", x["qr"]).Select(v => v["value"]));

				return texts.Any(t => t.IndexOf(criteria, StringComparison.OrdinalIgnoreCase) >= 0);
			}).ToList();
		}

		// in: "siteId,siteId..."; file: inventory lines
		[Command("WarehouseGetInventoryForSiteCommand")]
		public void WarehouseGetInventoryForSite(CommandContext c)
		{
			var sites = new HashSet<int>(c.ReadString().Split(',').Select(CommandContext.Int));
			SendInventory(c, c.State["inventory"].Where(x => sites.Contains(x.Int("site"))));
		}

		// in: "salesmanId|productId"; out: "siteId:lot:expirationTicks:qty|..." (read by NewEditProductActivity)
		[Command("GetProductOHPerSiteCommand")]
		public void GetProductOHPerSite(CommandContext c)
		{
			var fields = c.ReadFields();
			int warehouseId = WarehouseOf(c, CommandContext.Int(CommandContext.Field(fields, 0)));
			int productId = CommandContext.Int(CommandContext.Field(fields, 1));

			var perSite = InventoryOfWarehouse(c.State, warehouseId).Where(x => x.Int("product") == productId)
				.GroupBy(x => new { Site = x.Int("site"), Lot = LotOf(c.State, x["qr"]), Expiration = ExpirationTicksOf(c.State, x["qr"]) })
				.Select(g => g.Key.Site + ":" + g.Key.Lot + ":" + g.Key.Expiration + ":" + CommandContext.Number(g.Sum(x => x.Double("qty"))));

			c.WriteString(string.Join("|", perSite));
		}

		// in: salesman id; file: inventory lines of the user's warehouse
		[Command("GetCurrentInventoryCommand")]
		public void GetCurrentInventory(CommandContext c)
		{
			SendInventory(c, InventoryOfWarehouse(c.State, WarehouseOf(c, CommandContext.Int(c.ReadString()))));
		}

		// in: "productId|salesmanId"; file: inventory lines of the product
		[Command("GetProductInventoriesCommand")]
		public void GetProductInventories(CommandContext c)
		{
			var fields = c.ReadFields();
			int productId = CommandContext.Int(CommandContext.Field(fields, 0));
			int warehouseId = WarehouseOf(c, CommandContext.Int(CommandContext.Field(fields, 1)));

			SendInventory(c, InventoryOfWarehouse(c.State, warehouseId).Where(x => x.Int("product") == productId));
		}

		// in: "salesmanId|productId"; out: quantity on hand in the warehouse
		[Command("GetProductWarehouseOHCommand")]
		public void GetProductWarehouseOH(CommandContext c)
		{
			var fields = c.ReadFields();
			int warehouseId = WarehouseOf(c, CommandContext.Int(CommandContext.Field(fields, 0)));

			c.WriteString(CommandContext.Number(QtyOnHand(c.State, warehouseId, CommandContext.Int(CommandContext.Field(fields, 1)))));
		}

		// in: "salesmanId|categoryId,categoryId|onlyInPicking(1/0)"; file: inventory lines
		[Command("GetInventoryInCategoryCommand")]
		public void GetInventoryInCategory(CommandContext c)
		{
			var fields = c.ReadFields();
			int warehouseId = WarehouseOf(c, CommandContext.Int(CommandContext.Field(fields, 0)));
			var categories = new HashSet<int>(CommandContext.Field(fields, 1).Split(',').Where(x => x.Length > 0).Select(CommandContext.Int));
			bool onlyInPicking = CommandContext.Field(fields, 2) == "1";

			SendInventory(c, InventoryOfWarehouse(c.State, warehouseId).Where(x =>
			{
				var product = Product(c.State, x.Int("product"));
				var site = Site(c.State, x.Int("site"));
				return product != null && (categories.Count == 0 || categories.Contains(product.Int("category"))) &&
					(!onlyInPicking || (site != null && site.Bool("usedforpicking")));
			}));
		}

		// in: salesman id; file: inventory lines of the sites used for picking
		[Command("GetInventoryInPickingAreaCommand")]
		public void GetInventoryInPickingArea(CommandContext c)
		{
			int warehouseId = WarehouseOf(c, CommandContext.Int(c.ReadString()));

			SendInventory(c, InventoryOfWarehouse(c.State, warehouseId).Where(x =>
			{
				var site = Site(c.State, x.Int("site"));
				return site != null && site.Bool("usedforpicking");
			}));
		}

		// in: "siteId|productId|qr|soli"; file: the one inventory line (or nothing)
		[Command("WarehouseItemInventoryCommand")]
		public void WarehouseItemInventory(CommandContext c)
		{
			var fields = c.ReadFields();
			var row = FindInventory(c.State, CommandContext.Int(CommandContext.Field(fields, 0)), CommandContext.Int(CommandContext.Field(fields, 1)),
				CommandContext.Field(fields, 2), CommandContext.Int(CommandContext.Field(fields, 3)));

			SendInventory(c, row != null ? new[] { row } : new Row[0]);
		}

		// in: "salesmanId|qtyToShow|index|criteria|searchBy"; out: count, file: inventory lines in the receiving areas
		[Command("WarehouseInventoryInReceivingCommand")]
		public void WarehouseInventoryInReceiving(CommandContext c)
		{
			var fields = c.ReadFields();
			int warehouseId = WarehouseOf(c, CommandContext.Int(CommandContext.Field(fields, 0)));

			var rows = InventoryOfWarehouse(c.State, warehouseId).Where(x =>
			{
				var site = Site(c.State, x.Int("site"));
				return site != null && (site.Int("type") == 3 || site.Int("type") == 14);
			}).ToList();

			rows = Search(c.State, rows, CommandContext.Field(fields, 3), CommandContext.Field(fields, 4));

			c.WriteString(rows.Count.ToString());
			SendInventory(c, Page(rows, fields, 1, 2));
		}

		// in: "salesmanId|qtyToShow|index|criteria|searchBy"; out: count, file: inventory lines that can be moved
		[Command("WarehouseInventoryToTransferCommand")]
		public void WarehouseInventoryToTransfer(CommandContext c)
		{
			var fields = c.ReadFields();
			int warehouseId = WarehouseOf(c, CommandContext.Int(CommandContext.Field(fields, 0)));

			var rows = InventoryOfWarehouse(c.State, warehouseId).Where(x =>
			{
				var site = Site(c.State, x.Int("site"));
				return site != null && site.Int("type") != 12;
			}).ToList();

			rows = Search(c.State, rows, CommandContext.Field(fields, 3), CommandContext.Field(fields, 4));

			c.WriteString(rows.Count.ToString());
			SendInventory(c, Page(rows, fields, 1, 2));
		}

		// in: product id; out: "siteId|siteId..." of the bins that may hold the product
		[Command("GetAllowedSitesForProductCommand")]
		public void GetAllowedSitesForProduct(CommandContext c)
		{
			int productId = CommandContext.Int(c.ReadString());
			int warehouseId = WarehouseOf(c);

			var sites = SitesOfWarehouse(c.State, warehouseId).Where(x => x.Int("type") == 2 &&
				(!x.Bool("onlyallowedproducts") || x.IntList("allowedproducts").Contains(productId))).Select(x => x.Id).ToList();

			if (sites.Count == 0)
				c.WriteError(WarehouseExceptionType.Error);
			else
				c.WriteString(string.Join("|", sites));
		}

		// in: salesman id; file: inventory lines of the warehouse to count
		[Command("GetInventoryToCountCommand")]
		public void GetInventoryToCount(CommandContext c)
		{
			int warehouseId = WarehouseOf(c, CommandContext.Int(c.ReadString()));

			SendInventory(c, InventoryOfWarehouse(c.State, warehouseId).Where(x =>
			{
				var site = Site(c.State, x.Int("site"));
				return site != null && site.Int("type") == 2;
			}));
		}

		// in: "siteId|maxQty"; out: Exception_0 / Exception_9
		[Command("WarehouseSetBinMaxQtyCommand")]
		public void WarehouseSetBinMaxQty(CommandContext c)
		{
			var fields = c.ReadFields();
			var site = Site(c.State, CommandContext.Int(CommandContext.Field(fields, 0)));

			if (site == null)
			{
				c.WriteError(WarehouseExceptionType.DetailNotFound);
				return;
			}

			site.Set("maxqty", CommandContext.Double(CommandContext.Field(fields, 1)));
			c.WriteDone();
		}

		// in: "salesmanId|siteId"; file: the site line
		[Command("WarehouseSiteIdCommand")]
		public void WarehouseSiteId(CommandContext c)
		{
			var fields = c.ReadFields();
			var site = Site(c.State, CommandContext.Int(CommandContext.Field(fields, 1)));

			c.SendLines(site != null ? new[] { SiteLine(site) } : new string[0]);
		}
	}
}
