// Stand-in of the communicator's account commands: password reset by verification code, and the log and data files that devices send.
using System;
using System.IO;

namespace Communicator
{
	public partial class CommandHandlers
	{
		static readonly Random CodeRandom = new Random();

		// in: username; out: the user's e-mail, or usernotfound. The code made for the user is kept in the users table and the log.
		[Command("RequestVerificationCodeCommand")]
		public void RequestVerificationCode(CommandContext c)
		{
			var user = c.State["users"].Find("username", c.ReadString().Trim());
			if (user == null)
			{
				c.WriteString("usernotfound");
				return;
			}

			string code;
			lock (CodeRandom)
				code = CodeRandom.Next(0, 10000).ToString("0000");
			c.State["users"].EnsureColumns("code");
			user.Set("code", code);
			c.WriteLog("Verification code for " + user["username"] + ": " + code);
			c.WriteString(user["email"]);
		}

		// in: "username|code"; out: Exception_0 (done) or invalidcode
		[Command("ConfirmVerificationCodeCommand")]
		public void ConfirmVerificationCode(CommandContext c)
		{
			var fields = c.ReadFields();
			var user = c.State["users"].Find("username", fields[0].Trim());
			c.State["users"].EnsureColumns("code");
			if (user == null || string.IsNullOrEmpty(user["code"]) || user["code"] != fields[1])
			{
				c.WriteString("invalidcode");
				return;
			}
			user.Set("confirmed", "1");
			c.WriteDone();
		}

		// in: "username|password"; only after the user's code was confirmed. Clears the reset mark.
		[Command("ChangePasswordCommand")]
		public void ChangePassword(CommandContext c)
		{
			string data = c.ReadString();
			int split = data.IndexOf('|');
			var user = c.State["users"].Find("username", data.Substring(0, split).Trim());
			c.State["users"].EnsureColumns("code", "confirmed");
			if (user == null)
			{
				c.WriteString("usernotfound");
				return;
			}
			if (user["confirmed"] != "1")
			{
				c.WriteString("invalidcode");
				return;
			}
			user.Set("password", data.Substring(split + 1));
			user.Set("resetpassword", "0");
			user.Set("code", "");
			user.Set("confirmed", "0");
			c.WriteLog("Password changed for " + user["username"]);
			c.WriteDone();
		}

		[Command("SendLogFileCommand")]
		public void SendLogFile(CommandContext c)
		{
			StoreReceivedFile(c, "log", ".txt");
		}

		[Command("SendDataFileCommand")]
		public void SendDataFile(CommandContext c)
		{
			StoreReceivedFile(c, "data", ".zip");
		}

		// in: "salesmanId|subject" and a file; kept as received/<kind>-<salesmanId>-<time><ext> beside the data file.
		static void StoreReceivedFile(CommandContext c, string kind, string extension)
		{
			var fields = c.ReadFields();
			byte[] content = c.ReceiveFile();
			string folder = Path.Combine(Path.GetDirectoryName(Path.GetFullPath(c.Server.DataFile ?? "warehouse.txt")), "received");
			Directory.CreateDirectory(folder);
			string file = Path.Combine(folder, kind + "-" + fields[0] + "-" + DateTime.Now.ToString("yyyyMMdd-HHmmss-fff") + extension);
			File.WriteAllBytes(file, content);
			c.WriteLog("Received " + kind + " (" + (fields.Length > 1 ? fields[1] : "") + "): " + file);
			c.WriteDone();
		}
	}
}
