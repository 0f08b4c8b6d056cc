/*
 * Pallet record with reference number, creation location and time, and comment; string fields
 * start empty.
 */
using System;

namespace DrameTia
{
	public class InventoryPallet : Java.Lang.Object
	{
		public int Id { get; set; }
		public string RefNumber { get; set; }
		public int CreatedLocationId { get; set; }
		public DateTime CreatedOn { get; set; }
		public string Comment { get; set; }

		public InventoryPallet()
		{
			RefNumber = "";
			Comment = "";
		}
	}
}
