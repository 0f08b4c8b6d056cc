// Stand-in of the communicator's product commands: lookups by id, barcode and text, parameters, QR lots and product edits.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Communicator
{
	public partial class CommandHandlers
	{
		static List<string> ProductParameterLines(WarehouseState state, int productId)
		{
			return state["productparameters"].Where("product", productId).Select(ProductParameterLine).ToList();
		}

		// in: product id; file: product line, then its product parameter lines
		[Command("GetProductByIdCommand")]
		public void GetProductById(CommandContext c)
		{
			var product = Product(c.State, CommandContext.Int(c.ReadString()));

			var lines = new List<string>();
			if (product != null)
			{
				lines.Add(ProductLine(product));
				lines.AddRange(ProductParameterLines(c.State, product.Id));
			}

			c.SendLines(lines);
		}

		static void SendProductsAndParameters(CommandContext c, List<Row> products)
		{
			var lines = new List<string>();

			lines.Add("PRODUCT");
			lines.AddRange(products.Select(ProductLine));
			lines.Add("PARAMETER");
			foreach (var product in products)
				lines.AddRange(ProductParameterLines(c.State, product.Id));

			c.SendLines(lines);
		}

		// in: barcode (UPC, SKU or code); file: "PRODUCT", product lines, "PARAMETER", product parameter lines
		[Command("WarehouseScanProductCommand")]
		public void WarehouseScanProduct(CommandContext c)
		{
			SendProductsAndParameters(c, ProductsMatching(c.State, c.ReadString()));
		}

		// in: "criteria|index"; file as WarehouseScanProductCommand, 50 products from index
		[Command("WarehouseSearchProductCommand")]
		public void WarehouseSearchProduct(CommandContext c)
		{
			var fields = c.ReadFields();
			string criteria = CommandContext.Field(fields, 0).Trim();
			int index = CommandContext.Int(CommandContext.Field(fields, 1));

			var found = c.State["products"].Where(x => criteria.Length == 0 ||
				new[] { x["name"], x["description"], x["code"], x["upc"], x["sku"] }.Any(v => v.IndexOf(criteria, StringComparison.OrdinalIgnoreCase) >= 0));

			SendProductsAndParameters(c, found.Skip(Math.Max(0, index)).Take(50).ToList());
		}

		// in: product id; out: count, file: product parameter lines
		[Command("GetParametersForProductCommand")]
		public void GetParametersForProduct(CommandContext c)
		{
			var lines = ProductParameterLines(c.State, CommandContext.Int(c.ReadString()));

			c.WriteString(lines.Count.ToString());
			c.SendLines(lines);
		}

		// in: "salesmanId|productId|weight|upc|sku|palletCapacity"; out: Exception_0 / Exception_9
		[Command("UpdateProductFieldsCommand")]
		public void UpdateProductFields(CommandContext c)
		{
			var fields = c.ReadFields();
			var product = Product(c.State, CommandContext.Int(CommandContext.Field(fields, 1)));

			if (product == null)
			{
				c.WriteError(WarehouseExceptionType.DetailNotFound);
				return;
			}

			product.Set("weight", CommandContext.Double(CommandContext.Field(fields, 2)));
			product.Set("upc", CommandContext.Field(fields, 3));
			product.Set("sku", CommandContext.Field(fields, 4));
			product.Set("palletsize", CommandContext.Int(CommandContext.Field(fields, 5)));

			c.WriteDone();
		}

		// in: "productParameterId:value|productParameterId:value"; out: the QR unique id of that set of values (created when new)
		[Command("CreateQRCommand")]
		public void CreateQR(CommandContext c)
		{
			var wanted = new List<KeyValuePair<int, string>>();

			foreach (string part in c.ReadString().Split('|'))
			{
				int colon = part.IndexOf(':');
				if (colon > 0)
					wanted.Add(new KeyValuePair<int, string>(CommandContext.Int(part.Substring(0, colon)), part.Substring(colon + 1)));
			}

			if (wanted.Count == 0)
			{
				c.WriteError(WarehouseExceptionType.Error);
				return;
			}

			var table = c.State["qrvalues"];

			foreach (var group in table.Rows.GroupBy(x => x["uniqueid"]))
			{
				var values = group.Select(x => new KeyValuePair<int, string>(x.Int("productparameter"), x["value"])).ToList();

				if (values.Count == wanted.Count && wanted.All(w => values.Any(v => v.Key == w.Key && v.Value == w.Value)))
				{
					c.WriteString(group.Key);
					return;
				}
			}

			int number = table.Rows.Select(x => x["uniqueid"]).Distinct().Count() + 1;
			string uniqueId = "QR-" + number.ToString("0000");
			while (table.Find("uniqueid", uniqueId) != null)
				uniqueId = "QR-" + (++number).ToString("0000");

			foreach (var value in wanted)
				table.Add("id", table.NextId(), "uniqueid", uniqueId, "productparameter", value.Key, "value", value.Value, "extrafields", string.Empty);

			c.WriteString(uniqueId);
		}
	}
}
