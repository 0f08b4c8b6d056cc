// Stand-in of the communicator's item receipt commands: receiving PO lines into sites, reasons, finalizing, undoing, pallets and transfer orders.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Communicator
{
	public partial class CommandHandlers
	{
		// ---- item receipts (state: [pos] rows of type 2 are ad-hoc item receipts; [irdetails] holds each received detail;
		//      a detail whose "receipt" is empty belongs to the receipt still open on its PO)

		public const int ItemReceiptType = 2;

		static Table IrDetails(WarehouseState state)
		{
			var table = state["irdetails"];
			table.EnsureColumns("id", "uniqueid", "po", "line", "product", "uom", "ordered", "qty", "site", "qr", "lot", "comment",
				"labelprinted", "reason", "scanned", "damaged", "pallet", "soli", "description", "receipt");
			return table;
		}

		static bool ReceiveMoreThanOrderedAllowed(WarehouseState state)
		{
			var setting = state["settings"].Find("key", "W_ReceiveMoreThanOrderedKey");
			return setting != null && setting.Bool("value");
		}

		static double IrLineQty(WarehouseState state, double qty, int fromUom, Row line)
		{
			return qty * Conversion(state, fromUom) / Conversion(state, line.Int("uom"));
		}

		static List<Row> IrOpenDetails(WarehouseState state, Row po)
		{
			return IrDetails(state).Where(x => x.Int("po") == po.Id && x["receipt"].Length == 0);
		}

		static List<Row> IrOpenDetailsOfLine(WarehouseState state, Row line)
		{
			return IrDetails(state).Where(x => x.Int("line") == line.Id && x["receipt"].Length == 0);
		}

		static List<Row> IrPoLines(WarehouseState state, Row po)
		{
			return state["podetails"].Where("po", po.Id);
		}

		static Row IrPoLine(WarehouseState state, Row po, string uniqueId)
		{
			return IrPoLines(state, po).FirstOrDefault(x => x["uniqueid"] == uniqueId);
		}

		public static Row CreateItemReceipt(WarehouseState state, int userId, string uniqueId, int vendorId)
		{
			var pos = state["pos"];
			int id = pos.NextId();

			return pos.Add("id", id, "uniqueid", uniqueId, "number", NextItemReceiptNumber(state), "vendor", vendorId, "warehouse", WarehouseOf(state, userId),
				"created", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), "due", string.Empty, "status", 0, "comment", string.Empty, "extrafields", string.Empty,
				"salesorder", string.Empty, "shipment", string.Empty, "group", 0, "type", ItemReceiptType);
		}

		static string NextItemReceiptNumber(WarehouseState state)
		{
			int max = 1000;

			foreach (string number in IrDetails(state).Rows.Select(x => x["receipt"]).Concat(state["pos"].Rows.Select(x => x["irnumber"])).Concat(state["pos"].Rows.Select(x => x["number"])))
			{
				if (number.StartsWith("IR-"))
					max = Math.Max(max, WarehouseState.ParseInt(number.Substring(3)));
			}

			return "IR-" + (max + 1);
		}

		// Finds the PO of a receiving command and answers the error the client checks when it cannot be worked on.
		static Row ReceivingPo(CommandContext c, string uniqueId, int userId)
		{
			var po = FindPo(c.State, uniqueId);

			if (po == null)
			{
				c.WriteError(WarehouseExceptionType.LineNotFound);
				return null;
			}

			if (!PoIsOpen(po))
			{
				c.WriteError(WarehouseExceptionType.TransactionStatus);
				return null;
			}

			if (po.Int("lockedby") != 0 && po.Int("lockedby") != userId)
			{
				c.WriteError(WarehouseExceptionType.LineLocked);
				return null;
			}

			return po;
		}

		// Finds the PO and its line of a "salesmanId|poUniqueId|masterUniqueId" command, answering the error the client checks when either cannot be worked on.
		static Row ReceivingLine(CommandContext c, string[] fields, out Row po)
		{
			po = ReceivingPo(c, CommandContext.Field(fields, 1), CommandContext.Int(CommandContext.Field(fields, 0)));
			if (po == null)
				return null;

			var line = IrPoLine(c.State, po, CommandContext.Field(fields, 2));
			if (line == null)
				c.WriteError(WarehouseExceptionType.LineNotFound);

			return line;
		}

		// Master line: uniqueId^product^uom^ordered^received^damaged^reason^reasonComment^productOH^soli^description^parameters^extrafields
		static string IrMasterLine(WarehouseState state, Row po, Row line)
		{
			var open = IrOpenDetailsOfLine(state, line);
			double openQty = open.Sum(x => IrLineQty(state, x.Double("qty"), x.Int("uom"), line));
			double damaged = open.Where(x => x.Bool("damaged")).Sum(x => IrLineQty(state, x.Double("qty"), x.Int("uom"), line));
			double previous = line.Double("received") - openQty;
			double ordered = line.Double("ordered") > 0 ? Math.Max(0, line.Double("ordered") - previous) : 0;

			return CommandContext.Join20(line["uniqueid"], line.Int("product"), line.Int("uom"), Math.Round(ordered, 6), Math.Round(openQty, 6), Math.Round(damaged, 6),
				line.Int("reason"), line["reasoncomment"], QtyOnHand(state, po.Int("warehouse"), line.Int("product")), 0, line["description"], line["parameters"], line["extrafields"]);
		}

		// Detail line: id^uniqueId^product^ordered^received^uom^lot^qr^comment^labelPrinted^reason^site^scanned^damaged^pallet^soli^description
		static string IrDetailLine(Row detail)
		{
			return CommandContext.Join20(detail.Id, detail["uniqueid"], detail.Int("product"), detail.Double("ordered"), detail.Double("qty"), detail.Int("uom"),
				detail["lot"], detail["qr"], detail["comment"], detail.Bool("labelprinted") ? 1 : 0, detail.Int("reason"), detail.Int("site"),
				detail.Bool("scanned") ? 1 : 0, detail.Bool("damaged") ? 1 : 0, detail.Int("pallet"), detail.Int("soli"), detail["description"]);
		}

		static void IrSendLineDetails(CommandContext c, Row po, Row line)
		{
			var lines = new List<string> { IrMasterLine(c.State, po, line) };
			lines.AddRange(IrOpenDetailsOfLine(c.State, line).Select(IrDetailLine));
			c.SendLines(lines);
		}

		static double IrBaseQty(WarehouseState state, Row detail)
		{
			return detail.Double("qty") * Conversion(state, detail.Int("uom"));
		}

		// Puts a received detail into (sign 1) or takes it out of (sign -1) the site's inventory and the PO line's received qty.
		static void IrPostDetail(WarehouseState state, Row line, Row detail, int sign)
		{
			AdjustInventory(state, detail.Int("site"), detail.Int("product"), detail["qr"], detail.Int("soli"), sign * IrBaseQty(state, detail));
			line.Set("received", Math.Round(line.Double("received") + sign * IrLineQty(state, detail.Double("qty"), detail.Int("uom"), line), 6));
		}

		static Row IrReadDetail(WarehouseState state, string text, Row po, Row line)
		{
			string[] f = text.Split(CommandContext.Separator);

			return new Row(IrDetails(state))
				.Set("uniqueid", CommandContext.Field(f, 1))
				.Set("po", po.Id)
				.Set("line", line.Id)
				.Set("product", line.Int("product"))
				.Set("ordered", CommandContext.Double(CommandContext.Field(f, 3)))
				.Set("qty", CommandContext.Double(CommandContext.Field(f, 4)))
				.Set("uom", CommandContext.Int(CommandContext.Field(f, 5)))
				.Set("lot", CommandContext.Field(f, 6))
				.Set("qr", CommandContext.Field(f, 7))
				.Set("comment", CommandContext.Field(f, 8))
				.Set("labelprinted", CommandContext.Field(f, 9) == "1")
				.Set("reason", CommandContext.Int(CommandContext.Field(f, 10)))
				.Set("site", CommandContext.Int(CommandContext.Field(f, 11)))
				.Set("scanned", CommandContext.Field(f, 12) == "1")
				.Set("damaged", CommandContext.Field(f, 13) == "1")
				.Set("pallet", CommandContext.Int(CommandContext.Field(f, 14)))
				.Set("soli", CommandContext.Int(CommandContext.Field(f, 15)))
				.Set("description", CommandContext.Field(f, 16))
				.Set("receipt", string.Empty);
		}

		static bool IrOverOrdered(WarehouseState state, Row line, double addedLineQty)
		{
			if (ReceiveMoreThanOrderedAllowed(state) || line.Double("ordered") <= 0)
				return false;

			return line.Double("received") + addedLineQty > line.Double("ordered") + 0.000001;
		}

		// Adds the detail to the open receipt, merging it with the open detail of the same unique id.
		static void IrAddDetail(WarehouseState state, Row line, Row detail)
		{
			var table = IrDetails(state);
			var existing = IrOpenDetailsOfLine(state, line).FirstOrDefault(x => x["uniqueid"] == detail["uniqueid"] && x.Int("uom") == detail.Int("uom"));

			if (existing != null)
			{
				IrPostDetail(state, line, existing, -1);
				existing.Set("qty", Math.Round(existing.Double("qty") + detail.Double("qty"), 6));
				existing.Set("ordered", Math.Round(existing.Double("ordered") + detail.Double("ordered"), 6));
				if (detail.Int("pallet") != 0)
					existing.Set("pallet", detail.Int("pallet"));
				IrPostDetail(state, line, existing, 1);
				return;
			}

			if (detail["uniqueid"].Length == 0 || table.Find("uniqueid", detail["uniqueid"]) != null)
				detail.Set("uniqueid", NewUniqueId());

			detail.Set("id", table.NextId());
			table.Rows.Add(detail);
			IrPostDetail(state, line, detail, 1);
		}

		// in: "salesmanId|vendorId"; file: uniqueId^vendor^number^created^site of the vendor's open item receipts
		[Command("WarehouseIRHeadersForVendorCommand")]
		public void WarehouseIRHeadersForVendor(CommandContext c)
		{
			var fields = c.ReadFields();
			int userId = CommandContext.Int(CommandContext.Field(fields, 0));
			int vendorId = CommandContext.Int(CommandContext.Field(fields, 1));
			int warehouseId = WarehouseOf(c, userId);

			var receipts = c.State["pos"].Where(x => x.Int("type") == ItemReceiptType && x.Int("vendor") == vendorId && x.Int("warehouse") == warehouseId && PoIsOpen(x));

			c.SendLines(receipts.Select(x => CommandContext.Join20(x["uniqueid"], vendorId, x["number"], x.Date("created").Ticks, 0)));
		}

		// in: "salesmanId|poUniqueId"; out: Exception_N, then file: the master lines of the PO's open receipt
		[Command("WarehousePOMasterDetailsCommand")]
		public void WarehousePOMasterDetails(CommandContext c)
		{
			var fields = c.ReadFields();
			var po = ReceivingPo(c, CommandContext.Field(fields, 1), CommandContext.Int(CommandContext.Field(fields, 0)));
			if (po == null)
				return;

			var lines = IrPoLines(c.State, po).Where(x =>
				x.Double("ordered") <= 0 || x.Double("received") - IrOpenDetailsOfLine(c.State, x).Sum(d => IrLineQty(c.State, d.Double("qty"), d.Int("uom"), x)) < x.Double("ordered") - 0.000001 ||
				IrOpenDetailsOfLine(c.State, x).Count > 0);

			c.WriteDone();
			c.SendLines(lines.Select(x => IrMasterLine(c.State, po, x)));
		}

		// in: "salesmanId|poUniqueId|masterUniqueId"; out: Exception_N, then file: master line, then the line's open details
		[Command("WarehousePODetailsCommand")]
		public void WarehousePODetails(CommandContext c)
		{
			var fields = c.ReadFields();
			var line = ReceivingLine(c, fields, out Row po);
			if (line == null)
				return;

			c.WriteDone();
			IrSendLineDetails(c, po, line);
		}

		// in: "salesmanId|poUniqueId|masterUniqueId|productId|uomId", description; out: Exception_N
		[Command("WarehouseAddPOMasterDetailCommand")]
		public void WarehouseAddPOMasterDetail(CommandContext c)
		{
			var fields = c.ReadFields();
			string description = c.ReadString();
			var po = ReceivingPo(c, CommandContext.Field(fields, 1), CommandContext.Int(CommandContext.Field(fields, 0)));
			if (po == null)
				return;

			string uniqueId = CommandContext.Field(fields, 2);
			int productId = CommandContext.Int(CommandContext.Field(fields, 3));

			if (Product(c.State, productId) == null)
			{
				c.WriteError(WarehouseExceptionType.Error);
				return;
			}

			if (IrPoLine(c.State, po, uniqueId) == null)
			{
				var table = c.State["podetails"];
				table.Add("id", table.NextId(), "uniqueid", uniqueId, "po", po.Id, "product", productId, "uom", CommandContext.Int(CommandContext.Field(fields, 4)),
					"ordered", 0, "received", 0, "extrafields", string.Empty, "description", description);
			}

			c.WriteDone();
		}

		// in: "salesmanId|poUniqueId|masterUniqueId"; out: Exception_N (an ad-hoc line without receipts is removed)
		[Command("WarehouseDeletePOMasterDetailCommand")]
		public void WarehouseDeletePOMasterDetail(CommandContext c)
		{
			var fields = c.ReadFields();
			var po = ReceivingPo(c, CommandContext.Field(fields, 1), CommandContext.Int(CommandContext.Field(fields, 0)));
			if (po == null)
				return;

			var line = IrPoLine(c.State, po, CommandContext.Field(fields, 2));

			if (line != null && line.Double("ordered") <= 0 && IrDetails(c.State).Where("line", line.Id).Count == 0)
				c.State["podetails"].Remove(line);

			c.WriteDone();
		}

		// in: "salesmanId|poUniqueId|masterUniqueId", detail line; out: Exception_N, then file as WarehousePODetailsCommand
		[Command("WarehouseAddPODetailCommand")]
		public void WarehouseAddPODetail(CommandContext c)
		{
			var fields = c.ReadFields();
			string detailText = c.ReadString();
			var line = ReceivingLine(c, fields, out Row po);
			if (line == null)
				return;

			var detail = IrReadDetail(c.State, detailText, po, line);

			if (detail.Double("qty") <= 0 || Site(c.State, detail.Int("site")) == null)
			{
				c.WriteError(WarehouseExceptionType.Error);
				return;
			}

			if (IrOverOrdered(c.State, line, IrLineQty(c.State, detail.Double("qty"), detail.Int("uom"), line)))
			{
				c.WriteError(WarehouseExceptionType.MoreThanOrdered);
				return;
			}

			IrAddDetail(c.State, line, detail);

			c.WriteDone();
			IrSendLineDetails(c, po, line);
		}

		// in: "salesmanId|poUniqueId|masterUniqueId|detailUniqueId", new detail line; out: Exception_N, then file as WarehousePODetailsCommand
		[Command("WarehouseEditPODetailCommand")]
		public void WarehouseEditPODetail(CommandContext c)
		{
			var fields = c.ReadFields();
			string detailText = c.ReadString();
			var line = ReceivingLine(c, fields, out Row po);
			if (line == null)
				return;

			var old = IrOpenDetailsOfLine(c.State, line).FirstOrDefault(x => x["uniqueid"] == CommandContext.Field(fields, 3));
			if (old == null)
			{
				c.WriteError(WarehouseExceptionType.DetailNotFound);
				return;
			}

			var detail = IrReadDetail(c.State, detailText, po, line);

			if (detail.Double("qty") <= 0 || Site(c.State, detail.Int("site")) == null)
			{
				c.WriteError(WarehouseExceptionType.Error);
				return;
			}

			double change = IrLineQty(c.State, detail.Double("qty"), detail.Int("uom"), line) - IrLineQty(c.State, old.Double("qty"), old.Int("uom"), line);

			if (change > 0 && IrOverOrdered(c.State, line, change))
			{
				c.WriteError(WarehouseExceptionType.MoreThanOrdered);
				return;
			}

			IrPostDetail(c.State, line, old, -1);
			IrDetails(c.State).Remove(old);

			if (detail["uniqueid"] == old["uniqueid"])
			{
				detail.Set("id", old.Id);
				if (detail.Int("pallet") == 0)
					detail.Set("pallet", old.Int("pallet"));
				detail.Set("labelprinted", old.Bool("labelprinted"));
				IrDetails(c.State).Rows.Add(detail);
				IrPostDetail(c.State, line, detail, 1);
			}
			else
				IrAddDetail(c.State, line, detail);

			c.WriteDone();
			IrSendLineDetails(c, po, line);
		}

		// in: "salesmanId|poUniqueId|masterUniqueId|detailUniqueId"; out: Exception_N, then file as WarehousePODetailsCommand
		[Command("WarehouseDeletePODetailCommand")]
		public void WarehouseDeletePODetail(CommandContext c)
		{
			var fields = c.ReadFields();
			var line = ReceivingLine(c, fields, out Row po);
			if (line == null)
				return;

			var detail = IrOpenDetailsOfLine(c.State, line).FirstOrDefault(x => x["uniqueid"] == CommandContext.Field(fields, 3));
			if (detail == null)
			{
				c.WriteError(WarehouseExceptionType.DetailNotFound);
				return;
			}

			IrPostDetail(c.State, line, detail, -1);
			IrDetails(c.State).Remove(detail);

			c.WriteDone();
			IrSendLineDetails(c, po, line);
		}

		// in: "salesmanId|poUniqueId", lines of masterUniqueId^reasonId^comment; out: Exception_N
		[Command("WarehouseSetNotReceivedReasonCommand")]
		public void WarehouseSetNotReceivedReason(CommandContext c)
		{
			var fields = c.ReadFields();
			string text = c.ReadString();
			var po = ReceivingPo(c, CommandContext.Field(fields, 1), CommandContext.Int(CommandContext.Field(fields, 0)));
			if (po == null)
				return;

			foreach (string entry in text.Split('\n').Where(x => x.Length > 0))
			{
				string[] f = entry.Split(CommandContext.Separator);
				var line = IrPoLine(c.State, po, CommandContext.Field(f, 0));

				if (line == null)
				{
					c.WriteError(WarehouseExceptionType.LineNotFound);
					return;
				}

				line.Set("reason", CommandContext.Int(CommandContext.Field(f, 1)));
				line.Set("reasoncomment", CommandContext.Field(f, 2));
			}

			c.WriteDone();
		}

		// in: detail unique ids separated by '|'; out: Exception_N
		[Command("WarehouseSetReceivedLabelPrintedCommand")]
		public void WarehouseSetReceivedLabelPrinted(CommandContext c)
		{
			var ids = new HashSet<string>(c.ReadFields());

			foreach (var detail in IrDetails(c.State).Where(x => ids.Contains(x["uniqueid"])))
				detail.Set("labelprinted", true);

			c.WriteDone();
		}

		// in: "salesmanId|poUniqueId"; out: the number of the PO's open receipt, or Exception_N
		[Command("WarehouseGenerateItemReceiptNumberCommand")]
		public void WarehouseGenerateItemReceiptNumber(CommandContext c)
		{
			var fields = c.ReadFields();
			var po = ReceivingPo(c, CommandContext.Field(fields, 1), CommandContext.Int(CommandContext.Field(fields, 0)));
			if (po == null)
				return;

			if (po["irnumber"].Length == 0)
				po.Set("irnumber", po.Int("type") == ItemReceiptType ? po["number"] : NextItemReceiptNumber(c.State));

			c.WriteString(po["irnumber"]);
		}

		// in: "salesmanId|poUniqueId|clockIn|clockOut", comment; out: the item receipt number, or Exception_N.
		// Closes the open receipt; the PO is closed once every line is received or has a reason for what was not.
		[Command("WarehouseSendPOCommand")]
		public void WarehouseSendPO(CommandContext c)
		{
			var fields = c.ReadFields();
			string comment = c.ReadString();
			var po = ReceivingPo(c, CommandContext.Field(fields, 1), CommandContext.Int(CommandContext.Field(fields, 0)));
			if (po == null)
				return;

			var open = IrOpenDetails(c.State, po);
			string number = po["irnumber"];

			if (open.Count > 0 && number.Length == 0)
				number = po.Int("type") == ItemReceiptType ? po["number"] : NextItemReceiptNumber(c.State);

			foreach (var detail in open)
				detail.Set("receipt", number);

			var lines = IrPoLines(c.State, po);
			bool complete = po.Int("type") == ItemReceiptType ||
				lines.All(x => x.Double("ordered") <= 0 || x.Double("received") >= x.Double("ordered") - 0.000001 || x.Int("reason") != 0 || x["reasoncomment"].Length > 0);

			if (comment.Length > 0)
				po.Set("comment", comment);

			po.Set("status", complete ? 2 : 0);
			po.Set("lockedby", 0);
			po.Set("irnumber", string.Empty);
			po.Set("clockout", new DateTime(CommandContext.Long(CommandContext.Field(fields, 3))));

			if (number.Length > 0)
			{
				var receipts = c.State["itemreceipts"];
				receipts.Add("id", receipts.NextId(), "number", number, "po", po.Id, "user", CommandContext.Int(CommandContext.Field(fields, 0)), "date", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"),
					"lines", open.Count, "qty", open.Sum(x => x.Double("qty")));
			}

			c.WriteString(number);
		}

		// in: "salesmanId|poUniqueId"; out: Exception_N. Takes every detail of the open receipt back out of inventory and the PO.
		[Command("WarehouseUndoPOCommand")]
		public void WarehouseUndoPO(CommandContext c)
		{
			var fields = c.ReadFields();
			var po = ReceivingPo(c, CommandContext.Field(fields, 1), CommandContext.Int(CommandContext.Field(fields, 0)));
			if (po == null)
				return;

			foreach (var detail in IrOpenDetails(c.State, po))
			{
				var line = c.State["podetails"].ById(detail.Int("line"));
				if (line != null)
					IrPostDetail(c.State, line, detail, -1);

				IrDetails(c.State).Remove(detail);
			}

			c.WriteDone();
		}

		// ---- pallets ([pallets]: id|refnumber|created|comment|location|stored|user)

		static string IrPalletLine(Row pallet)
		{
			return CommandContext.Join20(pallet.Id, pallet["refnumber"], pallet.Date("created").Ticks, pallet["comment"], pallet.Int("location"));
		}

		// in: salesman id; out: Exception_N, then the new pallet's line id^ref^created^comment^location
		[Command("WarehousePalletizeCreateCommand")]
		public void WarehousePalletizeCreate(CommandContext c)
		{
			int userId = CommandContext.Int(c.ReadString());
			var pallets = c.State["pallets"];
			int id = pallets.NextId();
			var pallet = pallets.Add("id", id, "refnumber", "PLT-" + id.ToString("0000"), "created", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), "comment", string.Empty,
				"location", 0, "stored", 0, "user", userId);

			c.WriteDone();
			c.WriteString(IrPalletLine(pallet));
		}

		// in: "salesmanId|palletId"; out: Exception_N, then the pallet's line
		[Command("WarehouseGetPalletCommand")]
		public void WarehouseGetPallet(CommandContext c)
		{
			var fields = c.ReadFields();
			var pallet = c.State["pallets"].ById(CommandContext.Int(CommandContext.Field(fields, 1)));

			if (pallet == null)
			{
				c.WriteError(WarehouseExceptionType.DetailNotFound);
				return;
			}

			c.WriteDone();
			c.WriteString(IrPalletLine(pallet));
		}

		// in: "salesmanId|poUniqueId"; file: the lines of the pallets holding goods of the PO's open receipt
		[Command("WarehouseGetPalletsCommand")]
		public void WarehouseGetPallets(CommandContext c)
		{
			var fields = c.ReadFields();
			var po = FindPo(c.State, CommandContext.Field(fields, 1));
			var ids = po == null ? new HashSet<int>() : new HashSet<int>(IrOpenDetails(c.State, po).Select(x => x.Int("pallet")).Where(x => x != 0));

			c.SendLines(c.State["pallets"].Where(x => ids.Contains(x.Id)).Select(IrPalletLine));
		}

		// in: "salesmanId|palletId"; out: Exception_N (a pallet still holding received goods is kept)
		[Command("WarehouseDeletePalletCommand")]
		public void WarehouseDeletePallet(CommandContext c)
		{
			var fields = c.ReadFields();
			var pallet = c.State["pallets"].ById(CommandContext.Int(CommandContext.Field(fields, 1)));

			if (pallet != null && IrDetails(c.State).Where("pallet", pallet.Id).Count == 0)
				c.State["pallets"].Remove(pallet);

			c.WriteDone();
		}

		// in: "salesmanId|palletId|poUniqueId|siteId"; out: Exception_N. Moves the pallet's received goods to the site.
		[Command("WarehouseStorePalletCommand")]
		public void WarehouseStorePallet(CommandContext c)
		{
			var fields = c.ReadFields();
			var pallet = c.State["pallets"].ById(CommandContext.Int(CommandContext.Field(fields, 1)));
			var po = FindPo(c.State, CommandContext.Field(fields, 2));
			int siteId = CommandContext.Int(CommandContext.Field(fields, 3));

			if (pallet == null || Site(c.State, siteId) == null)
			{
				c.WriteError(WarehouseExceptionType.DetailNotFound);
				return;
			}

			var details = IrDetails(c.State).Where(x => x.Int("pallet") == pallet.Id && (po == null || x.Int("po") == po.Id));

			foreach (var detail in details)
			{
				if (detail.Int("site") == siteId)
					continue;

				double qty = IrBaseQty(c.State, detail);

				if (!AdjustInventory(c.State, detail.Int("site"), detail.Int("product"), detail["qr"], detail.Int("soli"), -qty))
				{
					c.WriteError(WarehouseExceptionType.NotEnoughInventory);
					return;
				}

				AdjustInventory(c.State, siteId, detail.Int("product"), detail["qr"], detail.Int("soli"), qty);
				detail.Set("site", siteId);
			}

			pallet.Set("location", siteId);
			pallet.Set("stored", 1);

			c.WriteDone();
		}
	

		// ---- transfer orders ([transferpacks] shipped from another warehouse, received here when completed)

		// in: "salesmanId|shipVia|fromTicks|toTicks|shipmentId|clientId|salesOrderId"; file: PACKAGE, pack line, detail lines... for each shipped pack to the user's warehouse
		[Command("WarehouseGetTransferOrdersCommand")]
		public void WarehouseGetTransferOrders(CommandContext c)
		{
			var fields = c.ReadFields();
			int warehouseId = WarehouseOf(c, CommandContext.Int(CommandContext.Field(fields, 0)));
			int shipVia = CommandContext.Int(CommandContext.Field(fields, 1));
			long from = CommandContext.Long(CommandContext.Field(fields, 2));
			long to = CommandContext.Long(CommandContext.Field(fields, 3));

			var packs = c.State["transferpacks"].Where(x => x.Int("towarehouse") == warehouseId && x.Int("status") == 1 &&
				(shipVia == 0 || x.Int("shipvia") == shipVia) && (from == 0 || x.Date("shippeddate").Ticks >= from) && (to == 0 || x.Date("shippeddate").Ticks <= to));

			var lines = new List<string>();

			foreach (var pack in packs)
			{
				lines.Add("PACKAGE");
				lines.Add(CommandContext.Join20(pack.Id, pack["refnumber"], string.Empty, string.Empty, 0, pack.Date("shipdate").Ticks, pack.Int("shipvia"),
					pack.Double("weight"), 0, 0, 0, string.Empty, pack["shipment"], pack["orders"], pack["extrafields"], 0, pack.Date("shippeddate").Ticks));

				foreach (var detail in c.State["transferpackdetails"].Where("pack", pack.Id))
					lines.Add(CommandContext.Join20(detail.Id, detail.Int("product"), detail.Double("qty"), detail.Int("uom"), detail["qr"], detail["order"], detail["client"]));
			}

			c.SendLines(lines);
		}

		// in: salesman id, pack ids separated by '|'; out: Exception_N. Puts each pack's goods into the receiving area of the user's warehouse.
		[Command("WarehouseCompleteTransferOrdersCommand")]
		public void WarehouseCompleteTransferOrders(CommandContext c)
		{
			int warehouseId = WarehouseOf(c, CommandContext.Int(c.ReadString()));
			var packs = c.ReadFields().Where(x => x.Length > 0).Select(x => c.State["transferpacks"].ById(CommandContext.Int(x))).ToList();

			if (packs.Any(x => x == null))
			{
				c.WriteError(WarehouseExceptionType.DetailNotFound);
				return;
			}

			if (packs.Any(x => x.Int("status") != 1 || x.Int("towarehouse") != warehouseId))
			{
				c.WriteError(WarehouseExceptionType.TransactionStatus);
				return;
			}

			var receiving = SiteOfType(c.State, warehouseId, 3);
			if (receiving == null)
			{
				c.WriteError(WarehouseExceptionType.Error);
				return;
			}

			foreach (var pack in packs)
			{
				foreach (var detail in c.State["transferpackdetails"].Where("pack", pack.Id))
					AdjustInventory(c.State, receiving.Id, detail.Int("product"), detail["qr"], 0, detail.Double("qty") * Conversion(c.State, detail.Int("uom")));

				pack.Set("status", 2);
				pack.Set("completed", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
			}

			c.WriteDone();
		}
	}
}
