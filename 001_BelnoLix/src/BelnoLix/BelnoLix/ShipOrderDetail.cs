/*
 * Holds one line of a shipment: the product, quantity, unit, sales order and client, plus returned
 * and dumped quantities with the sites they go to. It can also turn its visible parameter values
 * into text.
 */
using System;
using System.Collections.Generic;

namespace DrameTia
{
    public class ShipOrderDetail : Java.Lang.Object
    {
        public int DetailId { get; set; }
        public ProductEx Product { get; set; }
        public double Qty { get; set; }
        public string QrUniqueId { get; set; }
        public List<ParameterValue> ParameterValues { get; set; }
        public UnitOfMeasure UoM { get; set; }
        public string SalesOrder { get; set; }
        public string ClientName { get; set; }
        public double ReturnedQty { get; set; }
        public SiteEx ReturnSite { get; set; }
        public double DumpQty { get; internal set; }
        public SiteEx DamagedSite { get; internal set; }

        public ShipOrderDetail()
        {
            SalesOrder = "";
            ClientName = "";
            // Starting with an empty list lets ParameterValuesToString run on a new detail and
            // return an empty string.
            ParameterValues = new List<ParameterValue>();
        }

        public string ParameterValuesToString()
        {
            string ret = "";

            // Values whose parameter is hidden are skipped. A newline goes only between entries,
            // so a single visible value gives no newline.
            foreach (ParameterValue val in ParameterValues)
            {
                if (val.Parameter.IsVisible)
                {
                    if (!string.IsNullOrEmpty(ret))
                        ret += "\n";
                    
                    ret += val.ToString();
                }
            }

            return ret;
        }
    }
}
