/*
 * Row type for a SQLite table, whose Uid primary key the database assigns on insert.
 */
using SQLite;

namespace ElvaTo.Models
{
    public class TrendDatabaseVariable
    {
        [PrimaryKey, AutoIncrement]
        public int Uid { get; set; }

        public string Name { get; set; }

        public string AccountId { get; set; }
    }
}
