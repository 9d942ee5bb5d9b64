/*
 * Defines the top-level alarm configuration response; the realtime alarm client returns either of
 * its two lists separately.
 */
using Newtonsoft.Json;

namespace ElvaTo.WebServices.RealtimeAlarm.Models
{
    public class AlarmConfigurationResult
    {
        [JsonProperty("alarmNotification")]
        public AlarmListConfiguration AlarmNotification { get; set; }
        [JsonProperty("defaultAlarmList")]
        public AlarmListConfiguration DefaultAlarmList { get; set; }
    }
}
