/*
 * Client-side calls to a warehouse server: each opens its own NetAccess connection and writes
 * "HELO" and Config.GetAuthString() (LogInUser skips both), then a command name and its arguments,
 * mostly joined with '|'. A call then either reads a reply string, which most calls pass to
 * ManageException after closing the connection, or receives a file into a temp path that a private
 * loader parses. Loaders split each line on the U+0014 character and resolve ids through Find
 * lookups; products come from the local DatabaseEx store first, with GetProduct as the fallback.
 * Results go into the passed order or master objects, into return values, or into shared state
 * such as Config, the ShipVia collection and WarehouseAssignedToUser.List.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace DrameTia
{
	public partial class DataAccessEx
	{ 
		/// <summary>
		/// Merges a downloaded order file into the given order instead of rebuilding it, then
		/// deletes the file. After the header come sections introduced by "MASTERS" or "DETAILS"
		/// lines. A detail line attaches to a master found by UniqueId, so it links only to masters
		/// already on the order or added earlier in the file.
		/// </summary>
		private static void LoadOrderMasterDetails(string orderFile, OrderEx order)
		{
			try
			{
				using (StreamReader sr = new StreamReader(orderFile))
				{
					var line = sr.ReadLine(); // first line is a header, skip it
					// Tracks the current section: -1 before any marker, so such lines are ignored;
					// 0 for master lines; 1 for detail lines.
					int type = -1;

					while ((line = sr.ReadLine()) != null)
					{
						if (line == "MASTERS")
						{
							type = 0;
							continue;
						}
						else if (line == "DETAILS")
						{
							type = 1;
							continue;
						}

						if (type != -1)
						{
							// Indexes below are fixed positions, so a line shorter than an
							// unguarded index throws; the catch then logs, deletes the file and
							// rethrows.
							var fields = line.Split('\u0014');

							if (type == 0)
							{
								// If neither the local store nor GetProduct knows the product, the
								// whole master line is skipped, even one with the deleted status,
								// so an existing master with that id stays on the order.
								ProductEx product = DatabaseEx.GetProduct(Convert.ToInt32(fields[0]));

								if (product == null)
								{
									product = GetProduct(Convert.ToInt32(fields[0]));

									if (product == null)
										continue;
								}

								// fields[16] is read unconditionally at the status step below, so
								// a master line needs at least 17 fields.
								double ordered = Convert.ToDouble(fields[1]);
								int uomId = Convert.ToInt32(fields[2]);
								string extraFields = fields[5];
								string UniqueId = fields[6];
								double expectedQty = Convert.ToDouble(fields[7]);
								string comments = fields[8];
								double inWarehouse = Convert.ToDouble(fields[10]);
								int reasonId = Convert.ToInt32(fields[11]);

								// fields[13] holds '|'-separated key=value pairs, e.g. "a=1|b=2|"
								// gives {a:1, b:2}, and the empty trailing piece is skipped. A
								// repeated key makes Dictionary.Add throw, and a piece with no '='
								// throws at u[1].
								Dictionary<string, string> dic = new Dictionary<string, string>();
								if (fields.Length > 13)
								{
									string[] parts = fields[13].Split('|');
									foreach (string part in parts)
									{
										if (string.IsNullOrEmpty(part))
											continue;

										string[] u = part.Split('=');
										dic.Add(u[0], u[1]);
									}
								}

								int status = Convert.ToInt32(fields[16]);

								// FirstOrDefault yields null when no entry has this UniqueId,
								// which decides add versus update below; the cast throws if the
								// matching entry is not an OrderDetailMasterEx.
								OrderDetailMasterEx modet = (OrderDetailMasterEx)order.Details.FirstOrDefault(x => x.UniqueId == UniqueId);
								if (status == 8) // deleted
								{
									if (modet != null)
									{
										order.Details.Remove(modet);
									}
								}
								else
								{
									// A new master takes its UoM from the product's UoM family by
									// id, and UoM stays null when none matches. An existing master
									// refreshes only quantity and extra fields and keeps its
									// Product, UoM and Comments. Its Inventories and Details are
									// emptied so a following DETAILS section can refill them.
									if (modet == null)
									{
										modet = new OrderDetailMasterEx()
										{
											UniqueId = UniqueId,
											Product = product,
											OrderedQty = ordered,
											Extrafields = extraFields,
											Comments = comments
										};

										modet.UoM = product.UoMFamily.FirstOrDefault(x => x.Id == uomId);

										order.Details.Add(modet);
									}
									else
									{
										modet.OrderedQty = ordered;
										modet.Extrafields = extraFields;
										modet.Inventories.Clear();
										modet.Details.Clear();
									}

									modet.Reason = ReasonEx.Find(reasonId);

									// Availability is divided by the unit's Conversion and rounded
									// to Config.Round places, e.g. 24 with Conversion 12 stores 2;
									// without a UoM the raw value is kept.
									if (modet.UoM != null)
										inWarehouse = Math.Round(inWarehouse / modet.UoM.Conversion, Config.Round);
									modet.ProductWarehouseAvailability = inWarehouse;
									modet.ParameterValueSt = fields[13];
									modet.ParameterValue = dic;

									// Status comes from the same fields[16] value already parsed
									// above, cast to PickDetailStatus.
									if (fields.Length > 16)
										modet.Status = (PickDetailStatus)Convert.ToInt32(fields[16]);

									// Soli comes from field 17 when present; shorter lines fall
									// back to the "soliid" value in the extra fields, and Soli is
									// left as it was when that value is empty.
									if (fields.Length > 17)
										modet.Soli = Convert.ToInt32(fields[17]);
									else
									{
										var soliS = DataAccess.GetSingleUDF("soliid", modet.Extrafields);
										if (!string.IsNullOrEmpty(soliS))
											modet.Soli = Convert.ToInt32(soliS);
									}

									// A "swappedFrom" value in the extra fields is looked up with
									// ProductEx.Find; without it SwapFrom keeps its previous
									// value.
									var swped = DataAccess.GetSingleUDF("swappedFrom", modet.Extrafields);
									if (!string.IsNullOrEmpty(swped))
									{
										modet.SwapFrom = ProductEx.Find(Convert.ToInt32(swped));
									}
								}
							}
							else if (type == 1)
							{
								// Detail lines carry their master's UniqueId in fields[20], so
								// each needs at least 21 fields. A detail whose master is not on
								// the order is dropped without notice.
								var masterUniqueId = fields[20];
								OrderDetailMasterEx modet = (OrderDetailMasterEx)order.Details.FirstOrDefault(x => x.UniqueId == masterUniqueId);
								if (modet != null)
								{
									// Any master that receives a detail is reset to None,
									// overriding the status just set from its master line.
									modet.Status = PickDetailStatus.None;
									// Each detail copies the master's product. The optional fields
									// after index 5 are read only when the line is long enough, so
									// shorter lines leave their defaults.
									OrderDetailEx oxdet = new OrderDetailEx()
									{
										Product = modet.Product,
										Qty = Convert.ToDouble(fields[0]),
										UoM = UnitOfMeasure.Find(Convert.ToInt32(fields[2])),
										SourceSite = SiteEx.Find(Convert.ToInt32(fields[5])),
									};

									if (fields.Length > 8)
										oxdet.UniqueId = fields[8];

									if (fields.Length > 9)
										oxdet.PickerId = Convert.ToInt32(fields[9]);

									if (fields.Length > 10)
										oxdet.PickedDate = new DateTime(Convert.ToInt64(fields[10]));

									var extraF = "";
									if (fields.Length > 13)
										extraF = fields[13];

									if (fields.Length > 14)
										oxdet.TargetSite = SiteEx.Find(Convert.ToInt32(fields[14]));

									if (fields.Length > 15)
										oxdet.QrUniqueId = fields[15];

									// Must stay after the field 15 assignment, since the lookup
									// uses QrUniqueId; on a short line it runs with the default
									// value.
									oxdet.ParameterValues = DatabaseEx.GetParameterValue(oxdet.QrUniqueId);

									if (fields.Length > 16)
										oxdet.ExpectedQty = Convert.ToDouble(fields[16]);

									if (fields.Length > 17)
										oxdet.Reason = ReasonEx.Find(Convert.ToInt32(fields[17]));

									if (fields.Length > 18)
										oxdet.Type = (OrderDetailType)Convert.ToInt32(fields[18]);

									// True only when the "scanned" value in field 13 equals "1";
									// without field 13 the lookup runs on an empty string.
									oxdet.Scanned = DataAccess.GetSingleUDF("scanned", extraF) == "1";

									if (fields.Length > 19)
										oxdet.Soli = Convert.ToInt32(fields[19]);

									modet.Details.Add(oxdet);
								}
							}
						}
					}
				}

				// Set only after the whole file parsed without an exception.
				order.LastMasterDetailUpdate = DateTime.Now;

			}
			catch (Exception ex)
			{
				// On failure the order may hold a partial merge; the file is deleted before the
				// exception is rethrown.
				Logger.CreateLog(ex);
				File.Delete(orderFile);
				throw;
			}

			File.Delete(orderFile);
		}

		/// <summary>
		/// Fetches the current picks of one master line and rebuilds masterDet.Details from them.
		/// The request carries the salesman, order id, the literal 1, the product id and the
		/// master's UniqueId.
		/// </summary>
		public static void GetOrderDetails(string orderId, OrderDetailMasterEx masterDet)
		{
			try
			{
				using (NetAccess netAccess = new NetAccess())
				{
					netAccess.OpenConnection();

					netAccess.WriteStringToNetwork("HELO");
					netAccess.WriteStringToNetwork(Config.GetAuthString());

					netAccess.WriteStringToNetwork("WarehouseUpdatedOrderDetailMasterCommand");

					var data = string.Format("{0}|{1}|{2}|{3}|{4}", Config.SalesmanId, orderId, 1, masterDet.Product.Id, masterDet.UniqueId);

					netAccess.WriteStringToNetwork(data);

					// GetTempFileName creates an empty file that ReceiveFile fills;
					// LoadOrderDetails deletes it afterwards.
					var tempFile = System.IO.Path.GetTempFileName();
					netAccess.ReceiveFile(tempFile, null);
					netAccess.CloseConnection();

					LoadOrderDetails(tempFile, masterDet);
				}
			}
			catch (Exception ex)
			{
				Logger.CreateLog(ex);
				throw;
			}
		}

		/// <summary>
		/// Replaces masterDet's details with one entry per line. This file has no header or section
		/// markers. The clearing and status reset happen before the try, so after a parse error the
		/// master keeps the lines read so far and the error is only logged. The field layout
		/// matches the DETAILS lines above, with the "soliid" fallback for Soli.
		/// </summary>
		private static void LoadOrderDetails(string orderFile, OrderDetailMasterEx masterDet)
		{
			masterDet.Details.Clear();
			masterDet.Status = PickDetailStatus.None;

			try
			{
				OrderDetailEx last;

				using (StreamReader sr = new StreamReader(orderFile))
				{
					string line;
					while ((line = sr.ReadLine()) != null)
					{
						var fields = line.Split('\u0014');

						OrderDetailEx oxdet = new OrderDetailEx()
						{
							Product = masterDet.Product,
							Qty = Convert.ToDouble(fields[0]),
							UoM = UnitOfMeasure.Find(Convert.ToInt32(fields[2])),
							SourceSite = SiteEx.Find(Convert.ToInt32(fields[5])),
						};

						if (fields.Length > 8)
							oxdet.UniqueId = fields[8];

						if (fields.Length > 9)
							oxdet.PickerId = Convert.ToInt32(fields[9]);

						if (fields.Length > 10)
							oxdet.PickedDate = new DateTime(Convert.ToInt64(fields[10]));

						var extraF = "";
						if (fields.Length > 13)
							extraF = fields[13];

						if (fields.Length > 14)
							oxdet.TargetSite = SiteEx.Find(Convert.ToInt32(fields[14]));

						if (fields.Length > 15)
							oxdet.QrUniqueId = fields[15];

						oxdet.ParameterValues = DatabaseEx.GetParameterValue(oxdet.QrUniqueId);

						if (fields.Length > 16)
							oxdet.ExpectedQty = Convert.ToDouble(fields[16]);

						if (fields.Length > 17)
							oxdet.Reason = ReasonEx.Find(Convert.ToInt32(fields[17]));

						if (fields.Length > 18)
							oxdet.Type = (OrderDetailType)Convert.ToInt32(fields[18]);

						oxdet.Scanned = DataAccess.GetSingleUDF("scanned", extraF) == "1";

						if (fields.Length > 19)
							oxdet.Soli = Convert.ToInt32(fields[19]);
						else
						{
							var soliS = DataAccess.GetSingleUDF("soliid", extraF);
							if (!string.IsNullOrEmpty(soliS))
								oxdet.Soli = Convert.ToInt32(soliS);
						}

						masterDet.Details.Add(oxdet);
					}
				}

				// The detail whose source site has the highest PickingOrder sets
				// LastPickedLocationId. OrderBy is stable, so among ties the last line read wins,
				// e.g. PickingOrder 3, 7, 7 picks the second 7-line's site. With no lines the id
				// is left unchanged.
				last = masterDet.Details.OrderBy(x => x.SourceSite.PickingOrder).LastOrDefault();

				if (last != null)
					masterDet.LastPickedLocationId = last.SourceSite.Id;
			}
			catch (Exception ex)
			{
				Logger.CreateLog(ex);
			}

			// Runs whether or not parsing succeeded, since the catch above does not rethrow.
			File.Delete(orderFile);
		}

		/// <summary>
		/// args[0] must be the unique id string. The same list then goes to GetFullOrder to reload
		/// the order, which is skipped if the unpick throws.
		/// </summary>
		public static void UnpickOrder(List<object> args)
		{
			var id = (string)args[0];

			UnpickOrder(id);

			GetFullOrder(args);
		}

		public static void UnpickOrder(string uniqueId)
		{
			try
			{
				using (NetAccess netAccess = new NetAccess())
				{
					netAccess.OpenConnection();

					netAccess.WriteStringToNetwork("HELO");
					netAccess.WriteStringToNetwork(Config.GetAuthString());

					netAccess.WriteStringToNetwork("WarehouseUnpickCommand");
					netAccess.WriteStringToNetwork(Config.SalesmanId + "|" + uniqueId);

					// The reply is read before closing, and ManageException checks it only after
					// the connection is closed.
					var er = netAccess.ReadStringFromNetwork();

					netAccess.CloseConnection();

					ManageException(er);
				}
			}
			catch (Exception ex)
			{
				Logger.CreateLog(ex);
				throw;
			}
		}

		/// <summary>
		/// Parses a reply like "5,12|6,30" into {5:12, 6:30}. An empty reply makes int.Parse throw,
		/// and a duplicate key makes Add throw. Those errors and any from ManageException are
		/// logged, and an empty dictionary is returned instead of an exception.
		/// </summary>
		public static Dictionary<int, int> GetLastPickedLocation()
		{
			try
			{
				using (NetAccess netAccess = new NetAccess())
				{
					netAccess.OpenConnection();
					netAccess.WriteStringToNetwork("HELO");
					netAccess.WriteStringToNetwork(Config.GetAuthString());

					netAccess.WriteStringToNetwork("WarehouseGetLastPickedLocationCommand");

					netAccess.WriteStringToNetwork(Config.SalesmanId.ToString());

					string bln = netAccess.ReadStringFromNetwork();

					netAccess.CloseConnection();

					ManageException(bln);

					Dictionary<int, int> lastLocation = new Dictionary<int, int>();

					var parts = bln.Split('|');

					foreach (var pPart in parts)
					{
						var part = pPart.Split(',');
						lastLocation.Add(int.Parse(part[0]), int.Parse(part[1]));
					}


					return lastLocation;
				}
			}
			catch (Exception e)
			{
				Logger.CreateLog(e);
				return new Dictionary<int, int>();
			}
		}

		/// <summary>
		/// The reply is a '|'-separated list of tote ids. Empty pieces are skipped and ids that
		/// Tote.Find does not know are dropped, so "4||9|" yields the totes for 4 and 9 when both
		/// exist. Errors are logged and give an empty list.
		/// </summary>
		public static List<Tote> GetTotesInOrders(string orderId)
		{
			try
			{
				using (NetAccess net = new NetAccess())
				{
					net.OpenConnection();

					net.WriteStringToNetwork("HELO");
					net.WriteStringToNetwork(Config.GetAuthString());

					net.WriteStringToNetwork("WarehouseGetTotesInOrdersCommand");

					net.WriteStringToNetwork(orderId.ToString());

					var response = net.ReadStringFromNetwork();

					net.CloseConnection();

					ManageException(response);

					var ret = new List<Tote>();
					var orders = response.Split('|');

					foreach(var order in orders)
					{
						if (string.IsNullOrEmpty(order))
							continue;

						int id = Convert.ToInt32(order);
						var tote = Tote.Find(id);
						if (tote != null)
							ret.Add(tote);
					}

					return ret;
				}
			}
			catch (Exception e)
			{
				Logger.CreateLog(e);
				return new List<Tote>();
			}
		}

		/// <summary>
		/// Order ids and site id go as two separate strings rather than one '|'-joined string. Any
		/// exception, including one from ManageException, is logged and not rethrown, so callers
		/// see no exception.
		/// </summary>
		public static void SelectToteForOrder(string ordersId, int siteId)
		{
			try
			{
				using (NetAccess net = new NetAccess())
				{
					net.OpenConnection();

					net.WriteStringToNetwork("HELO");
					net.WriteStringToNetwork(Config.GetAuthString());

					var tempFile = System.IO.Path.GetTempFileName();

					net.WriteStringToNetwork("WarehouseSelectToteForOrderCommand");
					net.WriteStringToNetwork(ordersId.ToString());
					net.WriteStringToNetwork(siteId.ToString());
					var response = net.ReadStringFromNetwork();

					net.CloseConnection();

					ManageException(response);
				}
			}
			catch (Exception e)
			{
				Logger.CreateLog(e);
			}
		}

		/// <summary>
		/// Sends the salesman and orders id, then the file's contents, then reads the reply.
		/// fileToSend is not deleted here, unlike in SwapItems. Errors are logged and rethrown.
		/// </summary>
		public static void AllocateTotes(string fileToSend, string ordersUniqueId)
		{
			try
			{
				Logger.CreateLog("Allocating totes in DataAccessEx");

				using (NetAccess net = new NetAccess())
				{
					net.OpenConnection();

					net.WriteStringToNetwork("HELO");
					net.WriteStringToNetwork(Config.GetAuthString());

					net.WriteStringToNetwork("WarehouseAllocateTotesCommand");
					net.WriteStringToNetwork(Config.SalesmanId.ToString() + "|" + ordersUniqueId);

					net.SendFile(fileToSend);

					string erro = net.ReadStringFromNetwork();

					net.CloseConnection();

					ManageException(erro);
				}
			}
			catch (Exception e)
			{
				Logger.CreateLog(e);
				throw;
			}
		}

		/// <summary>
		/// Fetches one page of swap candidates: qtyToShow and index select the page, and count
		/// receives the total by ref. The picked flag is sent as 1 or 0, and solis follows as its
		/// own string after the '|'-joined arguments.
		/// </summary>
		public static List<SwapItem> GetSwapItems(ref int count, int qtyToShow, int index, string searchCriteria, string searchBy, int productId, double qtyToSwap, string solis, bool picked)
		{
			try
			{
				using (NetAccess netAccess = new NetAccess())
				{
					netAccess.OpenConnection();

					netAccess.WriteStringToNetwork("HELO");
					netAccess.WriteStringToNetwork(Config.GetAuthString());

					netAccess.WriteStringToNetwork("GetSwapItemsCommand");
					netAccess.WriteStringToNetwork(Config.SalesmanId + "|" + qtyToShow + "|" + index + "|" + searchCriteria + "|" + searchBy + "|" + productId + "|" + qtyToSwap + "|" + (picked ? 1 : 0));
					netAccess.WriteStringToNetwork(solis);

					// The server sends the total count before the file, so this read must come
					// before ReceiveFile.
					count = Convert.ToInt32(netAccess.ReadStringFromNetwork());

					string tmpFile = System.IO.Path.GetTempFileName();

					netAccess.ReceiveFile(tmpFile, null);

					netAccess.CloseConnection();

					return LoadSwapItems(tmpFile);
				}
			}
			catch (Exception ex)
			{
				Logger.CreateLog(ex);
				throw;
			}
		}

		/// <summary>
		/// Same paging exchange as GetSwapItems, without the product, quantity, solis and picked
		/// arguments; the rows become PickingAddItem entries.
		/// </summary>
		public static List<PickingAddItem> GetProductToAdd(ref int count, int qtyToShow, int index, string searchCriteria, string searchBy)
		{
			try
			{
				using (NetAccess netAccess = new NetAccess())
				{
					netAccess.OpenConnection();

					netAccess.WriteStringToNetwork("HELO");
					netAccess.WriteStringToNetwork(Config.GetAuthString());

					netAccess.WriteStringToNetwork("GetInventoriesToAddInPickingCommand");
					netAccess.WriteStringToNetwork(Config.SalesmanId + "|" + qtyToShow + "|" + index + "|" + searchCriteria + "|" + searchBy);

					count = Convert.ToInt32(netAccess.ReadStringFromNetwork());

					string tmpFile = System.IO.Path.GetTempFileName();

					netAccess.ReceiveFile(tmpFile, null);

					netAccess.CloseConnection();

					return LoadProductsToAddFromFile(tmpFile);
				}
			}
			catch (Exception ex)
			{
				Logger.CreateLog(ex);
				throw;
			}
		}

		/// <summary>
		/// Each line gives product id, quantity and QR unique id; products that neither the local
		/// store nor GetProduct can resolve are skipped. Parse errors are not caught here and reach
		/// the caller, which logs and rethrows.
		/// </summary>
		static List<PickingAddItem> LoadProductsToAddFromFile(string file)
		{
			List<PickingAddItem> list = new List<PickingAddItem>();
			using (StreamReader sr = new StreamReader(file))
			{
				string line;

				while ((line = sr.ReadLine()) != null)
				{
					var fields = line.Split('\u0014');
					int productId = Convert.ToInt32(fields[0]);
					ProductEx product = DatabaseEx.GetProduct(productId);

					if (product == null)
					{
						product = GetProduct(productId);
						if (product == null)
							continue;
					}

					double qty = Convert.ToDouble(fields[1]);
					string qrUniqueId = fields[2];

					PickingAddItem item = new PickingAddItem()
					{
						ProductId = productId,
						Product = product,
						QrUniqueId = qrUniqueId,
						ParameterValues = DatabaseEx.GetParameterValue(qrUniqueId),
						Qty = qty
					};

					list.Add(item);
				}
			}

			return list;
		}

		/// <summary>
		/// Builds one SwapItem per line around a SiteInventoryEx for that row. Lines whose product
		/// cannot be resolved or has ItemType Allocated are left out.
		/// </summary>
		static List<SwapItem> LoadSwapItems(string file)
		{
			List<SwapItem> list = new List<SwapItem>();
			using (StreamReader sr = new StreamReader(file))
			{
				string line;

				while ((line = sr.ReadLine()) != null)
				{
					var fields = line.Split('\u0014');

					int siId = Convert.ToInt32(fields[0]);
					int sitesId = Convert.ToInt32(fields[1]);
					int productId = Convert.ToInt32(fields[2]);
					ProductEx product = DatabaseEx.GetProduct(productId);

					if (product == null)
					{
						product = GetProduct(productId);
						if (product == null)
							continue;
					}

					if (product.ItemType == ProductType.Allocated)
						continue;

					double qty = Convert.ToDouble(fields[3]);
					string extraFields = fields[4];
					string qruniqueId = fields[5];
					DateTime shipDate = new DateTime(Convert.ToInt64(fields[6]));
					string orderId = fields[7];
					string customerName = fields[8];
					int soli = Convert.ToInt32(fields[9]);

					SiteInventoryEx SiteInvent = new SiteInventoryEx()
					{
						Siteid = sitesId,
						ProductId = productId,
						QRUniqueId = qruniqueId,
						ExtraFields = extraFields,
						Qty = qty,
						ParameterValues = DatabaseEx.GetParameterValue(qruniqueId),
						Soli = soli
					};

					// A row with a customer name but a zero ship-date tick count gets
					// DateTime.MaxValue, so it falls after every dated row in an ascending
					// ShipDate sort; rows without a customer keep MinValue.
					if (!string.IsNullOrEmpty(customerName) && shipDate == DateTime.MinValue)
						shipDate = DateTime.MaxValue;

					SwapItem item = new SwapItem()
					{
						Id = siId,
						Inventory = SiteInvent,
						CustomerName = customerName,
						ShipDate = shipDate,
						SalesOrderNumber = orderId
					};

					list.Add(item);
				}
			}

			return list;
		}

		/// <summary>
		/// Sends salesman, order UniqueId, master, product id, qty, the UoM id (0 when uom is null)
		/// and the parameter text as one '|'-joined string. Returns the server's reply once
		/// ManageException has checked it.
		/// </summary>
		public static string AddOrderMasterDetail(OrderEx order, string master, ProductEx product, double qty, UnitOfMeasure uom, string parameterSt)
		{
			try
			{
				using (NetAccess netAccess = new NetAccess())
				{
					netAccess.OpenConnection();
					netAccess.WriteStringToNetwork("HELO");
					netAccess.WriteStringToNetwork(Config.GetAuthString());

					netAccess.WriteStringToNetwork("WarehouseAddOrderMasterDetailsCommand");
					var data = Config.SalesmanId + "|" + order.UniqueId + "|" + master + "|" + product.Id + "|" + qty + "|" + (uom != null ? uom.Id : 0) + "|" + parameterSt;

					netAccess.WriteStringToNetwork(data);

					string bln = netAccess.ReadStringFromNetwork();

					netAccess.CloseConnection();

					ManageException(bln);

					return bln;
				}
			}
			catch (Exception ex)
			{
				Logger.CreateLog(ex);
				throw;
			}
		}

		/// <summary>
		/// Network errors are logged and rethrown, but parse errors are handled inside
		/// LoadPacksForOrder.
		/// </summary>
		public static List<ShipOrder> GetPacksForOrder(string orderId)
		{
			try
			{
				using (NetAccess netAccess = new NetAccess())
				{
					netAccess.OpenConnection();
					netAccess.WriteStringToNetwork("HELO");
					netAccess.WriteStringToNetwork(Config.GetAuthString());

					netAccess.WriteStringToNetwork("GetPacksForOrderCommand");
					netAccess.WriteStringToNetwork(orderId);

					var tempFile = System.IO.Path.GetTempFileName();
					netAccess.ReceiveFile(tempFile, null);
					netAccess.CloseConnection();

					return LoadPacksForOrder(tempFile);
				}
			}
			catch (Exception ex)
			{
				Logger.CreateLog(ex);
				throw;
			}
		}

		/// <summary>
		/// The file is a series of blocks: a "PACKAGE" marker line, one header line for that
		/// package, then any number of its detail lines. current holds the package being filled and
		/// is added to the result when the next marker arrives or the file ends.
		/// </summary>
		static List<ShipOrder> LoadPacksForOrder(string tempFile)
		{
			var ret = new List<ShipOrder>();

			try
			{
				using (StreamReader sr = new StreamReader(tempFile))
				{
					string line;

					ShipOrder current = null;

					while ((line = sr.ReadLine()) != null)
					{
						if (line == "PACKAGE")
						{
							// another package
							if (current != null)
								ret.Add(current);

							current = new ShipOrder();

							// The header is read right after the marker; if the marker is the last
							// line, line is null, Split throws and the catch below logs it.
							line = sr.ReadLine();

							var fields = line.Split('\u0014');

							current.PackId = Convert.ToInt32(fields[0]);
							current.RefNumber = fields[1];
							current.TranckingNumber = fields[2];
							current.Location = SiteEx.Find(Convert.ToInt32(fields[4]));
							current.ShipDate = new DateTime(Convert.ToInt64(fields[5]));
							current.ShipVia = ShipVia.Find(Convert.ToInt32(fields[6]));
							current.Weight = Convert.ToDouble(fields[7]);
							current.Length = Convert.ToDouble(fields[8]);
							current.Height = Convert.ToDouble(fields[9]);
							current.Width = Convert.ToDouble(fields[10]);
							current.ShipmentNumber = fields[12];
							current.SalesOrders = fields[13];
							current.Extrafields = fields[14];

							if (fields.Length > 15)
								current.ShipmentId = Convert.ToInt32(fields[15]);

							if (fields.Length > 16)
								current.ShippedDate = new DateTime(Convert.ToInt64(fields[16]));

							// Status, transfer flag and pick ids need at least 21 fields; a header
							// with 17 to 20 fields sets ShipmentId and ShippedDate but none of
							// these four.
							if (fields.Length > 20)
							{
								current.Status = (PackStatus)Convert.ToInt32(fields[17]);
								current.IsTransfer = fields[18] == "1";
								current.PickUniqueId = fields[19];
								current.PickNumber = fields[20];
							}
						}
						else
						{
							// A detail line before any marker leaves current null, so Details.Add
							// throws and parsing ends. A detail whose product cannot be resolved
							// is skipped.
							var fields = line.Split('\u0014');

							var detail = new ShipOrderDetail();

							detail.DetailId = Convert.ToInt32(fields[0]);
							detail.Product = DatabaseEx.GetProduct(Convert.ToInt32(fields[1]));

							if (detail.Product == null)
							{
								detail.Product = GetProduct(Convert.ToInt32(fields[1]));
								if (detail.Product == null)
									continue;
							}

							detail.Qty = Convert.ToDouble(fields[2]);
							detail.UoM = UnitOfMeasure.Find(Convert.ToInt32(fields[3]));
							detail.QrUniqueId = fields[4];
							detail.SalesOrder = fields[5];
							detail.ClientName = fields[6];

							detail.ParameterValues = DatabaseEx.GetParameterValue(detail.QrUniqueId);

							current.Details.Add(detail);
						}
					}

					if (current != null)
						ret.Add(current);
				}
			}
			catch (Exception ex)
			{
				// After an error, packages completed before it are still returned, but the one
				// being filled is not added.
				Logger.CreateLog(ex);
			}

			File.Delete(tempFile);

			return ret;
		}

		/// <summary>
		/// Sends the master's status as its integer value and its reason id, or 0 without a reason.
		/// </summary>
		public static void SetMainDetailStatusCommand(OrderEx order, OrderDetailMasterEx master)
		{
			try
			{
				using (NetAccess netAccess = new NetAccess())
				{
					netAccess.OpenConnection();
					netAccess.WriteStringToNetwork("HELO");
					netAccess.WriteStringToNetwork(Config.GetAuthString());

					netAccess.WriteStringToNetwork("SetMainDetailStatusCommand");
					var data = Config.SalesmanId + "|" + order.UniqueId + "|" + master.UniqueId + "|" + (int)master.Status + "|" + (master.Reason != null ? master.Reason.Id : 0);

					netAccess.WriteStringToNetwork(data);

					string bln = netAccess.ReadStringFromNetwork();

					netAccess.CloseConnection();

					ManageException(bln);
				}
			}
			catch (Exception ex)
			{
				Logger.CreateLog(ex);
				throw;
			}
		}

		/// <summary>
		/// Uploads the swap file for one master line. fileName is deleted after success and also on
		/// any failure before the exception is rethrown; errors are not logged here.
		/// </summary>
		public static void SwapItems(OrderEx order, OrderDetailMasterEx master, string fileName)
		{
			try
			{
				Logger.CreateLog("Sending Order data in DataAccessEx");

				using (NetAccess netAccess = new NetAccess())
				{
					netAccess.OpenConnection();
					netAccess.WriteStringToNetwork("HELO");
					netAccess.WriteStringToNetwork(Config.GetAuthString());

					netAccess.WriteStringToNetwork("SwapItemsCommand");
					netAccess.WriteStringToNetwork(Config.SalesmanId + "|" + order.UniqueId + "|" + master.UniqueId);

					netAccess.SendFile(fileName);
					string bln = netAccess.ReadStringFromNetwork();

					netAccess.CloseConnection();

					ManageException(bln);
				}

				if (File.Exists(fileName))
					File.Delete(fileName);
			}
			catch
			{
				if (File.Exists(fileName))
					File.Delete(fileName);

				throw;
			}
		}

		/// <summary>
		/// Same upload-then-delete pattern as SwapItems, but for new picking lines on the whole
		/// order.
		/// </summary>
		public static void AddNewLinesToPicking(OrderEx order, string fileName)
		{
			try
			{
				Logger.CreateLog("Sending Order data in DataAccessEx");

				using (NetAccess netAccess = new NetAccess())
				{
					netAccess.OpenConnection();
					netAccess.WriteStringToNetwork("HELO");
					netAccess.WriteStringToNetwork(Config.GetAuthString());

					netAccess.WriteStringToNetwork("PickingAddNewLinesCommand");
					netAccess.WriteStringToNetwork(Config.SalesmanId + "|" + order.UniqueId);

					netAccess.SendFile(fileName);
					string bln = netAccess.ReadStringFromNetwork();

					netAccess.CloseConnection();

					ManageException(bln);
				}

				if (File.Exists(fileName))
					File.Delete(fileName);
			}
			catch
			{
				if (File.Exists(fileName))
					File.Delete(fileName);

				throw;
			}
		}

		/// <summary>
		/// The argument list is not read; only ship vias are loaded.
		/// </summary>
		public static void GetShipViasAndTrucks(List<object> obj)
		{
			GetShipVias();
		}

		public static void GetShipVias()
		{
			try
			{
				using (NetAccess netAccess = new NetAccess())
				{
					netAccess.OpenConnection();

					netAccess.WriteStringToNetwork("HELO");
					netAccess.WriteStringToNetwork(Config.GetAuthString());

					netAccess.WriteStringToNetwork("WarehouseGetShipViasCommand");
					netAccess.WriteStringToNetwork(Config.SalesmanId.ToString());

					var tempFile = System.IO.Path.GetTempFileName();
					netAccess.ReceiveFile(tempFile, null);
					netAccess.CloseConnection();

					LoadShipVias(tempFile);
				}
			}
			catch (Exception ex)
			{
				Logger.CreateLog(ex);
				throw;
			}
		}

		/// <summary>
		/// Clears the shared ShipVia collection first, so after a parse error it holds only the
		/// lines read before the failure; the error is logged, not rethrown. Each line gives id and
		/// name.
		/// </summary>
		static void LoadShipVias(string tempFile)
		{
			ShipVia.Clear();

			try
			{
				using (StreamReader sr = new StreamReader(tempFile))
				{
					string line;
					while ((line = sr.ReadLine()) != null)
					{
						var fields = line.Split('\u0014');

						ShipVia via = new ShipVia()
						{
							Id = Convert.ToInt32(fields[0]),
							Name = fields[1]
						};

						ShipVia.Add(via);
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
		/// Sends username and password straight after connecting, without the HELO/auth preamble.
		/// Known error replies become exceptions: "usernotfound" and "userpassword" raise
		/// InvalidUserException, "userpasswordreset" raises WarehouseException, and "userinactive"
		/// and "userrole" raise a plain Exception. Any other reply is read as "id|name".
		/// </summary>
		public static void LogInUser(string username, string password)
		{
			try
			{
				using (NetAccess netAccess = new NetAccess())
				{
					netAccess.OpenConnection();

					netAccess.WriteStringToNetwork("GetUserPropertiesCommand");
					netAccess.WriteStringToNetwork(username + "|" + password);

					string bln = netAccess.ReadStringFromNetwork();

					netAccess.CloseConnection();

					if (bln == "usernotfound")
						throw new InvalidUserException("Invalid Username.");

					if (bln == "userinactive")
						throw new Exception("This account is inactive.");

					if (bln == "userrole")
						throw new Exception("This user doesn't have warehouse permission.");

					if (bln == "userpasswordreset")
						throw new WarehouseException(WarehouseExceptionType.UserPasswordReset, "You must reset your password");

					if (bln == "userpassword")
						throw new InvalidUserException("Invalid Password.");

					string[] fields = bln.Split('|');
					int userId = Convert.ToInt32(fields[0]);
					string name = fields[1];

					// A different user id means a user switch, so local data is cleared through
					// ClearData before the new identity and credentials are stored and saved. For
					// the same user, the password is stored only when none was saved yet.
					if (userId != Config.SalesmanId)
					{
						ClearData(new List<object>());
						Config.SalesmanId = userId;
						Config.SalesmanName = name;
						Config.Username = username;
						Config.UserPassword = password;

						Config.SaveSettings();
					}
					else if (String.IsNullOrEmpty(Config.UserPassword))
					{
						Config.UserPassword = password;
						Config.SaveSettings();
					}
				}
			}
			catch (Exception ex)
			{
				Logger.CreateLog(ex);
				throw ex;
			}
		}

		public static void GetWarehousesForUser(List<object> obj)
		{
			try
			{
				using (NetAccess netAccess = new NetAccess())
				{
					netAccess.OpenConnection();

					netAccess.WriteStringToNetwork("HELO");
					netAccess.WriteStringToNetwork(Config.GetAuthString());

					netAccess.WriteStringToNetwork("GetWarehousesAssignedToUserCommand");
					netAccess.WriteStringToNetwork(Config.SalesmanId.ToString());

					var tempFile = System.IO.Path.GetTempFileName();
					netAccess.ReceiveFile(tempFile, null);
					netAccess.CloseConnection();

					LoadWarehousesAssigned(tempFile);
				}
			}
			catch (Exception ex)
			{
				Logger.CreateLog(ex);
				throw;
			}
		}

		/// <summary>
		/// Rebuilds the shared WarehouseAssignedToUser.List; a third field greater than 0 marks the
		/// current warehouse, which also starts selected. After a parse error the list stays partly
		/// filled and the error is only logged.
		/// </summary>
		static void LoadWarehousesAssigned(string tempFile)
		{
			WarehouseAssignedToUser.List.Clear();

			try
			{
				using (StreamReader sr = new StreamReader(tempFile))
				{
					string line;
					while ((line = sr.ReadLine()) != null)
					{
						var fields = line.Split('\u0014');

						WarehouseAssignedToUser wau = new WarehouseAssignedToUser()
						{
							Id = Convert.ToInt32(fields[0]),
							Name = fields[1],
							CurrentWarehouse = Convert.ToInt32(fields[2]) > 0
						};

						wau.Selected = wau.CurrentWarehouse;

						WarehouseAssignedToUser.List.Add(wau);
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
		/// Sends the salesman and warehouse ids, then a "Goodbye" string, and closes without
		/// reading a reply. Any exception is logged and swallowed.
		/// </summary>
		public static void ChangeCurrentWarehouse(int warehouseId)
		{
			try
			{
				using (NetAccess netAccess = new NetAccess())
				{
					netAccess.OpenConnection();

					netAccess.WriteStringToNetwork("HELO");
					netAccess.WriteStringToNetwork(Config.GetAuthString());

					netAccess.WriteStringToNetwork("ChangeUserWarehouseCommand");
					netAccess.WriteStringToNetwork(Config.SalesmanId.ToString() + "|" + warehouseId.ToString());

					netAccess.WriteStringToNetwork("Goodbye");

					netAccess.CloseConnection();
				}
			}
			catch (Exception ex)
			{
				Logger.CreateLog(ex);
			}
		}
	}
}
