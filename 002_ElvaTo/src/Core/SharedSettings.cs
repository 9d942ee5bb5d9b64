/*
 * SQLite row holding app settings, keyed by an auto-incremented integer.
 */
using SQLite;

namespace ElvaTo.Core
{
    public class SharedSettings
    {
        [PrimaryKey, AutoIncrement]
        public int Uid { get; set; }

        public bool IgnoreCertificateErrors { get; set; }
    }
}
