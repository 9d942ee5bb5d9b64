/*
 * Contract for an alarming back end on top of the configuration loader: it checks support, adds a
 * subscription and gets a string back, edits or removes it, polls, clears, schedules async work,
 * and polls one subscription id for alarms.
 */
using ElvaTo.Models;
using ElvaTo.WebServices.RealtimeAlarm.Models;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace ElvaTo.Alarming.Interfaces
{
    public interface IAlarmingProvider : IAlarmConfigurationLoader
    {
        Task<bool> IsSupported();
        Task<string> Add(AlarmRequestParameters parameters);
        Task<bool> Edit(AlarmRequestParameters parameters);
        Task<bool> Remove();

        /// <summary>
        /// Marked Obsolete, so each use draws a build warning; it maps a list configuration to
        /// request parameters.
        /// </summary>
        [Obsolete]
        AlarmRequestParameters Convert(AlarmListConfiguration configuration);

        Task Poll();
        void Clear();

        void Schedule(Func<Task> function);
        Task<List<Alarm>> PollSubscription(string subscriptionId, System.Threading.CancellationToken cToken);
    }
}
