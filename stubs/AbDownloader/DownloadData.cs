// Stand-in for the maker's AbDownloader library (not served by any registry): what is downloaded, and how it went.
using System;
using System.IO;

namespace AbDownloader.Data
{
    public enum DownloadState
    {
        /// <summary>Not started yet.</summary>
        None,
        Downloading,
        Succeeded,
        /// <summary>Stopped on request.</summary>
        Stopped,
        Error,
        /// <summary>The server has no such file (HTTP 404).</summary>
        NotFound,
        /// <summary>The server could not be reached (name, connection, timeout).</summary>
        UrlNotReachable,
        /// <summary>The file arrived but is not what was expected.</summary>
        ValidationFailed
    }

    /// <summary>Where a download comes from and where its file goes.</summary>
    public class DownloadItemData
    {
        public DownloadItemData(Uri downloadLocation, string fileDirectory, string fileName, bool overwrite)
        {
            DownloadLocation = downloadLocation;
            FileDirectory = fileDirectory;
            FileName = fileName;
            Overwrite = overwrite;
        }

        /// <summary>The URL the file is downloaded from.</summary>
        public Uri DownloadLocation { get; }

        public string FileDirectory { get; }

        public string FileName { get; }

        /// <summary>True: a file already at FileDestination is replaced; false: it counts as downloaded.</summary>
        public bool Overwrite { get; }

        public string FileDestination => Path.Combine(FileDirectory, FileName);
    }

    /// <summary>How far a download got.</summary>
    public class DownloadItemState
    {
        public DownloadState State { get; set; }

        public long BytesReceived { get; set; }

        /// <summary>-1 while the size is unknown.</summary>
        public long TotalBytes { get; set; } = -1;

        public string ErrorMessage { get; set; }
    }
}
