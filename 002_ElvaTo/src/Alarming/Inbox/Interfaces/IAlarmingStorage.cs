/*
 * Contract for local alarm storage: it initializes with a cancellation token, then reads, saves,
 * deletes by host with optional progress, marks one alarm read by id and counts unread ones.
 * Events report alarms added, handled or read.
 */
using ElvaTo.WebServices.RealtimeAlarm.Models;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace ElvaTo.Alarming.Inbox.Interfaces
{
    public interface IAlarmingStorage
    {
        Task<bool> InitializeAsync(CancellationToken token);
        Task<IList<Alarm>> Get();
        Task<int> Save(params Alarm[] alarms);
        Task<int> Save(IEnumerable<Alarm> alarms);
        Task DeleteAlarms(string host, IProgress<double> progress = null);

        event EventHandler AlarmRead;
        event EventHandler<List<Alarm>> AlarmsAdded;
        event EventHandler<List<Alarm>> AlarmsHandled;

        Task<bool> MarkAsRead(string id);
        Task<int> UnreadAlarms();
    }
}
