/*
 * Holds one shipment's header data: reference numbers, location, carrier, date, package
 * dimensions, weight, tracking number and pack status. It can be built empty or copied field by
 * field from a ShipOrder, and a static list is shared across every caller.
 */
using System;
using System.Collections.Generic;

namespace DrameTia
{
    public class ShipOrderHeader : Java.Lang.Object
    {
        /// <summary>
        /// Starts empty and is shared by all instances; nothing in this class adds to it.
        /// </summary>
        public static List<ShipOrderHeader> List { get; set; } = new List<ShipOrderHeader>();

        public int Id { get; set; }
        public string RefNumber { get; set; }
        public string SalesOrders { get; set; }
        public SiteEx Location { get; set; }
        public ShipVia ShipVia { get; set; }
        public DateTime ShipDate { get; set; }
        public string ShipmentNumber { get; set; }
        public double Weight { get; set; }
        public double Height { get; set; }
        public double Width { get; set; }
        public double Length { get; set; }
        public string TranckingNumber { get; set; }
        public PackStatus PackStatus { get; set; }

        public ShipOrderHeader()
        {
            // Only these three strings get empty defaults; TranckingNumber and the object-typed
            // properties stay null.
            RefNumber = "";
            SalesOrders = "";
            ShipmentNumber = "";
        }

        public ShipOrderHeader(ShipOrder order)
        {
            // Id comes from the order's PackId, and PackStatus from its Status, so the names
            // differ between the two types.
            Id = order.PackId;
            RefNumber = order.RefNumber;
            SalesOrders = order.SalesOrders;
            ShipmentNumber = order.ShipmentNumber;
            Location = order.Location;
            PackStatus = order.Status;
            Weight = order.Weight;
            ShipDate = order.ShipDate;
            ShipVia = order.ShipVia;
            Height = order.Height;
            Length = order.Length;
            Width = order.Width;
            TranckingNumber = order.TranckingNumber;
        }
    }
}
