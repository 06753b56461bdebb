// Stand-in for the maker's AbDownloader library (not served by any registry): keeps a download's state in an XML file.
using System;
using System.IO;
using System.Xml.Serialization;
using AbDownloader.Data;

namespace AbDownloader.Core
{
    public static class DownloadStateSerializer
    {
        /// <summary>The XML form of a download: its data (the URL as text) and its state.</summary>
        [XmlRoot("Download")]
        public class StoredDownload
        {
            public string Url { get; set; }
            public string FileDirectory { get; set; }
            public string FileName { get; set; }
            public bool Overwrite { get; set; }
            public DownloadItemState State { get; set; }
        }

        private static readonly XmlSerializer Serializer = new XmlSerializer(typeof(StoredDownload));

        public static void Serialize(IDownloadItem item, string path)
        {
            var stored = new StoredDownload
            {
                Url = item.DownloadData.DownloadLocation?.AbsoluteUri,
                FileDirectory = item.DownloadData.FileDirectory,
                FileName = item.DownloadData.FileName,
                Overwrite = item.DownloadData.Overwrite,
                State = item.State
            };
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path)));
            using (var stream = File.Create(path))
                Serializer.Serialize(stream, stored);
        }

        public static IDownloadItem Deserialize(string path)
        {
            StoredDownload stored;
            using (var stream = File.OpenRead(path))
                stored = (StoredDownload)Serializer.Deserialize(stream);
            var data = new DownloadItemData(new Uri(stored.Url), stored.FileDirectory, stored.FileName, stored.Overwrite);
            return new DownloadItem(data, stored.State);
        }
    }
}
