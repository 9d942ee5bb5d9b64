using SQLite;

namespace ElvaTo.Interfaces
{
    /// <summary>
    /// The platform's SQLite database file and connections.
    /// </summary>
    public interface ISQLite
    {
        SQLiteAsyncConnection GetAsynchronousConnection();
        SQLiteConnection GetSynchronousConnection();
    }
}
