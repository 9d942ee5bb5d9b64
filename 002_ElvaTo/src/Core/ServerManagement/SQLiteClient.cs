/*
 * Wraps one SQLite connection per use. An asynchronous client is serialized by a process-wide
 * async lock, while a synchronous client takes no lock. CreateAsync waits for the static lock and
 * keeps it in LocalLock until Dispose, so each async client must be disposed before the next one
 * can be created. Insert and update recover from a schema mismatch by dropping and recreating the
 * entity's table, which discards its rows, and then writing the item again.
 */
using System;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;

using Net.Shared.Helpers;
using SQLite;
using ElvaTo.Core;
using ElvaTo.Interfaces;

namespace ElvaTo.Core.ServerManagement
{
    public class SQLiteClient : IDisposable
    {
        /// <summary>
        /// Shared by every instance; only CreateAsync and outside callers of Lock take it.
        /// </summary>
        private static readonly AsyncLock Mutex = new AsyncLock();

        private SQLiteClient()
        {
        }

        public System.IDisposable LocalLock { get; private set; }

        public SQLiteAsyncConnection ConnectionAsync { get; private set; }

        public SQLiteConnection ConnectionSync { get; private set; }

        /// <summary>
        /// Each read starts a new wait for the lock; the awaited result is a handle that releases
        /// the lock when it is disposed.
        /// </summary>
        public static ConfiguredTaskAwaitable<System.IDisposable> Lock => Mutex.LockAsync().ConfigureAwait(false);

        /// <summary>
        /// Throws NotSupportedException for a null platform SQLite service. The lock is taken
        /// before the connection is obtained and stays held until Dispose.
        /// </summary>
        public static async Task<SQLiteClient> CreateAsync(ISQLite sqlite)
        {
            if (sqlite == null)
            {
                throw new System.NotSupportedException();
            }

            var retval = new SQLiteClient();
            retval.LocalLock = await Lock;
            retval.ConnectionAsync = sqlite.GetAsynchronousConnection();
            return retval;
        }

        /// <summary>
        /// Takes no lock, so LocalLock stays null, Dispose does nothing and synchronous use is not
        /// serialized against async clients.
        /// </summary>
        public static SQLiteClient CreateSynchronous(ISQLite sqlite)
        {
            if (sqlite == null)
            {
                throw new System.NotSupportedException();
            }

            var retval = new SQLiteClient();
            retval.ConnectionSync = sqlite.GetSynchronousConnection();
            return retval;
        }

        public async Task<bool> CheckTableExistAsync<T>(CancellationToken token) where T : class
        {
            try
            {
                token.ThrowIfCancellationRequested();
                // sqlite_master lists the database's tables. The class name is passed as a
                // parameter, so the table is found only when it is named after the class.
                var command = "SELECT COUNT(*) FROM sqlite_master WHERE type='table' AND name=?";
                var rows = await this.ConnectionAsync.ExecuteScalarAsync<int>(command, typeof(T).Name);
                return rows > 0;
            }
            catch (SQLiteException ex)
            {
                // Query errors are logged and reported as a missing table rather than thrown; a
                // cancelled token still throws.
                Messager.LogError("[SQLITE]", ex);
                return false;
            }
        }

        public bool CheckTableExistSync<T>() where T : class
        {
            try
            {
                var command = "SELECT COUNT(*) FROM sqlite_master WHERE type='table' AND name=?";
                var rows = this.ConnectionSync.ExecuteScalar<int>(command, typeof(T).Name);
                return rows > 0;
            }
            catch (SQLiteException ex)
            {
                Messager.LogError("[SQLITE]", ex);
                return false;
            }
        }

        /// <summary>
        /// On a missing-column error the table is rebuilt from T's current mapping and the insert
        /// is tried once more; a second failure, or any other SQLite error, propagates.
        /// </summary>
        public async Task InsertAsync<T>(T item) where T : new()
        {
            try
            {
                await this.ConnectionAsync.InsertAsync(item);
            }
            catch (SQLiteException ex)
            {
                //-SQLiteException: Error:  has no column named 
                if (await this.HandleSchemaChangeAsync<T>(ex))
                {
                    Messager.LogDebug("[SQLITE]", ex, "SCHEMA CHANGED:");
                    //try inserting again
                    await this.ConnectionAsync.InsertAsync(item);
                }
                else
                    throw;
            }
        }

        public async Task UpdateAsync<T>(T item) where T : new()
        {
            try
            {
                await this.ConnectionAsync.UpdateAsync(item);
            }
            catch (SQLiteException ex)
            {
                //-SQLiteException: Error:  has no column named 
                if (await this.HandleSchemaChangeAsync<T>(ex))
                {
                    // The rebuilt table is empty, so the item is written with an insert.
                    Messager.LogDebug("[SQLITE]", ex, "SCHEMA CHANGED:");
                    //try inserting again
                    await this.ConnectionAsync.InsertAsync(item);
                }
                else
                    throw;
            }
        }

        /// <summary>
        /// Errors are not rethrown. After logging, a column mismatch rebuilds the table, and any
        /// other SQLite error is dropped.
        /// </summary>
        public async Task DeleteAsync<T>(T item) where T : new()
        {
            try
            {
                await this.ConnectionAsync.DeleteAsync(item).ConfigureAwait(false);
            }
            catch (SQLiteException ex)
            {
                //-SQLiteException: Error:  has no column named 
                Messager.LogDebug("[SQLITE]", ex, "SCHEMA CHANGED:");
                await this.HandleSchemaChangeAsync<T>(ex);
            }
        }

        /// <summary>
        /// Releases the static lock held by an async client so the next CreateAsync can proceed;
        /// the connection itself is not closed here.
        /// </summary>
        public void Dispose()
        {
            this.LocalLock?.Dispose();
        }

        private bool HandleSchemaChange<T>(SQLiteException ex)
        {
            //-SQLiteException: Error:  has no column named 
            if (ex.Message.ToLower().Contains("has no column") || ex.Message.ToLower().Contains("no such column"))
            {
                this.ConnectionSync.DropTable<T>();
                this.ConnectionSync.CreateTable<T>();
                return true;
            }
            return false;
        }

        /// <summary>
        /// Recognizes the missing-column error by its message text, ignoring case, then drops and
        /// recreates T's table, losing every row it held.
        /// </summary>
        private async Task<bool> HandleSchemaChangeAsync<T>(SQLiteException ex) where T : new()
        {
            //-SQLiteException: Error:  has no column named 
            if (ex.Message.ToLower().Contains("has no column") || ex.Message.ToLower().Contains("no such column"))
            {

                await this.ConnectionAsync.DropTableAsync<T>();
                await this.ConnectionAsync.CreateTableAsync<T>();
                return true;
            }
            return false;
        }
    }
}
