/*
 * Holds the request plumbing shared by the DataAccessEx partial class. StartCommand opens a
 * NetAccess connection and writes the fixed opening sequence. SendCommand then may upload a file
 * and reads one answer string. ReceiveCommandFile may read that answer and then downloads a file
 * to a temp path, which ReceiveList turns into typed items. The other methods load company info,
 * send the serialized config and reload the tote list.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace DrameTia
{
	public partial class DataAccessEx
	{
		// Connects, signs in and sends the command with its data line (and an extra line, if any)
		static void StartCommand(NetAccess netAccess, string command, string data, string text = null)
		{
			// The order is fixed: "HELO", the auth string, the command name and its data line,
			// each a length-prefixed string, with the optional text last.
			netAccess.OpenConnection();
			netAccess.WriteStringToNetwork("HELO");
			netAccess.WriteStringToNetwork(Config.GetAuthString());

			netAccess.WriteStringToNetwork(command);
			netAccess.WriteStringToNetwork(data);

			if (text != null)
				netAccess.WriteStringToNetwork(text);
		}

		static string SendCommand(string command, string data, string fileName, string text = null)
		{
			using (NetAccess netAccess = new NetAccess())
			{
				StartCommand(netAccess, command, data, text);

				if (!string.IsNullOrEmpty(fileName))
					netAccess.SendFile(fileName);

				string result = netAccess.ReadStringFromNetwork();
				netAccess.CloseConnection();

				// The answer reaches ManageException only after the connection has been closed.
				ManageException(result);

				return result;
			}
		}

		static string ReceiveCommandFile(string command, string data, string text = null, bool answersResult = true)
		{
			using (NetAccess netAccess = new NetAccess())
			{
				StartCommand(netAccess, command, data, text);

				// Commands whose server sends no status string before the file pass answersResult
				// false. Reading one anyway would take the first 4 bytes of the file's 8-byte
				// length header as a string length.
				if (answersResult)
					ManageException(netAccess.ReadStringFromNetwork());

				// The temp file stays on disk for the caller, and ReceiveList deletes it in its
				// finally block.
				var tempFile = Path.GetTempFileName();
				netAccess.ReceiveFile(tempFile, null);
				netAccess.CloseConnection();

				return tempFile;
			}
		}

		// A file of lines, each split into its fields and made into an item
		static List<T> ReceiveList<T>(string command, string data, Func<string[], T> create)
		{
			var ret = new List<T>();

			try
			{
				var tempFile = ReceiveCommandFile(command, data);

				try
				{
					using (StreamReader sr = new StreamReader(tempFile))
					{
						string line;

						while ((line = sr.ReadLine()) != null)
						{
							// Blank lines are skipped. Every other line is split on U+0014, so
							// "7<U+0014>North" hands create the fields 7 and North.
							if (!string.IsNullOrEmpty(line))
								ret.Add(create(line.Split('\u0014')));
						}
					}
				}
				finally
				{
					// The file is deleted even when create throws on a malformed line; that
					// exception then reaches the outer catch to be logged and rethrown.
					File.Delete(tempFile);
				}
			}
			catch (Exception ex)
			{
				Logger.CreateLog(ex);
				throw;
			}

			return ret;
		}

		public static void GetCompanyInfo()
		{
			try
			{
				using (NetAccess netAccess = new NetAccess())
				{
					netAccess.OpenConnection();
					netAccess.WriteStringToNetwork("HELO");
					netAccess.WriteStringToNetwork(Config.GetAuthString());

					netAccess.WriteStringToNetwork("GetCompanyInfoCommand");

					string result = netAccess.ReadStringFromNetwork();
					netAccess.CloseConnection();

					ManageException(result);

					string[] fields = result.Split(DataLineSplitter);

					// Only the first field is required: an answer with two fields fills the name
					// and the first address line and leaves the other four empty.
					CompanyInfo.SelectedCompany = new CompanyInfo()
					{
						CompanyName = fields[0],
						CompanyAddress1 = fields.Length > 1 ? fields[1] : string.Empty,
						CompanyAddress2 = fields.Length > 2 ? fields[2] : string.Empty,
						CompanyPhone = fields.Length > 3 ? fields[3] : string.Empty,
						Email = fields.Length > 4 ? fields[4] : string.Empty,
						Fax = fields.Length > 5 ? fields[5] : string.Empty
					};

					Logger.CreateLog("Company info loaded: " + CompanyInfo.SelectedCompany.CompanyName);
				}
			}
			catch (Exception ex)
			{
				Logger.CreateLog(ex);
				throw;
			}
		}

		public static void SendSalesmanDeviceInfo()
		{
			string infoFile = Path.GetTempFileName();

			try
			{
				File.WriteAllText(infoFile, Config.SerializeConfig());

				SendCommand("SalesmanDeviceInfoCommand", Config.SalesmanId.ToString(), infoFile);
			}
			catch (Exception ex)
			{
				// Failures are logged but not rethrown, and the finally block removes the temp
				// config file either way.
				Logger.CreateLog(ex);
			}
			finally
			{
				if (File.Exists(infoFile))
					File.Delete(infoFile);
			}
		}

		public static void GetTotes(List<object> args)
		{
			GetTotes();
		}

		static void GetTotes()
		{
			Logger.CreateLog("Downloading totes in DataAccessEx");

			LoadTotes(ReceiveCommandFile("WarehouseGetTotesCommand", Config.SalesmanId.ToString(), answersResult: false));
		}

		static void LoadTotes(string totesFile)
		{
			// The totes are cleared before parsing, so a failing line leaves only the totes read
			// before it; the error is logged and not rethrown.
			Tote.Clear();

			try
			{
				using (StreamReader sr = new StreamReader(totesFile))
				{
					string line;

					while ((line = sr.ReadLine()) != null)
					{
						string[] currentrow = line.Split('\u0014');

						var tote = new Tote()
						{
							Id = Convert.ToInt32(currentrow[0]),
							Name = currentrow[1],
							Sku = currentrow[2],
							ExtraFields = currentrow[3],
							SiteId = Convert.ToInt32(currentrow[4]),
							CurrentLocationId = Convert.ToInt32(currentrow[5])
						};

						Tote.AddTote(tote);
					}
				}
			}
			catch (Exception exc)
			{
				Logger.CreateLog(exc);
			}

			// The delete sits outside the try, so the downloaded file is removed whether or not
			// parsing succeeded.
			File.Delete(totesFile);
			Logger.CreateLog($"Loaded {Tote.Totes.Count} totes");
		}
	}
}
