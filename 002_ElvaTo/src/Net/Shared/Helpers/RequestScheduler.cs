using System;
using System.Threading;
using System.Threading.Tasks;

namespace Net.Shared.Helpers
{
    /// <summary>
    /// Runs one request at a time: a request asked for while another is running is skipped, so
    /// periodic polls never pile up behind a slow server. A request that throws IgnoreException
    /// skipped its work on purpose and is no error.
    /// </summary>
    public class BaseRequestScheduler
    {
        private int _running;

        public async Task RequestLoading<T>(T data, Func<T, Task> loadingFn, Func<T, Exception, Task> onError = null)
        {
            if (Interlocked.Exchange(ref _running, 1) == 1)
                return;
            try
            {
                await loadingFn(data);
            }
            catch (Exceptions.IgnoreException)
            {
            }
            catch (Exception ex)
            {
                if (onError != null)
                    await onError(data, ex);
            }
            finally
            {
                _running = 0;
            }
        }
    }

    /// <summary>
    /// A scheduler for the requests about one object.
    /// </summary>
    public class BaseRequestScheduler<T> : BaseRequestScheduler
    {
        private readonly T _data;

        public BaseRequestScheduler(T data)
        {
            _data = data;
        }

        public Task RequestLoading(Func<T, Task> loadingFn, Func<T, Exception, Task> onError = null) => RequestLoading(_data, loadingFn, onError);
    }

    /// <summary>
    /// Runs one piece of work at a time: new work cancels the running one and waits for it to end.
    /// </summary>
    public class CriticalWorker
    {
        private readonly AsyncLock _lock = new AsyncLock();
        private CancellationTokenSource _current;

        public async Task DoWork(Func<CancellationToken, Task> work)
        {
            var source = new CancellationTokenSource();
            Interlocked.Exchange(ref _current, source)?.Cancel();
            using (await _lock.LockAsync())
            {
                if (!source.IsCancellationRequested)
                    await work(source.Token);
            }
        }

        /// <summary>
        /// Cancels the running work.
        /// </summary>
        public void Cancel() => _current?.Cancel();
    }
}
