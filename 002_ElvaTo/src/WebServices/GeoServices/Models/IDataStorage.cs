/*
 * A disposable keyed store of TData. RequestFileAsync takes a factory that receives the key string
 * and returns Task<TData>, and AddFile takes the data with its key.
 */
using System;
using System.Threading.Tasks;

namespace ElvaTo.WebServices.GeoServices.Models
{
    public interface IDataStorage<TData> : IDisposable
    {
        Task<TData> RequestFileAsync(string key, Func<string, Task<TData>> createRequestFunc);

        void AddFile(string key, TData data);
    }
}
