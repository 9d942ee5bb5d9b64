namespace ElvaTo.Models
{
    /// <summary>
    /// The overall state shown for a server or a feature.
    /// </summary>
    public enum StatusInformation
    {
        Valid,
        Warning,
        Error,
        Ok = Valid
    }
}
