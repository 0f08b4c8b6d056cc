// The device: hosts the app on the Android stand-in, reads one action a line from standard input and prints the screen after each.
using System;
using System.IO;
using Android.App;

namespace Device
{
	public static class Program
	{
		public static int Main(string[] args)
		{
			string dataDir = Path.GetFullPath("data");
			for (int i = 0; i < args.Length - 1; i++)
				if (args[i] == "--data")
					dataDir = Path.GetFullPath(args[i + 1]);

			Directory.CreateDirectory(dataDir);
			Host.Boot(typeof(BelnoLix.Resource).Assembly, dataDir);

			var phone = new Phone();
			Console.WriteLine(phone.Run(() => Host.Launch()));

			string line;
			while ((line = Console.ReadLine()) != null)
			{
				line = line.Trim();
				if (line.Length == 0 || line.StartsWith("#"))
					continue;
				if (line == "quit")
					break;
				Console.WriteLine("> " + line);
				Console.WriteLine(phone.Do(line));
			}
			return 0;
		}
	}
}
