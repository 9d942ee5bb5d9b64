/*
 * Stores per-account trend variable names in the TrendDatabaseVariable SQLite table. The
 * constructor creates the table synchronously if it is missing. Each operation then opens and
 * disposes its own connection through SQLiteClient, so no connection is held between calls. Add
 * and both Remove overloads turn any exception into a false result, while Get lets exceptions
 * reach the caller.
 */
using SQLite;
using ElvaTo.Interfaces;
using ElvaTo.Core.ServerManagement;
using ElvaTo.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace ElvaTo.Core
{
    public class TrendStorage : ITrendStorage
    {
        private ISQLite sqLite;

        /// <summary>
        /// Resolves the ISQLite service from the shared kernel; the internal constructor takes it
        /// directly.
        /// </summary>
        public TrendStorage()
            : this(Net.Shared.Kernel.Get<ISQLite>(true))
        {
        }

        internal TrendStorage(ISQLite sqlite)
        {
            this.sqLite = sqlite;
            InitDatabase();
        }

        private void InitDatabase()
        {
            using (var db = SQLiteClient.CreateSynchronous(this.sqLite))
            {
                var tableExists = db.CheckTableExistSync<TrendDatabaseVariable>();

                if (!tableExists)
                    db.ConnectionSync.CreateTable<TrendDatabaseVariable>(CreateFlags.None);
            }
        }

        /// <summary>
        /// Writes one row per call; the result is false only when an exception occurred.
        /// </summary>
        public async Task<bool> Add(string accountId, string variable)
        {
            try
            {
                var trendVariable = new TrendDatabaseVariable
                {
                    AccountId = accountId,
                    Name = variable
                };

                using (var db = await SQLiteClient.CreateAsync(this.sqLite))
                {
                    await db.InsertAsync(trendVariable).ConfigureAwait(false);
                }

                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Deletes only the first row matching both name and account, and still returns true when
        /// nothing matched.
        /// </summary>
        public async Task<bool> Remove(string accountId, string variable)
        {
            try
            {
                using (var db = await SQLiteClient.CreateAsync(this.sqLite))
                {
                    var deleteObject = await db.ConnectionAsync.Table<TrendDatabaseVariable>().Where(q => q.Name == variable && q.AccountId == accountId).FirstOrDefaultAsync();

                    if (deleteObject != null)
                        await db.DeleteAsync(deleteObject).ConfigureAwait(false);
                }

                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }


        /// <summary>
        /// Deletes every row of the account whose name is in the list, one delete per row; an empty
        /// list deletes nothing and returns true.
        /// </summary>
        public async Task<bool> Remove(string accountId, IList<string> variables)
        {
            try
            {
                using (var db = await SQLiteClient.CreateAsync(this.sqLite))
                {
                    var objects = await db.ConnectionAsync.Table<TrendDatabaseVariable>().Where(q => variables.Contains(q.Name) && q.AccountId == accountId).ToListAsync();

                    foreach (var deleteObject in objects)
                    {
                        await db.DeleteAsync(deleteObject);
                    }
                }

                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }


        public async Task<IList<TrendDatabaseVariable>> Get(string accountId)
        {
            using (var db = await SQLiteClient.CreateAsync(this.sqLite))
            {
                return await db.ConnectionAsync.Table<TrendDatabaseVariable>().Where(x => x.AccountId == accountId).ToListAsync();
            }
        }

        /// <summary>
        /// There is nothing to release, since no connection outlives a single method.
        /// </summary>
        public void Dispose()
        {
            return;
        }
    }
}
