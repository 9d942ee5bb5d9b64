using System.Collections.Generic;
using System.Threading.Tasks;
using ElvaTo.Models;
using ElvaTo.WebServices.HistoricalData.Models.Log;

namespace ElvaTo.Logging.Interfaces
{
    /// <summary>
    /// Per-account log list filters, loaded from the server and kept in memory.
    /// </summary>
    public interface ILogConfigurationLoader
    {
        Task<List<LogRequestParameters>> Get(TaldaTec account);
        bool Update(TaldaTec account, LogRequestParameters parameters);
    }
}
