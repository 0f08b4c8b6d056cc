/*
 * Tracks one stock transfer in progress and keeps it in a "currentTransfer" file under
 * Config.DataPath. The first line holds the header fields, separated by character 20. Each further
 * line records one history entry. LoadCurrentTransfer rebuilds the object by looking up each
 * stored id. Creating any TransferEx makes it the shared CurrentTransfer. VendorEx maps the SQLite
 * Vendor table.
 */
using System;
using System.Net.Sockets;
using System.IO;
using System.Collections.Generic;
using SQLite;

namespace DrameTia
{
	public class TransferEx : Java.Lang.Object
	{
		/// <summary>
		/// The path is built lazily, so Config.DataPath must be set before the first Save or Load.
		/// </summary>
		static string fileName;

		public static TransferEx CurrentTransfer { get; set; }

		public string UniqueId { get; set; }
		public DateTime DateCreated { get; set; }
		public SiteEx SiteFrom { get; set; }
		public SiteEx SiteTo { get; set; }
		public ProductEx Product { get; set; }
		public string QrUniqueId { get; set; }
		public int Soli { get; set; }
		public string SalesOrder { get; set; }
		public string ShipmentNumber { get; set; }

		public List<ParameterValue> ParameterValues { get; set; }
		public double Qty { get; set; }
		public double OriginalQty { get; set; }
		public double QtyToTransfer { get; set; }
		public UnitOfMeasure UoM { get; set; }
		public List<TransferHistory> History { get; set; }
		public bool LabelPrited { get; internal set; }

		public TransferEx()
		{
			DateCreated = DateTime.Now;
			UniqueId = Guid.NewGuid().ToString();
			History = new List<TransferHistory>();
			// Any new instance, including the one built during loading, replaces the shared
			// current transfer.
			CurrentTransfer = this;
		}

		static void EnsureFileNameCreated()
		{
			if (string.IsNullOrEmpty(fileName))
				fileName = System.IO.Path.Combine(Config.DataPath, "currentTransfer");
		}

		public void Save()
		{
			EnsureFileNameCreated();

			// The file is rewritten whole each time, so the header and history stay consistent.
			if (File.Exists(fileName))
				File.Delete(fileName);

			using(StreamWriter writer = new StreamWriter(fileName))
			{
				writer.WriteLine(Serialize());

				foreach (var item in History)
					writer.WriteLine(string.Format("{1}{0}{2}{0}{3}", (char)20, item.SiteTo.Id, item.Qty, item.QrUniqueId));
			}
		}

		public string Serialize()
		{
			// Fields run from Ticks at index 0 to ShipmentNumber at 12, and LoadCurrentTransfer
			// reads them back in this order. A null site, product or unit is written as id 0, and
			// doubles use the current culture.
			return string.Format("{1}{0}{2}{0}{3}{0}{4}{0}{5}{0}{6}{0}{7}{0}{8}{0}{9}{0}{10}{0}{11}{0}{12}{0}{13}",
				(char)20, DateCreated.Ticks, UniqueId, SiteFrom != null ? SiteFrom.Id : 0, SiteTo != null ? SiteTo.Id : 0, Product != null ? Product.Id : 0,
				Qty, UoM != null ? UoM.Id : 0, QtyToTransfer, OriginalQty, QrUniqueId, Soli, SalesOrder, ShipmentNumber);
		}

		public static void LoadCurrentTransfer()
		{
			EnsureFileNameCreated();

			try
			{
				using(StreamReader reader = new StreamReader(fileName))
				{
					string line = reader.ReadLine();

					var fields = line.Split(DataAccess.DataLineSplitter);

					TransferEx transfer = new TransferEx();
					// If the file is missing or a field fails to parse, the exception is logged.
					// CurrentTransfer then still holds the partly filled instance made just above.
					transfer.DateCreated = new DateTime(Convert.ToInt64(fields[0]));
					transfer.UniqueId = fields[1];
					transfer.SiteFrom = SiteEx.Find(Convert.ToInt32(fields[2]));
					transfer.SiteTo = SiteEx.Find(Convert.ToInt32(fields[3]));
					transfer.Product = ProductEx.Find(Convert.ToInt32(fields[4]));
					transfer.Qty = Convert.ToDouble(fields[5]);
					transfer.UoM = UnitOfMeasure.Find(Convert.ToInt32(fields[6]));
					transfer.QtyToTransfer = Convert.ToDouble(fields[7]);
					transfer.OriginalQty = Convert.ToDouble(fields[8]);
					transfer.QrUniqueId = fields[9];

					transfer.Soli = Convert.ToInt32(fields[10]);
					// SalesOrder and ShipmentNumber are optional, so files written with only
					// eleven fields still load.
					if (fields.Length > 11)
						transfer.SalesOrder = fields[11];
					if (fields.Length > 12)
						transfer.ShipmentNumber = fields[12];

					transfer.ParameterValues = DatabaseEx.GetParameterValue(transfer.QrUniqueId);

					CurrentTransfer = transfer;

					while((line = reader.ReadLine()) != null)
					{
						fields = line.Split(DataAccess.DataLineSplitter);

						var site = SiteEx.Find(Convert.ToInt32(fields[0]));
						var qty = Convert.ToDouble(fields[1]);
						var qrUniqueId = fields[2];

						// History lines whose site id is no longer found are skipped.
						if (site != null)
							transfer.History.Add(new TransferHistory() { SiteTo = site, Qty = qty, QrUniqueId = qrUniqueId, ParameterValues = DatabaseEx.GetParameterValue(qrUniqueId) });
					}
				}
			}
			catch (Exception ex)
			{
				Logger.CreateLog(ex);
			}
		}

		public void Delete()
		{
			// If neither Save nor Load has run, fileName is null and File.Exists returns false, so
			// only CurrentTransfer is cleared.
			if (File.Exists(fileName))
				File.Delete(fileName);

			CurrentTransfer = null;
		}

		public void Reset()
		{
			// Unlike ResetUntilProductSelection, this also starts a new date and unique id.
			// Neither method clears SiteFrom or OriginalQty.
			DateCreated = DateTime.Now;
			UniqueId = Guid.NewGuid().ToString();
			Product = null;
			SiteTo = null;
			QtyToTransfer = 0;
			QrUniqueId = "";
			ParameterValues = new List<ParameterValue>();
			Qty = 0;
			UoM = null;
			Soli = 0;
			SalesOrder = "";
			ShipmentNumber = "";

			History = new List<TransferHistory>();

			Save();
		}

		public void ResetUntilProductSelection()
		{
			SiteTo = null;
			QtyToTransfer = 0;
			Product = null;
			QrUniqueId = "";
			ParameterValues = new List<ParameterValue>();
			Qty = 0;
			UoM = null;
			Soli = 0;
			SalesOrder = "";
			ShipmentNumber = "";

			History = new List<TransferHistory>();

			Save();
		}

		public static void ClearMemory()
		{
			if (CurrentTransfer == null)
				return;

			CurrentTransfer.History.Clear();

			// Releases the Java peer, but CurrentTransfer still references the disposed instance.
			CurrentTransfer.Dispose();
		}

		public string ParameterValueToString()
		{
			string str = "";

			// ParameterValues and Product must be non-null here. Example: values "A" and "B" with
			// SalesOrder "S1" and no shipment give "A\nB\nOrder #: S1".
			foreach (var item in ParameterValues)
			{
				if (!string.IsNullOrEmpty(str))
					str += "\n";
				str += item.ToString();
			}

			if (Product.ItemType == ProductType.Allocated && !string.IsNullOrEmpty(SalesOrder))
			{
				if (!string.IsNullOrEmpty(str))
					str += "\n";
				str += "Order #: " + SalesOrder;

				if (!string.IsNullOrEmpty(ShipmentNumber))
					str += "\n" + (Config.BrarenoCustomization ? "Job #: " : "Shipment #: ") + ShipmentNumber;
			}

			return str;
		}
	}

	[Table ("Vendor")]
	public class VendorEx : Java.Lang.Object
	{
		/// <summary>
		/// The SQLite mapping uses these attributes to bind each property to a column of the Vendor
		/// table.
		/// </summary>
		[PrimaryKey, Column ("Id")]
		public int Id { get; set; }

		[Column ("Name")]
		public string Name { get; set; }

		[Column ("ContactName")]
		public string ContactName { get; set; }

		[Column ("ContactPhone")]
		public string ContactPhone { get; set; }

		[Column ("IsActive")]
		public bool IsActive { get; set; }

		public VendorEx ()
		{
			Name = "";
			ContactName = "";
			ContactPhone = "";
		}

		public static VendorEx Find(int id)
		{
			return DatabaseEx.GetVendor(id);
		}
	}
}
