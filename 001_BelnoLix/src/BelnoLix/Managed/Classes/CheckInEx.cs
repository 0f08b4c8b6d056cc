/*
 * Keeps an in-progress check-in and saves it to a single file under Config.DataPath. The file
 * holds lines of fields separated by char 20: one CHECKIN header line, then one DETAIL line per
 * detail. Save overwrites the file; LoadCurrentCheckIn rebuilds the object from it, and Delete
 * removes it. Loaded details resolve their sites, product and unit through Find lookups, and a
 * detail whose product is not found is dropped.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace DrameTia
{
	public class CheckInEx : Java.Lang.Object
	{
		static string FileName
		{
			get { return Path.Combine(Config.DataPath, "currentCheckIn"); }
		}

		public string UniqueId { get; set; }
		public DateTime DateCreated { get; set; }
		public SiteEx SiteTo { get; set; }
		public List<CheckInExDetail> Details { get; set; }

		public CheckInEx()
		{
			UniqueId = Guid.NewGuid().ToString();
			DateCreated = DateTime.Now;
			Details = new List<CheckInExDetail>();
		}

		/// <summary>
		/// Details already in the list get the same site; details added later keep whatever SiteTo
		/// they are given.
		/// </summary>
		public void SetSiteTo(SiteEx site)
		{
			SiteTo = site;

			foreach (var detail in Details)
				detail.SiteTo = site;
		}

		public string Serialize()
		{
			var lines = new List<string>();
			// Header fields are UniqueId, DateCreated ticks, site id (0 when none) and
			// Config.SalesmanId; the salesman field is not read back on load.
			lines.Add(string.Format("CHECKIN{0}{1}{0}{2}{0}{3}{0}{4}", (char)20, UniqueId, DateCreated.Ticks, SiteTo != null ? SiteTo.Id : 0, Config.SalesmanId));
			lines.AddRange(Details.Select(x => x.Serialize()));

			return string.Join(Environment.NewLine, lines);
		}

		public void Save()
		{
			File.WriteAllText(FileName, Serialize() + Environment.NewLine);
		}

		public static CheckInEx LoadCurrentCheckIn()
		{
			// Returns null when nothing has been saved.
			if (!File.Exists(FileName))
				return null;

			try
			{
				CheckInEx checkIn = null;

				foreach (var line in File.ReadAllLines(FileName))
				{
					var fields = line.Split((char)20);

					// A later CHECKIN line replaces the object built so far, dropping its details.
					// DETAIL lines that appear before any header are skipped.
					if (fields[0] == "CHECKIN")
					{
						checkIn = new CheckInEx();
						checkIn.UniqueId = fields[1];
						checkIn.DateCreated = new DateTime(Convert.ToInt64(fields[2]));
						checkIn.SiteTo = SiteEx.Find(Convert.ToInt32(fields[3]));
					}
					else if (fields[0] == "DETAIL" && checkIn != null)
					{
						var detail = CheckInExDetail.Deserialize(fields);
						if (detail != null)
							checkIn.Details.Add(detail);
					}
				}

				return checkIn;
			}
			catch (Exception ex)
			{
				// Any parse error is logged and yields null, and the file is left in place.
				Logger.CreateLog(ex);
				return null;
			}
		}

		public static void Delete()
		{
			if (File.Exists(FileName))
				File.Delete(FileName);
		}
	}

	public class CheckInExDetail : Java.Lang.Object
	{
		public string UniqueId { get; set; }
		public SiteEx SiteFrom { get; set; }
		public SiteEx SiteTo { get; set; }
		public ProductEx Product { get; set; }
		public double QtyToTransfer { get; set; }
		public UnitOfMeasure UoM { get; set; }
		public string QrUniqueId { get; set; }
		public List<ParameterValue> ParameterValues { get; set; }
		public int Soli { get; set; }
		public string SalesOrder { get; set; }
		public string ShipmentNumber { get; set; }

		public CheckInExDetail()
		{
			UniqueId = Guid.NewGuid().ToString();
			QrUniqueId = "";
			SalesOrder = "";
			ShipmentNumber = "";
			ParameterValues = new List<ParameterValue>();
		}

		public string Serialize()
		{
			// The field order must match the indexes in Deserialize. Quantity uses the invariant
			// culture, so 1.5 is written as "1.5" on every device locale.
			return string.Format("DETAIL{0}{1}{0}{2}{0}{3}{0}{4}{0}{5}{0}{6}{0}{7}{0}{8}{0}{9}{0}{10}",
				(char)20, UniqueId, SiteFrom != null ? SiteFrom.Id : 0, SiteTo != null ? SiteTo.Id : 0, Product != null ? Product.Id : 0,
				UoM != null ? UoM.Id : 0, QtyToTransfer.ToString(System.Globalization.CultureInfo.InvariantCulture), QrUniqueId, Soli, SalesOrder, ShipmentNumber);
		}

		internal static CheckInExDetail Deserialize(string[] fields)
		{
			// A product id that is not found returns null, and the caller skips that line.
			var product = ProductEx.Find(Convert.ToInt32(fields[4]));
			if (product == null)
				return null;

			var detail = new CheckInExDetail();
			detail.UniqueId = fields[1];
			detail.SiteFrom = SiteEx.Find(Convert.ToInt32(fields[2]));
			detail.SiteTo = SiteEx.Find(Convert.ToInt32(fields[3]));
			detail.Product = product;
			detail.UoM = UnitOfMeasure.Find(Convert.ToInt32(fields[5]));
			detail.QtyToTransfer = Convert.ToDouble(fields[6], System.Globalization.CultureInfo.InvariantCulture);
			detail.QrUniqueId = fields[7];
			detail.Soli = Convert.ToInt32(fields[8]);
			detail.SalesOrder = fields[9];
			detail.ShipmentNumber = fields[10];
			// Parameter values are not part of the line; they are reloaded from the database by
			// QrUniqueId.
			detail.ParameterValues = DatabaseEx.GetParameterValue(detail.QrUniqueId);

			return detail;
		}

		public string ParameterValueToString()
		{
			var lines = ParameterValues.Select(x => x.ToString()).ToList();

			// The order and shipment lines are added only for Allocated products that have a sales
			// order. The shipment line also needs a shipment number, and its label depends on
			// BrarenoCustomization.
			if (Product != null && Product.ItemType == ProductType.Allocated && !string.IsNullOrEmpty(SalesOrder))
			{
				lines.Add("Order #: " + SalesOrder);

				if (!string.IsNullOrEmpty(ShipmentNumber))
					lines.Add((Config.BrarenoCustomization ? "Job #: " : "Shipment #: ") + ShipmentNumber);
			}

			return string.Join("\n", lines);
		}
	}
}
