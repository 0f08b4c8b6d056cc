/*
 * Fetches inventory, task and cycle-count data from a remote server through NetAccess, and sends
 * cycle-count changes back. Each public method opens a connection and sends "HELO", the auth
 * string, a command name and one argument line with fields joined by '|'. It then reads a string
 * reply, a file saved to a temp path, or both, in the order the server sends them, and closes the
 * connection. File replies are parsed by the private loaders, which fill shared static lists.
 * LoadFullCycleCountNew rebuilds CycleCountTask.List, and GetCountedLines then attaches details to
 * tasks already in that list, so the task list must be loaded first. Most network methods log and
 * rethrow, some only rethrow, and the loaders log and carry on.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ElmetroMigration;

namespace DrameTia
{
	public partial class DataAccessEx
	{
		/// <summary>
		/// Asks for inventory across the leaf sites under siteId and parses the returned file with
		/// LoadInventoriesFromFile.
		/// </summary>
		public static List<SiteInventoryEx> GetInventoryForSite(int siteId)
		{
			try
			{
				SiteEx site = SiteEx.Find(siteId);
				string sites = "";
				foreach (var s in site.GetLeafSites())
				{
					// Puts the comma only between ids, so the list has no leading or trailing
					// separator.
					if (!string.IsNullOrEmpty(sites))
					{
						sites += ",";
					}
					sites += s.Id.ToString();
				}

				// A site with no leaf sites is sent as itself. For example, leaves 4 and 7 give
				// "4,7", while no leaves with siteId 9 gives "9".
				if (string.IsNullOrEmpty(sites))
					sites += siteId.ToString();

				// The server expects this order: greeting, auth string, command name, then
				// arguments. Reordering these writes would misalign the exchange.
				using (NetAccess nc = new NetAccess())
				{
					nc.OpenConnection();
					nc.WriteStringToNetwork("HELO");
					nc.WriteStringToNetwork(Config.GetAuthString());
					nc.WriteStringToNetwork("WarehouseGetInventoryForSiteCommand");
					nc.WriteStringToNetwork(sites);

					// Path.GetTempFileName creates an empty file with a unique name, which
					// ReceiveFile then fills with the server's reply.
					string tempFile = Path.GetTempFileName();
					nc.ReceiveFile(tempFile);

					nc.CloseConnection();

					return LoadInventoriesFromFile(tempFile);
				}
			}
			catch(Exception ex)
			{
                // Logs the exception and rethrows it with "throw;", which keeps the original stack
                // trace for the caller.
                Logger.CreateLog(ex);
				throw;
			}
		}

        /// <summary>
        /// Sends the salesman id and product id, for example "12|345", and returns the server's
        /// reply as an unparsed string once ManageException has seen it.
        /// </summary>
        public static string GetProductOHPerSite(int productId)
        {
            try
            {
                using (NetAccess nc = new NetAccess())
                {
                    nc.OpenConnection();
                    nc.WriteStringToNetwork("HELO");
                    nc.WriteStringToNetwork(Config.GetAuthString());
                    nc.WriteStringToNetwork("GetProductOHPerSiteCommand");
                    string command = String.Format("{0}|{1}", Config.SalesmanId, productId);
                    nc.WriteStringToNetwork(command);

                    string result = nc.ReadStringFromNetwork();
                    
                    nc.CloseConnection();

                    // The reply is checked only after the connection is closed, so an exception
                    // raised here still leaves the connection closed.
                    ManageException(result);

                    return result;
                }
            }
            catch (Exception ex)
            {
                Logger.CreateLog(ex);
                throw;
            }
        }

		/// <summary>
		/// Requests the current inventory for the configured salesman and parses the returned file.
		/// </summary>
		public static List<SiteInventoryEx> GetAllInventories()
		{
			try
			{
				using (NetAccess nc = new NetAccess())
				{
					nc.OpenConnection();
					nc.WriteStringToNetwork("HELO");
					nc.WriteStringToNetwork(Config.GetAuthString());
					nc.WriteStringToNetwork("GetCurrentInventoryCommand");
					nc.WriteStringToNetwork(Config.SalesmanId.ToString());

					string tempFile = Path.GetTempFileName();
					nc.ReceiveFile(tempFile);

					nc.CloseConnection();

					return LoadInventoriesFromFile(tempFile);
				}
			}
			catch (Exception ex)
			{
                Logger.CreateLog(ex);
				throw;
			}
		}

		public static List<SiteInventoryEx> GetInventoryForProduct(int productId)
		{
			try
			{
				using (NetAccess nc = new NetAccess())
				{
					nc.OpenConnection();
					nc.WriteStringToNetwork("HELO");
					nc.WriteStringToNetwork(Config.GetAuthString());
					nc.WriteStringToNetwork("GetProductInventoriesCommand");
					// This command puts the product id first and the salesman id second, for
					// example "345|12", which is the reverse of the other product commands here.
					nc.WriteStringToNetwork(productId.ToString() + "|" + Config.SalesmanId.ToString());

					string tempFile = Path.GetTempFileName();
					nc.ReceiveFile(tempFile);

					nc.CloseConnection();

					return LoadInventoriesFromFile(tempFile);
				}
			}
			catch (Exception ex)
			{
				Logger.CreateLog(ex);
				throw;
			}
		}

		public static double GetProductWarehouseOH(int productId)
		{
			try
			{
				using (NetAccess nc = new NetAccess())
				{
					nc.OpenConnection();
					nc.WriteStringToNetwork("HELO");
					nc.WriteStringToNetwork(Config.GetAuthString());
					nc.WriteStringToNetwork("GetProductWarehouseOHCommand");
					String command = String.Format("{0}|{1}", Config.SalesmanId, productId);
					nc.WriteStringToNetwork(command);
					string result = nc.ReadStringFromNetwork();

					nc.CloseConnection();

					ManageException(result);

					double resultD = Convert.ToDouble(result);
					return resultD;
				}
			}
			catch (Exception ex)
			{
				Logger.CreateLog(ex);
				throw;
			}
		}

		/// <summary>
		/// Unlike the other inventory calls, this one reads a status string before the file, so the
		/// two reads must stay in this order.
		/// </summary>
		public static List<SiteInventoryEx> GetInventoriesForOrderMaster(OrderDetailMasterEx master)
		{
			try
			{
				using (NetAccess nc = new NetAccess())
				{
					nc.OpenConnection();
					nc.WriteStringToNetwork("HELO");
					nc.WriteStringToNetwork(Config.GetAuthString());
					nc.WriteStringToNetwork("GetInventoriesForOrderMasterCommand");
					nc.WriteStringToNetwork(Config.SalesmanId.ToString() + "|" + master.UniqueId);

					string result = nc.ReadStringFromNetwork();
					// Checks the status before ReceiveFile, so a reply rejected here never reaches
					// the file read.
					ManageException(result);

					string tempFile = Path.GetTempFileName();
					nc.ReceiveFile(tempFile);

					nc.CloseConnection();

					var theList = LoadInventoriesFromFile(tempFile);
					// With a unit of measure set, each quantity is divided by its conversion
					// factor: Qty 24 with Conversion 12 becomes 2. A null UoM leaves the server's
					// quantities unchanged.
					if (master.UoM != null)
					{
						foreach (SiteInventoryEx si in theList)
						{
							si.Qty = si.Qty / master.UoM.Conversion;
						}
					}

					return theList;
				}
			}
			catch
			{
				// Rethrows without logging, unlike most methods in this class.
				throw;
			}
		}

		public static List<SiteInventoryEx> GetInventoryForCategory(string categories, bool onlyInPicking)
		{
			try
			{
				using (NetAccess nc = new NetAccess())
				{
					nc.OpenConnection();
					nc.WriteStringToNetwork("HELO");
					nc.WriteStringToNetwork(Config.GetAuthString());
					nc.WriteStringToNetwork("GetInventoryInCategoryCommand");
					// Categories are passed through as given, and the picking flag is sent as "1"
					// or "0". For example, salesman 12 with categories "3,5" in picking only gives
					// "12|3,5|1".
					nc.WriteStringToNetwork(Config.SalesmanId.ToString() + "|" + categories + "|" + (onlyInPicking ? "1" : "0"));

					string tempFile = Path.GetTempFileName();
					nc.ReceiveFile(tempFile);

					nc.CloseConnection();

					return LoadInventoriesFromFile(tempFile);
				}
			}
			catch (Exception ex)
			{
				Logger.CreateLog(ex);
				throw;
			}
		}

		/// <summary>
		/// Requests inventory in the picking area for the configured salesman.
		/// </summary>
		public static List<SiteInventoryEx> GetInventoryInPickingArea()
		{
			try
			{
				using (NetAccess nc = new NetAccess())
				{
					nc.OpenConnection();
					nc.WriteStringToNetwork("HELO");
					nc.WriteStringToNetwork(Config.GetAuthString());
					nc.WriteStringToNetwork("GetInventoryInPickingAreaCommand");
					nc.WriteStringToNetwork(Config.SalesmanId.ToString());

					string tempFile = Path.GetTempFileName();
					nc.ReceiveFile(tempFile);

					nc.CloseConnection();

					return LoadInventoriesFromFile(tempFile);
				}
			}
			catch (Exception ex)
			{
				Logger.CreateLog(ex);
				throw;
			}
		}

		/// <summary>
		/// Looks up a single inventory record by site, product, qr and soli, for example
		/// "10|345|abc|0". Returns the first parsed record, or null when the file yields none.
		/// </summary>
		public static SiteInventoryEx GetItemInventory(int siteId, int productId, string qr, int soli)
		{
			try
			{
				using (NetAccess nc = new NetAccess())
				{
					nc.OpenConnection();
					nc.WriteStringToNetwork("HELO");
					nc.WriteStringToNetwork(Config.GetAuthString());
					nc.WriteStringToNetwork("WarehouseItemInventoryCommand");
					nc.WriteStringToNetwork(string.Format("{0}|{1}|{2}|{3}", siteId, productId, qr, soli));

					string tempFile = Path.GetTempFileName();
					nc.ReceiveFile(tempFile);

					nc.CloseConnection();

					List<SiteInventoryEx> list = LoadInventoriesFromFile(tempFile);

					return list.Count > 0 ? list[0] : null;
				}
			}
			catch (Exception ex)
			{
				Logger.CreateLog(ex);
				throw;
			}
		}

		/// <summary>
		/// Requests the inventory lines the configured salesman should count.
		/// </summary>
		public static List<SiteInventoryEx> GetInventoriesToCount()
		{
			try
			{
				using (NetAccess nc = new NetAccess())
				{
					nc.OpenConnection();
					nc.WriteStringToNetwork("HELO");
					nc.WriteStringToNetwork(Config.GetAuthString());
					nc.WriteStringToNetwork("GetInventoryToCountCommand");
					nc.WriteStringToNetwork(Config.SalesmanId.ToString());

					string tempFile = Path.GetTempFileName();
					nc.ReceiveFile(tempFile);

					nc.CloseConnection();

					return LoadInventoriesFromFile(tempFile);
				}
			}
			catch (Exception ex)
			{
				Logger.CreateLog(ex);
				throw;
			}
		}

		/// <summary>
		/// Fetches one task by id and hands the file to LoadTask. The temp path is created before
		/// the command is sent, which does not affect the exchange.
		/// </summary>
		public static TaskEx GetTask(int taskId)
		{
			try
			{
				using (NetAccess nc = new NetAccess())
				{
					nc.OpenConnection();
					nc.WriteStringToNetwork("HELO");
					nc.WriteStringToNetwork(Config.GetAuthString());

					string tempFile = Path.GetTempFileName();

					nc.WriteStringToNetwork("GetTaskCommand");
					nc.WriteStringToNetwork(taskId.ToString());
					nc.ReceiveFile(tempFile);

					nc.CloseConnection();

					return LoadTask(tempFile);
				}
			}
			catch
			{
				throw;
			}
		}

		/// <summary>
		/// Reads only the first line of the file. Fields by position are: id, ref number, creation
		/// time as a tick count, in-process flag (any value above 0 is true), extra fields,
		/// transaction id and first product. An empty file makes ReadLine return null, so Split
		/// throws; that failure, like any parse error, is logged and the method returns null.
		/// </summary>
		private static TaskEx LoadTask(string poHeadersFile)
		{
			try
			{
				using (StreamReader file = new StreamReader(poHeadersFile))
				{
					string line = file.ReadLine();
					string[] arr = line.Split(DataLineSplitter);

					TaskEx taskEx = new TaskEx { Id = Convert.ToInt32(arr[0]),
						RefNumber = arr[1],
						DateCreated = new DateTime(Convert.ToInt64(arr[2])),
						InProcess = Convert.ToInt32(arr[3]) > 0,
						Extrafields = arr[4],
	                    TransactionId = arr[5],
						FirstProduct = arr[6],
	                };

	                // The eighth field is optional. With fewer than seven fields the indexing
	                // above throws and the method returns null.
	                if (arr.Length > 7)
	                {
	                    taskEx.FirstParameters = arr[7];
	                }

	                // Reads the "counted" entry from the extra fields. Counted is set only when
	                // that entry is present and non-empty.
	                string counted = DataAccess.GetSingleUDF("counted", taskEx.Extrafields);
					if (!string.IsNullOrEmpty(counted))
					{
						taskEx.Counted = Convert.ToInt32(counted);
					}

					// Adds the task to the shared static TaskEx.List without checking for an
					// existing entry with the same Id.
					TaskEx.List.Add(taskEx);

					return taskEx;
				}
			}
			catch (Exception ex)
			{
				Logger.CreateLog(ex);
			}

			File.Delete(poHeadersFile);
			return null;
		}

		/// <summary>
		/// Records one counted line against a cycle-count task. The eleven fields are salesman,
		/// task, task detail, line id, product, UoM id, qr id, expected qty, counted qty, site and
		/// soli.
		/// </summary>
		public static void Count(CycleCountTask master, CountedLine detail)
		{
			try
			{
				using (NetAccess nc = new NetAccess())
				{
					nc.OpenConnection();
					nc.WriteStringToNetwork("HELO");
					nc.WriteStringToNetwork(Config.GetAuthString());

					nc.WriteStringToNetwork("AddProductToCycleCountCommand");
					// Sends 0 when the line has no unit of measure. A line with no site falls back
					// to the warehouse's own site id.
					nc.WriteStringToNetwork(string.Format("{0}|{1}|{2}|{3}|{4}|{5}|{6}|{7}|{8}|{9}|{10}",
						Config.SalesmanId, master.TaskId, master.TaskDetailId, detail.UniqueId,
						detail.Product.Id, detail.UoM != null ? detail.UoM.Id : 0, detail.QrUniqueId, detail.ExpectedQty,
                        detail.CountedQty, (detail.Site != null ? detail.Site.Id : Warehouse.MyWarehouse.Site.Id), detail.Soli));

					string result = nc.ReadStringFromNetwork();

					nc.CloseConnection();

					ManageException(result);
				}
			}
			catch
			{
				throw;
			}
		}

		/// <summary>
		/// Sends s unchanged after the salesman id. CycleCountTask.LastUpdated is stamped only if
		/// ManageException returns normally.
		/// </summary>
		public static void FinalizeCycleCounts(string s)
		{
			try
			{
				using (NetAccess nc = new NetAccess())
				{
					nc.OpenConnection();
					nc.WriteStringToNetwork("HELO");
					nc.WriteStringToNetwork(Config.GetAuthString());

					nc.WriteStringToNetwork("FinalizeCycleCountCommand");
					nc.WriteStringToNetwork(string.Format("{0}|{1}", Config.SalesmanId, s));

					string result = nc.ReadStringFromNetwork();

					nc.CloseConnection();

					ManageException(result);

					CycleCountTask.LastUpdated = DateTime.Now;
				}
			}
			catch
			{
				throw;
			}
		}

		/// <summary>
		/// Identifies the counted line to remove by its UniqueId. LastUpdated is refreshed after a
		/// successful reply.
		/// </summary>
		public static void DeleteCountedDetail(CountedLine detail)
		{
			try
			{
				using (NetAccess nc = new NetAccess())
				{
					nc.OpenConnection();
					nc.WriteStringToNetwork("HELO");
					nc.WriteStringToNetwork(Config.GetAuthString());

					nc.WriteStringToNetwork("DeleteItemCycleCountCommand");

					nc.WriteStringToNetwork(string.Format("{0}|{1}", Config.SalesmanId, detail.UniqueId));

					string result = nc.ReadStringFromNetwork();

					nc.CloseConnection();

					ManageException(result);

					CycleCountTask.LastUpdated = DateTime.Now;
				}
			}
			catch
			{
				throw;
			}
		}

		/// <summary>
		/// Fetches one page of cycle-count tasks: qtyToShow rows starting at index, filtered by
		/// searchCriteria and searchBy. Returns the total count the server reports.
		/// </summary>
		public static int GetCycleCountTasksNew(int qtyToShow, int index, string searchCriteria, string searchBy)
		{
			int count = 0;
			try
			{
				using (NetAccess nc = new NetAccess())
				{
					nc.OpenConnection();
					nc.WriteStringToNetwork("HELO");
					nc.WriteStringToNetwork(Config.GetAuthString());

					string tempFile = Path.GetTempFileName();

					nc.WriteStringToNetwork("GetCycleCountTasksNewCommand");
					nc.WriteStringToNetwork(Config.SalesmanId.ToString() + "|" + qtyToShow.ToString() + "|" + index.ToString() + "|" + searchCriteria + "|" + searchBy);
					// The server sends the count first, then a status string, then the file. These
					// reads must follow the same order.
					count = Convert.ToInt32(nc.ReadStringFromNetwork());
					ManageException(nc.ReadStringFromNetwork());
					nc.ReceiveFile(tempFile);

					nc.CloseConnection();

					// Clears and rebuilds CycleCountTask.List from the file.
					LoadFullCycleCountNew(tempFile);
				}
			}
			catch
			{
				throw;
			}

			// Runs only after the first connection is disposed and only if nothing threw. It opens
			// a second connection to fill each task's Details.
			GetCountedLines();
			return count;
		}

		/// <summary>
		/// Same exchange as GetCycleCountTasksNew, with the site id added after the salesman id,
		/// for example "12|9|20|0||".
		/// </summary>
		public static int GetCycleCountTasksNewForLocation(int siteId, int qtyToShow, int index, string searchCriteria, string searchBy)
		{
			int count = 0;
			try
			{
				using (NetAccess nc = new NetAccess())
				{
					nc.OpenConnection();
					nc.WriteStringToNetwork("HELO");
					nc.WriteStringToNetwork(Config.GetAuthString());

					string tempFile = Path.GetTempFileName();

					nc.WriteStringToNetwork("GetCycleCountByLocationCommand");
					nc.WriteStringToNetwork(String.Format("{0}|{1}|{2}|{3}|{4}|{5}",
						Config.SalesmanId, siteId, qtyToShow, index, searchCriteria, searchBy));
					count = Convert.ToInt32(nc.ReadStringFromNetwork());
					ManageException(nc.ReadStringFromNetwork());
					nc.ReceiveFile(tempFile);

					nc.CloseConnection();

					LoadFullCycleCountNew(tempFile);
				}
			}
			catch
			{
				throw;
			}

			GetCountedLines();
			return count;
		}

		/// <summary>
		/// Same exchange as GetCycleCountTasksNew, with the product id added after the salesman id.
		/// </summary>
		public static int GetCycleCountTasksNewForProduct(int productId, int qtyToShow, int index, string searchCriteria, string searchBy)
		{
			int count = 0;
			try
			{
				using (NetAccess nc = new NetAccess())
				{
					nc.OpenConnection();
					nc.WriteStringToNetwork("HELO");
					nc.WriteStringToNetwork(Config.GetAuthString());

					string tempFile = Path.GetTempFileName();

					nc.WriteStringToNetwork("GetCycleCountByProductCommand");
					nc.WriteStringToNetwork(String.Format("{0}|{1}|{2}|{3}|{4}|{5}",
						Config.SalesmanId, productId, qtyToShow, index, searchCriteria, searchBy));
					count = Convert.ToInt32(nc.ReadStringFromNetwork());
					ManageException(nc.ReadStringFromNetwork());
					nc.ReceiveFile(tempFile);

					nc.CloseConnection();

					LoadFullCycleCountNew(tempFile);
				}
			}
			catch
			{
				throw;
			}

			GetCountedLines();
			return count;
		}

		/// <summary>
		/// Fetches every out-of-stock cycle-count task for the salesman, with no paging arguments,
		/// using the same count, status and file sequence.
		/// </summary>
		public static int GetCycleCountTasksNewForOutOfStocks()
		{
			int count = 0;
			try
			{
				using (NetAccess nc = new NetAccess())
				{
					nc.OpenConnection();
					nc.WriteStringToNetwork("HELO");
					nc.WriteStringToNetwork(Config.GetAuthString());

					string tempFile = Path.GetTempFileName();

					nc.WriteStringToNetwork("GetCycleCountForOutOfStocksCommand");
					nc.WriteStringToNetwork(Config.SalesmanId.ToString());
					count = Convert.ToInt32(nc.ReadStringFromNetwork());
					ManageException(nc.ReadStringFromNetwork());
					nc.ReceiveFile(tempFile);

					nc.CloseConnection();

					LoadFullCycleCountNew(tempFile);
				}
			}
			catch
			{
				throw;
			}

			GetCountedLines();
			return count;
		}

		/// <summary>
		/// Rebuilds the shared task list. The list is cleared first, so a parse failure part-way
		/// leaves only the tasks read before the bad line. The failure is logged, not thrown.
		/// </summary>
		static void LoadFullCycleCountNew(string tempFile)
		{
			CycleCountTask.List.Clear();

			try
			{
				using (StreamReader file = new StreamReader(tempFile))
				{
					string line;
					while ((line = file.ReadLine()) != null)
					{
						{
							// Fields are: task id, ref number, extra fields, detail id, product
							// id, parameters, site id and that site's parameters. Several rows can
							// share a detail id.
							string[] arr = line.Split('\x014');

							int detailId = Convert.ToInt32(arr[3]);

							// Only the first row for a detail id creates the task. Later rows for
							// the same detail id just add sites to count.
							var taskEx = CycleCountTask.List.FirstOrDefault(x => x.TaskDetailId == detailId);

							if (taskEx == null)
							{
								taskEx = new CycleCountTask
								{
									TaskId = Convert.ToInt32(arr[0]),
									RefNumber = arr[1],
									Extrafields = arr[2],
									TaskDetailId = Convert.ToInt32(arr[3]),
									Product = ProductEx.Find(Convert.ToInt32(arr[4])),
									ParametersSt = arr[5]
								};

								// Tries the local product lookup first and then GetProduct. If
								// both return null, the row is skipped and no task is created for
								// it.
								if (taskEx.Product == null)
								{
									taskEx.Product = GetProduct(Convert.ToInt32(arr[4]));

									if (taskEx.Product == null)
										continue;
								}

                                // Turns "key=value" segments separated by '|' into a dictionary
                                // with lower-case keys. A repeated key or a segment without '='
                                // throws, which ends the whole load at that row.
                                if (!string.IsNullOrEmpty(taskEx.ParametersSt))
                                {
                                    Dictionary<string, string> dict = new Dictionary<string, string>();
                                    string[] parms = taskEx.ParametersSt.Split('|');
                                    foreach (string s in parms)
                                    {
                                        if (!string.IsNullOrEmpty(s))
                                        {
                                            var s1 = s.Split('=');
                                            dict.Add(s1[0].ToLower(), s1[1]);
                                        }
                                    }

                                    taskEx.Parameters = dict;
                                }
								CycleCountTask.List.Add(taskEx);
							}

							// A non-zero site is added only when every parameter segment of the
							// task appears among the row's own segments. For example, task
							// "color=red|size=L" with row "size=L|color=red|lot=5" adds the site,
							// but a row of "color=red" does not.
							int siteId = Convert.ToInt32(arr[6]);
                            if (siteId != 0)
                            {
                                var list1 = new List<string>(taskEx.ParametersSt.Split('|'));
                                list1.RemoveAll(x => string.IsNullOrEmpty(x));

                                var list2 = new List<string>(arr[7].Split('|'));
                                list2.RemoveAll(x => string.IsNullOrEmpty(x));

                                // Compares against the task's stored ParametersSt, which comes
                                // from the first row for that detail id, not from this row's sixth
                                // field.
                                if (list1.All(x => list2.Contains(x)))
                                    taskEx.SitesToCount.Add(siteId);
                            }
						}
					}
				}
			}
			catch (Exception ex)
			{
				Logger.CreateLog(ex);
			}

			// The file is deleted and LastUpdated is stamped whether or not parsing succeeded.
			File.Delete(tempFile);

			CycleCountTask.LastUpdated = DateTime.Now;
		}

		/// <summary>
		/// Requests counted lines for the salesman, reading a status string before the file.
		/// Depends on CycleCountTask.List already being loaded.
		/// </summary>
		public static void GetCountedLines()
		{
			try
			{
				using (NetAccess nc = new NetAccess())
				{
					nc.OpenConnection();
					nc.WriteStringToNetwork("HELO");
					nc.WriteStringToNetwork(Config.GetAuthString());

					string tempFile = Path.GetTempFileName();

					nc.WriteStringToNetwork("GetCountedLinesCommand");
					nc.WriteStringToNetwork(Config.SalesmanId.ToString());
					ManageException(nc.ReadStringFromNetwork());
					nc.ReceiveFile(tempFile);

					nc.CloseConnection();

					LoadCountedLines(tempFile);
				}
			}
			catch
			{
				throw;
			}
		}

		/// <summary>
		/// Clears Details on every loaded task before parsing, so lines from an earlier call do not
		/// stay attached.
		/// </summary>
		static void LoadCountedLines(string tempFile)
		{
			foreach (CycleCountTask task in CycleCountTask.List)
			{
				task.Details.Clear();
			}

			try
			{
				using (StreamReader file = new StreamReader(tempFile))
				{
					string line;
					while ((line = file.ReadLine()) != null)
					{
						{
							string[] arr = line.Split('\x014');

							// The third field links the line to a task. Rows whose detail id
							// matches no loaded task are dropped. The eleventh field (arr[10]) is
							// never read.
							int taskDetId = Convert.ToInt32(arr[2]);

							var taskEx = CycleCountTask.List.FirstOrDefault(x => x.TaskDetailId == taskDetId);

							if (taskEx != null)
							{
								CountedLine detail = new CountedLine
								{
									UniqueId = arr[1],
									TaskDetailId = Convert.ToInt32(arr[2]),
									Product = ProductEx.Find(Convert.ToInt32(arr[3])),
									Site = SiteEx.Find(Convert.ToInt32(arr[4])),
									ExpectedQty = Convert.ToDouble(arr[5]),
									CountedQty = Convert.ToDouble(arr[6]),
									UoM = UnitOfMeasure.Find(Convert.ToInt32(arr[7])),
									QrUniqueId = arr[8],
									CountedDate = new DateTime(Convert.ToInt64(arr[9])),
									Extrafields = arr[11],
									Soli = Convert.ToInt32(arr[12])
								};

                                // Uses the same product fallback as the task loader. A line whose
                                // product can't be resolved is skipped.
                                if (detail.Product == null)
                                {
                                    detail.Product = GetProduct(Convert.ToInt32(arr[3]));
                                    if (detail.Product == null)
                                        continue;
                                }

                                // Parameter values are looked up by the line's QR unique id.
                                detail.Parameters = DatabaseEx.GetParameterValue(detail.QrUniqueId);

                                string counted = DataAccess.GetSingleUDF("counted", detail.Extrafields);
								if (!string.IsNullOrEmpty(counted))
								{
									detail.CountedTimes = Convert.ToInt32(counted);
								}

								// Finalized is a plain substring test on the extra-fields text.
								detail.Finalized = detail.Extrafields.Contains("finalized=1");

                                taskEx.Details.Add(detail);
							}
						}
					}
				}
			}
			catch (Exception ex)
			{
				Logger.CreateLog(ex);
			}

			File.Delete(tempFile);
		}

		/// <summary>
		/// Uses the same command and read order as GetCycleCountTasksReadyToFinalize but returns
		/// only whether the count is positive. The file is still received but not parsed.
		/// </summary>
		public static bool HasCycleCountTasksReadyToFinalize()
		{
			try
			{
				using (NetAccess nc = new NetAccess())
				{
					nc.OpenConnection();
					nc.WriteStringToNetwork("HELO");
					nc.WriteStringToNetwork(Config.GetAuthString());

					string tempFile = Path.GetTempFileName();

					nc.WriteStringToNetwork("GetCycleCountReadyToFinalizeCommand");
					nc.WriteStringToNetwork(Config.SalesmanId.ToString());
					int count = Convert.ToInt32(nc.ReadStringFromNetwork());
					ManageException(nc.ReadStringFromNetwork());
					nc.ReceiveFile(tempFile);

					nc.CloseConnection();

					return count > 0;
				}
			}
			catch
			{
				throw;
			}
		}

		/// <summary>
		/// Requests the tasks ready to finalize. The count reply is read only to keep the exchange
		/// aligned; the result comes from parsing the file.
		/// </summary>
		public static List<CycleCountToFinalize> GetCycleCountTasksReadyToFinalize()
		{
			try
			{
				using (NetAccess nc = new NetAccess())
				{
					nc.OpenConnection();
					nc.WriteStringToNetwork("HELO");
					nc.WriteStringToNetwork(Config.GetAuthString());

					string tempFile = Path.GetTempFileName();

					nc.WriteStringToNetwork("GetCycleCountReadyToFinalizeCommand");
					nc.WriteStringToNetwork(Config.SalesmanId.ToString());
					int count = Convert.ToInt32(nc.ReadStringFromNetwork());
					ManageException(nc.ReadStringFromNetwork());
					nc.ReceiveFile(tempFile);

					nc.CloseConnection();

					return LoadCycleCountToFinalize(tempFile);
				}
			}
			catch
			{
				throw;
			}
		}

		/// <summary>
		/// The file holds blocks. Each starts with a "TASK" line, followed by a header
		/// "task|ref|detail|product|params" and then "site|counted|recount" lines up to an empty
		/// line, "END", or end of file. For example, "TASK", "7|R1|30|345|", "12|4|0", "END" gives
		/// one entry with one line at site 12, counted 4, no recount.
		/// </summary>
		private static List<CycleCountToFinalize> LoadCycleCountToFinalize(string tempFile)
		{
			List<CycleCountToFinalize> list = new List<CycleCountToFinalize>();

			try
			{
				using (StreamReader file = new StreamReader(tempFile))
				{
					string line;
					while ((line = file.ReadLine()) != null)
					{
						if (line == "TASK")
						{
							line = file.ReadLine();
							string[] arr = line.Split('|');

							CycleCountToFinalize ent = new CycleCountToFinalize
							{
								TaskId = Convert.ToInt32(arr[0]),
								RefNumber = arr[1],
								DetailId = Convert.ToInt32(arr[2]),
								Product = ProductEx.Find(Convert.ToInt32(arr[3])),
								ParametersSt = arr[4]
							};

							if (ent.Product == null)
							{
								ent.Product = GetProduct(Convert.ToInt32(arr[3]));

								// Skipping here leaves the block's remaining lines to the outer
								// loop, which ignores them because they are not "TASK".
								if (ent.Product == null)
									continue;
							}

							while (true)
							{
								line = file.ReadLine();
								// IsNullOrEmpty also covers end of file, where ReadLine returns
								// null, so a missing "END" still ends the block.
								if (string.IsNullOrEmpty(line) || line == "END")
									break;

								arr = line.Split('|');

								ent.Lines.Add(new CycleCountToFinalizeLine
								{
									Location = SiteEx.Find(Convert.ToInt32(arr[0])),
									Counted = Convert.ToDouble(arr[1]),
									Recount = Convert.ToInt32(arr[2]) > 0
								});
							}

							// Tasks with no location lines are left out. A parse error keeps the
							// entries already built, logs the error and deletes the file.
							if (ent.Lines.Count > 0)
							{
								list.Add(ent);
							}
						}
					}
				}
			}
			catch (Exception ex)
			{
				Logger.CreateLog(ex);
			}

			File.Delete(tempFile);

			return list;
		}

		/// <summary>
		/// Sends only the salesman id and passes the reply to ManageException. The method returns
		/// nothing.
		/// </summary>
		public static void SetToZeroCycleCounts()
		{
			try
			{
				using (NetAccess nc = new NetAccess())
				{
					nc.OpenConnection();
					nc.WriteStringToNetwork("HELO");
					nc.WriteStringToNetwork(Config.GetAuthString());

					nc.WriteStringToNetwork("SetToZeroOutOfStocksCommand");
					nc.WriteStringToNetwork(Config.SalesmanId.ToString());

					string result = nc.ReadStringFromNetwork();

					nc.CloseConnection();

					ManageException(result);
				}
			}
			catch
			{
				throw;
			}
		}

		/// <summary>
		/// Fetches one page of inventory in receiving. The ref count is assigned from the first
		/// reply before the file arrives, so the caller's count is already updated even if a later
		/// step throws.
		/// </summary>
		public static List<SiteInventoryEx> GetInventoryInReceiving(ref int count, int qtyToShow, int index, string searchCriteria, string searchBy)
		{
			try
			{
				using (NetAccess nc = new NetAccess())
				{
					nc.OpenConnection();
					nc.WriteStringToNetwork("HELO");
					nc.WriteStringToNetwork(Config.GetAuthString());
					nc.WriteStringToNetwork("WarehouseInventoryInReceivingCommand");
					nc.WriteStringToNetwork(Config.SalesmanId.ToString() + "|" + qtyToShow.ToString() + "|" + index.ToString() + "|" + searchCriteria + "|" + searchBy);

					count = Convert.ToInt32(nc.ReadStringFromNetwork());

					string tempFile = Path.GetTempFileName();
					nc.ReceiveFile(tempFile);

					nc.CloseConnection();

					return LoadInventoriesFromFile(tempFile);
				}
			}
			catch (Exception ex)
			{
				Logger.CreateLog(ex);
				throw;
			}
		}

		/// <summary>
		/// Same exchange as GetInventoryInReceiving for inventory waiting to be transferred, with
		/// the server's total returned through count.
		/// </summary>
		public static List<SiteInventoryEx> GetInventoryToTransfer(ref int count, int qtyToShow, int index, string searchCriteria, string searchBy)
		{
			try
			{
				using (NetAccess nc = new NetAccess())
				{
					nc.OpenConnection();
					nc.WriteStringToNetwork("HELO");
					nc.WriteStringToNetwork(Config.GetAuthString());
					nc.WriteStringToNetwork("WarehouseInventoryToTransferCommand");
					nc.WriteStringToNetwork(Config.SalesmanId.ToString() + "|" + qtyToShow.ToString() + "|" + index.ToString() + "|" + searchCriteria + "|" + searchBy);

					count = Convert.ToInt32(nc.ReadStringFromNetwork());

					string tempFile = Path.GetTempFileName();
					nc.ReceiveFile(tempFile);

					nc.CloseConnection();

					return LoadInventoriesFromFile(tempFile);
				}
			}
			catch (Exception ex)
			{
				Logger.CreateLog(ex);
				throw;
			}
		}

        /// <summary>
        /// Returns the site ids the server allows for the product. Any failure, including an
        /// exception from ManageException or a non-numeric segment, is logged and returns the ids
        /// parsed so far, which may be none.
        /// </summary>
        public static List<int> GetAllowedSitesForProductCommand(int productId)
        {
			List < int > idList = new List<int>();
            try
            {
                using (NetAccess nc = new NetAccess())
                {
                    nc.OpenConnection();
                    nc.WriteStringToNetwork("HELO");
                    nc.WriteStringToNetwork(Config.GetAuthString());
                    nc.WriteStringToNetwork("GetAllowedSitesForProductCommand");
                    nc.WriteStringToNetwork(productId.ToString());
                 
                    string result = nc.ReadStringFromNetwork();

                    nc.CloseConnection();

					ManageException(result);

					// A reply of "3|8|15" becomes [3, 8, 15]. An empty reply fails on its single
					// empty segment and returns an empty list.
					foreach (string s in result.Split('|'))
					{
						idList.Add(Convert.ToInt32(s));
					}
				}
            }
            catch (Exception ex)
            {
                Logger.CreateLog(ex);
            }
			return idList;
        }

		/// <summary>
		/// Builds the transfer targets for a product. Picking locations come first, each with its
		/// current inventory of the product, then the damaged area, then return locations unless
		/// fromCheckIn is set. Errors from GetInventoryForProduct propagate to the caller.
		/// </summary>
		public static List<TargetSiteToTransfer> GetTargetSiteForProductTransfer(ProductEx product, bool fromCheckIn)
		{
			var itemsEntries = GetInventoryForProduct(product.Id);

			List<TargetSiteToTransfer> list = new List<TargetSiteToTransfer>();

			foreach (Area area in Warehouse.MyWarehouse.PickingArea)
			{
				// A picking area with no bins is a single target. Otherwise each bin is a target,
				// and the area's own site is not added.
				if (area.Bins.Count == 0)
				{
					var tgt = new TargetSiteToTransfer(area.Site, itemsEntries.Where(x => x.Siteid == area.Site.Id).ToList());
					list.Add(tgt);
				}
				else
				{
					foreach (SiteEx bin in area.Bins)
					{
						var tgt = new TargetSiteToTransfer(bin, itemsEntries.Where(x => x.Siteid == bin.Id).ToList());
						list.Add(tgt);
					}
				}
			}

			// The damaged area is always added once, with no inventory attached.
			list.Add(new TargetSiteToTransfer(Warehouse.MyWarehouse.DamagedArea.Site));

			// Return areas are offered only when not coming from check-in, and they carry no
			// inventory entries.
			if (!fromCheckIn)
			{
				foreach (Area area in Warehouse.MyWarehouse.ReturnAreas)
				{
					if (area.Bins.Count == 0)
					{
						list.Add(new TargetSiteToTransfer(area.Site));
					}
					else
					{
						list.AddRange(area.Bins.Select(x => new TargetSiteToTransfer(x)));
					}
				}
			}

			return list;
		}
	}
}
