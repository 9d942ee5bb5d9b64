using System.Collections.Generic;
using System.Threading.Tasks;
using ElvaTo.Models;

namespace ElvaTo.Interfaces
{
    /// <summary>
    /// Shares an account's settings through the platform's sharing services.
    /// </summary>
    public interface ISharingService
    {
        IEnumerable<string> GetSupportedSharingServices();
        Task Share(string service, TaldaTec mServer);
    }
}
