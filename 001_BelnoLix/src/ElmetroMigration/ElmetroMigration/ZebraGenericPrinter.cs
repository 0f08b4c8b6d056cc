/*
 * Builds the table of printer command templates and the text-splitting limits for a four-inch
 * label layout, on top of a generic base printer. FillDictionary stores one format string per
 * template key in the inherited linesTemplates dictionary. The base code presumably fills these
 * strings with string.Format-style arguments, usually a vertical dot position plus the text for
 * each field. The overrides supply the widths this layout passes to the inherited SplitText, and
 * the character widths for the two font sizes used in the templates.
 */
using System.Collections.Generic;

namespace DrameTia
{
	public class ZebraFourInchesPrinter: ZebraGenericPrinter
	{
		/// <summary>
		/// Uses Dictionary.Add, so calling this twice on the same dictionary throws
		/// ArgumentException on the first repeated key. The same happens if two of the inherited
		/// key constants share a value. Each template is a sequence of ^FO x,y field origins
		/// followed by ^FD data closed by ^FS, with x fixed here and y taken from a placeholder.
		/// </summary>
		public override void FillDictionary()
		{
			// {0} and {2} are separate y values, so the title and the date can sit on different
			// rows. The date uses the smaller 18,10 font at x=505.
			linesTemplates.Add(OrderHeaderTitle1, "^FO40,{0}^ADN,36,20^FD{1}^FS^FO505,{2}^ADN,18,10^FDDate: {3}^FS");
			linesTemplates.Add(OrderHeaderTitle2, "^FO40,{0}^ADN,36,20^FD{1}: {2}^FS");
			// Here the placeholder order is reversed: {0} is the text and {1} the y position. The
			// same holds for HeaderName, HeaderAddr, HeaderPhone and OrderHeaderClientName, so
			// arguments must be passed in that order for these keys.
			linesTemplates.Add(HeaderNameShipDate, "^FO40,{1}^ADN,36,20^FD{0}^FS^FO445,{2}^ADN,18,10^FDShip Date: {3}^FS");
			linesTemplates.Add(HeaderName, "^FO40,{1}^ADN,36,20^FD{0}^FS");
			linesTemplates.Add(HeaderAddr, "^FO40,{1}^ADN,18,10^FD{0}^FS");
			linesTemplates.Add(HeaderPhone, "^FO40,{1}^ADN,18,10^FD{0}^FS");
			linesTemplates.Add(OrderHeaderTo, "^FO40,{0}^ADN,36,20^FD{1}^FS");
			linesTemplates.Add(OrderHeaderClientName, "^FO40,{1}^ADN,36,20^FD{0}^FS");
			// ^BUN prints a UPC-A barcode 40 dots high, with {1} as the barcode data rather than
			// readable text.
			linesTemplates.Add(OrderDetailsLineUPC, "^FO40,{0}^BUN,40^FD{1}^FS");
			linesTemplates.Add(OrderDetailsLineLot, "^FO40,{0}^ADN,18,10^FD{1}^FS");
			linesTemplates.Add(OrderDetailsTotalSep, "^FO40,{0}^ADN,18,10^FD{1}^FS");
			// {0} appears four times, so the label and the three totals print on one row, at
			// x=200, 500, 600 and 700.
			linesTemplates.Add(OrderDetailsTotals18, "^FO200,{0}^ADN,18,10^FDTotal QTY: ^FS^FO500,{0}^ADN,18,10^FD{1}^FS^FO600,{0}^ADN,18,10^FD{2}^FS^FO700,{0}^ADN,18,10^FD{3}^FS");
			linesTemplates.Add(FooterSignatureLine, "^FO40,{0}^ADN,18,10^FD----------------------------^FS");
			linesTemplates.Add(FooterSignatureText, "^FO40,{0}^ADN,18,10^FDSignature^FS");
			// Prints a single space, which reserves a row of the normal font without visible text.
			linesTemplates.Add(FooterSpaceSignatureText, "^FO40,{0}^ADN,18,10^FD ^FS");
			linesTemplates.Add(FooterBottomText, "^FO40,{0}^ADN,18,10^FD{1}^FS");
			linesTemplates.Add(ParLevelDetailsHeader, "^FO40,{0}^ADN,18,10^FDProduct^FS^FO500,{0}^ADN,18,10^FDPar Level^FS^FO650,{0}^ADN,18,10^FDTransferred^FS");
			linesTemplates.Add(ParLevelDetailsLine, "^FO40,{0}^ADN,18,10^FD{1}^FS^FO500,{0}^ADN,18,10^FD{2}^FS^FO650,{0}^ADN,18,10^FD{3}^FS");
			linesTemplates.Add(ParLevelDetailsTotal, "^FO230,{0}^ADN,36,20^FDTotal: ^FS^FO500,{0}^ADN,36,20^FD{1}^FS^FO650,{0}^ADN,36,20^FD{2}^FS");
			linesTemplates.Add(TransferDetailsHeader, "^FO40,{0}^ABN,22,12^FDProduct^FS^FO550,{0}^ABN,22,12^FDUoM.^FS^FO650,{0}^ABN,22,12^FDTrans.^FS");
			linesTemplates.Add(TransferDetailsLine, "^FO40,{0}^ADN,18,10^FD{1}^FS^FO630,{0}^ADN,18,10^FD{2}^FS");
			linesTemplates.Add(TransferDetailsTotal, "^FO350,{0}^ADN,36,20^FDTotal: ^FS^FO630,{0}^ADN,36,20^FD{1}^FS");
			linesTemplates.Add(TransferFooterSigText, "^FO40,{0}^ADN,18,10^FD{1} Signature^FS");
			linesTemplates.Add(PODetailsHeader, "^FO40,{0}^ADN,18,10^FDProduct^FS^FO500,{0}^ADN,18,10^FDOrd.^FS^FO600,{0}^ADN,18,10^FDRec.^FS^FO700,{0}^ADN,18,10^FDDif.^FS");
			// Uses font B (^ABN) where most detail rows use font D. The second line variant
			// indents its text to x=50.
			linesTemplates.Add(PODetailsLine1, "^FO40,{0}^ABN,18,10^FD{1}^FS^FO500,{0}^ABN,18,10^FD{2}^FS^FS^FO600,{0}^ABN,18,10^FD{3}^FS^FO700,{0}^ABN,18,10^FD{4}^FS");
			linesTemplates.Add(PODetailsLine2, "^FO50,{0}^ADN,18,10^FD{1}^FS^FO500,{0}^ADN,18,10^FD{2}^FS^FS^FO600,{0}^ADN,18,10^FD{3}^FS^FO700,{0}^ADN,18,10^FD{4}^FS");
			linesTemplates.Add(PODetailsLine3, "^FO40,{0}^ABN,18,10^FD{1}^FS");
			linesTemplates.Add(PODetailsFooter, "^FO200,{0}^ADN,18,10^FDTotal QTY: ^FS^FO500,{0}^ADN,18,10^FD{1}^FS^FO600,{0}^ADN,18,10^FD{2}^FS^FO700,{0}^ADN,18,10^FD{3}^FS");
				linesTemplates.Add(LabelProductName, "^FO40,{0}^ADN,45,25^FD{1}^FS");
				linesTemplates.Add(LabelLot, "^FO40,{0}^ADN,45,25^FDLot: {1}^FS");
				linesTemplates.Add(LabelQty, "^FO40,{0}^ADN,45,25^FDQty: {1}^FS");
				linesTemplates.Add(LabelUoM, "^FO40,{0}^ADN,45,25^FDUoM: {1}^FS");
				linesTemplates.Add(LabelDate, "^FO40,{0}^ADN,45,25^FD{1}^FS");
				// ^BQN,2,10 prints a QR code, model 2, at magnification 10. Its data is the
				// literal prefix in the template followed by {1}.
				linesTemplates.Add(LabelQRCode, "^FO40,{0}^BQN,2,10^FD  {1}^FS");
			linesTemplates.Add(IRDetailsHeader, "^FO40,{0}^ABN,22,12^FDProduct^FS^FO550,{0}^ABN,22,12^FDUoM.^FS^FO650,{0}^ABN,22,12^FDRec.^FS");
			linesTemplates.Add(IRDetailsLine1, "^FO40,{0}^ABN,18,10^FD{1}^FS^FO550,{0}^ABN,18,10^FD{2}^FS^FO650,{0}^ABN,18,10^FD{3}^FS");
			linesTemplates.Add(IRDetailsLine2, "^FO50,{0}^ADN,18,10^FD{1}^FS^FO550,{0}^ADN,18,10^FD{2}^FS^FO650,{0}^ADN,18,10^FD{3}^FS");
			linesTemplates.Add(IRDetailsLine3, "^FO40,{0}^ABN,18,10^FD{1}^FS");
			linesTemplates.Add(IRDetailsFooter, "^FO350,{0}^ADN,36,20^FDTotal QTY: ^FS^FO650,{0}^ADN,36,20^FD{1}^FS");
			linesTemplates.Add(InventoryDetailsHeader, "^FO40,{0}^ABN,22,12^FDProduct^FS^FO480,{0}^ABN,22,12^FDOH^FS^FO580,{0}^ABN,22,12^FDCount^FS^FO700,{0}^ABN,22,12^FDDiff^FS");
			linesTemplates.Add(InventoryDetailsLine, "^FO40,{0}^ABN,18,10^FD{1}^FS^FO480,{0}^ABN,18,10^FD{2}^FS^FO580,{0}^ABN,18,10^FD{3}^FS^FO700,{0}^ABN,18,10^FD{4}^FS");
			linesTemplates.Add(InventoryDetailsLine2, "^FO50,{0}^ADN,18,10^FD{1}^FS^FO480,{0}^ADN,18,10^FD{2}^FS^FO580,{0}^ADN,18,10^FD{3}^FS^FO700,{0}^ADN,18,10^FD{4}^FS");
			linesTemplates.Add(InventoryTotals, "^FO200,{0}^ADN,18,10^FDTotal QTY: ^FS^FO480,{0}^ADN,18,10^FD{1}^FS^FO580,{0}^ADN,18,10^FD{2}^FS^FO700,{0}^ADN,18,10^FD{3}^FS");
			// From here on, templates set font 0 with ^CF and a height instead of a per-field ^A
			// command. ^CF changes the default font for the fields that follow it in the same
			// label. Templates that still use ^ADN, such as NewIRTableLineLot, set their font
			// explicitly.
			linesTemplates.Add(PickTicketCategoryName, "^CF0,50^FO40,{0}^FD{1}^FS");
			linesTemplates.Add(PickTicketDate, "^CF0,25^FO40,{0}^FD{1}^FS^FO600,{0}^FD{2}^FS");
			linesTemplates.Add(PickTicketClientName, "^CF0,40^FO40,{0}^FD{1}^FS");
			linesTemplates.Add(PickTicketClientAddr, "^CF0,25^FO40,{0}^FD{1}^FS");
			linesTemplates.Add(PickTicketInvoiceNumber, "^CF0,40^FO40,{0}^FDInvoice #: {1}^FS");
			linesTemplates.Add(PickTicketDriver, "^CF0,40^FO40,{0}^FDDriver: {1}^FS");
			linesTemplates.Add(PickTicketOrderComment, "^CF0,25^FO40,{0}^FDOrder Comment: {1}^FS");
			linesTemplates.Add(PickTicketTableHeader, "^CF0,30^FO40,{0}^FDPRODUCT^FS^FO650,{0}^FDQTY^FS");
			linesTemplates.Add(PickTicketTableLine, "^CF0,25^FO40,{0}^FD{1}^FS^FO650,{0}^FD{2}^FS");
			// The spaces inside the field data keep "Total Qty:" and the value apart within a
			// single field starting at x=460.
			linesTemplates.Add(PickTicketTableTotal, "^CF0,35^FO460,{0}^FDTotal Qty:     {1}^FS");
			linesTemplates.Add(PickTicketTotalQty, "^CF0,50^FO40,{0}^FD{1}^FS");
			linesTemplates.Add(NewOrderHeader, "^CF0,50^FO40,{0}^FD{1}^FS");
			linesTemplates.Add(NewOrderDate, "^CF0,25^FO40,{0}^FD{1}^FS^FO600,{0}^FD{2}^FS");
			linesTemplates.Add(NewOrderCompanyName, "^CF0,40^FO40,{0}^FD{1}^FS");
			linesTemplates.Add(NewOrderCompanyAddr, "^CF0,25^FO40,{0}^FD{1}^FS");
			linesTemplates.Add(NewOrderClientName, "^CF0,40^FO40,{0}^FD{1}^FS");
			linesTemplates.Add(NewOrderPickerName, "^CF0,40^FO40,{0}^FDPicker: {1}^FS");
			linesTemplates.Add(NewOrderClientAddr, "^CF0,25^FO40,{0}^FD{1}^FS");
			linesTemplates.Add(NewOrderPoNumber, "^CF0,40^FO40,{0}^FDPO #: {1}^FS");
			linesTemplates.Add(NewOrderInvoiceNumber, "^CF0,40^FO40,{0}^FDPick Order #: {1}^FS");
			linesTemplates.Add(NewOrderRoute, "^CF0,40^FO40,{0}^FDShip Via: {1}^FS");
			linesTemplates.Add(NewOrderDriver, "^CF0,40^FO40,{0}^FDShip Via: {1}^FS");
			linesTemplates.Add(NewOrderComment, "^CF0,25^FO40,{0}^FDOrder Comment: {1}^FS");
			linesTemplates.Add(NewPickerOrderComment, "^CF0,25^FO40,{0}^FDPicker Comment: {1}^FS");
			linesTemplates.Add(NewOrderFinalDoc, "^CF0,35^FO40,{0}^FD{1}^FS");
			// Six headers at x=40, 340, 440, 530, 620 and 710, but NewOrderTableLine below fills
			// only the first five, up to {5} at x=620.
			linesTemplates.Add(NewOrderTableHeader, "^CF0,30^FO40,{0}^FDPRODUCT^FS^FO340,{0}^FDUOM^FS^FO440,{0}^FDORD.^FS^FO530,{0}^FDPICK.^FS^FO620,{0}^FDDIFF.^FS^FO710,{0}^FDSC.^FS");
			linesTemplates.Add(NewOrderTableLine, "^CF0,25^FO40,{0}^FD{1}^FS^FO340,{0}^FD{2}^FS^FO440,{0}^FD{3}^FS^FO530,{0}^FD{4}^FS^FO620,{0}^FD{5}^FS");
			linesTemplates.Add(NewOrderTableLineLot, "^CF0,20^FO40,{0}^FDLot: {1}^FS");
			linesTemplates.Add(NewOrderTableLineComment, "^CF0,20^FO40,{0}^FDComment: {1}^FS");
			linesTemplates.Add(NewOrderTableLineComment2, "^CF0,20^FO40,{0}^FD         {1}^FS");
			linesTemplates.Add(NewOrderTableTotals, "^CF0,25^FO380,{0}^FDTotals:^FS^FO495,{0}^FD{1}^FS^FO590,{0}^FD{2}^FS^FO680,{0}^FD{3}^FS");
			linesTemplates.Add(NewOrderTotalWeight, "^CF0,40^FO380,{0}^FDTotal Weight: {1}^FS");
			linesTemplates.Add(NewPOVendor, "^CF0,40^FO40,{0}^FDVendor: {1}^FS");
			linesTemplates.Add(NewPOVendorPhone, "^CF0,25^FO40,{0}^FDPhone: {1}^FS");
			linesTemplates.Add(NewPOComment, "^CF0,25^FO40,{0}^FDPO Comment: {1}^FS");
			linesTemplates.Add(NewIRTableHeader, "^CF0,30^FO40,{0}^FDPRODUCT^FS^FO580,{0}^FDUoM^FS^FO680,{0}^FDREC.^FS");
			linesTemplates.Add(NewIRTableLine, "^CF0,25^FO40,{0}^FD{1}^FS^FO580,{0}^FD{2}^FS^FO680,{0}^FD{3}^FS");
			linesTemplates.Add(NewIRTableLineLot, "^FO50,{0}^ADN,18,10^FD{1}^FS^FO580,{0}^ADN,18,10^FD{2}^FS^FO680,{0}^ADN,18,10^FD{3}^FS");
			linesTemplates.Add(NewIRTableTotal, "^CF0,40^FO520,{0}^FDTotal:     {1}^FS");
			// Lot rows use the ^ADN 18,10 font with the name indented to x=50. They line up under
			// the NewOrderTableHeader quantity columns at 440, 530, 620 and 710.
			linesTemplates.Add(NewPOTableLineLot, "^FO50,{0}^ADN,18,10^FD{1}^FS^FO440,{0}^ADN,18,10^FD{2}^FS^FO530,{0}^ADN,18,10^FD{3}^FS^FO620,{0}^ADN,18,10^FD{4}^FS^FO710,{0}^ADN,18,10^FD{5}^FS");
			linesTemplates.Add(NewInventoryTableHeader, "^CF0,30^FO40,{0}^FDPRODUCT^FS^FO480,{0}^FDOH^FS^FO580,{0}^FDCOUNT^FS^FO680,{0}^FDDIFF.^FS");
			linesTemplates.Add(NewInventoryTableLine, "^CF0,30^FO40,{0}^FD{1}^FS^FO480,{0}^FD{2}^FS^FO580,{0}^FD{3}^FS^FO680,{0}^FD{4}^FS");
			linesTemplates.Add(NewInventoryTableTotals, "^CF0,25^FO370,{0}^FDTotals:^FS^FO480,{0}^FD{1}^FS^FO580,{0}^FD{2}^FS^FO680,{0}^FD{3}^FS");
			linesTemplates.Add(NewTransferFromTo, "^CF0,40^FO40,{0}^FD{1}^FS");
			linesTemplates.Add(LoadTruckTableHeader, "^CF0,30^FO40,{0}^FDStop #^FS^FO150,{0}^FDDoc #^FS^FO280,{0}^FDCustomer^FS^FO560,{0}^FDPallet^FS^FO680,{0}^FDScanned^FS");
			linesTemplates.Add(LoadTruckTableLine, "^CF0,30^FO40,{0}^FD{1}^FS^FO150,{0}^FD{2}^FS^FO280,{0}^FD{3}^FS^FO560,{0}^FD{4}^FS^FO680,{0}^FD{5}^FS");
			linesTemplates.Add(NewShipTableHeader, "^CF0,30^FO40,{0}^FDPRODUCT^FS^FO540,{0}^FDUOM.^FS^FO680,{0}^FDQTY.^FS");
			linesTemplates.Add(NewShipTableLine, "^FO40,{0}^ADN,18,10^FD{1}^FS^FO540,{0}^ADN,18,10^FD{2}^FS^FO680,{0}^ADN,18,10^FD{3}^FS");
			linesTemplates.Add(NewShipTableLinePrm, "^CF0,25^FO40,{0}^FD{1}^FS");
			linesTemplates.Add(NewPackNumber, "^CF0,40^FO40,{0}^FDPack #: {1}^FS");
		}

		/// <summary>
		/// The limits in these split overrides are tied to the column x positions in the templates
		/// above. Moving a column may require changing the numbers passed to SplitText.
		/// </summary>
		protected override IList<string> GetDetailsRowsSplitProductName(string name)
		{
			return SplitText(name, 25, 25);
		}

		protected override IList<string> GetTransferSplitProductName(string name)
		{
			return SplitText(name, 45, 45);
		}
		protected override IList<string> GetBottomTextSplitText()
		{
			// Ignores any caller text and always splits an empty string, so this layout's bottom
			// text depends only on what SplitText returns for empty input.
			return SplitText("", 50, 50);
		}
		protected override IList<string> GetOrderCommentSplit(string name)
		{
			// The two limits differ (22 and 36) for comment text, which follows a label prefix in
			// the NewOrderComment template.
			return SplitText(name, 22, 36);
		}

		protected override IList<string> GetOrderDetailCommentSplit(string name)
		{
			// The first limit is 9 against 36 for the rest, the tightest first value in this
			// class.
			return SplitText(name, 9, 36);
		}

		protected override int WidthForBoldFont
		{
			get
			{
				// 31 is half of 62 for the normal font. That 2:1 ratio matches the 20-dot and
				// 10-dot character widths of the ^ADN 36,20 and 18,10 sizes used in the templates.
				int result = 31;
				return result;
			}
		}

		protected override int WidthForNormalFont
		{
			get
			{
				int result = 62;
				return result;
			}
		}

		protected override IList<string> CompanyNameSplit(string name)
		{
			// Company names get 12 and 29; NewCompanyNameSplit below uses 50 for both.
			return SplitText(name, 12, 29);
		}

		protected override IList<string> GetDetailsRowsSplitProductNameLabel(string name)
		{
			// 16 is the smallest limit here, matching the large 45,25 ^ADN font of the Label
			// templates.
			return SplitText(name, 16, 16);
		}

		protected override IList<string> GetDetailsRowsSplitProductNameIR(string name)
		{
			// IR detail rows use 40 and 55, wider than the 25 used for ordinary detail rows.
			return SplitText(name, 40, 55);
		}

		protected override IList<string> NewCompanyNameSplit(string name)
		{
			return SplitText(name, 50, 50);
		}
	}
}
