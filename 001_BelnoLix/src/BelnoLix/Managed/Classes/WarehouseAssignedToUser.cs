/*
 * Warehouse entry for the current user in one shared static list, with flags for current and
 * selected.
 */
using System.Collections.Generic;

namespace DrameTia
{
	public class WarehouseAssignedToUser : Java.Lang.Object
	{
		public static List<WarehouseAssignedToUser> List { get; } = new List<WarehouseAssignedToUser>();

		public int Id { get; set; }
		public string Name { get; set; }
		public bool CurrentWarehouse { get; set; }
		public bool Selected { get; set; }

		public WarehouseAssignedToUser()
		{
			Name = "";
		}
	}
}
