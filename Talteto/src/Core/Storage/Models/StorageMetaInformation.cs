/*
 * Maps to a table that SQLiteDatabase keeps as a single row of version and directory data.
 */
namespace Talteto.Core.Storage.Models
{
    public class StorageMetaInformation
    {
        public long MajorVersion { get; set; }
        public long MinorVersion { get; set; }
        public string CurrentVersionString { get; set; }
        public string Directory { get; set; }
    }
}
