/*
 * Process-wide cache of units of measure, guarded by locking on the list itself. UnitsOfM returns
 * a copy, so callers can enumerate it while other threads add or clear units.
 */
using System.Collections.Generic;
using System.Linq;

namespace DrameTia
{
	public class UnitOfMeasure : Java.Lang.Object
	{
		static readonly List<UnitOfMeasure> units = new List<UnitOfMeasure>();

		public int Id { get; set; }
		public string Name { get; set; }
		public float Conversion { get; set; }
		public string FamilyId { get; set; }
		public bool IsBase { get; set; }
		public bool IsDefault { get; set; }
		public string OriginalId { get; set; }
		public bool IsActive { get; set; }
		public bool DefaultPurchase { get; set; }

		public UnitOfMeasure()
		{
			Name = "";
			FamilyId = "";
			OriginalId = "";
			// A new unit converts at a factor of 1 unless it is set otherwise.
			Conversion = 1;
		}

		public static List<UnitOfMeasure> UnitsOfM
		{
			get
			{
				lock (units)
				{
					return units.ToList();
				}
			}
		}

		public static void Clear()
		{
			lock (units)
			{
				units.Clear();
			}
		}

		public static void AddNewUnit(UnitOfMeasure uom)
		{
			lock (units)
			{
				// Any unit with the same Id is replaced, so the cache holds at most one unit per
				// Id.
				units.RemoveAll(x => x.Id == uom.Id);
				units.Add(uom);
			}
		}

		public static UnitOfMeasure Find(int id)
		{
			lock (units)
			{
				// Returns null for an unknown id, and callers such as CheckInExDetail.Deserialize
				// store that null as is.
				return units.FirstOrDefault(x => x.Id == id);
			}
		}

		public override string ToString()
		{
			return Name;
		}
	}
}
