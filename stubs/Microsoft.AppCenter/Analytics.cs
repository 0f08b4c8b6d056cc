// Stand-in of Microsoft.AppCenter.Analytics: events are kept in memory once the service is started.
using System.Collections.Generic;

namespace Microsoft.AppCenter.Analytics
{
	public partial class Analytics
	{
		static readonly List<KeyValuePair<string, IDictionary<string, string>>> events = new List<KeyValuePair<string, IDictionary<string, string>>>();

		public static IReadOnlyList<KeyValuePair<string, IDictionary<string, string>>> TrackedEvents
		{
			get { lock (events) return events.ToArray(); }
		}

		public static void TrackEvent(string name, IDictionary<string, string> properties = null)
		{
			if (!AppCenter.IsStarted(typeof(Analytics)))
				return;
			lock (events)
				events.Add(new KeyValuePair<string, IDictionary<string, string>>(name, properties));
		}
	}
}
