/*
 * Receiving side of the warehouse client: item receipt headers for a vendor, purchase-order
 * masters and their received details, pallets and transfer orders. Lines are split on
 * ReceivingSplitter, and numbers are parsed with the invariant culture. The Load methods log a
 * parse error instead of throwing and then delete the file. Master and detail lists are replaced
 * only after the whole file has parsed. Detail edits get the master's refreshed lines back in the
 * reply file and reload them through LoadPODetails. Sending a PO first sends the not-received
 * reasons. UndoPO reloads the receipt after the server undoes it.
 */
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
		/// Field separator for every receiving file and detail line, written as ^ in other
		/// comments.
		/// </summary>
		static char ReceivingSplitter = '\u0014';

		#region Item Receipt Headers

		public static void GetIRHeadersForVendor(List<object> args)
		{
			int vendorId = Convert.ToInt32(args[0]);

			string file = ReceiveCommandFile("WarehouseIRHeadersForVendorCommand", string.Format("{0}|{1}", Config.SalesmanId, vendorId), answersResult: false);

			LoadIRHeadersForVendor(file, vendorId);
		}

		static void LoadIRHeadersForVendor(string file, int vendorId)
		{
			// Only this vendor's headers are removed, so other vendors stay cached. On a parse
			// error, headers added before the bad line remain.
			ItemReceiptHeader.List.RemoveAll(x => x.VendorId == vendorId);

			try
			{
				using (StreamReader sr = new StreamReader(file))
				{
					string tempString;

					while ((tempString = sr.ReadLine()) != null)
					{
						string[] currentrow = tempString.Split(ReceivingSplitter);

						var header = new ItemReceiptHeader
						{
							UniqueId = currentrow[0],
							VendorId = Convert.ToInt32(currentrow[1], CultureInfo.InvariantCulture),
							TransactionNumber = currentrow[2],
							CreatedOn = new DateTime(Convert.ToInt64(currentrow[3], CultureInfo.InvariantCulture)),
							SiteId = Convert.ToInt32(currentrow[4], CultureInfo.InvariantCulture)
						};

						ItemReceiptHeader.List.Add(header);
					}
				}
			}
			catch (Exception exc)
			{
				Logger.CreateLog(exc);
			}

			// Placed after the catch, so the file is removed whether or not parsing failed.
			File.Delete(file);
		}

		#endregion

		#region Item Receipt Lines

		public static void GetPOMasterDetails(ItemReceiptEx po)
		{
			string file = ReceiveCommandFile("WarehousePOMasterDetailsCommand", string.Format("{0}|{1}", Config.SalesmanId, po.UniqueId));

			LoadPOMasterDetails(file, po);
		}

		static void LoadPOMasterDetails(string file, ItemReceiptEx po)
		{
			try
			{
				var masters = new List<ItemReceiptMasterDetailEx>();

				using (StreamReader sr = new StreamReader(file))
				{
					string tempString;

					while ((tempString = sr.ReadLine()) != null)
					{
						string[] currentrow = tempString.Split(ReceivingSplitter);

						// Existing masters are reused by unique id so their in-memory state
						// carries over. Masters absent from the file drop out, and rows whose
						// product isn't found are skipped.
						var master = po.Details.FirstOrDefault(x => x.UniqueId == currentrow[0]);
						if (master == null)
							master = new ItemReceiptMasterDetailEx { UniqueId = currentrow[0] };

						if (FillMasterDetail(master, currentrow))
							masters.Add(master);
					}
				}

				// Assigned only after the whole file parsed, so an error leaves the previous list,
				// though masters already refilled keep their new values.
				po.Details = masters;
				po.LastMasterUpdate = DateTime.Now;
			}
			catch (Exception exc)
			{
				Logger.CreateLog(exc);
			}

			File.Delete(file);
		}

		static bool FillMasterDetail(ItemReceiptMasterDetailEx master, string[] currentrow, bool withReason = true)
		{
			// Columns: 0 id, 1 product, 2 UoM, 3 ordered, 4 received, 5 damaged, 6 and 7 reason
			// and comment, 8 on hand, 9 soli, 10 description, 11 parameters, 12 extra fields.
			int productId = Convert.ToInt32(currentrow[1], CultureInfo.InvariantCulture);

			// The product is looked up only when missing or changed: first ProductEx.Find, then
			// GetProduct. Returning false leaves the other fields untouched.
			if (master.Product == null || master.Product.Id != productId)
			{
				master.Product = ProductEx.Find(productId);
				if (master.Product == null)
					master.Product = GetProduct(productId);
				if (master.Product == null)
					return false;
			}

			master.UoM = UnitOfMeasure.Find(Convert.ToInt32(currentrow[2], CultureInfo.InvariantCulture));
			master.TotalOrdered = Convert.ToDouble(currentrow[3], CultureInfo.InvariantCulture);
			master.TotalReceived = Convert.ToDouble(currentrow[4], CultureInfo.InvariantCulture);
			master.DamagedQty = Convert.ToDouble(currentrow[5], CultureInfo.InvariantCulture);
			// With withReason false, the reason and comment already on the master are kept;
			// LoadPODetails uses this for the master row at the top of a details file.
			if (withReason)
			{
				master.NotReceivedReasonId = Convert.ToInt32(currentrow[6], CultureInfo.InvariantCulture);
				master.NotReceivedComment = currentrow[7];
			}
			master.ProductOH = Convert.ToDouble(currentrow[8], CultureInfo.InvariantCulture);
			master.Soli = Convert.ToInt32(currentrow[9], CultureInfo.InvariantCulture);
			master.ItemDescription = currentrow[10];
			master.ParameterValueSt = currentrow[11];
			master.Extrafields = currentrow[12];

			master.ParameterValue = new Dictionary<string, string>();
			// "Color=Red|size= L" gives color→Red and size→" L": keys are trimmed and lowercased,
			// values kept as is. Pairs with no '=' or a leading '=' are skipped, and a later
			// duplicate key overwrites.
			foreach (var pair in master.ParameterValueSt.Split(new[] { '|' }, StringSplitOptions.RemoveEmptyEntries))
			{
				int index = pair.IndexOf('=');
				if (index > 0)
					master.ParameterValue[pair.Substring(0, index).Trim().ToLower()] = pair.Substring(index + 1);
			}

			return true;
		}

		public static void GetPODetails(ItemReceiptEx po, ItemReceiptMasterDetailEx master)
		{
			string file = ReceiveCommandFile("WarehousePODetailsCommand", string.Format("{0}|{1}|{2}", Config.SalesmanId, po.UniqueId, master.UniqueId));

			LoadPODetails(file, master);
		}

		static void LoadPODetails(string file, ItemReceiptMasterDetailEx master)
		{
			try
			{
				var details = new List<ItemReceiptDetailEx>();

				using (StreamReader sr = new StreamReader(file))
				{
					// The first line is the master row, refreshed without its reason columns;
					// every following line is a detail.
					string tempString = sr.ReadLine();

					if (tempString != null)
						FillMasterDetail(master, tempString.Split(ReceivingSplitter), false);

					while ((tempString = sr.ReadLine()) != null)
					{
						string[] currentrow = tempString.Split(ReceivingSplitter);

						// Column 11 goes to the constructor. Column 2 isn't read, because the
						// product comes from the master.
						var detail = new ItemReceiptDetailEx(Convert.ToInt32(currentrow[11], CultureInfo.InvariantCulture))
						{
							Id = Convert.ToInt32(currentrow[0], CultureInfo.InvariantCulture),
							UniqueId = currentrow[1],
							Product = master.Product,
							Ordered = Convert.ToDouble(currentrow[3], CultureInfo.InvariantCulture),
							Received = Convert.ToDouble(currentrow[4], CultureInfo.InvariantCulture),
							UoM = UnitOfMeasure.Find(Convert.ToInt32(currentrow[5], CultureInfo.InvariantCulture)),
							Lot = currentrow[6],
							QrUniqueId = currentrow[7],
							Comment = currentrow[8],
							LabelPrinted = currentrow[9] == "1",
							NotReceivedReasonId = Convert.ToInt32(currentrow[10], CultureInfo.InvariantCulture),
							Scanned = currentrow[12] == "1",
							Damaged = currentrow[13] == "1",
							PalletId = Convert.ToInt32(currentrow[14], CultureInfo.InvariantCulture),
							Soli = Convert.ToInt32(currentrow[15], CultureInfo.InvariantCulture),
							ItemDescription = currentrow[16]
						};

						// Parameters are looked up only for lines with a QR id, and a null result
						// becomes an empty list.
						if (!string.IsNullOrEmpty(detail.QrUniqueId))
							detail.ParameterValues = DatabaseEx.GetParameterValue(detail.QrUniqueId) ?? new List<ParameterValue>();

						details.Add(detail);
					}
				}

				master.Details = details;
			}
			catch (Exception exc)
			{
				Logger.CreateLog(exc);
			}

			File.Delete(file);
		}

		public static void AddPOMasterDetail(ItemReceiptEx po, ItemReceiptMasterDetailEx master)
		{
			// The description goes as a separate argument. The master is added locally only after
			// the server accepts it, and only once.
			SendCommand("WarehouseAddPOMasterDetailCommand", string.Format("{0}|{1}|{2}|{3}|{4}", Config.SalesmanId, po.UniqueId, master.UniqueId, master.Product.Id, master.UoM != null ? master.UoM.Id : 0), null, master.ItemDescription ?? "");

			if (!po.Details.Contains(master))
				po.Details.Add(master);
		}

		public static void DeletePOMasterDetail(ItemReceiptEx po, ItemReceiptMasterDetailEx master)
		{
			SendCommand("WarehouseDeletePOMasterDetailCommand", string.Format("{0}|{1}|{2}", Config.SalesmanId, po.UniqueId, master.UniqueId), null);

			// Removed locally only after the server command returned without error.
			po.Details.Remove(master);
		}

		static string SerializeReceivedDetail(ItemReceiptDetailEx detail)
		{
			// Appends pallet, soli and description to detail.Serialize(), each after the
			// separator; a null description is sent empty.
			return detail.Serialize() + ReceivingSplitter + detail.PalletId.ToString(CultureInfo.InvariantCulture) + ReceivingSplitter +
				detail.Soli.ToString(CultureInfo.InvariantCulture) + ReceivingSplitter + (detail.ItemDescription ?? "");
		}

		static void SendDetailCommand(ItemReceiptMasterDetailEx master, string command, string args, string detailLine)
		{
			// The reply file holds the master's refreshed details. With no local master there is
			// nothing to refill, so it is only deleted.
			string file = ReceiveCommandFile(command, args, detailLine);

			if (master != null)
				LoadPODetails(file, master);
			else
				File.Delete(file);
		}

		public static void AddPODetail(ItemReceiptEx po, ItemReceiptDetailEx detail, string masterUniqueId)
		{
			// An unknown masterUniqueId gives a null master; the command is still sent, but
			// nothing is reloaded.
			var master = po.Details.FirstOrDefault(x => x.UniqueId == masterUniqueId);

			SendDetailCommand(master, "WarehouseAddPODetailCommand", string.Format("{0}|{1}|{2}", Config.SalesmanId, po.UniqueId, masterUniqueId), SerializeReceivedDetail(detail));
		}

		public static void EditPODetail(ItemReceiptEx po, ItemReceiptDetailEx detail, ItemReceiptDetailEx newDetail, string masterUniqueId)
		{
			var master = po.Details.FirstOrDefault(x => x.UniqueId == masterUniqueId);

			SendDetailCommand(master, "WarehouseEditPODetailCommand", string.Format("{0}|{1}|{2}|{3}", Config.SalesmanId, po.UniqueId, masterUniqueId, detail.UniqueId), SerializeReceivedDetail(newDetail));
		}

		public static void DeletePODetail(ItemReceiptEx po, ItemReceiptDetailEx detail, string masterUniqueId)
		{
			var master = po.Details.FirstOrDefault(x => x.UniqueId == masterUniqueId);

			SendDetailCommand(master, "WarehouseDeletePODetailCommand", string.Format("{0}|{1}|{2}|{3}", Config.SalesmanId, po.UniqueId, masterUniqueId, detail.UniqueId), null);
		}

		public static void SetReasonForNotReceivedDetails(ItemReceiptEx po, List<ItemReceiptMasterDetailEx> masters)
		{
			// One '\n'-separated line per master: id, reason id and comment, with a null comment
			// sent empty.
			SendCommand("WarehouseSetNotReceivedReasonCommand", string.Format("{0}|{1}", Config.SalesmanId, po.UniqueId), null, string.Join("\n", masters.Select(x => x.UniqueId + ReceivingSplitter + x.NotReceivedReasonId.ToString(CultureInfo.InvariantCulture) + ReceivingSplitter + (x.NotReceivedComment ?? ""))));
		}

		public static void SetReceivedLabelPrinted(List<ItemReceiptDetailEx> details)
		{
			// An empty list sends nothing to the server.
			if (details.Count == 0)
				return;

			SendCommand("WarehouseSetReceivedLabelPrintedCommand", string.Join("|", details.Select(x => x.UniqueId)), null);
		}

		#endregion

		#region Finalize and Undo

		public static void GenerateItemReceiptNumber(ItemReceiptEx po)
		{
			string result = SendCommand("WarehouseGenerateItemReceiptNumberCommand", string.Format("{0}|{1}", Config.SalesmanId, po.UniqueId), null);

			po.ItemReceiptNumber = result;
		}

		public static void SendPO(ItemReceiptEx po)
		{
			// Reasons for short lines are stored before the PO is sent.
			SetReasonForNotReceivedDetails(po, po.Details);

			// Line breaks in the comment become spaces, keeping it on one line. The reply is the
			// item receipt number.
			string result = SendCommand("WarehouseSendPOCommand", string.Format("{0}|{1}|{2}|{3}", Config.SalesmanId, po.UniqueId, po.ClockIn.Ticks, po.ClockOut.Ticks), null, (po.Comment ?? "").Replace('\n', ' ').Replace('\r', ' '));

			po.ItemReceiptNumber = result;
		}

		public static void UndoPO(List<object> args)
		{
			// args hold the PO unique id, its entity type as an int, and the vendor id.
			string poId = (string)args[0];
			int type = Convert.ToInt32(args[1]);
			int vendorId = Convert.ToInt32(args[2]);

			SendCommand("WarehouseUndoPOCommand", string.Format("{0}|{1}", Config.SalesmanId, poId), null);

			// The local copy is deleted only after the server undo succeeded, then rebuilt by
			// GetFullItemReceipt with the given type and vendor.
			var old = ItemReceiptEx.Find(poId);
			if (old != null)
				old.Delete();

			GetFullItemReceipt(poId, (EntityTypeEx)type, vendorId);
		}

		#endregion

		#region Pallets

		static InventoryPallet CreatePalletFromString(string line)
		{
			// Columns: id, reference number, creation ticks, comment, creating location id.
			string[] currentrow = line.Split(ReceivingSplitter);

			return new InventoryPallet
			{
				Id = Convert.ToInt32(currentrow[0], CultureInfo.InvariantCulture),
				RefNumber = currentrow[1],
				CreatedOn = new DateTime(Convert.ToInt64(currentrow[2], CultureInfo.InvariantCulture)),
				Comment = currentrow[3],
				CreatedLocationId = Convert.ToInt32(currentrow[4], CultureInfo.InvariantCulture)
			};
		}

		static string ReadPallet(string command, string args)
		{
			using (NetAccess netAccess = new NetAccess())
			{
				StartCommand(netAccess, command, args);
				// The first string is checked for an error. The second is the pallet line itself,
				// sent without a file.
				string result = netAccess.ReadStringFromNetwork();

				ManageException(result);

				string line = netAccess.ReadStringFromNetwork();
				netAccess.CloseConnection();

				return line;
			}
		}

		public static InventoryPallet PalletizeCreate()
		{
			return CreatePalletFromString(ReadPallet("WarehousePalletizeCreateCommand", Config.SalesmanId.ToString()));
		}

		public static InventoryPallet GetPallet(int palletId)
		{
			return CreatePalletFromString(ReadPallet("WarehouseGetPalletCommand", string.Format("{0}|{1}", Config.SalesmanId, palletId)));
		}

		public static List<InventoryPallet> GetPallets(string poUniqueId)
		{
			var result = new List<InventoryPallet>();

			string file = ReceiveCommandFile("WarehouseGetPalletsCommand", string.Format("{0}|{1}", Config.SalesmanId, poUniqueId), answersResult: false);

			// Blank lines are skipped, and the file is deleted once all pallets are read.
			foreach (var line in File.ReadAllLines(file))
			{
				if (!string.IsNullOrEmpty(line))
					result.Add(CreatePalletFromString(line));
			}

			File.Delete(file);

			return result;
		}

		public static void DeletePallet(int palletId)
		{
			SendCommand("WarehouseDeletePalletCommand", string.Format("{0}|{1}", Config.SalesmanId, palletId), null);
		}

		public static void StorePallet(int palletId, string poUniqueId, int siteId)
		{
			SendCommand("WarehouseStorePalletCommand", string.Format("{0}|{1}|{2}|{3}", Config.SalesmanId, palletId, poUniqueId, siteId), null);
		}

		#endregion

		#region Transfer Orders

		public static void GetTransferOrders(int shipViaId, DateTime shipDateFrom, DateTime shipDateTo, int shipmentId, int clientId, int salesOrderId)
		{
			string file = ReceiveCommandFile("WarehouseGetTransferOrdersCommand", string.Format("{0}|{1}|{2}|{3}|{4}|{5}|{6}", Config.SalesmanId, shipViaId, shipDateFrom.Ticks, shipDateTo.Ticks, shipmentId, clientId, salesOrderId), answersResult: false);

			var packs = LoadPacksForOrder(file);

			// ShipOrder is cleared only after LoadPacksForOrder returned. Each pack is then
			// flagged IsTransfer before it is added.
			ShipOrder.Clear();
			foreach (var pack in packs)
			{
				pack.IsTransfer = true;
				ShipOrder.Add(pack);
			}
		}

		public static void CompleteTransferOrders(string packIds)
		{
			// Pack ids go as a separate argument next to the salesman id.
			SendCommand("WarehouseCompleteTransferOrdersCommand", Config.SalesmanId.ToString(), null, packIds);
		}

		#endregion
	}
}
