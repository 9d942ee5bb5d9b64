/*
 * Wraps the "loglist" array returned by the log configuration request.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace ElvaTo.WebServices.HistoricalData.Models.Log
{
    public class LogListConfigurationResult
	{
		[JsonProperty("loglist")]
        public List<LogListConfiguration> LogLists;
	}
}
