/*
 * Holds fields decoded from a scanned barcode. CreateDecoder picks the concrete decoder from the
 * barcode type and falls back to Code128Decoder for any type other than QR, GS1 or GS128. The
 * defaults start with empty site text and IsValid set to true.
 */
using System;

namespace DrameTia
{
    public class BarcodeDecoder : Java.Lang.Object
    {
        public int ProductId { get; set; }
        public string SiteCode { get; set; }
        public string SiteName { get; set; }
        public int SiteId { get; set; }
        public int POId { get; set; }
        public string Data { get; set; }
        public int ToteId { get; set; }
        public string QRUniqueId { get; set; }
        public int Soli { get; set; }
        public int PackId { get; set; }

        public BarcodeDecoder(string s)
            : this()
        {
            Data = s;
        }
        public BarcodeDecoder()
        {
            SiteCode = "";
            SiteName = "";
            QRUniqueId = "";
            IsValid = true;
        }

        /// <summary>
        /// True once any site code, site name or positive site id has been filled in. With the
        /// constructor defaults it stays false.
        /// </summary>
        public bool IsBin { get { return !string.IsNullOrEmpty(SiteCode) || !string.IsNullOrEmpty(SiteName) || SiteId > 0; } }

        public bool IsValid { get; set; }

        public static BarcodeDecoder CreateDecoder(string s, BarcodeType barcodeType)
        {
            if (barcodeType == BarcodeType.QR)
                return new QRContainer(s);

            if (barcodeType == BarcodeType.GS1)
                return new GS1Decoder(s);

            if (barcodeType == BarcodeType.GS128)
                return new GS1_128Decoder(s);

            return new Code128Decoder(s);
        }
    }
}
