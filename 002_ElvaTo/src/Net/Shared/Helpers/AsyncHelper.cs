using System;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Net.Shared.Helpers
{
    /// <summary>
    /// Runs work on the UI thread. InitMainThread records the thread it is called on as the main one.
    /// </summary>
    public static class AsyncHelper
    {
        private static int _mainThreadId = -1;

        public static bool IsMainThread => Thread.CurrentThread.ManagedThreadId == _mainThreadId;

        public static void InitMainThread()
        {
            _mainThreadId = Thread.CurrentThread.ManagedThreadId;
        }

        public static void PostInMainThread(Action action)
        {
            Device.BeginInvokeOnMainThread(action);
        }

        /// <summary>
        /// Runs async work on the UI thread; a failure goes to onError, else it is logged.
        /// </summary>
        public static void PostInMainThread(Func<Task> work, Action<Exception> onError = null)
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
                try
                {
                    await work();
                }
                catch (Exception ex)
                {
                    if (onError != null)
                        onError(ex);
                    else
                        Messager.LogWarn("[MAINTHREAD]", ex, null);
                }
            });
        }

        public static Task RunInMainThread(Action action, CancellationToken token = default(CancellationToken))
        {
            if (IsMainThread)
            {
                action();
                return Task.CompletedTask;
            }

            var tcs = new TaskCompletionSource<bool>();
            token.Register(() => tcs.TrySetCanceled());
            Device.BeginInvokeOnMainThread(() =>
            {
                try
                {
                    action();
                    tcs.TrySetResult(true);
                }
                catch (Exception ex)
                {
                    tcs.TrySetException(ex);
                }
            });
            return tcs.Task;
        }
    }
}
