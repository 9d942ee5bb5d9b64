/*
 * Saves and reads PollingVariableValue items per TaldaTec account. It saves a batch and reads
 * either one value by name or a list for several names.
 */
using System.Collections.Generic;
using ElvaTo.Models;
using ElvaTo.WebServices.RealTimeData.Models;

namespace ElvaTo.WatchList.Interfaces
{
    public interface IVariablesStorage
    {
        void SaveValues(TaldaTec account, IEnumerable<PollingVariableValue> values);
        PollingVariableValue GetValue(TaldaTec account, string name);
        List<PollingVariableValue> GetValues(TaldaTec account, IEnumerable<string> names);
    }
}
