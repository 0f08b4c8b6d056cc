/*
 * Base class for label printers that turn documents into command strings and send them over a
 * Bluetooth RFCOMM socket. Subclasses fill linesTemplates through FillDictionary, supply
 * text-splitting limits and font widths, and implement the document print methods. PrintIt takes
 * the target address from PrinterProvider and connects in at most two attempts. It then writes the
 * whole string, in 10000-character slices when it is longer than 40000, and sleeps for a time
 * scaled to the string's length before closing. PrintCustomLabel and ConfigurePrinter wrap
 * PrintIt, log any exception it throws and report the failure as false.
 */
using System;
using System.Collections.Generic;
using Android.Bluetooth;
using Android.Content;
using Android.Hardware.Usb;
using Android.OS;
using Java.IO;
using Java.Util;
using Android.Content.PM;
using System.Threading;

namespace DrameTia
{
    public abstract class ZebraPrinter : IPrinter
    {
        #region constants
        protected const int orderDetailSeparation = 3;
        protected const int font18Separation = 25;
        protected const int font36Separation = 43;

        /// <summary>
        /// ^XA and ^XZ open and close one label format. The {0} slot follows ^LL, the label-length
        /// command, so it must be replaced by string formatting before sending; otherwise the
        /// literal braces reach the printer.
        /// </summary>
        protected const string StartLabel = "^XA^PON^MNN^LL{0}";
        protected const string EndLabel = "^XZ";
        #endregion

        #region protected dictionary keys
        /// <summary>
        /// Keys into linesTemplates, which is keyed by these string values and not by the constant
        /// names. Each subclass's FillDictionary decides which keys get a template. The values must
        /// stay distinct, because Dictionary.Add throws on a repeated key.
        /// </summary>
        protected const string HeaderAddr = "HeaderAddr";
        protected const string HeaderPhone = "HeaderPhone";
        protected const string HeaderNameShipDate = "HeaderNameShipDate";
        protected const string HeaderName = "HeaderName";
        protected const string FooterSignatureLine = "FooterSignatureLine";
        protected const string FooterSignatureText = "FooterSignatureText";
        protected const string FooterSpaceSignatureText = "FooterSpaceSignatureText";
        protected const string FooterBottomText = "FooterBottomText";

        protected const string OrderHeaderTitle1 = "OrderHeaderTitle1";
        protected const string OrderHeaderTitle2 = "OrderHeaderTitle2";
        protected const string OrderHeaderTo = "OrderHeaderTo";
        protected const string OrderHeaderClientName = "OrderHeaderClientName";

        protected const string OrderDetailsLineUPC = "OrderDetailsLineUPC";
        protected const string OrderDetailsLineLot = "OrderDetailsLineLot";
        protected const string OrderDetailsTotalSep = "OrderDetailsTotalSep";
        protected const string OrderDetailsTotals18 = "OrderDetailsTotals18";

        protected const string TransferDetailsHeader = "TransferDetailsHeader";
        protected const string TransferDetailsLine = "TransferDetailsLine";
        protected const string TransferDetailsTotal = "TransferDetailsTotal";
        protected const string TransferFooterSigText = "TransferFooterSigText";

        protected const string ParLevelDetailsHeader = "ParLevelDetailsHeader";
        protected const string ParLevelDetailsLine = "ParLevelDetailsLine";
        protected const string ParLevelDetailsTotal = "ParLevelDetailsTotal";

        protected const string InventoryDetailsHeader = "InventoryDetailsHeader";
        protected const string InventoryDetailsLine = "InventoryDetailsLine";
        protected const string InventoryDetailsLine2 = "InventoryDetailsLine2";
        protected const string InventoryTotals = "InventoryTotals";


        protected const string PODetailsHeader = "PODetailsHeader";
        protected const string PODetailsLine1 = "PODetailsLine1";
        protected const string PODetailsLine2 = "PODetailsLine2";
        protected const string PODetailsLine3 = "PODetailsLine3";
        protected const string PODetailsFooter = "PODetailsFooter";


        protected const string LabelQRCode = "LabelQRCode";
        protected const string LabelDate = "LabelDate";
        protected const string LabelLot = "LabelLot";
        protected const string LabelQty = "LabelQty";
        protected const string LabelProductName = "LabelProductName";
        protected const string LabelUoM = "LabelUoM";

        protected const string IRDetailsHeader = "IRDetailsHeader";
        protected const string IRDetailsLine1 = "IRDetailsLine1";
        protected const string IRDetailsLine2 = "IRDetailsLine2";
        protected const string IRDetailsLine3 = "IRDetailsLine3";
        protected const string IRDetailsFooter = "IRDetailsFooter";


        protected const string PickTicketCategoryName = "PickTicketCategoryName";
        protected const string PickTicketDate = "PickTicketDate";
        protected const string PickTicketClientName = "PickTicketClientName";
        protected const string PickTicketClientAddr = "PickTicketClientAddr";
        protected const string PickTicketInvoiceNumber = "PickTicketInvoiceNumber";
        protected const string PickTicketDriver = "PickTicketDriver";
        protected const string PickTicketOrderComment = "PickTicketOrderComment";
        protected const string PickTicketTableHeader = "PickTicketTableHeader";
        protected const string PickTicketTableLine = "PickTicketTableLine";
        protected const string PickTicketTableTotal = "PickTicketTableTotal";
        protected const string PickTicketTotalQty = "PickTicketTotalQty";

        protected const string NewOrderHeader = "NewOrderHeader";
        protected const string NewOrderDate = "NewOrderDate";
        protected const string NewOrderCompanyName = "NewOrderCompanyName";
        protected const string NewOrderCompanyAddr = "NewOrderCompanyAddr";
        protected const string NewOrderClientName = "NewOrderClientName";
        protected const string NewOrderPickerName = "NewOrderPickerName";
        protected const string NewOrderClientAddr = "NewOrderClientAddr";
        protected const string NewOrderPoNumber = "NewOrderPoNumber";
        protected const string NewOrderInvoiceNumber = "NewOrderInvoiceNumber";
        protected const string NewOrderRoute = "NewOrderRoute";
        protected const string NewOrderDriver = "NewOrderDriver";
        protected const string NewOrderComment = "NewOrderComment";
        protected const string NewPickerOrderComment = "NewPickerOrderComment";
        protected const string NewOrderFinalDoc = "NewOrderFinalDoc";

        protected const string NewOrderTableHeader = "NewOrderTableHeader";
        protected const string NewOrderTableLine = "NewOrderTableLine";
        protected const string NewOrderTableLineLot = "NewOrderTableLineLot";
        protected const string NewOrderTableLineComment = "NewOrderTableLineComment";
        protected const string NewOrderTableLineComment2 = "NewOrderTableLineComment2";
        protected const string NewOrderTableTotals = "NewOrderTableTotals";
        protected const string NewOrderTotalWeight = "NewOrderTotalWeight";

        protected const string NewPOVendor = "NewPOVendor";
        protected const string NewPOVendorPhone = "NewPOVendorPhone";
        protected const string NewPOComment = "NewPOComment";

        /// <summary>
        /// The value here differs from the constant's name: looking up NewIRTableHeader means
        /// looking up the string "NewPOTableHeader", and NewIRTableLine means "NewPOTableLine".
        /// </summary>
        protected const string NewIRTableHeader = "NewPOTableHeader";
        protected const string NewIRTableLine = "NewPOTableLine";
        protected const string NewIRTableLineLot = "NewIRTableLineLot";
        protected const string NewIRTableTotal = "NewIRTableTotal";
        protected const string NewPOTableLineLot = "NewPOTableLineLot";

        protected const string NewInventoryTableHeader = "NewInventoryTableHeader";
        protected const string NewInventoryTableLine = "NewInventoryTableLine";
        protected const string NewInventoryTableTotals = "NewInventoryTableTotals";

        protected const string NewTransferFromTo = "NewTransferFromTo";

        protected const string LoadTruckTableHeader = "LoadTruckTableHeader";
        protected const string LoadTruckTableLine = "LoadTruckTableLine";

        protected const string NewShipTableHeader = "NewShipTableHeader";
        protected const string NewShipTableLine = "NewShipTableLine";
        protected const string NewShipTableLinePrm = "NewShipTableLinePrm";


        protected const string NewPackNumber = "NewPackNumber";
        #endregion

        /// <summary>
        /// Holds the last string passed to PrintIt. It is set before the address check, so it
        /// records the attempt even when the print then throws.
        /// </summary>
        protected string printCommand;

        #region public methods
        /// <summary>
        /// Print a UPC with default width
        /// </summary>
        /// <param name="upc"></param>
        public abstract void PrintUpc(string upc);
        public abstract void PrintBarcode(string text);


        /// <summary>
        /// Explicit IPrinter implementation, reachable only through an IPrinter reference. Any
        /// exception from PrintIt, including the no-printer InvalidOperationException and a failed
        /// connect, is logged and turned into false instead of propagating.
        /// </summary>
        bool IPrinter.PrintCustomLabel(string label)
        {
            try
            {
                PrintIt(label);
                return true;
            }
            catch (Exception ex)
            {
                Logger.CreateLog(ex.ToString());
                return false;
            }
        }


        public abstract bool PrintLabel(List<LabelEx> details, ZebraLabelType labelType, int copies);
        public abstract bool PrintPOEx(ItemReceiptEx po, string sort);
        public abstract bool PrintOrderEx(OrderEx order, string sort, int userId);
        public abstract bool PrintRouteReturn(RouteReturnEx returns);
        public abstract bool PrintPackingSlip(ShipOrder order);

        /// <summary>
        /// Sends a setvar command that sets the printer's device.languages variable to zpl, the
        /// command language of every template string. It is virtual, so a subclass can send other
        /// setup. Errors are logged and returned as false.
        /// </summary>
        public virtual bool ConfigurePrinter()
        {
            try
            {
                PrintIt("! U1 setvar \"device.languages\" \"zpl\"");
                return true;
            }
            catch(Exception err)
            {
                Logger.CreateLog(err);
                return false;
            }
        }

        #endregion

        /// <summary>
        /// Blocks the calling thread for several seconds. A first-try connect costs two 2-second
        /// waits, and a closing wait of 6 to 24 seconds follows, so a short string still takes
        /// about 10 seconds. It throws when no address is set or when both connect attempts fail.
        /// </summary>
        protected void PrintIt(string printingString)
        {
            
            printCommand = printingString;

            // A null or empty address stops here, before any Bluetooth call.
            if (string.IsNullOrEmpty(PrinterProvider.PrinterAddress))
                throw new InvalidOperationException("No valid printer selected");

            // GetRemoteDevice does not connect by itself. The using blocks dispose the device and
            // the socket even when a later step throws.
            using (BluetoothDevice device = BluetoothAdapter.DefaultAdapter.GetRemoteDevice(PrinterProvider.PrinterAddress))
            {
                // Service UUID for the RFCOMM socket. The printer has to offer a matching service
                // record for Connect to succeed.
                UUID uuid = UUID.FromString("00001101-0000-1000-8000-00805F9B34FB");

                using (BluetoothSocket soc = device.CreateRfcommSocketToServiceRecord(uuid))
                {
                    // Allows up to two connection attempts. tries also scales every sleep below:
                    // 1000 * tries milliseconds around Connect, and the (Factor + tries) term of
                    // the closing wait. Changing it therefore lengthens or shortens each of those
                    // waits.
                    int tries = 2;
                    int count = 0;
                    bool success = false;
                    System.Exception exc = null;

                    while (count < tries && !success)
                    {
                        try
                        {
                            // Each attempt waits 2 seconds before Connect and, if it succeeds,
                            // another 2 seconds after. The delay uses tries rather than count, so
                            // it is the same on every attempt.
                            Thread.Sleep(1000 * tries);

                            soc.Connect();

                            Thread.Sleep(1000 * tries);

                            success = true;

                            break;
                        }
                        catch (System.Exception exception)
                        {
                            // Only the latest failure is kept. After two failed attempts count
                            // reaches tries, and the loop ends.
                            exc = exception;
                        }

                        count++;
                    }


                    // exc is never null when success is false, because the loop can only end
                    // without success after two caught exceptions. A failed connection therefore
                    // always surfaces to the caller as the last Connect exception.
                    if (!success && exc != null)
                        throw exc;


                    // The writer buffers up to 60000 characters. Each Flush pushes what has been
                    // written so far out to the socket.
                    using (BufferedReader stream = new BufferedReader(new InputStreamReader(soc.InputStream)))
                    {
                        using (BufferedWriter ostream = new BufferedWriter(new OutputStreamWriter(soc.OutputStream), 60000))
                        {
                            Logger.CreateLog("printingString.Length " + printingString.Length);

                            // Strings over 40000 characters go out in 10000-character slices, with
                            // a flush after each. For 42500 characters the slices start at 0,
                            // 10000, 20000, 30000 and 40000. The last has size 2500, which ends
                            // the loop. A length that is an exact multiple of 10000 ends with one
                            // zero-length write.
                            if (printingString.Length > 40000)
                            {
                                int cc = 0;
                                int count2 = 0;
                                int size = 10000;


                                do
                                {

                                    count2 = 10000 * cc;
                                    size = 10000;


                                    if (count2 + size > printingString.Length)
                                    {
                                        size = printingString.Length - count2;
                                    }
                                    ostream.Write(printingString, count2, size);
                                    ostream.Flush();

                                    cc++;
                                }
                                while (size == 10000);

                            }
                            else
                            {
                                ostream.Write(printingString);
                                ostream.Flush();
                            }



                            // The closing wait grows with the string's length. Each if overwrites
                            // the one before, so Factor is set by the highest threshold passed: 1
                            // at 10000 characters or fewer, up to 10 above 50000. The sleep is
                            // times * (Factor + tries) seconds. For example, 12000 characters
                            // gives Factor 2 and 2 * (2 + 2) = 8 seconds, and 60000 characters
                            // gives 2 * (10 + 2) = 24 seconds.
                            int times = 2;
                            int Factor = 1;

                            if (printingString.Length > 10000)
                            {
                                Factor = 2;
                            }

                            if (printingString.Length > 15000)
                            {
                                Factor = 3;
                            }

                            if (printingString.Length > 20000)
                            {
                                Factor = 4;
                            }


                            if (printingString.Length > 25000)
                            {
                                Factor = 5;
                            }

                            if (printingString.Length > 30000)
                            {
                                Factor = 6;
                            }

                            if (printingString.Length > 35000)
                            {
                                Factor = 7;
                            }


                            if (printingString.Length > 40000)
                            {
                                Factor = 8;
                            }


                            if (printingString.Length > 45000)
                            {
                                Factor = 9;
                            }

                            if (printingString.Length > 50000)
                            {
                                Factor = 10;
                            }

                            Thread.Sleep(times * (Factor + tries) * 1000);

                            stream.Close();
                            soc.Close();

                            ostream.Close();

                        }

                    }

                    // Reached only after the string was written; an exception anywhere above skips
                    // this log entry.
                    Logger.CreateLog("finishing printing");
                }
            }
        }

        #region protected core methods
        /// <summary>
        /// Fills the dictionary with the templates for the zebra print
        /// </summary>
        public abstract void  FillDictionary();

        /// <summary>
        /// Contains the zebra templates for the var in the printer. Its just a tool for the printing process.
        /// </summary>
        protected Dictionary<string, string> linesTemplates = new Dictionary<string, string>();
        #endregion

        #region virtual methods
        /// <summary>
        /// Subclass hooks that each break one kind of text (company name, product name, comment)
        /// into the lines it prints on. The concrete limits live in the subclass.
        /// </summary>
        protected abstract IList<string> NewCompanyNameSplit(string name);
        protected abstract IList<string> CompanyNameSplit(string name);
        protected abstract IList<string> GetBottomTextSplitText();
        protected abstract IList<string> GetDetailsRowsSplitProductName(string name);
        protected abstract IList<string> GetTransferSplitProductName(string name);
        protected abstract IList<string> GetOrderCommentSplit(string comment);
        protected abstract IList<string> GetOrderDetailCommentSplit(string comment);
        protected abstract IList<string> GetDetailsRowsSplitProductNameLabel(string name);
        protected abstract IList<string> GetDetailsRowsSplitProductNameIR(string name);

        #endregion

        #region virtual properties
        /// <summary>
        /// Per-printer character widths for the bold and normal fonts, supplied by the subclass.
        /// </summary>
        protected abstract int WidthForBoldFont { get; }
        protected abstract int WidthForNormalFont { get; }
        #endregion
    }
}
