/*
 * Holds sites in one static list that every lookup searches. AddSite fills the list, and Clear and
 * ClearMemory both empty it. Sites form a tree through ParentSiteId. PickingOrder uses that tree
 * to combine a parent's order with the site's own order, and GetLeafSites uses it to list direct
 * children. FindScannedSite maps a decoded barcode to a site by Id, then code, then name.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using SQLite;
using System.Xml.Serialization;

namespace DrameTia
{
	public class SiteEx : Java.Lang.Object
	{
		public int Id { get; set; }
		public string Name { get; set; }
		public int ParentSiteId { get; set; }
		public string ExtraFields { get; set; }
		public SiteType SiteType { get; set; }
		public string Code { get; set; }
		public string Color { get; set; }
		public bool UsedForPicking { get; set; }
		/// <summary>
		/// Raw order written by PickingOrder's setter. The getter returns a derived value, so
		/// reading back what was set can give a different number.
		/// </summary>
		public int order;
		public double MaxQty { get; set; }


		public int PickingOrder
		{
			get
			{
				// Example: parent order 3 and own order 7 give 3 * 100 + 7 = 307, and a parent
				// order of 0 returns 7 unchanged. Sites stay grouped by parent only while own
				// orders are below 100.
				int parentOrder = Warehouse.MyWarehouse.GetParentLocationOrder(ParentSiteId);

				if (parentOrder == 0)
					return order;

				return parentOrder * 100 + order;
			}
			set { order = value; }
		}

		public bool RestrictionFree { get; set; }
		public bool OnlyAllowedProducts { get; set; }
		public ProductLotRestrictionsEnum ProductLotRestriction { get; set; }

		public SiteEx()
			: base()
		{
			Name = "";
			ExtraFields = "";
		}

		public static List<SiteEx> Sites { get; set; } = new List<SiteEx>();

		public static void AddSite(SiteEx site)
		{
			Sites.Add(site);
		}

		public static SiteEx Find(int id)
		{
			// Returns the first site with a matching Id, or null.
			return Sites.FirstOrDefault(x => x.Id == id);
		}

		public static void Clear()
		{
			Sites.Clear();
		}

		public static SiteEx FindScannedSite(BarcodeDecoder qr)
		{
			// sitesToAvoid holds only sites whose type is neither PassThrough nor Default. Only
			// the Id lookup is limited to this list; the code and name lookups search all sites.
			var sitesToAvoid = Sites.Where(x => x.SiteType != SiteType.PassThrough && x.SiteType != SiteType.Default).ToList();

			SiteEx foundSite = null;

			// A nonzero SiteId wins even when a code or name is also set. An unmatched Id returns
			// null without trying the code.
			if (qr.SiteId != 0)
				foundSite = sitesToAvoid.FirstOrDefault(x => x.Id == qr.SiteId);
			else if (!string.IsNullOrEmpty(qr.SiteCode))
				foundSite = Sites.FirstOrDefault(x => x.Code == qr.SiteCode);
			else if (!string.IsNullOrEmpty(qr.SiteName))
				foundSite = Sites.FirstOrDefault(x => x.Name == qr.SiteName);

			return foundSite;
		}

		public static void ClearMemory()
		{
			Sites.Clear();
		}

		public List<SiteEx> GetLeafSites()
		{
			// Only direct children are returned, not deeper descendants.
			return Sites.Where(x => x.ParentSiteId == Id).ToList();
		}

		public bool UsedForTransfer
		{
			get
			{
				// True for receiving, picking, return, damaged and plain location sites;
				// UsedForCycleCount checks the same six types.
				var list = new List<SiteType> { SiteType.ReceivingArea, SiteType.ReceivingLocation, SiteType.PickingArea, SiteType.Location, SiteType.ReturnArea, SiteType.Damaged };

				return list.Contains(SiteType);
			}
		}

		public bool UsedForCycleCount
		{
			get
			{
				var list = new List<SiteType> { SiteType.ReceivingArea, SiteType.ReceivingLocation, SiteType.PickingArea, SiteType.Location, SiteType.ReturnArea, SiteType.Damaged };

				return list.Contains(SiteType);
			}
		}
	}
}
