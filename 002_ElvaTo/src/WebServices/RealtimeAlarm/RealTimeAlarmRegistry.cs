/*
 * Builds the URLs of the RealTimeAlarm v2 web API by appending fixed paths to a caller-supplied
 * endpoint base; nothing is sent from here. Status, subscribe, action and configuration paths are
 * constant. Unsubscribe, update and get-alarms place a URL-encoded subscription id either in the
 * path or, once the encoded id reaches 70 characters, in an id query parameter. The endpoint is
 * concatenated as given, so a trailing slash on it produces a double slash.
 */
using System.Net;

namespace ElvaTo.WebServices.RealtimeAlarm {
    public class RealTimeAlarmRegistry {
        public string PingRealTimeAlarm(string endPoint) {
            return endPoint + "/RealTimeAlarm/v2/Status";
        }

        public string AlarmSubscribe(string endPoint) {
            return endPoint + "/RealTimeAlarm/v2/Subscriptions";
        }

        public string AlarmUnSubscribe(string subscriptionId, string endPoint) {
            // UrlEncode escapes characters such as / and +, so the id stays one path segment or
            // query value. A null id encodes to null, and the Length check then throws.
            string encodedSubscriptionId = WebUtility.UrlEncode(subscriptionId);

            // For example, a 12-character encoded id gives endPoint +
            // "/RealTimeAlarm/v2/Subscriptions/" + id, while an id of 70 or more characters gives
            // endPoint + "/RealTimeAlarm/v2/Subscriptions/?id=" + id.
            return (encodedSubscriptionId.Length >= 70) ? (endPoint + "/RealTimeAlarm/v2/Subscriptions/?id=" + encodedSubscriptionId)
                : (endPoint + "/RealTimeAlarm/v2/Subscriptions/" + encodedSubscriptionId);
        }

        public string AlarmUpdateSubscription(string subscriptionId, string endPoint)
        {
            string encodedSubscriptionId = WebUtility.UrlEncode(subscriptionId);

            return (encodedSubscriptionId.Length >= 70) ? (endPoint + "/RealTimeAlarm/v2/Subscriptions/?id=" + encodedSubscriptionId)
                : (endPoint + "/RealTimeAlarm/v2/Subscriptions/" + encodedSubscriptionId);
        }

        /// <summary>
        /// Uses the same id placement rule as AlarmUnSubscribe and AlarmUpdateSubscription, so all
        /// three return an identical URL for the same id and endpoint.
        /// </summary>
        public string AlarmsGet(string subscriptionId, string endPoint) {
            string encodedSubscriptionId = WebUtility.UrlEncode(subscriptionId);

            return (encodedSubscriptionId.Length >= 70) ? (endPoint + "/RealTimeAlarm/v2/Subscriptions/?id=" + encodedSubscriptionId)
                : (endPoint + "/RealTimeAlarm/v2/Subscriptions/" + encodedSubscriptionId);
        }

        public string AlarmAck(string endPoint) {
            return endPoint + "/RealTimeAlarm/v2/Actions/Ack";
        }

        public string AlarmMask(string endPoint) {
            return endPoint + "/RealTimeAlarm/v2/Actions/Mask";
        }

        public string AlarmUnmask(string endPoint) {
            return endPoint + "/RealTimeAlarm/v2/Actions/Unmask";
        }

        public string SetTakenIntoAccount(string endPoint) {
            return endPoint + "/RealTimeAlarm/v2/Actions/SetTakenIntoAccount";
        }

        public string ResetTakenIntoAccount(string endPoint) {
            return endPoint + "/RealTimeAlarm/v2/Actions/ResetTakenIntoAccount";
        }

        public string AlarmConfiguration(string endPoint) {
            return endPoint + "/RealTimeAlarm/v2/Configuration/Alarms";
        }
    }
}
