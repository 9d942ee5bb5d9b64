/*
 * Stores bookmarked variables per account in an SQLite table and creates that table synchronously
 * when an instance is built. Each method opens its own client on the shared ISQLite and disposes
 * it. Names are trimmed before they are stored or compared, so leading or trailing spaces never
 * make two names differ. Add caps each account at 100 entries and skips duplicates. AreBookmarked
 * checks many names in batched queries.
 */
using SQLite;
using Net.Shared;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ElvaTo.Interfaces;
using ElvaTo.Models;
using ElvaTo.Resources;
using ElvaTo.Core.ServerManagement;

namespace ElvaTo.Core
{
    public class BookmarkStorage : IBookmarkStorage, IDisposable
    {
        private ISQLite sqLite;
        /// <summary>
        /// The parameterless constructor resolves ISQLite from Kernel; the internal one takes it
        /// directly.
        /// </summary>
        public BookmarkStorage() : this(Kernel.Get<ISQLite>(true))
        {
        }

        internal BookmarkStorage(ISQLite sqlite)
        {
            sqLite = sqlite;
            InitDatabase();
        }

        private void InitDatabase()
        {
            // An existing table is left as it is; only a missing one is created.
            using (var sql = SQLiteClient.CreateSynchronous(sqLite))
            {
                if (!sql.CheckTableExistSync<BookmarkedVariable>())
                {
                    sql.ConnectionSync.CreateTable<BookmarkedVariable>();
                }
            }
        }

        public async Task<List<BookmarkedVariable>> GetFavorites(string accountId)
        {
            using (var db = await SQLiteClient.CreateAsync(sqLite))
            {
                return await db.ConnectionAsync.Table<BookmarkedVariable>().Where(x => x.AccountId == accountId).ToListAsync();
            }
        }

        public async Task Add(BookmarkedVariable favorite)
        {
            using (var db = await SQLiteClient.CreateAsync(sqLite))
            {
                // A null or empty AccountId throws ArgumentException, so nothing is stored without
                // an account.
                if (string.IsNullOrEmpty(favorite.AccountId))
                    throw new System.ArgumentException("AccountId is not defined");

                // The caller's object is changed in place, so the stored name and the duplicate
                // check both use the trimmed value.
                favorite.Name = favorite.Name?.Trim();

                var count = await db.ConnectionAsync.Table<BookmarkedVariable>().Where(q => q.AccountId == favorite.AccountId).CountAsync();

                // The limit is checked before duplicates: with 100 rows stored even an already
                // bookmarked name throws, while with 99 rows a new name becomes the 100th.
                if (count >= 100)
                    throw new System.Exception(string.Format(AppResources.ExceptionMaxWatchListVariables, 100));

                var existing = await db.ConnectionAsync.Table<BookmarkedVariable>().Where(q => q.Name == favorite.Name && q.AccountId == favorite.AccountId).FirstOrDefaultAsync();

                // A row with the same trimmed name and account already exists, so the call returns
                // without inserting.
                if (existing != null)
                    return;

                await db.InsertAsync(favorite).ConfigureAwait(false);
            }
        }

        public async Task Remove(string accountId, IEnumerable<string> favorites)
        {
            using (var db = await SQLiteClient.CreateAsync(sqLite))
            {
                foreach (var variableName in favorites)
                {
                    var trimmedVariableName = variableName?.Trim();

                    // At most one row is deleted per name; names with no matching row are skipped.
                    var existVariable = await db.ConnectionAsync.Table<BookmarkedVariable>().Where(q => q.Name == trimmedVariableName && q.AccountId == accountId).FirstOrDefaultAsync();

                    if (existVariable != null)
                    {
                        await db.DeleteAsync(existVariable).ConfigureAwait(false);
                    }
                }
            }
        }

        public async Task<bool> IsBookmarked(BookmarkedVariable obj)
        {
            using (var db = await SQLiteClient.CreateAsync(sqLite))
            {
                // Like Add, this trims the caller's object in place before comparing.
                obj.Name = obj.Name?.Trim();
                return await db.ConnectionAsync.Table<BookmarkedVariable>().Where(q => q.Name == obj.Name && q.AccountId == obj.AccountId).FirstOrDefaultAsync() != null;
            }
        }

        public async Task<Dictionary<string, bool>> AreBookmarked(IList<BookmarkedVariable> objects)
        {
            // Null or empty input returns an empty dictionary without opening a connection.
            if (objects == null || objects.Count == 0)
                return new Dictionary<string, bool>();

            using (var db = await SQLiteClient.CreateAsync(sqLite))
            {
                //Remove trailing and leading whitespaces
                var names = objects.Select(x => x.Name?.Trim()).Where(x => x != null).Distinct().ToList();

                // Accounts are gathered from all objects, so the query can match a name under
                // another listed account; the final lookup pairs each name with its own account.
                var accounts = objects.Select(x => x.AccountId).Where(x => x != null).Distinct().ToList();

                //Query for small parts to not exceed query length limit
                var selection = new List<BookmarkedVariable>();

                // Example: 1200 distinct names are queried in three batches of 500, 500 and 200.
                for (int i = 0; i < names.Count; i += 500)
                {
                    var selectedNames = names.Skip(i).Take(500).ToList();
                    selection.AddRange(await db.ConnectionAsync.Table<BookmarkedVariable>().Where(x => selectedNames.Contains(x.Name) && accounts.Contains(x.AccountId)).ToListAsync());
                }

                // Keys are trimmed names, with null names becoming an empty key; two objects with
                // the same trimmed name share one entry, true if any of them is bookmarked.
                return objects?.GroupBy(x => x.Name?.Trim() ?? string.Empty).ToDictionary(g => g.Key, g => g.Any(x => selection.Any(q => q.Name == x.Name?.Trim() && q.AccountId == x.AccountId)));
            }
        }

        /// <summary>
        /// Nothing to release, because each method disposes its own client.
        /// </summary>
        public void Dispose()
        {
        }
    }
}
