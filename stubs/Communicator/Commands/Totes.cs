// Stand-in of the communicator's tote commands: totes held by orders, selecting and allocating totes.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Communicator
{
	public partial class CommandHandlers
	{
		static HashSet<string> OrderKeys(string orders)
		{
			return new HashSet<string>(orders.Split(new[] { ',', '|', ';' }, StringSplitOptions.RemoveEmptyEntries).Select(x => x.Trim()), StringComparer.OrdinalIgnoreCase);
		}

		// in: order unique id(s); out: "toteId|toteId..."
		[Command("WarehouseGetTotesInOrdersCommand")]
		public void WarehouseGetTotesInOrders(CommandContext c)
		{
			var keys = OrderKeys(c.ReadString());

			c.WriteString(string.Join("|", c.State["totes"].Where(x => x["order"].Length > 0 && keys.Overlaps(OrderKeys(x["order"]))).Select(x => x.Id)));
		}

		// in: order unique id(s), tote site id; out: Exception_0 / Exception_9
		[Command("WarehouseSelectToteForOrderCommand")]
		public void WarehouseSelectToteForOrder(CommandContext c)
		{
			string orders = c.ReadString();
			int siteId = CommandContext.Int(c.ReadString());

			var tote = c.State["totes"].Find("site", siteId);

			if (tote == null)
			{
				c.WriteError(WarehouseExceptionType.DetailNotFound);
				return;
			}

			if (tote["order"].Length > 0 && !OrderKeys(tote["order"]).Overlaps(OrderKeys(orders)))
			{
				c.WriteError(WarehouseExceptionType.LineLocked);
				return;
			}

			tote.Set("order", orders);
			c.WriteDone();
		}

		// in: "salesmanId|orderUniqueId(s)", file: toteId^currentLocationId lines; out: Exception_0
		[Command("WarehouseAllocateTotesCommand")]
		public void WarehouseAllocateTotes(CommandContext c)
		{
			var fields = c.ReadFields();
			string orders = string.Join("|", fields.Skip(1));

			foreach (string line in c.ReceiveFileLines())
			{
				var parts = line.Split(CommandContext.Separator);
				var tote = c.State["totes"].ById(CommandContext.Int(parts[0]));

				if (tote == null)
					continue;

				tote.Set("currentlocation", parts.Length > 1 ? CommandContext.Int(parts[1]) : 0);
				tote.Set("order", orders);
			}

			c.WriteDone();
		}
	}
}
