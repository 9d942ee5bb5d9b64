/*
 * Keeps one variable's live data current for a details view. The constructor builds a real-time
 * data web client and calls Initialize, which subscribes to the variable, reads it once and starts
 * a periodic timer. Each timer tick calls ReadVariables, which queues a read on the request
 * scheduler; the response then flows through OnValuesReceived into the ValueUpdated and
 * PropertiesUpdated events. GetProperties must run before any property values can be published,
 * because it fills the collection that CheckProperties updates. Bookmark state is read and toggled
 * through the bookmark storage, and Dispose or a disabled state halts polling.
 */
using Newtonsoft.Json.Linq;

using Net.Shared.Helpers;
using ElvaTo.Core;
using ElvaTo.Core.Const;
using ElvaTo.Core.ServerManagement;
using ElvaTo.Exceptions;
using ElvaTo.Interfaces;
using ElvaTo.Interfaces.Variables;
using ElvaTo.Models;
using ElvaTo.Resources;
using ElvaTo.WebClient.Const;
using ElvaTo.WebClient.Models;
using ElvaTo.WebServices.RealTimeData;
using ElvaTo.WebServices.RealTimeData.Models;
using ElvaTo.WebServices.RealtimeAlarm.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace ElvaTo.VariableDetails.Dependencies
{
    public class VariableDetailsProvider : IVariableDetailsProvider, IDisposable
    {
        private readonly IRealTimeDataWebClient _rtdWebClient;
        private readonly IBookmarkStorage _bookmarkStorage;
        private VariableSubscription _subscription;
        private volatile bool _disposed;
        /// <summary>
        /// True while a timer should keep polling. The timer callback reads it to decide whether to
        /// keep running.
        /// </summary>
        private volatile bool _timerWorking;
        /// <summary>
        /// Raised each time a timer starts. Each timer captures its own number, so a timer left
        /// over from before a restart sees a mismatch and ends.
        /// </summary>
        private volatile int _timerGeneration;

        public TaldaTec Account { get; }

        public event Action<VariablePropertiesUpdatedArgs> PropertiesUpdated;
        public event Action<VariableValueChangedArgs> ValueUpdated;
        public event Action<bool> BookmarkStatusChanged;
        public event Action<string> ProviderErrorOccured;

        public VariableTypes VariableType { get; }
        public string VariableName { get; }
        public bool UnknownVariable { get; private set; }
        public bool OnlyValuesRequired { get; set; }
        public bool Enabled
        {
            get => Scheduler.Enabled;
            // Checked again inside the lock so that two racing callers cannot both start a timer
            // after passing the unlocked check.
            set
            {
                // The scheduler flag is set before the timer changes, so a tick that fires right
                // after enabling already sees the scheduler on.
                Scheduler.Enabled = value;

                if (value)
                    StartTimer();
                else
                    StopTimer();
            }
        }

        private readonly object _lockObject = new object();
        private readonly object _timerLockObject = new object();
        /// <summary>
        /// Every read passes through this scheduler, and its Enabled flag backs the public Enabled
        /// property.
        /// </summary>
        private RequestScheduler Scheduler = new RequestScheduler();
        /// <summary>
        /// Created fresh for each read and cleared in that read's finally block. The timer checks
        /// it between ticks.
        /// </summary>
        private CancellationTokenSource _cancellationToken;

        // getting default values for commands:
        private const double DefaultMinValue = 0;
        /// <summary>
        /// Used for the value and command limits when the variable does not supply them.
        /// </summary>
        private const double DefaultMaxValue = 65535;

        /// <summary>
        /// Stays null until GetProperties runs, and CheckProperties does nothing before then.
        /// </summary>
        private PropertiesCollection _properties;

        /// <summary>
        /// Resolves the bookmark storage from the shared kernel and passes it to the full
        /// constructor.
        /// </summary>
        public VariableDetailsProvider(TaldaTec account, string variableName, VariableTypes type)
            : this(account, variableName, type, Net.Shared.Kernel.Get<IBookmarkStorage>(true))
        {
        }

        public VariableDetailsProvider(TaldaTec account, string variableName, VariableTypes type,
            IBookmarkStorage bookmarkStorage)
        {
            VariableName = variableName;
            VariableType = type;

            Account = account;

            _rtdWebClient = new RealTimeDataWebClient(account.Authenticator, account.RegistryService);

            _bookmarkStorage = bookmarkStorage;

            // Runs last, once every field it uses has been assigned.
            Initialize();
        }

        public void Initialize()
        {
            try
            {
                // Publishes an event carrying only the name and type, with no value, before any
                // data arrives.
                ValueUpdated?.Invoke(new VariableValueChangedArgs
                {
                    VariableName = VariableName,
                    VariableType = VariableType,
                });

                if (_disposed)
                    return;

                // The subscription lists just this one variable, and each read takes its names
                // from here.
                _subscription = new VariableSubscription(Account)
                {
                    VariableRequestParameters = new VariableRequestParameters(new List<string> { VariableName }),
                };

                ReadVariables();
                StartTimer();
            }
            catch (Exception ex)
            {
                Messager.LogError("[REALTIMEDATA]", ex);
            }
        }

        public async Task CheckBookmarkAsync()
        {
            var isBookmarked = await _bookmarkStorage.IsBookmarked(new BookmarkedVariable
            {
                AccountId = Account.Id,
                Name = VariableName,
                Type = VariableType,
            });

            BookmarkStatusChanged?.Invoke(isBookmarked);
        }

        public async Task<PropertiesCollection> GetProperties()
        {
            using (var configurationLoader = new VariableConfigurationLoader(_rtdWebClient))
            {
                // Passes the account's life token, or the default value when there is no account.
                var properties = await configurationLoader.GetProperties(VariableType, Account?.LifeToken ?? default);
                _properties = properties;
                // Empty lists replace null sections, so callers and CheckProperties can enumerate
                // without null checks.
                if (_properties.General == null) _properties.General = new List<VariablePropertyWithValue>();
                if (_properties.Detailed == null) _properties.Detailed = new List<VariablePropertyWithValue>();

                return _properties;
            }
        }

        private void StartTimer()
        {
            if (_timerWorking || _disposed)
                return;

            int generation;
            lock (_timerLockObject)
            {
                if (_timerWorking || _disposed) return;
                _timerWorking = true;
                generation = ++_timerGeneration;
            }
            // Ticks every VarUpdatePeriod seconds. Xamarin.Forms keeps the timer going only while
            // the callback returns true.
            Device.StartTimer(TimeSpan.FromSeconds(AppConfiguration.Config.VarUpdatePeriod), () =>
            {
                // A newer timer has replaced this one.
                if (generation != _timerGeneration)
                    return false;

                ReadVariables();

                // Ends the timer once StopTimer has cleared the flag or the read in progress has
                // been cancelled.
                return _timerWorking && !(_cancellationToken?.IsCancellationRequested ?? false);
            });
        }

        /// <summary>
        /// Only clears the flag. The running timer then ends on its next tick.
        /// </summary>
        private void StopTimer() => _timerWorking = false;


        private void ReadVariables()
        {
            // An account that is missing or inactive, or a disposed provider, causes no request.
            if (Account == null || !Account.IsActive || _disposed)
                return;

            Net.Shared.Helpers.TaskExtensions.SafeRun(Scheduler.RequestLoading(
                ServerHealthManager.Features.RealTimeData, Account,
                async account =>
                {
                    List<string> variableNames;
                    try
                    {
                        if (UnknownVariable)
                            return;

                        // Removes duplicates ignoring case and drops empty names. For example,
                        // "A.b", "a.B" and "" reduce to one name.
                        variableNames = _subscription.VariableRequestParameters.VariableNames
                            .Distinct(StringComparer.CurrentCultureIgnoreCase)
                            .Where(x => !string.IsNullOrEmpty(x))
                            .ToList();

                        if (variableNames.Count == 0 || _disposed)
                            return;

                        try
                        {
                            _cancellationToken = new CancellationTokenSource();

                            // When only values are needed, the lighter value read is used.
                            // Otherwise the full read with properties runs.
                            var response = OnlyValuesRequired
                                ? await _rtdWebClient.ReadVariableValues(variableNames, _cancellationToken.Token)
                                : await _rtdWebClient.ReadVariables(variableNames, _cancellationToken.Token);

                            if (response == null || _disposed) return;

                            OnValuesReceived(response);
                        }
                        finally
                        {
                            var token = _cancellationToken;
                            _cancellationToken = null;
                            token?.Dispose();
                        }
                    }
                    catch (AggregateBrareTec ex)
                    {
                        if (UnknownVariable) return;

                        var errorModel = ex.ErrorModels.FirstOrDefault();
                        if (errorModel != null && errorModel.Code == ResultCode.E_UnknownVariable)
                        {
                            // Setting this flag makes every later read return at once, and the
                            // message is shown only once.
                            UnknownVariable = true;
                            StopTimer();
                            Messager.Error(string.Format(AppResources.ExceptionUnknownVariable, errorModel.Description));
                        }
                    }
                }));
        }

        public void OnValuesReceived(Dictionary<string, VariableValue> response)
        {
            // FirstOrDefault returns a pair with a null key when nothing matches, and the check
            // below rejects that pair.
            var pair = response.FirstOrDefault(q =>
                string.Equals(q.Key, VariableName, StringComparison.CurrentCultureIgnoreCase));

            if (!string.Equals(pair.Key, VariableName, StringComparison.CurrentCultureIgnoreCase))
                return;

            VariableValue variableValue = pair.Value;
            if (variableValue == null)
                return;

            // The value event is raised before the property event for each response.
            CheckReceivedValue(variableValue);
            CheckProperties(variableValue);
        }

        private string _variableNameWithoutBranch
        {
            get
            {
                // For "Plant.Pump1.Speed" the index is 11, so the result is "Speed". A name
                // without a dot, or with a dot only at index 0, comes back whole.
                int idx = VariableName?.LastIndexOf('.') ?? -1;
                return idx < 1 ? VariableName : VariableName?.Substring(idx + 1);
            }
        }

        private string _variableBranch
        {
            get
            {
                // For "Plant.Pump1.Speed" the result is "Plant.Pump1". It is empty when there is
                // no dot past index 0.
                int idx = VariableName?.LastIndexOf('.') ?? -1;
                return idx < 1 ? "" : VariableName?.Substring(0, idx);
            }
        }

        private void CheckReceivedValue(VariableValue variableValue)
        {
            // Copying the handler to a local keeps it from turning null between the check and the
            // call.
            var valueChangedHandler = ValueUpdated;
            if (valueChangedHandler == null) return;
            var args = new VariableValueChangedArgs
            {
                VariableValue = variableValue.Value,
                TimeStamp = variableValue.Timestamp.ToLocalTime(),
                CommandAllowed = !variableValue.IsReadOnly,
                FormattedValue = variableValue.Get(VariableProperty.FormattedValue, variableValue.Value == null ? string.Empty : variableValue.Value.ToString()),
                Unit = variableValue.Get(VariableProperty.Unit),
                Format = variableValue.Get(VariableProperty.Format),
                ValueAsString = ConvertValueToString(variableValue),
                Description = Get(variableValue, VariableProperty.Description, _variableNameWithoutBranch),
                VariableType = VariableType,
                Quality = variableValue.Quality,
                CommandValues = new[]
                {
                    Get(variableValue, VariableProperty.Cmd0AssocLabel, "-> 0"),
                    Get(variableValue, VariableProperty.Cmd1AssocLabel, "-> 1"),
                },
                EventCode = variableValue.Alarm?.eventCode ?? AlarmSupportedEventCode.AlarmNotAccessible,

                Minimum = Get(variableValue, VariableProperty.MinValue, DefaultMinValue),
                Maximum = Get(variableValue, VariableProperty.MaxValue, DefaultMaxValue),
                CommandMinimum = Get(variableValue, VariableProperty.MinControlValue, DefaultMinValue),
                CommandMaximum = Get(variableValue, VariableProperty.MaxControlValue, DefaultMaxValue),

                Branch = _variableBranch,

                // ReSharper disable once PossibleUnintendedReferenceComparison
                InMaintenance = Get(variableValue, VariableProperty.Maintenance, "0") == "1"
            };
            valueChangedHandler(args);
        }

        private void CheckProperties(VariableValue variableValue)
        {
            var properties = _properties?.All?.ToList();
            if (properties == null) return;
            // Every property's Value is overwritten, and becomes whatever Get returns when the
            // variable lacks that property.
            foreach (var property in properties)
            {
                property.Value = variableValue.Get(property.Property);
            }
            PropertiesUpdated?.Invoke(new VariablePropertiesUpdatedArgs() { Properties = properties });
        }

        private string ConvertValueToString(VariableValue variableValue)
        {
            // For a Bit, a value of true uses the State1 label, and false, null or any non-bool
            // uses the State0 label. An Alarm uses its active category, and other types use the
            // Value property. The raw value text is the fallback.
            return Get(variableValue, VariableType == VariableTypes.Bit
                    ? (variableValue.Value as bool? == true ? VariableProperty.State1AssocLabel : VariableProperty.State0AssocLabel)
                    : (VariableType == VariableTypes.Alarm
                        ? VariableProperty.AlarmActiveCategory
                        : VariableProperty.Value),
                (variableValue.Value ?? string.Empty).ToString());
        }

        /// <summary>
        /// Returns the default when the value is null. Otherwise the lookup and its fallback are
        /// left to VariableValue.Get.
        /// </summary>
        public T Get<T>(VariableValue value, VariableProperty property, T defaultValue = default)
        {
            if (value != null)
                return value.Get(property, defaultValue);

            return defaultValue;
        }

        public void Dispose()
        {
            // The flag is set before the timer stops, so a tick or read already running stops at
            // its next disposed check.
            _disposed = true;
            StopTimer();
        }

        public async Task ReverseBookmark(bool initial)
        {
            try
            {
                // The initial argument is the current bookmark state: true removes the bookmark
                // and false adds it. The new state, !initial, is announced only after storage
                // succeeds.
                if (!initial)
                    await _bookmarkStorage.Add(new BookmarkedVariable
                    {
                        AccountId = Account.Id,
                        Name = VariableName,
                        Type = VariableType,
                    });

                else
                    await _bookmarkStorage.Remove(Account.Id, new List<string> { VariableName });

                BookmarkStatusChanged?.Invoke(!initial);
            }
            catch (Exception e)
            {
                // Any storage failure is reported through this event as its message text, and the
                // bookmark status event is not raised.
                ProviderErrorOccured?.Invoke(e.Message);
            }
        }

        public void CleanUp()
        {
            Dispose();
        }
    }
}
