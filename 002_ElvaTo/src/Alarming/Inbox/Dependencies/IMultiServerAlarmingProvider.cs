/*
 * Contract for an alarm source spread over several servers: it lists the servers, syncs, reports
 * per server id whether push is on, and raises AlarmsReceived.
 */
using ElvaTo.Alarming.Inbox.View;
using ElvaTo.Models;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace ElvaTo.Alarming.Inbox.Dependencies
{
    public interface IMultiServerAlarmingProvider
    {
        IEnumerable<TaldaTec> Servers { get; }

        bool Sync();

        Task UpdateServersList();

        bool IsPushEnabled(string serverId);

        Task UnsubscribeAll();

        event EventHandler<NewAlarmsEventArgs> AlarmsReceived;
    }
}
