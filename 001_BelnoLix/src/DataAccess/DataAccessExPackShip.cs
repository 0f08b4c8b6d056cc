using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace DrameTia
{
	public partial class DataAccessEx
	{
		/// <summary>
		/// The invariant culture makes 2.5 go out as "2.5" even on a device whose culture writes
		/// "2,5".
		/// </summary>
		static string PackNumber(double value)
		{
			return value.ToString(CultureInfo.InvariantCulture);
		}

		/// <summary>
		/// Text that doesn't parse, including null or empty, yields 0 instead of throwing, so a
		/// blank weight or dimension field reads as 0.
		/// </summary>
		static double PackDouble(string value)
		{
			double result;
			return double.TryParse(value, NumberStyles.Any, CultureInfo.InvariantCulture, out result) ? result : 0;
		}

		// Same as SendCommand, for the screens that only expect WarehouseException
		static string PackModificationCommand(string command, string data, string fileName = null)
		{
			// A WarehouseException is rethrown with its own message. Any other failure is logged
			// in full and replaced by a generic WarehouseException, so callers need only one
			// catch.
			try
			{
				return SendCommand(command, data, fileName);
			}
			catch (WarehouseException ex)
			{
				Logger.CreateLog(ex);
				throw;
			}
			catch (Exception ex)
			{
				Logger.CreateLog(ex);
				throw new WarehouseException(WarehouseExceptionType.Error, "Error processing request.");
			}
		}

		/// <summary>
		/// Checks the local database first and calls GetProduct only when the product isn't stored
		/// there; null means neither source had it.
		/// </summary>
		static ProductEx PackProduct(int productId)
		{
			var product = DatabaseEx.GetProduct(productId);
			if (product == null)
				product = GetProduct(productId);

			return product;
		}

		// Picked orders not yet packed: "ORDER" line, then the order:
		// orderId^pickNumber^clientId^clientName^created^shipDate^shipViaId
		// followed by its picked items: pickId^productId^qty^uomId^qrUniqueId^soli^locationId
		public static void GetPickedOrders()
		{
			try
			{
				var tempFile = ReceiveCommandFile("GetPickedOrdersCommand", Config.SalesmanId.ToString());

				// The cache is cleared only after the file has arrived, so a failed download
				// leaves the previous picked orders in place.
				PickedOrder.Clear();

				try
				{
					using (StreamReader sr = new StreamReader(tempFile))
					{
						string line;
						PickedOrder current = null;

						while ((line = sr.ReadLine()) != null)
						{
							if (string.IsNullOrEmpty(line))
								continue;

							if (line == "ORDER")
							{
								// The header line right after ORDER is read directly, so it
								// bypasses the loop's blank-line check.
								line = sr.ReadLine();
								var header = line.Split('\u0014');

								// Dates travel as DateTime.Ticks counts and are rebuilt with new
								// DateTime(ticks).
								current = new PickedOrder()
								{
									OrderId = Convert.ToInt32(header[0]),
									OrderNumber = header[1],
									ClientId = Convert.ToInt32(header[2]),
									ClientName = header[3],
									DateCreated = new DateTime(Convert.ToInt64(header[4])),
									ShipDate = new DateTime(Convert.ToInt64(header[5])),
									ShipVia = ShipVia.Find(Convert.ToInt32(header[6]))
								};

								PickedOrder.Add(current);
								continue;
							}

							// Item lines that come before the first ORDER line have no order to
							// attach to, so they are skipped.
							if (current == null)
								continue;

							var fields = line.Split('\u0014');

							// An item whose product can't be found is dropped instead of failing
							// the whole download.
							var product = PackProduct(Convert.ToInt32(fields[1]));
							if (product == null)
								continue;

							var detail = new PickedOrderDetail()
							{
								Order = current,
								OrderId = current.OrderId,
								DetailId = Convert.ToInt32(fields[0]),
								Product = product,
								Qty = PackDouble(fields[2]),
								UoM = UnitOfMeasure.Find(Convert.ToInt32(fields[3])),
								QrUniqueId = fields[4],
								Soli = Convert.ToInt32(fields[5]),
								Location = SiteEx.Find(Convert.ToInt32(fields[6]))
							};

							// Packing defaults to the full picked quantity. The user can lower
							// QtyToPack, and PackDetails sends only lines still above zero.
							detail.QtyToPack = detail.Qty;
							detail.ParameterValues = DatabaseEx.GetParameterValue(detail.QrUniqueId);

							current.Details.Add(detail);
						}
					}
				}
				finally
				{
					// The inner finally removes the downloaded file even if parsing throws; the
					// outer catch then logs the error and rethrows it.
					File.Delete(tempFile);
				}
			}
			catch (Exception ex)
			{
				Logger.CreateLog(ex);
				throw;
			}
		}

		// Packs the picked items (pickId^qty lines) into a new pack at the shipping location
		public static void PackDetails(List<PickedOrderDetail> details, SiteEx site, DateTime shipDate, ShipVia shipVia, string uniqueId, double weight)
		{
			var fileName = Path.GetTempFileName();

			try
			{
				using (StreamWriter sw = new StreamWriter(fileName))
				{
					// Lines with QtyToPack of 0 or less are left out. The format puts the id
					// before the separator, so pick 17 with 2.5 writes "17^2.5".
					foreach (var detail in details.Where(x => x.QtyToPack > 0))
						sw.WriteLine("{1}{0}{2}", '\u0014', detail.DetailId, PackNumber(detail.QtyToPack));
				}

				// Arguments are salesman|site|ship date ticks|ship via id, or 0 when none|unique
				// id, or empty|weight.
				var data = Config.SalesmanId + "|" + site.Id + "|" + shipDate.Ticks + "|" + (shipVia != null ? shipVia.Id : 0) + "|" +
					(uniqueId ?? string.Empty) + "|" + PackNumber(weight);

				SendCommand("PackDetailsCommand", data, fileName);
			}
			catch (Exception ex)
			{
				Logger.CreateLog(ex);
				throw;
			}
			finally
			{
				File.Delete(fileName);
			}
		}

		// file: pickId^qty^reasonId^comment^siteId lines
		public static void CancelPickedItems(string fileName)
		{
			try
			{
				SendCommand("CancelPickedItemsCommand", Config.SalesmanId.ToString(), fileName);
			}
			catch (Exception ex)
			{
				Logger.CreateLog(ex);
				throw;
			}
			finally
			{
				File.Delete(fileName);
			}
		}

		// Shipment line: id^refNumber^shipDate^shipViaId^packIds^pendingPicks (id 0: a pack outside any shipment)
		public static List<Shipment> GetShipments()
		{
			// ReceiveList hands each line's fields to this lambda and collects the shipments it
			// returns.
			return ReceiveList("GetShipmentsCommand", Config.SalesmanId.ToString(), fields =>
			{
				var shipment = new Shipment()
				{
					Id = Convert.ToInt32(fields[0]),
					RefNumber = fields[1],
					ShipDate = new DateTime(Convert.ToInt64(fields[2])),
					ShipVia = ShipVia.Find(Convert.ToInt32(fields[3])),
					PicksCount = Convert.ToInt32(fields[5])
				};

				// Pack ids are comma separated and empty pieces are skipped: "" gives no packs,
				// and "4,9," gives 4 and 9.
				foreach (var id in fields[4].Split(','))
				{
					if (!string.IsNullOrEmpty(id))
						shipment.PackIds.Add(Convert.ToInt32(id));
				}

				return shipment;
			});
		}

		// Pack header line: id^refNumber^salesOrders^locationId^shipViaId^shipDate^shipmentNumber^weight^height^width^length^tracking^status
		public static void GetShipOrderHedares(int shipmentId)
		{
			// Clearing happens before the request, so if ReceiveList throws the header list is
			// left empty.
			ShipOrderHeader.List.Clear();
			ShipOrderHeader.List.AddRange(ReceiveList("GetShipOrderHeadersCommand", Config.SalesmanId + "|" + shipmentId, fields => new ShipOrderHeader()
			{
				Id = Convert.ToInt32(fields[0]),
				RefNumber = fields[1],
				SalesOrders = fields[2],
				Location = SiteEx.Find(Convert.ToInt32(fields[3])),
				ShipVia = ShipVia.Find(Convert.ToInt32(fields[4])),
				ShipDate = new DateTime(Convert.ToInt64(fields[5])),
				ShipmentNumber = fields[6],
				Weight = PackDouble(fields[7]),
				Height = PackDouble(fields[8]),
				Width = PackDouble(fields[9]),
				Length = PackDouble(fields[10]),
				TranckingNumber = fields[11],
				PackStatus = (PackStatus)Convert.ToInt32(fields[12])
			}));
		}

		// Same file as GetPacksForOrderCommand; the pack line goes on with status^isTransfer^pickUniqueId^pickNumber
		public static void GetPack(int packId)
		{
			try
			{
				// LoadPacksForOrder parses the reply, and the result replaces ShipOrder.List as a
				// whole.
				var tempFile = ReceiveCommandFile("GetPackCommand", Config.SalesmanId + "|" + packId);

				ShipOrder.List = LoadPacksForOrder(tempFile);
			}
			catch (Exception ex)
			{
				Logger.CreateLog(ex);
				throw;
			}
		}

		// file: packId^shipDate^shipViaId^weight^height^length^width^tracking lines
		public static void ShipOrders(List<ShipOrderHeader> packages)
		{
			var fileName = Path.GetTempFileName();

			try
			{
				using (StreamWriter sw = new StreamWriter(fileName))
				{
					foreach (var pack in packages)
					{
						// The separator inside a tracking number becomes a space so it can't split
						// the line. Dimensions go out as weight, height, length, width, while the
						// header reader takes height, width, length.
						sw.WriteLine(string.Join("\u0014", new string[] { pack.Id.ToString(), pack.ShipDate.Ticks.ToString(), (pack.ShipVia != null ? pack.ShipVia.Id : 0).ToString(),
							PackNumber(pack.Weight), PackNumber(pack.Height), PackNumber(pack.Length), PackNumber(pack.Width), (pack.TranckingNumber ?? string.Empty).Replace('\u0014', ' ') }));
					}
				}

				SendCommand("ShipOrdersCommand", Config.SalesmanId.ToString(), fileName);
			}
			catch (Exception ex)
			{
				Logger.CreateLog(ex);
				throw;
			}
			finally
			{
				File.Delete(fileName);
			}
		}

		// packIds are separated by '|'; the packed items go back to the given site
		public static void Unpack(string packIds, int siteId, int reasonId, string comment)
		{
			try
			{
				// packIds go as a separate SendCommand argument, outside the argument string,
				// whose own fields are also '|'-separated.
				SendCommand("UnpackCommand", Config.SalesmanId + "|" + siteId + "|" + reasonId + "|" + (comment ?? string.Empty), null, packIds);
			}
			catch (Exception ex)
			{
				Logger.CreateLog(ex);
				throw;
			}
		}

		public static void UpdateShipOrder(ShipOrder order)
		{
			try
			{
				// Fields are salesman|pack|ship date ticks|ship via id, or
				// 0|weight|height|length|width|tracking, or empty.
				var data = Config.SalesmanId + "|" + order.PackId + "|" + order.ShipDate.Ticks + "|" + (order.ShipVia != null ? order.ShipVia.Id : 0) + "|" +
					PackNumber(order.Weight) + "|" + PackNumber(order.Height) + "|" + PackNumber(order.Length) + "|" + PackNumber(order.Width) + "|" +
					(order.TranckingNumber ?? string.Empty);

				SendCommand("UpdateShipOrderCommand", data, null);
			}
			catch (Exception ex)
			{
				Logger.CreateLog(ex);
				throw;
			}
		}

		// file: detailId^qtyToTake lines; returns the id of the new pack holding the taken items, which is then the pack in memory
		public static string SplitPackedItems(ShipOrder order, string fileName)
		{
			try
			{
				// The reply text is the new pack id. If it isn't numeric, Convert.ToInt32 throws,
				// and the caller's file is still deleted.
				var newPackId = SendCommand("SplitPackedItemsCommand", Config.SalesmanId + "|" + order.PackId, fileName);

				// Reloading makes ShipOrder.List hold the newly split pack instead of the
				// original.
				GetPack(Convert.ToInt32(newPackId));

				return newPackId;
			}
			catch (Exception ex)
			{
				Logger.CreateLog(ex);
				throw;
			}
			finally
			{
				File.Delete(fileName);
			}
		}

		// First line: pickUniqueId^pickNumber^salesOrders^shipmentNumber^refNumber^locationId, then the pick order's MASTERS and DETAILS of the pack's lines
		public static void GetModificationPack(ShipOrder order)
		{
			// Declared outside the try so the finally can delete the file after any later failure;
			// it stays null if the download itself failed.
			string tempFile = null;

			try
			{
				tempFile = ReceiveCommandFile("GetModificationPackCommand", Config.SalesmanId + "|" + order.PackId);

				string header;
				// Only the first line is read here; LoadOrderMasterDetails reads the same file
				// again for the pick's masters and details.
				using (StreamReader sr = new StreamReader(tempFile))
					header = sr.ReadLine();

				if (!string.IsNullOrEmpty(header))
				{
					var fields = header.Split('\u0014');
					order.PickUniqueId = fields[0];
					order.PickNumber = fields[1];
					order.SalesOrders = fields[2];
					order.ShipmentNumber = fields[3];
					order.RefNumber = fields[4];
					// An unknown location id keeps the pack's current location instead of clearing
					// it.
					order.Location = SiteEx.Find(Convert.ToInt32(fields[5])) ?? order.Location;
				}

				// A throwaway OrderEx carries the pick's unique id so the shared order loader can
				// fill its Details, which then become the pack's PickDetails.
				var pickOrder = new OrderEx() { UniqueId = order.PickUniqueId };
				LoadOrderMasterDetails(tempFile, pickOrder);

				order.PickDetails = pickOrder.Details;
			}
			catch (WarehouseException ex)
			{
				Logger.CreateLog(ex);
				throw;
			}
			catch (Exception ex)
			{
				Logger.CreateLog(ex);
				throw new WarehouseException(WarehouseExceptionType.Error, "Error getting the package.");
			}
			finally
			{
				if (tempFile != null)
					File.Delete(tempFile);
			}
		}

		// detail fields: uniqueId|productId|qty|expectedQty|uomId|sourceSiteId|targetSiteId|qrUniqueId|type|reasonId|soli
		static string SerializePackModificationDetail(OrderDetailEx detail)
		{
			// A null UoM, site or reason is sent as 0 and a null QR id as empty. Product is read
			// without a check, so it must be set.
			return detail.UniqueId + "|" + detail.Product.Id + "|" + PackNumber(detail.Qty) + "|" + PackNumber(detail.ExpectedQty) + "|" + (detail.UoM != null ? detail.UoM.Id : 0) + "|" +
				(detail.SourceSite != null ? detail.SourceSite.Id : 0) + "|" + (detail.TargetSite != null ? detail.TargetSite.Id : 0) + "|" +
				(detail.QrUniqueId ?? string.Empty) + "|" + (int)detail.Type + "|" + (detail.Reason != null ? detail.Reason.Id : 0) + "|" + detail.Soli;
		}

		public static void AddPackModification(OrderDetailMasterEx master, OrderDetailEx detail, int packId)
		{
			// Add, Edit and Delete share the salesman|pack|master prefix and go through
			// PackModificationCommand, so callers only see WarehouseException.
			PackModificationCommand("AddPackModificationCommand", Config.SalesmanId + "|" + packId + "|" + master.UniqueId + "|" + SerializePackModificationDetail(detail));
		}

		public static void EditPackModification(OrderDetailMasterEx master, OrderDetailEx detail, OrderDetailEx newDetail, int packId)
		{
			// Edit sends the old detail's id first, then the full fields of the replacement
			// detail.
			PackModificationCommand("EditPackModificationCommand", Config.SalesmanId + "|" + packId + "|" + master.UniqueId + "|" + detail.UniqueId + "|" + SerializePackModificationDetail(newDetail));
		}

		public static void DeletePackModification(OrderDetailMasterEx master, OrderDetailEx detail, int packId)
		{
			PackModificationCommand("DeletePackModificationCommand", Config.SalesmanId + "|" + packId + "|" + master.UniqueId + "|" + detail.UniqueId);
		}

		public static void SavePackModification(OrderDetailMasterEx master, int packId)
		{
			PackModificationCommand("SavePackModificationCommand", Config.SalesmanId + "|" + packId + "|" + master.UniqueId);
		}

		public static void CompletePackModification(int packId)
		{
			// Completing the modification needs only the salesman and the pack.
			PackModificationCommand("CompletePackModificationCommand", Config.SalesmanId + "|" + packId);
		}

		// file: productId^qrUniqueId^qty lines, each taken from the bins into the pack as a new line of the pick order
		public static void AddProductToPack(int packId, string pickUniqueId, string fileName)
		{
			try
			{
				// The caller's file is deleted whether the command succeeds or fails.
				PackModificationCommand("AddProductToPackCommand", Config.SalesmanId + "|" + packId + "|" + pickUniqueId, fileName);
			}
			finally
			{
				File.Delete(fileName);
			}
		}
	}
}
