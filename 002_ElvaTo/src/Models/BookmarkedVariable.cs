using ElvaTo.Core.Const;
using SQLite;

namespace ElvaTo.Models
{
    /// <summary>
    /// A variable bookmarked for the watch list of an account.
    /// </summary>
    public class BookmarkedVariable
    {
        [PrimaryKey, AutoIncrement]
        public int Uid { get; set; }

        public string AccountId { get; set; }

        public string Name { get; set; }

        public VariableTypes Type { get; set; }

        /// <summary>
        /// Set when the server does not know the variable.
        /// </summary>
        [Ignore]
        public bool UnknownVariable { get; set; }
    }
}
