using System.Threading.Tasks;
using Messaging.Shared.Models;

namespace ElvaTo.Messaging.Interfaces
{
    /// <summary>
    /// Opens a message file in an outside viewer; false when it cannot.
    /// </summary>
    public interface IMediaViewer
    {
        Task<bool> OpenMedia(string file, MediaTypes type);
    }
}
