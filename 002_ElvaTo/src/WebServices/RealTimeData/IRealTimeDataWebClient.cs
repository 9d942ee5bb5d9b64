/*
 * Declares a pingable real-time data client that reads, writes, browses and subscribes to
 * variables. Both read methods take a list of strings and return a dictionary of VariableValue
 * keyed by string.
 */
using ElvaTo.WebServices.RealTimeData.Models;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace ElvaTo.WebServices.RealTimeData
{
    public interface IRealTimeDataWebClient : IPingableService
    {
        Task<bool> IsSupported(CancellationToken token);

        Task<Dictionary<string, VariableValue>> ReadVariables(
            List<string> variables,
            CancellationToken token);

        /// <summary>
        /// This method has exactly the same signature as ReadVariables above.
        /// </summary>
        Task<Dictionary<string, VariableValue>> ReadVariableValues(
            List<string> variables,
            CancellationToken token);

        /// <summary>
        /// Variables and values are passed as two separate arrays, and the signature does not tie
        /// their lengths together.
        /// </summary>
        Task WriteVariables(
            string[] variables,
            object[] values,
            CancellationToken token);

        Task<BrowsingResult> BrowseVariables(string branch, string[] parameters, CancellationToken token);

        /// <summary>
        /// Subscribe returns a RealTimeSubscriptionResult, not a bare string, while UnSubscribe and
        /// PollVariables take a subscriptionId string.
        /// </summary>
        Task<RealTimeSubscriptionResult> Subscribe(VariableRequestParameters filter, CancellationToken token);

        Task<bool> UnSubscribe(string subscriptionId, CancellationToken token);

        /// <summary>
        /// Each poll returns a list of RealTimePollingResult.
        /// </summary>
        Task<List<RealTimePollingResult>> PollVariables(string subscriptionId, CancellationToken token);

        Task<VariablesConfiguration> GetVariableConfiguration(CancellationToken token);
    }
}
