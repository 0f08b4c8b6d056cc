// Stand-in of the company's communicator server: a loopback TCP server that answers the app's commands from the warehouse state.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;

namespace Communicator
{
	public class CommunicatorServer
	{
		public const string Version = "1.0.0.0";

		static Dictionary<string, MethodInfo> commands;
		static readonly object commandsLock = new object();

		readonly Dictionary<Type, object> handlers = new Dictionary<Type, object>();
		readonly List<TcpClient> clients = new List<TcpClient>();

		TcpListener listener;
		Thread acceptThread;
		volatile bool running;

		public CommunicatorServer(string dataFile)
		{
			DataFile = dataFile;
			State = WarehouseState.Load(dataFile);
			Log = new List<string>();
		}

		public CommunicatorServer(WarehouseState state)
		{
			State = state;
			Log = new List<string>();
		}

		public string DataFile { get; private set; }

		public WarehouseState State { get; private set; }

		public List<string> Log { get; private set; }

		public bool WriteToConsole { get; set; }

		public bool Verbose { get; set; }

		public int Port { get; private set; }

		public static IEnumerable<string> CommandNames
		{
			get { return Commands.Keys.OrderBy(x => x); }
		}

		public int Start(int port = 9987)
		{
			listener = new TcpListener(IPAddress.Loopback, port);
			listener.Start();
			Port = ((IPEndPoint)listener.LocalEndpoint).Port;

			running = true;
			acceptThread = new Thread(AcceptLoop) { IsBackground = true, Name = "Communicator accept" };
			acceptThread.Start();

			WriteLog("Listening on 127.0.0.1:" + Port);
			return Port;
		}

		public void Stop()
		{
			running = false;

			try
			{
				if (listener != null)
					listener.Stop();
			}
			catch
			{
			}

			lock (clients)
			{
				foreach (var client in clients)
				{
					try
					{
						client.Close();
					}
					catch
					{
					}
				}

				clients.Clear();
			}

			WriteLog("Stopped");
		}

		public void WriteLog(string message)
		{
			lock (Log)
				Log.Add(message);

			if (WriteToConsole)
				Console.WriteLine(DateTime.Now.ToString("HH:mm:ss") + " " + message);
		}

		internal void WriteDetail(string message)
		{
			lock (Log)
				Log.Add(message);

			if (WriteToConsole && Verbose)
				Console.WriteLine(DateTime.Now.ToString("HH:mm:ss") + " " + message);
		}

		void AcceptLoop()
		{
			while (running)
			{
				TcpClient client;

				try
				{
					client = listener.AcceptTcpClient();
				}
				catch
				{
					if (!running)
						return;

					continue;
				}

				lock (clients)
					clients.Add(client);

				var thread = new Thread(() => Serve(client)) { IsBackground = true, Name = "Communicator connection" };
				thread.Start();
			}
		}

		void Serve(TcpClient client)
		{
			try
			{
				client.ReceiveTimeout = 15000;
				client.SendTimeout = 15000;

				using (var stream = client.GetStream())
				{
					var context = new CommandContext(this, stream);

					while (running)
					{
						string command = context.ReadCommandName();

						if (command == null || command == "Goodbye")
							break;

						if (command == "HELO")
						{
							context.AuthString = context.ReadString();
							continue;
						}

						MethodInfo method;
						if (!Commands.TryGetValue(command, out method))
						{
							WriteLog("Unknown command: " + command);
							break;
						}

						WriteLog(command + (context.SalesmanId != 0 ? " (user " + context.SalesmanId + ")" : string.Empty));
						context.Command = command;

						lock (State.Lock)
						{
							object target = method.IsStatic ? null : GetHandler(method.DeclaringType);

							try
							{
								method.Invoke(target, new object[] { context });
							}
							catch (TargetInvocationException ex)
							{
								throw ex.InnerException ?? ex;
							}
						}
					}
				}
			}
			catch (Exception ex)
			{
				if (running)
					WriteLog("Connection error: " + ex.GetType().Name + ": " + ex.Message);
			}
			finally
			{
				lock (clients)
					clients.Remove(client);

				try
				{
					client.Close();
				}
				catch
				{
				}
			}
		}

		object GetHandler(Type type)
		{
			lock (handlers)
			{
				object handler;
				if (!handlers.TryGetValue(type, out handler))
				{
					handler = Activator.CreateInstance(type);
					handlers.Add(type, handler);
				}

				return handler;
			}
		}

		static Dictionary<string, MethodInfo> Commands
		{
			get
			{
				lock (commandsLock)
				{
					if (commands == null)
					{
						commands = new Dictionary<string, MethodInfo>();

						foreach (var type in typeof(CommunicatorServer).Assembly.GetTypes())
						{
							foreach (var method in type.GetMethods(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static | BindingFlags.DeclaredOnly))
							{
								foreach (CommandAttribute attribute in method.GetCustomAttributes(typeof(CommandAttribute), false))
								{
									var parameters = method.GetParameters();
									if (parameters.Length != 1 || parameters[0].ParameterType != typeof(CommandContext))
										throw new InvalidOperationException(type.Name + "." + method.Name + " must take one CommandContext to handle " + attribute.Name);

									if (commands.ContainsKey(attribute.Name))
										throw new InvalidOperationException("Command " + attribute.Name + " is handled twice: " + commands[attribute.Name].DeclaringType.Name + "." + commands[attribute.Name].Name + " and " + type.Name + "." + method.Name);

									commands.Add(attribute.Name, method);
								}
							}
						}
					}

					return commands;
				}
			}
		}
	}
}
