/*
 * Meets the same storage contract as the memory cache without keeping anything: every request
 * calls createRequestFunc, and adding, clearing and disposing do nothing.
 */
using System;
using System.Threading.Tasks;
using ElvaTo.WebServices.GeoServices.Models;

namespace ElvaTo.Core
{
    public class NoCacheStorage<TData> : IDataStorage<TData>
    {
        public async Task<TData> RequestFileAsync(string key, Func<string, Task<TData>> createRequestFunc)
        {
            return await createRequestFunc(key);
        }


        public void AddFile(string key, TData data)
        {
        }


        public void ClearCache()
        {
        }


        public void Dispose()
        {
        }
    }
}
