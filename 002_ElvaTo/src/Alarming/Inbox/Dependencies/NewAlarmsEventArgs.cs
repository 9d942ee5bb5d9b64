/*
 * Carries a server id together with a list of alarms that were newly stored for that server.
 */
using System.Collections.Generic;
using System.Linq;
using ElvaTo.WebServices.RealtimeAlarm.Models;

namespace ElvaTo.Alarming.Inbox.Dependencies
{
    /// <summary>
    /// Alarms newly stored for one server.
    /// </summary>
    public class NewAlarmsEventArgs : System.EventArgs
    {
        public NewAlarmsEventArgs(string serverId, IEnumerable<Alarm> alarms)
        {
            ServerId = serverId;
            // ToList copies the sequence into a new list, so later changes to the source do not
            // show here. A null sequence throws.
            Alarms = alarms.ToList();
        }

        public string ServerId { get; }
        public List<Alarm> Alarms { get; }
    }
}
