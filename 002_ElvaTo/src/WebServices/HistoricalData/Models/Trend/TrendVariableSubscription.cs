/*
 * Account-bound subscription that carries trend request parameters; the constructor taking a
 * variable creates defaults, while the other leaves them null.
 */
using ElvaTo.Models;

namespace ElvaTo.WebServices.HistoricalData.Models.Trend
{
	public class TrendVariableSubscription : SubscriptionBase
	{
		public TrendRequestParameters TrendRequestParameters { get; set; }

		public TrendVariableSubscription(TaldaTec account, string variable) : base(account)
		{
			TrendRequestParameters = new TrendRequestParameters(variable);
		}

		public TrendVariableSubscription(TaldaTec account) : base(account)
		{
		}
	}
}
