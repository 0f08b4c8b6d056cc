/*
 * Downloads warehouse reference data from a server and loads it into in-memory caches or the local
 * database. Each public download method follows the same order: open a NetAccess connection, send
 * "HELO" and the auth string, send a command name and its arguments, then read a status string
 * and/or receive a temporary file. Only after the connection is closed does a matching Load method
 * parse that file, one record per line, by column position, fill the static collections (SiteEx,
 * ReasonEx, POHeader.List, PoGroup.Groups, ItemReceiptEx, ZebraLabelTemplate) and delete the file.
 * Most Load methods log parse errors instead of throwing, while the download methods let network
 * errors reach the caller.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Globalization;
using System.Linq;
using System.Net.Sockets;
using System.Xml;
using Lsjwzh.Widget.MaterialLoadingProgressBar;

namespace DrameTia
{
	public partial class DataAccessEx
	{
		#region Vendors Per Salesman

		/// <summary>
		/// The caller must pass the progress bar as args[0], or the cast fails. Percentage text is
		/// shown only while the download runs, and afterwards the bar is reset to 0 for the next
		/// use.
		/// </summary>
		static public void GetVendors(List<object> args)
		{
			CircleProgressBar loadingBox = (CircleProgressBar)args[0];
			loadingBox.ShowProgressText = true;
			GetVendors(loadingBox);
			loadingBox.ShowProgressText = false;
			loadingBox.Progress = 0;
		}

		/// <summary>
		/// The server gets the time of the last successful vendor load as ticks. It answers with a
		/// row count and then the vendor file. That count divided by 100 becomes the number of rows
		/// per progress step.
		/// </summary>
		static void GetVendors(CircleProgressBar loadingBox)
		{
			try
			{
				using (NetAccess na = new NetAccess())
				{
					na.OpenConnection();
					
					na.WriteStringToNetwork("HELO");
					na.WriteStringToNetwork(Config.GetAuthString());

					string file = Path.GetTempFileName();

					na.WriteStringToNetwork("WarehouseVendorsCommand");
					na.WriteStringToNetwork(Config.LastVendorsUpdate.Ticks.ToString());

					
					// This count has to be read before ReceiveFile, because the server sends it
					// ahead of the file data.
					int count = Convert.ToInt32(na.ReadStringFromNetwork());
					
					na.ReceiveFile(file, null);
					
					LoadVendors(file, loadingBox, count / 100);

					na.CloseConnection();

				}
			}
			catch
			{
				// Any failure reaches the caller unchanged, and Config.LastVendorsUpdate is left
				// as it was.
				throw;
			}
		}

		/// <summary>
		/// Here count is the number of rows per one-percent step, not the total. If the server
		/// announced 2500 rows, count is 25, so every 25 inserted rows move the bar up by 1. When
		/// fewer than 100 rows are announced the step is 0, and only the loop after the read moves
		/// the bar.
		/// </summary>
		static void LoadVendors(string vendorsFile, CircleProgressBar loadingBox, int count)
		{
			try
			{
				using (StreamReader sr = new StreamReader(vendorsFile))
				{
					string tempString;
					int currentRow = 0;

					while ((tempString = sr.ReadLine()) != null)
					{
						string[] currentrow = tempString.Split(DataLineSplitter);

						VendorEx v = new VendorEx();

						v.Id = Convert.ToInt32(currentrow[0], CultureInfo.InvariantCulture);
						v.Name = currentrow[1];
						v.ContactName = currentrow[2];
						v.ContactPhone = currentrow[3];
						v.IsActive = (Convert.ToInt32(currentrow[4]) > 0);
						
						DatabaseEx.InsertVendor(v);

						currentRow++;

						// The counter resets after each step. Progress is capped at 100 even if
						// the server sent more rows than it announced.
						if (currentRow == count)
						{
							if (loadingBox.Progress < 100)
								loadingBox.Progress++;

							currentRow = 0;
						}
					}

					// Once all rows are read, the bar is filled to 100 whatever the announced
					// count was.
					while (loadingBox.Progress < 100)
					{
						loadingBox.Progress++;
					}
				}
			}
			catch (Exception exc)
			{
				// On a parse or insert error, the temp file is removed and the method returns
				// early. That skips the timestamp update below, so the next download asks again
				// from the same last-update time.
				Logger.CreateLog(exc);
				File.Delete(vendorsFile);
				return;
			}

			File.Delete(vendorsFile);

			// This is reached only after every row was inserted. The new time is persisted so that
			// the next GetVendors call sends it.
			Config.LastVendorsUpdate = DateTime.Now;
			Config.SaveDownloadStatus();
		}

		/// <summary>
		/// Errors are logged and swallowed. The caller gets whatever was parsed before the failure,
		/// which is an empty dictionary if the download itself failed. The temp file is removed in
		/// both cases.
		/// </summary>
		public static Dictionary<int, List<int>> GetVendorPoDictionary()
		{
			string file = Path.GetTempFileName();

			Dictionary<int, List<int>> result = new Dictionary<int, List<int>>();

			try
			{
				using (NetAccess na = new NetAccess())
				{
					na.OpenConnection();

					na.WriteStringToNetwork("HELO");
					na.WriteStringToNetwork(Config.GetAuthString());

					na.WriteStringToNetwork("WarehouseGetVendorsPOsCommand");
					na.WriteStringToNetwork(Config.SalesmanId.ToString());
					na.ReceiveFile(file, null);

					na.CloseConnection();

					LoadVendorPoDictionary(file, result);
				}
			}
			catch (Exception exc)
			{
				Logger.CreateLog(exc);
			}

			if(File.Exists(file))
				File.Delete(file);

			return result;
		}

		/// <summary>
		/// Builds a vendor to PO-id list map. Two lines for vendor 5 with PO ids 10 and 11 give {5:
		/// [10, 11]}. Duplicate pairs are appended again and not merged.
		/// </summary>
		static void LoadVendorPoDictionary(string file, Dictionary<int, List<int>> result)
		{
			try
			{
				using (StreamReader sr = new StreamReader(file))
				{
					string tempString;

					while ((tempString = sr.ReadLine()) != null)
					{
						string[] currentrow = tempString.Split(('\u0014'));

						int vendorId = Convert.ToInt32(currentrow[0]);
						int poId = Convert.ToInt32(currentrow[1]);

						// A vendor's list is created the first time that vendor appears, so later
						// rows for the same vendor only append.
						if (!result.Keys.Contains(vendorId))
							result.Add(vendorId, new List<int>());

						result[vendorId].Add(poId);
					}
				}
			}
			catch (Exception exc)
			{
				Logger.CreateLog(exc);

			}
		}

		#endregion


		#region Sites

		/// <summary>
		/// args is ignored; this overload only matches the List&lt;object&gt; signature used by the
		/// other downloaders.
		/// </summary>
		static public void GetSites(List<object> args)
		{
			GetSites();
		}

		static void GetSites()
		{
			try
			{
				Logger.CreateLog("Downloading data in DataAccessEx");

				using (NetAccess na = new NetAccess())
				{
					na.OpenConnection();

					na.WriteStringToNetwork("HELO");
					na.WriteStringToNetwork(Config.GetAuthString());

					string file = Path.GetTempFileName();

					na.WriteStringToNetwork("WarehouseSitesCommand");
					na.WriteStringToNetwork(Config.SalesmanId.ToString());
					na.ReceiveFile(file, null);

					na.CloseConnection();

					LoadSites(file);
				}
			}
			catch
			{
				throw;
			}
		}

		/// <summary>
		/// Maps one split row to a SiteEx by column index. Columns 0, 1, 6 and 7 must be present,
		/// while later columns are read only when the row is long enough. Columns 2–5, 8, 15 and 17
		/// are not read here.
		/// </summary>
		static SiteEx CreateSite(string[] currentrow)
		{
			var site = new SiteEx();

			site.Id = Convert.ToInt32(currentrow[0], CultureInfo.InvariantCulture);
			site.Name = currentrow[1];
			site.ExtraFields = currentrow[6];
			site.ParentSiteId = Convert.ToInt32(currentrow[7], CultureInfo.InvariantCulture);

			if (currentrow.Length > 9)
			{
				site.SiteType = (SiteType)Convert.ToInt32(currentrow[9]);
			}

			if (currentrow.Length > 10)
			{
				// An empty code falls back to the site name, so Code is never empty when column 10
				// exists.
				site.Code = string.IsNullOrEmpty(currentrow[10]) ? site.Name : currentrow[10];
			}

			if (currentrow.Length > 11)
			{
				site.Color = currentrow[11];
			}

			if (currentrow.Length > 12)
			{
				site.UsedForPicking = (Convert.ToInt32(currentrow[12]) > 0);
			}

			if (currentrow.Length > 13)
			{
				site.MaxQty = Convert.ToDouble(currentrow[13]);
			}

			// A negative max quantity becomes double.MaxValue, which places no limit. This check
			// runs even when column 13 is missing, on whatever MaxQty already holds.
			if (site.MaxQty < 0)
			{
				site.MaxQty = double.MaxValue;
			}

			if (currentrow.Length > 14)
			{
				site.PickingOrder = Convert.ToInt32(currentrow[14]);
			}

			if (currentrow.Length > 16)
			{
				site.RestrictionFree = Convert.ToInt32(currentrow[16]) > 0;
			}

			// Column 18 is applied after column 9, so a set return-area flag overrides whatever
			// SiteType column 9 gave.
			if (currentrow.Length > 18)
			{
				var isReturnArea = Convert.ToInt32(currentrow[18]) > 0;
				if (isReturnArea && site.SiteType != SiteType.ReturnArea)
				{
					site.SiteType = SiteType.ReturnArea;
				}
			}

			if (currentrow.Length > 19)
			{
				site.OnlyAllowedProducts = Convert.ToInt32(currentrow[19]) > 0;
			}

			if (currentrow.Length > 20)
			{
				site.ProductLotRestriction = (ProductLotRestrictionsEnum)Convert.ToInt32(currentrow[20]);
			}

			return site;
		}

		/// <summary>
		/// The site cache is cleared before parsing. A failed parse therefore leaves it empty or
		/// partly filled, not holding the previous data.
		/// </summary>
		static void LoadSites(string sitesFile)
		{
			SiteEx.Clear();

			try
			{
				using (StreamReader sr = new StreamReader(sitesFile))
				{
					string tempString;

					while ((tempString = sr.ReadLine()) != null)
					{
						string[] currentrow = tempString.Split(DataLineSplitter);

						// Column 3 must be a boolean text such as "True" or "False", or
						// Convert.ToBoolean throws and the rest of the file is skipped.
						bool local = Convert.ToBoolean(currentrow[3], CultureInfo.InvariantCulture);

						var site = CreateSite(currentrow);

						// Sites that are both local and receiving areas are left out. Every other
						// site is cached.
						if (!local || site.SiteType != SiteType.ReceivingArea)
						{
							SiteEx.AddSite(site);
						}
					}
				}
			}
			catch (Exception exc)
			{
				Logger.CreateLog(exc);
			}

			// The file is deleted whether or not parsing succeeded.
			File.Delete(sitesFile);
			Logger.CreateLog($"Loaded {SiteEx.Sites.Count} sites");
		}

		/// <summary>
		/// Sends the site id and new quantity joined by '|'. The server's reply is read before
		/// closing and then passed to ManageException.
		/// </summary>
		static public void SetSiteMaxQty(int siteId, double qty)
		{
			try
			{
				using (NetAccess na = new NetAccess())
				{
					na.OpenConnection();

					na.WriteStringToNetwork("HELO");
					na.WriteStringToNetwork(Config.GetAuthString());

					na.WriteStringToNetwork("WarehouseSetBinMaxQtyCommand");
					na.WriteStringToNetwork($"{siteId}|{qty}");

					string Result = na.ReadStringFromNetwork(); ;
					
					na.CloseConnection();

					ManageException(Result);

					Logger.CreateLog($"Max size set for siteID={siteId}");
				}
			}
			catch
			{
				throw;
			}
		}

		/// <summary>
		/// Fetches a single site by id, scoped to the current salesman, and returns the parsed site
		/// or null.
		/// </summary>
		static SiteEx GetSite(int id)
		{
			try
			{
				Logger.CreateLog("Downloading data in DataAccessEx");

				using (NetAccess na = new NetAccess())
				{
					na.OpenConnection();

					na.WriteStringToNetwork("HELO");
					na.WriteStringToNetwork(Config.GetAuthString());

					string file = Path.GetTempFileName();

					na.WriteStringToNetwork("WarehouseSiteIdCommand");
					na.WriteStringToNetwork($"{Config.SalesmanId}|{id}");
					na.ReceiveFile(file, null);

					na.CloseConnection();

					return LoadSite(file);
				}
			}
			catch
			{
				throw;
			}
		}

		/// <summary>
		/// Only the first line is used. An empty file gives null, and a receiving-area site also
		/// gives null without being cached. Any other site is added to the SiteEx cache and
		/// returned.
		/// </summary>
		static SiteEx LoadSite(string sitesFile)
		{
			SiteEx s = null;

			try
			{
				using (StreamReader sr = new StreamReader(sitesFile))
				{
					string tempString = sr.ReadLine();

					if (String.IsNullOrEmpty(tempString))
						return s;

					string[] currentrow = tempString.Split(DataLineSplitter);

					s = CreateSite(currentrow);

					if(s.SiteType == SiteType.ReceivingArea)
					{
						return null;
					}
					
					SiteEx.AddSite(s);
				}
			}
			catch (Exception exc)
			{
				Logger.CreateLog(exc);
			}

			File.Delete(sitesFile);

			return s;
		}

		#endregion


		#region Zebra

		/// <summary>
		/// args is ignored.
		/// </summary>
		static public void GetZebraLabels(List<object> args)
		{
			GetZebraLabels();
		}

		static void GetZebraLabels()
		{
			try
			{
				Logger.CreateLog("GetZebraLabels in DataAccessEx");

				using (NetAccess na = new NetAccess())
				{
					na.OpenConnection();

					na.WriteStringToNetwork("HELO");
					na.WriteStringToNetwork(Config.GetAuthString());

					string file = Path.GetTempFileName();

					na.WriteStringToNetwork("SendZebraLabelsFormatsCommand");
					na.ReceiveFile(file, null);

					na.CloseConnection();

					LoadZebraLabels(file);
				}
			}
			catch
			{
				throw;
			}
		}

		/// <summary>
		/// The file holds two sections in order. The first is a "ZebraLabelTemplate" header with
		/// template rows, the second a "ZebraLabel" header with label rows, and each section ends
		/// with an "EndTable" line. This method has no try/catch, so a malformed row throws through
		/// GetZebraLabels to the caller.
		/// </summary>
		static void LoadZebraLabels(string zebraLabelStoreFile)
		{
			ZebraLabelTemplate.ZebraLabelTemplates.Clear();
			
			using (StreamReader sr = new StreamReader(zebraLabelStoreFile))
			{
				string tempString = sr.ReadLine();
				if (tempString == "ZebraLabelTemplate")
				{
					while ((tempString = sr.ReadLine()) != null && tempString != "EndTable")
					{
						string[] currentrow = tempString.Split('\u0014');
						int id = Convert.ToInt32(currentrow[0]);
						string name = currentrow[1];
						int width = Convert.ToInt32(currentrow[2]);
						int height = Convert.ToInt32(currentrow[3]);
						bool isDefault = Convert.ToBoolean(currentrow[4]);

						ZebraLabelTemplate.AddTemplate(new ZebraLabelTemplate {
							Id = id,
							Name = name,
							Width = width,
							Height = height,
							IsDefault = isDefault
						});
					}
				}

				// This reads the line after the first section's "EndTable". If the first line was
				// not a template header, it is the second line of the file.
				tempString = sr.ReadLine();

				if (tempString == "ZebraLabel")
				{
					while ((tempString = sr.ReadLine()) != null && tempString != "EndTable")
					{
						string[] currentrow = tempString.Split('\u0014');
						// Column 0 of a label row is not read. A label is attached by the template
						// id in column 1.
						int templateId = Convert.ToInt32(currentrow[1]);
						int labelType = Convert.ToInt32(currentrow[2]);
						string rawZebraLabel = currentrow[3];

						ZebraLabelTemplate.AddLabel(new ZebraLabel {
							TemplateId = templateId,
							LabelType = (ZebraLabelType)labelType,
							RawZebraLabel = rawZebraLabel
						});
					}
				}
			}
			Logger.CreateLog($"Loaded {ZebraLabelTemplate.ZebraLabelTemplates.Count} zpl label templates");

			// After the server data is loaded, the configured template is created if missing. Each
			// label type checked below then gets a built-in ZPL layout if the template lacks one,
			// so a label exists for each of these types even when the server sends none.
			ZebraLabelTemplate template = ZebraLabelTemplate.Find(Config.ZebraLabelTemplateId);

			if (template == null)
			{
				Logger.CreateLog("Creating default zpl label template");
				template = new ZebraLabelTemplate() {
					Id = Config.ZebraLabelTemplateId,
					IsDefault = true,
					Name = "Default Template"
				};
				ZebraLabelTemplate.AddTemplate(template);
			}

			// Bracketed tokens such as [QR], [PRODUCT0] and [QTY] in these ZPL strings are
			// placeholders that are filled in at print time.
			if (!template.ContainsLabelFor(ZebraLabelType.ItemReceipt))
			{
				ZebraLabelTemplate.AddLabel(new ZebraLabel
				{
					TemplateId = Config.ZebraLabelTemplateId,
					LabelType = ZebraLabelType.ItemReceipt,
					RawZebraLabel = "^XA\r\n^FXProdLength=22^FS\r\n^FO250,40^BQN,2,6^FD   [QR]^FS\r\n^CF0,70\r\n^FO30,360^FD[PRODUCT0]^FS\r\n^FO30,430^FD[PRODUCT1]^FS\r\n^FO30,500^FD[PRODUCT2]^FS\r\n^CF0,55\r\n^FO30,620^FDQty: [QTY]^FS\r\n^FO30,680^FDUoM: [UOM]^FS\r\n^FO30,740^FD[PARAMETER0]^FS\r\n^FO30,800^FD[PARAMETER1]^FS\r\n^FO30,860^FD[PARAMETER2]^FS\r\n^FO30,920^FD[PARAMETER3]^FS\r\n^FO30,980^FD[PARAMETER4]^FS\r\n^FO30,1040^FD[PARAMETER5]^FS\r\n^FO30,1100^FD[PARAMETER6]^FS\r\n^XZ"
				});
			}

			if (!template.ContainsLabelFor(ZebraLabelType.CycleCount))
			{
				ZebraLabelTemplate.AddLabel(new ZebraLabel
				{
					TemplateId = Config.ZebraLabelTemplateId,
					LabelType = ZebraLabelType.CycleCount,
					RawZebraLabel = "^XA\r\n^FXProdLength=22^FS\r\n^FO250,40^BQN,2,6^FD   [QR]^FS\r\n^CF0,70\r\n^FO30,360^FD[PRODUCT0]^FS\r\n^FO30,430^FD[PRODUCT1]^FS\r\n^FO30,500^FD[PRODUCT2]^FS\r\n^CF0,55\r\n^FO30,620^FDQty: [QTY]^FS\r\n^FO30,680^FDUoM: [UOM]^FS\r\n^FO30,740^FD[PARAMETER0]^FS\r\n^FO30,800^FD[PARAMETER1]^FS\r\n^FO30,860^FD[PARAMETER2]^FS\r\n^FO30,920^FD[PARAMETER3]^FS\r\n^FO30,980^FD[PARAMETER4]^FS\r\n^FO30,1040^FD[PARAMETER5]^FS\r\n^FO30,1100^FD[PARAMETER6]^FS\r\n^XZ"
				});
			}

			// The pick-order layout uses client, address, driver, order and pallet placeholders
			// instead of product lines.
			if (!template.ContainsLabelFor(ZebraLabelType.PickOrder))
			{
				ZebraLabelTemplate.AddLabel(new ZebraLabel
				{
					TemplateId = Config.ZebraLabelTemplateId,
					LabelType = ZebraLabelType.PickOrder,
					RawZebraLabel = "^XA^FXClientLength=24^FS^CF0,60^FO50,150^FD[CLIENT0]^FS^FO50,215^FD[CLIENT1]^FS^CF0,30^FO50,300^FD[ADDRESS1]^FS^FO50,340^FD[ADDRESS2]^FS^CF0,40^FO50,400^FDDriver: [DRIVER]^FS^FO50,480^GB700,1,3^FS^CFA,30^FO50,530^FDOrder #: [ORDER]^FS^FO50,570^FDShip Date: [SHIPDATE]^FS^FO50,610^FDDriver: [DRIVER]^FS^FO50,650^FDPicker: [USER]^FS^CFA,40^FO50,710^FDPallet: [PALLET]^FS^FO50,780^GB700,1,3^FS^FO250,860^BQN,2,6^FD   [QR]^FS^XZ"
				});
			}

			if (!template.ContainsLabelFor(ZebraLabelType.EditProduct))
			{
				ZebraLabelTemplate.AddLabel(new ZebraLabel
				{
					TemplateId = Config.ZebraLabelTemplateId,
					LabelType = ZebraLabelType.EditProduct,
					RawZebraLabel = "^XA\r\n^FXProdLength=22^FS\r\n^FO250,40^BQN,2,6^FD   [QR]^FS\r\n^CF0,70\r\n^FO30,360^FD[PRODUCT0]^FS\r\n^FO30,430^FD[PRODUCT1]^FS\r\n^FO30,500^FD[PRODUCT2]^FS\r\n^CF0,55\r\n^FO30,620^FDQty: [QTY]^FS\r\n^FO30,680^FDUoM: [UOM]^FS\r\n^FO30,740^FD[PARAMETER0]^FS\r\n^FO30,800^FD[PARAMETER1]^FS\r\n^FO30,860^FD[PARAMETER2]^FS\r\n^FO30,920^FD[PARAMETER3]^FS\r\n^FO30,980^FD[PARAMETER4]^FS\r\n^FO30,1040^FD[PARAMETER5]^FS\r\n^FO30,1100^FD[PARAMETER6]^FS\r\n^XZ"
				});
			}

			// The mix layout also takes a [QRCOMP] placeholder, which sets the QR code size
			// instead of a fixed value.
			if (!template.ContainsLabelFor(ZebraLabelType.Mix))
			{
				ZebraLabelTemplate.AddLabel(new ZebraLabel
				{
					TemplateId = Config.ZebraLabelTemplateId,
					LabelType = ZebraLabelType.Mix,
					RawZebraLabel = "^XA^FO200,40^BQN,2,[QRCOMP]^FD   [QR]^FS^CF0,110^FO130,660^FDMIX LABEL^FS^CF0,70^FO30,820^FDQty: [QTY]^FS^FO30,920^FDWeight: [WEIGHT]^FS^FO30,1020^FDDate: [DATE]^FS^FO30,1120^FDPO #: [PO]^FS^XZ"
				});
			}
			
			if (!template.ContainsLabelFor(ZebraLabelType.CheckIn))
			{
				ZebraLabelTemplate.AddLabel(new ZebraLabel
				{
					TemplateId = Config.ZebraLabelTemplateId,
					LabelType = ZebraLabelType.CheckIn,
					RawZebraLabel = "^XA\r\n^FXProdLength=22^FS\r\n^FO250,40^BQN,2,6^FD   [QR]^FS\r\n^CF0,70\r\n^FO30,360^FD[PRODUCT0]^FS\r\n^FO30,430^FD[PRODUCT1]^FS\r\n^FO30,500^FD[PRODUCT2]^FS\r\n^CF0,55\r\n^FO30,620^FDQty: [QTY]^FS\r\n^FO30,680^FDUoM: [UOM]^FS\r\n^FO30,740^FD[PARAMETER0]^FS\r\n^FO30,800^FD[PARAMETER1]^FS\r\n^FO30,860^FD[PARAMETER2]^FS\r\n^FO30,920^FD[PARAMETER3]^FS\r\n^FO30,980^FD[PARAMETER4]^FS\r\n^FO30,1040^FD[PARAMETER5]^FS\r\n^FO30,1100^FD[PARAMETER6]^FS\r\n^XZ"
				});
			}

			if (!template.ContainsLabelFor(ZebraLabelType.Transfer))
			{
				ZebraLabelTemplate.AddLabel(new ZebraLabel
				{
					TemplateId = Config.ZebraLabelTemplateId,
					LabelType = ZebraLabelType.Transfer,
					RawZebraLabel = "^XA\r\n^FXProdLength=22^FS\r\n^FO250,40^BQN,2,6^FD   [QR]^FS\r\n^CF0,70\r\n^FO30,360^FD[PRODUCT0]^FS\r\n^FO30,430^FD[PRODUCT1]^FS\r\n^FO30,500^FD[PRODUCT2]^FS\r\n^CF0,55\r\n^FO30,620^FDQty: [QTY]^FS\r\n^FO30,680^FDUoM: [UOM]^FS\r\n^FO30,740^FD[PARAMETER0]^FS\r\n^FO30,800^FD[PARAMETER1]^FS\r\n^FO30,860^FD[PARAMETER2]^FS\r\n^FO30,920^FD[PARAMETER3]^FS\r\n^FO30,980^FD[PARAMETER4]^FS\r\n^FO30,1040^FD[PARAMETER5]^FS\r\n^FO30,1100^FD[PARAMETER6]^FS\r\n^XZ"
				});
			}
		}

		#endregion


		#region Reasons

		/// <summary>
		/// args is ignored.
		/// </summary>
		static public void GetReasons(List<object> args)
		{
			GetReasons();
		}

		static void GetReasons()
		{
			try
			{
				Logger.CreateLog("Downloading reasons in DataAccessEx");

				using (NetAccess na = new NetAccess())
				{
					na.OpenConnection();

					na.WriteStringToNetwork("HELO");
					na.WriteStringToNetwork(Config.GetAuthString());

					string file = Path.GetTempFileName();

					na.WriteStringToNetwork("WarehouseReasonsCommand");
					na.ReceiveFile(file, null);

					na.CloseConnection();

					LoadReasons(file);
				}
			}
			catch
			{
				throw;
			}
		}

		/// <summary>
		/// The reason cache is cleared first. Columns 0, 1, 2 and 6 are read, and a row with fewer
		/// than seven columns throws, which stops the load and is logged.
		/// </summary>
		static void LoadReasons(string reasonsFile)
		{
			ReasonEx.Clear();

			try
			{
				using (StreamReader sr = new StreamReader(reasonsFile))
				{
					string tempString;

					while ((tempString = sr.ReadLine()) != null)
					{
						string[] currentrow = tempString.Split(DataLineSplitter);

						var reason = new ReasonEx
						{
							Id = Convert.ToInt32(currentrow[0]),
							Description = currentrow[1],
							AvailableIn = Convert.ToInt32(currentrow[2]),
							Usage = (ReasonUsage)Convert.ToInt32(currentrow[6])
						};

						ReasonEx.AddReason(reason);
					}
				}
			}
			catch (Exception exc)
			{
				Logger.CreateLog(exc);
			}

			File.Delete(reasonsFile);
			Logger.CreateLog($"Loaded {ReasonEx.ReasonsCount} reasons");
		}
		#endregion

		#region PoHeaders

		/// <summary>
		/// Sends the vendor id and salesman id as two separate strings, not as one '|'-joined
		/// value.
		/// </summary>
		static public void GetPoHeadersForVendor(int vendorId)
		{
			try
			{
				using (NetAccess na = new NetAccess())
				{
					na.OpenConnection();
					
					na.WriteStringToNetwork("HELO");
					na.WriteStringToNetwork(Config.GetAuthString());

					string file = Path.GetTempFileName();

					na.WriteStringToNetwork("WarehousePoHeadersForVendorCommand");
					na.WriteStringToNetwork(vendorId.ToString());
					na.WriteStringToNetwork(Config.SalesmanId.ToString());
					na.ReceiveFile(file, null);

					na.CloseConnection();

					LoadPoHeadersForVendor(file, vendorId);
				}
			}
			catch
			{
				throw;
			}
		}

		/// <summary>
		/// vendorId is not used while parsing. The vendor comes from column 1 of each row, and the
		/// header list is replaced as a whole.
		/// </summary>
		static void LoadPoHeadersForVendor(string poHeadersFile, int vendorId)
		{
			POHeader.List.Clear();
			try
			{
				using (StreamReader sr = new StreamReader(poHeadersFile))
				{
					string tempString;

					while ((tempString = sr.ReadLine()) != null)
					{
						string[] currentrow = tempString.Split(DataLineSplitter);

						var header = new POHeader
						{
							UniqueId = currentrow[0],
							VendorId = Convert.ToInt32(currentrow[1], CultureInfo.InvariantCulture),
							TransactionNumber = currentrow[2],
							CreatedOn = new DateTime(Convert.ToInt64(currentrow[3]))
						};

						if (currentrow.Length > 4)
						{
							header.PercentageCompleted = Convert.ToInt32(currentrow[4], CultureInfo.InvariantCulture);
						}

						if (currentrow.Length > 6)
						{
							header.Locked = (Convert.ToInt32(currentrow[6]) > 0);
						}

						if (currentrow.Length > 7)
						{
							header.OrderNumber = currentrow[7];
						}

						if (currentrow.Length > 8)
						{
							header.Extrafields = currentrow[8];
						}

						if (currentrow.Length > 9)
						{
							header.ShipmentNumber = currentrow[9];
						}

						// A non-zero group id links the header into an already loaded PoGroup.
						// GetPoGroups must therefore run first, or headers stay ungrouped. If no
						// group with that id is found, the header is only added to POHeader.List.
						if (currentrow.Length > 10)
						{
							header.GroupId = Convert.ToInt32(currentrow[10]);

							if (header.GroupId != 0)
							{
								var group = PoGroup.Groups.FirstOrDefault(x => x.Id == header.GroupId);
								if (group != null)
									group.Pos.Add (header);
							}
						}

						POHeader.List.Add(header);
					}
				}
			}
			catch (Exception exc)
			{
				Logger.CreateLog(exc);
			}

			File.Delete(poHeadersFile);
			Logger.CreateLog($"Loaded {POHeader.List.Count} PO headers for vendor");
		}

		static public void GetPoGroups()
		{
			try
			{
				using (NetAccess na = new NetAccess())
				{
					na.OpenConnection();
					
					na.WriteStringToNetwork("HELO");
					na.WriteStringToNetwork(Config.GetAuthString());

					string file = Path.GetTempFileName();
					na.WriteStringToNetwork("GetPoGroupsCommand");
					na.WriteStringToNetwork(Config.SalesmanId.ToString());
					na.ReceiveFile(file, null);

					na.CloseConnection();

					LoadPOGroups(file);
				}
			}
			catch
			{
				throw;
			}
		}

		/// <summary>
		/// The group list is rebuilt from scratch. Column 2 is not read.
		/// </summary>
		static void LoadPOGroups(string poHeadersFile)
		{
			PoGroup.Groups.Clear();

			try
			{
				using (StreamReader sr = new StreamReader(poHeadersFile))
				{
					string tempString;

					while ((tempString = sr.ReadLine()) != null)
					{
						string[] currentrow = tempString.Split(DataLineSplitter);

						PoGroup group = new PoGroup();
						group.Id = Convert.ToInt32(currentrow[0]);
						group.UniqueId = currentrow[1];
						group.Name = currentrow[3];

						PoGroup.Groups.Add(group);
					}
				}
			}
			catch (Exception exc)
			{
				Logger.CreateLog(exc);
			}

			File.Delete(poHeadersFile);
		}

		/// <summary>
		/// The server's reply is read before closing and then passed to ManageException. No file is
		/// received.
		/// </summary>
		static public void UngroupPo(string groupId)
		{
			try
			{
				using (NetAccess na = new NetAccess())
				{
					na.OpenConnection();
					
					na.WriteStringToNetwork("HELO");
					na.WriteStringToNetwork(Config.GetAuthString());

					string file = Path.GetTempFileName();

					na.WriteStringToNetwork("UnGroupPOCommand");
					na.WriteStringToNetwork($"{Config.SalesmanId}|{groupId}");
					string Result = na.ReadStringFromNetwork(); 
					
					na.CloseConnection();

					ManageException(Result);
				}
			}
			catch
			{
				throw;
			}
		}

		#endregion

		#region PoLines

		/// <summary>
		/// args[1] must be a boxed int, not a boxed EntityTypeEx, because unboxing to int needs the
		/// exact type.
		/// </summary>
		static public void GetFullItemReceipt(List<object> args)
		{
			string uniqueId = (string)args[0];
			EntityTypeEx type = (EntityTypeEx)(int)args[1];
			int vendorId = (int)args[2];

			GetFullItemReceipt(uniqueId, type, vendorId);
		}

		static void GetFullItemReceipt(string uniqueId, EntityTypeEx type, int vendorId)
		{
			try
			{
				using (NetAccess na = new NetAccess())
				{
					na.OpenConnection();
					
					na.WriteStringToNetwork("HELO");
					na.WriteStringToNetwork(Config.GetAuthString());

					string file = Path.GetTempFileName();

					na.WriteStringToNetwork("WarehouseSendFullPOCommand");
					na.WriteStringToNetwork($"{Config.SalesmanId}|{uniqueId}|{vendorId}|{(int)type}");
					// The status string comes before the file. ManageException sees it before
					// ReceiveFile reads any file data.
					string Result = na.ReadStringFromNetwork();

					ManageException(Result);

					na.ReceiveFile(file, null);

					na.CloseConnection();

					LoadFullPO(file, type);
				}
			}
			catch
			{
				throw;
			}
		}

		/// <summary>
		/// Only the first line is parsed. An empty file makes tempString null, and that error is
		/// logged. The receipt is added to ItemReceiptEx without clearing the existing list, and it
		/// is marked locked with LastMasterUpdate set to DateTime.MinValue. Columns 6 and 8 are
		/// skipped.
		/// </summary>
		static void LoadFullPO(string poFile, EntityTypeEx type)
		{
			try
			{
				using (StreamReader sr = new StreamReader(poFile))
				{
					string tempString = sr.ReadLine();
					string[] currentrow = tempString.Split(DataLineSplitter);

					var po = new ItemReceiptEx
					{
						UniqueId = currentrow[0],
						PoNumber = currentrow[1],
						Comment = currentrow[2],
						DateCreated = new DateTime(Convert.ToInt64(currentrow[3], CultureInfo.InvariantCulture)),
						DueDate = new DateTime(Convert.ToInt64(currentrow[4], CultureInfo.InvariantCulture)),
						VendorId = Convert.ToInt32(currentrow[5], CultureInfo.InvariantCulture),
						ClockIn = new DateTime(Convert.ToInt64(currentrow[7])),
						Extrafields = currentrow[9]
					};

					if (currentrow.Length > 10)
					{
						po.SalesOrderNumber = currentrow[10];
					}

					if (currentrow.Length > 11)
					{
						po.ShipmentNumber = currentrow[11];
					}

					po.Locked = true;
					po.Type = type;
					po.LastMasterUpdate = DateTime.MinValue;
					ItemReceiptEx.AddPO(po);
				}
			}
			catch (Exception exc)
			{
				Logger.CreateLog(exc);
			}

			File.Delete(poFile);
		}

		/// <summary>
		/// obj must hold three strings in the order quantity, SKU group, ids. They are sent after
		/// the salesman id in the order salesmanId|skuGroup|Qty|ids.
		/// </summary>
		static public void GetItemReceiptsForGroup(List<object> obj)
		{
			string Qty = (string)obj[0];
			string skuGroup = (string)obj[1];
			string ids = (string)obj[2];

			try
			{
				using (NetAccess na = new NetAccess())
				{
					na.OpenConnection();
					
					na.WriteStringToNetwork("HELO");
					na.WriteStringToNetwork(Config.GetAuthString());

					string file = Path.GetTempFileName();

					na.WriteStringToNetwork("CreatePoGroupCommand");
					na.WriteStringToNetwork($"{Config.SalesmanId}|{skuGroup}|{Qty}|{ids}");
					string Result = na.ReadStringFromNetwork();

					ManageException(Result);

					na.ReceiveFile(file, null);

					na.CloseConnection();

					LoadPOGroup(file);
				}
			}
			catch
			{
				throw;
			}
		}

		/// <summary>
		/// Unlike LoadFullPO, this replaces the whole ItemReceiptEx list with the group's receipts.
		/// It uses the same column layout, and each receipt is typed as EntityTypeEx.PO.
		/// </summary>
		static void LoadPOGroup(string poFile)
		{
			ItemReceiptEx.List.Clear();

			try
			{
				using (StreamReader sr = new StreamReader(poFile))
				{
					string tempString;

					while ((tempString = sr.ReadLine()) != null)
					{
						string[] currentrow = tempString.Split(DataLineSplitter);

						var po = new ItemReceiptEx
						{
							UniqueId = currentrow[0],
							PoNumber = currentrow[1],
							Comment = currentrow[2],
							DateCreated = new DateTime(Convert.ToInt64(currentrow[3], CultureInfo.InvariantCulture)),
							DueDate = new DateTime(Convert.ToInt64(currentrow[4], CultureInfo.InvariantCulture)),
							VendorId = Convert.ToInt32(currentrow[5], CultureInfo.InvariantCulture),
							ClockIn = new DateTime(Convert.ToInt64(currentrow[7])),
							Extrafields = currentrow[9]
						};

						if (currentrow.Length > 10)
						{
							po.SalesOrderNumber = currentrow[10];
						}

						if (currentrow.Length > 11)
						{
							po.ShipmentNumber = currentrow[11];
						}

						po.Locked = true;
						po.Type = EntityTypeEx.PO;
						po.LastMasterUpdate = DateTime.MinValue;
						ItemReceiptEx.AddPO(po);
					}
				}
			}
			catch (Exception exc)
			{
				Logger.CreateLog(exc);
			}

			File.Delete(poFile);
		}

		#endregion
	}
}
