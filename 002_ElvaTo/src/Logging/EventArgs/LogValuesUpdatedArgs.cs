/*
 * Event payload that pairs a subscription id and server model with the log values it received;
 * Logs starts as an empty list.
 */
using System.Collections.Generic;
using ElvaTo.Models;
using SvLogs = ElvaTo.WebServices.HistoricalData.Models.Log;


namespace ElvaTo.Logging.EventArgs
{
	public class LogValuesUpdatedArgs : System.EventArgs
	{
		public string SubscriptionId;
		public TaldaTec ServerModel;
		public List<SvLogs.LogValue> Logs = new List<SvLogs.LogValue>();
	}
}
