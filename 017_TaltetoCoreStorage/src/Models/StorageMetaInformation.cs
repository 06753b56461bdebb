using SQLite.Net.Attributes;

namespace Talteto.Core.Storage.Models
{
    /// <summary>
    /// One row of version and location data for the stored file.
    /// </summary>
    public class StorageMetaInformation
    {
        /// <summary>
        /// MajorVersion is both the primary key and auto-incremented, so it identifies the row.
        /// </summary>
        [PrimaryKey][AutoIncrement]
        public long MajorVersion { get; set; }
        public long MinorVersion { get; set; }
        public string CurrentVersionString { get; set; }
        public string Directory { get; set; }
    }
}
