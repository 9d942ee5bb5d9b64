/*
 * Carries a host name and the list of log values received from it to event subscribers.
 */
using System;
using System.Collections.Generic;
using SvLogs = ElvaTo.WebServices.HistoricalData.Models.Log;

namespace ElvaTo.Logging.EventArgs
{
	public class LogEventArgs : System.EventArgs
	{
		public List<SvLogs.LogValue> Logs;
		public string Host { get; private set; }

		public LogEventArgs(string host, List<SvLogs.LogValue> logs)
		{
			Host = host;
			Logs = logs;
		}
	}
}
