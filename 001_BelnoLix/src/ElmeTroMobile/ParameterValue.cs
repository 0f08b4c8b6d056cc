/*
 * Maps a ParameterValue row, which is the stored text value of one product parameter. It resolves
 * that row to its Parameter definition through DatabaseEx. ToString renders it as "Name: value"
 * and turns Date values from stored tick counts into a short date.
 */
using System;
using SQLite;

namespace DrameTia
{
	[Table("ParameterValue")]
	public class ParameterValue
	{
		[PrimaryKey, Column("Id")]
		public int Id { get; set; }

		[Column("UniqueId")]
		public string UniqueId { get; set; }
		[Column("ProductParameterId")]
		public int ProductParameterId { get; set; }
		[Column("Value")]
		public string Value { get; set; }
		[Column("Extrafields")]
		public string Extrafields { get; set; }

		/// <summary>
		/// Cached on first read of Parameter. A null result is not cached, so the lookup repeats.
		/// </summary>
		Parameter parameter;
		[Ignore]
		public Parameter Parameter
		{ get {
				if (parameter == null)
					parameter = DatabaseEx.GetParameterByPP(ProductParameterId);

				return parameter;
			} }

		public ParameterValue()
		{
			Value = "";
			Extrafields = "";
		}
		public override string ToString()
		{
			// Date values are kept as a tick count in text, so Convert.ToInt64 throws if the value
			// is not a whole number.
			if (Parameter.Type == ParameterType.Date)
			{
				return string.Format("{0}: {1}", Parameter.Name, new DateTime(Convert.ToInt64(Value)).ToShortDateString());
			}
			else
				return string.Format("{0}: {1}", Parameter.Name, Value);
		}
	}
}
