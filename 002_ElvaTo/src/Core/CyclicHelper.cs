/*
 * Runs a polling loop that wakes every Frequency milliseconds and calls doIteration once
 * getInterval milliseconds have passed since the previous iteration finished. A cancelled delay
 * ends the loop and passes the TaskCanceledException to error. Other exceptions are logged,
 * restart the timer and the loop continues. The asynchronous overload also stops when its
 * iteration returns false.
 */
using System;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;
using Net.Shared.Helpers;

namespace ElvaTo.Core
{
    public static class CyclicHelper
    {
        /// <summary>
        /// Tick length in milliseconds; an iteration can only start on one of these ticks.
        /// </summary>
        public const int Frequency = 200;

        /// <summary>
        /// Runs action with frequency
        /// </summary>
        public static async Task Run(Func<CancellationToken, Task<bool>> doIteration, Action<Exception> error, Func<int> getInterval,
            CancellationToken token)
        {
            var watch = new Stopwatch();
            watch.Start();
            while (true)
            {
                try
                {
                    if (token.IsCancellationRequested) break;

                    await Task.Delay(Frequency, token);

                    var interval = getInterval();
                    // The interval is re-read each tick, so the period may change at runtime. With
                    // 1000, the checks near 200 to 800 ms skip and the one near 1000 ms runs; zero
                    // or less runs on every tick.
                    if (watch.ElapsedMilliseconds < interval)
                        continue;

                    // The OperationCanceledException thrown here lands in the general catch, and
                    // the next pass then sees the token and leaves without calling error.
                    token.ThrowIfCancellationRequested();
                    var isSuccess = await doIteration(token);
                    if (!isSuccess) break;

                    // Timing restarts after the iteration, so the interval is measured from the
                    // iteration's end, not its start.
                    watch.Restart();
                }
                catch (TaskCanceledException taskCanceled)
                {
                    Messager.LogTrace("[CyclicHelper]",
                        taskCanceled.Message + " " + taskCanceled.StackTrace);
                    error?.Invoke(taskCanceled);
                    break;
                }
                catch (Exception e)
                {
                    Messager.LogDebug("[CyclicHelper]", e.Message + " " + e.StackTrace);
                    watch.Restart();
                }
            }
        }

        /// <summary>
        /// Runs action with frequency
        /// </summary>
        public static async Task Run(Action<CancellationToken> doIteration, Action<Exception> error, Func<int> getInterval,
            CancellationToken token)
        {
            var watch = new Stopwatch();
            watch.Start();
            while (true)
            {
                try
                {
                    if (token.IsCancellationRequested) break;

                    await Task.Delay(Frequency, token);

                    var interval = getInterval();
                    if (watch.ElapsedMilliseconds < interval)
                        continue;

                    token.ThrowIfCancellationRequested();
                    doIteration(token);

                    watch.Restart();
                }
                catch (TaskCanceledException taskCanceled)
                {
                    Messager.LogTrace("[CyclicHelper]",
                        taskCanceled.Message + " " + taskCanceled.StackTrace);
                    error?.Invoke(taskCanceled);
                    break;
                }
                catch (Exception e)
                {
                    Messager.LogDebug("[CyclicHelper]", e.Message + " " + e.StackTrace);
                    watch.Restart();
                }
            }
        }
    }
}
