using System;
using System.Collections.Generic;
using System.Threading;
using ElvaTo.Authentication.Interfaces;
using ElvaTo.Core.ServerManagement;
using ElvaTo.Interfaces;
using ElvaTo.Models;

namespace ElvaTo.Authentication.Dependencies
{
    /// <summary>
    /// The app's own account store, used when no account manager app is installed: each account
    /// is a row of the SQLite database, its refresh token included.
    /// </summary>
    public class AccountsSqLiteStorage : IAccounts
    {
        private readonly ISQLite _sqLite;

        public event Action AccountsUpdated;

        public AccountsSqLiteStorage(ISQLite sqLite)
        {
            _sqLite = sqLite;
            using (var sql = SQLiteClient.CreateSynchronous(_sqLite))
                sql.ConnectionSync.CreateTable<TaldaTec>();
        }

        private void Write(Action<SQLite.SQLiteConnection> action)
        {
            using (var sql = SQLiteClient.CreateSynchronous(_sqLite))
                action(sql.ConnectionSync);
            AccountsUpdated?.Invoke();
        }

        public void CreateAccount(TaldaTec server, CancellationToken token) => Write(db => db.InsertOrReplace(server));

        public void EditAccount(TaldaTec server, CancellationToken token) => Write(db => db.InsertOrReplace(server));

        public void RemoveAccount(TaldaTec server, CancellationToken token) => Write(db => db.Delete<TaldaTec>(server.Id));

        /// <summary>
        /// Every stored account belongs to this app, whatever the client id.
        /// </summary>
        public IList<TaldaTec> GetAccounts(string clientId)
        {
            using (var sql = SQLiteClient.CreateSynchronous(_sqLite))
                return sql.ConnectionSync.Table<TaldaTec>().ToList();
        }
    }
}
