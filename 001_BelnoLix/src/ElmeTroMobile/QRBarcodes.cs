/*
 * Reads and writes the key=value text carried in QR codes, in the form "key=value|key=value|". The
 * string constructor parses scanned text into the inherited BarcodeDecoder fields. The other
 * constructors fill ProductId and QRUniqueId from a receipt line, check-in, transfer, product or
 * inventory record, and copy Soli only when the product is Allocated. ToString writes those three
 * fields back in the same format, and the result parses back into the same three values.
 */
using System;

namespace DrameTia
{
	public class QRContainer : BarcodeDecoder
	{
		/// <summary>
		/// Parse matches keys case-insensitively. It recognises only the site code, site name, site
		/// Id, PO, product, tote, QR, pack and SOLI keys, and passes over pairs with any other key.
		/// </summary>
		public const string SiteCodeKey = "bin";
		public const string SiteNameKey = "binname";
		public const string SiteIdKey = "siteid";
		public const string POIdKey = "poid";
		public const string PalletRefKey = "PalletRef";
		public const string TruckIdKey = "TruckId";
		public const string ProductIdKey = "ProductIdKey";
		public const string LotKey = "LotKey";
		public const string QtyKey = "QtyKey";
		public const string UoMIdKey = "UoMIdKey";
		public const string WeightKey = "WeightKey";
		public const string LotExpKey = "LotExpKey";
		public const string MfgLotKey = "MfgLotKey";
		public const string MfgDateKey = "MfgDateKey";
		public const string ToteIdKey = "ToteIdKey";
		public const string JobNumberKey = "JobNumberKey";
		public const string QRKey = "QRKey";
		public const string PackIdKey = "PackIdKey";
		public const string SoliKey = "SoliKey";


		public QRContainer(string data)
			: base(data)
		{
			Parse(data);
		}

		public QRContainer(ItemReceiptDetailEx item, string salesOrder)
		{
			this.ProductId = item.Product.Id;
			this.QRUniqueId = item.QrUniqueId;
			// Soli is carried only for Allocated products.
			if (item.Product.ItemType == ProductType.Allocated)
				Soli = item.Soli;
		}

		public QRContainer(CheckInExDetail checkIn)
		{
			this.ProductId = checkIn.Product.Id;
			this.QRUniqueId = checkIn.QrUniqueId;
			if (checkIn.Product.ItemType == ProductType.Allocated)
				Soli = checkIn.Soli;
		}

		public QRContainer(TransferEx transfer)
		{
			this.ProductId = transfer.Product.Id;
			this.QRUniqueId = transfer.QrUniqueId;
			if (transfer.Product.ItemType == ProductType.Allocated)
				Soli = transfer.Soli;
		}

		public QRContainer(ProductEx product, double qty, string qrUniqueId)
		{
			ProductId = product.Id;
			this.QRUniqueId = qrUniqueId;
		}


		public QRContainer(SiteInventoryEx inventory)
		{
			ProductId = inventory.Product.Id;
			QRUniqueId = inventory.QRUniqueId;
			if (inventory.Product.ItemType == ProductType.Allocated)
				Soli = inventory.Soli;
		}

		void Parse(string data)
		{
			try
			{
				// Example: "ProductIdKey=12|QRKey=ab|" splits into two pairs and an empty trailing
				// part, which the empty check skips.
				var parts = data.Split('|');

				foreach (var part in parts)
				{
					if (!string.IsNullOrEmpty(part))
					{
						var val = part.Split('=');
						// Keys are lower-cased and trimmed, but values are not. A part without "="
						// makes val[1] throw, text after a second "=" is dropped, and a
						// non-numeric value for an integer key makes Convert.ToInt32 throw.
						var key = val[0].ToLower().Trim();
						var v = val[1];

						if (key == SiteCodeKey.ToLower())
							SiteCode = v;
						else if (key == SiteNameKey.ToLower())
							SiteName = v;
						else if (key == SiteIdKey.ToLower())
							SiteId = Convert.ToInt32(v);
						else if (key == POIdKey.ToLower())
							POId = Convert.ToInt32(v);
						else if (key == ProductIdKey.ToLower())
							ProductId = Convert.ToInt32(v);
						else if (key == ToteIdKey.ToLower())
							ToteId = Convert.ToInt32(v);
						else if (key == QRKey.ToLower())
							QRUniqueId = v;
						else if (key == PackIdKey.ToLower())
							PackId = Convert.ToInt32(v);
						else if (key == SoliKey.ToLower())
							Soli = Convert.ToInt32(v);
					}
				}
			}
			catch
			{
				// Any exception marks the container invalid. Fields set from pairs before the
				// failing one keep their values.
				IsValid = false;
			}
		}

		public override string ToString()
		{
			var s = "";

			// A zero Id, an empty QR id and a non-positive Soli are each left out, so a container
			// with none of them gives an empty string.
			if (ProductId != 0)
				s = s + string.Format("{0}={1}|", ProductIdKey, ProductId);

			if (!string.IsNullOrEmpty(QRUniqueId))
				s = s + string.Format("{0}={1}|", QRKey, QRUniqueId);

			if (Soli > 0)
				s = s + string.Format("{0}={1}|", SoliKey, Soli);

			return s;
		}
	}
}
