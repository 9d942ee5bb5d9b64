/*
 * Builds request URLs for a RealTimeData v2 service by appending fixed paths and query strings to
 * the given endpoint. Nothing is encoded or validated, so an endpoint ending in "/" gives a double
 * slash. Branch, subscription id and variable name are inserted verbatim.
 */
namespace ElvaTo.WebServices.RealTimeData
{
    public class RealTimeDataRegistry
    {
        public string PingRealtimeData(string endPoint)
        {
            return endPoint + "/RealTimeData/v2/Status";
        }

        public string VariableWrite(string endPoint)
        {
            return endPoint + "/RealTimeData/v2/Values";
        }

        /// <summary>
        /// The parameters string is appended raw after "?", so the caller must supply an already
        /// formed query.
        /// </summary>
        public string VariableRead(string parameters, string endPoint)
        {
            return endPoint + "/RealTimeData/v2/Values?" + parameters;
        }

        /// <summary>
        /// Yields exactly the same URL as UnSubscribeVariables, so only the request the caller
        /// sends with it tells the two apart.
        /// </summary>
        public string PollVariablesSubscription(string subscriptionId, string endPoint)
        {
            return endPoint + "/RealTimeData/v2/Subscriptions/" + subscriptionId;
        }

        public string SubscribeVariables(string endPoint)
        {
            return endPoint + "/RealTimeData/v2/Subscriptions";
        }

        public string UnSubscribeVariables(string subscriptionId, string endPoint)
        {
            return endPoint + "/RealTimeData/v2/Subscriptions/" + subscriptionId;
        }

        /// <summary>
        /// Filters on type 5 only. The variable name is passed as continuationPoint, and an empty
        /// name leaves that parameter empty.
        /// </summary>
        public string BrowseBranches(string branch, string endPoint, string variableName)
        {
           return endPoint + "/RealTimeData/v2/Variables/" + branch + "?type[]=5&continuationPoint=" + variableName;
        }

        /// <summary>
        /// Requests types 1 through 5, which is BrowseBranches' type 5 plus types 1 to 4.
        /// </summary>
        public string BrowseVariables(string branch, string endPoint, string variableName)
        {
           return endPoint + "/RealTimeData/v2/Variables/" + branch + "?type[]=1&type[]=2&type[]=3&type[]=4&type[]=5&continuationPoint=" + variableName;
        }

        /// <summary>
        /// The same as BrowseVariables without type 5, so the branch filter's type is excluded.
        /// </summary>
        public string BrowseVariablesNoBranch(string branch, string endPoint, string variableName)
        {
           return endPoint + "/RealTimeData/v2/Variables/" + branch + "?type[]=1&type[]=2&type[]=3&type[]=4&continuationPoint=" + variableName;
        }

        public string VariablesConfiguration(string endPoint)
        {
            return endPoint + "/RealTimeData/v2/Configuration/Variables";
        }

        public string WatchlistConfiguration(string endPoint)
        {
            return endPoint + "/RealTimeData/v2/Configuration/WatchList";
        }
    }
}
