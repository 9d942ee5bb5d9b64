namespace ElvaTo.Interfaces
{
    /// <summary>
    /// Reads the managed configuration an administrator set for the app; a missing key gives null.
    /// </summary>
    public interface IManagedConfigurationProvider
    {
        string GetStringValue(string key);
        bool? GetBoolValue(string key);
        int? GetIntValue(string key);
    }
}
