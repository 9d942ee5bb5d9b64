namespace ElvaTo.Interfaces
{
    /// <summary>
    /// Settings shared with other apps of the same maker.
    /// </summary>
    public interface ISharedSettings
    {
    }
}
