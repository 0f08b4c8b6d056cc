/*
 * Supplies the three-inch printer's layout: a table of label command templates keyed by the base
 * class constants, and fixed limits for wrapping product names, comments and company names.
 * FillDictionary adds every template with Dictionary.Add, so it can run only once per instance; a
 * second call throws ArgumentException on the first repeated key. Each split override passes its
 * text and a fixed pair of limits to the inherited SplitText and returns the result unchanged.
 */
using Android.Runtime;
using System.Collections.Generic;

namespace DrameTia
{
    public class ZebraThreeInchesPrinter : ZebraGenericPrinter
    {

        /// <summary>
        /// Most templates take the y coordinate as {0} and the field text from {1} onward, placing
        /// each field with ^FO x,y. HeaderName, HeaderAddr, HeaderPhone and OrderHeaderClientName
        /// reverse this: the text is {0} and y is {1}. Arguments must follow each entry's own
        /// order.
        /// </summary>
        public override void FillDictionary()
        {
            // Two separate y values are used: {0} for the title at x 10 and {2} for the date at x
            // 350. The date can therefore print on a different row from the title.
            linesTemplates.Add(OrderHeaderTitle1, "^FO10,{0}^ADN,36,20^FD{1}^FS^FO350,{2}^ABN,18,10^FDDate: {3}^FS");
            linesTemplates.Add(OrderHeaderTitle2, "^FO10,{0}^ADN,36,20^FD{1}: {2}^FS");

            // The name is {0} at y {1}, and the ship date {3} is at x 300 with its own y in {2}.
            linesTemplates.Add(HeaderNameShipDate, "^FO10,{1}^ADN,36,20^FD{0}^FS^FO300,{2}^ABN,18,10^FDShip Date: {3}^FS");
            linesTemplates.Add(HeaderName, "^FO10,{1}^ADN,36,20^FD{0}^FS");
            linesTemplates.Add(HeaderAddr, "^FO10,{1}^ADN,18,10^FD{0}^FS");
            linesTemplates.Add(HeaderPhone, "^FO10,{1}^ADN,18,10^FD{0}^FS");
            linesTemplates.Add(OrderHeaderTo, "^FO10,{0}^ADN,36,20^FD{1}^FS");
            linesTemplates.Add(OrderHeaderClientName, "^FO10,{1}^ADN,36,20^FD{0}^FS");

            // ^BUN,40 draws a UPC-A barcode 40 dots tall at x 10 from the {1} data.
            linesTemplates.Add(OrderDetailsLineUPC, "^FO10,{0}^BUN,40^FD{1}^FS");
            linesTemplates.Add(OrderDetailsLineLot, "^FO10,{0}^ADN,18,10^FD{1}^FS");
            linesTemplates.Add(OrderDetailsTotalSep, "^FO10,{0}^ADN,18,10^FD{1}^FS");
            // One y value, {0}, is reused for all four fields, so the caption and three totals
            // share a row at x 50, 300, 400 and 500.
            linesTemplates.Add(OrderDetailsTotals18, "^FO50,{0}^ADN,18,10^FDTotal QTY: ^FS^FO300,{0}^ADN,18,10^FD{1}^FS^FO400,{0}^ADN,18,10^FD{2}^FS^FO500,{0}^ADN,18,10^FD{3}^FS");

            // The footer rows print fixed text. FooterSpaceSignatureText prints a single space,
            // which leaves a blank row at the given y.
            linesTemplates.Add(FooterSignatureLine, "^FO10,{0}^ADN,18,10^FD----------------------------^FS");
            linesTemplates.Add(FooterSignatureText, "^FO10,{0}^ADN,18,10^FDSignature^FS");
            linesTemplates.Add(FooterSpaceSignatureText, "^FO10,{0}^ADN,18,10^FD ^FS");
            linesTemplates.Add(FooterBottomText, "^FO10,{0}^ADN,18,10^FD{1}^FS");

            linesTemplates.Add(ParLevelDetailsHeader, "^FO10,{0}^ADN,18,10^FDProduct^FS^FO300,{0}^ADN,18,10^FDPar Level^FS^FO400,{0}^ADN,18,10^FDTransferred^FS");
            linesTemplates.Add(ParLevelDetailsLine, "^FO10,{0}^ADN,18,10^FD{1}^FS^FO300,{0}^ADN,18,10^FD{2}^FS^FO400,{0}^ADN,18,10^FD{3}^FS");
            // Totals use the 36,20 font, twice the height and width of the 18,10 font in the
            // detail lines above.
            linesTemplates.Add(ParLevelDetailsTotal, "^FO50,{0}^ADN,36,20^FDTotal: ^FS^FO300,{0}^ADN,36,20^FD{1}^FS^FO400,{0}^ADN,36,20^FD{2}^FS");

            linesTemplates.Add(TransferDetailsHeader, "^FO15,{0}^ABN,22,12^FDProduct^FS^FO300,{0}^ABN,22,12^FDUoM.^FS^FO400,{0}^ABN,22,12^FDTrans.^FS");
            linesTemplates.Add(TransferDetailsLine, "^FO15,{0}^ADN,18,10^FD{1}^FS^FO300,{0}^ADN,18,10^FD{2}^FS");
            linesTemplates.Add(TransferDetailsTotal, "^FO150,{0}^ADN,36,20^FDTotal: ^FS^FO400,{0}^ADN,36,20^FD{1}^FS");
            linesTemplates.Add(TransferFooterSigText, "^FO15,{0}^ADN,18,10^FD{1} Signature^FS");


            linesTemplates.Add(InventoryDetailsHeader, "^FO10,{0}^ADN,18,10^FDProduct^FS^FO300,{0}^ADN,18,10^FDOH^FS^FO400,{0}^ADN,18,10^FDCount^FS^FO500,{0}^ADN,18,10^FDDiff^FS");
            linesTemplates.Add(InventoryDetailsLine, "^FO10,{0}^ADN,18,10^FD{1}^FS^FO300,{0}^ADN,18,10^FD{2}^FS^FO400,{0}^ADN,18,10^FD{3}^FS^FO500,{0}^ADN,18,10^FD{4}^FS");
           

            // The PO columns sit at x 500, 600 and 700, further right than the 300 to 500 used by
            // the par-level and inventory tables.
            linesTemplates.Add(PODetailsHeader, "^FO40,{0}^ADN,18,10^FDProduct^FS^FO500,{0}^ADN,18,10^FDOrd.^FS^FO600,{0}^ADN,18,10^FDRec.^FS^FO700,{0}^ADN,18,10^FDDif.^FS");
            linesTemplates.Add(PODetailsLine1, "^FO40,{0}^ABN,18,10^FD{1}^FS^FO500,{0}^ABN,18,10^FD{2}^FS^FS^FO600,{0}^ABN,18,10^FD{3}^FS^FO700,{0}^ABN,18,10^FD{4}^FS");
            linesTemplates.Add(PODetailsLine2, "^FO50,{0}^ADN,18,10^FD{1}^FS^FO500,{0}^ADN,18,10^FD{2}^FS^FS^FO600,{0}^ADN,18,10^FD{3}^FS^FO700,{0}^ADN,18,10^FD{4}^FS");
            linesTemplates.Add(PODetailsLine3, "^FO40,{0}^ABN,18,10^FD{1}^FS");
            linesTemplates.Add(PODetailsFooter, "^FO200,{0}^ADN,18,10^FDTotal QTY: ^FS^FO500,{0}^ADN,18,10^FD{1}^FS^FO600,{0}^ADN,18,10^FD{2}^FS^FO700,{0}^ADN,18,10^FD{3}^FS");


            // Label templates use the larger 45,25 font. LabelDate prints {1} with no caption,
            // unlike Lot, Qty and UoM.
            linesTemplates.Add(LabelProductName, "^FO40,{0}^ADN,45,25^FD{1}^FS");
            linesTemplates.Add(LabelLot, "^FO40,{0}^ADN,45,25^FDLot: {1}^FS");
            linesTemplates.Add(LabelQty, "^FO40,{0}^ADN,45,25^FDQty: {1}^FS");
            linesTemplates.Add(LabelUoM, "^FO40,{0}^ADN,45,25^FDUoM: {1}^FS");
            linesTemplates.Add(LabelDate, "^FO40,{0}^ADN,45,25^FD{1}^FS");
            // ^BQN,2,10 draws a model 2 QR code at magnification 10.
            linesTemplates.Add(LabelQRCode, "^FO40,{0}^BQN,2,10^FD  {1}^FS");

            linesTemplates.Add(IRDetailsHeader,          "^FO15,{0}^ABN,22,12^FDProduct^FS^FO300,{0}^ABN,22,12^FDUoM.^FS^FO400,{0}^ABN,22,12^FDRec.^FS");
            linesTemplates.Add(IRDetailsLine1,"^FO15,{0}^ABN,18,10^FD{1}^FS^FO300,{0}^ABN,18,10^FD{2}^FS^FO400,{0}^ABN,18,10^FD{3}^FS");
            linesTemplates.Add(IRDetailsLine2, "^FO25,{0}^ADN,18,10^FD{1}^FS^FO300,{0}^ADN,18,10^FD{2}^FS^FO400,{0}^ADN,18,10^FD{3}^FS");
            linesTemplates.Add(IRDetailsLine3, "^FO15,{0}^ABN,18,10^FD{1}^FS");
            linesTemplates.Add(IRDetailsFooter, "^FO325,{0}^ADN,36,20^FDTotal QTY: ^FS^FO400,{0}^ADN,36,20^FD{1}^FS");


            // From here on, templates set the font with ^CF0 and a height instead of a per-field
            // ^A command. That default carries over to later fields in the same label until
            // another ^CF changes it.
            linesTemplates.Add(PickTicketCategoryName, "^CF0,40^FO15,{0}^FD{1}^FS");
            linesTemplates.Add(PickTicketDate, "^CF0,25^FO15,{0}^FD{1}^FS^FO300,{0}^FD{2}^FS");
            linesTemplates.Add(PickTicketClientName, "^CF0,30^FO15,{0}^FD{1}^FS");
            linesTemplates.Add(PickTicketClientAddr, "^CF0,20^FO15,{0}^FD{1}^FS");
            linesTemplates.Add(PickTicketInvoiceNumber, "^CF0,30^FO15,{0}^FDInvoice #: {1}^FS");
            linesTemplates.Add(PickTicketDriver, "^CF0,30^FO15,{0}^FDDriver: {1}^FS");
            // The table for this layout has two columns: product from x 15 and quantity at x 480.
            linesTemplates.Add(PickTicketOrderComment, "^CF0,20^FO15,{0}^FDOrder Comment: {1}^FS");            
            linesTemplates.Add(PickTicketTableHeader, "^CF0,25^FO15,{0}^FDPRODUCT^FS^FO480,{0}^FDQTY^FS");
            linesTemplates.Add(PickTicketTableLine, "^CF0,20^FO15,{0}^FD{1}^FS^FO480,{0}^FD{2}^FS");
            linesTemplates.Add(PickTicketTableTotal, "^CF0,35^FO300,{0}^FDTotal Qty:     {1}^FS");            
            linesTemplates.Add(PickTicketTotalQty, "^CF0,40^FO15,{0}^FD{1}^FS");

            linesTemplates.Add(NewOrderHeader, "^CF0,40^FO15,{0}^FD{1}^FS");
            linesTemplates.Add(NewOrderDate, "^CF0,25^FO15,{0}^FD{1}^FS^FO300,{0}^FD{2}^FS");
            linesTemplates.Add(NewOrderCompanyName, "^CF0,30^FO15,{0}^FD{1}^FS");
            linesTemplates.Add(NewOrderCompanyAddr, "^CF0,20^FO15,{0}^FD{1}^FS");
            linesTemplates.Add(NewOrderClientName, "^CF0,30^FO15,{0}^FD{1}^FS");
            linesTemplates.Add(NewOrderPickerName,"^CF0,30^FO15,{0}^FDPicker: {1}^FS");
            linesTemplates.Add(NewOrderClientAddr, "^CF0,20^FO15,{0}^FD{1}^FS");
            linesTemplates.Add(NewOrderPoNumber, "^CF0,30^FO15,{0}^FDPO #: {1}^FS");
            linesTemplates.Add(NewOrderInvoiceNumber, "^CF0,30^FO15,{0}^FDInvoice #: {1}^FS");
            linesTemplates.Add(NewOrderRoute, "^CF0,30^FO15,{0}^FDRoute: {1}^FS");
            linesTemplates.Add(NewOrderDriver, "^CF0,30^FO15,{0}^FDDriver: {1}^FS");
            linesTemplates.Add(NewOrderComment, "^CF0,20^FO15,{0}^FDOrder Comment: {1}^FS");
            linesTemplates.Add(NewOrderFinalDoc, "^CF0,25^FO15,{0}^FD{1}^FS");  
            // The header, line and totals share the column positions 350, 430 and 510, so the
            // totals line up under ORD., PICK. and DIFF.
            linesTemplates.Add(NewOrderTableHeader, "^CF0,25^FO15,{0}^FDPRODUCT^FS^FO250,{0}^FDUOM^FS^FO350,{0}^FDORD.^FS^FO430,{0}^FDPICK.^FS^FO510,{0}^FDDIFF.^FS");
            linesTemplates.Add(NewOrderTableLine, "^CF0,20^FO15,{0}^FD{1}^FS^FO250,{0}^FD{2}^FS^FO350,{0}^FD{3}^FS^FO430,{0}^FD{4}^FS^FO510,{0}^FD{5}^FS");
            linesTemplates.Add(NewOrderTableLineLot, "^CF0,20^FO15,{0}^FDLot: {1}^FS");
            linesTemplates.Add(NewOrderTableLineComment, "^CF0,20^FO15,{0}^FDComment: {1}^FS");
            // The leading spaces inside the field data indent continuation rows of a wrapped line
            // comment.
            linesTemplates.Add(NewOrderTableLineComment2, "^CF0,20^FO15,{0}^FD         {1}^FS");            
            linesTemplates.Add(NewOrderTableTotals, "^CF0,25^FO180,{0}^FDTotals:^FS^FO350,{0}^FD{1}^FS^FO430,{0}^FD{2}^FS^FO510,{0}^FD{3}^FS");
            linesTemplates.Add(NewOrderTotalWeight, "^CF0,30^FO180,{0}^FDTotal Weight: {1}^FS");

            linesTemplates.Add(NewPOVendor, "^CF0,30^FO15,{0}^FDVendor: {1}^FS");
            linesTemplates.Add(NewPOVendorPhone, "^CF0,20^FO15,{0}^FDPhone: {1}^FS");
            linesTemplates.Add(NewPOComment, "^CF0,20^FO15,{0}^FDPO Comment: {1}^FS");
            linesTemplates.Add(NewIRTableHeader, "^CF0,25^FO15,{0}^FDPRODUCT^FS^FO400,{0}^FDUoM^FS^FO480,{0}^FDREC.^FS");
            linesTemplates.Add(NewIRTableLine, "^CF0,20^FO15,{0}^FD{1}^FS^FO400,{0}^FD{2}^FS^FO480,{0}^FD{3}^FS");
            // Unlike the surrounding ^CF0 entries, this line sets its own ^ADN,18,10 font. It
            // starts at x 25 and uses the same 400 and 480 columns as NewIRTableLine.
            linesTemplates.Add(NewIRTableLineLot, "^FO25,{0}^ADN,18,10^FD{1}^FS^FO400,{0}^ADN,18,10^FD{2}^FS^FO480,{0}^ADN,18,10^FD{3}^FS");
            linesTemplates.Add(NewIRTableTotal, "^CF0,30^FO350,{0}^FDTotal:     {1}^FS");
            // Four columns at x 50, 480, 580 and 680. The last three are the same positions the
            // inventory table entries below use.
            linesTemplates.Add(NewPOTableLineLot, "^FO50,{0}^ADN,18,10^FD{1}^FS^FO480,{0}^ADN,18,10^FD{2}^FS^FO580,{0}^ADN,18,10^FD{3}^FS^FO680,{0}^ADN,18,10^FD{4}^FS");

            linesTemplates.Add(NewInventoryTableHeader, "^CF0,30^FO40,{0}^FDPRODUCT^FS^FO480,{0}^FDOH^FS^FO580,{0}^FDCOUNT^FS^FO680,{0}^FDDIFF.^FS");
            linesTemplates.Add(NewInventoryTableLine, "^CF0,30^FO40,{0}^FD{1}^FS^FO480,{0}^FD{2}^FS^FO580,{0}^FD{3}^FS^FO680,{0}^FD{4}^FS");
            linesTemplates.Add(NewInventoryTableTotals, "^CF0,25^FO370,{0}^FDTotals:^FS^FO480,{0}^FD{1}^FS^FO580,{0}^FD{2}^FS^FO680,{0}^FD{3}^FS");

            linesTemplates.Add(NewTransferFromTo, "^CF0,40^FO15,{0}^FD{1}^FS");
            // Five columns at x 40, 150, 280, 560 and 680; each line fills them from {1} to {5} on
            // a single y.
            linesTemplates.Add(LoadTruckTableHeader, "^CF0,30^FO40,{0}^FDStop #^FS^FO150,{0}^FDDoc #^FS^FO280,{0}^FDCustomer^FS^FO560,{0}^FDPallet^FS^FO680,{0}^FDScanned^FS");
            linesTemplates.Add(LoadTruckTableLine, "^CF0,30^FO40,{0}^FD{1}^FS^FO150,{0}^FD{2}^FS^FO280,{0}^FD{3}^FS^FO560,{0}^FD{4}^FS^FO680,{0}^FD{5}^FS");


        }

        /// <summary>
        /// Each split override only forwards its text and two fixed limits to SplitText. The two
        /// limits are equal except in CompanyNameSplit (12, 27), GetOrderCommentSplit (22, 36) and
        /// GetOrderDetailCommentSplit (9, 36).
        /// </summary>
        protected override IList<string> GetDetailsRowsSplitProductName(string name)
        {
            var lines = SplitText(name, 18, 18);
            return lines;
        }

        protected override IList<string> GetTransferSplitProductName(string name)
        {
            var lines = SplitText(name, 25, 25);
            return lines;
        }

        protected override IList<string> GetBottomTextSplitText()
        {
            var lines = SplitText("", 50, 50);
            return lines;
        }

        protected override IList<string> GetOrderCommentSplit(string name)
        {
            var lines = SplitText(name, 22, 36);
            return lines;
        }

        protected override IList<string> GetOrderDetailCommentSplit(string name)
        {
            var lines = SplitText(name, 9, 36);
            return lines;
        }


        /// <summary>
        /// Fixed values for this printer: 31 for the bold font and 62, exactly twice that, for the
        /// normal font.
        /// </summary>
        protected override int WidthForBoldFont
        {
            get
            {
                int WidthForBoldFont = 31;
                return WidthForBoldFont;
            }
        }

        protected override int WidthForNormalFont
        {
            get
            {
                int WidthForNormalFont = 62;
                return WidthForNormalFont;
            }
        }



        protected override IList<string> CompanyNameSplit(string name)
        {
            var lines = SplitText(name, 12, 27);
            return lines;
        }

        protected override IList<string> GetDetailsRowsSplitProductNameLabel(string name)
        {
            var lines = SplitText(name, 16, 16);
            return lines;
        }

        protected override IList<string> GetDetailsRowsSplitProductNameIR(string name)
        {
            var lines = SplitText(name, 30, 30);
            return lines;
        }

        /// <summary>
        /// Uses 50 for both limits, the same pair GetBottomTextSplitText passes, against 12 and 27
        /// in CompanyNameSplit.
        /// </summary>
        protected override IList<string> NewCompanyNameSplit(string name)
        {
            var lines = SplitText(name, 50, 50);
            return lines;
        }

    }
}
