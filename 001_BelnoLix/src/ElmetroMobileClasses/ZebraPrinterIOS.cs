/*
 * Turns receipts, orders, route returns, packing slips and item labels into ZPL text and hands
 * each finished string to PrintIt. Each document printer builds its rows in order, threading a
 * running y coordinate by ref through the header, detail and footer builders. Once all rows are
 * built, the final y plus 60 goes into StartLabel, which is inserted at the front, and EndLabel
 * closes the string. Item labels instead fill placeholders in a stored ZPL template. Print
 * failures are logged, and most public methods report them as false rather than throwing.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace DrameTia
{
	/// <summary>
	/// Shared ZPL layout for Zebra printers. The row builders are virtual, so derived printers can
	/// change single sections while keeping the y-coordinate bookkeeping the entry points rely on.
	/// </summary>
	public abstract class ZebraGenericPrinter : ZebraPrinter
	{
        /// <summary>
        /// Prints a UPC-A barcode (^BU, 80 dots high, origin 100,50) straight from the given
        /// digits. Any error is logged and swallowed, so the caller gets no failure signal.
        /// </summary>
        public override void PrintUpc(string upc)
        {
            try
            {
                string lines = string.Format("^XA^FO100,50^BUN,80^FD{0}^FS^XZ", upc);
                PrintIt(lines);
            }
            catch (Exception ex)
            {
                Logger.CreateLog(ex);
            }
        }

        /// <summary>
        /// Starts from a built-in Code 128 layout (^BC, 130 dots high) and swaps in the raw ZPL of
        /// the configured template's ProdUpc label when one exists. Unlike CreateLabelByTemplate,
        /// it does not fall back to template 0.
        /// </summary>
        public override void PrintBarcode(string text)
        {
            string lines = "^XA^FO100,30^BCN,130^FD[BARCODE]^FS^XZ";
            ZebraLabelTemplate template = ZebraLabelTemplate.Find(Config.ZebraLabelTemplateId);
            if (template != null)
            {
                ZebraLabel label = template.ZebraLabels.FirstOrDefault(x => x.LabelType == ZebraLabelType.ProdUpc);
                if (label != null)
                {

                    lines = label.RawZebraLabel;
                }
            }

            try
            {
                // The [BARCODE] token must appear in whichever layout was chosen; if a template
                // label lacks it, the text is never printed.
                PrintIt(lines.Replace("[BARCODE]", text));
            }
            catch (Exception ex)
            {
                Logger.CreateLog(ex);
            }
        }

        /// <summary>
        /// Word-wraps text greedily: the first output line holds up to firstLine characters, later
        /// lines hold up to otherLines. Example: "red big apple" with 8 and 8 gives "red big" then
        /// "apple". A word longer than the limit still gets a line of its own. Empty text gives an
        /// empty list.
        /// </summary>
        protected static IList<string> SplitText(string text, int firstLine, int otherLines)
        {
            var words = text.Split(' ');
            var lines = new List<string>();
            var length = 0;
            // Only an initial capacity hint; the builder grows as needed.
            var builder = new StringBuilder(otherLines * 2);
            var max = firstLine;
            var first = true;

            foreach (var word in words)
            {
                // The test leaves out the joining space, but since it is strict, a line ends at no
                // more than max characters (for example, 4 + 3 < 8 gives a line of 8). The length
                // == 0 case lets an over-long word start a line.
                if (length + word.Length < max || length == 0)
                {
                    // Back-to-back spaces yield empty words, which still append a space here, so
                    // runs of spaces are kept inside a line.
                    if (length != 0)
                    {
                        builder.Append(" ");
                        builder.Append(word);
                        // Counts the separating space so the next width check includes it.
                        length++;
                    }
                    else
                    {
                        builder.Append(word);
                    }

                    length += word.Length;
                }
                else
                {
                    // Flushes the current line and starts the next one with the word that did not
                    // fit.
                    lines.Add(builder.ToString());

                    builder.Remove(0, builder.Length);
                    builder.Append(word);
                    length = word.Length;

                    // Only the first flush switches the limit, so firstLine applies to exactly one
                    // line.
                    if (first)
                    {
                        max = otherLines;

                        first = false;
                    }
                }
            }

            // Emits the last partial line. A text made only of an empty word leaves length at 0
            // and adds nothing.
            if (length > 0)
            {
                lines.Add(builder.ToString());
            }
            return lines;
        }

        protected virtual IEnumerable<string> GetCompanyRows(ref int startIndex)
        {
            try
            {
                var list = new List<string>();
                List<string> names = NewCompanyNameSplit(CompanyInfo.SelectedCompany.CompanyName).ToList();
                foreach (string name in names)
                {
                    list.Add(string.Format(CultureInfo.InvariantCulture,
                        linesTemplates[NewOrderCompanyName], startIndex, name));
                    startIndex += 40;
                }
                list.Add(string.Format(CultureInfo.InvariantCulture,
                    linesTemplates[NewOrderCompanyAddr], startIndex, CompanyInfo.SelectedCompany.CompanyAddress1));
                startIndex += 25;
                // Address 2 is trimmed before the length test, so a value of only spaces takes up
                // no row.
                if (CompanyInfo.SelectedCompany.CompanyAddress2.Trim().Length > 0)
                {
                    list.Add(string.Format(CultureInfo.InvariantCulture,
                        linesTemplates[NewOrderCompanyAddr], startIndex, CompanyInfo.SelectedCompany.CompanyAddress2));
                    startIndex += 25;
                }
                return list;
            }
            catch (Exception ex)
            {
                // Logs and rethrows, so a failure here aborts the whole document. The catch in the
                // calling print method then logs it again.
                Logger.CreateLog(ex);
                throw;
            }
            
        }

        /// <summary>
        /// Adds the signature area: a 100-dot gap, the signature line, the caption 12 dots below
        /// it, then 100 more dots before the trailing text. In total startIndex moves by 212.
        /// </summary>
        protected virtual IEnumerable<string> GetFooterRows(ref int startIndex)
        {
            var list = new List<string>();
            startIndex += 100;
            list.Add(string.Format(CultureInfo.InvariantCulture, linesTemplates[FooterSignatureLine], startIndex));
            startIndex += 12;
            list.Add(string.Format(CultureInfo.InvariantCulture, linesTemplates[FooterSignatureText], startIndex));
            startIndex += 100;
            list.Add(string.Format(CultureInfo.InvariantCulture, linesTemplates[FooterSpaceSignatureText], startIndex));
            return list;
        }

        /// <summary>
        /// Renders every detail through the template and joins the results into one job, then sends
        /// that job copies times. Zero or negative copies prints nothing and returns true.
        /// </summary>
        public override bool PrintLabel(List<LabelEx> details, ZebraLabelType labelType, int copies)
        {
            List<string> lines = new List<string>();

            foreach (var detail in details)
            {

                // Exceptions thrown while building a label, such as a malformed length setting,
                // escape this method, because only the PrintIt loop is guarded.
                string line = CreateLabelByTemplate(detail, labelType);

                lines.Add(line);
            }

            var builder = new StringBuilder();
            foreach (var str in lines)
            {
                builder.Append(str);
            }

            while (copies > 0)
            {
                // If sending fails partway through, the copies already sent stay printed and the
                // method returns false.
                try
                {
                    var printLabel = builder.ToString();
                    PrintIt(printLabel);
                    copies--;
                }
                catch (Exception ex)
                {
                    Logger.CreateLog(ex);
                    return false;
                }
            }
            return true;
        }

        #region Print Lable

        /// <summary>
        /// Fills the placeholders of the stored ZPL label that matches the requested type, from the
        /// configured template or, failing that, template 0. It returns an empty string when no
        /// template or matching label exists. The replacement order matters: row lengths are read
        /// from the partly filled output, and [QRCOMP] is computed after [QR] is set.
        /// </summary>
        private string CreateLabelByTemplate(LabelEx labelDetail, ZebraLabelType type)
        {
            ZebraLabelTemplate template = ZebraLabelTemplate.Find(Config.ZebraLabelTemplateId);
            if (template == null)
            {
                template = ZebraLabelTemplate.Find(0);
            }
            if (template != null)
            {
                ZebraLabel label = template.ZebraLabels.FirstOrDefault(x => x.LabelType == type);
                if (label == null)
                {
                    return string.Empty;
                }

                string output = label.RawZebraLabel;
                // product name
                int productNameCount = 3;
                try
                {
                    // If this call throws, the catch leaves the default count of 3 in place.
                    productNameCount = Regex.Matches(output, @"[PRODUCT").Count;
                }
                catch
                { }
                // Reads the wrap width from a ProdLength setting in the template's ^FX comment; it
                // falls back to 16.
                int productLenth = GetProductLenght(output);
                List<string> productRows = SplitText(labelDetail.ProductName, productLenth, productLenth).ToList();
                // Wrapped rows beyond productNameCount are dropped. Slots with no row are blanked
                // so no literal [PRODUCTn] reaches the printer.
                for (int i = 0; i < productNameCount; i++)
                {
                    string fieldName = "[PRODUCT" + i + "]";
                    string value = i < productRows.Count ? productRows[i] : string.Empty;
                    output = output.Replace(fieldName, value);
                }

                output = output.Replace("[UPC]", labelDetail.UPC);

                //qty
                output = output.Replace("[QTY]", labelDetail.Qty.ToString());

                if (!string.IsNullOrEmpty(labelDetail.UoM))
                {
                    output = output.Replace("[UOM]", labelDetail.UoM);
                }
                else
                {
                    // With no UoM, removes the whole "UoM: [UOM]" caption. If the template spells
                    // it any other way, the [UOM] token is left in the output.
                    output = output.Replace("UoM: [UOM]", "");
                }


                //parameters
                int parameterCount = 7;
                try
                {
                    parameterCount = Regex.Matches(output, @"[PARAMETER").Count;
                }
                catch
                { }

                // Writes into the caller's ParameterValues, so the added entries stay on
                // labelDetail. The ContainsKey checks stop a second call from adding them twice.
                if (!string.IsNullOrEmpty(labelDetail.SalesOrder) && !labelDetail.ParameterValues.ContainsKey("Order"))
                {
                    labelDetail.ParameterValues.Add("Order", labelDetail.SalesOrder);
                }

                if (!string.IsNullOrEmpty(labelDetail.SalesOrder))
                {
                    // The key name depends on BrarenoCustomization, and it is only added when a
                    // sales order is present. The shipment number is stored even if it is empty.
                    if (!labelDetail.ParameterValues.ContainsKey(Config.BrarenoCustomization ? "Job" : "Shipment"))
                    {
                        labelDetail.ParameterValues.Add(Config.BrarenoCustomization ? "Job" : "Shipment", labelDetail.ShipmentNumber);
                    }
                }

                // Slot i takes the i-th entry in ParameterValues' enumeration order and prints it
                // as "key: value". Slots past the last entry are blanked, and entries past
                // parameterCount are not printed.
                for (int i = 0; i < parameterCount; ++i)
                {
                    string fieldName = "[PARAMETER" + i + "]";
                    if (labelDetail.ParameterValues.Count <= i)
                    {
                        output = output.Replace(fieldName, "");
                    }
                    else
                    {
                        var kvp = labelDetail.ParameterValues.ElementAt(i);
                        var key = kvp.Key;
                        // Under BrarenoCustomization, "Vendor Part" is shown with the shorter
                        // caption "VP #". The stored key is not changed.
                        if (Config.BrarenoCustomization && key == "Vendor Part")
                        {
                            key = "VP #";
                        }
                        output = output.Replace(fieldName, string.Format("{0}: {1}", key, kvp.Value));
                    }
                }


                output = output.Replace("[QR]", labelDetail.QR);


                // client
                int clientRowCount = 3;
                try
                {
                    clientRowCount = Regex.Matches(output, @"[CLIENT").Count;
                }
                catch
                { }
                // Same lookup as for the product, keyed by ClientLength, with a default of 16.
                int clientLenght = GetClientLenght(output);
                List<string> clientRows = SplitText(labelDetail.ClientName, clientLenght, clientLenght).ToList();
                for (int i = 0; i < clientRowCount; i++)
                {
                    string fieldName = "[CLIENT" + i + "]";
                    string value = i < clientRows.Count ? clientRows[i] : string.Empty;
                    output = output.Replace(fieldName, value);
                }


                //address1
                output = output.Replace("[ADDRESS1]", labelDetail.ClientAddress1);

                //address2
                output = output.Replace("[ADDRESS2]", labelDetail.ClientAddress2);

                //order number
                if (!string.IsNullOrEmpty(labelDetail.OrderNumber))
                {
                    output = output.Replace("[ORDER]", labelDetail.OrderNumber);
                }
                else
                {
                    // Removes the full caption when there is no order number. Ship date and driver
                    // below follow the same rule, so the template must use these exact captions
                    // for the removal to happen.
                    output = output.Replace("Order #: [ORDER]", "");
                }

                //order date
                if (!string.IsNullOrEmpty(labelDetail.OrderShipDate))
                {
                    output = output.Replace("[SHIPDATE]", labelDetail.OrderShipDate);
                }
                else
                {
                    output = output.Replace("Ship Date: [SHIPDATE]", "");
                }

                if (!string.IsNullOrEmpty(labelDetail.Driver))
                {
                    output = output.Replace("[DRIVER]", labelDetail.Driver);
                }
                else
                {
                    output = output.Replace("Driver: [DRIVER]", "");
                }

                output = output.Replace("[USER]", Config.SalesmanName);

                output = output.Replace("[COMMENT]", labelDetail.Comment);


                // Picks a value for [QRCOMP] from the QR text length: up to 30 gives 6, 31–60
                // gives 5, 61–100 gives 4, 101–140 gives 3, 141–259 gives 2, and 260 or more gives
                // 1. Example: a 75-character QR gives 4.
                int qrComp = 6;
                if (labelDetail.QR.Length <= 30)
                    qrComp = 6;
                else if (labelDetail.QR.Length > 30 && labelDetail.QR.Length <= 60)
                    qrComp = 5;
                else if (labelDetail.QR.Length > 60 && labelDetail.QR.Length <= 100)
                    qrComp = 4;
                else if (labelDetail.QR.Length > 100 && labelDetail.QR.Length <= 140)
                    qrComp = 3;
                else if (labelDetail.QR.Length > 140 && labelDetail.QR.Length < 260)
                    qrComp = 2;
                else
                    qrComp = 1;
                output = output.Replace("[QRCOMP]", qrComp.ToString());


                // text
                int textRowCount = 2;
                try
                {
                    textRowCount = Regex.Matches(output, @"[TEXT").Count;
                }
                catch
                { }
                // Same lookup as for the product, keyed by TextLength, with a default of 16.
                int textLenght = GetTextLenght(output);
                List<string> textRows = SplitText(labelDetail.Text, textLenght, textLenght).ToList();
                for (int i = 0; i < textRowCount; i++)
                {
                    string fieldName = "[TEXT" + i + "]";
                    string value = i < textRows.Count ? textRows[i] : string.Empty;
                    output = output.Replace(fieldName, value);
                }
                return output;

            }
            else
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Parses the template's first field: it takes the text before the first ^FS, then the part
        /// after its first ^FX, splits it on commas, and reads the number after '=' in the first
        /// ProdLength token. Example: "^XA^FXProdLength=20,ClientLength=18^FS" gives 20. An empty
        /// token ends the search early. A value that is not an integer makes Convert.ToInt32 throw.
        /// </summary>
        private int GetProductLenght(string format)
        {
            int result = 16;
            var first = format.Split(new string[] { "^FS" }, StringSplitOptions.None);
            // Without any ^FX before the first ^FS, only one part remains and the default 16 is
            // returned.
            first = first[0].Split(new string[] { "^FX" }, StringSplitOptions.None);
            if (first.Length > 1)
            {
                first = first[1].Split(new char[] { ',' }, StringSplitOptions.None);
                foreach (string s in first)
                {
                    if (string.IsNullOrEmpty(s))
                        break;

                    if (s.StartsWith("ProdLength"))
                    {
                        string[] vals = s.Split(new char[] { '=' }, StringSplitOptions.None);
                        result = Convert.ToInt32(vals[1]);
                        break;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Same parsing as GetProductLenght, but keyed by ClientLength.
        /// </summary>
        private int GetClientLenght(string format)
        {
            int result = 16;
            var first = format.Split(new string[] { "^FS" }, StringSplitOptions.None);
            first = first[0].Split(new string[] { "^FX" }, StringSplitOptions.None);
            if (first.Length > 1)
            {
                first = first[1].Split(new char[] { ',' }, StringSplitOptions.None);
                foreach (string s in first)
                {
                    if (string.IsNullOrEmpty(s))
                        break;

                    if (s.StartsWith("ClientLength"))
                    {
                        string[] vals = s.Split(new char[] { '=' }, StringSplitOptions.None);
                        result = Convert.ToInt32(vals[1]);
                        break;
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Same parsing as GetProductLenght, but keyed by TextLength.
        /// </summary>
        private int GetTextLenght(string format)
        {
            int result = 16;
            var first = format.Split(new string[] { "^FS" }, StringSplitOptions.None);
            first = first[0].Split(new string[] { "^FX" }, StringSplitOptions.None);
            if (first.Length > 1)
            {
                first = first[1].Split(new char[] { ',' }, StringSplitOptions.None);
                foreach (string s in first)
                {
                    if (string.IsNullOrEmpty(s))
                        break;

                    if (s.StartsWith("TextLength"))
                    {
                        string[] vals = s.Split(new char[] { '=' }, StringSplitOptions.None);
                        result = Convert.ToInt32(vals[1]);
                        break;
                    }
                }
            }
            return result;
        }
        #endregion Print Lable

        #region PO
        /// <summary>
        /// Prints an item receipt. Rows start at y = 123, and StartLabel is built last because it
        /// takes the final y plus 60, which is only known after every section has run.
        /// </summary>
        public override bool PrintPOEx(ItemReceiptEx po, string sort)
        {
            List<string> lines = new List<string>();

            int y = 80;
            y += 43;
            lines.AddRange(GetHeaderRows(ref y, po));
            lines.AddRange(GetDetailsRows(ref y, po, sort));
            lines.Add(EndLabel);
            lines.Insert(0, string.Format(CultureInfo.InvariantCulture, StartLabel, y + 60));

            var builder = new StringBuilder();
            foreach (string str in lines)
            {
                builder.Append(str);
            }

            try
            {
                string printLines = builder.ToString();
                PrintIt(printLines);
                return true;
            }
            catch (Exception ex)
            {
                Logger.CreateLog(ex);
                return false;
            }
        }

        /// <summary>
        /// Receipt header: a title and the receipt number, each left-padded to 27 characters for
        /// rough centering ("Item Receipt" gets 15 leading spaces), then the print time, company
        /// block, vendor, vendor phone if present, PO number and comment.
        /// </summary>
        protected virtual IEnumerable<string> GetHeaderRows(ref int startIndex, ItemReceiptEx po)
        {
            List<string> list = new List<string>();
            startIndex += 10;
            string title = "Item Receipt";
            title = title.PadLeft(27, ' ');
            list.Add(string.Format(CultureInfo.InvariantCulture,
                linesTemplates[NewOrderHeader], startIndex, title));
            startIndex += 60;

            string number = "# " + po.ItemReceiptNumber;
            number = number.PadLeft(27, ' ');

            list.Add(string.Format(CultureInfo.InvariantCulture,
                linesTemplates[NewOrderHeader], startIndex, number));
            startIndex += 60;

            // DateTime.Now.ToString() uses the current culture; the invariant culture given to the
            // outer string.Format does not affect it.
            string date = "Printed Date: " + DateTime.Now.ToString();
            string shipDate = "";

            list.Add(string.Format(CultureInfo.InvariantCulture,
                linesTemplates[NewOrderDate], startIndex, date, shipDate));
            startIndex += 60;

            list.AddRange(GetCompanyRows(ref startIndex));
            startIndex += 25;

            VendorEx vendor = po.Vendor;

            list.Add(string.Format(CultureInfo.InvariantCulture,
                linesTemplates[NewPOVendor], startIndex, vendor.Name));
            startIndex += 40;
            if (vendor.ContactPhone != "")
            {
                list.Add(string.Format(CultureInfo.InvariantCulture,
                    linesTemplates[NewPOVendorPhone], startIndex, vendor.ContactPhone));
                startIndex += 25;
            }
            // Adds 25 more dots whether or not the phone row was printed.
            startIndex += 25;


            list.Add(string.Format(CultureInfo.InvariantCulture,
                linesTemplates[NewOrderPoNumber], startIndex, po.PoNumber));
            startIndex += 40;

            list.Add(string.Format(CultureInfo.InvariantCulture,
                linesTemplates[NewPOComment], startIndex, po.Comment));
            startIndex += 25;
            return list;
        }

        /// <summary>
        /// Receipt table: for each product, wrapped name rows with ordered, received and pending on
        /// the first row only; then one row per received line (damage flag, lot, quantity with UoM,
        /// scanned Y/N) and any wrapped comment. It ends with a separator and the footer.
        /// </summary>
        protected virtual IEnumerable<string> GetDetailsRows(ref int startIndex, ItemReceiptEx po, string sort)
        {
            List<string> list = new List<string>();
            startIndex += 20;

            var separator = "";
            separator = separator.PadLeft(62, '-');

            var format = linesTemplates[NewOrderTableHeader];
            // Reuses the order table header and only renames the PICK. column to REC.
            format = format.Replace("PICK.", "REC.");

            list.Add(string.Format(CultureInfo.InvariantCulture,
                format, startIndex));
            startIndex += 35;

            list.Add(string.Format(CultureInfo.InvariantCulture,
                linesTemplates[OrderDetailsTotalSep], startIndex, separator));

            startIndex += 25;

            foreach (ItemReceiptMasterDetailEx detail in po.Details)
            {
                var i = 0;
                var productNameSplit = GetDetailsRowsSplitProductName(detail.Product.Name);
                foreach (var pname in productNameSplit)
                {
                    if (i == 0)
                    {
                        var uom = detail.UoM != null ? detail.UoM.Name : "";
                        var diff = detail.Pending;
                        // Pending is clamped at zero, so over-received items show 0 rather than a
                        // negative difference.
                        diff = diff > 0 ? diff : 0;

                        list.Add(string.Format(CultureInfo.InvariantCulture,
                            linesTemplates[NewOrderTableLine], startIndex, pname,
                            uom, detail.TotalOrdered, detail.TotalReceived, diff));
                    }
                    else
                    {
                        // Continuation rows of a wrapped name leave the numeric columns blank so
                        // that quantities show once per product.
                        list.Add(string.Format(CultureInfo.InvariantCulture,
                            linesTemplates[NewOrderTableLine], startIndex, pname,
                            "", "", "", ""));
                    }
                    i++;
                    startIndex += 25;
                }

                startIndex += 5;

                foreach (ItemReceiptDetailEx poDetail in detail.Details)
                {
                    string damaged = "";

                    if (poDetail.Damaged)
                    {
                        damaged += "DMG  ";
                    }
                    if (!string.IsNullOrEmpty(poDetail.Lot))
                    {
                        damaged += "Lot: " + poDetail.Lot;
                    }

                    string foundUom = poDetail.UoM != null ? poDetail.UoM.Name : "";

                    list.Add(string.Format(CultureInfo.InvariantCulture,
                        linesTemplates[NewPOTableLineLot], startIndex, damaged, "",
                        poDetail.Received.ToString() + " " + foundUom, "", poDetail.Scanned ? "Y" : "N"));
                    startIndex += 25;

                    if (!string.IsNullOrEmpty(poDetail.Comment))
                    {
                        var first = true;
                        foreach (string part in GetOrderDetailCommentSplit(poDetail.Comment))
                        {
                            // Only the first wrapped piece carries the "Comment: " prefix; the
                            // rest continue below it.
                            if (first)
                            {
                                list.Add(string.Format(CultureInfo.InvariantCulture,
                                    linesTemplates[OrderDetailsLineLot], startIndex,
                                    "Comment: " + part));
                                startIndex += 25;
                                first = false;
                            }
                            else
                            {
                                list.Add(string.Format(CultureInfo.InvariantCulture,
                                    linesTemplates[OrderDetailsLineLot], startIndex,
                                    part));
                                startIndex += 25;
                            }
                        }
                    }
                }
                startIndex += 10;
            }

            list.Add(string.Format(CultureInfo.InvariantCulture,
                linesTemplates[OrderDetailsTotalSep], startIndex, separator));
            startIndex += 25;
            // Extra 43-dot gap before the signature footer, on top of the 25 after the separator.
            startIndex += 43;
            list.AddRange(GetFooterRows(ref startIndex));
            return list;
        }
        #endregion PO

        #region Order
        /// <summary>
        /// Prints a packing slip for an order. Rows start at y = 116; the rest matches PrintPOEx,
        /// including building StartLabel last from the final y plus 60.
        /// </summary>
        public override bool PrintOrderEx(OrderEx order, string sort, int userId)
        {
            List<string> lines = new List<string>();

            int y = 80;
            y += 36;
            lines.AddRange(GetHeaderRows(ref y, order, userId));
            lines.AddRange(GetDetailsRows(ref y, order, sort, userId));
            lines.Add(EndLabel);
            lines.Insert(0, string.Format(CultureInfo.InvariantCulture, StartLabel, y + 60));

            var builder = new StringBuilder();
            foreach (string str in lines)
            {
                builder.Append(str);
            }

            try
            {
                string printLines = builder.ToString();
                PrintIt(printLines);
                return true;
            }
            catch (Exception ex)
            {
                Logger.CreateLog(ex);
                return false;
            }
        }

        /// <summary>
        /// Order header: a padded "Packing Slip" title, print time and optional ship date, company
        /// block, client name, order number and the configured salesman as picker. Ship via, order
        /// comment and picker comment each get a 40-dot row only when they are non-empty.
        /// </summary>
        protected virtual IEnumerable<string> GetHeaderRows(ref int startIndex, OrderEx order, int userId)
        {
            List<string> list = new List<string>();
            startIndex += 10;
            string title = "Packing Slip";
            title = title.PadLeft(27, ' ');
            list.Add(string.Format(CultureInfo.InvariantCulture,
                linesTemplates[NewOrderHeader], startIndex, title));
            startIndex += 60;

            string date = "Printed Date: " + DateTime.Now.ToString();
            string shipDate = "";
            // DateTime.MinValue stands for "no ship date", so the ship date text stays empty.
            if (order.ShipDate != DateTime.MinValue)
            {
                shipDate = "Ship Date: " + order.ShipDate.ToShortDateString();
            }
            list.Add(string.Format(CultureInfo.InvariantCulture,
                linesTemplates[NewOrderDate], startIndex, date, shipDate));
            startIndex += 60;

            list.AddRange(GetCompanyRows(ref startIndex));
            startIndex += 25;

            string clientName = order.ClientName;
            // Cuts the client name to at most 50 characters so it fits on one row.
            clientName = clientName.Substring(0, clientName.Length > 50 ? 50 : clientName.Length);

            list.Add(string.Format(CultureInfo.InvariantCulture,
                linesTemplates[NewOrderClientName], startIndex, clientName));
            startIndex += 40;

            // An extra 25-dot gap after the client row, so the block below it starts 65 dots lower
            // in total.
            startIndex += 25;

            var template = linesTemplates[NewOrderInvoiceNumber];

            list.Add(string.Format(CultureInfo.InvariantCulture,
                template, startIndex, order.OrderNumber));
            startIndex += 40;
            string pickerName = Config.SalesmanName;

            list.Add(string.Format(CultureInfo.InvariantCulture,
                linesTemplates[NewOrderPickerName], startIndex, pickerName));
            startIndex += 40;

            if (!string.IsNullOrEmpty(order.ShipVia))
            {
                list.Add(string.Format(CultureInfo.InvariantCulture,
                    linesTemplates[NewOrderDriver], startIndex, order.ShipVia));
                startIndex += 40;
            }

            if (!string.IsNullOrEmpty(order.Comment))
            {
                list.Add(string.Format(CultureInfo.InvariantCulture,
                    linesTemplates[NewOrderComment], startIndex, order.Comment));
                startIndex += 40;
            }

            if (!string.IsNullOrEmpty(order.PickerComment))
            {
                list.Add(string.Format(CultureInfo.InvariantCulture,
                    linesTemplates[NewPickerOrderComment], startIndex, order.PickerComment));
                startIndex += 40;
            }
            return list;
        }

        /// <summary>
        /// Order table: wrapped product rows with ordered, picked and their difference, then the
        /// pick lines of each product. Then come the closing separator, the rows from GetTotalRows
        /// and the footer.
        /// </summary>
        protected virtual IEnumerable<string> GetDetailsRows(ref int startIndex, OrderEx order, string sort, int userId)
        {
            List<string> list = new List<string>();
            startIndex += 20;

            var separator = "";
            separator = separator.PadLeft(62, '-');

            list.Add(string.Format(CultureInfo.InvariantCulture,
                linesTemplates[NewOrderTableHeader], startIndex));
            startIndex += 35;

            list.Add(string.Format(CultureInfo.InvariantCulture,
                linesTemplates[OrderDetailsTotalSep], startIndex, separator));

            startIndex += 25;

            foreach (OrderDetailMasterEx detail in order.Details)
            {
                var i = 0;
                var productNameSplit = GetDetailsRowsSplitProductName(detail.Product.Name);
                foreach (var pname in productNameSplit)
                {
                    if (i == 0)
                    {
                        var uom = detail.UoM != null ? detail.UoM.Name : "";
                        // Not clamped, unlike the receipt table, so over-picking prints a negative
                        // difference.
                        var diff = detail.OrderedQty - detail.PickedQty;

                        list.Add(string.Format(CultureInfo.InvariantCulture,
                            linesTemplates[NewOrderTableLine], startIndex, pname,
                            uom, detail.OrderedQty, detail.PickedQty, diff));
                    }
                    else
                    {
                        list.Add(string.Format(CultureInfo.InvariantCulture,
                            linesTemplates[NewOrderTableLine], startIndex, pname,
                            "", "", "", ""));
                    }
                    i++;
                    startIndex += 25;
                }

                startIndex += 5;

                // Pick lines print only when the product has UoM family entries.
                if (detail.Product.UoMFamily.Count > 0)
                {
                    foreach (var oDetail in detail.Details.Where(x => x.Qty > 0))
                    {
                        // A userId of 0 prints every picker's lines with a "Picker: " prefix. Any
                        // other id prints only that picker's lines, without the prefix. The name
                        // shown is always Config.SalesmanName, not the id stored on the line.
                        if (userId == 0 || oDetail.PickerId == userId)
                        {
                            string picker = Config.SalesmanName;

                            string pickerText = userId == 0 ? "Picker: " + picker : "";

                            list.Add(string.Format(CultureInfo.InvariantCulture,
                               linesTemplates[NewPOTableLineLot], startIndex, pickerText + "  Bin: " + oDetail.SourceSite.Name, "", "",
                               "", ""));
                            startIndex += 25;

                            var strDetailUom = oDetail.UoM != null ? oDetail.UoM.Name : "";

                            string parameters = oDetail.ParameterValuesToString();

                            list.Add(string.Format(CultureInfo.InvariantCulture,
                                linesTemplates[NewPOTableLineLot], startIndex, parameters, "",
                                oDetail.Qty.ToString() + " " + strDetailUom, "", oDetail.Scanned ? "Y" : "N"));
                            // Each pick line takes two rows: the bin row moves y by 25 and the
                            // parameter/quantity row by 30.
                            startIndex += 30;
                        }
                    }
                }
                startIndex += 10;
            }

            list.Add(string.Format(CultureInfo.InvariantCulture,
                linesTemplates[OrderDetailsTotalSep], startIndex, separator));
            startIndex += 25;
            list.AddRange(GetTotalRows(ref startIndex, order));
            startIndex += 43;
            list.AddRange(GetFooterRows(ref startIndex));
            return list;
        }

        /// <summary>
        /// Returns no rows here; because it is virtual, a derived printer can add totals between
        /// the closing separator and the footer.
        /// </summary>
        protected virtual IEnumerable<string> GetTotalRows(ref int startIndex, OrderEx order)
        {
            return new List<string>(); ;
        }
        #endregion Order

        #region RoutReturn
        /// <summary>
        /// Prints a route return. The header rows are written as inline ZPL (^CF0 font at x = 40),
        /// not from linesTemplates. All lines from every return are then flattened into one table,
        /// followed by two signature areas: a driver signature and the standard caption.
        /// </summary>
        public override bool PrintRouteReturn(RouteReturnEx returns)
        {
            List<string> lines = new List<string>();
            int y = 80;
            lines.Add(string.Format("^CF0,45^FO40,{0}^FDRoute Return^FS", y));
            y += 70;

            // The creation date uses the invariant culture, so it prints the same way on every
            // device locale.
            lines.Add(string.Format("^CF0,25^FO40,{0}^FD{1}^FS", y, returns.DateCreated.ToString(CultureInfo.InvariantCulture)));
            y += 30;

            lines.Add(string.Format("^CF0,25^FO40,{0}^FDUser: {1}^FS", y, Config.SalesmanName));
            y += 30;

            lines.Add(string.Format("^CF0,25^FO40,{0}^FDTruck: {1}^FS", y, returns.Site.Name));
            y += 30;

            y += 43;
            lines.AddRange(GetCompanyRows(ref y));
            y += 43;

            List<RouteReturnDetailEx> details = new List<RouteReturnDetailEx>();

            foreach (RouteReturnLine line in returns.Details)
            {
                details.AddRange(line.Details);
            }

            lines.AddRange(GetRouteReturnLines(ref y, details));

            y += 43;
            y += 100;
            lines.Add(string.Format(CultureInfo.InvariantCulture, linesTemplates[FooterSignatureLine], y));
            y += 12;
            lines.Add(string.Format(CultureInfo.InvariantCulture, linesTemplates[FooterBottomText], y, "Driver Signature"));
            y += 43;
            y += 100;
            lines.Add(string.Format(CultureInfo.InvariantCulture, linesTemplates[FooterSignatureLine], y));
            y += 12;
            lines.Add(string.Format(CultureInfo.InvariantCulture, linesTemplates[FooterSignatureText], y));

            lines.Add(EndLabel);


            // The final y plus 60 is formatted into StartLabel only after every row, including
            // both signature areas, has advanced y.
            lines.Insert(0, string.Format(CultureInfo.InvariantCulture, StartLabel, y + 60));


            var builder = new StringBuilder();
            foreach (string str in lines)
            {
                builder.Append(str);
            }


            try
            {
                string printLines = builder.ToString();
                PrintIt(printLines);
                return true;
            }
            catch (Exception ex)
            {
                Logger.CreateLog(ex);
                return false;
            }
        }

        /// <summary>
        /// Builds the return table. The order header is relabeled so its last two columns read UOM
        /// and QTY; each row then puts the UoM and quantity in those columns, with optional
        /// lot/expiry and location rows.
        /// </summary>
        private IEnumerable<string> GetRouteReturnLines(ref int startY, List<RouteReturnDetailEx> details)
        {
            List<string> list = new List<string>();
            string separator = "";
            separator = separator.PadLeft(62, '-');
            string template = linesTemplates[NewOrderTableHeader];
            // The order of these replacements matters: the original UOM column is cleared before
            // PICK. is renamed to UOM, otherwise the new label would be removed too.
            template = template.Replace("UOM", "");
            template = template.Replace("ORD.", "");
            template = template.Replace("PICK.", "UOM");
            template = template.Replace("DIFF.", "QTY");
            list.Add(string.Format(CultureInfo.InvariantCulture,
                template, startY));

            startY += 25;
            list.Add(string.Format(CultureInfo.InvariantCulture,
                linesTemplates[OrderDetailsTotalSep], startY, separator));
            startY += 25;

            foreach (RouteReturnDetailEx detail in details)
            {
                var i = 0;
                var productNameSplit = GetDetailsRowsSplitProductName(detail.Product.Name);
                foreach (var pname in productNameSplit)
                {
                    if (i == 0)
                    {
                        var uom = detail.UoM != null ? detail.UoM.Name : "";


                        // The UoM goes in the fourth slot and the quantity in the fifth, to match
                        // the relabeled header; the first two value columns stay empty.
                        list.Add(string.Format(CultureInfo.InvariantCulture,
                            linesTemplates[NewOrderTableLine], startY, pname,
                            "", "", uom, detail.Qty));
                    }
                    else
                    {
                        list.Add(string.Format(CultureInfo.InvariantCulture,
                            linesTemplates[NewOrderTableLine], startY, pname,
                            "", "", "", ""));
                    }
                    i++;
                    startY += 25;
                }


                if (!string.IsNullOrEmpty(detail.Lot))
                {
                    var lot = "Lot: " + detail.Lot + "  Exp. Date: " + detail.LotExpiration.ToShortDateString();

                    list.Add(string.Format(CultureInfo.InvariantCulture,
                            linesTemplates[NewPOTableLineLot], startY, lot, "", "",
                            "", ""));

                    startY += 25;
                }

                // The location row is always printed, even for items without a lot.
                list.Add(string.Format(CultureInfo.InvariantCulture,
                            linesTemplates[NewPOTableLineLot], startY, "Location: " + detail.Site.Name, "", "",
                            "", ""));
                startY += 25;

                startY += 10;
            }

            list.Add(string.Format(CultureInfo.InvariantCulture,
                linesTemplates[OrderDetailsTotalSep], startY, separator));
            startY += 25;

            return list;
        }
        #endregion RoutReturn


        #region PackingSlip
        /// <summary>
        /// Prints a packing slip for a shipment. The layout flow is the same as PrintPOEx, and
        /// StartLabel gets the final y plus 60.
        /// </summary>
        public override bool PrintPackingSlip(ShipOrder order)
        {
            List<string> lines = new List<string>();

            int y = 80;
            y += 36;
            lines.AddRange(GetHeaderRows(ref y, order));
            lines.AddRange(GetDetailsRows(ref y, order));
            lines.Add(EndLabel);
            lines.Insert(0, string.Format(CultureInfo.InvariantCulture, StartLabel, y + 60));

            var builder = new StringBuilder();
            foreach (string str in lines)
            {
                builder.Append(str);
            }

            try
            {
                string printLines = builder.ToString();
                PrintIt(printLines);
                return true;
            }
            catch (Exception ex)
            {
                Logger.CreateLog(ex);
                return false;
            }
        }

        /// <summary>
        /// Shipment header: title, print time and optional ship date, a QR code holding
        /// "PackIdKey=" plus the pack id, company block, reference number and ship-via name when
        /// present.
        /// </summary>
        protected virtual IEnumerable<string> GetHeaderRows(ref int startIndex, ShipOrder order)
        {
            List<string> list = new List<string>();
            startIndex += 10;

            string title = "Packing Slip";
            title = title.PadLeft(27, ' ');
            list.Add(string.Format(CultureInfo.InvariantCulture,
                linesTemplates[NewOrderHeader], startIndex, title));
            startIndex += 60;

            string date = "Printed Date: " + DateTime.Now.ToString();
            string shipDate = "";
            if (order.ShipDate != DateTime.MinValue)
            {
                shipDate = "Ship Date: " + order.ShipDate.ToShortDateString();
            }
            list.Add(string.Format(CultureInfo.InvariantCulture,
                linesTemplates[NewOrderDate], startIndex, date, shipDate));
            startIndex += 40;

            list.Add(string.Format(CultureInfo.InvariantCulture,
                @"^FO300,{0}^BQN,2,8^FD   {1}^FS", startIndex, "PackIdKey=" + order.PackId.ToString()));
            startIndex += 200;

            list.AddRange(GetCompanyRows(ref startIndex));
            startIndex += 25;

            string template = linesTemplates[NewPackNumber];

            list.Add(string.Format(CultureInfo.InvariantCulture,
                template, startIndex, order.RefNumber));
            startIndex += 40;

            if (order.ShipVia != null)
            {
                list.Add(string.Format(CultureInfo.InvariantCulture,
                    linesTemplates[NewOrderDriver], startIndex, order.ShipVia.Name));
                startIndex += 40;
            }

            return list;
        }

        /// <summary>
        /// Shipment table: product names wrapped at 30 characters with UoM and quantity on the
        /// first row, then one row listing the visible parameters. It ends with the closing
        /// separator and the footer.
        /// </summary>
        protected virtual IEnumerable<string> GetDetailsRows(ref int startIndex, ShipOrder order)
        {
            List<string> list = new List<string>();
            startIndex += 20;

            var separator = "";
            separator = separator.PadLeft(62, '-');

            list.Add(string.Format(CultureInfo.InvariantCulture,
                linesTemplates[NewShipTableHeader], startIndex));
            startIndex += 35;

            list.Add(string.Format(CultureInfo.InvariantCulture,
                linesTemplates[OrderDetailsTotalSep], startIndex, separator));

            startIndex += 25;

            foreach (ShipOrderDetail detail in order.Details)
            {
                var i = 0;
                foreach (string pname in SplitText(detail.Product.Name, 30, 30))
                {
                    if (i == 0)
                    {
                        var uom = detail.UoM != null ? detail.UoM.Name : "";

                        list.Add(string.Format(CultureInfo.InvariantCulture,
                            linesTemplates[NewShipTableLine], startIndex, pname,
                            uom, detail.Qty));
                    }
                    else
                    {
                        list.Add(string.Format(CultureInfo.InvariantCulture,
                            linesTemplates[NewShipTableLine], startIndex, pname,
                            "", ""));
                    }
                    i++;
                    startIndex += 25;
                }

                startIndex += 5;

                var detailParameters = "";
                // Only parameters whose Parameter.IsVisible is true are listed, joined with ", ".
                foreach (ParameterValue parameter in detail.ParameterValues)
                {
                    if (parameter.Parameter.IsVisible)
                    {
                        if (!string.IsNullOrEmpty(detailParameters))
                        {
                            detailParameters += ", ";
                        }
                        detailParameters += parameter.ToString();
                    }
                }
                // The parameter row is added even when no visible parameter exists, so each
                // product always takes at least one extra 25-dot row.
                list.Add(string.Format(CultureInfo.InvariantCulture,
                    linesTemplates[NewShipTableLinePrm], startIndex, detailParameters));
                startIndex += 25;

                startIndex += 10;
            }

            list.Add(string.Format(CultureInfo.InvariantCulture,
                linesTemplates[OrderDetailsTotalSep], startIndex, separator));
            startIndex += 25;
            // The footer follows the separator directly, without the 43-dot gap that the order and
            // receipt tables add.
            list.AddRange(GetFooterRows(ref startIndex));
            return list;
        }
        #endregion PackingSlip
    }
}
