/*
 * Holds the data for one swap: an inventory record, the customer and sales order it belongs to,
 * the ship date and the quantity to take.
 */
using System;

namespace DrameTia
{
    public class SwapItem : Java.Lang.Object
    {
        public int Id { get; set; }
        public SiteInventoryEx Inventory { get; set; }
        public string CustomerName { get; set; }
        public string SalesOrderNumber { get; set; }
        public DateTime ShipDate { get; set; }
        public double QtyToTake { get; set; }

        public SwapItem()
        {
        }
    }
}
