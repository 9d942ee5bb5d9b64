/*
 * Body posted by SubscribeTrend, serialized under the JSON names shown. The constructor sets the
 * defaults: ElementMaxNumber and AggregateParam1 at 0, Raw aggregation, both bounds excluded, no
 * event notification and a fixed property list. ToString gives the Filter text written to the
 * trace.
 */
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using ElvaTo.Core.Const;

namespace ElvaTo.WebServices.HistoricalData.Models.Trend
{
    public class TrendRequestParameters
    {
        [JsonProperty("variableName")]
        public string VariableName { get; set; }

        [JsonProperty("elementMaxNumber")]
        public int ElementMaxNumber { get; set; }

        [JsonProperty("aggregateFunction")]
        public TrendAggregateFunction AggregateFunction { get; set; }

        [JsonProperty("aggregateParam1")]
        public int AggregateParam1 { get; set; }

        [JsonProperty("properties")]
        public List<int> Properties { get; set; }

        [JsonProperty("includeStartBound")]
        public bool IncludeStartBound { get; set; }

        [JsonProperty("includeEndBound")]
        public bool IncludeEndBound { get; set; }

        [JsonProperty("eventNotification")]
        public bool EventNotification { get; set; }

        public TrendRequestParameters(string variableName)
        {
            VariableName = variableName;
            ElementMaxNumber = 0;
            AggregateFunction = TrendAggregateFunction.Raw;
            AggregateParam1 = 0;
            // Default property codes, sent with the request unless the caller replaces the list.
            Properties = new List<int>{ 51, 1, 0};
            EventNotification = false;
            IncludeStartBound = false;
            IncludeEndBound = false;
        }

		public override string ToString()
		{
            // A null Properties prints as an empty list; with the defaults the text ends in
            // "Properties=51, 1, 0".
            return $"VariableName={VariableName}; ElementMaxNumber={ElementMaxNumber}; Properties={string.Join(", ", (Properties?.Select(x => x.ToString()) ?? Enumerable.Empty<string>()))}";
		}
	}
}
