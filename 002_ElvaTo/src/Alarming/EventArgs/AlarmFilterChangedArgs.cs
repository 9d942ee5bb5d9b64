/*
 * Event data that carries the alarm request parameters after a filter change.
 */
using ElvaTo.WebServices.RealtimeAlarm.Models;

namespace ElvaTo.Alarming.EventArgs
{
    public class AlarmFilterChangedArgs : System.EventArgs
    {
        public AlarmRequestParameters Parameters { get; set; }
    }
}
