/*
 * Keeps a local alarm inbox in SQLite and reports changes to it through events. Both constructors
 * create the Alarm table on the spot if it is missing, so the storage works even if
 * InitializeAsync is never called. Save filters out duplicates, writes the rest, and only then
 * raises AlarmsAdded and AlarmsHandled with the unread entries. MarkAsRead raises AlarmRead, and
 * UnreadAlarms counts what is still unread. Every method opens its own connection and disposes it
 * before returning, so no connection is shared between calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Net.Shared;
using ElvaTo.Alarming.Inbox.Interfaces;
using ElvaTo.Core.ServerManagement;
using ElvaTo.Interfaces;
using ElvaTo.WebServices.RealtimeAlarm.Models;

namespace ElvaTo.Alarming.Inbox.Dependencies
{
    /// <summary>
    /// Alarm inbox kept in the local SQLite database. Alarms already stored (same time, value,
    /// code, variable and source) are not stored twice; new ones start unread. Entries removed
    /// from the list are stored read (the inbox drops their alarm) and are not reported as new.
    /// </summary>
    public class AlarmingSqLiteStorage : IAlarmingStorage
    {
        private readonly ISQLite sqLite;

        public event EventHandler AlarmRead;
        public event EventHandler<List<Alarm>> AlarmsAdded;
        public event EventHandler<List<Alarm>> AlarmsHandled;

        /// <summary>
        /// Resolves the SQLite dependency through Kernel.Get and then runs the same setup as the
        /// internal constructor.
        /// </summary>
        public AlarmingSqLiteStorage() : this(Kernel.Get<ISQLite>(true))
        {
        }

        internal AlarmingSqLiteStorage(ISQLite sqlite)
        {
            sqLite = sqlite;
            // The table check runs synchronously here, so the table exists before any async method
            // can query it.
            using (var sql = SQLiteClient.CreateSynchronous(sqLite))
            {
                if (!sql.CheckTableExistSync<Alarm>())
                    sql.ConnectionSync.CreateTable<Alarm>();
            }
        }

        /// <summary>
        /// Repeats the constructor's table check and always returns true once it completes.
        /// </summary>
        public async Task<bool> InitializeAsync(CancellationToken token)
        {
            using (var db = await SQLiteClient.CreateAsync(sqLite))
            {
                if (!await db.CheckTableExistAsync<Alarm>(token))
                    await db.ConnectionAsync.CreateTableAsync<Alarm>();
                return true;
            }
        }

        public async Task<IList<Alarm>> Get()
        {
            using (var db = await SQLiteClient.CreateAsync(sqLite))
            {
                // Sorted by Timestamp ascending, so the oldest alarm comes first.
                return await db.ConnectionAsync.Table<Alarm>().OrderBy(x => x.Timestamp).ToListAsync();
            }
        }

        public Task<int> Save(params Alarm[] alarms) => Save((IEnumerable<Alarm>)alarms);

        /// <summary>
        /// Returns how many entries were stored; the new alarms among them are reported through
        /// AlarmsAdded and AlarmsHandled.
        /// </summary>
        public async Task<int> Save(IEnumerable<Alarm> alarms)
        {
            var added = new List<Alarm>();
            using (var db = await SQLiteClient.CreateAsync(sqLite))
            {
                foreach (var alarm in alarms)
                {
                    var sourceId = alarm.SourceId;
                    var time = alarm.Timestamp;
                    // Only rows with the same source and timestamp can be equal to this alarm, so
                    // the query narrows the candidates before the full equality check.
                    var stored = await db.ConnectionAsync.Table<Alarm>().Where(x => x.SourceId == sourceId && x.Timestamp == time).ToListAsync();
                    // The check against added also skips a second copy that appears within the
                    // same batch, not only one that was stored earlier.
                    if (stored.Contains(alarm) || added.Contains(alarm))
                        continue;
                    // An alarm that is not a duplicate but reuses an Id already in the table gets
                    // a fresh GUID, so the insert does not collide with the unrelated stored row.
                    if (await db.ConnectionAsync.FindAsync<Alarm>(alarm.Id) != null)
                        alarm.Id = Guid.NewGuid().ToString();
                    // This changes the caller's alarm objects, as the Id change above does.
                    alarm.Unread = !alarm.RemovedFromList;
                    await db.InsertAsync(alarm);
                    added.Add(alarm);
                }
            }
            // The events fire only after the connection is disposed. They leave out entries stored
            // read, which still count in the returned number.
            var news = added.Where(x => x.Unread).ToList();
            if (news.Count > 0)
            {
                AlarmsAdded?.Invoke(this, news);
                AlarmsHandled?.Invoke(this, news);
            }
            return added.Count;
        }

        public async Task DeleteAlarms(string host, IProgress<double> progress = null)
        {
            using (var db = await SQLiteClient.CreateAsync(sqLite))
            {
                var alarms = await db.ConnectionAsync.Table<Alarm>().Where(x => x.SourceId == host).ToListAsync();
                // Progress is the fraction of alarms deleted so far: with 4 alarms it reports
                // 0.25, 0.5, 0.75 and 1.
                for (var i = 0; i < alarms.Count; i++)
                {
                    await db.DeleteAsync(alarms[i]);
                    progress?.Report((i + 1) / (double)alarms.Count);
                }
            }
            // This final report of 1 means a host with no alarms still ends its progress at 1.
            progress?.Report(1);
        }

        public async Task<bool> MarkAsRead(string id)
        {
            using (var db = await SQLiteClient.CreateAsync(sqLite))
            {
                var alarm = await db.ConnectionAsync.FindAsync<Alarm>(id);
                // An unknown id changes nothing and raises no AlarmRead.
                if (alarm == null)
                    return false;
                alarm.Unread = false;
                await db.UpdateAsync(alarm);
            }
            // The event is raised after the connection is disposed, so handlers can open their
            // own.
            AlarmRead?.Invoke(this, System.EventArgs.Empty);
            return true;
        }

        public async Task<int> UnreadAlarms()
        {
            using (var db = await SQLiteClient.CreateAsync(sqLite))
            {
                return await db.ConnectionAsync.Table<Alarm>().CountAsync(x => x.Unread == true);
            }
        }
    }
}
