/*
 * Represents a quantity of one product at one site. It carries QR id, sales order, shipment and
 * pallet details, plus the parameter values recorded for it. Site and Product are resolved from
 * the static SiteEx and ProductEx lookups and then cached. ParameterValueToString builds a
 * multi-line label from visible parameter values, with optional order and shipment lines.
 * ValueForFifo wraps the first FIFO parameter in a MyObject, so inventories can be compared by it
 * as text, whole number or date according to the parameter's type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BelnoLix;
using SQLite;

namespace DrameTia
{
	public class SiteInventoryEx : Java.Lang.Object
	{
		SiteEx site;
		ProductEx product;

		/// <summary>
		/// FIFO key built once. Later changes to ParameterValues are not reflected.
		/// </summary>
		MyObject valueForFF;

		public int Id { get; set; }

		public int Siteid { get; set; }
		public int ProductId { get; set; }
		
		public double Qty { get; set; }
		
		public string QRUniqueId { get; set; }
		public string ExtraFields { get; set; }

		public int Soli { get; set; }
		
		public string SalesOrder { get; set; }
		
		public string ShipmentNumber { get; set; }
		
		public int PalletId { get; set; }
		
		public string PalletNumber { get; set; }
	
		public bool Selected { get; set; }

		/// <summary>
		/// Cached on first read. A missing site gives null, which is not cached, so the lookup
		/// repeats.
		/// </summary>
		public SiteEx Site { get { if (site == null) site = SiteEx.Find(Siteid); return site; } }

		public ProductEx Product { get { if (product == null) product = ProductEx.Find(ProductId); return product; } }

		public List<ParameterValue> ParameterValues { get; set; }

		public SiteInventoryEx()
			: base()
		{
			QRUniqueId = "";
			ExtraFields = "";

			ParameterValues = new List<ParameterValue>();
			SalesOrder = "";
			ShipmentNumber = "";
		}

		/// <summary>
		/// Copies site, product, quantity and QR id. ParameterValues is the same list instance, so
		/// changes to one record's list show in the other. Id, Soli, order, shipment and pallet
		/// fields are not copied.
		/// </summary>
		public SiteInventoryEx(SiteInventoryEx i) : this()
		{
			Siteid = i.Siteid;
			ProductId = i.ProductId;
			Qty = i.Qty;
			QRUniqueId = i.QRUniqueId;
			ParameterValues = i.ParameterValues;
		}

		public string ParameterValueToString(bool includeSO = false, bool inclueShipment = false)
		{
			string s = "";

			foreach (ParameterValue pv in ParameterValues)
			{
				// Hidden parameters are skipped. A newline is added only before the second and
				// later lines, so the text has no leading or trailing break.
				if (pv.Parameter.IsVisible)
				{
					if (!string.IsNullOrEmpty(s))
						s = s + "\n";

					s = s + pv.ToString();
				}
			}


			if (includeSO && !string.IsNullOrEmpty(SalesOrder))
			{
				if (!string.IsNullOrEmpty(s))
					s = s + "\n";

				s = s + "Order #: " + SalesOrder;
			}

			if (inclueShipment && !string.IsNullOrEmpty(ShipmentNumber))
			{
				if (!string.IsNullOrEmpty(s))
					s = s + "\n";

				// Example result: "Lot: A1\nOrder #: 55\nShipment #: S9". The shipment label
				// depends on Config.BrarenoCustomization.
				s = s + (Config.BrarenoCustomization ? "Job #: " : "Shipment #: ") + ShipmentNumber;
			}

			return s;
		}

		public MyObject ValueForFifo
		{
			get
			{
				if (valueForFF == null)
				{
					// Takes the first value whose parameter is used for FIFO. Without one, the key
					// is empty Text, which compares equal to other empty keys.
					var pv = ParameterValues.FirstOrDefault(x => x.Parameter.UsedForFifo);

					if (pv == null)
					{
						valueForFF = new MyObject("", ParameterType.Text);
					}
					else
					{
						valueForFF = new MyObject(pv.Value, pv.Parameter.Type);
					}
				}

				return valueForFF;
			}
		}
	}

	/// <summary>
	/// Sort key that compares according to this instance's parameter type, not the argument's.
	/// </summary>
	public class MyObject : IComparable
	{
		public string value;

		ParameterType type;
		public MyObject(string value, ParameterType type)
		{
			this.value = value;
			this.type = type;
		}

		public int CompareTo(object obj)
		{
			MyObject toCompare = obj as MyObject;

			switch (type)
			{
				case ParameterType.Text:
					return value.CompareTo(toCompare.value);
				case ParameterType.Numeric:
					{
						// Numeric values must be whole numbers within int range; otherwise
						// int.Parse throws.
						return int.Parse(value).CompareTo(int.Parse(toCompare.value));
					}
				case ParameterType.Selection:
					return value.CompareTo(toCompare.value);
				case ParameterType.Date:
					{
						// Both values are stored tick counts, so comparing the DateTimes orders
						// them by time.
						DateTime mine = new DateTime(Convert.ToInt64(value));
						DateTime other = new DateTime(Convert.ToInt64(toCompare.value));

						return mine.CompareTo(other);
					}
			}

			// Any other type reports this object as the smaller one.
			return -1;
		}
	}
}
