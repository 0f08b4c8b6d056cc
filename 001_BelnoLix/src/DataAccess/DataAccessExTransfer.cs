using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace DrameTia
{
	public partial class DataAccessEx
	{
		public static TargetSiteToTransferStatus GetTargetSiteToTransferStatus(SiteEx site, ProductEx product, double qty, List<ParameterValue> parameterValues)
		{
			string parameters = parameterValues == null ? string.Empty : string.Join(",", parameterValues.Select(x => x.ProductParameterId + "=" + x.Value));

			using (NetAccess nc = new NetAccess())
			{
				nc.OpenConnection();
				nc.WriteStringToNetwork("HELO");
				nc.WriteStringToNetwork(Config.GetAuthString());
				nc.WriteStringToNetwork("GetTargetSiteToTransferStatusCommand");
				nc.WriteStringToNetwork(site.Id + "|" + product.Id + "|" + qty.ToString(CultureInfo.InvariantCulture) + "|" + parameters);

				string result = nc.ReadStringFromNetwork();
				nc.CloseConnection();

				ManageException(result);

				return (TargetSiteToTransferStatus)Convert.ToInt32(result);
			}
		}

		public static void SendTransfer(string transferFile)
		{
			SendCommand("WarehouseTransferCommand", Config.SalesmanId.ToString(), transferFile);
		}

		public static void SendCheckIn(string checkInFile)
		{
			SendCommand("WarehouseCheckInCommand", Config.SalesmanId.ToString(), checkInFile);
		}

		public static List<SiteInventoryEx> GetInventoryForSites(List<SiteEx> sites)
		{
			using (NetAccess nc = new NetAccess())
			{
				nc.OpenConnection();
				nc.WriteStringToNetwork("HELO");
				nc.WriteStringToNetwork(Config.GetAuthString());
				nc.WriteStringToNetwork("WarehouseGetInventoryForSiteCommand");
				nc.WriteStringToNetwork(string.Join(",", sites.Select(x => x.Id)));

				string tempFile = Path.GetTempFileName();
				nc.ReceiveFile(tempFile);

				nc.CloseConnection();

				return LoadInventoriesFromFile(tempFile);
			}
		}

		public static List<SiteInventoryEx> CheckInventory(ref int count, int qtyToShow, int index, string searchCriteria, string searchBy)
		{
			using (NetAccess nc = new NetAccess())
			{
				nc.OpenConnection();
				nc.WriteStringToNetwork("HELO");
				nc.WriteStringToNetwork(Config.GetAuthString());
				nc.WriteStringToNetwork("WarehouseCheckInventoryCommand");
				nc.WriteStringToNetwork(Config.SalesmanId.ToString() + "|" + qtyToShow.ToString() + "|" + index.ToString() + "|" + searchCriteria + "|" + searchBy);

				count = Convert.ToInt32(nc.ReadStringFromNetwork());

				string tempFile = Path.GetTempFileName();
				nc.ReceiveFile(tempFile);

				nc.CloseConnection();

				return LoadInventoriesFromFile(tempFile);
			}
		}
	}
}
