// Stand-in of the communicator's return commands: shipped packs that come back, whole, in part or not at all, by customer, sales order, shipment or route.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Communicator
{
	public partial class CommandHandlers
	{
		// A shipped pack waits for its return; after it the pack is delivered (nothing back), completed (part back) or canceled (all back).
		// [packdetails] gain returned|damaged (qty of the line back in good and damaged state), [orderdetails] gain returned.
		const int PackDelivered = 4;
		const int PackCompleted = 5;

		static List<Row> ReturnablePacks(CommandContext c, int userId)
		{
			int warehouseId = WarehouseOf(c, userId);
			return c.State["packs"].Where(x => x.Int("warehouse") == warehouseId && x.Int("status") == PackShipped);
		}

		static List<int> PackCustomers(WarehouseState state, Row pack)
		{
			var ids = PackOrders(state, pack).Select(x => x.Int("customer")).ToList();
			if (pack.Int("customer") != 0)
				ids.Add(pack.Int("customer"));

			return ids.Distinct().ToList();
		}

		static bool InDateRange(DateTime date, long fromTicks, long toTicks)
		{
			var from = new DateTime(Math.Max(0, fromTicks)).Date;
			var to = toTicks <= 0 || toTicks >= DateTime.MaxValue.Ticks ? DateTime.MaxValue : new DateTime(toTicks).Date.AddDays(1);
			return date >= from && date < to;
		}

		// Puts back qty (in the line's unit) of a pack line into a site and marks it on the line and its order line
		static void ReturnPackDetail(WarehouseState state, Row detail, double qty, int siteId, string column)
		{
			if (qty <= 0 || siteId == 0)
				return;

			state["packdetails"].EnsureColumns("returned", "damaged");
			state["orderdetails"].EnsureColumns("returned");

			AdjustInventory(state, siteId, detail.Int("product"), detail["qr"], 0, qty * Conversion(state, detail.Int("uom")));
			detail.Set(column, Math.Round(detail.Double(column) + qty, 6));

			var line = detail["master"].Length > 0 ? state["orderdetails"].Find("uniqueid", detail["master"]) : null;
			if (line != null)
				line.Set("returned", Math.Round(line.Double("returned") + qty, 6));
		}

		// in: "salesmanId"; out: Exception_N; file: customerId^name lines of the customers with shipped packs
		[Command("GetCustomersForReturnCommand")]
		public void GetCustomersForReturn(CommandContext c)
		{
			int userId = CommandContext.Int(CommandContext.Field(c.ReadFields(), 0));
			var ids = ReturnablePacks(c, userId).SelectMany(x => PackCustomers(c.State, x)).Distinct();
			var customers = ids.Select(x => c.State["customers"].ById(x)).Where(x => x != null).OrderBy(x => x["name"]);

			c.WriteDone();
			c.SendLines(customers.Select(x => CommandContext.Join20(x.Id, x["name"])));
		}

		// in: "salesmanId"; out: Exception_N; file: orderId^number lines of the sales orders with shipped packs
		[Command("GetSalesOrderForReturnCommand")]
		public void GetSalesOrderForReturn(CommandContext c)
		{
			int userId = CommandContext.Int(CommandContext.Field(c.ReadFields(), 0));
			var orders = ReturnablePacks(c, userId).SelectMany(x => PackOrders(c.State, x)).GroupBy(x => x.Id).Select(x => x.First()).OrderBy(x => x["number"]);

			c.WriteDone();
			c.SendLines(orders.Select(x => CommandContext.Join20(x.Id, x["number"])));
		}

		// in: "salesmanId|shipViaId|dateFrom|dateTo" (ticks); out: Exception_N; file: shipmentId^number^shipVia^shipDate^orders lines of the shipments with shipped packs
		[Command("GetShipmentsForReturnCommand")]
		public void GetShipmentsForReturn(CommandContext c)
		{
			var f = c.ReadFields();
			int shipViaId = CommandContext.Int(CommandContext.Field(f, 1));
			long from = CommandContext.Long(CommandContext.Field(f, 2));
			long to = CommandContext.Long(CommandContext.Field(f, 3));

			var packs = ReturnablePacks(c, CommandContext.Int(CommandContext.Field(f, 0)));
			var lines = new List<string>();

			foreach (var shipment in c.State["shipments"].Rows)
			{
				var shipmentPacks = packs.Where(x => x.Int("shipment") == shipment.Id).ToList();

				if (shipmentPacks.Count == 0)
					continue;
				if (shipViaId != 0 && shipment.Int("shipvia") != shipViaId)
					continue;
				if (!InDateRange(shipment.Date("shipdate"), from, to))
					continue;

				var orders = shipmentPacks.SelectMany(x => PackOrders(c.State, x)).Select(x => x["number"]).Distinct();
				lines.Add(CommandContext.Join20(shipment.Id, shipment["number"], shipment.Int("shipvia"), shipment.Date("shipdate").Ticks, string.Join(",", orders)));
			}

			c.WriteDone();
			c.SendLines(lines);
		}

		// in: "salesmanId|shipViaId|dateFrom|dateTo|shipmentId|clientId|salesOrderId" (0: any); out: Exception_N; file: the shipped packs (see PackFileLines)
		[Command("GetOrdersForReturnCommand")]
		public void GetOrdersForReturn(CommandContext c)
		{
			var f = c.ReadFields();
			int shipViaId = CommandContext.Int(CommandContext.Field(f, 1));
			long from = CommandContext.Long(CommandContext.Field(f, 2));
			long to = CommandContext.Long(CommandContext.Field(f, 3));
			int shipmentId = CommandContext.Int(CommandContext.Field(f, 4));
			int clientId = CommandContext.Int(CommandContext.Field(f, 5));
			int salesOrderId = CommandContext.Int(CommandContext.Field(f, 6));

			var packs = ReturnablePacks(c, CommandContext.Int(CommandContext.Field(f, 0))).Where(x =>
				(shipViaId == 0 || x.Int("shipvia") == shipViaId) &&
				InDateRange(new DateTime(x.Long("shippeddate")), from, to) &&
				(shipmentId == 0 || x.Int("shipment") == shipmentId) &&
				(clientId == 0 || PackCustomers(c.State, x).Contains(clientId)) &&
				(salesOrderId == 0 || x.IntList("orders").Contains(salesOrderId))).ToList();

			c.WriteDone();
			c.SendLines(packs.SelectMany(x => PackFileLines(c.State, x)));
		}

		static List<Row> PacksToReturn(CommandContext c, IEnumerable<string> ids, out WarehouseExceptionType error)
		{
			var packs = ids.Where(x => x.Trim().Length > 0).Select(x => c.State["packs"].ById(CommandContext.Int(x))).ToList();

			error = WarehouseExceptionType.Done;
			if (packs.Count == 0 || packs.Any(x => x == null))
				error = WarehouseExceptionType.LineNotFound;
			else if (packs.Any(x => x.Int("status") != PackShipped))
				error = WarehouseExceptionType.TransactionStatus;

			return packs;
		}

		// in: "salesmanId|packId|packId..."; out: Exception_N. The packs were delivered as they left: nothing comes back.
		[Command("CompleteOrdersInReturnCommand")]
		public void CompleteOrdersInReturn(CommandContext c)
		{
			WarehouseExceptionType error;
			var packs = PacksToReturn(c, c.ReadFields().Skip(1), out error);

			if (error != WarehouseExceptionType.Done)
			{
				c.WriteError(error);
				return;
			}

			foreach (var pack in packs)
			{
				pack.Set("status", PackDelivered);
				c.WriteLog("Delivered pack " + pack["refnumber"]);
			}

			c.WriteDone();
		}

		// in: "salesmanId|targetSiteId|packId|packId..."; out: Exception_N. Everything in the packs comes back into the target site.
		[Command("CancelOrdersInReturnCommand")]
		public void CancelOrdersInReturn(CommandContext c)
		{
			var f = c.ReadFields();
			var site = Site(c.State, CommandContext.Int(CommandContext.Field(f, 1)));

			WarehouseExceptionType error;
			var packs = PacksToReturn(c, f.Skip(2), out error);

			if (site == null)
				error = WarehouseExceptionType.LineNotFound;

			if (error != WarehouseExceptionType.Done)
			{
				c.WriteError(error);
				return;
			}

			foreach (var pack in packs)
			{
				foreach (var detail in PackContents(c.State, pack))
				{
					double left = detail.Double("qty") - detail.Double("returned") - detail.Double("damaged");
					ReturnPackDetail(c.State, detail, left, site.Id, "returned");
				}

				pack.Set("status", PackCanceled);
				pack.Set("returnsite", site.Id);
				c.WriteLog("Returned pack " + pack["refnumber"] + " to " + site["name"]);
			}

			c.WriteDone();
		}

		// in: "salesmanId", file: packId, then detailId^returnedQty^returnSiteId^damagedQty^damagedSiteId lines; out: Exception_N.
		// The returned and damaged quantities come back into their sites; the rest of the pack stays delivered.
		[Command("CompleteOrderInReturnCommand")]
		public void CompleteOrderInReturn(CommandContext c)
		{
			c.ReadString();
			var lines = c.ReceiveFileLines();

			WarehouseExceptionType error;
			var packs = PacksToReturn(c, lines.Take(1), out error);

			if (error != WarehouseExceptionType.Done)
			{
				c.WriteError(error);
				return;
			}

			var pack = packs[0];
			var items = new List<Tuple<Row, double, int, double, int>>();

			foreach (var fields in lines.Skip(1).Select(x => x.Split(CommandContext.Separator)))
			{
				var detail = c.State["packdetails"].ById(CommandContext.Int(CommandContext.Field(fields, 0)));

				if (detail == null || detail.Int("pack") != pack.Id)
				{
					c.WriteError(WarehouseExceptionType.DetailNotFound);
					return;
				}

				double returned = CommandContext.Double(CommandContext.Field(fields, 1));
				int returnSite = CommandContext.Int(CommandContext.Field(fields, 2));
				double damaged = CommandContext.Double(CommandContext.Field(fields, 3));
				int damagedSite = CommandContext.Int(CommandContext.Field(fields, 4));

				if (returned < 0 || damaged < 0 || returned + damaged > detail.Double("qty") + 0.0001)
				{
					c.WriteError(WarehouseExceptionType.MoreThanOrdered);
					return;
				}

				if ((returned > 0 && Site(c.State, returnSite) == null) || (damaged > 0 && Site(c.State, damagedSite) == null))
				{
					c.WriteError(WarehouseExceptionType.LineNotFound);
					return;
				}

				items.Add(Tuple.Create(detail, returned, returnSite, damaged, damagedSite));
			}

			foreach (var item in items)
			{
				ReturnPackDetail(c.State, item.Item1, item.Item2, item.Item3, "returned");
				ReturnPackDetail(c.State, item.Item1, item.Item4, item.Item5, "damaged");
			}

			var back = items.FirstOrDefault(x => x.Item2 > 0);
			pack.Set("status", items.Any(x => x.Item2 > 0 || x.Item4 > 0) ? PackCompleted : PackDelivered);
			pack.Set("returnsite", back != null ? back.Item3 : 0);

			c.WriteLog("Completed return of pack " + pack["refnumber"] + ": " + items.Sum(x => x.Item2) + " back, " + items.Sum(x => x.Item4) + " damaged");
			c.WriteDone();
		}

		// in: "salesmanId|packId|productId|uomId"; out: Exception_N. A product that went in the pack unlisted: one unit of it becomes a line of the pack.
		[Command("AddProductToPackReturnCommand")]
		public void AddProductToPackReturn(CommandContext c)
		{
			var f = c.ReadFields();

			WarehouseExceptionType error;
			var packs = PacksToReturn(c, new[] { CommandContext.Field(f, 1) }, out error);
			var product = Product(c.State, CommandContext.Int(CommandContext.Field(f, 2)));
			int uomId = CommandContext.Int(CommandContext.Field(f, 3));

			if (error == WarehouseExceptionType.Done && (product == null || (uomId != 0 && Uom(c.State, uomId) == null)))
				error = WarehouseExceptionType.DetailNotFound;

			if (error != WarehouseExceptionType.Done)
			{
				c.WriteError(error);
				return;
			}

			var pack = packs[0];
			var added = PackContents(c.State, pack).FirstOrDefault(x => x.Int("pick") == 0 && x["master"].Length == 0 && x.Int("product") == product.Id && x.Int("uom") == uomId);

			if (added != null)
				added.Set("qty", added.Double("qty") + 1);
			else
			{
				var table = c.State["packdetails"];
				table.EnsureColumns(PackDetailColumns);

				var order = PackOrders(c.State, pack).FirstOrDefault();
				table.Add("id", table.NextId(), "pack", pack.Id, "pick", 0, "order", order != null ? order.Id : 0, "master", string.Empty,
					"product", product.Id, "uom", uomId, "qty", 1, "qr", string.Empty, "soli", 0);
			}

			c.WriteLog("Added " + product["name"] + " to pack " + pack["refnumber"]);
			c.WriteDone();
		}
	}
}
