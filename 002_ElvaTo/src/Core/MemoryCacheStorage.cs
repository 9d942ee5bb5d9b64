/*
 * Caches the Task of each keyed request in memory, so callers asking for the same key share one
 * request, whether it is still running or already done. Only faulted or cancelled tasks are
 * replaced; successful results stay until ClearCache or Dispose.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using ElvaTo.WebServices.GeoServices.Models;

namespace ElvaTo.Core
{
    public class MemoryCacheStorage<TData> : IDataStorage<TData>
    {
        private readonly Dictionary<string, Task<TData>> requestsCache = new Dictionary<string, Task<TData>>();


        public async Task<TData> RequestFileAsync(string key, Func<string, Task<TData>> createRequestFunc)
        {
            // Fast path with a short lookup lock; the check is repeated under the lock so two callers
            // cannot both start a request.
            Task<TData> requestTask;
            bool found;
            lock (this.requestsCache)
                found = this.requestsCache.TryGetValue(key, out requestTask);
            // A key found with a running or completed task skips the second lock entirely.
            if (!found ||
                requestTask.IsFaulted ||
                requestTask.IsCanceled)
                lock (this.requestsCache)
                {
                    if (!this.requestsCache.TryGetValue(key, out requestTask) ||
                        requestTask.IsFaulted ||
                        requestTask.IsCanceled)
                    {
                        // createRequestFunc is called while the lock is held, so its synchronous
                        // part blocks other lookups on this cache.
                        requestTask = createRequestFunc(key);
                        this.requestsCache[key] = requestTask;
                    }
                }


            return await requestTask;
        }

        public void AddFile(string key, TData data)
        {
            lock (this.requestsCache)
            {
                // Stores a completed task, so later requests for this key return the data without
                // calling createRequestFunc.
                this.requestsCache[key] = Task.FromResult(data);
            }
        }


        public void ClearCache()
        {
            lock (this.requestsCache)
            {
                this.requestsCache.Clear();
            }
        }


        public void Dispose()
        {
            ClearCache();
        }
    }
}
