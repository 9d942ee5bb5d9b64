/*
 * Describes a status change for one feature on one endpoint: whether it is supported, whether it
 * is accessible, whether it has a configuration error, plus an error message. The constructor
 * copies each argument unchanged into its settable property.
 */
namespace ElvaTo.Authentication.Dependencies
{
    public class FeatureStatusChangedEventArgs
    {
        public string Endpoint { get; set; }

        public string FeatureKey { get; set; }

        public bool Supported { get; set; }

        public bool Accessible { get; set; }
        
        public bool ConfigurationError { get; set; }

        public string ErrorMessage { get; set; }

        public FeatureStatusChangedEventArgs(string endpoint, string featureKey, bool supported, bool accessible, bool configurationError, string errorMessage)
        {
            Endpoint = endpoint;
            FeatureKey = featureKey;
            Supported = supported;
            Accessible = accessible;
            ConfigurationError = configurationError;
            ErrorMessage = errorMessage;
        }
    }
}
