// Stand-in of the communicator's check-inventory command and the lot/expiration of an inventory QR.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Communicator
{
	public partial class CommandHandlers
	{
		// Value of the QR's parameter that matches, or "" when the QR has none.
		static string QrValue(WarehouseState state, string qr, Func<Row, bool> parameterMatches)
		{
			if (string.IsNullOrEmpty(qr))
				return string.Empty;

			foreach (var value in state["qrvalues"].Where("uniqueid", qr))
			{
				var productParameter = state["productparameters"].ById(value.Int("productparameter"));
				var parameter = productParameter != null ? state["parameters"].ById(productParameter.Int("parameter")) : null;

				if (parameter != null && parameterMatches(parameter))
					return value["value"];
			}

			return string.Empty;
		}

		public static string LotOf(WarehouseState state, string qr)
		{
			return QrValue(state, qr, p => string.Equals(p["name"], "Lot", StringComparison.OrdinalIgnoreCase));
		}

		public static long ExpirationTicksOf(WarehouseState state, string qr)
		{
			return ParseExpiration(QrValue(state, qr, p => string.Equals(p["type"], "date", StringComparison.OrdinalIgnoreCase)));
		}

		// in: "salesmanId|qtyToShow|index|criteria|searchBy" (index: page number; searchBy: Product, Location or Inventory Parameter);
		// out: count of products found, file: inventory lines of the products of that page
		[Command("WarehouseCheckInventoryCommand")]
		public void WarehouseCheckInventory(CommandContext c)
		{
			var fields = c.ReadFields();
			int warehouseId = WarehouseOf(c, CommandContext.Int(CommandContext.Field(fields, 0)));
			int qtyToShow = CommandContext.Int(CommandContext.Field(fields, 1));
			int index = Math.Max(0, CommandContext.Int(CommandContext.Field(fields, 2)));
			string criteria = CommandContext.Field(fields, 3).Trim();
			string searchBy = CommandContext.Field(fields, 4);

			var rows = InventoryOfWarehouse(c.State, warehouseId).Where(x =>
			{
				var product = Product(c.State, x.Int("product"));
				if (product == null)
					return false;

				if (criteria.Length == 0)
					return true;

				var texts = new List<string>();

				if (string.Equals(searchBy, "Location", StringComparison.OrdinalIgnoreCase))
				{
					var site = Site(c.State, x.Int("site"));
					if (site != null)
						texts.AddRange(new[] { site["name"], site["code"] });
				}
				else if (string.Equals(searchBy, "Inventory Parameter", StringComparison.OrdinalIgnoreCase))
				{
					texts.Add(x["qr"]);
					texts.AddRange(c.State["qrvalues"].Where("uniqueid", x["qr"]).Select(v => v["value"]));
				}
				else
					texts.AddRange(new[] { product["name"], product["code"], product["upc"], product["sku"] });

				return texts.Any(t => t.IndexOf(criteria, StringComparison.OrdinalIgnoreCase) >= 0);
			}).ToList();

			var products = rows.Select(x => Product(c.State, x.Int("product"))).GroupBy(x => x.Id).Select(g => g.First())
				.OrderBy(x => x["name"], StringComparer.OrdinalIgnoreCase).ToList();

			var page = qtyToShow > 0 ? products.Skip(index * qtyToShow).Take(qtyToShow).ToList() : products;

			c.WriteString(products.Count.ToString());
			SendInventory(c, page.SelectMany(p => rows.Where(x => x.Int("product") == p.Id)
				.OrderBy(x => Site(c.State, x.Int("site")) != null ? Site(c.State, x.Int("site"))["name"] : string.Empty, StringComparer.OrdinalIgnoreCase)));
		}
	}
}
