// Stand-in of Microsoft.AppCenter's AppCenter: starts the chosen services locally; nothing leaves the device.
using System;
using System.Collections.Generic;

namespace Microsoft.AppCenter
{
	public static partial class AppCenter
	{
		static readonly List<Type> services = new List<Type>();

		public static bool Configured { get; private set; }

		public static string AppSecret { get; private set; }

		public static IReadOnlyList<Type> StartedServices
		{
			get { lock (services) return services.ToArray(); }
		}

		public static void Start(string appSecret, params Type[] serviceTypes)
		{
			lock (services)
			{
				AppSecret = appSecret;
				Configured = true;
				foreach (var t in serviceTypes)
					if (t != null && !services.Contains(t))
						services.Add(t);
			}
		}

		internal static bool IsStarted(Type serviceType)
		{
			lock (services) return services.Contains(serviceType);
		}
	}
}
