/*
 * Holds one item being added to a pick: its product, QR id, quantities and parameter values, plus
 * a helper that turns the visible parameter values into text.
 */
using System;
using System.Collections.Generic;

namespace DrameTia
{
    public class PickingAddItem : Java.Lang.Object
    {
        public int ProductId { get; set; }
        public ProductEx Product { get; set; }
        public string QrUniqueId { get; set; }
        public double Qty { get; set; }
        public double QtyToTake { get; set; }
        public List<ParameterValue> ParameterValues { get; set; }

        /// <summary>
        /// ParameterValues must be set before this is called, because no default list is created
        /// for it here.
        /// </summary>
        public string ParameterValueToString(bool includeSO = false, bool inclueShipment = false)
        {
            string ret = "";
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
