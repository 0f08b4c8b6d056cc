// Stand-in of the communicator's check-in and transfer commands: the target site rules and the moves of inventory between sites.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Communicator
{
	public partial class CommandHandlers
	{
		// [movements]: id|transaction|type|line|user|date|product|sitefrom|siteto|qty|qr|soli
		// One row per inventory line moved by a transfer or a check-in; "transaction" is the unique id the app gave it,
		// so a transaction sent twice is refused with Exception_3.
		static readonly string[] MovementColumns = { "id", "transaction", "type", "line", "user", "date", "product", "sitefrom", "siteto", "qty", "qr", "soli" };

		// Site lot restrictions (the app's ProductLotRestrictionsEnum)
		const int LotRestrictionOneLotOneProduct = 1;
		const int LotRestrictionOneLotMultipleProducts = 2;
		const int LotRestrictionMultLotsOneProduct = 4;

		// The app's TargetSiteToTransferStatus
		enum TargetSiteStatusType
		{
			Approved = 1,
			ProductNotAllowed = 2,
			OneLotOneProduct = 3,
			OneLotMultipleProducts = 4,
			MultLotsOneProduct = 5,
			Capacity = 6,
			FIFO = 7
		}

		class SiteMove
		{
			public string Line;
			public int SiteFrom;
			public int SiteTo;
			public int Product;
			public double Qty;
			public string Qr;
			public int Soli;
			public string SalesOrder;
			public string Shipment;
		}

		static Table Movements(WarehouseState state)
		{
			var table = state["movements"];
			table.EnsureColumns(MovementColumns);
			return table;
		}

		static bool TransactionDone(WarehouseState state, string uniqueId)
		{
			return !string.IsNullOrEmpty(uniqueId) && Movements(state).Find("transaction", uniqueId) != null;
		}

		// Checks every move against the inventory (moves from the same position add up), then applies them all or none.
		static WarehouseExceptionType ApplyMoves(CommandContext c, string transaction, string type, List<SiteMove> moves)
		{
			var state = c.State;

			if (TransactionDone(state, transaction))
				return WarehouseExceptionType.TransactionStatus;

			foreach (var move in moves)
			{
				if (Site(state, move.SiteFrom) == null || Site(state, move.SiteTo) == null || Product(state, move.Product) == null)
					return WarehouseExceptionType.DetailNotFound;

				if (move.Qty <= 0)
					return WarehouseExceptionType.Error;
			}

			foreach (var group in moves.GroupBy(x => new { x.SiteFrom, x.Product, Qr = x.Qr ?? string.Empty, x.Soli }))
			{
				var row = FindInventory(state, group.Key.SiteFrom, group.Key.Product, group.Key.Qr, group.Key.Soli);

				if (row == null || row.Double("qty") + 0.0001 < group.Sum(x => x.Qty))
					return WarehouseExceptionType.NotEnoughInventory;
			}

			var table = Movements(state);

			foreach (var move in moves)
			{
				var from = FindInventory(state, move.SiteFrom, move.Product, move.Qr, move.Soli);
				string salesOrder = from["salesorder"].Length > 0 ? from["salesorder"] : move.SalesOrder ?? string.Empty;
				string shipment = from["shipment"].Length > 0 ? from["shipment"] : move.Shipment ?? string.Empty;

				AdjustInventory(state, move.SiteFrom, move.Product, move.Qr, move.Soli, -move.Qty);
				AdjustInventory(state, move.SiteTo, move.Product, move.Qr, move.Soli, move.Qty);

				var to = FindInventory(state, move.SiteTo, move.Product, move.Qr, move.Soli);
				if (to["salesorder"].Length == 0 && salesOrder.Length > 0)
					to.Set("salesorder", salesOrder);
				if (to["shipment"].Length == 0 && shipment.Length > 0)
					to.Set("shipment", shipment);

				table.Add("id", table.NextId(), "transaction", transaction, "type", type, "line", move.Line, "user", c.SalesmanId,
					"date", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture), "product", move.Product,
					"sitefrom", move.SiteFrom, "siteto", move.SiteTo, "qty", move.Qty, "qr", move.Qr ?? string.Empty, "soli", move.Soli);

				c.WriteLog(type + ": " + CommandContext.Number(move.Qty) + " of product " + move.Product + " from site " + move.SiteFrom + " to site " + move.SiteTo);
			}

			return WarehouseExceptionType.Done;
		}

		// in: "siteId|productId|qty (base units)|productParameterId=value,..."; out: the status number or Exception_N
		[Command("GetTargetSiteToTransferStatusCommand")]
		public void GetTargetSiteToTransferStatus(CommandContext c)
		{
			var fields = c.ReadFields();
			var site = Site(c.State, CommandContext.Int(CommandContext.Field(fields, 0)));
			var product = Product(c.State, CommandContext.Int(CommandContext.Field(fields, 1)));
			double qty = CommandContext.Double(CommandContext.Field(fields, 2));

			if (site == null || product == null)
			{
				c.WriteError(WarehouseExceptionType.DetailNotFound);
				return;
			}

			var values = new Dictionary<int, string>();
			foreach (string pair in CommandContext.Field(fields, 3).Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
			{
				int equal = pair.IndexOf('=');
				if (equal > 0)
					values[CommandContext.Int(pair.Substring(0, equal))] = pair.Substring(equal + 1);
			}

			c.WriteString(((int)TargetSiteStatus(c.State, site, product, qty, values)).ToString());
		}

		static TargetSiteStatusType TargetSiteStatus(WarehouseState state, Row site, Row product, double qty, Dictionary<int, string> values)
		{
			if (site.Bool("onlyallowedproducts") && !site.IntList("allowedproducts").Contains(product.Id))
				return TargetSiteStatusType.ProductNotAllowed;

			var inSite = state["inventory"].Where(x => x.Int("site") == site.Id && x.Double("qty") > 0);

			if (site["maxqty"].Length > 0 && site.Double("maxqty") >= 0 && inSite.Sum(x => x.Double("qty")) + qty > site.Double("maxqty") + 0.0001)
				return TargetSiteStatusType.Capacity;

			string lot = ParameterValueOf(state, values, p => string.Equals(p["name"], "Lot", StringComparison.OrdinalIgnoreCase));
			bool otherProduct = inSite.Any(x => x.Int("product") != product.Id);
			bool otherLot = inSite.Any(x => x.Int("product") == product.Id && !string.Equals(LotOf(state, x["qr"]), lot, StringComparison.OrdinalIgnoreCase));

			switch (site.Int("lotrestriction"))
			{
				case LotRestrictionOneLotOneProduct:
					if (otherProduct || otherLot)
						return TargetSiteStatusType.OneLotOneProduct;
					break;
				case LotRestrictionOneLotMultipleProducts:
					if (otherLot)
						return TargetSiteStatusType.OneLotMultipleProducts;
					break;
				case LotRestrictionMultLotsOneProduct:
					if (otherProduct)
						return TargetSiteStatusType.MultLotsOneProduct;
					break;
			}

			long expiration = ParseExpiration(ParameterValueOf(state, values, p => string.Equals(p["type"], "date", StringComparison.OrdinalIgnoreCase)));

			if (expiration > 0 && site.Int("type") == 2)
			{
				var bins = state["inventory"].Where(x => x.Int("product") == product.Id && x.Double("qty") > 0 && x.Int("site") != site.Id)
					.Select(x => new { Site = Site(state, x.Int("site")), Expiration = ExpirationTicksOf(state, x["qr"]) })
					.Where(x => x.Site != null && x.Site.Int("type") == 2 && x.Site.Int("warehouse") == site.Int("warehouse") && x.Expiration > 0).ToList();

				// into picking while backstock holds sooner expiring stock, or into backstock while picking holds later expiring stock
				if (site.Bool("usedforpicking") && bins.Any(x => !x.Site.Bool("usedforpicking") && x.Expiration < expiration))
					return TargetSiteStatusType.FIFO;
				if (!site.Bool("usedforpicking") && bins.Any(x => x.Site.Bool("usedforpicking") && x.Expiration > expiration))
					return TargetSiteStatusType.FIFO;
			}

			return TargetSiteStatusType.Approved;
		}

		static string ParameterValueOf(WarehouseState state, Dictionary<int, string> values, Func<Row, bool> parameterMatches)
		{
			foreach (var pair in values)
			{
				var productParameter = state["productparameters"].ById(pair.Key);
				var parameter = productParameter != null ? state["parameters"].ById(productParameter.Int("parameter")) : null;

				if (parameter != null && parameterMatches(parameter))
					return pair.Value ?? string.Empty;
			}

			return string.Empty;
		}

		static long ParseExpiration(string value)
		{
			if (string.IsNullOrWhiteSpace(value))
				return 0;

			DateTime date;
			if (DateTime.TryParseExact(value.Trim(), new[] { "yyyy-MM-dd", "MM/dd/yyyy", "M/d/yyyy" }, CultureInfo.InvariantCulture, DateTimeStyles.None, out date))
				return date.Date.Ticks;

			long ticks;
			if (long.TryParse(value.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out ticks) && ticks > 0)
				return new DateTime(ticks).Date.Ticks;

			return DateTime.TryParse(value, CultureInfo.InvariantCulture, DateTimeStyles.None, out date) ? date.Date.Ticks : 0;
		}

		// in: salesman id, then a file of TransferEx.Serialize() lines (fields separated by char 20):
		// dateTicks^uniqueId^siteFrom^siteTo^product^qty^uom^qtyToTransfer^originalQty^qr^soli^salesOrder^shipment
		// qtyToTransfer is in the line's UoM. out: Exception_0 or Exception_N
		[Command("WarehouseTransferCommand")]
		public void WarehouseTransfer(CommandContext c)
		{
			c.ReadString();
			var lines = c.ReceiveFileLines();

			var moves = new List<SiteMove>();
			string transaction = null;

			foreach (string line in lines)
			{
				var f = line.Split(CommandContext.Separator);
				if (f.Length < 11)
					continue;

				string uniqueId = f[1];
				if (transaction == null)
					transaction = uniqueId;
				if (moves.Any(x => x.Line == uniqueId))
					continue;

				moves.Add(new SiteMove
				{
					Line = uniqueId,
					SiteFrom = CommandContext.Int(f[2]),
					SiteTo = CommandContext.Int(f[3]),
					Product = CommandContext.Int(f[4]),
					Qty = Math.Round(CommandContext.Double(f[7]) * (CommandContext.Int(f[6]) != 0 ? Conversion(c.State, CommandContext.Int(f[6])) : 1), 6),
					Qr = f[9],
					Soli = CommandContext.Int(f[10]),
					SalesOrder = CommandContext.Field(f, 11),
					Shipment = CommandContext.Field(f, 12)
				});
			}

			if (moves.Count == 0)
			{
				c.WriteError(WarehouseExceptionType.Error);
				return;
			}

			c.WriteError(ApplyMoves(c, transaction, "transfer", moves));
		}

		// in: salesman id, then a file of CheckInEx.Serialize(): "CHECKIN^uniqueId^dateTicks^siteTo^salesman" and
		// "DETAIL^uniqueId^siteFrom^siteTo^product^uom^qty^qr^soli^salesOrder^shipment" lines (char 20 separated; a detail
		// repeated with the same unique id counts once; a detail without a site takes the header's). out: Exception_0 or Exception_N
		[Command("WarehouseCheckInCommand")]
		public void WarehouseCheckIn(CommandContext c)
		{
			c.ReadString();
			var lines = c.ReceiveFileLines();

			string transaction = null;
			int headerSite = 0;
			var moves = new List<SiteMove>();

			foreach (string line in lines)
			{
				var f = line.Split(CommandContext.Separator);

				if (f[0] == "CHECKIN" && f.Length >= 4)
				{
					if (transaction == null)
						transaction = f[1];
					if (headerSite == 0)
						headerSite = CommandContext.Int(f[3]);
				}
				else if (f[0] == "DETAIL" && f.Length >= 9)
				{
					if (moves.Any(x => x.Line == f[1]))
						continue;

					int uom = CommandContext.Int(f[5]);

					moves.Add(new SiteMove
					{
						Line = f[1],
						SiteFrom = CommandContext.Int(f[2]),
						SiteTo = CommandContext.Int(f[3]),
						Product = CommandContext.Int(f[4]),
						Qty = Math.Round(CommandContext.Double(f[6]) * (uom != 0 ? Conversion(c.State, uom) : 1), 6),
						Qr = f[7],
						Soli = CommandContext.Int(f[8]),
						SalesOrder = CommandContext.Field(f, 9),
						Shipment = CommandContext.Field(f, 10)
					});
				}
			}

			foreach (var move in moves.Where(x => x.SiteTo == 0))
				move.SiteTo = headerSite;

			if (transaction == null || moves.Count == 0)
			{
				c.WriteError(WarehouseExceptionType.Error);
				return;
			}

			c.WriteError(ApplyMoves(c, transaction, "checkin", moves));
		}
	}
}
