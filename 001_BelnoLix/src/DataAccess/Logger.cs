/*
 * Appends timestamped lines to Config.LogFile under a lock. Once the file passes 2 MB, it is
 * copied over Config.LogFilePrevious and started afresh. Every error inside Write is swallowed, so
 * logging never throws to callers.
 */
using System;
using System.IO;

namespace DrameTia
{
	public static class Logger
	{
		const long MaxLogSize = 2 * 1024 * 1024;

		static readonly object logLock = new object();

		public static void CreateLog(string message)
		{
			Write(message ?? string.Empty);
		}

		public static void CreateLog(Exception ex)
		{
			if (ex == null)
				return;

			Write(ex.ToString());
		}

		static void Write(string text)
		{
			lock (logLock)
			{
				try
				{
					string file = Config.LogFile;
					string folder = Path.GetDirectoryName(file);

					if (!Directory.Exists(folder))
						Directory.CreateDirectory(folder);

					// The size is checked before writing, so the file can pass 2 MB by one entry.
					if (File.Exists(file) && new FileInfo(file).Length > MaxLogSize)
					{
						File.Copy(file, Config.LogFilePrevious, true);
						File.Delete(file);
					}

					using (var writer = new StreamWriter(file, true))
					{
						writer.Write(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff"));
						writer.Write(" ");
						writer.WriteLine(text);
					}
				}
				catch (Exception)
				{
				}
			}
		}
	}
}
