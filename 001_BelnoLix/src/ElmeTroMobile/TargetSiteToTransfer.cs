/*
 * Pairs a destination site for a transfer with the inventory records at it, plus Checked and
 * Status for the selection state. ProductOH totals one product's quantity over those records and
 * converts it to the given unit.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace DrameTia
{
	public class TargetSiteToTransfer : Java.Lang.Object
	{
		public int SiteId { get; set; }
		public List<SiteInventoryEx> Inventories { get; set; } = new List<SiteInventoryEx>();
		SiteEx site;
		public SiteEx Site { get { if (site == null) site = SiteEx.Find(SiteId); return site; } }

		public TargetSiteToTransfer(SiteEx site, List<SiteInventoryEx> inventories)
		{
			SiteId = site.Id;
			this.site = site;
			// Keeps the caller's list itself, not a copy.
			Inventories = inventories;
		}

		public TargetSiteToTransfer(SiteEx site)
		{
			SiteId = site.Id;
			this.site = site;
			Inventories = new List<SiteInventoryEx>();
		}

		public bool Checked { get; set; }
		public TargetSiteToTransferStatus Status { get; set; }

		public double ProductOH(int productId, UnitOfMeasure uom)
		{
			// Example: records of 12 and 6 with a conversion of 6 give 18 / 6 = 3, rounded to
			// Config.Round digits. A null unit returns the unconverted total.
			double qty = Inventories.Sum(x => x.ProductId == productId ? x.Qty : 0);

			if (uom != null)
				qty = qty / uom.Conversion;

			return Math.Round(qty, Config.Round);
		}
	}
}
