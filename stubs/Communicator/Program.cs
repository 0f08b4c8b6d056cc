// Stand-in of the company's communicator server: the program that serves the warehouse app over loopback.
using System;
using System.IO;
using System.Threading;

namespace Communicator
{
	public static class Program
	{
		public static int Main(string[] args)
		{
			int port = 9987;
			string dataFile = Path.Combine(AppContext.BaseDirectory, "warehouse.txt");

			for (int i = 0; i < args.Length; i++)
			{
				if ((args[i] == "--port" || args[i] == "-p") && i + 1 < args.Length)
					port = int.Parse(args[++i]);
				else if ((args[i] == "--data" || args[i] == "-d") && i + 1 < args.Length)
					dataFile = Path.GetFullPath(args[++i]);
				else
				{
					Console.Error.WriteLine("usage: Communicator [--port N] [--data FILE]");
					return 2;
				}
			}

			var server = new CommunicatorServer(dataFile);
			server.WriteToConsole = true;

			int bound = server.Start(port);
			Console.WriteLine("Communicator " + CommunicatorServer.Version + " listening on 127.0.0.1:" + bound + " (data: " + dataFile + ")");
			Console.WriteLine("Press Ctrl+C to stop.");

			var stop = new ManualResetEventSlim();
			Console.CancelKeyPress += (s, e) =>
			{
				e.Cancel = true;
				stop.Set();
			};
			AppDomain.CurrentDomain.ProcessExit += (s, e) => stop.Set();

			stop.Wait();
			server.Stop();

			return 0;
		}
	}
}
