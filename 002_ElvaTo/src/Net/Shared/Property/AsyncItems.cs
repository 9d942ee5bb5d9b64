/*
 * Keeps a list that a caller-supplied LoadingTask fills in the background, and raises property
 * changes for Items and IsBusy so bound views update. LoadAsync cancels the previous load's token
 * source, marks the list busy and starts Load with a fresh source. A load whose source was
 * cancelled ends without touching Items, IsBusy or Loaded, so only the newest load publishes.
 * Errors go to ErrorHandler, or to Messager.Error when no handler is set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Net.Shared.Property
{
    /// <summary>
    /// A list loaded in the background by LoadingTask. A new load cancels the running one.
    /// </summary>
    public class AsyncItems<T> : NotifyProperty, IDisposable
    {
        private CancellationTokenSource _worker;
        private Task _loading = Task.CompletedTask;

        public Func<CancellationTokenSource, Task<IEnumerable<T>>> LoadingTask { get; set; }
        public Action<Exception> ErrorHandler { get; set; }
        public event Action Preloading;
        public event Action Loaded;

        public IList<T> Items { get; private set; } = new List<T>();
        public bool IsBusy { get; private set; }
        public string BusyMessage { get; private set; }

        public void Add(T item)
        {
            Items.Add(item);
            OnPropertyChanged(nameof(Items));
        }

        public Task LoadAsync(string message = null)
        {
            _worker?.Cancel();
            // The local copy lets Load test its own source even after a newer call has replaced
            // _worker.
            var worker = _worker = new CancellationTokenSource();
            BusyMessage = message;
            IsBusy = true;
            OnPropertyChanged(nameof(IsBusy));
            Preloading?.Invoke();
            return _loading = Load(worker);
        }

        private async Task Load(CancellationTokenSource worker)
        {
            try
            {
                var items = LoadingTask == null ? null : await LoadingTask(worker);
                if (worker.IsCancellationRequested)
                    return;
                // A null result becomes an empty list; Items is replaced, not refilled, so a
                // reference to the old list keeps the old items.
                Items = items?.ToList() ?? new List<T>();
                OnPropertyChanged(nameof(Items));
            }
            catch (Exception ex)
            {
                if (worker.IsCancellationRequested)
                    return;
                if (ErrorHandler != null)
                    ErrorHandler(ex);
                else
                    Helpers.Messager.Error(ex);
            }

            // Skipped after cancellation, so after Dispose IsBusy stays true; after a newer
            // LoadAsync, that newer load resets it.
            IsBusy = false;
            OnPropertyChanged(nameof(IsBusy));
            Loaded?.Invoke();
        }

        /// <summary>
        /// Waits for the running load to end.
        /// </summary>
        public Task Wait() => _loading;

        public void Dispose()
        {
            _worker?.Cancel();
            Preloading = null;
            Loaded = null;
        }
    }
}
