/*
 * Downloads an update installer named by a message's "url" and "version" into a per-app "Download"
 * folder under common application data, and resumes from a saved XML state file when one exists.
 * Prepare reads the message, accepts only absolute http or https URLs, derives a state file name
 * from the URL's last path segment and deletes any earlier file of that name. Validate and
 * ExecuteInternal read the fields Prepare sets, so Prepare must run first. ExecuteInternal loads
 * or creates the download item, saves its state, attaches a Stopped handler that logs the outcome,
 * and starts the download; on success the state file is removed and colleagues are told an update
 * is available.
 */
using System;
using System.IO;
using AbApi.Models;
using AbDownloader.Core;
using AbDownloader.Data;
using Talteto.Patterns;

namespace Talteto.Gui.AbApi.Handler
{
    internal class AbApiDownloadUpdateHandler : AbApiEventHandler
    {
        private IDownloadItem _downloadItem;
        private Uri _uri;
        private string _stateFileName;
        private string _appName;
        private string _downloadDirectory;
        private string _version;


        public override void Prepare()
        {
            var data = Data.Data;
            var url = (string)data["url"];
            _version = (string)data["version"];

            _appName = Data.AppName;
            _downloadDirectory = Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
                "Obrotia",
                _appName,
                "Download");

            var isCorrect = Uri.TryCreate(url, UriKind.Absolute, out _uri) &&
                            (_uri.Scheme == Uri.UriSchemeHttp || _uri.Scheme == Uri.UriSchemeHttps);
            if (isCorrect)
            {
                try
                {
                    _stateFileName = Path.GetFileName(_uri.LocalPath);
                    // A URL ending in "/" gives an empty name; nothing is deleted and _uri stays
                    // set.
                    if (string.IsNullOrWhiteSpace(_stateFileName)) return;

                    var filePath = Path.Combine(_downloadDirectory, _stateFileName);
                    if (!File.Exists(filePath)) return;

                    Logger?.Info("To be downloaded file \"" + _stateFileName + "\" already exists. Deleting file now");
                    File.Delete(filePath);
                }
                catch (ArgumentException)
                {
                    // Path rejected the URL's path, so both are cleared and Validate returns
                    // false.
                    _uri = null;
                    _stateFileName = null;
                }
            }
            else
            {
                _uri = null;
            }
        }

        public override void ExecuteInternal()
        {
            // E.g. ".../Download/app-setup.exe.xml", kept beside the download folder's contents.
            var downloadStateFile = Path.Combine(_downloadDirectory, _stateFileName + ".xml");
            // An existing state file is deserialized so an earlier download continues; otherwise a
            // new item targets "setup.exe" in the download directory.
            _downloadItem = !File.Exists(downloadStateFile)
                ? new DownloadItem(new DownloadItemData(_uri, _downloadDirectory, "setup.exe", true))
                : DownloadStateSerializer.Deserialize(downloadStateFile);
            // Saved before starting, so the state file exists even if the download stops early.
            DownloadStateSerializer.Serialize(_downloadItem, downloadStateFile);

            // Runs once the item stops; only Succeeded deletes the state file, so every other
            // outcome leaves it for the next run to resume from.
            _downloadItem.Stopped += (sender, args) =>
            {
                switch (sender.State.State)
                {
                    case DownloadState.Error:
                        Logger?.Error("Error while downloading an update. File: " + sender.DownloadData?.DownloadLocation);
                        break;
                    case DownloadState.NotFound:
                        Logger?.Error("Could not find the update to be downloaded. File: " + sender.DownloadData?.DownloadLocation);
                        break;
                    case DownloadState.Stopped:
                        Logger?.Info("Update download has been stopped. File: " + sender.DownloadData?.DownloadLocation);
                        break;
                    case DownloadState.Succeeded:
                        File.Delete(downloadStateFile);
                        Logger?.Info("Successfully downloaded file for " + _appName + " " + _version + ". File: " + sender.DownloadData?.DownloadLocation);
                        Mediator.Instance.NotifyColleagues(MediatorToken.UpdateAvailable);
                        break;
                    case DownloadState.UrlNotReachable:
                        Logger?.Error("Download URL is not reachable. File: " + sender.DownloadData?.DownloadLocation);
                        break;
                    case DownloadState.ValidationFailed:
                        Logger?.Error("Checksum of downloaded file is not correct. File: " + sender.DownloadData?.DownloadLocation);
                        break;
                    default:
                        // A state not listed here throws from inside the event handler.
                        throw new ArgumentOutOfRangeException();
                }
            };
            // The Stopped handler is attached before the download starts.
            _downloadItem.DownloadAsync();
        }

        /// <summary>
        /// Returns on null data or a blank or missing directory; otherwise deletes every file
        /// except FileDestination and removes all subdirectories with their contents.
        /// </summary>
        private static void CleanDownloadDirectory(DownloadItemData itemData)
        {
            if (string.IsNullOrWhiteSpace(itemData?.FileDirectory)
                || !Directory.Exists(itemData.FileDirectory)) return;

            var dir = new DirectoryInfo(itemData.FileDirectory);
            foreach (var file in dir.GetFiles())
            {
                // Exact, case-sensitive comparison of full paths.
                if (!file.FullName.Equals(itemData.FileDestination)) file.Delete();
            }
            foreach (var subDir in dir.GetDirectories()) subDir.Delete(true);
        }

        public override bool Validate()
        {
            return _uri != null && !string.IsNullOrWhiteSpace(_appName) &&
                   !string.IsNullOrWhiteSpace(_downloadDirectory);
        }
    }
}
