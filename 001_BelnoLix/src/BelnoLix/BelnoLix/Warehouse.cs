/*
 * Builds one static warehouse model from the loaded SiteEx list. Each receiving, picking, packing,
 * delivery and return site becomes an Area, and the first damaged site becomes the damaged area.
 * Each area's order value is stored by site id so GetParentLocationOrder can rank locations by
 * their parent area. SiteEx.Sites must be filled before BuildWarehouse runs.
 */
using System.Collections.Generic;
using System.Linq;

namespace DrameTia
{
    public class Warehouse
    {
        public SiteEx Site { get; set; }
        public List<Area> ReceivingAreas { get; set; }
        public List<Area> PickingArea { get; set; }
        public List<Area> PackingArea { get; set; }
        public List<Area> ShippingArea { get; set; }
        public List<Area> ReturnAreas { get; set; }
        public Area DamagedArea { get; set; }
        public List<SiteEx> Trucks { get; set; }

        /// <summary>
        /// Maps an area's site id to that site's order value; only BuildWarehouse fills it.
        /// </summary>
        Dictionary<int, int> AreaOrder = new Dictionary<int, int>();

        public Warehouse(SiteEx site)
        {
            Site = site;
            ReceivingAreas = new List<Area>();
            PickingArea = new List<Area>();
            PackingArea = new List<Area>();
            ShippingArea = new List<Area>();
            ReturnAreas = new List<Area>();
            Trucks = new List<SiteEx>();
        }

        public static Warehouse MyWarehouse { get; set; }

        public static void BuildWarehouse(List<object> args)
        {
            // Replaces any earlier instance. If no site has type Warehouse, Site is null, but the
            // areas are still built.
            MyWarehouse = new Warehouse(SiteEx.Sites.FirstOrDefault(x => x.SiteType == SiteType.Warehouse));

            foreach (SiteEx site in SiteEx.Sites.Where(x => x.SiteType == SiteType.ReceivingArea))
            {
                // The second argument sets which child site type counts as a bin of this area.
                MyWarehouse.ReceivingAreas.Add(new Area(site, SiteType.ReceivingLocation));

                // Dictionary.Add throws if two area sites share an id.
                MyWarehouse.AreaOrder.Add(site.Id, site.order);
            }

            foreach (SiteEx site in SiteEx.Sites.Where(x => x.SiteType == SiteType.PickingArea))
            {
                MyWarehouse.PickingArea.Add(new Area(site, SiteType.Location));

                MyWarehouse.AreaOrder.Add(site.Id, site.order);
            }

            foreach (SiteEx site in SiteEx.Sites.Where(x => x.SiteType == SiteType.PackingSite))
            {
                MyWarehouse.PackingArea.Add(new Area(site, SiteType.PackingLocation));

                MyWarehouse.AreaOrder.Add(site.Id, site.order);
            }

            foreach (SiteEx site in SiteEx.Sites.Where(x => x.SiteType == SiteType.DeliveryArea))
            {
                MyWarehouse.ShippingArea.Add(new Area(site, SiteType.DeliveryLocation));

                MyWarehouse.AreaOrder.Add(site.Id, site.order);
            }

            foreach (SiteEx site in SiteEx.Sites.Where(x => x.SiteType == SiteType.ReturnArea))
            {
                // Return areas use the one-argument constructor, so their Bins list starts empty.
                MyWarehouse.ReturnAreas.Add(new Area(site));
                MyWarehouse.AreaOrder.Add(site.Id, site.order);
            }

            // Only the first damaged site is used, and any others are ignored.
            SiteEx damaged = SiteEx.Sites.FirstOrDefault(x => x.SiteType == SiteType.Damaged);
            if (damaged != null)
            {
                MyWarehouse.DamagedArea = new Area(damaged);
                MyWarehouse.AreaOrder.Add(damaged.Id, damaged.order);
            }
        }

        /// <summary>
        /// Keeps the instance but empties its lists and its damaged area. AreaOrder and Site are
        /// left as they are.
        /// </summary>
        public static void ClearMemory()
        {
            if (MyWarehouse != null)
            {
                MyWarehouse.ReceivingAreas.Clear();
                MyWarehouse.PickingArea.Clear();
                MyWarehouse.PackingArea.Clear();
                MyWarehouse.ShippingArea.Clear();
                MyWarehouse.ReturnAreas.Clear();
                MyWarehouse.Trucks.Clear();
                MyWarehouse.DamagedArea = null;
            }
        }

        public int GetParentLocationOrder(int parentId)
        {
            int ret = 0;
            // When the parent id is unknown, TryGetValue sets ret to 0; for example, a bin whose
            // parent is not an area gets order 0.
            AreaOrder.TryGetValue(parentId, out ret);

            return ret;
        }
    }

    /// <summary>
    /// An area site together with its bins, which are the sites directly under it.
    /// </summary>
    public class Area
    {
        public SiteEx Site { get; set; }
        public List<SiteEx> Bins { get; set; }

        public Area(SiteEx site)
        {
            Site = site;
            Bins = new List<SiteEx>();
        }

        public Area(SiteEx site, SiteType type)
        {
            Site = site;
            // Takes only direct children of the given type, in SiteEx.Sites order; sites further
            // down are not included.
            Bins = SiteEx.Sites.Where(x => x.SiteType == type && x.ParentSiteId == site.Id).ToList();
        }
    }
}
