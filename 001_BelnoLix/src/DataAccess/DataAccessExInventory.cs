/*
 * Reads a downloaded inventory file into SiteInventoryEx records, skipping blank lines and rows
 * whose product cannot be found. Each record gets its parameter values from the database. The file
 * is deleted afterwards.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace DrameTia
{
	public partial class DataAccessEx
	{
		static List<SiteInventoryEx> LoadInventoriesFromFile(string inventoryFile)
		{
			List<SiteInventoryEx> list = new List<SiteInventoryEx>();

			try
			{
				using (StreamReader sr = new StreamReader(inventoryFile))
				{
					string line;

					while ((line = sr.ReadLine()) != null)
					{
						if (string.IsNullOrEmpty(line))
							continue;

						string[] fields = line.Split('\u0014');

						SiteInventoryEx inventory = new SiteInventoryEx()
						{
							Id = Convert.ToInt32(fields[0]),
							Siteid = Convert.ToInt32(fields[1]),
							ProductId = Convert.ToInt32(fields[2]),
							Qty = Convert.ToDouble(fields[3], CultureInfo.InvariantCulture),
							QRUniqueId = fields[4],
							ExtraFields = fields[5]
						};

						if (fields.Length > 6)
							inventory.Soli = Convert.ToInt32(fields[6]);

						if (fields.Length > 7)
							inventory.SalesOrder = fields[7];

						if (fields.Length > 8)
							inventory.ShipmentNumber = fields[8];

						if (fields.Length > 9)
							inventory.PalletId = Convert.ToInt32(fields[9]);

						if (fields.Length > 10)
							inventory.PalletNumber = fields[10];

						// The database is checked first, and GetProduct is called only when the
						// product is not there.
						if (DatabaseEx.GetProduct(inventory.ProductId) == null && GetProduct(inventory.ProductId) == null)
							continue;

						inventory.ParameterValues = DatabaseEx.GetParameterValue(inventory.QRUniqueId);

						list.Add(inventory);
					}
				}
			}
			catch (Exception ex)
			{
				// Any error stops the reading; rows read before it are still returned.
				Logger.CreateLog(ex);
			}

			// The file is deleted even after a parse error.
			File.Delete(inventoryFile);

			return list;
		}
	}
}
