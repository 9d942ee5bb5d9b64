/*
 * Loads stored alarms into a bindable list for the inbox and reports progress through bindable
 * status, error and loading values. InitializeAsync, which RefreshAsync only delegates to, takes a
 * lock shared by all instances, clears the list, refills it from storage on the main thread, and
 * then raises AlarmsUpdated with a copy of the list. Read passes a mark-as-read request to storage
 * and leaves the list alone. A failure while loading is stored in Error and reported as a false
 * result instead of being thrown.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Net.Shared;
using Net.Shared.Helpers;
using Xamarin.Essentials;
using Net.Shared.Property;
using ElvaTo.Alarming.Interfaces;
using ElvaTo.Alarming.Inbox.Interfaces;
using ElvaTo.Models;
using ElvaTo.WebServices.RealtimeAlarm.Models;
using ElvaTo.Resources;

namespace ElvaTo.Alarming.Inbox.Dependencies
{
    public class AlarmInboxReader : IAlarmReader, IDisposable
    {
        /// <summary>
        /// Static, so reloads from every reader instance are serialized, not just reloads from one
        /// instance.
        /// </summary>
        private static readonly AsyncLock RefreshMutex = new AsyncLock();

        private IAlarmingStorage _storage;

        public event EventHandler<List<Alarm>> AlarmsUpdated;

        public ValueProperty<string> Status { get; set; }
        public ValueProperty<string> Error { get; set; }
        public ValueProperty<bool> IsLoading { get; set; }

        // alarms to display
        public ObservableCollection<Alarm> Alarms { get; set; }

        // unread alarms
        public ValueProperty<int> UnreadAlarms { get; set; }

        public TaldaTec Account { get; set; }

        #region Constructors

        /// <summary>
        /// Resolves the storage from the Kernel container.
        /// </summary>
        public AlarmInboxReader()
            : this(Kernel.Get<IAlarmingStorage>(true))
        {
        }

        public AlarmInboxReader(IAlarmingStorage storage)
        {
            _storage = storage;
            Status = new ValueProperty<string>();
            Error = new ValueProperty<string>();
            UnreadAlarms = new ValueProperty<int>();
            Alarms = new ObservableCollection<Alarm>();
            // Starts as true so bindings show a loading state before the first InitializeAsync
            // finishes.
            IsLoading = new ValueProperty<bool>(true);
        }

        #endregion

        /// <summary>
        /// Each read of this property starts a new lock request. Because of ConfigureAwait(false),
        /// code after acquiring the lock may run off the UI thread, which is why the list is only
        /// changed through MainThread calls.
        /// </summary>
        private static ConfiguredTaskAwaitable<IDisposable> AlarmsRefreshLock => RefreshMutex.LockAsync().ConfigureAwait(false);

        public async Task<bool> InitializeAsync()
        {
            try
            {
                using (await AlarmsRefreshLock)
                {
                    IsLoading.Value = true;
                    Status.Value = AppResources.LabelSubscribingToAlarms;

                    // Seeded with whether the list held items before clearing, so emptying a list
                    // still fires AlarmsUpdated. For example, 3 old items and 0 stored alarms fire
                    // the event with an empty list.
                    bool updated = Alarms.Count > 0;
                    await MainThread.InvokeOnMainThreadAsync(() => Alarms.Clear());

                    // Load alarms from storage 
                    var storedAlarms = await _storage.Get();
                    await MainThread.InvokeOnMainThreadAsync(() =>
                    {
                        foreach (var alarm in storedAlarms)
                        {
                            Alarms.Add(alarm);
                            updated = true;
                        }
                    });

                    if (updated)
                    {
                        // ToList hands subscribers a snapshot that does not change with later
                        // edits to Alarms.
                        AlarmsUpdated?.Invoke(this, Alarms.ToList());
                    }

                    // The zero-unread label replaces the subscribing label only when nothing was
                    // loaded. Otherwise Status keeps the subscribing text.
                    if (!Alarms.Any())
                    {
                        Status.Value = AppResources.LabelZeroUnreadAlarms;
                    }

                    IsLoading.Value = false;
                }

                return true;
            }
            catch (Exception error)
            {
                // Only the message is kept, and the using block has already released the lock by
                // this point.
                Error.Value = error.Message;
                return false;
            }
        }

        #region Methods

        public async Task<bool> Read(string modelUniqueId)
        {
            var result = await _storage.MarkAsRead(modelUniqueId);
            return result;
        }


        public async Task<bool> RefreshAsync()
        {
            // try and initialize
            var success = await InitializeAsync();

            return success;
        }

        #endregion

        public void Dispose()
        {
        }
    }
}
