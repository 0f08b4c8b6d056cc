// Stand-in of Microsoft.AppCenter.Crashes: handled errors are kept in memory; no report is ever sent, so SendingErrorReport never fires.
using System;
using System.Collections.Generic;

namespace Microsoft.AppCenter.Crashes
{
	public partial class ErrorReport
	{
		public string Id { get; internal set; }
		public DateTimeOffset AppErrorTime { get; internal set; }
		public Exception Exception { get; internal set; }
	}

	public partial class SendingErrorReportEventArgs : EventArgs
	{
		public ErrorReport Report { get; set; }
	}

	public delegate void SendingErrorReportEventHandler(object sender, SendingErrorReportEventArgs e);

	public partial class Crashes
	{
		static readonly List<KeyValuePair<Exception, IDictionary<string, string>>> errors = new List<KeyValuePair<Exception, IDictionary<string, string>>>();

		public static event SendingErrorReportEventHandler SendingErrorReport;

		public static IReadOnlyList<KeyValuePair<Exception, IDictionary<string, string>>> TrackedErrors
		{
			get { lock (errors) return errors.ToArray(); }
		}

		public static void TrackError(Exception exception, IDictionary<string, string> properties = null)
		{
			if (exception == null || !AppCenter.IsStarted(typeof(Crashes)))
				return;
			lock (errors)
				errors.Add(new KeyValuePair<Exception, IDictionary<string, string>>(exception, properties));
		}
	}
}
