/*
 * Subscription request on top of SubscriptionBase that carries variable names inside a
 * VariableRequestParameters.
 */
using Newtonsoft.Json;
using ElvaTo.Models;
using System.Collections.Generic;

namespace ElvaTo.WebServices.RealTimeData.Models {
    public class VariableSubscription : SubscriptionBase {
        public VariableSubscription(TaldaTec account, List<string> variables) :
            base(account) {
            VariableRequestParameters = new VariableRequestParameters(variables);
        }

        /// <summary>
        /// Leaves VariableRequestParameters null until a caller assigns it.
        /// </summary>
        public VariableSubscription(TaldaTec account) : base(account) { }

        [JsonProperty("variableRequestParameters")]
        public VariableRequestParameters VariableRequestParameters { get; set; }
    }
}
