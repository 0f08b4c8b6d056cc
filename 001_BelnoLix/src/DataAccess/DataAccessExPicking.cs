using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace DrameTia
{
	public partial class DataAccessEx
	{
		/// <summary>
		/// The returned count is parsed from the first string answer, not from the rows in the
		/// file. The rows that are loaded are only the page chosen by index and qtyToShow.
		/// </summary>
		public static int GetOrderHeaders(int shipViaId, long shipDateFrom, long shipDateTo, int searchBy, string searchCriteria, int index, int qtyToShow, int filterByInventory)
		{
			try
			{
				using (NetAccess netAccess = new NetAccess())
				{
					// The server reads these nine fields by position, so their order must not
					// change.
					StartCommand(netAccess, "GetOrderHeadersCommand", Config.SalesmanId + "|" + shipViaId + "|" + shipDateFrom + "|" + shipDateTo + "|" + searchBy + "|" + (searchCriteria ?? string.Empty) + "|" + index + "|" + qtyToShow + "|" + filterByInventory);

					string result = netAccess.ReadStringFromNetwork();
					ManageException(result);

					// If the answer is not numeric, Convert.ToInt32 throws FormatException, which
					// the catch below logs and rethrows.
					int count = Convert.ToInt32(result);

					// GetTempFileName already creates an empty file. LoadOrderHeaders deletes it
					// in its finally block.
					string tempFile = Path.GetTempFileName();
					netAccess.ReceiveFile(tempFile, null);
					netAccess.CloseConnection();

					LoadOrderHeaders(tempFile);

					return count;
				}
			}
			catch (Exception ex)
			{
				Logger.CreateLog(ex);
				throw;
			}
		}

		/// <summary>
		/// Clearing first leaves the cache holding only the page in this file. If a line throws
		/// partway through, the headers added before it stay in the cache, and the file is still
		/// deleted.
		/// </summary>
		static void LoadOrderHeaders(string headersFile)
		{
			OrderHeaderEx.Clear();

			try
			{
				using (StreamReader sr = new StreamReader(headersFile))
				{
					string line;

					while ((line = sr.ReadLine()) != null)
					{
						if (string.IsNullOrEmpty(line))
							continue;

						var fields = line.Split('\u0014');

						// Fields are read by position, so a line with fewer than 20 fields throws
						// IndexOutOfRangeException. Dates are stored as ticks, so "0" gives
						// DateTime.MinValue. Only the exact text "1" makes PickUp or Locked true.
						var header = new OrderHeaderEx()
						{
							UniqueId = fields[0],
							ClientName = fields[1],
							ShipViaName = fields[2],
							DateCreated = new DateTime(Convert.ToInt64(fields[3])),
							ShipDate = new DateTime(Convert.ToInt64(fields[4])),
							PickingDate = new DateTime(Convert.ToInt64(fields[5])),
							OrderNumber = fields[6],
							SalesOrderNumber = fields[7],
							PercentageCompleted = Convert.ToInt32(fields[8]),
							ClientAddress1 = fields[9],
							ClientAddress2 = fields[10],
							Comment = fields[11],
							PickUp = fields[12] == "1",
							Locked = fields[13] == "1",
							LockedBy = fields[14],
							SiteId = Convert.ToInt32(fields[15]),
							Status = (OrderStatus)Convert.ToInt32(fields[16]),
							ExtraFields = fields[17],
							ShipmentNumber = fields[18],
							OrderType = (OrderType)Convert.ToInt32(fields[19])
						};

						OrderHeaderEx.AddOrderHeader(header);
					}
				}
			}
			finally
			{
				File.Delete(headersFile);
			}
		}

		/// <summary>
		/// For example, "A|B|" downloads A and then B, and the empty piece is skipped. GetFullOrder
		/// rethrows, so a failed order stops the ones after it.
		/// </summary>
		public static void GetFullOrders(List<object> args)
		{
			var ordersId = (string)args[0];
			int siteId = Convert.ToInt32(args[1]);

			foreach (var orderId in ordersId.Split('|'))
			{
				if (string.IsNullOrEmpty(orderId))
					continue;

				GetFullOrder(new List<object>() { orderId, siteId });
			}
		}

		public static void GetFullOrder(List<object> args)
		{
			var orderId = (string)args[0];
			// When a caller passes only the order id, the site sent to the server is 0.
			int siteId = args.Count > 1 ? Convert.ToInt32(args[1]) : 0;

			try
			{
				Logger.CreateLog("Downloading order " + orderId + " in DataAccessEx");

				string tempFile = ReceiveCommandFile("GetFullOrderCommand", Config.SalesmanId + "|" + orderId + "|" + siteId);

				// The cached copy is deleted only after the download has succeeded. If parsing
				// then throws, the order is gone from the cache until it is downloaded again.
				var order = OrderEx.Find(orderId);
				if (order != null)
					order.Delete();

				order = new OrderEx() { UniqueId = orderId };

				LoadOrderHeader(tempFile, order);
				LoadOrderMasterDetails(tempFile, order);
				// This must run after LoadOrderMasterDetails, because it walks order.Details.
				LoadOrderInventories(order);

				OrderEx.AddOrder(order);
			}
			catch (Exception ex)
			{
				Logger.CreateLog(ex);
				throw;
			}
		}

		// The first line of an order file is the order itself, in the fields of OrderEx.SerializeOrderEx followed by Allocated, OrderType and ShipmentNumber
		static void LoadOrderHeader(string orderFile, OrderEx order)
		{
			string line;

			using (StreamReader sr = new StreamReader(orderFile))
				line = sr.ReadLine();

			// An empty file leaves the order unchanged apart from its UniqueId.
			if (string.IsNullOrEmpty(line))
				return;

			var fields = line.Split('\u0014');

			order.OrderId = Convert.ToInt32(fields[0]);
			order.UniqueId = fields[1];
			order.ClientName = fields[2];
			order.ShipVia = fields[3];
			order.DateCreated = new DateTime(Convert.ToInt64(fields[4]));
			order.ShipDate = new DateTime(Convert.ToInt64(fields[5]));
			order.OrderNumber = fields[6];
			// An unknown site id keeps the order's current Site instead of setting it to null.
			order.Site = SiteEx.Find(Convert.ToInt32(fields[7])) ?? order.Site;
			order.ClockIn = new DateTime(Convert.ToInt64(fields[8]));
			order.ClockOut = new DateTime(Convert.ToInt64(fields[9]));
			order.Comment = fields[10];
			order.ClientAddress1 = fields[11];
			order.ClientAddress2 = fields[12];
			order.PickUp = fields[13] == "1";
			order.PalletsQty = Convert.ToInt32(fields[14]);
			order.Locked = fields[15] == "1";
			// The file only fills a PickerComment that is empty, so a comment already on the order
			// survives a refresh through GetOrderMasterDetails.
			if (string.IsNullOrEmpty(order.PickerComment))
				order.PickerComment = fields[16];
			order.ExtraFields = fields[17];
			order.DriverId = Convert.ToInt32(fields[18]);
			order.PalletsIds = fields[19];
			order.Status = (OrderStatus)Convert.ToInt32(fields[20]);
			order.SplitPick = fields[21] == "1";
			order.SalesOrderNumber = fields[22];

			// Fields 23 to 25 are optional. With a 23-field line, Allocated, OrderType and
			// ShipmentNumber keep their previous values.
			if (fields.Length > 23)
				order.Allocated = fields[23] == "1";

			if (fields.Length > 24)
				order.OrderType = (OrderType)Convert.ToInt32(fields[24]);

			if (fields.Length > 25)
				order.ShipmentNumber = fields[25];
		}

		// Every inventory position of the product of each line still to pick, in base units, picking bins first
		static void LoadOrderInventories(OrderEx order)
		{
			foreach (var master in order.Details)
			{
				// Every line's list is emptied, but only lines with OrderedQty - PickedQty > 0
				// download new positions. For example, a line with 10 ordered and 10 picked ends
				// with an empty list and makes no request.
				master.Inventories.Clear();

				if (master.OrderedQty - master.PickedQty <= 0)
					continue;

				master.Inventories.AddRange(LoadInventoriesFromFile(ReceiveCommandFile("GetInventoriesForOrderMasterCommand", Config.SalesmanId.ToString() + "|" + master.UniqueId)));
			}
		}

		public static List<SiteInventoryEx> GetInventoryForSiteProduct(int siteId, string productIds)
		{
			try
			{
				SiteEx site = SiteEx.Find(siteId);
				// For example, if site 5 has leaf sites 7 and 9, "7,9" is sent. An unknown site,
				// or one with no leaves, falls back to siteId alone.
				string sites = site != null ? string.Join(",", site.GetLeafSites().Select(x => x.Id)) : string.Empty;

				if (string.IsNullOrEmpty(sites))
					sites = siteId.ToString();

				return LoadInventoriesFromFile(ReceiveCommandFile("WarehouseGetInventoryForSiteProductCommand", sites + "|" + productIds, answersResult: false));
			}
			catch (Exception ex)
			{
				Logger.CreateLog(ex);
				throw;
			}
		}

		public static void GetOrderMasterDetails(OrderEx order)
		{
			try
			{
				string tempFile = ReceiveCommandFile("GetOrderMasterDetailsCommand", Config.SalesmanId + "|" + order.UniqueId);

				// LoadOrderHeader would replace Site with the site in the file, so a site already
				// set on the order is put back afterwards. A null Site takes the file's site.
				var site = order.Site;
				LoadOrderHeader(tempFile, order);
				if (site != null)
					order.Site = site;

				LoadOrderMasterDetails(tempFile, order);
			}
			catch (Exception ex)
			{
				Logger.CreateLog(ex);
				throw;
			}
		}

		public static void UpdateFullOrder(OrderEx order)
		{
			// The details must be refreshed first, because the inventory downloads depend on each
			// line's refreshed ordered and picked quantities.
			GetOrderMasterDetails(order);

			LoadOrderInventories(order);
		}

		// detail fields: uniqueId|productId|qty|expectedQty|uomId|sourceSiteId|targetSiteId|qrUniqueId|type|reasonId|soli
		static string SerializeOrderDetail(OrderDetailEx detail)
		{
			// A missing UoM, SourceSite, TargetSite or Reason is sent as 0, and a null QrUniqueId
			// as empty. Product is dereferenced without a null check.
			return detail.UniqueId + "|" + detail.Product.Id + "|" + detail.Qty + "|" + detail.ExpectedQty + "|" + (detail.UoM != null ? detail.UoM.Id : 0) + "|" +
				(detail.SourceSite != null ? detail.SourceSite.Id : 0) + "|" + (detail.TargetSite != null ? detail.TargetSite.Id : 0) + "|" +
				(detail.QrUniqueId ?? string.Empty) + "|" + (int)detail.Type + "|" + (detail.Reason != null ? detail.Reason.Id : 0) + "|" + detail.Soli;
		}

		static void SendOrderDetailCommand(string command, OrderEx order, string masterUniqueId, string data)
		{
			try
			{
				// The null third argument means no file is sent with the command.
				SendCommand(command, Config.SalesmanId + "|" + order.UniqueId + "|" + masterUniqueId + "|" + data, null);
			}
			catch (Exception ex)
			{
				Logger.CreateLog(ex);
				throw;
			}
		}

		public static void AddOrderDetail(OrderEx order, OrderDetailEx detail, string masterUniqueId)
		{
			SendOrderDetailCommand("AddOrderDetailCommand", order, masterUniqueId, SerializeOrderDetail(detail));
		}

		public static void EditOrderDetail(OrderEx order, OrderDetailEx detail, OrderDetailEx newDetail, string masterUniqueId)
		{
			// The old unique id comes before the new fields, so the receiver can find the detail
			// being replaced.
			SendOrderDetailCommand("EditOrderDetailCommand", order, masterUniqueId, detail.UniqueId + "|" + SerializeOrderDetail(newDetail));
		}

		public static void DeleteOrderDetail(OrderEx order, OrderDetailEx detail, string masterUniqueId)
		{
			SendOrderDetailCommand("DeleteOrderDetailCommand", order, masterUniqueId, detail.UniqueId);
		}

		public static void AddOrderDetailAdjustment(OrderEx order, OrderDetailEx detail, string masterUniqueId)
		{
			SendOrderDetailCommand("AddOrderDetailAdjustmentCommand", order, masterUniqueId, SerializeOrderDetail(detail));
		}

		public static void DeleteOrderDetailAdjustment(OrderEx order, OrderDetailEx detail, string masterUniqueId)
		{
			SendOrderDetailCommand("DeleteOrderDetailAdjustmentCommand", order, masterUniqueId, detail.UniqueId);
		}

		public static void SendOrder(OrderEx order)
		{
			string orderFile = Path.GetTempFileName();

			try
			{
				Logger.CreateLog("Sending Order data in DataAccessEx");

				// The using block closes the writer, so the serialized order is flushed to disk
				// before SendCommand sends the file.
				using (StreamWriter sw = new StreamWriter(orderFile))
					order.SerializeOrderEx(sw);

				SendCommand("SendOrderCommand", Config.SalesmanId + "|" + order.UniqueId + "|" + (order.Allocated ? 1 : 0), orderFile);
			}
			catch (Exception ex)
			{
				Logger.CreateLog(ex);
				throw;
			}
			finally
			{
				// The temp file is removed whether the send succeeded or threw.
				if (File.Exists(orderFile))
					File.Delete(orderFile);
			}
		}
	}
}
