using SQLite.Net.Attributes;

namespace Talteto.Core.Storage.Models
{
    /// <summary>
    /// One row of version and location data for the stored file.
    /// </summary>
    public class StorageMetaInformation
    {
        /// <summary>
        /// MajorVersion is the primary key, so it identifies the row. It is not auto-incremented,
        /// so the version given on insert is the one stored.
        /// </summary>
        [PrimaryKey]
        public long MajorVersion { get; set; }
        public long MinorVersion { get; set; }
        public string CurrentVersionString { get; set; }
        public string Directory { get; set; }
    }
}
