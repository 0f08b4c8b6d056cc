// Stand-in of the communicator's sign-in and start-up downloads: user, settings, warehouses, company and the master data.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Communicator
{
	public partial class CommandHandlers
	{
		static readonly Dictionary<string, string> ModuleKeys = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
		{
			{ "checkin", "W_CheckInKey" },
			{ "checkinventory", "W_CheckInventoryKey" },
			{ "cyclecount", "W_CycleCountKey" },
			{ "itemreceipt", "W_ItemReceiptKey" },
			{ "packorder", "W_PackOrderKey" },
			{ "picking", "W_PickingKey" },
			{ "printlabel", "W_PrintLabelKey" },
			{ "returns", "W_ReturnsKey" },
			{ "shipping", "W_ShippingKey" },
			{ "transfer", "W_TransferKey" },
		};

		[Command("GetCommunicatorVersionCommand")]
		public void GetCommunicatorVersion(CommandContext c)
		{
			c.WriteString(CommunicatorServer.Version);
		}

		// in: "username|password"; out: "id|name|email" or usernotfound / userpassword / userinactive / userrole / userpasswordreset
		[Command("GetUserPropertiesCommand")]
		public void GetUserProperties(CommandContext c)
		{
			string data = c.ReadString();
			int split = data.IndexOf('|');
			string username = split < 0 ? data : data.Substring(0, split);
			string password = split < 0 ? string.Empty : data.Substring(split + 1);

			var user = c.State["users"].Find("username", username.Trim());

			if (user == null)
				c.WriteString("usernotfound");
			else if (user["password"] != password)
				c.WriteString("userpassword");
			else if (!user.Bool("active"))
				c.WriteString("userinactive");
			else if (!user.Bool("warehouserole"))
				c.WriteString("userrole");
			else if (user.Bool("resetpassword"))
				c.WriteString("userpasswordreset");
			else
				c.WriteString(CommandContext.Join(user.Id, user["name"], user["email"]));
		}

		// in: salesman id; out: "key=value|key=value..." as Config.SetConfigSettings reads it
		[Command("GetUserPermissionsCommand")]
		public void GetUserPermissions(CommandContext c)
		{
			int userId = CommandContext.Int(c.ReadString());
			var user = UserById(c.State, userId);

			if (user == null)
			{
				c.WriteError(WarehouseExceptionType.Error);
				return;
			}

			var settings = new List<string>();

			foreach (var row in c.State["settings"].Rows)
				settings.Add(row["key"] + "=" + row["value"]);
			settings.Add("W_SystemWorkFlowKey=" + WorkFlowOf(c.State, WarehouseOf(c.State, userId)));

			var permissions = user.List("permissions");
			bool all = permissions.Any(x => string.Equals(x, "all", StringComparison.OrdinalIgnoreCase));

			foreach (var module in ModuleKeys)
				settings.Add(module.Value + "=" + (all || permissions.Contains(module.Key, StringComparer.OrdinalIgnoreCase) ? "1" : "0"));

			c.WriteString(string.Join("|", settings));
		}

		// in: salesman id; file: id^name^current(1/0) for each warehouse assigned to the user
		[Command("GetWarehousesAssignedToUserCommand")]
		public void GetWarehousesAssignedToUser(CommandContext c)
		{
			int userId = CommandContext.Int(c.ReadString());
			var user = UserById(c.State, userId);
			int current = WarehouseOf(c.State, userId);

			var lines = new List<string>();

			if (user != null)
			{
				foreach (int id in user.IntList("warehouses"))
				{
					var warehouse = c.State["warehouses"].ById(id);
					if (warehouse != null)
						lines.Add(CommandContext.Join20(warehouse.Id, warehouse["name"], warehouse.Id == current ? 1 : 0));
				}
			}

			c.SendLines(lines);
		}

		// in: "salesmanId|warehouseId"; no answer
		[Command("ChangeUserWarehouseCommand")]
		public void ChangeUserWarehouse(CommandContext c)
		{
			var fields = c.ReadFields();
			var user = UserById(c.State, CommandContext.Int(CommandContext.Field(fields, 0)));
			int warehouseId = CommandContext.Int(CommandContext.Field(fields, 1));

			if (user != null && user.IntList("warehouses").Contains(warehouseId))
			{
				user.Set("currentwarehouse", warehouseId);
				c.WriteLog("User " + user["username"] + " now works in warehouse " + warehouseId);
			}
			else
				c.WriteLog("Warehouse " + warehouseId + " is not assigned to the user");
		}

		// out: "name|address1|address2|phone|email|fax"
		[Command("GetCompanyInfoCommand")]
		public void GetCompanyInfo(CommandContext c)
		{
			var company = c.State["company"].Rows.FirstOrDefault();

			if (company == null)
			{
				c.WriteError(WarehouseExceptionType.Error);
				return;
			}

			c.WriteString(CommandContext.Join(company["name"], company["address1"], company["address2"], company["phone"], company["email"], company["fax"]));
		}

		// in: salesman id, then a file with the device's description; out: Exception_0
		[Command("SalesmanDeviceInfoCommand")]
		public void SalesmanDeviceInfo(CommandContext c)
		{
			int userId = CommandContext.Int(c.ReadString());
			string info = c.ReceiveFileText();

			var devices = c.State["devices"];
			devices.EnsureColumns("user", "device", "updated", "info");

			var row = devices.Rows.FirstOrDefault(x => x.Int("user") == userId && x["device"] == c.DeviceId);
			if (row == null)
				row = devices.Add("user", userId, "device", c.DeviceId);

			row.Set("updated", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
			row.Set("info", info.Replace("\r", " ").Replace("\n", " ").Replace("|", "/"));

			c.WriteDone();
		}

		// in: "salesmanId|lastUpdateTicks"; out: count, file: id|name|description|parent
		[Command("WarehouseProductCategoriesCommand")]
		public void WarehouseProductCategories(CommandContext c)
		{
			c.ReadString();

			var lines = c.State["categories"].Rows.Select(x => CommandContext.Join(x.Id, x["name"], x["description"], x.Int("parent"))).ToList();

			c.WriteString(lines.Count.ToString());
			c.SendLines(lines);
		}

		// file: id^name^conversion^family^base(1/0)^default(1/0)^originalId^defaultPurchase^active
		[Command("UoMsCommand")]
		public void UoMs(CommandContext c)
		{
			var lines = c.State["uoms"].Rows.Select(x => CommandContext.Join20(x.Id, x["name"], x.Double("conversion"), x["family"],
				x.Bool("base") ? 1 : 0, x.Bool("default") ? 1 : 0, x.Id, CommandContext.Bool(x.Bool("defaultpurchase")),
				CommandContext.Bool(x["active"].Length == 0 || x.Bool("active"))));

			c.SendLines(lines);
		}

		// in: salesman id; file: id|name|type|-|mandatory|-|extrafields|fifo|-|visible|scan
		[Command("GetParametersCommand")]
		public void GetParameters(CommandContext c)
		{
			c.ReadString();

			var lines = c.State["parameters"].Rows.Select(x => CommandContext.Join(x.Id, x["name"], x["type"], string.Empty,
				x.Bool("mandatory") ? 1 : 0, string.Empty, x["extrafields"], x.Bool("fifo") ? 1 : 0, string.Empty,
				x["visible"].Length == 0 || x.Bool("visible") ? 1 : 0, x.Bool("scan") ? 1 : 0));

			c.SendLines(lines);
		}

		// in: "lastUpdateTicks|salesmanId"; out: count, file: product lines
		[Command("WarehouseProductsCommand")]
		public void WarehouseProducts(CommandContext c)
		{
			c.ReadString();

			var lines = c.State["products"].Rows.Select(ProductLine).ToList();

			c.WriteString(lines.Count.ToString());
			c.SendLines(lines);
		}

		// out: ticks of the last change of the product images
		[Command("LastDateImageFileUpdatedCommand")]
		public void LastDateImageFileUpdated(CommandContext c)
		{
			c.WriteString(c.State.LoadedOn.Ticks.ToString());
		}

		// file: productId|image file, for each product that has an image (beside the data file, by its full path: the device runs on this machine)
		[Command("ProductImages")]
		public void ProductImages(CommandContext c)
		{
			var lines = c.State["products"].Rows.Where(x => x["image"].Length > 0).Select(x => CommandContext.Join(x.Id, Path.Combine(Path.GetDirectoryName(c.State.DataFile), x["image"])));

			c.SendLines(lines);
		}

		// in: "lastUpdateTicks|salesmanId"; out: count, file: id|product|parameter|default
		[Command("GetProductParametersCommand")]
		public void GetProductParameters(CommandContext c)
		{
			c.ReadString();

			var lines = c.State["productparameters"].Rows.Select(ProductParameterLine).ToList();

			c.WriteString(lines.Count.ToString());
			c.SendLines(lines);
		}

		// in: salesman id; file: site lines of the user's current warehouse
		[Command("WarehouseSitesCommand")]
		public void WarehouseSites(CommandContext c)
		{
			int userId = CommandContext.Int(c.ReadString());
			int warehouseId = WarehouseOf(c, userId);

			c.SendLines(SitesOfWarehouse(c.State, warehouseId).Select(SiteLine));
		}

		// in: last update ticks; file: id|uniqueId|productParameterId|value|extrafields
		[Command("GetQRCommand")]
		public void GetQR(CommandContext c)
		{
			c.ReadString();

			var lines = c.State["qrvalues"].Rows.Select(x => CommandContext.Join(x.Id, x["uniqueid"], x.Int("productparameter"), x["value"], x["extrafields"]));

			c.SendLines(lines);
		}

		// file: "ZebraLabelTemplate", template lines, "EndTable", "ZebraLabel", label lines, "EndTable"
		[Command("SendZebraLabelsFormatsCommand")]
		public void SendZebraLabelsFormats(CommandContext c)
		{
			var lines = new List<string>();

			lines.Add("ZebraLabelTemplate");
			foreach (var template in c.State["labeltemplates"].Rows)
				lines.Add(CommandContext.Join20(template.Id, template["name"], template.Int("width"), template.Int("height"), CommandContext.Bool(template.Bool("default"))));
			lines.Add("EndTable");

			lines.Add("ZebraLabel");
			foreach (var label in c.State["labelformats"].Rows)
				lines.Add(CommandContext.Join20(label.Id, label.Int("template"), label.Int("type"), label["zpl"]));
			lines.Add("EndTable");

			c.SendLines(lines);
		}

		// file: id|description|availableIn|-|-|-|usage
		[Command("WarehouseReasonsCommand")]
		public void WarehouseReasons(CommandContext c)
		{
			var lines = c.State["reasons"].Rows.Select(x => CommandContext.Join(x.Id, x["description"], x.Int("availablein"), string.Empty, string.Empty, string.Empty, x.Int("usage")));

			c.SendLines(lines);
		}

		// in: salesman id; file: id^name^sku^extrafields^site^currentLocation for the totes of the user's warehouse
		[Command("WarehouseGetTotesCommand")]
		public void WarehouseGetTotes(CommandContext c)
		{
			int warehouseId = WarehouseOf(c, CommandContext.Int(c.ReadString()));

			var lines = c.State["totes"].Where("warehouse", warehouseId).Select(x => CommandContext.Join20(x.Id, x["name"], x["sku"], x["extrafields"], x.Int("site"), x.Int("currentlocation")));

			c.SendLines(lines);
		}

		// in: salesman id; file: id^name
		[Command("WarehouseGetShipViasCommand")]
		public void WarehouseGetShipVias(CommandContext c)
		{
			c.ReadString();

			c.SendLines(c.State["shipvias"].Rows.Select(x => CommandContext.Join20(x.Id, x["name"])));
		}

		// in: last update ticks; out: count, file: id|name|contact|phone|active(1/0)
		[Command("WarehouseVendorsCommand")]
		public void WarehouseVendors(CommandContext c)
		{
			c.ReadString();

			var lines = c.State["vendors"].Rows.Select(x => CommandContext.Join(x.Id, x["name"], x["contact"], x["phone"], x["active"].Length == 0 || x.Bool("active") ? 1 : 0)).ToList();

			c.WriteString(lines.Count.ToString());
			c.SendLines(lines);
		}
	}
}
