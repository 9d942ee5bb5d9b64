/*
 * Keeps a keyed set of subscriptions and a periodic polling timer for derived providers, which
 * supply Subscribe and Unsubscribe. AddSubscription stores each subscription under the id that
 * Subscribe returns, marks it RefreshNeeded and makes sure its account has a RequestScheduler.
 * RemoveSubscription drops the entry, discards the account's scheduler once no subscription of
 * that account is left, and then calls Unsubscribe. RunTask and StopTask drive a Device timer
 * through the Running flag and a generation counter. Derived classes hand results to listeners
 * through the two events.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Net.Shared.Helpers;
using ElvaTo.Exceptions;
using ElvaTo.Models;
using Xamarin.Forms;
using System.Runtime.CompilerServices;

namespace ElvaTo.Core
{
    public abstract class BaseProvider<TSubscription, TResult> : IDisposable where TSubscription : SubscriptionBase

    {
        protected abstract string Tag { get; }

        internal readonly AsyncLock Mutex = new AsyncLock();
        internal readonly ConcurrentDictionary<string, TSubscription> Subscriptions = new ConcurrentDictionary<string, TSubscription>();
        private readonly ConcurrentDictionary<string, RequestScheduler> ServerToScheduler = new ConcurrentDictionary<string, RequestScheduler>();

        internal bool Disposed;
        internal bool Running;
        /// <summary>
        /// Raised each time RunTask starts a timer; a timer callback whose captured generation no
        /// longer matches ends itself, so after Stop and Run only the newest timer keeps ticking.
        /// </summary>
        private int timerGeneration;

        /// <summary>
        /// Awaiting Lock gives an IDisposable that holds Mutex until it is disposed;
        /// ConfigureAwait(false) lets the continuation run off the captured context.
        /// </summary>
        internal ConfiguredTaskAwaitable<IDisposable> Lock => Mutex.LockAsync().ConfigureAwait(false);

        public bool IsRunning => !Disposed && Running;

        public event EventHandler<List<TResult>> ValuesReceived;
        public event EventHandler<TResult> ValueReceived;

        public void RunTask(double intervalInSeconds, Action task)
        {
            // A call while a timer is active is ignored, and so is any call after Dispose; after
            // StopTask a new call starts a fresh timer.
            if (Disposed || IsRunning)
                return;

            Messager.LogDebug(Tag, "BaseProvider Run Timer");

            Running = true;
            var generation = ++timerGeneration;

            Device.StartTimer(TimeSpan.FromSeconds(intervalInSeconds), () =>
            {
                // Device.StartTimer fires first after one full interval; returning false here ends
                // the timer before task runs if it was stopped or replaced meanwhile.
                if (!IsRunning || generation != timerGeneration)
                    return false;

                // Errors from task are logged and swallowed, so one failed poll does not end the
                // timer.
                try
                {
                    task();
                }
                catch (Exception ex)
                {
                    Messager.LogWarn(Tag, "Polling timer error: " + ex.Message);
                }

                // Example: Run gives generation 1, Stop, then Run gives generation 2; the old
                // timer's next tick sees 1 != 2 and returns false.
                return IsRunning && generation == timerGeneration;
            });
        }

        public void StopTask()
        {
            Messager.LogDebug(Tag, "BaseProvider Stop Timer");

            // Only the flag is cleared; the timer itself ends on its next tick.
            Running = false;
        }

        public virtual void Dispose()
        {
            // Removal is started through SilentRun; setting Disposed afterwards makes IsRunning
            // false, which ends any timer on its next tick.
            RemoveSubscriptions().SilentRun();

            Messager.LogDebug(Tag, "BaseProvider Dispose");

            Disposed = true;
        }

        protected abstract Task<string> Subscribe(TSubscription subscription);
        protected abstract Task<bool> Unsubscribe(TSubscription subscription);

        protected RequestScheduler FindScheduler(TaldaTec server)
        {
            return FindScheduler(server.Id);
        }

        protected RequestScheduler FindScheduler(string serverId)
        {
            // A missing scheduler is logged as an error, then created and stored, so callers
            // always get a scheduler back.
            if (!ServerToScheduler.TryGetValue(serverId, out var scheduler))
            {
                Messager.LogError(Tag, "RefreshVariables: Normally we must never come here");

                ServerToScheduler[serverId] = scheduler = new RequestScheduler();
            }

            return scheduler;
        }

        public virtual async Task<bool> AddSubscription(TSubscription subscription)
        {
            try
            {
                Messager.LogDebug(Tag, "AddSubscription: Endpoint=" + subscription.Account?.Hostname);

                var result = await Subscribe(subscription);

                // A null or empty id counts as failure; the exception is logged by the catch below
                // and rethrown.
                if (string.IsNullOrEmpty(result))
                    throw new BrareTec("Subscription failed.", new Exception("Subscription failed."));

                subscription.SubscriptionId = result;
                subscription.Status = SubscriptionStatus.RefreshNeeded;

                // TryAdd returns false when the id is already present; then no scheduler is added
                // and false is returned. For an account that already has a scheduler,
                // ServerToScheduler.TryAdd keeps the existing one, so all its subscriptions share
                // it.
                var success = Subscriptions.TryAdd(subscription.SubscriptionId, subscription);

                if (success)
                    ServerToScheduler.TryAdd(subscription.Account.Id, new RequestScheduler());

                Messager.LogDebug(Tag, $"AddSubscription Success={success}: Endpoint={subscription.Account?.Hostname}, Id={subscription.SubscriptionId}");

                return success;
            }
            catch (Exception ex)
            {
                Messager.LogError(Tag, " AddSubscription Failed: Endpoint=" + subscription.Account?.Hostname + ", Error=" + ex.Message);

                throw;
            }
        }

        protected async Task<bool> Resubscribe(TSubscription invalidSubscription)
        {
            try
            {
                Messager.LogDebug(Tag, "Resubscribe: Endpoint=" + invalidSubscription.Account?.Hostname + ", Id=" + invalidSubscription.SubscriptionId);

                // Removal of the old entry is started without awaiting it; AddSubscription then
                // gets a new id and stores the same object under it.
                RemoveSubscription(invalidSubscription).SilentRun();

                var success = await AddSubscription(invalidSubscription);

                Messager.LogDebug(Tag, $"Resubscribe Success={success}");

                return success;
            }
            catch (Exception ex)
            {
                Messager.LogError(Tag, " Resubscribe error: " + ex.Message);

                throw;
            }
        }

        public async Task RemoveSubscriptions()
        {
            // Removals are awaited one after another; enumerating a ConcurrentDictionary while
            // entries are removed does not throw.
            foreach (var subscription in Subscriptions.Values)
            {
                await RemoveSubscription(subscription);
            }
        }

        public Task RemoveSubscriptions(TaldaTec account)
        {
            // Subscriptions whose Account equals the given one under == are removed concurrently.
            return Task.WhenAll(Subscriptions.Values.Where(x => x.Account == account).Select(x => RemoveSubscription(x)));
        }


        protected async Task<bool> RemoveSubscription(TSubscription subscription)
        {
            Messager.LogDebug(Tag, "RemoveSubscription: Endpoint=" + subscription.Account?.Hostname + ", Id=" + subscription.SubscriptionId);

            // Lookup is by SubscriptionId; if it is absent the scheduler map is left alone, but
            // Unsubscribe is still called.
            var success = Subscriptions.TryRemove(subscription.SubscriptionId, out var sub);

            // The account's scheduler is dropped only when this was its last remaining
            // subscription.
            if (success && sub != null && !Subscriptions.Values.Any(s => s.Account == sub.Account))
                ServerToScheduler.TryRemove(sub.Account.Id, out _);

            // The returned value reflects Unsubscribe alone, not whether the entry was in the
            // dictionary.
            success = await Unsubscribe(subscription);

            Messager.LogDebug(Tag, $"RemoveSubscription Success={success}: Endpoint={subscription.Account?.Hostname}, Id={subscription.SubscriptionId}");

            return success;
        }

        protected virtual void OnValuesReceived(List<TResult> e)
        {
            ValuesReceived?.Invoke(this, e);
        }

        protected virtual void OnValueReceived(TResult e)
        {
            ValueReceived?.Invoke(this, e);
        }
    }
}
