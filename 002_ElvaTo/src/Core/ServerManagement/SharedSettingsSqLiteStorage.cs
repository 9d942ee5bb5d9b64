/*
 * Keeps the SharedSettings row in SQLite. The constructor uses a synchronous, unlocked connection
 * to create the table, with a default row, when it is missing. Later reads and writes go through
 * the locked async client, and a read that finds no row inserts a default one and returns it.
 */
using System.Threading.Tasks;

using ElvaTo.Core;
using ElvaTo.Interfaces;
using Xamarin.Forms;

namespace ElvaTo.Core.ServerManagement
{
    public class SharedSettingsSqLiteStorage
    {
        private ISQLite sqLite;

        public SharedSettingsSqLiteStorage()
        {
            this.sqLite = DependencyService.Get<ISQLite>();
            InitDatabase();
        }

        private void InitDatabase()
        {
            using (var db = SQLiteClient.CreateSynchronous(this.sqLite))
            {
                var tableExist = db.CheckTableExistSync<SharedSettings>();
                if (!tableExist)
                {
                    db.ConnectionSync.CreateTable<SharedSettings>();
                    db.ConnectionSync.Insert(new SharedSettings() { IgnoreCertificateErrors = false });
                }
            }
        }

        public async Task<SharedSettings> GetSharedSettings()
        {
            using (var db = await SQLiteClient.CreateAsync(this.sqLite))
            {
                var retval = await db.ConnectionAsync.Table<SharedSettings>().FirstOrDefaultAsync().ConfigureAwait(false);
                if (retval == null)
                {
                    retval = new SharedSettings() { IgnoreCertificateErrors = false };
                    await db.ConnectionAsync.InsertAsync(retval).ConfigureAwait(false);
                }

                return retval;
            }
        }

        /// <summary>
        /// InsertOrReplace replaces the row that has the same primary key as settings, or adds a
        /// new row; the returned count is the number of rows written.
        /// </summary>
        public async Task<int> UpdateSharedSettings(SharedSettings settings)
        {
            using (var db = await SQLiteClient.CreateAsync(this.sqLite))
            {
                return await db.ConnectionAsync.InsertOrReplaceAsync(settings).ConfigureAwait(false);
            }
        }
    }
}
