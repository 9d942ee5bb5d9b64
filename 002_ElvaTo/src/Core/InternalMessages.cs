namespace ElvaTo.Core
{
    /// <summary>
    /// Message names shared between sender and subscriber; changing a value breaks any subscription
    /// using the literal.
    /// </summary>
    public class InternalMessages
    {
        public const string AppSleep = "AppSleep";
        public const string AppResume = "AppResume";
        public const string RequestSuccess = "RequestSuccess";
        public const string RequestError = "RequestError";
        public const string AdapterStateChanged = "AdapterStateChanged";
        public const string FeatureStatusChanged = "FeatureStatusChanged";
        public const string AccountsChanged = "AccountsChanged";
    }
}
