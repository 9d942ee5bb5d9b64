namespace ElvaTo.Models
{
    using Authenticator;
    using Core.RegistryService;
    using Core.ServerManagement;
    using Net.Shared.Property;
    using SQLite;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using WebServices;

    /// <inheritdoc />
    /// <summary>
    /// Class ServerStatus.
    /// Implements the <see cref="ElvaTo.Net.Shared.Property.NotifyProperty" />
    /// </summary>
    /// <seealso cref="ElvaTo.Net.Shared.Property.NotifyProperty" />
    public class ServerStatus : NotifyProperty
    {
        /// <summary>
        /// Gets the features.
        /// </summary>
        /// <value>The features.</value>
        public List<FeatureStatus> Features => AllFeatures.Intersect(ElvaTo.AppContext.SupportedFeatures).ToList();
        /// <summary>
        /// Gets the tracking.
        /// </summary>
        /// <value>The tracking.</value>
        public FeatureStatus Tracking => GetFeature(ServerHealthManager.Features.Tracking);
        /// <summary>
        /// Gets the locating.
        /// </summary>
        /// <value>The locating.</value>
        public FeatureStatus Locating => GetFeature(ServerHealthManager.Features.Geolocation);
        /// <summary>
        /// Gets the messaging.
        /// </summary>
        /// <value>The messaging.</value>
        public FeatureStatus Messaging => GetFeature(ServerHealthManager.Features.Messaging);
        /// <summary>
        /// Gets the real time data.
        /// </summary>
        /// <value>The real time data.</value>
        public FeatureStatus RealTimeData => GetFeature(ServerHealthManager.Features.RealTimeData);
        /// <summary>
        /// Gets the real time alarm.
        /// </summary>
        /// <value>The real time alarm.</value>
        public FeatureStatus RealTimeAlarm => GetFeature(ServerHealthManager.Features.Alarming);
        /// <summary>
        /// Gets the historical data.
        /// </summary>
        /// <value>The historical data.</value>
        public FeatureStatus HistoricalData => GetFeature(ServerHealthManager.Features.HistoricalData);
        /// <summary>
        /// Gets the graphical data.
        /// </summary>
        /// <value>The graphical data.</value>
        public FeatureStatus GraphicalData => GetFeature(ServerHealthManager.Features.GraphicalData);

        /// <summary>
        /// Gets the feature.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <returns>FeatureStatus.</returns>
        public FeatureStatus GetFeature(string key)
        {
            // An unknown key returns FeatureStatus.Empty instead of null, so the bound properties
            // above never return null.
            return AllFeatures.FirstOrDefault(q => q.ResourceKey == key) ?? FeatureStatus.Empty;
        }

        /// <summary>
        /// Determines whether [is supported feature] [the specified key].
        /// </summary>
        /// <param name="key">The key.</param>
        /// <returns><c>true</c> if [is supported feature] [the specified key]; otherwise, <c>false</c>.</returns>
        public bool IsSupportedFeature(string key)
        {
            // This checks the app's supported list, not AllFeatures, so it works before any
            // service has been set up.
            return ElvaTo.AppContext.SupportedFeatures.Any(q => q.ResourceKey == key);
        }

        /// <summary>
        /// This list is empty until InitSupportedServices runs, and each call replaces it with the
        /// statuses of the new clients.
        /// </summary>
        IEnumerable<FeatureStatus> AllFeatures = new List<FeatureStatus>();

        /// <summary>
        /// Initializes the supported services.
        /// </summary>
        /// <param name="auth">The authentication.</param>
        public IEnumerable<IPingableService> InitSupportedServices(IAuthenticator auth, IRegistryService registry)
        {
            // Handlers are removed from the old statuses first, so replaced clients no longer
            // raise change events on this object.
            foreach (var feature in AllFeatures)
                feature.PropertyChanged -= FeaturePropertyChanged;
            var supported = new List<IPingableService>();
            if (IsSupportedFeature(ServerHealthManager.Features.RegistryService))
                supported.Add((IPingableService)registry);
            if (IsSupportedFeature(ServerHealthManager.Features.RealTimeData))
                supported.Add(new WebServices.RealTimeData.RealTimeDataWebClient(auth, registry));
            if (IsSupportedFeature(ServerHealthManager.Features.GraphicalData))
                supported.Add(new WebServices.GraphicalData.GraphicsWebClient(auth, registry));
            if (IsSupportedFeature(ServerHealthManager.Features.Geolocation))
                supported.Add(new WebServices.GeoServices.GeoLocation.GeoLocationWebClient(auth, registry));
            if (IsSupportedFeature(ServerHealthManager.Features.Messaging))
                supported.Add(new Messaging.WebClients.MessagingWebClient(auth, registry));
            if (IsSupportedFeature(ServerHealthManager.Features.Tracking))
                supported.Add(new WebServices.GeoServices.Tracking.TrackingWebClient(auth, registry));
            if (IsSupportedFeature(ServerHealthManager.Features.Alarming))
                supported.Add(new WebServices.RealtimeAlarm.RealTimeAlarmWebClient(auth, registry));
            if (IsSupportedFeature(ServerHealthManager.Features.HistoricalData))
                supported.Add(new WebServices.HistoricalData.HistoricalDataWebClient(auth, registry));
            // The feature list follows the order the clients were added above, with one status per
            // supported client.
            AllFeatures = supported.Select(x => x.Status).ToList();
            OnPropertyChanged(nameof(Features));
            OnPropertyChanged(nameof(AnyServiceAccessible));
            OnPropertyChanged(nameof(StatusInformation));
            // Events are attached only to features that are also in ElvaTo.AppContext.SupportedFeatures,
            // which is the same set Features uses.
            foreach (var feature in Features.ToList())
                feature.PropertyChanged += FeaturePropertyChanged;
            return supported;
        }

        /// <summary>
        /// Handles the <see cref="E:FeaturePropertyChanged" /> event.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="PropertyChangedEventArgs"/> instance containing the event data.</param>
        void FeaturePropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Validity and installation changes can change both the any-accessible flag and the
            // overall status.
            if (e.PropertyName == nameof(FeatureStatus.IsValid))
            {
                OnPropertyChanged(nameof(AnyServiceAccessible), nameof(StatusInformation));
                return;
            }
            if (e.PropertyName == nameof(FeatureStatus.Installed))
            {
                OnPropertyChanged(nameof(AnyServiceAccessible), nameof(StatusInformation));
                return;
            }
            // A configuration error or a change in accessibility affects only the overall status.
            if (e.PropertyName == nameof(FeatureStatus.ConfigurationError))
            {
                OnPropertyChanged(nameof(StatusInformation));
                return;
            }
            if (e.PropertyName == nameof(FeatureStatus.Accessible))
                OnPropertyChanged(nameof(StatusInformation));
        }

        /// <summary>
        /// Gets a value indicating whether [any service accessible].
        /// </summary>
        /// <value><c>true</c> if [any service accessible]; otherwise, <c>false</c>.</value>
        [SQLite.Ignore]
        public bool AnyServiceAccessible => Features.Any(s => s.IsValid);

        /// <summary>
        /// Gets the status information.
        /// </summary>
        /// <value>The status information.</value>
        [SQLite.Ignore]
        public StatusInformation StatusInformation
        {
            get
            {
                // All features valid and accessible gives Valid. A failing check gives Error only
                // when every feature is valid and at least one is accessible; otherwise it gives
                // Warning.
                if (!Features.All(s => s.IsValid) || !Features.All(s => s.Accessible) || !AnyServiceAccessible)
                    return !Features.Any(s => !s.IsValid) && AnyServiceAccessible ? StatusInformation.Error : StatusInformation.Warning;
                return StatusInformation.Valid;
            }
        }

        /// <summary>
        /// Resets this instance.
        /// </summary>
        public void Reset()
        {
            // Only accessibility and configuration state are cleared; validity and installation
            // stay as they were.
            foreach (var feature in Features)
            {
                feature.Accessible = false;
                feature.ConfigurationDownloaded = false;
                feature.ConfigurationError = false;
            }
        }
    }
}
