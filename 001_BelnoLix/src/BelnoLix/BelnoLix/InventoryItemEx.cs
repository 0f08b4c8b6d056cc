/*
 * Holds one inventory record's product, quantity, weight, lot and manufacturing data as a
 * Java.Lang.Object.
 */
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using System;

namespace BelnoLix
{
	public class InventoryItemEx : Java.Lang.Object
	{
		public int ProductId { get; set; }
		public double Qty { get; set; }
		public double Weight { get; set; }
		/// <summary>
		/// Setter lowercases, so "AB12" is stored as "ab12"; a null value throws.
		/// </summary>
		public string Lot { get { return lot; } set { lot = value.ToLowerInvariant(); } }
		public DateTime LotExp { get; set; }
		public string MfgLot { get; set; }
		public DateTime MfgDate { get; set; }

		string lot = "";

		public InventoryItemEx()
		{
			Lot = "";
			MfgLot = "";
		}
	}
}
