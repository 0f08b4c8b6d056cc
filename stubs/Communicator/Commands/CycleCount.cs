// Stand-in of the communicator's cycle count commands: tasks to count by location, product and out of stock, counted lines, finalize.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Communicator
{
	public partial class CommandHandlers
	{
		// [cyclecounttasks]: id|refnumber|warehouse|created|status|extrafields
		// [cyclecountdetails]: id|task|product|status|parameters ("Name=Value|Name=Value" the count is limited to)
		// [cyclecountlines]: id|uniqueid|task|detail|product|site|uom|qr|expected|counted|date|user|soli|extrafields
		// A counted line is accepted ("finalized=1") when it matches the quantity on hand or repeats the previous count;
		// otherwise it asks for a recount. Finalizing sets the inventory of each counted position to the counted quantity.
		const int CycleCountOpen = 0;
		const int CycleCountFinalized = 1;

		static readonly int[] CycleCountSiteTypes = { 2, 3, 6, 9, 14, 15 };

		static Row CycleCountTaskOf(WarehouseState state, Row detail)
		{
			return state["cyclecounttasks"].ById(detail.Int("task"));
		}

		static List<Row> OpenCycleCountDetails(WarehouseState state, int warehouseId)
		{
			return state["cyclecountdetails"].Where(x =>
			{
				if (x.Int("status") != CycleCountOpen)
					return false;

				var task = CycleCountTaskOf(state, x);
				return task != null && task.Int("status") == CycleCountOpen && task.Int("warehouse") == warehouseId;
			}).OrderBy(x => CycleCountTaskOf(state, x)["refnumber"]).ThenBy(x => x.Id).ToList();
		}

		static List<Row> CountedLinesOf(WarehouseState state, Row detail)
		{
			return state["cyclecountlines"].Where("detail", detail.Id);
		}

		static List<string> SplitParameters(string parameters)
		{
			return (parameters ?? string.Empty).Split('|').Select(x => x.Trim()).Where(x => x.Length > 0).ToList();
		}

		// "Name=Value|Name=Value" of the inventory parameter values behind a QR unique id
		static string QrParameters(WarehouseState state, string qr)
		{
			if (string.IsNullOrEmpty(qr))
				return string.Empty;

			var parts = new List<string>();

			foreach (var value in state["qrvalues"].Where("uniqueid", qr).OrderBy(x => x.Int("productparameter")))
			{
				var productParameter = state["productparameters"].ById(value.Int("productparameter"));
				var parameter = productParameter != null ? state["parameters"].ById(productParameter.Int("parameter")) : null;

				if (parameter != null)
					parts.Add(parameter["name"] + "=" + value["value"]);
			}

			return string.Join("|", parts);
		}

		static bool CycleCountMatches(WarehouseState state, Row detail, Row inventory)
		{
			var wanted = SplitParameters(detail["parameters"]);
			if (wanted.Count == 0)
				return true;

			var have = SplitParameters(QrParameters(state, inventory["qr"]));
			return wanted.All(w => have.Any(h => string.Equals(h, w, StringComparison.OrdinalIgnoreCase)));
		}

		// The inventory rows the detail has to count: its product, matching parameters, in the sites that are counted.
		static List<Row> CycleCountInventory(WarehouseState state, Row detail)
		{
			var task = CycleCountTaskOf(state, detail);
			int warehouseId = task != null ? task.Int("warehouse") : 0;

			return InventoryOfWarehouse(state, warehouseId).Where(x =>
			{
				var site = Site(state, x.Int("site"));
				return x.Int("product") == detail.Int("product") && site != null && CycleCountSiteTypes.Contains(site.Int("type")) &&
					CycleCountMatches(state, detail, x);
			}).ToList();
		}

		static List<int> CycleCountSites(WarehouseState state, Row detail)
		{
			return CycleCountInventory(state, detail).Select(x => x.Int("site")).Distinct().ToList();
		}

		static bool CycleCountReady(WarehouseState state, Row detail)
		{
			var lines = CountedLinesOf(state, detail);
			if (lines.Count == 0)
				return false;

			return CycleCountSites(state, detail).All(siteId => lines.Any(x => x.Int("site") == siteId));
		}

		static bool CycleCountAccepted(Row line)
		{
			return SplitParameters(line["extrafields"]).Contains("finalized=1");
		}

		static bool CycleCountSearch(WarehouseState state, Row detail, string criteria, string searchBy)
		{
			criteria = (criteria ?? string.Empty).Trim();
			if (criteria.Length == 0)
				return true;

			var texts = new List<string>();
			var task = CycleCountTaskOf(state, detail);
			var product = Product(state, detail.Int("product"));
			var inventory = CycleCountInventory(state, detail);

			switch ((searchBy ?? string.Empty).Trim().ToLowerInvariant())
			{
				case "task number":
					texts.Add(task["refnumber"]);
					break;
				case "product":
					if (product != null)
						texts.AddRange(new[] { product["name"], product["code"], product["upc"], product["sku"] });
					break;
				case "location":
					var sites = inventory.Select(x => x.Int("site")).Concat(CountedLinesOf(state, detail).Select(x => x.Int("site"))).Distinct();
					foreach (var site in sites.Select(x => Site(state, x)).Where(x => x != null))
						texts.AddRange(new[] { site["name"], site["code"] });
					break;
				default:
					texts.Add(detail["parameters"]);
					texts.AddRange(inventory.Select(x => QrParameters(state, x["qr"])));
					texts.AddRange(inventory.Select(x => x["qr"]));
					break;
			}

			return texts.Any(t => t.IndexOf(criteria, StringComparison.OrdinalIgnoreCase) >= 0);
		}

		// Lines read by DataAccessEx.LoadFullCycleCountNew, one per site to count (site 0 when nothing is on hand):
		// taskId^refnumber^extrafields^detailId^productId^parameters^siteId^site parameters
		static IEnumerable<string> CycleCountLines(WarehouseState state, Row detail)
		{
			var task = CycleCountTaskOf(state, detail);
			var inventory = CycleCountInventory(state, detail);

			if (inventory.Count == 0)
			{
				yield return CommandContext.Join20(task.Id, task["refnumber"], task["extrafields"], detail.Id, detail.Int("product"), detail["parameters"], 0, string.Empty);
				yield break;
			}

			foreach (var group in inventory.GroupBy(x => x.Int("site")))
			{
				yield return CommandContext.Join20(task.Id, task["refnumber"], task["extrafields"], detail.Id, detail.Int("product"), detail["parameters"],
					group.Key, QrParameters(state, group.First()["qr"]));
			}
		}

		static void SendCycleCountTasks(CommandContext c, List<Row> details, string[] fields, int qtyIndex, int indexIndex)
		{
			var page = qtyIndex < 0 ? details : Page(details, fields, qtyIndex, indexIndex);

			c.WriteString(details.Count.ToString());
			c.WriteDone();
			c.SendLines(page.SelectMany(x => CycleCountLines(c.State, x)).ToList());
		}

		// in: "salesmanId|qtyToShow|index|criteria|searchBy"; out: count, Exception_0, file: task lines
		[Command("GetCycleCountTasksNewCommand")]
		public void GetCycleCountTasksNew(CommandContext c)
		{
			var fields = c.ReadFields();
			int warehouseId = WarehouseOf(c, CommandContext.Int(CommandContext.Field(fields, 0)));

			var details = OpenCycleCountDetails(c.State, warehouseId)
				.Where(x => CycleCountSearch(c.State, x, CommandContext.Field(fields, 3), CommandContext.Field(fields, 4))).ToList();

			SendCycleCountTasks(c, details, fields, 1, 2);
		}

		// in: "salesmanId|siteId|qtyToShow|index|criteria|searchBy"; out: count, Exception_0, file: lines of the tasks with the product in the site
		[Command("GetCycleCountByLocationCommand")]
		public void GetCycleCountByLocation(CommandContext c)
		{
			var fields = c.ReadFields();
			int warehouseId = WarehouseOf(c, CommandContext.Int(CommandContext.Field(fields, 0)));
			int siteId = CommandContext.Int(CommandContext.Field(fields, 1));
			var sites = new HashSet<int>(LeafSites(c.State, siteId));

			var details = OpenCycleCountDetails(c.State, warehouseId).Where(x =>
				InventoryOfWarehouse(c.State, warehouseId).Any(i => i.Int("product") == x.Int("product") && sites.Contains(i.Int("site"))) ||
				CountedLinesOf(c.State, x).Any(l => sites.Contains(l.Int("site"))))
				.Where(x => CycleCountSearch(c.State, x, CommandContext.Field(fields, 4), CommandContext.Field(fields, 5))).ToList();

			SendCycleCountTasks(c, details, fields, 2, 3);
		}

		// in: "salesmanId|productId|qtyToShow|index|criteria|searchBy"; out: count, Exception_0, file: lines of the product's tasks
		[Command("GetCycleCountByProductCommand")]
		public void GetCycleCountByProduct(CommandContext c)
		{
			var fields = c.ReadFields();
			int warehouseId = WarehouseOf(c, CommandContext.Int(CommandContext.Field(fields, 0)));
			int productId = CommandContext.Int(CommandContext.Field(fields, 1));

			var details = OpenCycleCountDetails(c.State, warehouseId).Where(x => x.Int("product") == productId)
				.Where(x => CycleCountSearch(c.State, x, CommandContext.Field(fields, 4), CommandContext.Field(fields, 5))).ToList();

			SendCycleCountTasks(c, details, fields, 2, 3);
		}

		// in: salesman id; out: count, Exception_0, file: lines of the tasks with nothing on hand to count
		[Command("GetCycleCountForOutOfStocksCommand")]
		public void GetCycleCountForOutOfStocks(CommandContext c)
		{
			int warehouseId = WarehouseOf(c, CommandContext.Int(c.ReadString()));

			var details = OpenCycleCountDetails(c.State, warehouseId).Where(x => CycleCountInventory(c.State, x).Count == 0).ToList();

			SendCycleCountTasks(c, details, null, -1, -1);
		}

		// Line read by DataAccessEx.LoadCountedLines:
		// id^uniqueid^detail^product^site^expected^counted^uom^qr^date^user^extrafields^soli
		static string CountedLineText(Row line)
		{
			return CommandContext.Join20(line.Id, line["uniqueid"], line.Int("detail"), line.Int("product"), line.Int("site"), line.Double("expected"),
				line.Double("counted"), line.Int("uom"), line["qr"], line.Long("date"), line.Int("user"), line["extrafields"], line.Int("soli"));
		}

		// in: salesman id; out: Exception_0, file: the counted lines of the open tasks
		[Command("GetCountedLinesCommand")]
		public void GetCountedLines(CommandContext c)
		{
			int warehouseId = WarehouseOf(c, CommandContext.Int(c.ReadString()));

			var lines = OpenCycleCountDetails(c.State, warehouseId).SelectMany(x => CountedLinesOf(c.State, x)).Select(CountedLineText).ToList();

			c.WriteDone();
			c.SendLines(lines);
		}

		// in: "salesmanId|taskId|detailId|uniqueId|productId|uomId|qr|expected|counted|siteId|soli"; out: Exception_0 / _3 / _9
		[Command("AddProductToCycleCountCommand")]
		public void AddProductToCycleCount(CommandContext c)
		{
			var fields = c.ReadFields();
			int userId = CommandContext.Int(CommandContext.Field(fields, 0));
			var detail = c.State["cyclecountdetails"].ById(CommandContext.Int(CommandContext.Field(fields, 2)));
			string uniqueId = CommandContext.Field(fields, 3);
			int productId = CommandContext.Int(CommandContext.Field(fields, 4));
			int uomId = CommandContext.Int(CommandContext.Field(fields, 5));
			string qr = CommandContext.Field(fields, 6);
			double counted = CommandContext.Double(CommandContext.Field(fields, 8));
			int siteId = CommandContext.Int(CommandContext.Field(fields, 9));
			int soli = CommandContext.Int(CommandContext.Field(fields, 10));

			if (detail == null || detail.Int("product") != productId || Site(c.State, siteId) == null || uniqueId.Length == 0 || counted < 0)
			{
				c.WriteError(WarehouseExceptionType.DetailNotFound);
				return;
			}

			var task = CycleCountTaskOf(c.State, detail);
			if (detail.Int("status") != CycleCountOpen || task == null || task.Int("status") != CycleCountOpen)
			{
				c.WriteError(WarehouseExceptionType.TransactionStatus);
				return;
			}

			var inventory = FindInventory(c.State, siteId, productId, qr, soli);
			double conversion = uomId != 0 ? Conversion(c.State, uomId) : 1;
			double expected = Math.Round((inventory != null ? inventory.Double("qty") : 0) / conversion, 6);

			var table = c.State["cyclecountlines"];
			var line = table.Find("uniqueid", uniqueId);
			int times = 1;
			bool accepted = Math.Abs(counted - expected) < 0.000001;

			if (line == null)
			{
				line = table.Add("id", table.NextId(), "uniqueid", uniqueId, "task", task.Id, "detail", detail.Id, "product", productId, "site", siteId,
					"uom", uomId, "qr", qr, "expected", expected, "counted", counted, "date", DateTime.Now.Ticks, "user", userId, "soli", soli, "extrafields", string.Empty);
			}
			else
			{
				times = CommandContext.Int(SplitParameters(line["extrafields"]).Where(x => x.StartsWith("counted=")).Select(x => x.Substring(8)).FirstOrDefault()) + 1;
				accepted = accepted || Math.Abs(counted - line.Double("counted")) < 0.000001;

				line.Set("site", siteId).Set("uom", uomId).Set("qr", qr).Set("soli", soli).Set("expected", expected).Set("counted", counted)
					.Set("date", DateTime.Now.Ticks).Set("user", userId);
			}

			line.Set("extrafields", "counted=" + times + (accepted ? "|finalized=1" : string.Empty));
			c.WriteDone();
		}

		// in: "salesmanId|uniqueId"; out: Exception_0 / _3 / _9
		[Command("DeleteItemCycleCountCommand")]
		public void DeleteItemCycleCount(CommandContext c)
		{
			var fields = c.ReadFields();
			var line = c.State["cyclecountlines"].Find("uniqueid", CommandContext.Field(fields, 1));

			if (line == null)
			{
				c.WriteError(WarehouseExceptionType.DetailNotFound);
				return;
			}

			var detail = c.State["cyclecountdetails"].ById(line.Int("detail"));
			if (detail != null && detail.Int("status") != CycleCountOpen)
			{
				c.WriteError(WarehouseExceptionType.TransactionStatus);
				return;
			}

			c.State["cyclecountlines"].Remove(line);
			c.WriteDone();
		}

		// in: salesman id; out: Exception_0 — counts 0 in the warehouse for every open task with nothing on hand and nothing counted
		[Command("SetToZeroOutOfStocksCommand")]
		public void SetToZeroOutOfStocks(CommandContext c)
		{
			int userId = CommandContext.Int(c.ReadString());
			int warehouseId = WarehouseOf(c, userId);
			var warehouse = c.State["warehouses"].ById(warehouseId);
			int siteId = warehouse != null ? warehouse.Int("site") : 0;
			var table = c.State["cyclecountlines"];

			foreach (var detail in OpenCycleCountDetails(c.State, warehouseId))
			{
				if (CycleCountInventory(c.State, detail).Count > 0 || CountedLinesOf(c.State, detail).Count > 0)
					continue;

				var product = Product(c.State, detail.Int("product"));
				var uom = c.State["uoms"].Rows.FirstOrDefault(x => product != null && x["family"] == product["uomfamily"] && x.Bool("base"));

				table.Add("id", table.NextId(), "uniqueid", NewUniqueId(), "task", detail.Int("task"), "detail", detail.Id, "product", detail.Int("product"),
					"site", siteId, "uom", uom != null ? uom.Id : 0, "qr", string.Empty, "expected", 0.0, "counted", 0.0, "date", DateTime.Now.Ticks,
					"user", userId, "soli", 0, "extrafields", "counted=1|finalized=1");
			}

			c.WriteDone();
		}

		// in: salesman id; out: count of details ready, Exception_0, file: blocks "TASK", "taskId|refnumber|detailId|productId|parameters",
		// one "siteId|counted|recount" line per counted site, "END"
		[Command("GetCycleCountReadyToFinalizeCommand")]
		public void GetCycleCountReadyToFinalize(CommandContext c)
		{
			int warehouseId = WarehouseOf(c, CommandContext.Int(c.ReadString()));
			var ready = OpenCycleCountDetails(c.State, warehouseId).Where(x => CycleCountReady(c.State, x)).ToList();
			var lines = new List<string>();

			foreach (var detail in ready)
			{
				var task = CycleCountTaskOf(c.State, detail);

				lines.Add("TASK");
				lines.Add(CommandContext.Join(task.Id, task["refnumber"], detail.Id, detail.Int("product"), detail["parameters"]));

				foreach (var site in CountedLinesOf(c.State, detail).GroupBy(x => x.Int("site")))
				{
					double counted = site.Sum(x => x.Double("counted") * (x.Int("uom") != 0 ? Conversion(c.State, x.Int("uom")) : 1));
					lines.Add(CommandContext.Join(site.Key, counted, site.Any(x => !CycleCountAccepted(x)) ? 1 : 0));
				}

				lines.Add("END");
			}

			c.WriteString(ready.Count.ToString());
			c.WriteDone();
			c.SendLines(lines);
		}

		// in: "salesmanId|detailId,detailId..."; out: Exception_0 / _3 (closed or not ready) — the inventory takes the counted quantities
		[Command("FinalizeCycleCountCommand")]
		public void FinalizeCycleCount(CommandContext c)
		{
			var fields = c.ReadFields();
			int userId = CommandContext.Int(CommandContext.Field(fields, 0));
			var ids = CommandContext.Field(fields, 1).Split(',').Where(x => x.Trim().Length > 0).Select(CommandContext.Int).Distinct().ToList();
			var details = ids.Select(x => c.State["cyclecountdetails"].ById(x)).ToList();

			if (details.Count == 0 || details.Any(x => x == null))
			{
				c.WriteError(WarehouseExceptionType.DetailNotFound);
				return;
			}

			if (details.Any(x => x.Int("status") != CycleCountOpen || !CycleCountReady(c.State, x) || CountedLinesOf(c.State, x).Any(l => !CycleCountAccepted(l))))
			{
				c.WriteError(WarehouseExceptionType.TransactionStatus);
				return;
			}

			foreach (var detail in details)
			{
				int productId = detail.Int("product");

				foreach (var position in CountedLinesOf(c.State, detail).GroupBy(x => new { Site = x.Int("site"), Qr = x["qr"], Soli = x.Int("soli") }))
				{
					double counted = position.Sum(x => x.Double("counted") * (x.Int("uom") != 0 ? Conversion(c.State, x.Int("uom")) : 1));
					var inventory = FindInventory(c.State, position.Key.Site, productId, position.Key.Qr, position.Key.Soli);
					double onHand = inventory != null ? inventory.Double("qty") : 0;

					if (Math.Abs(counted - onHand) > 0.000001)
						AdjustInventory(c.State, position.Key.Site, productId, position.Key.Qr, position.Key.Soli, counted - onHand);
				}

				detail.Set("status", CycleCountFinalized);

				var task = CycleCountTaskOf(c.State, detail);
				if (task != null && c.State["cyclecountdetails"].Where("task", task.Id).All(x => x.Int("status") == CycleCountFinalized))
					task.Set("status", CycleCountFinalized).Set("extrafields", "finalizedby=" + userId);
			}

			c.WriteDone();
		}

		// in: task id; file: "id|refnumber|created|inprocess|extrafields|transactionId|first product|first parameters"
		[Command("GetTaskCommand")]
		public void GetTask(CommandContext c)
		{
			var task = c.State["cyclecounttasks"].ById(CommandContext.Int(c.ReadString()));

			if (task == null)
			{
				c.SendLines(new string[0]);
				return;
			}

			var details = c.State["cyclecountdetails"].Where("task", task.Id).OrderBy(x => x.Id).ToList();
			var first = details.FirstOrDefault();
			var product = first != null ? Product(c.State, first.Int("product")) : null;
			int counted = c.State["cyclecountlines"].Where("task", task.Id).Count;

			c.SendLines(new[] { CommandContext.Join(task.Id, task["refnumber"], task.Date("created"), counted > 0 ? 1 : 0,
				"counted=" + counted, task.Id,
				product != null ? product["name"] : string.Empty, first != null ? first["parameters"] : string.Empty) });
		}
	}
}
