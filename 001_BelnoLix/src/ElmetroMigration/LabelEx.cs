/*
 * Builds printable label data from receipt lines, check-ins, transfers, products, site inventory
 * and sites. Each constructor first chains to the parameterless one, so every string starts empty
 * and ParameterValues exists. It then copies the product name, code, UPC, quantity and unit name,
 * and adds the sales order and shipment number for allocated products. Non-empty parameter values
 * are flattened into a name-to-text dictionary, with date values turned into short date strings.
 * QR comes from QRContainer.ToString for the source, or is a SITEID= string for a site. LotInfo
 * separately holds a lot's quantity, codes and dates.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace DrameTia
{
	/// <summary>
	/// Derives from Java.Lang.Object so instances can be passed where the Android binding expects
	/// Java objects.
	/// </summary>
	public class LabelEx : Java.Lang.Object
	{
		public string QR { get; set; }		
		public string ProductName { get; set; }
		public string ProductNickName { get; set; }
		public string UPC { get; set; }

		public double Qty { get; set; }

		public string UoM { get; set; }
		public string PONumber { get; set; }
		public string ClientName { get; set; }
		public string ClientAddress1 { get; set; }
		public string ClientAddress2 { get; set; }
		public string OrderNumber { get; set; }
		public string OrderShipDate { get; set; }
		public string Driver { get; set; }
		public string User { get; set; }
		public string Comment { get; set; }
		public int Count { get; set; }
		public string SalesOrder { get; set; }
		public string ShipmentNumber { get; set; }
		public string Text { get; set; }
		public Dictionary<string, string> ParameterValues { get; set; }

		/// <summary>
		/// QR is left null and Qty and Count stay zero here. Only the other constructors fill QR.
		/// </summary>
		public LabelEx()
		{
			ProductName = "";
			ProductNickName = "";
			UPC = "";
			UoM = "";
			PONumber = "";
			ClientName = "";
			ClientAddress1 = "";
			ClientAddress2 = "";
			OrderNumber = "";
			OrderShipDate = "";
			Driver = "";
			User = "";
			Comment = "";
			SalesOrder = "";
			ShipmentNumber = "";
			Text = "";
			ParameterValues = new Dictionary<string, string>();
		}

		public LabelEx(ItemReceiptEx ir, ItemReceiptDetailEx item)
			: this()
		{			
			ProductName = item.Product.Name;
			ProductNickName = item.Product.Code;
			UPC = item.Product.UPC;
			// The label quantity is the line's Received amount, not an ordered amount.
			Qty = item.Received;
			// A null unit yields an empty name instead of a dereference.
			UoM = item.UoM != null ? item.UoM.Name : "";
			PONumber = ir.PoNumber;
			OrderNumber = ir.SalesOrderNumber;

			if (item.Product.ItemType == ProductType.Allocated)
			{
				SalesOrder = ir.SalesOrderNumber;
				ShipmentNumber = ir.ShipmentNumber;
			}
			else if (item.Product.ItemType == ProductType.Non_Inventory && !string.IsNullOrEmpty(item.ItemDescription)) 
			{
				// A non-inventory item with a description prints that description in place of the
				// product name.
				ProductName = item.ItemDescription;
			}

			// Null or empty values are skipped. A date parameter holds ticks as a decimal string,
			// so Convert.ToInt64 and new DateTime(ticks) rebuild the date, and ToShortDateString
			// formats it in the current culture. A non-numeric date value throws FormatException,
			// and two parameters with the same name make Dictionary.Add throw ArgumentException.
			foreach (var pv in item.ParameterValues) 
			{
				if (!string.IsNullOrEmpty(pv.Value)) {
					if (pv.Parameter.Type == ParameterType.Date) {
						var date = new DateTime(Convert.ToInt64(pv.Value));
						ParameterValues.Add (pv.Parameter.Name, date.ToShortDateString());
					} else {
						ParameterValues.Add (pv.Parameter.Name, pv.Value);
					}
				}
			}

			if (!string.IsNullOrEmpty (item.Lot)) {
				// The lot is added under "Lot" only when no parameter name matches "lot" ignoring
				// case. For example, an existing "LOT" parameter keeps its value and item.Lot is
				// not added.
				var key = ParameterValues.Keys.FirstOrDefault (x => x.ToLower () == "lot");
				if (key == null) {
					ParameterValues.Add ("Lot", item.Lot);
				}
			}

			// The receipt-line QR also carries the receipt's sales order number.
			QRContainer qr = new QRContainer(item, ir.SalesOrderNumber);
			QR = qr.ToString();
		}

		/// <summary>
		/// Follows the receipt-line steps, but takes the quantity from QtyToTransfer, adds no lot
		/// entry and builds the QR from the check-in alone.
		/// </summary>
		public LabelEx(CheckInExDetail checkIn)
			: this()
		{
			ProductName = checkIn.Product.Name;
			ProductNickName = checkIn.Product.Code;
			UPC = checkIn.Product.UPC;
			Qty = checkIn.QtyToTransfer;
			UoM = checkIn.UoM != null ? checkIn.UoM.Name : "";

			if (checkIn.Product.ItemType == ProductType.Allocated)
			{
				SalesOrder = checkIn.SalesOrder;
				ShipmentNumber = checkIn.ShipmentNumber;
			}

			foreach (var pv in checkIn.ParameterValues) 
			{
				if (!string.IsNullOrEmpty(pv.Value)) {
					if (pv.Parameter.Type == ParameterType.Date) {								
						var date = new DateTime(Convert.ToInt64(pv.Value));
						ParameterValues.Add (pv.Parameter.Name, date.ToShortDateString());
					} else {
						ParameterValues.Add (pv.Parameter.Name, pv.Value);
					}
				}
			}

			QRContainer qr = new QRContainer(checkIn);
			QR = qr.ToString();
		}

		/// <summary>
		/// Mirrors the check-in constructor for a transfer.
		/// </summary>
		public LabelEx(TransferEx transfer)
			: this()
		{						
			ProductName = transfer.Product.Name;
			ProductNickName = transfer.Product.Code;
			UPC = transfer.Product.UPC;
			Qty = transfer.QtyToTransfer;
			UoM = transfer.UoM != null ? transfer.UoM.Name : "";

			if (transfer.Product.ItemType == ProductType.Allocated)
			{
				SalesOrder = transfer.SalesOrder;
				ShipmentNumber = transfer.ShipmentNumber;
			}

			foreach (var pv in transfer.ParameterValues) 
			{
				if (!string.IsNullOrEmpty(pv.Value)) {
					if (pv.Parameter.Type == ParameterType.Date) {								
						var date = new DateTime(Convert.ToInt64(pv.Value));
						ParameterValues.Add (pv.Parameter.Name, date.ToShortDateString());
					} else {
						ParameterValues.Add (pv.Parameter.Name, pv.Value);
					}
				}
			}

			QRContainer qr = new QRContainer(transfer);
			QR = qr.ToString();
		}

		public LabelEx(ProductEx product, double qty, UnitOfMeasure uom, List<ParameterValue> parameters, string qrUniqueId)
			: this()
		{						
			ProductName = product.Name;
			ProductNickName = product.Code;
			UPC = product.UPC;
			Qty = qty;
			UoM = uom != null ? uom.Name : "";						

			foreach (var pv in parameters)
			{
				if (!string.IsNullOrEmpty(pv.Value)) {
					if (pv.Parameter.Type == ParameterType.Date) {
						var date = new DateTime(Convert.ToInt64(pv.Value));
						ParameterValues.Add (pv.Parameter.Name, date.ToShortDateString());
					} else {
						ParameterValues.Add (pv.Parameter.Name, pv.Value);
					}
				}
			}

			QRContainer qr = new QRContainer(product, qty, qrUniqueId);
			QR = qr.ToString();
		}

		/// <summary>
		/// Differs from the previous constructor only by setting SalesOrder, whatever the item
		/// type. The QR is built from the same product, quantity and unique id, so the sales order
		/// is not in it.
		/// </summary>
		public LabelEx(ProductEx product, double qty, UnitOfMeasure uom, List<ParameterValue> parameters, string qrUniqueId, string salesOrder)
			: this()
		{						
			ProductName = product.Name;
			ProductNickName = product.Code;
			UPC = product.UPC;
			Qty = qty;
			UoM = uom != null ? uom.Name : "";			
			SalesOrder = salesOrder;

			foreach (var pv in parameters)
			{
				if (!string.IsNullOrEmpty(pv.Value)) {
					if (pv.Parameter.Type == ParameterType.Date) {
						var date = new DateTime(Convert.ToInt64(pv.Value));
						ParameterValues.Add (pv.Parameter.Name, date.ToShortDateString());
					} else {
						ParameterValues.Add (pv.Parameter.Name, pv.Value);
					}
				}
			}

			QRContainer qr = new QRContainer(product, qty, qrUniqueId);
			QR = qr.ToString();
		}

		/// <summary>
		/// UoM is never set here, so it keeps the empty string from the default constructor.
		/// </summary>
		public LabelEx(SiteInventoryEx inventory)
			: this()
		{						
			ProductName = inventory.Product.Name;
			ProductNickName = inventory.Product.Code;
			UPC = inventory.Product.UPC;
			Qty = inventory.Qty;

			if (inventory.Product.ItemType == ProductType.Allocated)
			{
				SalesOrder = inventory.SalesOrder;
				ShipmentNumber = inventory.ShipmentNumber;
			}

			foreach (var pv in inventory.ParameterValues) 
			{
				if (!string.IsNullOrEmpty(pv.Value)) {
					if (pv.Parameter.Type == ParameterType.Date) {								
						var date = new DateTime(Convert.ToInt64(pv.Value));
						ParameterValues.Add (pv.Parameter.Name, date.ToShortDateString());
					} else {
						ParameterValues.Add (pv.Parameter.Name, pv.Value);
					}
				}
			}

			QRContainer qr = new QRContainer(inventory);
			QR = qr.ToString();
		}

		public LabelEx(SiteEx site)
			: this()
		{								
			Text = site.Name;

			// Only Text and QR are filled. For example, an Id whose ToString gives 42 yields QR
			// "SITEID=42".
			QR = "SITEID=" + site.Id.ToString();			
		}
	}

	/// <summary>
	/// Only the string fields are initialised. Both DateTime properties start at DateTime.MinValue
	/// until they are assigned.
	/// </summary>
	internal class LotInfo : Java.Lang.Object
	{
		public double Qty { get; set; }
		public string Lot { get; set; }
		public DateTime ExpirationDate { get; set; }
		public string MfgLot { get; set; }
		public DateTime MfgDate { get; set; }		

		public LotInfo()
		{
			Lot = "";
			MfgLot = "";
		}
	}
}
