/*
 * Reply of a trend poll: a result code, the trend points under "values", and the maxNumberExceeded
 * flag reported by the service.
 */
using Newtonsoft.Json;
using ElvaTo.WebClient.Models;
using System.Collections.Generic;

namespace ElvaTo.WebServices.HistoricalData.Models.Trend
{
	public class TrendPollSubscriptionResult
	{
		[JsonProperty("queryTrendRequestResult")]
		public Result QueryTrendRequestResult { get; set; }

		[JsonProperty("values")]
		public List<TrendValue> ReplyData { get; set; }

		[JsonProperty("maxNumberExceeded")]
		public bool MaxNumberExceeded { get; set; }
	}
}
