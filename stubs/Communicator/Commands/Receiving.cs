// Stand-in of the communicator's purchase order commands: open POs per vendor, full PO headers and PO groups.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Communicator
{
	public partial class CommandHandlers
	{
		public static bool PoIsOpen(Row po)
		{
			int status = po.Int("status");
			return status != 2 && status != 3;
		}

		public static List<Row> OpenPos(WarehouseState state, int warehouseId)
		{
			return state["pos"].Where(x => x.Int("warehouse") == warehouseId && PoIsOpen(x) && x.Int("type") != ItemReceiptType);
		}

		public static int PoPercentReceived(WarehouseState state, Row po)
		{
			var details = state["podetails"].Where("po", po.Id);
			double ordered = details.Sum(x => x.Double("ordered"));
			double received = details.Sum(x => Math.Min(x.Double("received"), x.Double("ordered")));
			return ordered > 0 ? (int)Math.Round(received * 100 / ordered) : 0;
		}

		public static Row FindPo(WarehouseState state, string idOrUniqueId)
		{
			var table = state["pos"];
			return table.Find("uniqueid", idOrUniqueId) ?? table.Find("number", idOrUniqueId) ?? table.ById(CommandContext.Int(idOrUniqueId));
		}

		// Full PO line: uniqueId|number|comment|created|due|vendor|warehouse|clockIn|status|extrafields|salesorder|shipment
		public static string FullPoLine(Row po)
		{
			DateTime clockIn = po.Date("clockin");
			return CommandContext.Join(po["uniqueid"], po["number"], po["comment"], po.Date("created").Ticks, po.Date("due").Ticks,
				po.Int("vendor"), po.Int("warehouse"), (clockIn == DateTime.MinValue ? DateTime.Now : clockIn).Ticks, po.Int("status"),
				po["extrafields"], po["salesorder"], po["shipment"]);
		}

		// in: salesman id; file: vendorId^poId for each open PO of the user's warehouse
		[Command("WarehouseGetVendorsPOsCommand")]
		public void WarehouseGetVendorsPOs(CommandContext c)
		{
			int warehouseId = WarehouseOf(c, CommandContext.Int(c.ReadString()));

			c.SendLines(OpenPos(c.State, warehouseId).Select(x => CommandContext.Join20(x.Int("vendor"), x.Id)));
		}

		// in: vendor id, salesman id; file: uniqueId|vendor|number|created|percent|-|locked|salesorder|extrafields|shipment|group
		[Command("WarehousePoHeadersForVendorCommand")]
		public void WarehousePoHeadersForVendor(CommandContext c)
		{
			int vendorId = CommandContext.Int(c.ReadString());
			int userId = CommandContext.Int(c.ReadString());
			int warehouseId = WarehouseOf(c, userId);

			var lines = OpenPos(c.State, warehouseId).Where(x => x.Int("vendor") == vendorId).Select(x =>
				CommandContext.Join(x["uniqueid"], vendorId, x["number"], x.Date("created").Ticks, PoPercentReceived(c.State, x), string.Empty,
					x.Int("lockedby") != 0 && x.Int("lockedby") != userId ? 1 : 0, x["salesorder"], x["extrafields"], x["shipment"], x.Int("group")));

			c.SendLines(lines);
		}

		// in: "salesmanId|uniqueId|vendorId|type"; out: Exception_N, then file: the full PO line (the PO is locked to the user)
		[Command("WarehouseSendFullPOCommand")]
		public void WarehouseSendFullPO(CommandContext c)
		{
			var fields = c.ReadFields();
			int userId = CommandContext.Int(CommandContext.Field(fields, 0));
			var po = FindPo(c.State, CommandContext.Field(fields, 1));

			if (po == null && CommandContext.Int(CommandContext.Field(fields, 3)) == ItemReceiptType && CommandContext.Field(fields, 1).Length > 0)
				po = CreateItemReceipt(c.State, userId, CommandContext.Field(fields, 1), CommandContext.Int(CommandContext.Field(fields, 2)));

			if (po == null)
			{
				c.WriteError(WarehouseExceptionType.DetailNotFound);
				return;
			}

			if (!PoIsOpen(po))
			{
				c.WriteError(WarehouseExceptionType.TransactionStatus);
				return;
			}

			if (po.Int("lockedby") != 0 && po.Int("lockedby") != userId)
			{
				c.WriteError(WarehouseExceptionType.LineLocked);
				return;
			}

			po.Set("lockedby", userId);
			if (po.Date("clockin") == DateTime.MinValue)
				po.Set("clockin", DateTime.Now);
			if (po.Int("status") == 0)
				po.Set("status", 1);

			c.WriteDone();
			c.SendLines(new[] { FullPoLine(po) });
		}

		// in: salesman id; file: id|uniqueId|-|name for each PO group
		[Command("GetPoGroupsCommand")]
		public void GetPoGroups(CommandContext c)
		{
			c.ReadString();

			c.SendLines(c.State["pogroups"].Rows.Select(x => CommandContext.Join(x.Id, x["uniqueid"], string.Empty, x["name"])));
		}

		// in: "salesmanId|groupName|groupUniqueId|poIds (',' separated ids or unique ids)"; out: Exception_N, then file: full PO lines of the group
		[Command("CreatePoGroupCommand")]
		public void CreatePoGroup(CommandContext c)
		{
			var fields = c.ReadFields();
			string name = CommandContext.Field(fields, 1);
			string groupUniqueId = CommandContext.Field(fields, 2);
			var pos = CommandContext.Field(fields, 3).Split(new[] { ',', ';' }, StringSplitOptions.RemoveEmptyEntries).Select(x => FindPo(c.State, x.Trim())).Where(x => x != null).ToList();

			var groups = c.State["pogroups"];
			groups.EnsureColumns("id", "uniqueid", "name");
			var group = groupUniqueId.Length > 0 ? groups.Find("uniqueid", groupUniqueId) ?? groups.ById(CommandContext.Int(groupUniqueId)) : null;

			if (group == null && pos.Count == 0)
			{
				c.WriteError(WarehouseExceptionType.GroupNotFound);
				return;
			}

			if (group == null)
			{
				if (pos.Any(x => x.Int("group") != 0))
				{
					c.WriteError(WarehouseExceptionType.ExistingGroup);
					c.SendLines(new string[0]);
					return;
				}

				group = groups.Add("id", groups.NextId(), "uniqueid", groupUniqueId.Length > 0 ? groupUniqueId : NewUniqueId(), "name", name.Length > 0 ? name : "Group " + groups.NextId());
			}

			foreach (var po in pos)
				po.Set("group", group.Id);

			var members = c.State["pos"].Where(x => x.Int("group") == group.Id && PoIsOpen(x));

			c.WriteDone();
			c.SendLines(members.Select(FullPoLine));
		}

		// in: "salesmanId|groupId"; out: Exception_0 / Exception_7
		[Command("UnGroupPOCommand")]
		public void UnGroupPO(CommandContext c)
		{
			var fields = c.ReadFields();
			string key = CommandContext.Field(fields, 1);
			var groups = c.State["pogroups"];
			var group = groups.Find("uniqueid", key) ?? groups.ById(CommandContext.Int(key));

			if (group == null)
			{
				c.WriteError(WarehouseExceptionType.GroupNotFound);
				return;
			}

			foreach (var po in c.State["pos"].Where("group", group.Id))
				po.Set("group", 0);

			groups.Remove(group);
			c.WriteDone();
		}
	}
}
