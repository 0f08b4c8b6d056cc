// Stand-in of the communicator's shared lookups: users, warehouses, sites, products and inventory as the app's parsers read them.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Communicator
{
	public partial class CommandHandlers
	{
		public static Row UserById(WarehouseState state, int userId)
		{
			return state["users"].ById(userId);
		}

		public static int WarehouseOf(WarehouseState state, int userId)
		{
			var user = UserById(state, userId);

			if (user != null)
			{
				int current = user.Int("currentwarehouse");
				if (current != 0)
					return current;

				var assigned = user.IntList("warehouses");
				if (assigned.Count > 0)
					return assigned[0];
			}

			var first = state["warehouses"].Rows.FirstOrDefault();
			return first != null ? first.Id : 0;
		}

		public static int WarehouseOf(CommandContext context, int userId = 0)
		{
			return WarehouseOf(context.State, userId != 0 ? userId : context.SalesmanId);
		}

		// The warehouse's work flow, the app's W_SystemWorkFlowKey: "Pick,Pack", or empty when the server packs the picked orders itself
		public static string WorkFlowOf(WarehouseState state, int warehouseId)
		{
			var warehouse = state["warehouses"].ById(warehouseId);
			return warehouse != null ? warehouse["workflow"] : string.Empty;
		}

		public static List<Row> SitesOfWarehouse(WarehouseState state, int warehouseId)
		{
			return state["sites"].Where("warehouse", warehouseId);
		}

		public static Row Site(WarehouseState state, int siteId)
		{
			return state["sites"].ById(siteId);
		}

		public static Row SiteOfType(WarehouseState state, int warehouseId, int siteType)
		{
			return SitesOfWarehouse(state, warehouseId).FirstOrDefault(x => x.Int("type") == siteType);
		}

		public static List<Row> ChildSites(WarehouseState state, int siteId)
		{
			return state["sites"].Where("parent", siteId);
		}

		public static List<int> LeafSites(WarehouseState state, int siteId)
		{
			var children = ChildSites(state, siteId);

			if (children.Count == 0)
				return new List<int> { siteId };

			return children.SelectMany(x => LeafSites(state, x.Id)).ToList();
		}

		public static Row Product(WarehouseState state, int productId)
		{
			return state["products"].ById(productId);
		}

		public static Row Uom(WarehouseState state, int uomId)
		{
			return state["uoms"].ById(uomId);
		}

		public static double Conversion(WarehouseState state, int uomId)
		{
			var uom = Uom(state, uomId);
			double conversion = uom != null ? uom.Double("conversion") : 1;
			return conversion > 0 ? conversion : 1;
		}

		// Site line of WarehouseSitesCommand / WarehouseSiteIdCommand:
		// id|name|description|local|-|-|extrafields|parent|warehouse|type|code|color|usedforpicking|maxqty|pickingorder|-|restrictionfree|-|returnarea|onlyallowedproducts|lotrestriction
		public static string SiteLine(Row site)
		{
			return CommandContext.Join(site.Id, site["name"], string.Empty, CommandContext.Bool(false), string.Empty, string.Empty,
				site["extrafields"], site.Int("parent"), site.Int("warehouse"), site.Int("type"), site["code"], site["color"],
				site.Bool("usedforpicking") ? 1 : 0, site["maxqty"].Length == 0 ? -1 : site.Double("maxqty"), site.Int("pickingorder"), 0,
				site.Bool("restrictionfree") ? 1 : 0, 0, site.Int("type") == 9 ? 1 : 0, site.Bool("onlyallowedproducts") ? 1 : 0,
				site.Int("lotrestriction"));
		}

		// Product line of WarehouseProductsCommand and the product lookups:
		// id|name|description|code|upc|sku|itemtype|extrafields|nonvisibleextrafields|uomfamily|category|palletsize|weight|-|active
		public static string ProductLine(Row product)
		{
			return CommandContext.Join(product.Id, product["name"], product["description"], product["code"], product["upc"], product["sku"],
				product.Int("type"), product["extrafields"], string.Empty, product["uomfamily"], product.Int("category"),
				product.Int("palletsize"), product.Double("weight"), string.Empty, CommandContext.Bool(product["active"].Length == 0 || product.Bool("active")));
		}

		// Product parameter line: id|product|parameter|default value
		public static string ProductParameterLine(Row productParameter)
		{
			return CommandContext.Join(productParameter.Id, productParameter.Int("product"), productParameter.Int("parameter"), productParameter["defaults"]);
		}

		public static List<Row> ProductsMatching(WarehouseState state, string barcode)
		{
			barcode = (barcode ?? string.Empty).Trim();

			return state["products"].Where(x =>
				string.Equals(x["upc"], barcode, StringComparison.OrdinalIgnoreCase) ||
				string.Equals(x["sku"], barcode, StringComparison.OrdinalIgnoreCase) ||
				string.Equals(x["code"], barcode, StringComparison.OrdinalIgnoreCase) ||
				x["id"] == barcode);
		}

		public static List<Row> InventoryOfWarehouse(WarehouseState state, int warehouseId)
		{
			var sites = new HashSet<int>(SitesOfWarehouse(state, warehouseId).Select(x => x.Id));
			return state["inventory"].Where(x => sites.Contains(x.Int("site")) && x.Double("qty") > 0);
		}

		public static Row FindInventory(WarehouseState state, int siteId, int productId, string qr, int soli)
		{
			return state["inventory"].Rows.FirstOrDefault(x => x.Int("site") == siteId && x.Int("product") == productId &&
				string.Equals(x["qr"], qr ?? string.Empty, StringComparison.OrdinalIgnoreCase) && x.Int("soli") == soli);
		}

		// Moves qty (base units) into or out of a site; returns false when there is not enough to take.
		public static bool AdjustInventory(WarehouseState state, int siteId, int productId, string qr, int soli, double qty)
		{
			var row = FindInventory(state, siteId, productId, qr, soli);

			if (qty < 0 && (row == null || row.Double("qty") + qty < -0.0001))
				return false;

			if (row == null)
			{
				var table = state["inventory"];
				row = table.Add("id", table.NextId(), "site", siteId, "product", productId, "qty", 0.0, "qr", qr ?? string.Empty, "soli", soli, "extrafields", string.Empty);
			}

			row.Set("qty", Math.Round(row.Double("qty") + qty, 6));
			return true;
		}

		public static double QtyOnHand(WarehouseState state, int warehouseId, int productId)
		{
			return InventoryOfWarehouse(state, warehouseId).Where(x => x.Int("product") == productId).Sum(x => x.Double("qty"));
		}

		public static string NewUniqueId()
		{
			return Guid.NewGuid().ToString("N");
		}
	}
}
