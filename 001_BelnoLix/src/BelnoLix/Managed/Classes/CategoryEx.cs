/*
 * Category row mapped to the SQLite Category table, with static accessors that delegate to
 * DatabaseEx.
 */
using System.Collections.Generic;
using SQLite;

namespace DrameTia
{
	[Table("Category")]
	public class CategoryEx : Java.Lang.Object
	{
		[PrimaryKey, Column("Id")]
		public int Id { get; set; }

		[Column("Name")]
		public string Name { get; set; }

		[Column("ParentId")]
		public int ParentId { get; set; }

		public CategoryEx()
		{
			Name = "";
		}

		/// <summary>
		/// Each read calls DatabaseEx.GetCategories again; nothing is cached here.
		/// </summary>
		public static List<CategoryEx> Categories
		{
			get { return DatabaseEx.GetCategories(); }
		}

		public static CategoryEx Find(int id)
		{
			return DatabaseEx.GetCategory(id);
		}
	}
}
