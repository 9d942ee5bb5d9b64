/*
 * Opens sqlite-net connections, synchronous or asynchronous, to one database file in the app's
 * personal folder; each call creates a new connection that the caller owns.
 */
using System;
using System.IO;
using Net.Shared.Helpers;
using SQLite;
using ElvaTo.Interfaces;

namespace ElvaTo.Lib.Droid.Dependencies
{
    public class SQLiteClient : ISQLite
    {
        const string FILENAME = "ElvaTo.db3";

        public SQLiteAsyncConnection GetAsynchronousConnection()
        {
            string documentsPath = Environment.GetFolderPath(Environment.SpecialFolder.Personal); // Documents folder
            string path = Path.Combine(documentsPath, FILENAME);
            // Both connection kinds pass true, so DateTime values are stored as ticks either way.
            var conn = new SQLiteAsyncConnection(path, true);
            return conn;
        }

        public SQLiteConnection GetSynchronousConnection()
        {
            Messager.LogInfo("[SQLITE]", $"Database name: {FILENAME}");
            string documentsPath = Environment.GetFolderPath(Environment.SpecialFolder.Personal); // Documents folder
            string path = Path.Combine(documentsPath, FILENAME);
            var conn = new SQLiteConnection(path, true);
            return conn;
        }
    }
}
