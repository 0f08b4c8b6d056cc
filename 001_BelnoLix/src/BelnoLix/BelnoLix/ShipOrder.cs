/*
 * Describes a shipment pack with its reference numbers, location, carrier, dimensions, status and
 * two detail lists. A static list shared by the whole process holds packs, and Add and Clear
 * maintain it. The constructor gives the string fields and both lists non-null starting values, so
 * callers can append or concatenate without null checks.
 */
using System;
using System.Collections.Generic;

namespace DrameTia
{
    public class ShipOrder : Java.Lang.Object
    {
        /// <summary>
        /// Add appends to this list without checking for duplicates, and Clear empties the same
        /// list object in place.
        /// </summary>
        public static List<ShipOrder> List { get; set; } = new List<ShipOrder>();

        public int PackId { get; set; }
        public string RefNumber { get; set; }
        public string TranckingNumber { get; set; }
        public SiteEx Location { get; set; }
        public DateTime ShipDate { get; set; }
        public ShipVia ShipVia { get; set; }
        public double Weight { get; set; }
        public double Length { get; set; }
        public double Height { get; set; }
        public double Width { get; set; }
        public string ShipmentNumber { get; set; }
        public string SalesOrders { get; set; }
        public string Extrafields { get; set; }
        public DateTime ShippedDate { get; set; }
        public PackStatus Status { get; set; }
        public int ShipmentId { get; internal set; }
        public bool IsTransfer { get; set; }
        public DateTime LastUpdateDetails { get; set; }
        public string PickUniqueId { get; set; }
        public string PickNumber { get; set; }

        public List<ShipOrderDetail> Details { get; set; }
        public List<OrderDetailMasterEx> PickDetails { get; set; }

        public ShipOrder()
        {
            RefNumber = "";
            TranckingNumber = "";
            ShipmentNumber = "";
            SalesOrders = "";
            Extrafields = "";
            Details = new List<ShipOrderDetail>();
            // Starts at MinValue, so any real update time compares later than this initial value.
            LastUpdateDetails = DateTime.MinValue;
            PickDetails = new List<OrderDetailMasterEx>();
        }

        public static void Add(ShipOrder order)
        {
            List.Add(order);
        }

        public static void Clear()
        {
            List.Clear();
        }
    }
}
