/*
 * Fetches the lists and packs used when shipped goods come back, and tells the server what
 * happened to returned packs. Lookups go through ReceiveList or ReceiveCommandFile. The four
 * result commands share ReturnCommand, which calls SendCommand and logs and rethrows any failure.
 * Every request starts with Config.SalesmanId and joins its other values with "|", and dates
 * travel as DateTime ticks. The parameterless GetOrdersForReturn reads the filters saved in the
 * PacksReturnActivity state and forwards them to the overload that replaces ShipOrder.List.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace DrameTia
{
	public partial class DataAccessEx
	{
		// file lines: customerId^name
		public static List<Customer> GetCustomersForReturn()
		{
			return ReceiveList("GetCustomersForReturnCommand", Config.SalesmanId.ToString(), fields => new Customer() { Id = Convert.ToInt32(fields[0]), Name = fields[1] });
		}

		// file lines: salesOrderId^number
		public static List<SalesOrder> GetSalesOrderForReturn()
		{
			return ReceiveList("GetSalesOrderForReturnCommand", Config.SalesmanId.ToString(), fields => new SalesOrder() { Id = Convert.ToInt32(fields[0]), Number = fields[1] });
		}

		// file lines: shipmentId^refNumber^shipViaId^shipDate ticks^sales orders
		public static List<ShipmentReturn> GetShipmentsForReturn(int shipViaId, DateTime shipDateFrom, DateTime shipDateTo)
		{
			// The fifth field is optional: a line with only four fields gets an empty SalesOrders
			// string instead of an index error.
			return ReceiveList("GetShipmentsForReturnCommand", Config.SalesmanId + "|" + shipViaId + "|" + shipDateFrom.Ticks + "|" + shipDateTo.Ticks, fields => new ShipmentReturn()
			{
				Id = Convert.ToInt32(fields[0]),
				RefNumber = fields[1],
				ShipVia = ShipVia.Find(Convert.ToInt32(fields[2])),
				ShipDate = new DateTime(Convert.ToInt64(fields[3])),
				SalesOrders = fields.Length > 4 ? fields[4] : ""
			});
		}

		// Reloads the packs of PacksReturnActivity with the filters it saved in its state.
		public static void GetOrdersForReturn(List<object> args)
		{
			// These defaults apply to keys missing from the saved state, or to a state that does
			// not exist: zero ids and the full DateTime range, sent as MinValue and MaxValue
			// ticks.
			int shipViaId = 0;
			DateTime shipDateFrom = DateTime.MinValue;
			DateTime shipDateTo = DateTime.MaxValue;
			int shipmentId = 0;
			int clientId = 0;
			int salesOrderId = 0;

			var state = ActivityState.GetState("BelnoLix.PacksReturnActivity");
			if (state != null)
			{
				string value;

				if (state.State.TryGetValue("ShipViaId", out value))
					shipViaId = Convert.ToInt32(value);
				if (state.State.TryGetValue("DateFrom", out value))
					shipDateFrom = new DateTime(Convert.ToInt64(value));
				if (state.State.TryGetValue("DateTo", out value))
					shipDateTo = new DateTime(Convert.ToInt64(value));
				if (state.State.TryGetValue("ShipmentId", out value))
					shipmentId = Convert.ToInt32(value);
				if (state.State.TryGetValue("ClientId", out value))
					clientId = Convert.ToInt32(value);
				if (state.State.TryGetValue("OrderIdIntent", out value))
					salesOrderId = Convert.ToInt32(value);
			}

			GetOrdersForReturn(shipViaId, shipDateFrom, shipDateTo, shipmentId, clientId, salesOrderId);
		}

		// Same file as GetPacksForOrderCommand: the shipped packs that can still be returned
		public static void GetOrdersForReturn(int shipViaId, DateTime shipDateFrom, DateTime shipDateTo, int shipmentId, int clientId, int salesOrderId)
		{
			try
			{
				// The filters follow the salesman id in a fixed order, e.g. salesman 3, ship via 5
				// and client 12 give 3|5|<from ticks>|<to ticks>|0|12|0.
				var tempFile = ReceiveCommandFile("GetOrdersForReturnCommand", Config.SalesmanId + "|" + shipViaId + "|" + shipDateFrom.Ticks + "|" + shipDateTo.Ticks + "|" + shipmentId + "|" + clientId + "|" + salesOrderId);

				// ShipOrder.List is replaced as a whole, and only after the file loads; if either
				// call throws, the list keeps its previous contents.
				ShipOrder.List = LoadPacksForOrder(tempFile);
			}
			catch (Exception ex)
			{
				Logger.CreateLog(ex);
				throw;
			}
		}

		// The selected packs were delivered as they were: nothing comes back
		public static void CompleteOrdersInReturnCommand(string packIds)
		{
			ReturnCommand("CompleteOrdersInReturnCommand", Config.SalesmanId + "|" + packIds, null);
		}

		// The selected packs come back whole into the target site
		public static void CancelOrdersInReturnCommand(string packIds, int targetSiteId)
		{
			// Unlike CompleteOrdersInReturnCommand, the target site id sits between the salesman
			// id and the pack ids.
			ReturnCommand("CancelOrdersInReturnCommand", Config.SalesmanId + "|" + targetSiteId + "|" + packIds, null);
		}

		// file: packId, then detailId^returnedQty^returnSiteId^damagedQty^damagedSiteId lines
		public static void CompleteOrderInReturnCommand(string file)
		{
			ReturnCommand("CompleteOrderInReturnCommand", Config.SalesmanId.ToString(), file);
		}

		public static void AddProductToPackReturn(int packId, int productId, int uomId)
		{
			ReturnCommand("AddProductToPackReturnCommand", Config.SalesmanId + "|" + packId + "|" + productId + "|" + uomId, null);
		}

		/// <summary>
		/// The answer string from SendCommand is discarded; failures are logged and then rethrown
		/// to the caller.
		/// </summary>
		static void ReturnCommand(string command, string data, string file)
		{
			try
			{
				SendCommand(command, data, file);
			}
			catch (Exception ex)
			{
				Logger.CreateLog(ex);
				throw;
			}
		}
	}
}
