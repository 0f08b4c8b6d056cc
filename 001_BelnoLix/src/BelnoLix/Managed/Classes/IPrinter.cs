/*
 * Defines the contract for label and document printers. Each print method returns a bool that the
 * caller can check to see whether the job went through.
 */
using System.Collections.Generic;

namespace DrameTia
{
    public interface IPrinter
    {
        /// <summary>
        /// Prints the given label details in the layout chosen by `labelType`, repeated `copies`
        /// times.
        /// </summary>
        bool PrintLabel(List<LabelEx> details, ZebraLabelType labelType, int copies);

        bool PrintPOEx(ItemReceiptEx po, string sort);

        bool PrintOrderEx(OrderEx order, string sort, int userId);

        bool PrintRouteReturn(RouteReturnEx returns);

        bool PrintCustomLabel(string label);

        bool ConfigurePrinter();

        void FillDictionary();

        bool PrintPackingSlip(ShipOrder order);
    }
}
