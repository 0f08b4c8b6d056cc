/*
 * Maps the link row that joins one product to one parameter, and the default-value rows keyed by
 * that link's Id. The default values and the parameter definition are each loaded on first access,
 * through DatabaseEx and Parameter.Find, and then kept on the instance. Later database changes do
 * not reach an instance that has already loaded them.
 */
using System;
using System.Collections.Generic;
using SQLite;

namespace DrameTia
{
	[Table("ProductParameter")]
	public class ProductParameter 
	{
		[PrimaryKey, Column("Id")]
		public int Id { get; set; }
		[Column("ParameterId")]
		public int ParameterId { get; set; }
		[Column("ProductId")]
		public int ProductId { get; set; }

		/// <summary>
		/// Filled once from DatabaseEx using this link's Id.
		/// </summary>
		List<ParameterDefaultValue> defaultValues;
		[Ignore]
		public List<ParameterDefaultValue> DefaultValues
		{ get {
				if (defaultValues == null)
				{
					defaultValues = DatabaseEx.GetParameterDefaultValues(Id);
				}

				return defaultValues;
			} }

		Parameter parameter;
		[Ignore]
		public Parameter Parameter
		{ get {
				if (parameter == null)
					parameter = DrameTia.Parameter.Find(ParameterId);

				return parameter;
			} }
	}

	/// <summary>
	/// One default value for a product parameter. Its ProdParamId matches ProductParameter.Id. It
	/// derives from Java.Lang.Object, so it can pass to Android Java APIs.
	/// </summary>
	[Table("ParameterDefaultValue")]
	public class ParameterDefaultValue :Java.Lang.Object
	{
		[Column("ProdParamId")]
		public int ProdParamId { get; set; }
		[Column("Value")]
		public string Value { get; set; }

		public ParameterDefaultValue()
		{
			Value = "";
		}
	}
}
