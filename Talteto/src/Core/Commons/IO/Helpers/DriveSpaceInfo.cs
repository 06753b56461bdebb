/*
 * Holds a directory string and three unsigned 64-bit byte counts, with no logic of its own.
 */
namespace Talteto.Core.Commons.IO.Helpers
{
    public class DriveSpaceInfo
    {
        public string Directory { get; set; }

        public ulong FreeBytesAvailable { get; set; }
        public ulong TotalNumberOfBytes { get; set; }
        public ulong TotalNumberOfFreeBytes { get; set; }

    }
}
