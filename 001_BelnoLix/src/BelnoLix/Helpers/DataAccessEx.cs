/*
 * Downloads warehouse reference data and product lookups from a server through NetAccess sessions,
 * then loads the results into the DatabaseEx store or into in-memory lists. Most methods open a
 * connection and send "HELO", the auth string, a command name and its arguments. They then receive
 * either a reply string or a file in a temp path, close the connection, and hand the file to a
 * private Load method that splits each line and inserts rows. Config holds shared state:
 * last-update timestamps that go out with requests and are advanced after a successful load, and
 * resume fields that let product and product-parameter loads continue after an interruption. Entry
 * points taking List<object> receive a CircleProgressBar as args[0] for progress, and
 * ManageException turns "Exception_n" replies into WarehouseException.
 */
using System;
using System.Globalization;
using System.Collections.Generic;
using System.IO;
using Android.Widget;
using System.Xml;
using Java.Lang.Reflect;
using Java.Nio;
using ElmetroMigration;
using Lsjwzh.Widget.MaterialLoadingProgressBar;

namespace DrameTia
{
	public partial class DataAccessEx
	{
		/// <summary>
		/// Field separator for most downloaded files; LoadUoM splits its rows on a different
		/// character.
		/// </summary>
		public static char[] DataLineSplitter = "|".ToCharArray();

		/// <summary>
		/// Filled by GetCommunicatorVersion and read by CheckCommunicatorVersion; while it is null
		/// or empty every version check returns false.
		/// </summary>
		public static string CommunicatorVersion { get; set; }

		/// <summary>
		/// Sends the current gateway address to a fixed host and port and replaces
		/// Config.IPAddressGateway with whatever string the server returns. Unlike the other
		/// sessions here, no HELO or auth string is sent first.
		/// </summary>
		public static void GetMappedAddress()
		{
			using (NetAccess netAccess = new NetAccess())
			{
				netAccess.OpenConnection("app.example", 9999);
				netAccess.WriteStringToNetwork("ServerMappingCommand");
				netAccess.WriteStringToNetwork(Config.IPAddressGateway);

				Config.IPAddressGateway = netAccess.ReadStringFromNetwork();
				netAccess.CloseConnection();
			}
		}

		/// <summary>
		/// A failure is only logged, so CommunicatorVersion keeps its previous value.
		/// </summary>
		public static void GetCommunicatorVersion()
		{
			try
			{
				CommunicatorVersion = NetAccess.GetCommunicatorVersion();
			}
			catch (Exception err)
			{
				Logger.CreateLog(err);
			} 
		}

		/// <summary>
		/// Compares dotted numeric versions part by part over the shorter length. "2.5.1" against a
		/// minimum of "2.4" compares 2 with 2, then 5 with 4, and returns true. If all shared parts
		/// are equal the result is true, so "2.4" passes a minimum of "2.4.9" because the third
		/// part is never compared. A non-numeric part makes int.Parse throw FormatException.
		/// </summary>
		public static bool CheckCommunicatorVersion(string min)
		{
			string version = CommunicatorVersion;

			if (string.IsNullOrEmpty(version))
				return false;

			string[] vParts = version.Split('.');
			string[] minParts = min.Split('.');

			int count = vParts.Length > minParts.Length ? minParts.Length : vParts.Length;

			for (int i = 0; i < count; i++)
			{
				// The first unequal part decides the result, and later parts are not examined.
				if (int.Parse(vParts[i]) > int.Parse(minParts[i]))
					return true;

				if (int.Parse(vParts[i]) < int.Parse(minParts[i]))
					return false;
			}

			return true;
		}

		/// <summary>
		/// Creates the database at Config.DatabaseExPath; exceptions are logged and not rethrown,
		/// so the caller cannot tell whether it succeeded.
		/// </summary>
		public static void Initialize()
		{
			try
			{
				DatabaseEx.CreateDatabase(Config.DatabaseExPath);

				Logger.CreateLog("Companies Loaded");
			}
			catch (Exception r)
			{
				Logger.CreateLog(r);
			}
		}

		/// <summary>
		/// A reply that does not start with "Exception_" counts as success and is ignored.
		/// Otherwise the text after the first underscore is converted to a WarehouseExceptionType,
		/// so "Exception_5" gives value 5, and non-numeric text throws FormatException. Done and
		/// UserPasswordReset return normally, each listed code throws WarehouseException with a
		/// user-facing message, and a code with no case also returns normally.
		/// </summary>
		static void ManageException(string s)
		{
			if (!s.StartsWith("Exception_"))
				return;

			WarehouseExceptionType exceptionType = (WarehouseExceptionType)Convert.ToInt32(s.Split('_')[1]);

			switch (exceptionType)
			{
				case WarehouseExceptionType.Done:
				case WarehouseExceptionType.UserPasswordReset:
					break;
				case WarehouseExceptionType.Error:
					throw new WarehouseException(WarehouseExceptionType.Error, "Error processing request.");
				case WarehouseExceptionType.InventoryLocked:
					throw new WarehouseException(WarehouseExceptionType.InventoryLocked, "The inventory position is being used by other user. Please try again.");
				case WarehouseExceptionType.TransactionStatus:
					throw new WarehouseException(WarehouseExceptionType.TransactionStatus, "This transaction was already completed.");
				case WarehouseExceptionType.LineLocked:
					throw new WarehouseException(WarehouseExceptionType.LineLocked, "This line is being processed by other user. Please try again.");
				case WarehouseExceptionType.LineNotFound:
					throw new WarehouseException(WarehouseExceptionType.LineNotFound, "Transaction line was not found.");
				case WarehouseExceptionType.ExistingGroup:
					throw new WarehouseException(WarehouseExceptionType.ExistingGroup, "There is already a group that contains one of the selected transactions.");
				case WarehouseExceptionType.GroupNotFound:
					throw new WarehouseException(WarehouseExceptionType.GroupNotFound, "The group was eliminated or closed. Please refresh and try again.");
				case WarehouseExceptionType.MoreThanOrdered:
					throw new WarehouseException(WarehouseExceptionType.MoreThanOrdered, "You cannot add over the quantity ordered.");
				case WarehouseExceptionType.DetailNotFound:
					throw new WarehouseException(WarehouseExceptionType.DetailNotFound, "The item was not found in the transaction.");
				case WarehouseExceptionType.NotEnoughInventory:
					throw new WarehouseException(WarehouseExceptionType.NotEnoughInventory, "There is no enough inventory.");

				case WarehouseExceptionType.SwapOverQty:
					throw new WarehouseException(WarehouseExceptionType.SwapOverQty, "You cannot swap over the quantity pending to pick.");
				case WarehouseExceptionType.UserInactive:
					throw new WarehouseException(WarehouseExceptionType.UserInactive, "This user is inactive.");
			}
		}

		/// <summary>
		/// args[0] must be the CircleProgressBar. Progress text is shown during the download and
		/// the load, and the bar is reset to 0 afterwards; if the inner call throws, the reset
		/// lines do not run.
		/// </summary>
		public static void GetCategories(List<object> args)
		{
			CircleProgressBar loadingBox = (CircleProgressBar)args[0];
			loadingBox.ShowProgressText = true;

			GetCategories(loadingBox);

			loadingBox.Progress = 0;
			loadingBox.ShowProgressText = false;
		}

		static void GetCategories(CircleProgressBar loadingBox)
		{
			try
			{
				Logger.CreateLog("Downloading data in DataAccessEx");

				using (NetAccess netAccess = new NetAccess())
				{
					string categoriesFile = System.IO.Path.GetTempFileName();

					netAccess.OpenConnection();
					netAccess.WriteStringToNetwork("HELO");
					netAccess.WriteStringToNetwork(Config.GetAuthString());

					netAccess.WriteStringToNetwork("WarehouseProductCategoriesCommand");
					// The argument carries the salesman id and the ticks of the last categories
					// update, joined by the field separator.
					netAccess.WriteStringToNetwork(Config.SalesmanId + "|" + Config.LastCategoriesUpdate.Ticks);

					// The row count arrives before the file and is divided by 100 to get the
					// number of rows per one percent of progress.
					int count = Convert.ToInt32(netAccess.ReadStringFromNetwork());
					netAccess.ReceiveFile(categoriesFile, null);
					netAccess.CloseConnection();

					LoadCategories(categoriesFile, loadingBox, count / 100);
				}
			}
			catch
			{
				throw;
			}
		}

		/// <summary>
		/// count is rows per progress step. With 1,000 rows count is 10, so every tenth row adds 1
		/// to Progress. With fewer than 100 rows count is 0, counter never equals it, and only the
		/// loop after end of file fills the bar.
		/// </summary>
		static void LoadCategories(string categoriesFile, CircleProgressBar loadingBox, int count)
		{
			int counter = 0;

			try
			{
				using (StreamReader sr = new StreamReader(categoriesFile))
				{
					string line;
					while ((line = sr.ReadLine()) != null) // Read until end of file
					{
						string[] currentrow = line.Split(DataLineSplitter);

						CategoryEx category = new CategoryEx();
						// Only columns 0, 1 and 3 are read. A row with fewer than four fields
						// throws and aborts the load.
						category.Id = Convert.ToInt32(currentrow[0], CultureInfo.InvariantCulture);
						category.Name = currentrow[1];
						category.ParentId = Convert.ToInt32(currentrow[3], CultureInfo.InvariantCulture);

						DatabaseEx.InsertCategory(category);

						counter++;

						if (counter == count)
						{
							if (loadingBox.Progress < 100)
								loadingBox.Progress += 1;

							counter = 0;
						}
					}

					// Tops the bar up to 100 because the integer division usually leaves it short.
					while (loadingBox.Progress < 100)
						loadingBox.Progress += 1;
				}
			}
			catch (Exception err)
			{
				// On failure the temp file is removed and the exception rethrown, so
				// LastCategoriesUpdate is not advanced and the next request sends the old
				// timestamp.
				Logger.CreateLog(err);

				File.Delete(categoriesFile);

				throw;
			}

			File.Delete(categoriesFile);

			// Reached only after every row was inserted; the ticks of this time are what the next
			// GetCategories request sends.
			Config.LastCategoriesUpdate = DateTime.Now;
			Config.SaveDownloadStatus();
		}

		/// <summary>
		/// args is not read; the overload only matches the List&lt;object&gt; signature.
		/// </summary>
		public static void GetUoM(List<object> args)
		{
			GetUoM();
		}

		/// <summary>
		/// No timestamp is sent, so each call receives a full unit list, and LoadUoM rebuilds the
		/// in-memory list from it.
		/// </summary>
		static void GetUoM()
		{
			try
			{
				Logger.CreateLog("Downloading data in DataAccessEx");

				using (NetAccess netAccess = new NetAccess())
				{
					netAccess.OpenConnection();
					netAccess.WriteStringToNetwork("HELO");
					netAccess.WriteStringToNetwork(Config.GetAuthString());

					string uomFile = System.IO.Path.GetTempFileName();

					netAccess.WriteStringToNetwork("UoMsCommand");
					netAccess.ReceiveFile(uomFile, null);
					netAccess.CloseConnection();

					LoadUoM(uomFile);
				}
			}
			catch
			{
				throw;
			}
		}

		/// <summary>
		/// The in-memory unit list is cleared before reading, so a failed read leaves it empty or
		/// partly filled.
		/// </summary>
		static void LoadUoM(string uomFile)
		{
			UnitOfMeasure.Clear();

			try
			{
				using (StreamReader sr = new StreamReader(uomFile))
				{
					string line;

					while ((line = sr.ReadLine()) != null) // Read until end of file
					{
						// Unit rows use their own field separator, not DataLineSplitter.
						string[] currentrow = line.Split(new char[1] { (char)20 });

						bool add = true;

						// When column 8 is present it decides whether the row is used: a row
						// without it is included, and a row whose value parses to false is
						// skipped.
						if (currentrow.Length > 8)
							add = Convert.ToBoolean(currentrow[8], CultureInfo.InvariantCulture);

						if (!add)
							continue;

						UnitOfMeasure uom = new UnitOfMeasure();
						uom.Id = Convert.ToInt32(currentrow[0], CultureInfo.InvariantCulture);
						uom.Name = currentrow[1];
						uom.Conversion = Convert.ToSingle(currentrow[2], CultureInfo.InvariantCulture);
						uom.FamilyId = currentrow[3];
						// Each flag is true only for the exact text "1".
						uom.IsBase = currentrow[4] == "1";
						uom.IsDefault = currentrow[5] == "1";
						uom.OriginalId = currentrow[6];
						uom.IsActive = true;

						// DefaultPurchase is set only when column 7 exists and is non-empty;
						// otherwise it keeps its default.
						if (currentrow.Length > 7 && !string.IsNullOrEmpty(currentrow[7]))
						{
							uom.DefaultPurchase = Convert.ToBoolean(currentrow[7], CultureInfo.InvariantCulture);
						}

						uom.IsActive = true;

						UnitOfMeasure.AddNewUnit(uom);
					}
				}
			}
			catch (Exception err)
			{
				// Errors are only logged: the units read so far remain, the temp file is still
				// deleted, and the caller sees no exception.
				Logger.CreateLog(err);
			}

			File.Delete(uomFile);
			Logger.CreateLog(string.Format("Loaded {0} unit of measures", UnitOfMeasure.UnitsOfM.Count));
		}

		/// <summary>
		/// Downloads parameter definitions for the current salesman and inserts them; no
		/// last-update timestamp is sent or advanced for this data.
		/// </summary>
		public static void GetParameters(List<object> args)
		{
			try
			{
				Logger.CreateLog("Downloading data in DataAccessEx");

				using (NetAccess netAccess = new NetAccess())
				{
					netAccess.OpenConnection();
					netAccess.WriteStringToNetwork("HELO");
					netAccess.WriteStringToNetwork(Config.GetAuthString());

					string productsFile = System.IO.Path.GetTempFileName();

					netAccess.WriteStringToNetwork("GetParametersCommand");
					netAccess.WriteStringToNetwork(Config.SalesmanId.ToString());
					netAccess.ReceiveFile(productsFile, null);
					netAccess.CloseConnection();

					LoadParameters(productsFile);
				}
			}
			catch
			{
				throw;
			}
		}

		static void LoadParameters(string productsFile)
		{
			try
			{
				using (StreamReader sr = new StreamReader(productsFile))
				{
					string line;
					while ((line = sr.ReadLine()) != null) // Read until end of file
					{
						string[] currentrow = line.Split(DataLineSplitter);
						// Columns 0, 1, 2, 4 and 6 are required. In column 4 any positive number
						// means mandatory.
						Parameter param = new Parameter()
						{
							Id = Convert.ToInt32(currentrow[0]),
							Name = currentrow[1],
							IsMandatory = Convert.ToInt32(currentrow[4]) > 0,
							Extrafields = currentrow[6]
						};

						// Type names are matched case-insensitively; an unknown name leaves TypeId
						// at its default.
						switch (currentrow[2].ToLower())
						{
							case "text": param.TypeId = 0; break;
							case "numeric": param.TypeId = 1; break;
							case "selection": param.TypeId = 2; break;
							case "date": param.TypeId = 3; break;
						}

						// The later columns are optional flags, read only when the row is long
						// enough and true only for "1".
						if (currentrow.Length > 7)
							param.UsedForFifo = currentrow[7] == "1";

						if (currentrow.Length > 9)
							param.IsVisible = currentrow[9] == "1";

						if (currentrow.Length > 9)
							param.IsVisible = currentrow[9] == "1";

						if (currentrow.Length > 10)
							param.UsedForScan = currentrow[10] == "1";

						DatabaseEx.InsertParameter(param);
					}
				}
			}
			catch (Exception err)
			{
				Logger.CreateLog(err);

				File.Delete(productsFile);

				throw err;
			}

			File.Delete(productsFile);
		}

		/// <summary>
		/// Same contract as the categories entry point: args[0] is the bar, and it is reset only if
		/// the load returns normally.
		/// </summary>
		public static void GetProducts(List<object> args)
		{
			CircleProgressBar loadingBox = (CircleProgressBar)args[0];
			loadingBox.ShowProgressText = true;

			GetProducts(loadingBox);

			loadingBox.ShowProgressText = false;
			loadingBox.Progress = 0;
		}

		/// <summary>
		/// Looks first for an interrupted products load (file type 1). If that temp file still
		/// exists, loading resumes from it with the saved line count and returns without contacting
		/// the server. If the file is gone, the resume fields are cleared and saved so that a fresh
		/// download follows.
		/// </summary>
		static void GetProducts(CircleProgressBar loadingBox)
		{
			try
			{
				if (!string.IsNullOrEmpty(Config.CurrentProcessingFile) && Config.CurrentProcessingFileType == 1)
				{
					if (File.Exists(Config.CurrentProcessingFile))
					{
						LoadProducts(Config.CurrentProcessingFile, loadingBox, Config.CurrentProcessingFileLinesCount / 90);
						return;
					}
					else
					{
						Config.CurrentProcessingFile = string.Empty;
						Config.CurrentProcessingFileType = 0;
						Config.CurrentProcessingFileLine = -1;
						Config.CurrentProcessingFileLinesCount = 0;
						Config.SaveDownloadStatus();
					}
				}
			}
			catch (Exception err)
			{
				Config.CurrentProcessingFile = string.Empty;
				Config.CurrentProcessingFileType = 0;
				Config.CurrentProcessingFileLine = -1;
				Config.CurrentProcessingFileLinesCount = 0;
				Config.SaveDownloadStatus();

				Logger.CreateLog(err);
			}

			try
			{
				Logger.CreateLog("Downloading data in DataAccessEx");

				using (NetAccess netAccess = new NetAccess())
				{
					netAccess.OpenConnection();
					netAccess.WriteStringToNetwork("HELO");
					netAccess.WriteStringToNetwork(Config.GetAuthString());

					string productsFile = System.IO.Path.GetTempFileName();

					netAccess.WriteStringToNetwork("WarehouseProductsCommand");
					netAccess.WriteStringToNetwork(Config.LastProductsUpdate.Ticks + "|" + Config.SalesmanId);

					// count / 90 gives rows per progress step: with 9,000 rows every 100 rows add
					// 1 to Progress.
					int count = Convert.ToInt32(netAccess.ReadStringFromNetwork());
					netAccess.ReceiveFile(productsFile, loadingBox);
					netAccess.CloseConnection();

					// The file is registered as the current products load before parsing, with
					// line -1 meaning no row is done yet, so an interruption inside LoadProducts
					// can resume from this file.
					Config.CurrentProcessingFile = productsFile;
					Config.CurrentProcessingFileType = 1;
					Config.CurrentProcessingFileLinesCount = count;
					Config.CurrentProcessingFileLine = -1;
					Config.SaveDownloadStatus();

					LoadProducts(productsFile, loadingBox, count / 90);
				}
			}
			catch
			{
				throw;
			}
		}

		/// <summary>
		/// Skips every line whose index is at or below Config.CurrentProcessingFileLine and saves
		/// the index after each stored row, so a restart continues after the last product written.
		/// counter and i also advance on skipped lines, so progress reflects the position in the
		/// whole file.
		/// </summary>
		static void LoadProducts(string productsFile, CircleProgressBar loadingBox, int count)
		{
			int counter = 0;

			int i = 0;

			try
			{
				using (StreamReader sr = new StreamReader(productsFile))
				{
					string line;

					List<ProductEx> products = null;

					while ((line = sr.ReadLine()) != null) // Read until end of file
					{
						if (i > Config.CurrentProcessingFileLine)
						{
							string[] currentrow = line.Split(DataLineSplitter);

							ProductEx product = CreateProductFromString(currentrow);

							if (products == null)
							{
								DatabaseEx.InsertProduct(product);
							}
							else
							{
								if (products.Count == 500)
								{
									DatabaseEx.InsertProducts(products);
									products.Clear();
								}
								else
								{
									products.Add(product);
								}
							}

							// A save after every row bounds the work repeated after an
							// interruption to at most one row.
							Config.CurrentProcessingFileLine = i;
							Config.SaveDownloadStatus();
						}

						counter++;
						i++;

						if (counter == count)
						{
							if (loadingBox.Progress < 100)
								loadingBox.Progress += 1;

							counter = 0;
						}
					}

					if (products != null)
					{
						if (products.Count > 0)
						{
							DatabaseEx.InsertProducts(products);
							products.Clear();
						}
					}

					while (loadingBox.Progress < 100)
						loadingBox.Progress += 1;
				}
			}
			catch (Exception err)
			{
				// On failure the file is removed and the resume state cleared, so the next call
				// downloads again instead of resuming.
				Logger.CreateLog(err);

				File.Delete(productsFile);

				Config.CurrentProcessingFile = string.Empty;
				Config.CurrentProcessingFileType = 0;
				Config.CurrentProcessingFileLine = -1;
				Config.CurrentProcessingFileLinesCount = 0;
				Config.SaveDownloadStatus();

				throw;
			}

			File.Delete(productsFile);

			// Advanced only after a full pass; the next products request sends these ticks.
			Config.LastProductsUpdate = DateTime.Now;

			Config.CurrentProcessingFile = string.Empty;
			Config.CurrentProcessingFileType = 0;
			Config.CurrentProcessingFileLine = -1;
			Config.CurrentProcessingFileLinesCount = 0;
			Config.SaveDownloadStatus();
		}

		/// <summary>
		/// Maps a split product row by position: 0 id, 1 name, 2 description, 3 code, 4 UPC, 5 SKU,
		/// 6 item type, 7 and 8 extra fields, 9 UoM family, 10 category, 11 pallet size, 14 active
		/// flag. Columns 12 and 13 are not read. A row shorter than 15 fields throws
		/// IndexOutOfRangeException, and Convert.ToBoolean accepts only "True" or "False" text, not
		/// "1".
		/// </summary>
		static ProductEx CreateProductFromString(string[] currentrow)
		{
			ProductEx product = new ProductEx();
			product.Id = Convert.ToInt32(currentrow[0], CultureInfo.InvariantCulture);
			product.Name = currentrow[1];
			product.Description = currentrow[2];
			product.Code = currentrow[3];
			product.UPC = currentrow[4];
			product.SKU = currentrow[5];
			product.ItemTypeId = Convert.ToInt32(currentrow[6], CultureInfo.InvariantCulture);
			product.Extrafields = currentrow[7];
			product.NonVisibleExtrafields = currentrow[8];
			product.UoMFamilyId = currentrow[9];
			product.CategoryId = Convert.ToInt32(currentrow[10], CultureInfo.InvariantCulture);
			product.PalletSize = Convert.ToInt32(currentrow[11]);
			product.IsActive = Convert.ToBoolean(currentrow[14]);

			return product;
		}

		/// <summary>
		/// Sends salesman id, product id, weight, UPC, SKU and capacity as one separated line. The
		/// local product is changed and stored only after ManageException accepts the reply; an
		/// "Exception_n" reply throws before any field is touched.
		/// </summary>
		public static void UpdateProductFields(ProductEx product, double w, string upc, string sku, int capacity)
		{
			try
			{
				using (NetAccess netAccess = new NetAccess())
				{
					netAccess.OpenConnection();
					netAccess.WriteStringToNetwork("HELO");
					netAccess.WriteStringToNetwork(Config.GetAuthString());

					netAccess.WriteStringToNetwork("UpdateProductFieldsCommand");
					// string.Format writes the double with the current culture, so its decimal
					// separator follows the device setting.
					netAccess.WriteStringToNetwork(string.Format("{0}|{1}|{2}|{3}|{4}|{5}", Config.SalesmanId, product.Id, w, upc, sku, capacity));

					string result = netAccess.ReadStringFromNetwork();
					netAccess.CloseConnection();

					ManageException(result);

					product.AverageWeight = w;
					product.UPC = upc;
					product.SKU = sku;
					product.PalletSize = capacity;

					DatabaseEx.InsertProduct(product);
				}
			}
			catch
			{
				throw;
			}
		}

		public static void GetProductImages(List<object> obj)
		{
			GetProductImages();
		}

		/// <summary>
		/// Runs two sessions. The first asks when the server's image file last changed and stops if
		/// that time is earlier than Config.LastProductsImgUpdate; an equal time goes on. The
		/// second downloads the image map and passes it to ProductImage.UpdateMap only when
		/// ReceiveFile returned nonzero.
		/// </summary>
		static void GetProductImages()
		{
			try
			{
				using (NetAccess netAccess = new NetAccess())
				{
					netAccess.OpenConnection();
					netAccess.WriteStringToNetwork("HELO");
					netAccess.WriteStringToNetwork(Config.GetAuthString());

					netAccess.WriteStringToNetwork("LastDateImageFileUpdatedCommand");
					DateTime imageUpdated = new DateTime(Convert.ToInt64(netAccess.ReadStringFromNetwork()));
					netAccess.WriteStringToNetwork("Goodbye");
					netAccess.CloseConnection();

					if (imageUpdated < Config.LastProductsImgUpdate)
						return;
				}
			}
			catch (Exception e)
			{
				throw;
			}

			string productImagesMap = null;

			try
			{
				using (NetAccess netAccess = new NetAccess())
				{
					productImagesMap = Path.GetTempFileName();
					bool imagesMapExists = false;

					netAccess.OpenConnection();
					netAccess.WriteStringToNetwork("HELO");
					netAccess.WriteStringToNetwork(Config.GetAuthString());

					netAccess.WriteStringToNetwork("ProductImages");
					imagesMapExists = netAccess.ReceiveFile(productImagesMap, null) != 0;

					netAccess.WriteStringToNetwork("Goodbye");
					netAccess.CloseConnection();

					if (imagesMapExists)
						ProductImage.UpdateMap(productImagesMap, true);
				}
			}
			catch (Exception ex)
			{
				throw;
			}
			finally
			{
				if (File.Exists(productImagesMap))
					File.Delete(productImagesMap);
			}
		}

		/// <summary>
		/// Uses the same resume scheme as GetProducts, with file type 2. An existing saved file is
		/// resumed and the method returns early; a missing file clears the state, and a fresh
		/// download follows.
		/// </summary>
		public static void GetProductParameters(List<object> args)
		{
			CircleProgressBar loadingBox = (CircleProgressBar)args[0];

			loadingBox.ShowProgressText = true;

			try
			{
				if (!string.IsNullOrEmpty(Config.CurrentProcessingFile) && Config.CurrentProcessingFileType == 2)
				{
					if (File.Exists(Config.CurrentProcessingFile))
					{
						LoadProductParameters(Config.CurrentProcessingFile, loadingBox, Config.CurrentProcessingFileLinesCount / 90);

						return;
					}
					else
					{
						Config.CurrentProcessingFile = string.Empty;
						Config.CurrentProcessingFileType = 0;
						Config.CurrentProcessingFileLine = -1;
						Config.CurrentProcessingFileLinesCount = 0;
						Config.SaveDownloadStatus();
					}
				}
			}
			catch (Exception err)
			{
				Config.CurrentProcessingFile = string.Empty;
				Config.CurrentProcessingFileType = 0;
				Config.CurrentProcessingFileLine = -1;
				Config.CurrentProcessingFileLinesCount = 0;
				Config.SaveDownloadStatus();

				Logger.CreateLog(err);
			}

			try
			{
				Logger.CreateLog("Downloading data in DataAccessEx");

				using (NetAccess netAccess = new NetAccess())
				{
					netAccess.OpenConnection();
					netAccess.WriteStringToNetwork("HELO");
					netAccess.WriteStringToNetwork(Config.GetAuthString());

					string parFile = Path.GetTempFileName();

					netAccess.WriteStringToNetwork("GetProductParametersCommand");
					netAccess.WriteStringToNetwork(Config.LastParameterUpdate.Ticks + "|" + Config.SalesmanId);

					int count = Convert.ToInt32(netAccess.ReadStringFromNetwork());
					netAccess.ReceiveFile(parFile, null);
					netAccess.CloseConnection();

					// Progress jumps to 10 once the file has arrived, before any row is parsed.
					loadingBox.Progress = 10;

					// Type 2 marks this as a product-parameter load for the resume check at the
					// top of this method.
					Config.CurrentProcessingFile = parFile;
					Config.CurrentProcessingFileType = 2;
					Config.CurrentProcessingFileLinesCount = count;
					Config.CurrentProcessingFileLine = -1;
					Config.SaveDownloadStatus();

					LoadProductParameters(parFile, loadingBox, count / 90);
				}

				loadingBox.ShowProgressText = false;
				loadingBox.Progress = 0;
			}
			catch
			{
				loadingBox.ShowProgressText = false;
				loadingBox.Progress = 0;

				throw;
			}
		}

		/// <summary>
		/// Mirrors LoadProducts. Lines at or below the saved index are skipped, and each processed
		/// row is saved as the new index. Success advances LastParameterUpdate and clears the
		/// resume fields; failure deletes the file and clears them so the next call downloads
		/// again.
		/// </summary>
		static void LoadProductParameters(string productsFile, CircleProgressBar loadingBox, int count)
		{
			try
			{
				using (StreamReader sr = new StreamReader(productsFile))
				{
					string line;

					int counter = 0;

					int i = 0;

					while ((line = sr.ReadLine()) != null) // Read until end of file
					{
						string[] currentrow = line.Split(DataLineSplitter);

						if (i > Config.CurrentProcessingFileLine)
						{
							InsertProductParametersFromString(currentrow);

							Config.CurrentProcessingFileLine = i;
							Config.SaveDownloadStatus();
						}

						counter++;
						i++;

						if (counter == count)
						{
							if (loadingBox.Progress < 100)
								loadingBox.Progress += 1;

							counter = 0;
						}
					}

					while (loadingBox.Progress < 100)
						loadingBox.Progress += 1;
				}
			}
			catch (Exception err)
			{
				Logger.CreateLog(err);

				File.Delete(productsFile);

				Config.CurrentProcessingFile = string.Empty;
				Config.CurrentProcessingFileType = 0;
				Config.CurrentProcessingFileLine = -1;
				Config.CurrentProcessingFileLinesCount = 0;
				Config.SaveDownloadStatus();

				throw err;
			}

			File.Delete(productsFile);

			Config.LastParameterUpdate = DateTime.Now;

			Config.CurrentProcessingFile = string.Empty;
			Config.CurrentProcessingFileType = 0;
			Config.CurrentProcessingFileLine = -1;
			Config.CurrentProcessingFileLinesCount = 0;
			Config.SaveDownloadStatus();
		}

		/// <summary>
		/// Downloads parameter values changed since Config.LastQrUpdate and inserts them.
		/// CreateQrUniqueId also calls it with null args, which this method never reads.
		/// </summary>
		public static void GetProductParameterValues(List<object> args)
		{
			try
			{
				Logger.CreateLog("Downloading data in DataAccessEx");

				using (NetAccess netAccess = new NetAccess())
				{
					netAccess.OpenConnection();
					netAccess.WriteStringToNetwork("HELO");
					netAccess.WriteStringToNetwork(Config.GetAuthString());

					string qrFile = System.IO.Path.GetTempFileName();

					netAccess.WriteStringToNetwork("GetQRCommand");
					netAccess.WriteStringToNetwork(Config.LastQrUpdate.Ticks.ToString());
					netAccess.ReceiveFile(qrFile, null);
					netAccess.CloseConnection();

					LoadProductParameterValues(qrFile);
				}
			}
			catch
			{
				throw;
			}
		}

		/// <summary>
		/// Row columns are 0 id, 1 unique id, 2 product parameter id, 3 value and 4 extra fields.
		/// Any error is logged and swallowed after the file is deleted, so LastQrUpdate stays
		/// unchanged and the same range is requested next time. Success persists through
		/// SaveSettings rather than SaveDownloadStatus.
		/// </summary>
		static void LoadProductParameterValues(string productsFile)
		{
			try
			{
				using (StreamReader sr = new StreamReader(productsFile))
				{
					string line;
					while ((line = sr.ReadLine()) != null) // Read until end of file
					{
						string[] currentrow = line.Split(DataLineSplitter);

						int id = Convert.ToInt32(currentrow[0]);
						string unifqueId = currentrow[1];
						int prodParamId = Convert.ToInt32(currentrow[2]);
						string value = currentrow[3];
						string extraFields = currentrow[4];

						ParameterValue pValue = new ParameterValue()
						{
							Id = id,
							UniqueId = unifqueId,
							ProductParameterId = prodParamId,
							Value = value,
							Extrafields = extraFields
						};

						DatabaseEx.InsertParameterValue(pValue);
					}
				}
			}
			catch (Exception err)
			{
				Logger.CreateLog(err);

				File.Delete(productsFile);

				return;
			}

			File.Delete(productsFile);

			Config.LastQrUpdate = DateTime.Now;
			Config.SaveSettings();
		}

		/// <summary>
		/// Joins the values as "parameterId:value" pairs with the field separator: ids 5 and 7 with
		/// values "A" and "B" give "5:A|7:B". An empty list returns "" without contacting the
		/// server. Once the reply passes ManageException, the local values are refreshed, and the
		/// reply string itself is returned as the id.
		/// </summary>
		public static string CreateQrUniqueId(List<ParameterValue> values)
		{
			if (values.Count == 0)
				return "";

			string parameterValues = "";

			foreach (ParameterValue value in values)
			{
				if (!string.IsNullOrEmpty(parameterValues))
					parameterValues += "|";

				parameterValues += string.Format("{0}:{1}", value.ProductParameterId, value.Value);
			}

			try
			{
				using (NetAccess netAccess = new NetAccess())
				{
					netAccess.OpenConnection();
					netAccess.WriteStringToNetwork("HELO");
					netAccess.WriteStringToNetwork(Config.GetAuthString());

					netAccess.WriteStringToNetwork("CreateQRCommand");
					netAccess.WriteStringToNetwork(parameterValues);
					string result = netAccess.ReadStringFromNetwork();
					netAccess.CloseConnection();

					ManageException(result);

					GetProductParameterValues(null);

					return result;
				}
			}
			catch (Exception e)
			{
				// Any failure, including a WarehouseException from ManageException or from the
				// refresh, is logged and then rethrown.
				Logger.CreateLog(e);
				throw e;
			}
		}

		/// <summary>
		/// Fetches the product-parameter rows for one product and stores them with their default
		/// values; the count string has to be read before the file arrives.
		/// </summary>
		public static void GetParametersFor(ProductEx product)
		{
			try
			{
				Logger.CreateLog("Downloading data in DataAccessEx");

				using (NetAccess netAccess = new NetAccess())
				{
					netAccess.OpenConnection();
					netAccess.WriteStringToNetwork("HELO");
					netAccess.WriteStringToNetwork(Config.GetAuthString());

					string productsFile = System.IO.Path.GetTempFileName();

					netAccess.WriteStringToNetwork("GetParametersForProductCommand");
					netAccess.WriteStringToNetwork(product.Id.ToString());

					int parameters = Convert.ToInt32(netAccess.ReadStringFromNetwork());
					netAccess.ReceiveFile(productsFile, null);
					netAccess.CloseConnection();

					LoadProductParameters(productsFile);
				}
			}
			catch
			{
				throw;
			}
		}

		/// <summary>
		/// Non-resumable form of the product-parameter load: every line is inserted, nothing is
		/// written to Config, and no timestamp is advanced.
		/// </summary>
		static void LoadProductParameters(string productsFile)
		{
			try
			{
				using (StreamReader sr = new StreamReader(productsFile))
				{
					string line;
					while ((line = sr.ReadLine()) != null) // Read until end of file
					{
						string[] currentrow = line.Split(DataLineSplitter);

						InsertProductParametersFromString(currentrow);
					}
				}
			}
			catch (Exception err)
			{
				Logger.CreateLog(err);

				File.Delete(productsFile);

				throw err;
			}

			File.Delete(productsFile);
		}

		/// <summary>
		/// Columns 0 to 2 are the product-parameter id, the product id and the parameter id, and
		/// optional default values follow in column 3. Existing defaults for that id are deleted
		/// before the new ones are inserted, so repeated loads replace them rather than add to
		/// them. Empty pieces are skipped.
		/// </summary>
		static void InsertProductParametersFromString(string[] currentrow)
		{
			int id = Convert.ToInt32(currentrow[0]);
			int productId = Convert.ToInt32(currentrow[1]);
			int paramId = Convert.ToInt32(currentrow[2]);

			ProductParameter productParameter = new ProductParameter()
			{
				Id = id,
				ProductId = productId,
				ParameterId = paramId
			};

			DatabaseEx.InsertProductParameter(productParameter);

			DatabaseEx.DeleteDefaultValuesForPP(productParameter.Id);

			if (currentrow.Length > 3)
			{
				string[] values = currentrow[3].Split('|');

				foreach (string value in values)
				{
					if (!String.IsNullOrEmpty(value))
					{
						ParameterDefaultValue pdValue = new ParameterDefaultValue()
						{
							ProdParamId = id,
							Value = value
						};

						DatabaseEx.InsertParameterDefValue(pdValue);
					}
				}
			}
		}

		/// <summary>
		/// Returns the stored product, or null if any step fails, including an empty file; the log
		/// entry here names only the id.
		/// </summary>
		public static ProductEx GetProduct(int Id)
		{
			try
			{
				Logger.CreateLog("Downloading data in DataAccessEx");

				using (NetAccess netAccess = new NetAccess())
				{
					netAccess.OpenConnection();
					netAccess.WriteStringToNetwork("HELO");
					netAccess.WriteStringToNetwork(Config.GetAuthString());

					string productFile = System.IO.Path.GetTempFileName();

					netAccess.WriteStringToNetwork("GetProductByIdCommand");
					netAccess.WriteStringToNetwork(Id.ToString());

					netAccess.ReceiveFile(productFile, null);
					netAccess.CloseConnection();

					return LoadProductAndParameters(productFile);
				}
			}
			catch
			{
				Logger.CreateLog("ERROR GetProduct for id " + Id);

				return null;
			}
		}

		/// <summary>
		/// Expects the product row on the first line and product-parameter rows on every line after
		/// it. An empty file gives a null first line whose Split throws; that error is logged, the
		/// file deleted and the error rethrown to GetProduct.
		/// </summary>
		static ProductEx LoadProductAndParameters(string productsFile)
		{
			try
			{
				using (StreamReader sr = new StreamReader(productsFile))
				{
					string line = sr.ReadLine();

					string[] currentrow = line.Split(DataLineSplitter);

					ProductEx product = CreateProductFromString(currentrow);
					DatabaseEx.InsertProduct(product);

					while ((line = sr.ReadLine()) != null) // Read until end of file
					{
						currentrow = line.Split(DataLineSplitter);

						InsertProductParametersFromString(currentrow);
					}

					File.Delete(productsFile);

					return product;
				}
			}
			catch (Exception err)
			{
				Logger.CreateLog(err);

				File.Delete(productsFile);

				throw err;
			}
		}

		/// <summary>
		/// Returns the products found for a scanned code, or null on any failure, so callers must
		/// handle both null and an empty list.
		/// </summary>
		public static List<ProductEx> GetScannedProducts(string barcode)
		{
			try
			{
				Logger.CreateLog("Downloading data in DataAccessEx");

				using (NetAccess netAccess = new NetAccess())
				{
					netAccess.OpenConnection();
					netAccess.WriteStringToNetwork("HELO");
					netAccess.WriteStringToNetwork(Config.GetAuthString());

					string productsFile = System.IO.Path.GetTempFileName();

					netAccess.WriteStringToNetwork("WarehouseScanProductCommand");
					netAccess.WriteStringToNetwork(barcode);
					netAccess.ReceiveFile(productsFile, null);
					netAccess.CloseConnection();

					return LoadProductsAndParameters(productsFile);
				}
			}
			catch
			{
				Logger.CreateLog("ERROR GetProduct for barcode " + barcode);

				return null;
			}
		}

		/// <summary>
		/// Reads a sectioned file in which a line equal to "PRODUCT" or "PARAMETER" switches how
		/// the following lines are parsed. Product rows are stored and collected for return. Every
		/// other row, including any that comes before the first marker, is treated as a
		/// product-parameter row.
		/// </summary>
		static List<ProductEx> LoadProductsAndParameters(string productsFile)
		{
			List<ProductEx> products = new List<ProductEx>();

			try
			{
				using (StreamReader sr = new StreamReader(productsFile))
				{
					string line;

					string currentType = string.Empty;
					while ((line = sr.ReadLine()) != null) // Read until end of file
					{
						if (line == "PRODUCT")
							currentType = "PRODUCT";
						else if (line == "PARAMETER")
							currentType = line;
						else
						{
							string[] currentrow = line.Split(DataLineSplitter);

							if (currentType == "PRODUCT")
							{
								ProductEx product = CreateProductFromString(currentrow);
								DatabaseEx.InsertProduct(product);
								products.Add(product);
							}
							else
							{
								InsertProductParametersFromString(currentrow);
							}
						}
					}
				}
			}
			catch (Exception err)
			{
				Logger.CreateLog(err);

				File.Delete(productsFile);

				throw err;
			}

			return products;
		}

		/// <summary>
		/// Works like GetScannedProducts, but sends the search text and the index joined by the
		/// field separator, and returns null on failure.
		/// </summary>
		public static List<ProductEx> GetSearchProducts(string criteria, int index)
		{
			try
			{
				Logger.CreateLog("Downloading data in DataAccessEx");

				using (NetAccess netAccess = new NetAccess())
				{
					netAccess.OpenConnection();
					netAccess.WriteStringToNetwork("HELO");
					netAccess.WriteStringToNetwork(Config.GetAuthString());

					string productsFile = System.IO.Path.GetTempFileName();

					netAccess.WriteStringToNetwork("WarehouseSearchProductCommand");
					netAccess.WriteStringToNetwork(criteria + "|" + index);
					netAccess.ReceiveFile(productsFile, null);
					netAccess.CloseConnection();

					return LoadProductsAndParameters(productsFile);
				}
			}
			catch
			{
				Logger.CreateLog("ERROR GetProduct for barcode " + criteria);

				return null;
			}
		}
	}
}
