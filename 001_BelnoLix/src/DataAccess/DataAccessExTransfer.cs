/*
 * Wraps the warehouse transfer, check-in and inventory commands. Transfers and check-ins upload a
 * prepared file through SendCommand. Inventory comes down as a file parsed by
 * LoadInventoriesFromFile, and CheckInventory drives its own connection because the server answers
 * a total count before the file.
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
		public static TargetSiteToTransferStatus GetTargetSiteToTransferStatus(SiteEx site, ProductEx product, double qty, List<ParameterValue> parameterValues)
		{
			// Parameter values become id=value pairs joined by commas, e.g. 7=red,9=large, and a
			// null list sends an empty last field.
			string parameters = parameterValues == null ? string.Empty : string.Join(",", parameterValues.Select(x => x.ProductParameterId + "=" + x.Value));

			// The invariant culture makes 2.5 go out as "2.5" whatever the device locale.
			string result = SendCommand("GetTargetSiteToTransferStatusCommand", site.Id + "|" + product.Id + "|" + qty.ToString(CultureInfo.InvariantCulture) + "|" + parameters, null);

			return (TargetSiteToTransferStatus)Convert.ToInt32(result);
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
			return LoadInventoriesFromFile(ReceiveCommandFile("WarehouseGetInventoryForSiteCommand", string.Join(",", sites.Select(x => x.Id)), answersResult: false));
		}

		public static List<SiteInventoryEx> CheckInventory(ref int count, int qtyToShow, int index, string searchCriteria, string searchBy)
		{
			using (NetAccess nc = new NetAccess())
			{
				StartCommand(nc, "WarehouseCheckInventoryCommand", Config.SalesmanId.ToString() + "|" + qtyToShow.ToString() + "|" + index.ToString() + "|" + searchCriteria + "|" + searchBy);

				// The first answer is the total match count used for paging, read before the
				// page's file.
				count = Convert.ToInt32(nc.ReadStringFromNetwork());

				string tempFile = Path.GetTempFileName();
				nc.ReceiveFile(tempFile);

				nc.CloseConnection();

				return LoadInventoriesFromFile(tempFile);
			}
		}
	}
}
