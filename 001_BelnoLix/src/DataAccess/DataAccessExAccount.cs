/*
 * Account commands sent over NetAccess. Each one opens a connection, writes the command name and a
 * payload, reads one reply, and closes. Known reply texts are turned into AuthorizationException
 * before the reply goes to ManageException. Payloads join the username and the second value with
 * '|'. SendLog and SendData send a temporary copy of the log, or a zip of the data folder, and
 * delete it afterwards.
 */
using System;
using System.IO;
using System.IO.Compression;

namespace DrameTia
{
	public partial class DataAccessEx
	{
		public static string RequestVerificationCode(string username)
		{
			using (NetAccess netAccess = new NetAccess())
			{
				netAccess.OpenConnection();
				netAccess.WriteStringToNetwork("RequestVerificationCodeCommand");
				netAccess.WriteStringToNetwork(username);

				string result = netAccess.ReadStringFromNetwork();
				netAccess.CloseConnection();

				// This check runs before ManageException, so an unknown user gets this specific
				// message.
				if (result == "usernotfound")
					throw new AuthorizationException("Invalid Username.");

				ManageException(result);

				// The server's reply text is returned to the caller.
				return result;
			}
		}

		public static void ConfirmVerificationCode(string username, string code)
		{
			using (NetAccess netAccess = new NetAccess())
			{
				netAccess.OpenConnection();
				netAccess.WriteStringToNetwork("ConfirmVerificationCodeCommand");
				netAccess.WriteStringToNetwork(username + "|" + code);

				string result = netAccess.ReadStringFromNetwork();
				netAccess.CloseConnection();

				if (result == "invalidcode")
					throw new AuthorizationException("Invalid verification code.");

				ManageException(result);
			}
		}

		public static void ChangePassword(string username, string password)
		{
			using (NetAccess netAccess = new NetAccess())
			{
				netAccess.OpenConnection();
				netAccess.WriteStringToNetwork("ChangePasswordCommand");
				netAccess.WriteStringToNetwork(username + "|" + password);

				string result = netAccess.ReadStringFromNetwork();
				netAccess.CloseConnection();

				if (result == "usernotfound" || result == "invalidcode")
					throw new AuthorizationException("The password could not be changed.");

				ManageException(result);
			}
		}

		public static void SendLog(object context, string subject)
		{
			string logFile = Path.GetTempFileName();

			try
			{
				// The log is copied so the send works on a copy. If there is no log, the empty
				// temp file is sent.
				if (File.Exists(Config.LogFile))
					File.Copy(Config.LogFile, logFile, true);

				SendCommand("SendLogFileCommand", Config.SalesmanId + "|" + subject, logFile);
			}
			finally
			{
				// The temp file is deleted whether or not sending succeeds.
				File.Delete(logFile);
			}
		}

		public static void SendData(object context, string subject)
		{
			string zipFile = Path.GetTempFileName();

			try
			{
				// GetTempFileName creates the file, and ZipFile.CreateFromDirectory fails if the
				// destination already exists, so it is removed first.
				File.Delete(zipFile);
				ZipFile.CreateFromDirectory(Config.DataPath, zipFile);

				SendCommand("SendDataFileCommand", Config.SalesmanId + "|" + subject, zipFile);
			}
			finally
			{
				File.Delete(zipFile);
			}
		}
	}
}
