using System.IO;
using System.Threading.Tasks;

namespace ElvaTo.Interfaces
{
    /// <summary>
    /// Scales pictures down to a maximum size.
    /// </summary>
    public interface IImageResizer
    {
        Task ResizeImageToFile(string sourceFile, string targetFile, int maxWidth, int maxHeight);
        Task<Stream> ResizeImageToStream(string sourceFile, string extension, int maxWidth, int maxHeight);
    }
}
