/*
 * Runs a foreground tracking service that polls a location provider and publishes notifications
 * about the most pertinent stored location and how many actions it defines. The constructor
 * subscribes to two events: the provider storage's AreasChanged and the validator's Status
 * PropertyChanged. Both rebuild the notification through BuildNotification. Run hands Poll to
 * CyclicHelper, and each poll refreshes the server list and then runs the provider. Dispose stops
 * the provider, detaches both handlers and clears the static IsWorking flag.
 */
using ElvaTo.Core;
using ElvaTo.Helpers;
using ElvaTo.Interfaces;
using ElvaTo.Garlatia;
using ElvaTo.Garlatia.Dependencies;
using ElvaTo.Garlatia.Interfaces;
using ElvaTo.Resources;
using System;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace ElvaTo.Services
{
    [Description(ResourceKey = "LabelTrackingService")]
    public class TrackingService : IForegroundService
    {
        private readonly GarlatiaValidator _garlatiaHelper;
        private IGarlatiaProvider _provider;
        private string lastLoc;
        public static bool IsWorking { get; private set; }
        private Stopwatch _pollWatch;

        public event Action<ForegroundNotificationParameters> NotificationChanged;

        public ForegroundNotificationParameters BuildNotification()
        {
            // A non-empty validator status takes precedence, so the notification reports tracking
            // as disabled and shows only that status text.
            if (!string.IsNullOrEmpty(_garlatiaHelper?.Status.Value))
                return new ForegroundNotificationParameters { Title = AppResources.TitleTrackingDisabled, Text = _garlatiaHelper?.Status.Value };

            // Counts distinct location sources, treating missing storage as zero. The alias is
            // appended only for two or more, e.g. "Home (alias)".
            bool hasManyServers = (_provider?.Storage?.Locations?.Select(x => x.Source).Distinct().Count() ?? 0) > 1;
            var pert = _provider?.Storage?.MostPertinentLocation;
            string title = pert == null
                ? AppResources.LabelZeroLocations
                : (hasManyServers ? $"{pert.DisplayText} ({pert.Source.Alias})" : pert.DisplayText);

            return new ForegroundNotificationParameters
            {
                Title = title,
                Text = Net.Shared.Helpers.Resources.GetNumResource(pert?.DefinedActions?.Count ?? 0,
                            AppResources.LabelActionsAvailableNo,
                            AppResources.LabelActionsAvailableOne,
                            AppResources.LabelActionsAvailableFew,
                            AppResources.LabelActionsAvailableMany)
            };
        }

        public TrackingService() : this(new GarlatiaProvider()) { }
        public TrackingService(IGarlatiaProvider provider)
        {
            Net.Shared.Helpers.Messager.LogInfo("[TRACKING]", $"TrackingService created {provider?.GetHashCode() ?? 0}");
            AppContext.AddLink(this);

            // Storage must be non-null here, because its event is subscribed on the next line.
            _provider = provider ?? throw new ArgumentNullException(nameof(provider));
            _provider.Storage.AreasChanged += Storage_AreasChanged;

            _garlatiaHelper = new GarlatiaValidator();
            // The handler is attached before Subscribe, so status changes from then on rebuild the
            // notification.
            _garlatiaHelper.Status.PropertyChanged += Status_PropertyChanged;
            _garlatiaHelper.Subscribe();

            // The flag is static, so it reflects whichever instance was most recently created or
            // disposed.
            IsWorking = true;
            _pollWatch = new Stopwatch();
            _pollWatch.Start();
        }

        private void Status_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            NotificationChanged?.Invoke(BuildNotification());
        }
        private void Storage_AreasChanged(bool obj)
        {
            string curLoc = _provider?.Storage?.MostPertinentLocation?.DisplayText ?? string.Empty;
            // Notifies only when the displayed location text changes. Since lastLoc starts null,
            // the first event always notifies, even for an empty string.
            if (curLoc != lastLoc)
            {
                lastLoc = curLoc;
                NotificationChanged?.Invoke(BuildNotification());
            }
        }

        public async Task<bool> Poll(CancellationToken token)
        {
            try
            {
                // Emits the alive trace at most once per minute of polling, then restarts the
                // stopwatch.
                if (_pollWatch.ElapsedMilliseconds > 60 * 1000)
                {
                    Net.Shared.Helpers.Messager.LogTrace("[TRACKING]", $"Alive! : {_provider?.GetHashCode() ?? 0}");
                    _pollWatch.Restart();
                }
                // Until the environment is initialized, each poll reports success without touching
                // the provider.
                if (!GarlatiaEnvironment.IsInitialized) return true;
                await _provider.UpdateServersList();
                // Cancellation is checked after the awaited update, and false is returned instead
                // of running the provider.
                if (token.IsCancellationRequested) return false;
                return _provider.Run();
            }
            catch (Exception ex)
            {
                Net.Shared.Helpers.Messager.LogWarn("[TRACKING]", " TrackingService error: " + ex.Message);
                // Rethrows after logging so the caller still sees the failure.
                throw;
            }
        }

        public bool TryPutOnSleep()
        {
            return _provider.TryPutOnSleep();
        }

        public async Task Run(CancellationToken token)
        {
            // The interval is passed as a delegate rather than as a fixed value.
            await CyclicHelper.Run(Poll, null, () => AppConfiguration.Config.TrackingPollingInterval, token);
        }

        public void Dispose()
        {
            // Detaching the handlers stops the validator and storage from calling back into this
            // disposed service.
            IsWorking = false;
            _provider?.Stop();
            if (_garlatiaHelper != null)
            {
                _garlatiaHelper.Status.PropertyChanged -= Status_PropertyChanged;
                _garlatiaHelper.Dispose();
            }
            if (_provider?.Storage != null)
                _provider.Storage.AreasChanged -= Storage_AreasChanged;
            Net.Shared.Helpers.Messager.LogInfo("[TRACKING]", $"TrackingService disposed {_provider?.GetHashCode() ?? 0}");
            AppContext.RemoveLink(this);
        }
    }
}
