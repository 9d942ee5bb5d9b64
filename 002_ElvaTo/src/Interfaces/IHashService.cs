namespace ElvaTo.Interfaces
{
    /// <summary>
    /// Hashes text, for example a push token into a subscription id.
    /// </summary>
    public interface IHashService
    {
        string Hash(string input);
    }
}
