using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;

namespace DrameTia
{
	public class RouteReturnEx : Java.Lang.Object
	{
		public int SiteId { get; set; }

		SiteEx site;
		/// <summary>
		/// Looks up the site by SiteId on first access and caches it, so changing SiteId afterwards
		/// does not change the Site returned.
		/// </summary>
		public SiteEx Site { get { if (site == null) site = SiteEx.Find(SiteId); return site; } }

		public DateTime DateCreated { get; set; }
		public string UniqueId { get; set; }

		public string ExtraFields { get; set; }

		/// <summary>
		/// Each new instance gets a fresh GUID. LoadRouteReturn replaces it with the stored one.
		/// </summary>
		public RouteReturnEx()
			: base()
		{
			Details = new List<RouteReturnLine>();
			UniqueId = Guid.NewGuid().ToString();
			ExtraFields = "";
		}

		public List<RouteReturnLine> Details { get; set; }

		public static RouteReturnEx CurrentRouteReturn { get; set; }

		/// <summary>
		/// Shared by all instances. It is built lazily under Config.DataPath, so it only becomes
		/// valid after Save or LoadRouteReturn has run.
		/// </summary>
		static string fileName;
		static void EnsureFileNameCreated()
		{
			if (string.IsNullOrEmpty(fileName))
				fileName = System.IO.Path.Combine(Config.DataPath, "currentRouteReturn");
		}

		/// <summary>
		/// Replaces the file with a header line followed by one line per detail, flattening every
		/// RouteReturnLine. A line that has no details leaves nothing in the file.
		/// </summary>
		public void Save()
		{
			EnsureFileNameCreated();

			if (File.Exists(fileName))
				File.Delete(fileName);

			using (var stream = new StreamWriter(fileName))
			{
				stream.WriteLine(Serialize());

				foreach (var line in Details)
				{
					foreach (var item in line.Details)
					{
						stream.WriteLine(item.Serialize());
					}
				}
			}
		}

		public string Serialize()
		{
			// Field order is ticks, SiteId, UniqueId, ExtraFields, matching parts[0] to parts[3]
			// in LoadRouteReturn.
			return string.Format("{1}{0}{2}{0}{3}{0}{4}", DataAccessEx.DataLineSplitter, DateCreated.Ticks, SiteId, UniqueId, ExtraFields);
		}

		/// <summary>
		/// Any failure, including a missing file, is only logged. CurrentRouteReturn is assigned
		/// before the detail lines are read, so a bad detail line leaves a partly filled route
		/// return in place.
		/// </summary>
		public static void LoadRouteReturn()
		{
			EnsureFileNameCreated();

			try
			{
				using (var stream = new StreamReader(fileName))
				{
					string line = stream.ReadLine();
					var parts = line.Split(DataAccessEx.DataLineSplitter);
					RouteReturnEx current = new RouteReturnEx();
					current.DateCreated = new DateTime(Convert.ToInt64(parts[0]));
					current.SiteId = Convert.ToInt32(parts[1]);
					current.UniqueId = parts[2];
					if (parts.Length > 3)
						current.ExtraFields = parts[3];

					CurrentRouteReturn = current;

					while ((line = stream.ReadLine()) != null)
					{
						parts = line.Split(DataAccessEx.DataLineSplitter);

						// parts[5] holds the Visited flag, which is skipped here. The fields from
						// index 9 onward are optional, so shorter lines still load.
						var detail = new RouteReturnDetailEx
						{
							UniqueId = parts[0],
							Product = ProductEx.Find(Convert.ToInt32(parts[1])),
							Qty = Convert.ToDouble(parts[2]),
							Lot = parts[3],
							LotExpiration = new DateTime(Convert.ToInt64(parts[4])),
							UoM = UnitOfMeasure.Find(Convert.ToInt32(parts[6])),
							SiteId = Convert.ToInt32(parts[7]),
							Weight = Convert.ToDouble(parts[8])
						};
						if(parts.Length > 9)
							detail.MfgLot = parts[9];	
						if(parts.Length > 10)
							detail.MfgDate = new DateTime(Convert.ToInt64(parts[10]));
						if(parts.Length > 11)
							detail.LabelPrinted = Convert.ToInt32(parts[11]) > 0;	
						if(parts.Length > 12)
							detail.InUnits = Convert.ToInt32(parts[12]) > 0;	

						// Details are grouped by product id. The first detail for a product
						// creates its RouteReturnLine.
						var rdd = current.Details.FirstOrDefault(x => x.Product.Id == detail.Product.Id);

						if (rdd == null)
						{
							rdd = new RouteReturnLine { Product = detail.Product };
							current.Details.Add(rdd);
						}

						// The line is marked visited even when Qty is zero or negative. Such a
						// product therefore appears with no details, for example a stored Qty of 0
						// gives a visited line whose QtyToTransfer is 0.
						rdd.Visited = true;

						if (detail.Qty > 0)
							rdd.Details.Add(detail);
					}
				}
			}
			catch (Exception ex)
			{
				Logger.CreateLog(ex);
			}
		}

		public void Delete()
		{
			if (File.Exists(fileName))
				File.Delete(fileName);

			CurrentRouteReturn = null;
		}

		public static void ClearMemory()
		{
			if (CurrentRouteReturn == null)
				return;

			// Clears the details and disposes the Java peer, but the static property still points
			// at the disposed object.
			CurrentRouteReturn.Details.Clear();
			CurrentRouteReturn.Dispose();
		}
	}

	public class RouteReturnDetailEx : Java.Lang.Object
	{
		public string UniqueId { get; set; }
		public ProductEx Product { get; set; }
		public double Qty { get; set; }
		public double Weight { get; set; }
		string lot = "";
		public string Lot
		{
			get
			{
				return lot;
			}

			set
			{
				// Every assigned lot, including one read back from the file, is stored in lower
				// case.
				lot = value.ToLowerInvariant();
			}
		}
		public DateTime LotExpiration { get; set; }
		/// <summary>
		/// Always true, so Serialize always writes "1" at index 5.
		/// </summary>
		public bool Visited { get { return true; } }
		public UnitOfMeasure UoM { get; set; }

		public int SiteId { get; set; }
		SiteEx site;
		public SiteEx Site { get { if (site == null) site = SiteEx.Find(SiteId); return site; } }

		public string MfgLot { get; set; }
		public DateTime MfgDate { get; set; }

		public bool LabelPrinted { get; set; }
		public bool InUnits { get; set; }

		public RouteReturnDetailEx()
			: base()
		{
			UniqueId = Guid.NewGuid().ToString();
			Lot = "";
			MfgLot = "";
		}

		public string Serialize()
		{
			// Writes 13 fields in index order 0 to 12. A missing UoM is written as 0.
			return string.Format("{1}{0}{2}{0}{3}{0}{4}{0}{5}{0}{6}{0}{7}{0}{8}{0}{9}{0}{10}{0}{11}{0}{12}{0}{13}", DataAccessEx.DataLineSplitter,
				UniqueId,
				Product.Id,
				Qty,
				Lot,
				LotExpiration.Ticks,
				Visited ? "1" : "0",
				UoM != null ? UoM.Id : 0,
				SiteId,
				Weight,
				MfgLot,
				MfgDate.Ticks,
				LabelPrinted ? "1" : "0",
				InUnits ? "1" : "0"
				);
		}
	}

	public class RouteReturnLine : Java.Lang.Object
	{
		public RouteReturnLine()
			: base()
		{
			Details = new List<RouteReturnDetailEx>();
		}

		public double Qty { get; set; }
		public ProductEx Product { get; set; }
		public List<RouteReturnDetailEx> Details { get; set; }

		/// <summary>
		/// Sums the quantities of the details. For example, details of 2 and 3.5 give 5.5. This
		/// value is independent of the Qty property.
		/// </summary>
		public double QtyToTransfer { get { return Details.Sum(x => x.Qty); } }

		public bool Visited { get; set; }
	}
}
