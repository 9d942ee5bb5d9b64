using Net.Shared.Property;

namespace ElvaTo.Models
{
    /// <summary>
    /// The state of one server feature, named by its resource key. An optional feature (one a
    /// server may not have) shows a warning instead of an error when it cannot be reached.
    /// </summary>
    public class FeatureStatus : NotifyProperty
    {
        public static readonly FeatureStatus Empty = new FeatureStatus(string.Empty, true);

        private bool _accessible;
        private bool _loading;
        private bool _configurationError;
        private bool _configurationDownloaded;
        private string _error;

        public FeatureStatus(string resourceKey, bool optional)
        {
            ResourceKey = resourceKey;
            Optional = optional;
        }

        public string ResourceKey { get; }

        public bool Optional { get; }

        public bool Accessible
        {
            get => _accessible;
            set { _accessible = value; OnPropertyChanged(); Changed(); }
        }

        public bool ConfigurationError
        {
            get => _configurationError;
            set { _configurationError = value; OnPropertyChanged(); Changed(); }
        }

        public bool ConfigurationDownloaded
        {
            get => _configurationDownloaded;
            set { _configurationDownloaded = value; OnPropertyChanged(); }
        }

        public bool Loading
        {
            get => _loading;
            set { _loading = value; OnPropertyChanged(); }
        }

        public string Error
        {
            get => _error;
            set { _error = value; OnPropertyChanged(); }
        }

        /// <summary>
        /// Reachable, with its configuration read without error.
        /// </summary>
        public bool IsValid => Accessible && !ConfigurationError;

        /// <summary>
        /// A required feature always counts as installed; an optional one only once it answered.
        /// </summary>
        public bool Installed => !Optional || Accessible;

        public StatusInformation Icon => IsValid ? StatusInformation.Ok : Accessible || Optional ? StatusInformation.Warning : StatusInformation.Error;

        private void Changed()
        {
            OnPropertyChanged(nameof(IsValid));
            OnPropertyChanged(nameof(Installed));
            OnPropertyChanged(nameof(Icon));
        }

        public override bool Equals(object obj) => obj is FeatureStatus other && other.ResourceKey == ResourceKey;

        public override int GetHashCode() => ResourceKey?.GetHashCode() ?? 0;
    }
}
