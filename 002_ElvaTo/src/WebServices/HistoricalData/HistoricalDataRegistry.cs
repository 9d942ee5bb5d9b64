/*
 * Builds request URLs for a historical-data web service by appending fixed relative paths to a
 * caller-supplied base endpoint; it sends nothing and keeps no state. Log and trend reads add a
 * subscription id and a start/end range, both formatted by FormatDateToString.
 */
using System;

namespace ElvaTo.WebServices.HistoricalData
{
    public class HistoricalDataRegistry
    {
        public string PingHistoricalData(string endPoint) => endPoint + "/HistoricalData/v2/Status";

        public string LogSubscribe(string endPoint) => endPoint + "/HistoricalData/v2/Logs";

        public string LogUnSubscribe(string subscriptionId, string endPoint) => endPoint + "/HistoricalData/v2/Logs/" + subscriptionId;

        /// <summary>
        /// The log range query adds a "/between/" path segment before the query string, while the
        /// trend query below goes straight to "/?start=".
        /// </summary>
        public string LogGet(string subscriptionId, DateTime begin, DateTime end, string endPoint) => endPoint + "/HistoricalData/v2/Logs/" + subscriptionId + "/between/?start=" + FormatDateToString(begin) + "&end=" + FormatDateToString(end);

        public string TrendSubscribe(string endPoint) => endPoint + "/HistoricalData/v2/Trends";

        public string TrendUnSubscribe(string subscriptionId, string endPoint) => endPoint + "/HistoricalData/v2/Trends/" + subscriptionId;

        public string TrendGet(string subscriptionId, DateTime begin, DateTime end, string endPoint) => endPoint + "/HistoricalData/v2/Trends/" + subscriptionId + "/?start=" + FormatDateToString(begin) + "&end=" + FormatDateToString(end);

        public string LogConfiguration(string endPoint) => endPoint + "/HistoricalData/v2/Configuration/LogLists";

        /// <summary>
        /// Prints year-month-dayThour:minute:second with two-digit fields except the year, and
        /// without offset, fractional seconds or any use of Kind; a value with Month 3, Day 9, Hour
        /// 7, Minute 5 and Second 3 yields "-03-09T07:05:03" after the year.
        /// </summary>
        private static string FormatDateToString(DateTime time)
        {
            return $"{time.Year}-{time.Month:D2}-{time.Day:D2}T{time.Hour:D2}:{time.Minute:D2}:{time.Second:D2}";
        }
    }
}
