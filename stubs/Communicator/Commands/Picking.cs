// Stand-in of the communicator's picking commands: order headers, full orders, picked lines, adjustments, swaps, added lines, undo and sending.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Communicator
{
	public partial class CommandHandlers
	{
		// [orderpicks]: id|uniqueid|order|master|product|uom|qty|expected|source|target|qr|type|reason|picker|date|soli|extrafields
		// qty and expected are in the unit of the order line; inventory moves qty * conversion base units.
		const int PickingTypePicked = 0;
		const int PickingTypeDamaged = 1;
		const int PickingTypeAdjustment = 2;

		const int PickingOrderReady = 2;
		const int PickingOrderInPicking = 3;
		const int PickingOrderPicked = 4;

		const int PickingLineDeleted = 8;

		public static Row FindPickingOrder(WarehouseState state, string key)
		{
			var table = state["orders"];
			return table.Find("uniqueid", key) ?? table.Find("number", key) ?? (CommandContext.Int(key) != 0 ? table.ById(CommandContext.Int(key)) : null);
		}

		public static List<Row> PickingOrderLines(WarehouseState state, Row order)
		{
			return state["orderdetails"].Where(x => x.Int("order") == order.Id && x.Int("status") != PickingLineDeleted);
		}

		public static List<Row> OrderLinePicks(WarehouseState state, Row line)
		{
			return state["orderpicks"].Where(x => x["master"] == line["uniqueid"]);
		}

		static double OrderLinePicked(WarehouseState state, Row line)
		{
			return OrderLinePicks(state, line).Where(x => x.Int("type") == PickingTypePicked).Sum(x => x.Double("qty"));
		}

		static string OrderPickNumber(Row order)
		{
			return "PK-" + order.Id.ToString("0000");
		}

		static int PickingOrderPercent(WarehouseState state, Row order)
		{
			var lines = PickingOrderLines(state, order);
			double ordered = lines.Sum(x => x.Double("ordered"));
			double picked = lines.Sum(x => Math.Min(OrderLinePicked(state, x), x.Double("ordered")));
			return ordered > 0 ? (int)Math.Round(picked * 100 / ordered) : 0;
		}

		static bool PickSettingOn(WarehouseState state, string key)
		{
			var row = state["settings"].Find("key", key);
			return row != null && row.Bool("value");
		}

		static Row PickReasonOfUsage(WarehouseState state, int usage)
		{
			return state["reasons"].Rows.FirstOrDefault(x => x.Int("usage") == usage);
		}

		static string OrderUdf(string extrafields, string key)
		{
			foreach (string part in (extrafields ?? string.Empty).Split('|'))
			{
				int index = part.IndexOf('=');
				if (index > 0 && string.Equals(part.Substring(0, index), key, StringComparison.OrdinalIgnoreCase))
					return part.Substring(index + 1);
			}

			return string.Empty;
		}

		// Order line of the full order file: the fields of the app's OrderEx.SerializeOrderEx, then allocated|ordertype|shipment
		static string FullOrderLine(WarehouseState state, Row order)
		{
			var customer = state["customers"].ById(order.Int("customer"));
			var shipVia = state["shipvias"].ById(order.Int("shipvia"));

			return CommandContext.Join20(order.Id, order["uniqueid"], customer != null ? customer["name"] : string.Empty, shipVia != null ? shipVia["name"] : string.Empty,
				order.Date("created").Ticks, order.Date("shipdate").Ticks, OrderPickNumber(order), order.Int("site"), order.Date("clockin").Ticks, 0L,
				order["comment"], customer != null ? customer["address1"] : string.Empty, customer != null ? customer["address2"] : string.Empty, 0, 0,
				0, order["pickercomment"], order["extrafields"], 0, string.Empty, order.Int("status") == 0 ? PickingOrderReady : order.Int("status"),
				0, order["number"], order.Bool("allocated") ? 1 : 0, order.Int("ordertype"), order["shipment"]);
		}

		// Master line read by LoadOrderMasterDetails:
		// product^ordered^uom^picked^-^extrafields^uniqueId^ordered^comments^-^onHandInWarehouse^reason^-^parameters^-^-^status^soli
		static string OrderMasterLine(WarehouseState state, Row order, Row line)
		{
			int status = line.Int("status") == PickingLineDeleted ? PickingLineDeleted : line.Int("pickstatus");

			return CommandContext.Join20(line.Int("product"), line.Double("ordered"), line.Int("uom"), OrderLinePicked(state, line), string.Empty,
				line["extrafields"], line["uniqueid"], line.Double("ordered"), line["comments"], string.Empty,
				QtyOnHand(state, order.Int("warehouse"), line.Int("product")), line.Int("reason"), string.Empty, line["parameters"],
				string.Empty, string.Empty, status, CommandContext.Int(OrderUdf(line["extrafields"], "soliid")));
		}

		// Detail line read by LoadOrderMasterDetails / LoadOrderDetails:
		// qty^-^uom^-^-^source^-^-^uniqueId^picker^date^-^-^extrafields^target^qr^expected^reason^type^soli^masterUniqueId
		static string OrderPickLine(Row pick)
		{
			return CommandContext.Join20(pick.Double("qty"), string.Empty, pick.Int("uom"), string.Empty, string.Empty, pick.Int("source"), string.Empty, string.Empty,
				pick["uniqueid"], pick.Int("picker"), pick.Long("date"), string.Empty, string.Empty, pick["extrafields"], pick.Int("target"), pick["qr"],
				pick.Double("expected"), pick.Int("reason"), pick.Int("type"), pick.Int("soli"), pick["master"]);
		}

		static List<string> FullOrderFile(WarehouseState state, Row order, bool withDeleted)
		{
			var lines = new List<string> { FullOrderLine(state, order), "MASTERS" };
			var masters = state["orderdetails"].Where(x => x.Int("order") == order.Id && (withDeleted || x.Int("status") != PickingLineDeleted));

			lines.AddRange(masters.Select(x => OrderMasterLine(state, order, x)));
			lines.Add("DETAILS");
			lines.AddRange(masters.Where(x => x.Int("status") != PickingLineDeleted).SelectMany(x => OrderLinePicks(state, x)).Select(OrderPickLine));

			return lines;
		}

		static bool PickingOrderIsOpen(Row order)
		{
			int status = order.Int("status");
			return status == 0 || status == PickingOrderReady || status == PickingOrderInPicking;
		}

		// Answers LineNotFound for an unknown order and TransactionStatus for one that can't be picked any more
		static bool CheckPickingOrderOpen(CommandContext c, Row order)
		{
			if (order == null)
			{
				c.WriteError(WarehouseExceptionType.LineNotFound);
				return false;
			}

			if (!PickingOrderIsOpen(order))
			{
				c.WriteError(WarehouseExceptionType.TransactionStatus);
				return false;
			}

			return true;
		}

		// Bins of the warehouse that hold the product, picking bins first
		static List<Row> OrderPickableInventory(WarehouseState state, int warehouseId, int productId)
		{
			return InventoryOfWarehouse(state, warehouseId)
				.Where(x => x.Int("product") == productId)
				.Select(x => new { Row = x, Site = Site(state, x.Int("site")) })
				.Where(x => x.Site != null && x.Site.Int("type") == 2)
				.OrderBy(x => x.Site.Bool("usedforpicking") ? 0 : 1)
				.ThenBy(x => x.Site.Int("pickingorder"))
				.Select(x => x.Row)
				.ToList();
		}

		// ---- headers and full orders

		// in: "salesmanId|shipVia|dateFrom|dateTo|searchBy|criteria|index|qtyToShow|filterByInventory"; out: count; file: order headers
		// filterByInventory: 0 all, 1 orders whose lines left to pick are all on hand in the warehouse's bins, 2 the others
		// header: uniqueId^client^shipVia^created^shipDate^pickingDate^pickNumber^orderNumber^percent^address1^address2^comment^pickUp^locked^lockedBy^site^status^extrafields^shipment^orderType
		[Command("GetOrderHeadersCommand")]
		public void GetOrderHeaders(CommandContext c)
		{
			var f = c.ReadFields();
			int userId = PickInt(CommandContext.Field(f, 0));
			int shipVia = PickInt(CommandContext.Field(f, 1));
			long from = CommandContext.Long(CommandContext.Field(f, 2));
			long to = CommandContext.Long(CommandContext.Field(f, 3));
			int searchBy = PickInt(CommandContext.Field(f, 4));
			string criteria = CommandContext.Field(f, 5).Trim();
			int index = PickInt(CommandContext.Field(f, 6));
			int qtyToShow = PickInt(CommandContext.Field(f, 7));
			int filterByInventory = PickInt(CommandContext.Field(f, 8));
			int warehouseId = WarehouseOf(c, userId);

			var orders = c.State["orders"].Where(x => x.Int("warehouse") == warehouseId && PickingOrderIsOpen(x)).Where(x =>
			{
				if (shipVia != 0 && x.Int("shipvia") != shipVia)
					return false;

				long shipDate = x.Date("shipdate").Ticks;
				if (from > 0 && shipDate < from)
					return false;
				if (to > 0 && to < DateTime.MaxValue.Ticks && shipDate > to)
					return false;

				if (criteria.Length == 0)
					return true;

				var customer = c.State["customers"].ById(x.Int("customer"));
				string text;
				switch (searchBy)
				{
					case 1: text = OrderPickNumber(x); break;
					case 2: text = x["number"]; break;
					case 3: text = customer != null ? customer["name"] : string.Empty; break;
					default: text = x["shipment"]; break;
				}

				return text.IndexOf(criteria, StringComparison.OrdinalIgnoreCase) >= 0;
			}).Where(x => filterByInventory == 0 || (filterByInventory == 1) == PickingOrderLines(c.State, x).All(l =>
				(l.Double("ordered") - OrderLinePicked(c.State, l)) * Conversion(c.State, l.Int("uom")) <= OrderPickableInventory(c.State, warehouseId, l.Int("product")).Sum(i => i.Double("qty"))))
			.OrderBy(x => x.Id).ToList();

			var page = orders.Skip(Math.Max(0, index));
			if (qtyToShow > 0)
				page = page.Take(qtyToShow);

			c.WriteString(orders.Count.ToString());
			c.SendLines(page.Select(x =>
			{
				var customer = c.State["customers"].ById(x.Int("customer"));
				var shipViaRow = c.State["shipvias"].ById(x.Int("shipvia"));
				int lockedBy = x.Int("lockedby");
				var locker = lockedBy != 0 ? UserById(c.State, lockedBy) : null;

				return CommandContext.Join20(x["uniqueid"], customer != null ? customer["name"] : string.Empty, shipViaRow != null ? shipViaRow["name"] : string.Empty,
					x.Date("created").Ticks, x.Date("shipdate").Ticks, x.Long("pickingdate"), OrderPickNumber(x), x["number"], PickingOrderPercent(c.State, x),
					customer != null ? customer["address1"] : string.Empty, customer != null ? customer["address2"] : string.Empty, x["comment"], 0,
					lockedBy != 0 && lockedBy != userId ? 1 : 0, locker != null ? locker["name"] : string.Empty, x.Int("site"),
					x.Int("status") == 0 ? PickingOrderReady : x.Int("status"), x["extrafields"], x["shipment"], x.Int("ordertype"));
			}));
		}

		// in: "salesmanId|orderUniqueId|siteId"; out: Exception_N; file: the full order (order line, MASTERS, lines, DETAILS, picks)
		[Command("GetFullOrderCommand")]
		public void GetFullOrder(CommandContext c)
		{
			var f = c.ReadFields();
			int userId = PickInt(CommandContext.Field(f, 0));
			var order = FindPickingOrder(c.State, CommandContext.Field(f, 1));
			int siteId = PickInt(CommandContext.Field(f, 2));

			if (!CheckPickingOrderOpen(c, order))
				return;

			var site = Site(c.State, siteId);
			if (site != null)
			{
				order.Set("site", siteId);

				var tote = c.State["totes"].Find("site", siteId);
				if (tote != null && tote["order"].Length == 0)
					tote.Set("order", order["uniqueid"]);
			}
			else if (order.Int("site") == 0)
			{
				var warehouse = c.State["warehouses"].ById(order.Int("warehouse"));
				order.Set("site", warehouse != null ? warehouse.Int("site") : 0);
			}

			order.Set("status", PickingOrderInPicking);
			order.Set("lockedby", userId);
			if (order.Long("pickingdate") == 0)
				order.Set("pickingdate", DateTime.Now.Ticks);
			if (order["clockin"].Length == 0)
				order.Set("clockin", DateTime.Now.Ticks);

			c.WriteDone();
			c.SendLines(FullOrderFile(c.State, order, false));
		}

		// in: "salesmanId|orderUniqueId"; out: Exception_N; file: the full order, deleted lines marked with status 8
		[Command("GetOrderMasterDetailsCommand")]
		public void GetOrderMasterDetails(CommandContext c)
		{
			var f = c.ReadFields();
			var order = FindPickingOrder(c.State, CommandContext.Field(f, 1));

			if (!CheckPickingOrderOpen(c, order))
				return;

			c.WriteDone();
			c.SendLines(FullOrderFile(c.State, order, true));
		}

		// in: "salesmanId|orderUniqueId|lineId|productId|masterUniqueId"; file: the picks of the line
		[Command("WarehouseUpdatedOrderDetailMasterCommand")]
		public void WarehouseUpdatedOrderDetailMaster(CommandContext c)
		{
			var f = c.ReadFields();
			var line = c.State["orderdetails"].Find("uniqueid", CommandContext.Field(f, 4));

			c.SendLines(line == null ? new List<string>() : OrderLinePicks(c.State, line).Select(OrderPickLine));
		}

		// in: "salesmanId|masterUniqueId"; out: Exception_N; file: inventory lines of the line's product in the warehouse's bins
		[Command("GetInventoriesForOrderMasterCommand")]
		public void GetInventoriesForOrderMaster(CommandContext c)
		{
			var f = c.ReadFields();
			var line = c.State["orderdetails"].Find("uniqueid", CommandContext.Field(f, 1));
			var order = line != null ? c.State["orders"].ById(line.Int("order")) : null;

			if (order == null)
			{
				c.WriteError(WarehouseExceptionType.LineNotFound);
				return;
			}

			int soli = CommandContext.Int(OrderUdf(line["extrafields"], "soliid"));

			c.WriteDone();
			c.SendLines(OrderPickableInventory(c.State, order.Int("warehouse"), line.Int("product"))
				.Where(x => x.Int("soli") == 0 || x.Int("soli") == soli)
				.Select(InventoryLine));
		}

		// in: "siteId,siteId...|productId,productId..."; file: inventory lines
		[Command("WarehouseGetInventoryForSiteProductCommand")]
		public void WarehouseGetInventoryForSiteProduct(CommandContext c)
		{
			var f = c.ReadFields();
			var sites = new HashSet<int>(CommandContext.Field(f, 0).Split(',').Select(CommandContext.Int));
			var products = new HashSet<int>(CommandContext.Field(f, 1).Split(',').Select(CommandContext.Int));

			SendInventory(c, c.State["inventory"].Where(x => sites.Contains(x.Int("site")) && products.Contains(x.Int("product"))));
		}

		// ---- picked lines

		class PickingRequest
		{
			public string UniqueId;
			public int Product;
			public double Qty;
			public double Expected;
			public int Uom;
			public int Source;
			public int Target;
			public string Qr;
			public int Type;
			public int Reason;
			public int Soli;

			public static PickingRequest Parse(string[] f, int start)
			{
				return new PickingRequest
				{
					UniqueId = CommandContext.Field(f, start),
					Product = PickInt(CommandContext.Field(f, start + 1)),
					Qty = CommandContext.Double(CommandContext.Field(f, start + 2)),
					Expected = CommandContext.Double(CommandContext.Field(f, start + 3)),
					Uom = PickInt(CommandContext.Field(f, start + 4)),
					Source = PickInt(CommandContext.Field(f, start + 5)),
					Target = PickInt(CommandContext.Field(f, start + 6)),
					Qr = CommandContext.Field(f, start + 7),
					Type = PickInt(CommandContext.Field(f, start + 8)),
					Reason = PickInt(CommandContext.Field(f, start + 9)),
					Soli = PickInt(CommandContext.Field(f, start + 10))
				};
			}
		}

		static int PickInt(string value)
		{
			return CommandContext.Int(value);
		}

		// Finds order and line of "salesmanId|orderUniqueId|masterUniqueId|..."; writes the error and returns false when they are not pickable
		static bool OpenOrderLine(CommandContext c, string[] f, out Row order, out Row line)
		{
			order = FindPickingOrder(c.State, CommandContext.Field(f, 1));
			line = c.State["orderdetails"].Find("uniqueid", CommandContext.Field(f, 2));

			if (order != null && (line == null || line.Int("order") != order.Id || line.Int("status") == PickingLineDeleted))
			{
				c.WriteError(WarehouseExceptionType.LineNotFound);
				return false;
			}

			return CheckPickingOrderOpen(c, order);
		}

		static double OrderPickConversion(WarehouseState state, Row pick)
		{
			return Conversion(state, pick.Int("uom"));
		}

		// Puts the goods of a pick back where they came from
		static void ReturnOrderPick(WarehouseState state, Row pick)
		{
			if (pick.Int("type") != PickingTypeAdjustment)
			{
				double qty = pick.Double("qty") * OrderPickConversion(state, pick);
				AdjustInventory(state, pick.Int("target"), pick.Int("product"), pick["qr"], pick.Int("soli"), -Math.Min(qty, PickTargetQty(state, pick)));
				AdjustInventory(state, pick.Int("source"), pick.Int("product"), pick["qr"], pick.Int("soli"), qty);
			}

			state["orderpicks"].Remove(pick);
		}

		static double PickTargetQty(WarehouseState state, Row pick)
		{
			var row = FindInventory(state, pick.Int("target"), pick.Int("product"), pick["qr"], pick.Int("soli"));
			return row != null ? row.Double("qty") : 0;
		}

		// Takes the goods of a pick request (merged into the pick with the same unique id) and answers the error code
		static WarehouseExceptionType ApplyOrderPick(CommandContext c, Row order, Row line, PickingRequest request)
		{
			var state = c.State;
			var table = state["orderpicks"];
			var existing = table.Rows.FirstOrDefault(x => x["uniqueid"] == request.UniqueId && x["master"] == line["uniqueid"]);

			if (request.Qty < 0)
				return WarehouseExceptionType.Error;

			int uom = request.Uom != 0 ? request.Uom : line.Int("uom");
			double conversion = Conversion(state, uom);

			if (request.Type == PickingTypePicked && !PickSettingOn(state, "W_PickMoreThanOrderedKey"))
			{
				double picked = OrderLinePicked(state, line) + request.Qty;
				if (picked > line.Double("ordered") + 0.0001)
					return WarehouseExceptionType.MoreThanOrdered;
			}

			int source = request.Source;
			int target = request.Target;

			if (request.Type == PickingTypeDamaged)
			{
				var damaged = SiteOfType(state, order.Int("warehouse"), 6);
				if (target == 0 && damaged != null)
					target = damaged.Id;
			}
			else if (request.Type == PickingTypePicked && target == 0)
				target = order.Int("site");

			if (request.Type != PickingTypeAdjustment)
			{
				int soli = request.Soli;
				var inventory = FindInventory(state, source, request.Product, request.Qr, soli);
				if (inventory == null && soli != 0)
				{
					soli = 0;
					inventory = FindInventory(state, source, request.Product, request.Qr, 0);
				}

				if (!AdjustInventory(state, source, request.Product, request.Qr, soli, -request.Qty * conversion))
					return WarehouseExceptionType.NotEnoughInventory;

				AdjustInventory(state, target, request.Product, request.Qr, soli, request.Qty * conversion);
				request.Soli = soli;

				var tote = state["totes"].Find("site", target);
				if (request.Type == PickingTypePicked && tote != null)
				{
					order.Set("site", target);
					if (tote["order"].Length == 0)
						tote.Set("order", order["uniqueid"]);
				}
			}

			int reason = request.Reason;
			if (reason == 0 && request.Type == PickingTypeAdjustment)
				reason = PickReasonOfUsage(state, 2) != null ? PickReasonOfUsage(state, 2).Id : 0;
			else if (reason == 0 && request.Type == PickingTypeDamaged)
				reason = PickReasonOfUsage(state, 3) != null ? PickReasonOfUsage(state, 3).Id : 0;

			if (existing != null && existing.Int("type") == request.Type && existing.Int("source") == source && existing.Int("target") == target && existing["qr"] == request.Qr)
			{
				existing.Set("qty", existing.Double("qty") + request.Qty);
				existing.Set("expected", existing.Double("expected") + request.Expected);
				existing.Set("date", DateTime.Now.Ticks);
			}
			else
			{
				table.EnsureColumns("id", "uniqueid", "order", "master", "product", "uom", "qty", "expected", "source", "target", "qr", "type", "reason", "picker", "date", "soli", "extrafields");
				table.Add("id", table.NextId(), "uniqueid", existing != null || string.IsNullOrEmpty(request.UniqueId) ? NewUniqueId() : request.UniqueId,
					"order", order.Id, "master", line["uniqueid"], "product", request.Product != 0 ? request.Product : line.Int("product"), "uom", uom,
					"qty", request.Qty, "expected", request.Expected, "source", source, "target", target, "qr", request.Qr ?? string.Empty,
					"type", request.Type, "reason", reason, "picker", c.SalesmanId, "date", DateTime.Now.Ticks, "soli", request.Soli, "extrafields", string.Empty);
			}

			if (request.Type == PickingTypeAdjustment && reason != 0)
				line.Set("reason", reason);

			return WarehouseExceptionType.Done;
		}

		// in: "salesmanId|orderUniqueId|masterUniqueId|uniqueId|product|qty|expected|uom|source|target|qr|type|reason|soli"; out: Exception_N
		[Command("AddOrderDetailCommand")]
		public void AddOrderDetail(CommandContext c)
		{
			var f = c.ReadFields();
			Row order, line;
			if (!OpenOrderLine(c, f, out order, out line))
				return;

			var request = PickingRequest.Parse(f, 3);
			if (request.Type == PickingTypeAdjustment)
				request.Type = PickingTypePicked;

			c.WriteError(ApplyOrderPick(c, order, line, request));
		}

		// in: "salesmanId|orderUniqueId|masterUniqueId|uniqueId|product|qty|expected|uom|source|target|qr|type|reason|soli"; out: Exception_N
		[Command("AddOrderDetailAdjustmentCommand")]
		public void AddOrderDetailAdjustment(CommandContext c)
		{
			var f = c.ReadFields();
			Row order, line;
			if (!OpenOrderLine(c, f, out order, out line))
				return;

			var request = PickingRequest.Parse(f, 3);
			request.Type = PickingTypeAdjustment;

			c.WriteError(ApplyOrderPick(c, order, line, request));
		}

		// in: "salesmanId|orderUniqueId|masterUniqueId|oldUniqueId|new detail fields"; out: Exception_N
		[Command("EditOrderDetailCommand")]
		public void EditOrderDetail(CommandContext c)
		{
			var f = c.ReadFields();
			Row order, line;
			if (!OpenOrderLine(c, f, out order, out line))
				return;

			var old = c.State["orderpicks"].Rows.FirstOrDefault(x => x["uniqueid"] == CommandContext.Field(f, 3) && x["master"] == line["uniqueid"]);
			if (old == null)
			{
				c.WriteError(WarehouseExceptionType.DetailNotFound);
				return;
			}

			var request = PickingRequest.Parse(f, 4);
			request.Type = old.Int("type");

			var saved = old.ToString();
			var savedColumns = old.Table.Columns.ToList();
			ReturnOrderPick(c.State, old);

			var result = ApplyOrderPick(c, order, line, request);
			if (result != WarehouseExceptionType.Done)
			{
				var restore = PickingRequest.Parse(new[] { old["uniqueid"], old["product"], old["qty"], old["expected"], old["uom"], old["source"], old["target"], old["qr"], old["type"], old["reason"], old["soli"] }, 0);
				ApplyOrderPick(c, order, line, restore);
			}

			c.WriteError(result);
		}

		static void DeleteOrderPick(CommandContext c, bool adjustment)
		{
			var f = c.ReadFields();
			Row order, line;
			if (!OpenOrderLine(c, f, out order, out line))
				return;

			var pick = c.State["orderpicks"].Rows.FirstOrDefault(x => x["uniqueid"] == CommandContext.Field(f, 3) && x["master"] == line["uniqueid"] &&
				(x.Int("type") == PickingTypeAdjustment) == adjustment);

			if (pick == null)
			{
				c.WriteError(WarehouseExceptionType.DetailNotFound);
				return;
			}

			ReturnOrderPick(c.State, pick);

			if (adjustment && !OrderLinePicks(c.State, line).Any(x => x.Int("type") == PickingTypeAdjustment))
				line.Set("reason", 0);

			c.WriteDone();
		}

		// in: "salesmanId|orderUniqueId|masterUniqueId|uniqueId"; out: Exception_N
		[Command("DeleteOrderDetailCommand")]
		public void DeleteOrderDetail(CommandContext c)
		{
			DeleteOrderPick(c, false);
		}

		// in: "salesmanId|orderUniqueId|masterUniqueId|uniqueId"; out: Exception_N
		[Command("DeleteOrderDetailAdjustmentCommand")]
		public void DeleteOrderDetailAdjustment(CommandContext c)
		{
			DeleteOrderPick(c, true);
		}

		// in: "salesmanId|orderUniqueId|masterUniqueId|status|reasonId"; out: Exception_N
		[Command("SetMainDetailStatusCommand")]
		public void SetMainDetailStatus(CommandContext c)
		{
			var f = c.ReadFields();
			Row order, line;
			if (!OpenOrderLine(c, f, out order, out line))
				return;

			line.Set("pickstatus", PickInt(CommandContext.Field(f, 3)));

			int reason = PickInt(CommandContext.Field(f, 4));
			if (reason != 0)
				line.Set("reason", reason);

			c.WriteDone();
		}

		// in: "salesmanId" ; out: "lineId,siteId|..." the last bin each open line of the user was picked from
		[Command("WarehouseGetLastPickedLocationCommand")]
		public void WarehouseGetLastPickedLocation(CommandContext c)
		{
			int userId = PickInt(c.ReadString());

			var last = c.State["orderpicks"].Where(x => x.Int("picker") == userId && x.Int("type") == PickingTypePicked)
				.GroupBy(x => x["master"])
				.Select(g => g.OrderBy(x => x.Long("date")).Last())
				.Select(x => new { Line = c.State["orderdetails"].Find("uniqueid", x["master"]), Site = x.Int("source") })
				.Where(x => x.Line != null)
				.Select(x => x.Line.Id + "," + x.Site)
				.ToList();

			c.WriteString(string.Join("|", last));
		}

		// ---- undo, send

		// in: "salesmanId|orderUniqueId"; out: Exception_N. Every pick of the order goes back to its bin.
		[Command("WarehouseUnpickCommand")]
		public void WarehouseUnpick(CommandContext c)
		{
			var f = c.ReadFields();
			var order = FindPickingOrder(c.State, CommandContext.Field(f, 1));

			if (!CheckPickingOrderOpen(c, order))
				return;

			foreach (var pick in c.State["orderpicks"].Where(x => x.Int("order") == order.Id))
				ReturnOrderPick(c.State, pick);

			foreach (var line in PickingOrderLines(c.State, order))
			{
				line.Set("pickstatus", 0);
				line.Set("reason", 0);
				line.Set("picked", 0);
			}

			order.Set("status", PickingOrderReady);
			order.Set("allocated", 0);

			foreach (var tote in c.State["totes"].Rows.Where(x => OrderKeys(x["order"]).Contains(order["uniqueid"])))
			{
				tote.Set("order", string.Empty);
				tote.Set("currentlocation", 0);
			}

			c.WriteDone();
		}

		// in: "salesmanId|orderUniqueId|allocated", file: the order line of OrderEx.SerializeOrderEx; out: Exception_N
		[Command("SendOrderCommand")]
		public void SendOrder(CommandContext c)
		{
			var f = c.ReadFields();
			var order = FindPickingOrder(c.State, CommandContext.Field(f, 1));
			var lines = c.ReceiveFileLines();

			if (!CheckPickingOrderOpen(c, order))
				return;

			if (lines.Count > 0)
			{
				var fields = lines[0].Split(CommandContext.Separator);
				order.Set("pickercomment", CommandContext.Field(fields, 16));
			}

			foreach (var line in PickingOrderLines(c.State, order))
			{
				double picked = OrderLinePicked(c.State, line);
				line.Set("picked", picked);

				if (line.Int("pickstatus") == 0)
					line.Set("pickstatus", picked >= line.Double("ordered") ? 6 : picked > 0 ? 2 : 4);
			}

			order.Set("status", PickingOrderPicked);
			order.Set("lockedby", 0);
			order.Set("clockout", DateTime.Now.Ticks);
			if (PickInt(CommandContext.Field(f, 2)) != 0)
				order.Set("allocated", 1);

			c.WriteDone();
		}

		// ---- swaps and added lines

		// in: "salesmanId|qtyToShow|index|criteria|searchBy|productId|qtyToSwap|picked", solis; out: count; file: swap items
		// swap item: id^site^product^qty^extrafields^qr^shipDate^order^customer^soli
		[Command("GetSwapItemsCommand")]
		public void GetSwapItems(CommandContext c)
		{
			var f = c.ReadFields();
			c.ReadString();

			int userId = PickInt(CommandContext.Field(f, 0));
			int productId = PickInt(CommandContext.Field(f, 5));
			int warehouseId = WarehouseOf(c, userId);

			var rows = InventoryOfWarehouse(c.State, warehouseId).Where(x =>
			{
				var site = Site(c.State, x.Int("site"));
				return x.Int("product") != productId && site != null && site.Int("type") == 2;
			}).ToList();

			rows = Search(c.State, rows, CommandContext.Field(f, 3), CommandContext.Field(f, 4));
			var page = Page(rows, f, 1, 2);

			c.WriteString(rows.Count.ToString());
			c.SendLines(page.Select(x => CommandContext.Join20(x.Id, x.Int("site"), x.Int("product"), x.Double("qty"), x["extrafields"], x["qr"], 0L, string.Empty, string.Empty, x.Int("soli"))));
		}

		// in: "salesmanId|orderUniqueId|masterUniqueId", file: product^site^qr^soli^qtyToTake lines; out: Exception_N
		// Each item taken becomes a new line of the order, picked from its bin into the order's tote; the swapped line is reduced.
		[Command("SwapItemsCommand")]
		public void SwapItems(CommandContext c)
		{
			var f = c.ReadFields();
			var items = c.ReceiveFileLines().Select(x => x.Split(CommandContext.Separator)).ToList();

			Row order, line;
			if (!OpenOrderLine(c, f, out order, out line))
				return;

			double pending = line.Double("ordered") - OrderLinePicked(c.State, line);
			double taking = items.Sum(x => CommandContext.Double(CommandContext.Field(x, 4)));
			if (taking > pending * Conversion(c.State, line.Int("uom")) + 0.0001)
			{
				c.WriteError(WarehouseExceptionType.SwapOverQty);
				return;
			}

			foreach (var item in items)
			{
				int productId = PickInt(CommandContext.Field(item, 0));
				double qty = CommandContext.Double(CommandContext.Field(item, 4));
				var product = Product(c.State, productId);

				if (product == null || qty <= 0)
					continue;

				var newLine = AddPickingOrderLine(c.State, order, productId, qty, "swappedFrom=" + line.Int("product"));
				var result = ApplyOrderPick(c, order, newLine, new PickingRequest
				{
					UniqueId = NewUniqueId(), Product = productId, Qty = qty, Expected = qty, Uom = newLine.Int("uom"),
					Source = PickInt(CommandContext.Field(item, 1)), Target = order.Int("site"), Qr = CommandContext.Field(item, 2),
					Type = PickingTypePicked, Soli = PickInt(CommandContext.Field(item, 3))
				});

				if (result != WarehouseExceptionType.Done)
				{
					c.State["orderdetails"].Remove(newLine);
					c.WriteError(result);
					return;
				}

				double reduced = line.Double("ordered") - qty / Conversion(c.State, line.Int("uom"));
				line.Set("ordered", Math.Max(0, Math.Round(reduced, 6)));
			}

			if (line.Double("ordered") <= 0 && !OrderLinePicks(c.State, line).Any())
				line.Set("status", PickingLineDeleted);

			c.WriteDone();
		}

		static Row AddPickingOrderLine(WarehouseState state, Row order, int productId, double qty, string extrafields)
		{
			var product = Product(state, productId);
			var uom = state["uoms"].Rows.FirstOrDefault(x => x["family"] == product["uomfamily"] && x.Bool("base")) ?? state["uoms"].Rows.FirstOrDefault();
			var table = state["orderdetails"];

			return table.Add("id", table.NextId(), "uniqueid", NewUniqueId(), "order", order.Id, "product", productId, "uom", uom != null ? uom.Id : 0,
				"ordered", qty, "picked", 0, "status", 1, "extrafields", extrafields);
		}

		// in: "salesmanId|qtyToShow|index|criteria|searchBy"; out: count; file: product^qty^qr of the warehouse's bins
		[Command("GetInventoriesToAddInPickingCommand")]
		public void GetInventoriesToAddInPicking(CommandContext c)
		{
			var f = c.ReadFields();
			int warehouseId = WarehouseOf(c, PickInt(CommandContext.Field(f, 0)));

			var rows = InventoryOfWarehouse(c.State, warehouseId).Where(x =>
			{
				var site = Site(c.State, x.Int("site"));
				return site != null && site.Int("type") == 2;
			}).ToList();

			rows = Search(c.State, rows, CommandContext.Field(f, 3), CommandContext.Field(f, 4));

			var grouped = rows.GroupBy(x => new { Product = x.Int("product"), Qr = x["qr"] })
				.Select(g => CommandContext.Join20(g.Key.Product, g.Sum(x => x.Double("qty")), g.Key.Qr))
				.ToList();

			var page = grouped.Skip(Math.Max(0, PickInt(CommandContext.Field(f, 2))));
			int qtyToShow = PickInt(CommandContext.Field(f, 1));
			if (qtyToShow > 0)
				page = page.Take(qtyToShow);

			c.WriteString(grouped.Count.ToString());
			c.SendLines(page);
		}

		// in: "salesmanId|orderUniqueId", file: product^qr^qty lines; out: Exception_N. Each item becomes a new line to pick.
		[Command("PickingAddNewLinesCommand")]
		public void PickingAddNewLines(CommandContext c)
		{
			var f = c.ReadFields();
			var items = c.ReceiveFileLines().Select(x => x.Split(CommandContext.Separator)).ToList();
			var order = FindPickingOrder(c.State, CommandContext.Field(f, 1));

			if (!CheckPickingOrderOpen(c, order))
				return;

			foreach (var item in items)
			{
				int productId = PickInt(CommandContext.Field(item, 0));
				double qty = CommandContext.Double(CommandContext.Field(item, 2));

				if (Product(c.State, productId) == null || qty <= 0)
					continue;

				AddPickingOrderLine(c.State, order, productId, qty, "added=1");
			}

			c.WriteDone();
		}

		// in: "salesmanId|orderUniqueId|masterUniqueId|productId|qty|uomId|parameters"; out: the new line's unique id or Exception_N
		[Command("WarehouseAddOrderMasterDetailsCommand")]
		public void WarehouseAddOrderMasterDetails(CommandContext c)
		{
			var f = c.ReadFields();
			var order = FindPickingOrder(c.State, CommandContext.Field(f, 1));
			int productId = PickInt(CommandContext.Field(f, 3));
			double qty = CommandContext.Double(CommandContext.Field(f, 4));

			if (order == null || Product(c.State, productId) == null)
			{
				c.WriteError(WarehouseExceptionType.LineNotFound);
				return;
			}

			if (!PickingOrderIsOpen(order))
			{
				c.WriteError(WarehouseExceptionType.TransactionStatus);
				return;
			}

			var line = AddPickingOrderLine(c.State, order, productId, qty, string.Empty);
			int uom = PickInt(CommandContext.Field(f, 5));
			if (uom != 0)
				line.Set("uom", uom);
			line.Set("parameters", CommandContext.Field(f, 6));

			c.WriteString(line["uniqueid"]);
		}
	}
}
