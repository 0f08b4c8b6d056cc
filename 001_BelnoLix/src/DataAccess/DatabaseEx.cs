/*
 * Keeps a local SQLite cache of categories, products, vendors and product parameters on one shared
 * sqlite-net connection. Every query goes through Run, which takes dbLock and opens
 * Config.DatabaseExPath on first use, so calls from several threads run one at a time.
 * CreateDatabase creates the seven tables if they are missing and can move the connection to
 * another path. Product search builds LIKE queries from one shared filter.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using SQLite;

namespace DrameTia
{
	public static class DatabaseEx
	{
		/// <summary>
		/// Guards connection and databasePath. C# locks are reentrant, so Run can call
		/// CreateDatabase while already holding this lock.
		/// </summary>
		static readonly object dbLock = new object();

		static SQLiteConnection connection;

		static string databasePath;

		public static void CreateDatabase(string path)
		{
			lock (dbLock)
			{
				if (connection != null)
				{
					// Calling again with the same path keeps the open connection, while a
					// different path closes it before opening the new file.
					if (databasePath == path)
						return;

					connection.Close();
					connection = null;
				}

				string folder = Path.GetDirectoryName(path);
				if (!string.IsNullOrEmpty(folder) && !Directory.Exists(folder))
					Directory.CreateDirectory(folder);

				var db = new SQLiteConnection(path, SQLiteOpenFlags.ReadWrite | SQLiteOpenFlags.Create | SQLiteOpenFlags.FullMutex);
				db.CreateTable<CategoryEx>();
				db.CreateTable<ProductEx>();
				db.CreateTable<VendorEx>();
				db.CreateTable<Parameter>();
				db.CreateTable<ProductParameter>();
				db.CreateTable<ParameterDefaultValue>();
				db.CreateTable<ParameterValue>();

				// The connection is stored only after every table exists. If table creation
				// throws, connection stays null and the next Run tries again.
				connection = db;
				databasePath = path;
			}
		}

		static T Run<T>(Func<SQLiteConnection, T> action)
		{
			lock (dbLock)
			{
				if (connection == null)
					CreateDatabase(Config.DatabaseExPath);

				return action(connection);
			}
		}

		static void Run(Action<SQLiteConnection> action)
		{
			Run(db => { action(db); return 0; });
		}

		public static void ClearDatabase()
		{
			Run(db =>
			{
				// All seven tables are emptied in one transaction, so a failure leaves them as
				// they were; the tables themselves remain.
				db.RunInTransaction(() =>
				{
					db.DeleteAll<CategoryEx>();
					db.DeleteAll<ProductEx>();
					db.DeleteAll<VendorEx>();
					db.DeleteAll<Parameter>();
					db.DeleteAll<ProductParameter>();
					db.DeleteAll<ParameterDefaultValue>();
					db.DeleteAll<ParameterValue>();
				});
			});
		}

		// Categories
		public static void InsertCategory(CategoryEx category)
		{
			Run(db => db.InsertOrReplace(category));
		}

		public static List<CategoryEx> GetCategories()
		{
			return Run(db => db.Table<CategoryEx>().OrderBy(x => x.Name).ToList());
		}

		public static CategoryEx GetCategory(int id)
		{
			return Run(db => db.Find<CategoryEx>(id));
		}

		// Products
		public static void InsertProduct(ProductEx product)
		{
			Run(db => db.InsertOrReplace(product));
		}

		public static void InsertProducts(List<ProductEx> products)
		{
			Run(db =>
			{
				db.RunInTransaction(() =>
				{
					foreach (var product in products)
						db.InsertOrReplace(product);
				});
			});
		}

		public static ProductEx GetProduct(int id)
		{
			return Run(db => db.Find<ProductEx>(id));
		}

		/// <summary>
		/// Only active products match, with the criteria found anywhere in five columns;
		/// GetProducts and GetProductCount share this filter so counts agree with pages.
		/// </summary>
		const string ProductSearchFilter = " FROM Product WHERE IsActive = 1 AND (Name LIKE ? OR Description LIKE ? OR Code LIKE ? OR UPC LIKE ? OR SKU LIKE ?)";

		static object[] SearchArgs(string criteria)
		{
			// Criteria "  ab " becomes "%ab%", and null or blank criteria give "%%", which matches
			// any non-null column value.
			string like = "%" + (criteria ?? string.Empty).Trim() + "%";
			return new object[] { like, like, like, like, like };
		}

		public static List<ProductEx> GetProducts(int index, int count, string criteria)
		{
			var args = SearchArgs(criteria).ToList();
			// Count and offset follow the five LIKE values to fill LIMIT and OFFSET. Index is a
			// page number, so index 2 with count 20 skips 40 rows.
			args.Add(count);
			args.Add(index * count);

			return Run(db => db.Query<ProductEx>("SELECT *" + ProductSearchFilter + " ORDER BY Name LIMIT ? OFFSET ?", args.ToArray()));
		}

		public static int GetProductCount(string criteria)
		{
			return Run(db => db.ExecuteScalar<int>("SELECT COUNT(*)" + ProductSearchFilter, SearchArgs(criteria)));
		}

		public static List<ProductEx> GetBarcodeMatchingProducts(string barcode)
		{
			if (string.IsNullOrEmpty(barcode))
				return new List<ProductEx>();

			barcode = barcode.Trim();

			// Exact match on any of three columns; inactive products are included but sorted after
			// active ones, then by name.
			return Run(db => db.Query<ProductEx>("SELECT * FROM Product WHERE UPC = ? OR SKU = ? OR Code = ? ORDER BY IsActive DESC, Name", barcode, barcode, barcode));
		}

		// Vendors
		public static void InsertVendor(VendorEx vendor)
		{
			Run(db => db.InsertOrReplace(vendor));
		}

		public static List<VendorEx> GetVendors()
		{
			return Run(db => db.Table<VendorEx>().OrderBy(x => x.Name).ToList());
		}

		public static VendorEx GetVendor(int id)
		{
			return Run(db => db.Find<VendorEx>(id));
		}

		// Parameters
		public static void InsertParameter(Parameter parameter)
		{
			Run(db => db.InsertOrReplace(parameter));
		}

		public static Parameter GetParameter(int id)
		{
			return Run(db => db.Find<Parameter>(id));
		}

		public static void InsertProductParameter(ProductParameter productParameter)
		{
			Run(db => db.InsertOrReplace(productParameter));
		}

		public static List<ProductParameter> GetParametersForProduct(int productId)
		{
			return Run(db => db.Table<ProductParameter>().Where(x => x.ProductId == productId).ToList());
		}

		public static Parameter GetParameterByPP(int productParameterId)
		{
			// Finds the Parameter that the given ProductParameter row points to, or null when
			// there is none.
			return Run(db => db.Query<Parameter>("SELECT p.* FROM Parameter p INNER JOIN ProductParameter pp ON pp.ParameterId = p.Id WHERE pp.Id = ?", productParameterId).FirstOrDefault());
		}

		public static void InsertParameterDefValue(ParameterDefaultValue value)
		{
			// Uses plain Insert, unlike the InsertOrReplace of the other insert methods here.
			Run(db => db.Insert(value));
		}

		public static List<ParameterDefaultValue> GetParameterDefaultValues(int productParameterId)
		{
			return Run(db => db.Table<ParameterDefaultValue>().Where(x => x.ProdParamId == productParameterId).ToList());
		}

		public static void DeleteDefaultValuesForPP(int productParameterId)
		{
			Run(db => db.Execute("DELETE FROM ParameterDefaultValue WHERE ProdParamId = ?", productParameterId));
		}

		public static void InsertParameterValue(ParameterValue value)
		{
			Run(db => db.InsertOrReplace(value));
		}

		public static List<ParameterValue> GetParameterValue(string qrUniqueId)
		{
			// A null or empty id returns an empty list without opening the database.
			if (string.IsNullOrEmpty(qrUniqueId))
				return new List<ParameterValue>();

			return Run(db => db.Table<ParameterValue>().Where(x => x.UniqueId == qrUniqueId).ToList());
		}
	}
}
