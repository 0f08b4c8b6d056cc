/*
 * Models cycle-count work. The static List shares tasks and LastUpdated records when it was last
 * changed. Each task names a product, the site ids to count and the counted lines.
 * CycleCountToFinalize and its lines describe per-location results for finalizing.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace DrameTia
{
	public class CycleCountTask : Java.Lang.Object
	{
		/// <summary>
		/// One shared list for the whole process, with no locking.
		/// </summary>
		public static List<CycleCountTask> List { get; } = new List<CycleCountTask>();

		public static DateTime LastUpdated { get; set; }

		public int TaskId { get; set; }
		public string RefNumber { get; set; }
		public string Extrafields { get; set; }
		public int TaskDetailId { get; set; }
		public ProductEx Product { get; set; }
		public string ParametersSt { get; set; }
		public Dictionary<string, string> Parameters { get; set; }
		public List<int> SitesToCount { get; set; }
		public List<CountedLine> Details { get; set; }

		public CycleCountTask()
		{
			RefNumber = "";
			Extrafields = "";
			ParametersSt = "";
			Parameters = new Dictionary<string, string>();
			SitesToCount = new List<int>();
			Details = new List<CountedLine>();
		}

		public bool ReadyToFinalize
		{
			get
			{
				// A task with no counted lines is never ready, even when it has no sites to count.
				if (Details.Count == 0)
					return false;

				// Every listed site needs at least one counted line at that site, and lines with
				// no Site are ignored. For example, sites {3, 5} with lines only at site 3 give
				// false.
				return SitesToCount.All(siteId => Details.Any(x => x.Site != null && x.Site.Id == siteId));
			}
		}
	}

	public class CountedLine : Java.Lang.Object
	{
		public string UniqueId { get; set; }
		public int TaskDetailId { get; set; }
		public ProductEx Product { get; set; }
		public SiteEx Site { get; set; }
		public double ExpectedQty { get; set; }
		public double CountedQty { get; set; }
		public UnitOfMeasure UoM { get; set; }
		public string QrUniqueId { get; set; }
		public DateTime CountedDate { get; set; }
		public string Extrafields { get; set; }
		public int Soli { get; set; }
		public string SalesOrder { get; set; }
		public List<ParameterValue> Parameters { get; set; }
		public int CountedTimes { get; set; }
		public bool Finalized { get; set; }

		public CountedLine()
		{
			// The "N" format gives 32 hex digits with no hyphens.
			UniqueId = Guid.NewGuid().ToString("N");
			QrUniqueId = "";
			Extrafields = "";
			SalesOrder = "";
			Parameters = new List<ParameterValue>();
		}

		public string ParameterValueToString()
		{
			var lines = Parameters.Select(x => x.ToString()).ToList();

			// The order line is added only for Allocated products that have a sales order.
			if (Product != null && Product.ItemType == ProductType.Allocated && !string.IsNullOrEmpty(SalesOrder))
				lines.Add("Order #: " + SalesOrder);

			return string.Join("\n", lines);
		}
	}

	public class CycleCountToFinalize : Java.Lang.Object
	{
		public int TaskId { get; set; }
		public string RefNumber { get; set; }
		public int DetailId { get; set; }
		public ProductEx Product { get; set; }
		public string ParametersSt { get; set; }
		public List<CycleCountToFinalizeLine> Lines { get; set; }

		public CycleCountToFinalize()
		{
			RefNumber = "";
			ParametersSt = "";
			Lines = new List<CycleCountToFinalizeLine>();
		}
	}

	public class CycleCountToFinalizeLine : Java.Lang.Object
	{
		public SiteEx Location { get; set; }
		public double Counted { get; set; }
		public bool Recount { get; set; }
	}
}
