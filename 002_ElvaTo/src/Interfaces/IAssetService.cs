using System.IO;

namespace ElvaTo.Interfaces
{
    /// <summary>
    /// Reads the files shipped with the app.
    /// </summary>
    public interface IAssetService
    {
        /// <summary>
        /// The text of the file, or null when it cannot be read.
        /// </summary>
        string TryReadAsString(string assetFullName);
        string ReadAsString(string assetFullName);
        Stream ReadAsStream(string assetFullName);
    }
}
