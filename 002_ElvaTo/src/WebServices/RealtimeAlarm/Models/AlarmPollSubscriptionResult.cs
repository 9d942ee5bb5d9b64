/*
 * JSON shape of an alarm poll reply: the returned alarm array plus the server's maxNumberExceeded
 * flag.
 */
using Newtonsoft.Json;

namespace ElvaTo.WebServices.RealtimeAlarm.Models
{
    public class AlarmPollSubscriptionResult
    {
        [JsonProperty("values")]
        public Alarm[] Values { get; set; }

        [JsonProperty("maxNumberExceeded")]
        public bool MaxNumberExceeded { get; set; }
    }
}
