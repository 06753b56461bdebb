// Stand-in for the maker's AbDownloader library (not served by any registry): downloads one file.
using System;
using System.ComponentModel;
using System.IO;
using System.Net;
using System.Threading.Tasks;
using AbDownloader.Data;

namespace AbDownloader.Core
{
    public delegate void DownloadStoppedHandler(IDownloadItem sender, EventArgs e);

    public interface IDownloadItem
    {
        DownloadItemData DownloadData { get; }

        DownloadItemState State { get; }

        /// <summary>Raised once the download ended, whatever the outcome (State.State says which).</summary>
        event DownloadStoppedHandler Stopped;

        /// <summary>Starts the download; the task completes when it stopped.</summary>
        Task DownloadAsync();
    }

    /// <summary>Downloads DownloadLocation to FileDestination with a WebClient (to "&lt;file&gt;.part", moved on success).</summary>
    public class DownloadItem : IDownloadItem
    {
        public DownloadItem(DownloadItemData downloadData)
            : this(downloadData, new DownloadItemState())
        {
        }

        public DownloadItem(DownloadItemData downloadData, DownloadItemState state)
        {
            DownloadData = downloadData ?? throw new ArgumentNullException(nameof(downloadData));
            State = state ?? new DownloadItemState();
        }

        public DownloadItemData DownloadData { get; }

        public DownloadItemState State { get; }

        public event DownloadStoppedHandler Stopped;

        public async Task DownloadAsync()
        {
            var destination = DownloadData.FileDestination;
            if (File.Exists(destination) && !DownloadData.Overwrite)
            {
                Stop(DownloadState.Succeeded, null);
                return;
            }

            var partFile = destination + ".part";
            State.State = DownloadState.Downloading;
            State.ErrorMessage = null;
            try
            {
                Directory.CreateDirectory(DownloadData.FileDirectory);
                using (var client = new WebClient())
                {
                    client.DownloadProgressChanged += (sender, e) =>
                    {
                        State.BytesReceived = e.BytesReceived;
                        State.TotalBytes = e.TotalBytesToReceive;
                    };
                    await client.DownloadFileTaskAsync(DownloadData.DownloadLocation, partFile).ConfigureAwait(false);
                }
                if (File.Exists(destination))
                    File.Delete(destination);
                File.Move(partFile, destination);
                Stop(DownloadState.Succeeded, null);
            }
            catch (Exception ex)
            {
                TryDelete(partFile);
                Stop(Classify(ex), ex.Message);
            }
        }

        private static DownloadState Classify(Exception exception)
        {
            if (exception is WebException web)
            {
                if (web.Status == WebExceptionStatus.RequestCanceled)
                    return DownloadState.Stopped;
                if (web.Response is HttpWebResponse response && response.StatusCode == HttpStatusCode.NotFound)
                    return DownloadState.NotFound;
                if (web.Status == WebExceptionStatus.NameResolutionFailure || web.Status == WebExceptionStatus.ConnectFailure
                    || web.Status == WebExceptionStatus.Timeout || web.Status == WebExceptionStatus.ProxyNameResolutionFailure)
                    return DownloadState.UrlNotReachable;
            }
            if (exception is OperationCanceledException)
                return DownloadState.Stopped;
            return DownloadState.Error;
        }

        private void Stop(DownloadState state, string errorMessage)
        {
            State.State = state;
            State.ErrorMessage = errorMessage;
            Stopped?.Invoke(this, EventArgs.Empty);
        }

        private static void TryDelete(string path)
        {
            try
            {
                if (File.Exists(path))
                    File.Delete(path);
            }
            catch (IOException)
            {
            }
            catch (UnauthorizedAccessException)
            {
            }
        }
    }
}
