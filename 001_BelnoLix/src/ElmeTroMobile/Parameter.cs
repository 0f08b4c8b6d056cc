/*
 * Maps one row of the SQLite Parameter table. Its flags mark whether a parameter is mandatory,
 * orders stock for FIFO, is shown, or is used when scanning. Find hands the lookup by Id to
 * DatabaseEx.
 */
using System;

using SQLite;

namespace DrameTia
{
	[Table("Parameter")]
	public class Parameter
	{
		[PrimaryKey, Column("Id")]
		public int Id { get; set; }
		[Column("Name")]
		public string Name { get; set; }
		[Column("TypeId")]
		public int TypeId { get; set; }

		/// <summary>
		/// Not a column: it casts the stored TypeId to the enum on every read, so an unlisted
		/// number gives an unnamed enum value, not an error.
		/// </summary>
		[Ignore]
		public ParameterType Type { get { return (ParameterType)TypeId; } }
		[Column("IsMandatory")]
		public bool IsMandatory { get; set; }
		[Column("UsedForFifo")]
		public bool UsedForFifo { get; set; }
		[Column("IsVisible")]
		public bool IsVisible { get; set; }
		[Column("UsedForScan")]
		public bool UsedForScan { get; set; }
		[Column("Extrafields")]
		public string Extrafields { get; set; }

		/// <summary>
		/// Text columns start as empty strings, not null.
		/// </summary>
		public Parameter()
		{
			Name = "";
			Extrafields = "";
		}

		public static Parameter Find(int id)
		{
			return DatabaseEx.GetParameter(id);
		}
	}
}
