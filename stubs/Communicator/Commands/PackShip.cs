// Stand-in of the communicator's packing and shipping commands: picked orders, packs, cancels, shipments, shipping, splits, unpacking and pack modifications.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Communicator
{
	public partial class CommandHandlers
	{
		// [packs]: id|refnumber|orders|customer|warehouse|site|shipvia|shipdate|shippeddate|shipment|status|weight|length|height|width|tracking|uniqueid|returnsite|reason|comment|extrafields
		// [packdetails]: id|pack|pick|order|master|product|uom|qty|qr|soli  (one packed pick each; qty in the unit of the order line, as the pick)
		// [shipments]: id|number|shipvia|shipdate|orders|status
		// Picked goods wait in the tote (the pick's target); packing moves them to the pack's shipping bin and makes the pick point there.
		const int PackCreated = 0;
		const int PackReadyToBeShipped = 1;
		const int PackShipped = 2;
		const int PackCanceled = 6;

		const int ShipmentOpen = 0;
		const int ShipmentShipped = 1;

		static readonly string[] PackColumns = { "id", "refnumber", "orders", "customer", "warehouse", "site", "shipvia", "shipdate", "shippeddate", "shipment", "status",
			"weight", "length", "height", "width", "tracking", "uniqueid", "returnsite", "reason", "comment", "extrafields" };

		static readonly string[] PackDetailColumns = { "id", "pack", "pick", "order", "master", "product", "uom", "qty", "qr", "soli" };

		static bool PackIsOpen(Row pack)
		{
			return pack != null && (pack.Int("status") == PackCreated || pack.Int("status") == PackReadyToBeShipped);
		}

		static List<Row> PackContents(WarehouseState state, Row pack)
		{
			return state["packdetails"].Where(x => x.Int("pack") == pack.Id);
		}

		static Row PackOfPick(WarehouseState state, Row pick)
		{
			var detail = state["packdetails"].Rows.FirstOrDefault(x => x.Int("pick") == pick.Id && PackIsOpen(state["packs"].ById(x.Int("pack"))));
			return detail != null ? state["packs"].ById(detail.Int("pack")) : null;
		}

		static List<Row> PackOrders(WarehouseState state, Row pack)
		{
			return pack.IntList("orders").Select(x => state["orders"].ById(x)).Where(x => x != null).ToList();
		}

		static Row ShipmentOfOrder(WarehouseState state, int orderId)
		{
			return state["shipments"].Rows.FirstOrDefault(x => x.IntList("orders").Contains(orderId));
		}

		static string PackSalesOrders(WarehouseState state, Row pack)
		{
			return string.Join(",", PackOrders(state, pack).Select(x => x["number"]));
		}

		static string PackShipmentNumber(WarehouseState state, Row pack)
		{
			var shipment = state["shipments"].ById(pack.Int("shipment"));
			return shipment != null ? shipment["number"] : string.Empty;
		}

		// Goods of a picked line still waiting in its tote
		static bool PickWaitsInTote(WarehouseState state, Row pick)
		{
			return pick.Int("type") == PickingTypePicked && pick.Double("qty") > 0 && PackOfPick(state, pick) == null;
		}

		static List<Row> WarehousePackOrders(CommandContext c, int userId, int status)
		{
			int warehouseId = WarehouseOf(c, userId);
			return c.State["orders"].Where(x => x.Int("warehouse") == warehouseId && x.Int("status") == status);
		}

		static Row NewPack(WarehouseState state, IEnumerable<Row> orders, int siteId, int shipVia, DateTime shipDate, double weight, string uniqueId, int status)
		{
			var table = state["packs"];
			table.EnsureColumns(PackColumns);

			var orderList = orders.ToList();
			var first = orderList.FirstOrDefault();
			var shipment = first != null ? ShipmentOfOrder(state, first.Id) : null;
			int id = table.NextId();

			return table.Add("id", id, "refnumber", "PCK-" + id.ToString("00000"), "orders", string.Join(",", orderList.Select(x => x.Id)),
				"customer", first != null ? first.Int("customer") : 0, "warehouse", first != null ? first.Int("warehouse") : 0, "site", siteId,
				"shipvia", shipVia != 0 ? shipVia : (first != null ? first.Int("shipvia") : 0),
				"shipdate", shipDate != DateTime.MinValue ? shipDate.Ticks : (first != null ? first.Date("shipdate").Ticks : 0L), "shippeddate", 0L,
				"shipment", shipment != null ? shipment.Id : 0, "status", status, "weight", weight, "length", 0, "height", 0, "width", 0,
				"tracking", string.Empty, "uniqueid", uniqueId ?? string.Empty, "returnsite", 0, "reason", 0, "comment", string.Empty, "extrafields", string.Empty);
		}

		static Row AddPackDetail(WarehouseState state, Row pack, Row pick)
		{
			var table = state["packdetails"];
			table.EnsureColumns(PackDetailColumns);

			var line = state["orderdetails"].Find("uniqueid", pick["master"]);

			return table.Add("id", table.NextId(), "pack", pack.Id, "pick", pick.Id, "order", pick.Int("order"), "master", pick["master"],
				"product", pick.Int("product"), "uom", pick.Int("uom"), "qty", pick.Double("qty"), "qr", pick["qr"], "soli", pick.Int("soli"));
		}

		static void PackRefreshOrder(WarehouseState state, Row order)
		{
			foreach (var line in state["orderdetails"].Where(x => x.Int("order") == order.Id))
				line.Set("picked", OrderLinePicked(state, line));
		}

		// Moves qty of a pick waiting in its tote into the pack: the pick is split when only part of it is packed
		static void PackPick(WarehouseState state, Row pack, Row pick, double qty)
		{
			double conversion = OrderPickConversion(state, pick);

			AdjustInventory(state, pick.Int("target"), pick.Int("product"), pick["qr"], pick.Int("soli"), -qty * conversion);
			AdjustInventory(state, pack.Int("site"), pick.Int("product"), pick["qr"], pick.Int("soli"), qty * conversion);

			Row packed = pick;
			if (qty < pick.Double("qty") - 0.0001)
			{
				var table = state["orderpicks"];
				packed = table.Add("id", table.NextId(), "uniqueid", NewUniqueId(), "order", pick.Int("order"), "master", pick["master"], "product", pick.Int("product"),
					"uom", pick.Int("uom"), "qty", qty, "expected", qty, "source", pick.Int("source"), "target", pick.Int("target"), "qr", pick["qr"],
					"type", pick.Int("type"), "reason", pick.Int("reason"), "picker", pick.Int("picker"), "date", pick.Long("date"), "soli", pick.Int("soli"), "extrafields", pick["extrafields"]);

				pick.Set("qty", Math.Round(pick.Double("qty") - qty, 6));
				pick.Set("expected", Math.Max(0, Math.Round(pick.Double("expected") - qty, 6)));
			}

			packed.Set("tote", packed.Int("target"));
			packed.Set("target", pack.Int("site"));
			AddPackDetail(state, pack, packed);
		}

		// Takes qty off a pick for good (canceled or unpacked goods are no longer picked for the order)
		static void ReducePick(WarehouseState state, Row pick, double qty)
		{
			double left = Math.Round(pick.Double("qty") - qty, 6);

			if (left <= 0.0001 && !state["packdetails"].Rows.Any(x => x.Int("pick") == pick.Id))
				state["orderpicks"].Remove(pick);
			else
			{
				pick.Set("qty", Math.Max(0, left));
				pick.Set("expected", Math.Max(0, Math.Round(pick.Double("expected") - qty, 6)));
			}
		}

		static string PickedOrderLine(WarehouseState state, Row order)
		{
			return CommandContext.Join20(order.Id, OrderPickNumber(order), order.Int("customer"), CustomerName(state, order.Int("customer")),
				order.Date("created").Ticks, order.Date("shipdate").Ticks, order.Int("shipvia"));
		}

		static string CustomerName(WarehouseState state, int customerId)
		{
			var customer = state["customers"].ById(customerId);
			return customer != null ? customer["name"] : string.Empty;
		}

		// ---- packing

		// in: "salesmanId"; out: Exception_N; file: "ORDER", order^pickNumber^clientId^client^created^shipDate^shipVia, then pickId^product^qty^uom^qr^soli^tote lines
		[Command("GetPickedOrdersCommand")]
		public void GetPickedOrders(CommandContext c)
		{
			int userId = CommandContext.Int(c.ReadString());
			var lines = new List<string>();

			foreach (var order in WarehousePackOrders(c, userId, PickingOrderPicked))
			{
				var picks = c.State["orderpicks"].Where(x => x.Int("order") == order.Id && PickWaitsInTote(c.State, x));
				if (picks.Count == 0)
					continue;

				lines.Add("ORDER");
				lines.Add(PickedOrderLine(c.State, order));
				lines.AddRange(picks.Select(x => CommandContext.Join20(x.Id, x.Int("product"), x.Double("qty"), x.Int("uom"), x["qr"], x.Int("soli"), x.Int("target"))));
			}

			c.WriteDone();
			c.SendLines(lines);
		}

		// in: "salesmanId|siteId|shipDate|shipViaId|uniqueId|weight", file: pickId^qty lines; out: the new pack's id or Exception_N
		[Command("PackDetailsCommand")]
		public void PackDetails(CommandContext c)
		{
			var f = c.ReadFields();
			var items = c.ReceiveFileLines().Select(x => x.Split(CommandContext.Separator)).ToList();

			var site = Site(c.State, CommandContext.Int(CommandContext.Field(f, 1)));
			if (site == null || items.Count == 0)
			{
				c.WriteError(WarehouseExceptionType.Error);
				return;
			}

			var requests = new List<KeyValuePair<Row, double>>();
			foreach (var item in items)
			{
				var pick = c.State["orderpicks"].ById(CommandContext.Int(CommandContext.Field(item, 0)));
				double qty = CommandContext.Double(CommandContext.Field(item, 1));

				if (pick == null || !PickWaitsInTote(c.State, pick))
				{
					c.WriteError(WarehouseExceptionType.DetailNotFound);
					return;
				}

				if (qty <= 0 || qty > pick.Double("qty") + 0.0001)
				{
					c.WriteError(WarehouseExceptionType.NotEnoughInventory);
					return;
				}

				requests.Add(new KeyValuePair<Row, double>(pick, qty));
			}

			var orders = requests.Select(x => c.State["orders"].ById(x.Key.Int("order"))).Where(x => x != null).GroupBy(x => x.Id).Select(g => g.First()).ToList();
			if (orders.Select(x => x.Int("customer")).Distinct().Count() > 1)
			{
				c.WriteError(WarehouseExceptionType.Error);
				return;
			}

			var pack = NewPack(c.State, orders, site.Id, CommandContext.Int(CommandContext.Field(f, 3)), new DateTime(CommandContext.Long(CommandContext.Field(f, 2))),
				CommandContext.Double(CommandContext.Field(f, 5)), CommandContext.Field(f, 4), PackReadyToBeShipped);

			foreach (var request in requests)
				PackPick(c.State, pack, request.Key, request.Value);

			c.WriteLog("Pack " + pack["refnumber"] + " at " + site["name"] + ": " + string.Join(", ", PackContents(c.State, pack).Select(x => x.Double("qty") + " x product " + x.Int("product"))));
			c.WriteString(pack.Id.ToString());
		}

		// in: "salesmanId", file: pickId^qty^reasonId^comment^siteId lines; out: Exception_N. The goods go from the tote to the site.
		[Command("CancelPickedItemsCommand")]
		public void CancelPickedItems(CommandContext c)
		{
			c.ReadString();
			var items = c.ReceiveFileLines().Select(x => x.Split(CommandContext.Separator)).ToList();

			foreach (var item in items)
			{
				var pick = c.State["orderpicks"].ById(CommandContext.Int(CommandContext.Field(item, 0)));
				double qty = CommandContext.Double(CommandContext.Field(item, 1));

				if (pick == null || !PickWaitsInTote(c.State, pick) || Site(c.State, CommandContext.Int(CommandContext.Field(item, 4))) == null)
				{
					c.WriteError(WarehouseExceptionType.DetailNotFound);
					return;
				}

				if (qty < 0 || qty > pick.Double("qty") + 0.0001)
				{
					c.WriteError(WarehouseExceptionType.NotEnoughInventory);
					return;
				}
			}

			foreach (var item in items)
			{
				var pick = c.State["orderpicks"].ById(CommandContext.Int(CommandContext.Field(item, 0)));
				double qty = CommandContext.Double(CommandContext.Field(item, 1));
				int siteId = CommandContext.Int(CommandContext.Field(item, 4));
				double baseQty = qty * OrderPickConversion(c.State, pick);

				AdjustInventory(c.State, pick.Int("target"), pick.Int("product"), pick["qr"], pick.Int("soli"), -Math.Min(baseQty, PickTargetQty(c.State, pick)));
				AdjustInventory(c.State, siteId, pick.Int("product"), pick["qr"], 0, baseQty);

				var line = c.State["orderdetails"].Find("uniqueid", pick["master"]);
				int reason = CommandContext.Int(CommandContext.Field(item, 2));
				if (line != null && reason != 0)
					line.Set("reason", reason);

				var order = c.State["orders"].ById(pick.Int("order"));
				ReducePick(c.State, pick, qty);
				if (order != null)
					PackRefreshOrder(c.State, order);

				c.WriteLog("Canceled " + qty + " of picked product " + pick.Int("product") + " to site " + siteId + " (" + CommandContext.Field(item, 3) + ")");
			}

			c.WriteDone();
		}

		// in: order unique ids separated by '|'; file: the packs holding those orders (see PackFileLines).
		// Outside a "Pack" work flow the goods still in the order's totes are packed first, where the app located the tote (else at the first shipping bin).
		[Command("GetPacksForOrderCommand")]
		public void GetPacksForOrder(CommandContext c)
		{
			var keys = c.ReadString().Split(new[] { '|', ',' }, StringSplitOptions.RemoveEmptyEntries);
			var orders = keys.Select(x => FindPickingOrder(c.State, x)).Where(x => x != null).ToList();

			bool packWorkFlow = orders.Any(x => WorkFlowOf(c.State, x.Int("warehouse")).IndexOf("Pack", StringComparison.OrdinalIgnoreCase) >= 0);

			if (!packWorkFlow)
			{
				foreach (var order in orders)
				{
					var picks = c.State["orderpicks"].Where(x => x.Int("order") == order.Id && PickWaitsInTote(c.State, x));
					var tote = c.State["totes"].Find("site", picks.Select(x => x.Int("target")).FirstOrDefault());
					var bin = tote != null && tote.Int("currentlocation") != 0 ? Site(c.State, tote.Int("currentlocation")) : ShippingBins(c.State, order.Int("warehouse")).FirstOrDefault();

					if (picks.Count == 0 || bin == null)
						continue;

					var pack = NewPack(c.State, new[] { order }, bin.Id, 0, DateTime.MinValue, 0, string.Empty, PackReadyToBeShipped);
					foreach (var pick in picks)
						PackPick(c.State, pack, pick, pick.Double("qty"));
				}
			}

			var ids = new HashSet<int>(orders.Select(x => x.Id));
			var packs = c.State["packs"].Where(x => x.Int("status") != PackCanceled && x.IntList("orders").Any(ids.Contains));

			c.SendLines(packs.SelectMany(x => PackFileLines(c.State, x)));
		}

		static List<Row> ShippingBins(WarehouseState state, int warehouseId)
		{
			var areas = SitesOfWarehouse(state, warehouseId).Where(x => x.Int("type") == 10).ToList();
			var bins = areas.SelectMany(x => ChildSites(state, x.Id)).OrderBy(x => x.Int("pickingorder")).ToList();
			return bins.Count > 0 ? bins : areas;
		}

		// "PACKAGE", then id^ref^tracking^-^site^shipDate^shipVia^weight^length^height^width^-^shipment^orders^extrafields^shipmentId^shippedDate^status^transfer^pickUniqueId^pickNumber,
		// then detailId^product^qty^uom^qr^order^client lines
		static List<string> PackFileLines(WarehouseState state, Row pack)
		{
			var orders = PackOrders(state, pack);
			var first = orders.FirstOrDefault();

			var lines = new List<string> { "PACKAGE" };
			lines.Add(CommandContext.Join20(pack.Id, pack["refnumber"], pack["tracking"], string.Empty, pack.Int("site"), pack.Long("shipdate"), pack.Int("shipvia"),
				pack.Double("weight"), pack.Double("length"), pack.Double("height"), pack.Double("width"), string.Empty, PackShipmentNumber(state, pack),
				PackSalesOrders(state, pack), pack["extrafields"], pack.Int("shipment"), pack.Long("shippeddate"), pack.Int("status"), 0,
				first != null ? first["uniqueid"] : string.Empty, first != null ? OrderPickNumber(first) : string.Empty));

			foreach (var detail in PackContents(state, pack))
			{
				var order = state["orders"].ById(detail.Int("order"));
				lines.Add(CommandContext.Join20(detail.Id, detail.Int("product"), detail.Double("qty"), detail.Int("uom"), detail["qr"],
					order != null ? order["number"] : string.Empty, order != null ? CustomerName(state, order.Int("customer")) : string.Empty));
			}

			return lines;
		}

		// ---- shipping

		// in: "salesmanId"; out: Exception_N; file: id^number^shipDate^shipVia^packIds^pendingPicks lines (id 0: a pack outside any shipment)
		[Command("GetShipmentsCommand")]
		public void GetShipments(CommandContext c)
		{
			int warehouseId = WarehouseOf(c, CommandContext.Int(c.ReadString()));
			var packs = c.State["packs"].Where(x => x.Int("warehouse") == warehouseId && PackIsOpen(x));
			var lines = new List<string>();

			foreach (var shipment in c.State["shipments"].Rows.Where(x => x.Int("status") == ShipmentOpen))
			{
				var orders = shipment.IntList("orders").Select(x => c.State["orders"].ById(x)).Where(x => x != null && x.Int("warehouse") == warehouseId).ToList();
				var packIds = packs.Where(x => x.Int("shipment") == shipment.Id).Select(x => x.Id).ToList();
				int pending = orders.Count(x => PickingOrderIsOpen(x));

				if (packIds.Count == 0 && pending == 0)
					continue;

				lines.Add(CommandContext.Join20(shipment.Id, shipment["number"], shipment.Date("shipdate").Ticks, shipment.Int("shipvia"), string.Join(",", packIds), pending));
			}

			foreach (var pack in packs.Where(x => x.Int("shipment") == 0))
				lines.Add(CommandContext.Join20(0, pack["refnumber"], pack.Long("shipdate"), pack.Int("shipvia"), pack.Id, 0));

			c.WriteDone();
			c.SendLines(lines);
		}

		// in: "salesmanId|shipmentId"; out: Exception_N; file: id^ref^orders^site^shipVia^shipDate^shipment^weight^height^width^length^tracking^status lines
		[Command("GetShipOrderHeadersCommand")]
		public void GetShipOrderHeaders(CommandContext c)
		{
			var f = c.ReadFields();
			int shipmentId = CommandContext.Int(CommandContext.Field(f, 1));
			var packs = c.State["packs"].Where(x => x.Int("shipment") == shipmentId && PackIsOpen(x));

			c.WriteDone();
			c.SendLines(packs.Select(x => CommandContext.Join20(x.Id, x["refnumber"], PackSalesOrders(c.State, x), x.Int("site"), x.Int("shipvia"), x.Long("shipdate"),
				PackShipmentNumber(c.State, x), x.Double("weight"), x.Double("height"), x.Double("width"), x.Double("length"), x["tracking"], x.Int("status"))));
		}

		// in: "salesmanId|shipmentId"; file: type^number^status^order lines: orders still to pick (1) and packs awaiting confirmation (2)
		[Command("GetShipmentStatusCommand")]
		public void GetShipmentStatus(CommandContext c)
		{
			var f = c.ReadFields();
			var shipment = c.State["shipments"].ById(CommandContext.Int(CommandContext.Field(f, 1)));
			var lines = new List<string>();

			if (shipment != null)
			{
				foreach (var order in shipment.IntList("orders").Select(x => c.State["orders"].ById(x)).Where(x => x != null && PickingOrderIsOpen(x)))
					lines.Add(CommandContext.Join20(1, OrderPickNumber(order), order.Int("status") == PickingOrderInPicking ? 1 : 0, order["number"]));

				foreach (var pack in c.State["packs"].Where(x => x.Int("shipment") == shipment.Id && x.Int("status") == PackCreated))
					lines.Add(CommandContext.Join20(2, pack["refnumber"], 2, PackSalesOrders(c.State, pack)));
			}

			c.SendLines(lines);
		}

		// in: "salesmanId|packId"; out: Exception_N; file: the pack (see PackFileLines)
		[Command("GetPackCommand")]
		public void GetPack(CommandContext c)
		{
			var f = c.ReadFields();
			var pack = c.State["packs"].ById(CommandContext.Int(CommandContext.Field(f, 1)));

			if (pack == null)
			{
				c.WriteError(WarehouseExceptionType.LineNotFound);
				return;
			}

			c.WriteDone();
			c.SendLines(PackFileLines(c.State, pack));
		}

		// in: "salesmanId", file: packId^shipDate^shipVia^weight^height^length^width^tracking lines; out: Exception_N. The goods leave the shipping bins.
		[Command("ShipOrdersCommand")]
		public void ShipOrders(CommandContext c)
		{
			c.ReadString();
			var items = c.ReceiveFileLines().Select(x => x.Split(CommandContext.Separator)).ToList();
			var packs = items.Select(x => c.State["packs"].ById(CommandContext.Int(CommandContext.Field(x, 0)))).ToList();

			if (packs.Count == 0 || packs.Any(x => x == null))
			{
				c.WriteError(WarehouseExceptionType.LineNotFound);
				return;
			}

			if (packs.Any(x => x.Int("status") != PackReadyToBeShipped))
			{
				c.WriteError(WarehouseExceptionType.TransactionStatus);
				return;
			}

			for (int i = 0; i < items.Count; i++)
			{
				var pack = packs[i];
				var item = items[i];

				long shipDate = CommandContext.Long(CommandContext.Field(item, 1));
				pack.Set("shipdate", shipDate != 0 ? shipDate : DateTime.Today.Ticks);
				pack.Set("shipvia", CommandContext.Int(CommandContext.Field(item, 2)));
				pack.Set("weight", CommandContext.Double(CommandContext.Field(item, 3)));
				pack.Set("height", CommandContext.Double(CommandContext.Field(item, 4)));
				pack.Set("length", CommandContext.Double(CommandContext.Field(item, 5)));
				pack.Set("width", CommandContext.Double(CommandContext.Field(item, 6)));
				pack.Set("tracking", CommandContext.Field(item, 7));
				pack.Set("status", PackShipped);
				pack.Set("shippeddate", DateTime.Now.Ticks);

				foreach (var detail in PackContents(c.State, pack))
				{
					double baseQty = detail.Double("qty") * Conversion(c.State, detail.Int("uom"));
					var inventory = FindInventory(c.State, pack.Int("site"), detail.Int("product"), detail["qr"], detail.Int("soli"));
					if (inventory != null)
						AdjustInventory(c.State, pack.Int("site"), detail.Int("product"), detail["qr"], detail.Int("soli"), -Math.Min(baseQty, inventory.Double("qty")));
				}

				c.WriteLog("Shipped pack " + pack["refnumber"]);
			}

			foreach (var shipment in c.State["shipments"].Rows.Where(x => x.Int("status") == ShipmentOpen))
			{
				var orders = shipment.IntList("orders").Select(x => c.State["orders"].ById(x)).Where(x => x != null).ToList();
				var shipmentPacks = c.State["packs"].Where(x => x.Int("shipment") == shipment.Id && x.Int("status") != PackCanceled);

				if (shipmentPacks.Count > 0 && shipmentPacks.All(x => x.Int("status") == PackShipped) && !orders.Any(x => PickingOrderIsOpen(x)))
					shipment.Set("status", ShipmentShipped);
			}

			c.WriteDone();
		}

		// in: "salesmanId|siteId|reasonId|comment", then the pack ids separated by '|'; out: Exception_N. The packed goods go to the site, the packs are canceled.
		[Command("UnpackCommand")]
		public void Unpack(CommandContext c)
		{
			var f = c.ReadFields();
			var ids = c.ReadString().Split(new[] { '|', ',' }, StringSplitOptions.RemoveEmptyEntries);
			var site = Site(c.State, CommandContext.Int(CommandContext.Field(f, 1)));
			var packs = ids.Select(x => c.State["packs"].ById(CommandContext.Int(x))).ToList();

			if (site == null || packs.Count == 0 || packs.Any(x => x == null))
			{
				c.WriteError(WarehouseExceptionType.LineNotFound);
				return;
			}

			if (packs.Any(x => !PackIsOpen(x)))
			{
				c.WriteError(WarehouseExceptionType.TransactionStatus);
				return;
			}

			foreach (var pack in packs)
			{
				foreach (var detail in PackContents(c.State, pack))
				{
					double baseQty = detail.Double("qty") * Conversion(c.State, detail.Int("uom"));
					var inventory = FindInventory(c.State, pack.Int("site"), detail.Int("product"), detail["qr"], detail.Int("soli"));
					double moved = inventory != null ? Math.Min(baseQty, inventory.Double("qty")) : 0;

					AdjustInventory(c.State, pack.Int("site"), detail.Int("product"), detail["qr"], detail.Int("soli"), -moved);
					AdjustInventory(c.State, site.Id, detail.Int("product"), detail["qr"], 0, moved);

					var pick = c.State["orderpicks"].ById(detail.Int("pick"));
					if (pick != null)
					{
						pick.Set("qty", 0);
						pick.Set("expected", 0);
					}
				}

				pack.Set("status", PackCanceled);
				pack.Set("returnsite", site.Id);
				pack.Set("reason", CommandContext.Int(CommandContext.Field(f, 2)));
				pack.Set("comment", string.Join("|", f.Skip(3)));

				foreach (var order in PackOrders(c.State, pack))
					PackRefreshOrder(c.State, order);

				c.WriteLog("Unpacked " + pack["refnumber"] + " to " + site["name"]);
			}

			c.WriteDone();
		}

		// in: "salesmanId|packId|shipDate|shipVia|weight|height|length|width|tracking"; out: Exception_N
		[Command("UpdateShipOrderCommand")]
		public void UpdateShipOrder(CommandContext c)
		{
			var f = c.ReadFields();
			var pack = c.State["packs"].ById(CommandContext.Int(CommandContext.Field(f, 1)));

			if (pack == null)
			{
				c.WriteError(WarehouseExceptionType.LineNotFound);
				return;
			}

			if (!PackIsOpen(pack))
			{
				c.WriteError(WarehouseExceptionType.TransactionStatus);
				return;
			}

			pack.Set("shipdate", CommandContext.Long(CommandContext.Field(f, 2)));
			pack.Set("shipvia", CommandContext.Int(CommandContext.Field(f, 3)));
			pack.Set("weight", CommandContext.Double(CommandContext.Field(f, 4)));
			pack.Set("height", CommandContext.Double(CommandContext.Field(f, 5)));
			pack.Set("length", CommandContext.Double(CommandContext.Field(f, 6)));
			pack.Set("width", CommandContext.Double(CommandContext.Field(f, 7)));
			pack.Set("tracking", string.Join("|", f.Skip(8)));

			c.WriteDone();
		}

		// in: "salesmanId|packId", file: detailId^qtyToTake lines; out: the id of the new pack with the taken goods, or Exception_N
		[Command("SplitPackedItemsCommand")]
		public void SplitPackedItems(CommandContext c)
		{
			var f = c.ReadFields();
			var items = c.ReceiveFileLines().Select(x => x.Split(CommandContext.Separator)).ToList();
			var pack = c.State["packs"].ById(CommandContext.Int(CommandContext.Field(f, 1)));

			if (pack == null)
			{
				c.WriteError(WarehouseExceptionType.LineNotFound);
				return;
			}

			if (!PackIsOpen(pack))
			{
				c.WriteError(WarehouseExceptionType.TransactionStatus);
				return;
			}

			var requests = new List<KeyValuePair<Row, double>>();
			foreach (var item in items)
			{
				var detail = c.State["packdetails"].ById(CommandContext.Int(CommandContext.Field(item, 0)));
				double qty = CommandContext.Double(CommandContext.Field(item, 1));

				if (detail == null || detail.Int("pack") != pack.Id)
				{
					c.WriteError(WarehouseExceptionType.DetailNotFound);
					return;
				}

				if (qty < 0 || qty > detail.Double("qty") + 0.0001)
				{
					c.WriteError(WarehouseExceptionType.Error);
					return;
				}

				if (qty > 0)
					requests.Add(new KeyValuePair<Row, double>(detail, qty));
			}

			if (requests.Count == 0)
			{
				c.WriteError(WarehouseExceptionType.Error);
				return;
			}

			var newPack = NewPack(c.State, PackOrders(c.State, pack), pack.Int("site"), pack.Int("shipvia"), new DateTime(pack.Long("shipdate")), 0, string.Empty, pack.Int("status"));
			newPack.Set("shipment", pack.Int("shipment"));
			newPack.Set("customer", pack.Int("customer"));
			newPack.Set("warehouse", pack.Int("warehouse"));

			foreach (var request in requests)
			{
				var detail = request.Key;
				double qty = request.Value;
				var pick = c.State["orderpicks"].ById(detail.Int("pick"));

				if (qty >= detail.Double("qty") - 0.0001 || pick == null)
				{
					detail.Set("pack", newPack.Id);
					continue;
				}

				var table = c.State["orderpicks"];
				var taken = table.Add("id", table.NextId(), "uniqueid", NewUniqueId(), "order", pick.Int("order"), "master", pick["master"], "product", pick.Int("product"),
					"uom", pick.Int("uom"), "qty", qty, "expected", qty, "source", pick.Int("source"), "target", pick.Int("target"), "qr", pick["qr"],
					"type", pick.Int("type"), "reason", pick.Int("reason"), "picker", pick.Int("picker"), "date", pick.Long("date"), "soli", pick.Int("soli"),
					"extrafields", pick["extrafields"], "tote", pick.Int("tote"));

				pick.Set("qty", Math.Round(pick.Double("qty") - qty, 6));
				pick.Set("expected", Math.Max(0, Math.Round(pick.Double("expected") - qty, 6)));
				detail.Set("qty", pick.Double("qty"));

				AddPackDetail(c.State, newPack, taken);
			}

			if (PackContents(c.State, pack).Count == 0)
				pack.Set("status", PackCanceled);

			c.WriteLog("Split " + newPack["refnumber"] + " from " + pack["refnumber"]);
			c.WriteString(newPack.Id.ToString());
		}

		// ---- pack modification

		static bool OpenModificationPack(CommandContext c, string[] f, out Row pack)
		{
			pack = c.State["packs"].ById(CommandContext.Int(CommandContext.Field(f, 1)));

			if (pack == null)
			{
				c.WriteError(WarehouseExceptionType.LineNotFound);
				return false;
			}

			if (!PackIsOpen(pack))
			{
				c.WriteError(WarehouseExceptionType.TransactionStatus);
				return false;
			}

			return true;
		}

		static bool OpenModificationLine(CommandContext c, string[] f, out Row pack, out Row order, out Row line)
		{
			order = null;
			line = null;

			if (!OpenModificationPack(c, f, out pack))
				return false;

			line = c.State["orderdetails"].Find("uniqueid", CommandContext.Field(f, 2));
			if (line == null || !pack.IntList("orders").Contains(line.Int("order")) || line.Int("status") == PickingLineDeleted)
			{
				c.WriteError(WarehouseExceptionType.LineNotFound);
				return false;
			}

			order = c.State["orders"].ById(line.Int("order"));
			return true;
		}

		static Row PackDetailOfPick(WarehouseState state, Row pack, Row pick)
		{
			return state["packdetails"].Rows.FirstOrDefault(x => x.Int("pack") == pack.Id && x.Int("pick") == pick.Id);
		}

		// A picked line of the pack, or a damaged / short line of one of its order lines
		static Row PackModificationPick(WarehouseState state, Row pack, Row line, string uniqueId)
		{
			var pick = state["orderpicks"].Rows.FirstOrDefault(x => x["uniqueid"] == uniqueId && x["master"] == line["uniqueid"]);

			if (pick == null || (pick.Int("type") == PickingTypePicked && PackDetailOfPick(state, pack, pick) == null))
				return null;

			return pick;
		}

		// Applies a request to the line and keeps the pack's contents in step with the picked goods that went to the pack's bin
		static WarehouseExceptionType ApplyPackPick(CommandContext c, Row pack, Row order, Row line, PickingRequest request)
		{
			if (request.Type == PickingTypePicked)
				request.Target = pack.Int("site");

			var table = c.State["orderpicks"];
			var before = new HashSet<Row>(table.Rows);

			var result = ApplyOrderPick(c, order, line, request);
			if (result != WarehouseExceptionType.Done || request.Type != PickingTypePicked)
				return result;

			var pick = table.Rows.FirstOrDefault(x => !before.Contains(x)) ??
				table.Rows.FirstOrDefault(x => x["uniqueid"] == request.UniqueId && x["master"] == line["uniqueid"] && x.Int("target") == pack.Int("site"));

			if (pick != null)
			{
				var detail = PackDetailOfPick(c.State, pack, pick);
				if (detail == null)
					AddPackDetail(c.State, pack, pick);
				else
					detail.Set("qty", pick.Double("qty"));
			}

			return result;
		}

		static void RemovePackPick(WarehouseState state, Row pack, Row pick)
		{
			var detail = PackDetailOfPick(state, pack, pick);
			if (detail != null)
				state["packdetails"].Remove(detail);

			ReturnOrderPick(state, pick);
		}

		// in: "salesmanId|packId"; out: Exception_N; file: pickUniqueId^pickNumber^orders^shipment^ref^site, then the MASTERS and DETAILS of the pack's order
		// (only the picks packed in this pack and the damaged / short ones). The pack waits for confirmation until the modification is completed.
		[Command("GetModificationPackCommand")]
		public void GetModificationPack(CommandContext c)
		{
			var f = c.ReadFields();
			Row pack;
			if (!OpenModificationPack(c, f, out pack))
				return;

			var order = PackOrders(c.State, pack).FirstOrDefault();
			if (order == null)
			{
				c.WriteError(WarehouseExceptionType.LineNotFound);
				return;
			}

			pack.Set("status", PackCreated);

			var lines = new List<string>();
			lines.Add(CommandContext.Join20(order["uniqueid"], OrderPickNumber(order), PackSalesOrders(c.State, pack), PackShipmentNumber(c.State, pack), pack["refnumber"], pack.Int("site")));
			lines.Add("MASTERS");

			var masters = PickingOrderLines(c.State, order);
			lines.AddRange(masters.Select(x => OrderMasterLine(c.State, order, x)));
			lines.Add("DETAILS");
			lines.AddRange(masters.SelectMany(x => OrderLinePicks(c.State, x))
				.Where(x => x.Int("type") != PickingTypePicked || PackDetailOfPick(c.State, pack, x) != null)
				.Select(OrderPickLine));

			c.WriteDone();
			c.SendLines(lines);
		}

		// in: "salesmanId|packId|masterUniqueId|uniqueId|product|qty|expected|uom|source|target|qr|type|reason|soli"; out: Exception_N
		[Command("AddPackModificationCommand")]
		public void AddPackModification(CommandContext c)
		{
			var f = c.ReadFields();
			Row pack, order, line;
			if (!OpenModificationLine(c, f, out pack, out order, out line))
				return;

			c.WriteError(ApplyPackPick(c, pack, order, line, PickingRequest.Parse(f, 3)));
		}

		// in: "salesmanId|packId|masterUniqueId|oldUniqueId|new detail fields"; out: Exception_N
		[Command("EditPackModificationCommand")]
		public void EditPackModification(CommandContext c)
		{
			var f = c.ReadFields();
			Row pack, order, line;
			if (!OpenModificationLine(c, f, out pack, out order, out line))
				return;

			var old = PackModificationPick(c.State, pack, line, CommandContext.Field(f, 3));
			if (old == null)
			{
				c.WriteError(WarehouseExceptionType.DetailNotFound);
				return;
			}

			var request = PickingRequest.Parse(f, 4);
			request.Type = old.Int("type");
			if (request.Type != PickingTypePicked)
				request.Target = old.Int("target");

			var restore = PickingRequest.Parse(new[] { old["uniqueid"], old["product"], old["qty"], old["expected"], old["uom"], old["source"], old["target"], old["qr"], old["type"], old["reason"], old["soli"] }, 0);

			RemovePackPick(c.State, pack, old);

			var result = ApplyPackPick(c, pack, order, line, request);
			if (result != WarehouseExceptionType.Done)
				ApplyPackPick(c, pack, order, line, restore);

			PackRefreshOrder(c.State, order);
			c.WriteError(result);
		}

		// in: "salesmanId|packId|masterUniqueId|uniqueId"; out: Exception_N. The goods go back to the bin they were picked from.
		[Command("DeletePackModificationCommand")]
		public void DeletePackModification(CommandContext c)
		{
			var f = c.ReadFields();
			Row pack, order, line;
			if (!OpenModificationLine(c, f, out pack, out order, out line))
				return;

			var pick = PackModificationPick(c.State, pack, line, CommandContext.Field(f, 3));
			if (pick == null)
			{
				c.WriteError(WarehouseExceptionType.DetailNotFound);
				return;
			}

			RemovePackPick(c.State, pack, pick);

			if (!OrderLinePicks(c.State, line).Any(x => x.Int("type") == PickingTypeAdjustment))
				line.Set("reason", 0);

			PackRefreshOrder(c.State, order);
			c.WriteDone();
		}

		// in: "salesmanId|packId|masterUniqueId"; out: Exception_N
		[Command("SavePackModificationCommand")]
		public void SavePackModification(CommandContext c)
		{
			var f = c.ReadFields();
			Row pack, order, line;
			if (!OpenModificationLine(c, f, out pack, out order, out line))
				return;

			line.Set("picked", OrderLinePicked(c.State, line));
			c.WriteDone();
		}

		// in: "salesmanId|packId"; out: Exception_N. The pack is ready to be shipped again.
		[Command("CompletePackModificationCommand")]
		public void CompletePackModification(CommandContext c)
		{
			var f = c.ReadFields();
			Row pack;
			if (!OpenModificationPack(c, f, out pack))
				return;

			pack.Set("status", PackReadyToBeShipped);

			foreach (var order in PackOrders(c.State, pack))
				PackRefreshOrder(c.State, order);

			c.WriteLog("Pack " + pack["refnumber"] + " modified: " + string.Join(", ", PackContents(c.State, pack).Select(x => x.Double("qty") + " x product " + x.Int("product"))));
			c.WriteDone();
		}

		// in: "salesmanId|packId|pickUniqueId", file: productId^qr^qty lines (base units); out: Exception_N.
		// Each product becomes a new line of the pick order, taken from the warehouse's bins into the pack.
		[Command("AddProductToPackCommand")]
		public void AddProductToPack(CommandContext c)
		{
			var f = c.ReadFields();
			var items = c.ReceiveFileLines().Select(x => x.Split(CommandContext.Separator)).ToList();

			Row pack;
			if (!OpenModificationPack(c, f, out pack))
				return;

			var order = FindPickingOrder(c.State, CommandContext.Field(f, 2));
			if (order == null || !pack.IntList("orders").Contains(order.Id))
			{
				c.WriteError(WarehouseExceptionType.LineNotFound);
				return;
			}

			foreach (var item in items)
			{
				int productId = CommandContext.Int(CommandContext.Field(item, 0));
				string qr = CommandContext.Field(item, 1);
				double qty = CommandContext.Double(CommandContext.Field(item, 2));

				if (qty <= 0)
					continue;

				var bins = OrderPickableInventory(c.State, order.Int("warehouse"), productId).Where(x => string.Equals(x["qr"], qr, StringComparison.OrdinalIgnoreCase)).ToList();
				if (Product(c.State, productId) == null || bins.Sum(x => x.Double("qty")) < qty - 0.0001)
				{
					c.WriteError(WarehouseExceptionType.NotEnoughInventory);
					return;
				}
			}

			foreach (var item in items)
			{
				int productId = CommandContext.Int(CommandContext.Field(item, 0));
				string qr = CommandContext.Field(item, 1);
				double qty = CommandContext.Double(CommandContext.Field(item, 2));

				if (qty <= 0)
					continue;

				var line = AddPickingOrderLine(c.State, order, productId, qty, "added=1");
				var bins = OrderPickableInventory(c.State, order.Int("warehouse"), productId).Where(x => string.Equals(x["qr"], qr, StringComparison.OrdinalIgnoreCase)).ToList();

				foreach (var bin in bins)
				{
					double conversion = Conversion(c.State, line.Int("uom"));
					double take = Math.Min(qty, bin.Double("qty") / conversion);
					if (take <= 0)
						continue;

					ApplyPackPick(c, pack, order, line, new PickingRequest
					{
						UniqueId = NewUniqueId(), Product = productId, Qty = take, Expected = take, Uom = line.Int("uom"), Source = bin.Int("site"),
						Qr = qr, Type = PickingTypePicked, Soli = bin.Int("soli")
					});

					qty -= take;
					if (qty <= 0.0001)
						break;
				}

				line.Set("picked", OrderLinePicked(c.State, line));
				line.Set("pickstatus", 6);
			}

			c.WriteDone();
		}
	}
}
