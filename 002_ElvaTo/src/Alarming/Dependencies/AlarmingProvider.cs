/*
 * Manages one account's real-time alarm subscription: it builds request parameters from server
 * configuration, subscribes, updates or unsubscribes through the alarm web client, and polls it so
 * that Alarms holds the currently active alarms, one per variable name. Poll is rate-limited by
 * two stopwatches, so calls that come too early throw IgnoreException instead of reaching the
 * server. _pollwatch enforces the subscription refresh period, and _confwatch covers a fixed 30 s
 * window after the notification configuration is fetched while no subscription exists. Each
 * successful poll stamps alarms with the account id and alias, merges them, raises AlarmsUpdated
 * with a snapshot list when anything changed, and refreshes Status.
 */
using Net.Shared.Helpers;
using Net.Shared.Property;

using ElvaTo.Alarming.Interfaces;
using ElvaTo.Core;
using ElvaTo.Core.AppConfiguration;
using ElvaTo.Models;
using ElvaTo.Resources;
using ElvaTo.VariableDetails.Dependencies;
using ElvaTo.WebServices.RealtimeAlarm;
using ElvaTo.WebServices.RealtimeAlarm.Models;
using ElvaTo.WebServices.RealTimeData;

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using static ElvaTo.Core.ServerManagement.ServerHealthManager;

namespace ElvaTo.Alarming.Dependencies
{
    public class AlarmingProvider : IAlarmingProvider, IAlarmConfigurationLoader, IDisposable
    {
        /// <summary>
        /// Both web clients are built in the constructor from the account's authenticator and
        /// registry service.
        /// </summary>
        private readonly IRealTimeAlarmWebClient _rtaWebClient;
        private readonly IRealTimeDataWebClient _rtdWebClient;
        /// <summary>
        /// Measures time since the last poll ended: Poll restarts it in its finally block, and Add
        /// and Edit stop it so the first poll after a (re)subscription is not throttled.
        /// </summary>
        private Stopwatch _pollwatch = new Stopwatch();
        /// <summary>
        /// Started only by GetNotificationConfiguration; while it reads under 30 s and there is no
        /// subscription id, Poll throws IgnoreException rather than NotSupportedException.
        /// </summary>
        private Stopwatch _confwatch = new Stopwatch();
        private string _subscriptionId;
        /// <summary>
        /// Set by Add and Edit from seconds, e.g. RefreshPeriod 10 gives 10000; it stays 0
        /// otherwise, so a provider created with an existing id never throttles.
        /// </summary>
        private int _subscriptionRefreshPeriodInMS;
        private const int MinConfigurationRefreshPeriodInMS = 30 * 1000;
        protected volatile bool _disposed;
        /// <summary>
        /// Exists only during a Poll: created at its start, then disposed and set to null in its
        /// finally block; Dispose cancels it.
        /// </summary>
        protected volatile CancellationTokenSource _cancellationToken;
        protected TaldaTec _account;
        private RequestScheduler Scheduler = new RequestScheduler();
        public ValueProperty<string> Status { get; set; }
        public ValueProperty<string> Error { get; set; }
        public ObservableCollection<Alarm> Alarms { get; set; }
        public event EventHandler<List<Alarm>> AlarmsUpdated;
        /// <summary>
        /// True only while a poll is in flight and cancellation has been requested.
        /// </summary>
        public bool IsCancelled => _cancellationToken != null && _cancellationToken.IsCancellationRequested;
        /// <summary>
        /// A non-empty subscriptionId lets Poll resume an existing subscription without calling Add
        /// first.
        /// </summary>
        public AlarmingProvider(TaldaTec account, string subscriptionId)
        {
            _account = account;
            _subscriptionId = subscriptionId;
            Alarms = new ObservableCollection<Alarm>();
            _rtaWebClient = new RealTimeAlarmWebClient(account.Authenticator, account.RegistryService);
            _rtdWebClient = new RealTimeDataWebClient(account.Authenticator, account.RegistryService);
            Error = new ValueProperty<string>("");
            Status = new ValueProperty<string>(AppResources.LabelSubscribingToAlarms);
        }
        public Task<bool> IsSupported() => _rtaWebClient.IsSupported(_account?.LifeToken ?? CancellationToken.None);
        /// <summary>
        /// Appends rather than replaces: keeps only the alarm variable's general property names
        /// that parse, ignoring case, as AlarmProperty; adds nothing when properties or General is
        /// null.
        /// </summary>
        public async Task InitDisplayedProperties(AlarmRequestParameters parameters)
        {
            using (var loader = new VariableConfigurationLoader(_rtdWebClient))
            {
                var properties = await loader.GetProperties(Core.Const.VariableTypes.Alarm, _account?.LifeToken ?? CancellationToken.None);

                var prop = properties?.General?
                    .Select(x => x.Property.ToString())
                    .Where(x => Enum.TryParse(x, true, out AlarmProperty ap))
                    .ToList();

                if (prop != null)
                    parameters.Properties.AddRange(prop);
            }
        }
        /// <summary>
        /// Stores the new id and refresh period, and stops _pollwatch so the next Poll runs
        /// immediately.
        /// </summary>
        public virtual async Task<string> Add(AlarmRequestParameters parameters)
        {
            Messager.LogDebug("[ALARMING]", $"Subscribing...");
            var subscriptionId = await _rtaWebClient.Subscribe(parameters, _account?.LifeToken ?? CancellationToken.None);
            Messager.LogDebug("[ALARMING]", $"Subscribed, Subsciptionid: {subscriptionId}.");
            _subscriptionRefreshPeriodInMS = parameters.RefreshPeriod * 1000;
            _subscriptionId = subscriptionId;
            _pollwatch.Stop();
            return subscriptionId;
        }
        /// <summary>
        /// The returned id replaces the old one even when empty, after which Poll reports "Not
        /// subscribed".
        /// </summary>
        public virtual async Task<bool> Edit(AlarmRequestParameters parameters)
        {
            var result = await _rtaWebClient.UpdateSubscription(_subscriptionId, parameters, _account?.LifeToken ?? CancellationToken.None);
            _subscriptionRefreshPeriodInMS = parameters.RefreshPeriod * 1000;
            _subscriptionId = result;
            _pollwatch.Stop();
            return !String.IsNullOrEmpty(result);
        }
        /// <summary>
        /// _subscriptionId is left unchanged after unsubscribing.
        /// </summary>
        public virtual async Task<bool> Remove()
        {
            return await _rtaWebClient?.Unsubscribe(_subscriptionId, _account?.LifeToken ?? CancellationToken.None);
        }

        /// <summary>
        /// Raises AlarmsUpdated only if there was something to remove, with an empty list.
        /// </summary>
        public void Clear()
        {
            var notifyRequired = Alarms.Count > 0;
            Alarms.Clear();
            if (notifyRequired)
                AlarmsUpdated?.Invoke(this, Alarms.ToList());
        }

        /// <summary>
        /// Returns null when the response or its Values is null; otherwise every alarm is tagged
        /// with this account's Id and Alias.
        /// </summary>
        public async Task<List<Alarm>> PollSubscription(string subscriptionId, CancellationToken cToken)
        {
            var polling = await _rtaWebClient.PollAlarms(subscriptionId, cToken);

            if (polling?.Values != null)
            {
                foreach (var a in polling.Values)
                {
                    a.SourceId = _account.Id;
                    a.Alias = _account.Alias;
                }
            }
            return polling?.Values?.ToList();
        }

        /// <summary>
        /// Inactive, missing or disposed accounts return silently; the remaining checks throw, so
        /// callers must distinguish IgnoreException (not yet due) from real failures.
        /// </summary>
        public async Task Poll()
        {
            if (_account == null || !_account.IsActive || _disposed)
                return;
            if (String.IsNullOrEmpty(_subscriptionId))
            {
                if (_confwatch.IsRunning && _confwatch.ElapsedMilliseconds < MinConfigurationRefreshPeriodInMS)
                    throw new Net.Shared.Exceptions.IgnoreException();
                throw new NotSupportedException("Not subscribed");
            }

            // Example: with a period of 10000 ms and 4000 ms elapsed, the poll is skipped; a
            // stopped watch, as after Add or Edit, never skips.
            if (_pollwatch.IsRunning && _pollwatch.ElapsedMilliseconds < _subscriptionRefreshPeriodInMS)
                throw new Net.Shared.Exceptions.IgnoreException();
            try
            {
                _cancellationToken = new CancellationTokenSource();
                var alarms = await PollSubscription(_subscriptionId, _cancellationToken.Token);
                if (alarms != null)
                {
                    // FilterAlarms runs lazily inside HandleNewAlarms' loop.
                    await HandleNewAlarms(alarms.Where(x => FilterAlarms(x)));
                }

                UpdateStatus();
            }
            catch (Exception e)
            {
                Messager.LogDebug("[ALARMING]", $"Got Exception, Message: {e}.");
                // Status shows the error text, and the exception is rethrown to the caller.
                Status.Value = e.Message;
                throw;
            }
            finally
            {
                _cancellationToken?.Dispose();
                _cancellationToken = null;

                // Restarted after failures too, so a retry also waits a full refresh period.
                _pollwatch.Restart();
            }
        }

        /// <summary>
        /// Override hook; the default keeps every polled alarm.
        /// </summary>
        protected virtual bool FilterAlarms(Alarm alarm)
        {
            return true;
        }
        /// <summary>
        /// Example: Alarms holds A(var1); a new A'(var1) with RemovedFromList false replaces it,
        /// while one with RemovedFromList true only removes it. Either way one event fires after
        /// the whole batch.
        /// </summary>
        protected virtual Task HandleNewAlarms(IEnumerable<Alarm> values)
        {
            var notifyRequired = false;
            foreach (var alarm in values)
            {
                //first remove an active event which is affected by the new alarm
                var activeAlarm = Alarms.FirstOrDefault(x => x.VariableName.Equals(alarm.VariableName));
                if (activeAlarm != null)
                {
                    Alarms.Remove(activeAlarm);
                    notifyRequired = true;
                }
                //now check if the new event is active
                if (!alarm.RemovedFromList)
                {
                    Alarms.Add(alarm);
                    notifyRequired = true;
                }
            }
            if (notifyRequired)
                AlarmsUpdated?.Invoke(this, Alarms.ToList());
            return Task.FromResult(true);
        }
        /// <summary>
        /// Does nothing for an inactive or disposed account; otherwise the function is handed to
        /// the scheduler under the Alarming feature for this account.
        /// </summary>
        public void Schedule(Func<Task> function)
        {
            if (_account == null || !_account.IsActive || _disposed)
                return;
            Scheduler
                .RequestLoading(Core.ServerManagement.ServerHealthManager.Features.Alarming, _account, (x) => { return function?.Invoke(); })
                .SafeRun();
        }
        /// <summary>
        /// Picks the zero-alarm or count label through GetNumResource using Alarms.Count.
        /// </summary>
        internal virtual void UpdateStatus()
        {
            Status.Value = Net.Shared.Helpers.Resources.GetNumResource(
                        Alarms.Count,
                        AppResources.LabelZeroActiveAlarms,
                        AppResources.LabelSomeActiveAlarm);
        }
        /// <summary>
        /// Copies the configuration into request parameters with integer casts, then loads the
        /// event codes.
        /// </summary>
        public AlarmRequestParameters Convert(AlarmListConfiguration configuration)
        {
            return new AlarmRequestParameters
            {
                RefreshPeriod = (int)configuration.RefreshPeriod,
                MinLevel = (int)configuration.MinLevel,
                MaxLevel = (int)configuration.MaxLevel,
                ElementMaxNumber = (int)configuration.MaxElement,
                NotificationsEnabled = configuration.Enable,
                AllowFiltering = configuration.AllowFiltering,
            }.InitEventCodes(configuration.AlarmEvents.EventCodes);
        }
        /// <summary>
        /// Returns null without touching the account when the server has no default configuration;
        /// otherwise stores the result as the account's AlarmFilter.
        /// </summary>
        public async Task<AlarmRequestParameters> GetDefaultFilter()
        {
            var config = await _rtaWebClient.GetDefaultAlarmListConfiguration(_account?.LifeToken ?? CancellationToken.None);
            if (config == null)
                return null;
            var alarmFilter = new AlarmRequestParameters
            {
                RefreshPeriod = 0,//no need to set async subscription when we want to get the config
                MinLevel = (int)config.MinLevel,
                MaxLevel = (int)config.MaxLevel,
                AllowFiltering = config.AllowFiltering,
                LockedEventCodes = config.AlarmEvents.EventCodes.Select(x => x.ToString()).ToList(),
            }.InitEventCodes(config.AlarmEvents.EventCodes);

            await InitDisplayedProperties(alarmFilter);
            _account.AlarmFilter = alarmFilter;
            return alarmFilter;
        }
        /// <summary>
        /// Returns null and leaves _confwatch unchanged when no configuration is returned;
        /// otherwise stores and returns the account's AlarmNotificationFilter.
        /// </summary>
        public async Task<AlarmRequestParameters> GetNotificationConfiguration()
        {
            var config = await _rtaWebClient.GetNotificationAlarmListConfiguration(_account?.LifeToken ?? CancellationToken.None);
            if (config == null)
                return null;
            _confwatch.Restart();

            // The background interval is never below the foreground one, e.g. foreground 60 and
            // RefreshPeriod 30 give 60.
            Config.AlarmsBackgroundPollingInterval = Math.Max(Config.AlarmsForegroundPollingInterval, (int)config.RefreshPeriod);
            var jsonData = "";
            if (!String.IsNullOrEmpty(Config.FirebaseToken))
            {
                // The push token is sent as Base64 of its UTF-8 bytes; it stays empty when no
                // token is configured.
                jsonData = System.Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(Config.FirebaseToken));
            }
            _account.AlarmNotificationFilter = new AlarmRequestParameters
            {
                RefreshPeriod = (int)config.RefreshPeriod,
                MinLevel = (int)config.MinLevel,
                MaxLevel = (int)config.MaxLevel,
                AllowFiltering = config.AllowFiltering,
                NotificationsEnabled = config.Enable,
                LockedEventCodes = config.AlarmEvents.EventCodes.Select(x => x.ToString()).ToList(),
                //if push is available
                PushEnabled = config.PushConfiguration?.UsePush ?? false,
                Token = config.PushConfiguration?.UsePush ?? false ? jsonData : String.Empty,
                ServerId = config.PushConfiguration?.UsePush ?? false ? _account.Id : "",
                DeviceId = config.PushConfiguration?.UsePush ?? false ? _account.Id : "",
                Sound = config.PushConfiguration?.UsePush ?? false ? Config.AlarmNotificationsSound : "",
            }.InitEventCodes(config.AlarmEvents.EventCodes);
            return _account.AlarmNotificationFilter;
        }
        /// <summary>
        /// Setting _disposed first makes later Poll and Schedule calls return early.
        /// </summary>
        public virtual void Dispose()
        {
            _disposed = true;
            // Cancel can throw if Poll's finally has already disposed the source; the exception is
            // logged instead.
            try
            {
                _cancellationToken?.Cancel();
            }
            catch (Exception e)
            {
                Messager.LogError("[ALARMING]", e, "This must not happen...");
            }
        }
    }
}
