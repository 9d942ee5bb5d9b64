/*
 * Keeps a polled alarm list for one account on top of AlarmingProvider, narrowed by an
 * AlarmRequestParameters filter. InitializeAsync falls back to a default filter when none was
 * given, subscribes with it through Add, polls once, and then starts a repeating device timer that
 * schedules Poll at the configured foreground interval. Edit also stores the filter on the
 * account, and RefreshAsync clears the list and re-edits before polling. Dispose stops the timer
 * and removes the subscription without awaiting it.
 */
using System;
using System.Threading.Tasks;
using Net.Shared.Helpers;
using Net.Shared.Property;
using ElvaTo.Alarming.Dependencies;
using ElvaTo.Alarming.List.Interfaces;
using ElvaTo.Core;
using ElvaTo.Models;
using ElvaTo.WebServices.RealtimeAlarm.Models;
using Xamarin.Forms;

namespace ElvaTo.Alarming.List.Dependencies
{
    public class AlarmListProvider : AlarmingProvider, IAlarmListProvider
    {
        public TaldaTec Account => _account;

        public AlarmRequestParameters Filter { get; private set; }

        public IAlarmCommander AlarmCommander { get; }

        public ValueProperty<bool> IsLoading { get; set; }

        public AlarmListProvider(TaldaTec account, AlarmRequestParameters parameters)
            : base(account, null)
        {
            this.IsLoading = new ValueProperty<bool>(false);
            this.AlarmCommander = new AlarmCommander(account);
            this.Filter = parameters;
        }

        /// <summary>
        /// When Branch is set, alarms must also pass a prefix test on VariableName. For example,
        /// Branch "A.B" keeps "A.B.Temp" but drops "A.C.Temp".
        /// </summary>
        protected override bool FilterAlarms(Alarm alarm)
        {
            if (string.IsNullOrWhiteSpace(this.Filter.Branch))
            {
                return base.FilterAlarms(alarm);
            }

            return base.FilterAlarms(alarm) && alarm.VariableName.StartsWith(this.Filter.Branch);
        }

        public async Task<bool> InitializeAsync()
        {
            try
            {
                // IsLoading stays true for the whole setup and is reset in finally, even when
                // setup fails.
                IsLoading.Value = true;

                if (this.Filter == null)
                {
                    this.Filter = await GetDefaultFilter();
                }

                await Add(this.Filter);

                InvokePoll();

                StartTimer();

                return true;
            }
            catch (System.Exception ex)
            {
                // Failures are reported through the inherited Error property and a false result
                // instead of being rethrown.
                Error.Value = ex.Message;
                return false;
            }
            finally
            {
                IsLoading.Value = false;
            }
        }

        public override Task<bool> Edit(AlarmRequestParameters parameters)
        {
            this.Filter = parameters;
            // Storing the filter on the account lets other users of the same account object read
            // the current filter.
            Account.AlarmFilter = this.Filter;

            return base.Edit(this.Filter);
        }

        /// <summary>
        /// Full reload: the list is cleared and the subscription renewed with the current filter,
        /// so the next poll returns every active alarm.
        /// </summary>
        public async Task<bool> RefreshAsync()
        {
            Clear();
            var result = await Edit(this.Filter);
            InvokePoll();
            return result;
        }

        public void InvokePoll()
        {
            // After disposal no poll is queued, so a late caller cannot restart traffic.
            if (_disposed)
            {
                return;
            }

            Schedule(Poll);
        }

        private readonly object _timerLockObject = new object();
        private volatile bool _timerWorking = false;

        private void StartTimer()
        {
            // The unlocked check is a fast exit; the repeat inside the lock ensures only one
            // caller sets _timerWorking and starts a timer.
            if (_timerWorking || _disposed)
            {
                return;
            }

            lock (_timerLockObject)
            {
                if (_timerWorking || _disposed)
                {
                    return;
                }

                _timerWorking = true;
            }

            Device.StartTimer(TimeSpan.FromSeconds(AppConfiguration.Config.AlarmsForegroundPollingInterval), () => {
                Schedule(Poll);
                // Returning false ends Device.StartTimer's repetition, so the timer stops on the
                // first tick after StopTimer or cancellation.
                return _timerWorking && !IsCancelled;
            });
        }

        private void StopTimer()
        {
            _timerWorking = false;
        }

        public override void Dispose()
        {
            StopTimer();
            // Dispose is synchronous, so Remove's task is handed to SilentRun rather than awaited.
            Remove().SilentRun();
            base.Dispose();
        }
    }
}
