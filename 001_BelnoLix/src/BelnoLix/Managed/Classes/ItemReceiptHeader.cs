/*
 * Receipt header records held in one shared static list; new headers default to the ItemReceipt
 * type and empty strings.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace DrameTia
{
	public class ItemReceiptHeader : Java.Lang.Object
	{
		public static List<ItemReceiptHeader> List { get; } = new List<ItemReceiptHeader>();

		public string UniqueId { get; set; }
		public int VendorId { get; set; }
		public DateTime CreatedOn { get; set; }
		public string TransactionNumber { get; set; }
		public int SiteId { get; set; }
		public EntityTypeEx Type { get; set; }

		public ItemReceiptHeader()
		{
			UniqueId = "";
			TransactionNumber = "";
			Type = EntityTypeEx.ItemReceipt;
		}

		/// <summary>
		/// Returns a new filtered list, which is empty when the vendor has no headers.
		/// </summary>
		public static List<ItemReceiptHeader> GetItemReceiptForVendor(int vendorId)
		{
			return List.Where(x => x.VendorId == vendorId).ToList();
		}
	}
}
