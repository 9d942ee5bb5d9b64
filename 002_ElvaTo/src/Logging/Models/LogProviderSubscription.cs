/*
 * Describes one log subscription for an account: the log list filter, the time window, whether it
 * keeps running, and the latest entry time.
 */
using System;
using Net.Shared.Annotations;
using ElvaTo.Models;
using SvLogs = ElvaTo.WebServices.HistoricalData.Models.Log;

namespace ElvaTo.Logging.Models
{
	public class LogProviderSubscription : SubscriptionBase
	{
		public LogProviderSubscription([NotNull] TaldaTec account)
			: base(account) { }
		public SvLogs.LogRequestParameters Filter { get; set; }
		public DateTime Begin { get; set; }
		public DateTime End { get; set; }
		public bool Running { get; set; }

		public DateTime? LatestLogEntry { get; set; }
	}
}
