/*
 * Lets a task run without being awaited: the async void methods await it and catch its failure, so
 * no exception escapes them. SafeRun ignores cancellation and shows any other error through
 * Messager.Error; SilentRun logs every failure, cancellation included, as a warning. A null task
 * does nothing.
 */
using System;
using System.Threading.Tasks;

namespace Net.Shared.Helpers
{
    /// <summary>
    /// Fire-and-forget runners: SafeRun shows a failure to the user, SilentRun only logs it.
    /// </summary>
    public static class TaskExtensions
    {
        public static async void SafeRun(this Task task)
        {
            try
            {
                if (task != null)
                    await task;
            }
            catch (OperationCanceledException)
            {
            }
            catch (Exception ex)
            {
                Messager.Error(ex);
            }
        }

        public static async void SilentRun(this Task task)
        {
            try
            {
                if (task != null)
                    await task;
            }
            catch (Exception ex)
            {
                Messager.LogWarn("[TASK]", ex, null);
            }
        }
    }
}
