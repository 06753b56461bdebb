/*
 * Keeps a stored song list in step with the audio files of a music folder. Open binds the
 * repository to a database file under the given location, checks the stored major version, loads
 * the stored meta information and starts a file watcher on the folder. GetAllAvailableSongs needs
 * that open state. It drops stored songs whose files are gone and adds a song for each new file,
 * read through the first converter that accepts it. File system events re-arm a one-shot
 * two-second timer, so a burst of changes raises OnDataSourceUpdated once, after the burst
 * settles.
 */
using AbLog.Commons.Interfaces;
using Talteto.Converter.Commons.Interfaces;
using Talteto.Core.Commons.Data;
using Talteto.Core.Commons.IO.Helpers;
using Talteto.Core.Commons.Models;
using Talteto.Core.Library.Interfaces;
using Talteto.Core.Library.Library.Delegates;
using Talteto.Core.Storage.Factories;
using Talteto.Core.Storage.Interfaces;
using Talteto.Core.Storage.Models;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;

namespace Talteto.Core.Library.Repositories
{
    public class LiteDbSongRepository : ISongRepository
    {
        private string _currentVersionString = "1.0";
        /// <summary>
        /// Holds the expected version and folder until Open replaces it with what storage returns.
        /// GetAllAvailableSongs compares its Directory with the folder being scanned.
        /// </summary>
        private StorageMetaInformation _metaInformation;
        private IStorageService _storageService;
        private string _source;

        private List<ISongConverter> _songConverters;
        private FileSystemWatcher _fileSystemWatcher;
        private IAbLog _logger;
        private bool _isOpen;
        private string _directory;
        /// <summary>
        /// Cached between fetches. A null or empty list is reloaded from the Songs collection on
        /// the next fetch.
        /// </summary>
        private List<Song> _songs;
        private double _currentStorageEngineVersion;
        private bool _resetStorage;

        private Timer _dataSourceUpdateTriggerTimer;

        public string Source => _source;

        /// <summary>
        /// The empty handlers let GetAllAvailableSongs raise these events without null checks.
        /// </summary>
        public event Library.Delegates.UpdateStartDelegate OnUpdateStart = () => { };

        public event Library.Delegates.UpdateProgressDelegate OnUpdateProgress = (e, i, p) => { };

        public event Library.Delegates.UpdateEndDelegate OnUpdateEnd = (e, i) => { };

        public event Action<List<Song>> OnSongsReceived;

        public event Action OnDataSourceUpdated;

        public LiteDbSongRepository(string directory)
        {
            _directory = directory;
            _metaInformation = new StorageMetaInformation
            {
                MajorVersion = 1,
                MinorVersion = 0,
                CurrentVersionString = _currentVersionString,
                Directory = _directory
            };
            // Stays at -1 until Open records the engine version. ClearCache passes whatever value
            // is held here.
            _currentStorageEngineVersion = -1;
            _resetStorage = false;

            // Created disarmed, with both due time and period infinite, so nothing fires until a
            // watcher event sets a due time.
            _dataSourceUpdateTriggerTimer = new System.Threading.Timer(OnDataSourceUpdatedTimerCallback, null, Timeout.Infinite, Timeout.Infinite);
        }

        #region Private Methods

        private void OnDataSourceUpdatedTimerCallback(object state)
        {
            // Timer callbacks run on a thread-pool thread, so subscribers have to marshal to the
            // UI thread themselves.
            OnDataSourceUpdated?.Invoke();
        }

        #endregion Private Methods

        #region Public Methods

        public void Add(Song song)
        {
        }

        public void Close()
        {
        }

        public void Delete(Song song)
        {
        }

        public void Dispose()
        {
            // The Disposed handler is detached first, so disposing does not arm the timer, which
            // is stopped for good right after.
            if (_fileSystemWatcher != null)
            {
                _fileSystemWatcher.Disposed -= _fileSystemWatcher_Disposed;
                _fileSystemWatcher.Dispose();
            }

            _dataSourceUpdateTriggerTimer.Dispose();
        }

        public List<Song> GetAllAvailableSongs()
        {
            // Throws InvalidOperationException unless an Open call has completed, so the storage
            // service is set before it is used below.
            CheckIfOpen();

            OnUpdateStart();

            var filesInFolder = new List<string>();
            var songsToDelete = new List<Song>();

            // Only a null or empty cache is reloaded. A cache filled by an earlier call is reused
            // and brought up to date below.
            if (_songs == null || _songs.Count == 0)
            {
                _songs = _storageService.GetAllItems<Song>("Songs");
            }

            // When the folder differs from the stored one, the Songs collection and the cache are
            // emptied and the new folder is saved. Songs of the old folder are not kept, and the
            // scan below inserts every file of the new folder.
            if (!_directory.Equals(_metaInformation.Directory))
            {
                _storageService.DropCollection<Song>();
                if (_songs != null)
                {
                    _songs.Clear();
                }

                _metaInformation.Directory = _directory;
                _storageService.DropCollection<StorageMetaInformation>();
                _storageService.Insert("StorageMetaInformation", _metaInformation);
            }

            // Collects paths for each extension of each converter. If enumeration throws, the list
            // stays empty: the loop below still drops songs whose files are gone, but nothing new
            // is added.
            try
            {
                // Get all files in the given directory
                filesInFolder =
                    _songConverters
                    .Select(p => p.FileExtensions)
                    .SelectMany(i => i)
                    .SelectMany(i => FileHelper.GetFiles(_directory, i, _logger))
                    .ToList();
            }
            catch (Exception e)
            {
                _logger?.Error("Unable to enumerate all files.", e);
            }

            // First, check all songs, remove not existing ones
            // Iterate over all songs to check, if some where deleted.
            // If this is the case, add the song to the delete list for deleting
            // after the foreach loop was completed.

            for (int i = 0; i < _songs.Count; i++)
            {
                try
                {
                    OnUpdateProgress(i, _songs.Count, _songs[i]);

                    // Worked example: stored A, B, C and folder files A, C, D. B's file is gone,
                    // so B is deleted from storage and queued. A and C are struck from the file
                    // list, which leaves only D for the second pass, and the result is A, C, D.
                    if (!File.Exists(_songs[i].FilePath))
                    {
                        _storageService.Delete<Song>(_songs[i].Id);
                        songsToDelete.Add(_songs[i]);
                    }
                    else
                    {
                        // If song exists already, we don't have to add it again
                        filesInFolder.Remove(_songs[i].FilePath);
                    }
                }
                catch (Exception e)
                {
                    _logger?.Error("Error while checking songs in library.", e);
                }
            }

            // Removal waits until the index loop is done, since removing inside it would shift the
            // later songs down and skip one of them.
            foreach (var song in songsToDelete)
                _songs.Remove(song);
            songsToDelete = null;

            // Second, add missing (new) songs to database
            // All songs which will be added to the database.

            var counter = 0;

            foreach (var file in filesInFolder)
            {
                try
                {
                    var song = GetSongFromFilePath(file);

                    // Progress restarts at zero, with the number of new files as maximum. The
                    // first pass reported against the cached song count.
                    OnUpdateProgress(counter, filesInFolder.Count, song);

                    // A file still locked, or one that no converter reads, gives a song without
                    // path: it is not stored, and the next pass tries the file again.
                    if (string.IsNullOrEmpty(song.FilePath)) continue;
                    _storageService.Insert("Songs", song);
                    _songs.Add(song);
                }
                catch (Exception e)
                {
                    _logger?.Error("Error while inserting songs into library.", e);
                }
                finally
                {
                    counter++;
                }
            }

            // The end event reports 100 of 100 whatever the real counts were.
            OnUpdateEnd(100, 100);

            // Returns the cached list itself, so later fetches on this repository may change the
            // list the caller holds.
            return _songs;
        }

        /// <summary>
        /// Returns an empty Song when no converter accepts the path or the file stays locked. When
        /// reading throws, it returns a song with the path, an empty album and artist, and the file
        /// name as title, so music/a.mp3 gets the title a.mp3 and is still stored.
        /// </summary>
        private Song GetSongFromFilePath(string filePath)
        {
            var returnValue = new Song();

            try
            {
                var counter = 0;

                // For each file found
                // Iterate over all converters and check if one can handle this file type.
                // If this is the case, get the song instance from the file paht
                var converter = _songConverters.Where(p => p.CanConvert(filePath)).FirstOrDefault();

                // Only the first converter in list order whose CanConvert accepts the path is
                // used.
                if (converter != null)
                {
                    bool cancelledLoading = false;

                    // wait until the file is not in use anymore.
                    try
                    {
                        // Polls every 250 ms and gives up after 11 waits, about 2.75 s. A file
                        // that stays locked yields an empty Song, which the caller skips.
                        while (FileHelper.WhoIsLocking(filePath).Any() && cancelledLoading == false)
                        {
                            counter++;
                            Thread.Sleep(250);

                            if (counter > 10)
                            {
                                cancelledLoading = true;
                            }
                        }

                        if (cancelledLoading == false)
                        {
                            // Load the whole file bytes to get the hash code
                            var fileHash = xxHash.CalculateHash(File.ReadAllBytes(filePath));

                            // The hash is taken from the whole file before the converter builds
                            // the song. It is set afterwards because GetSongInstanceFrom returns a
                            // new object that replaces the empty one.
                            returnValue = converter.GetSongInstanceFrom(filePath);
                            returnValue.FileHash = fileHash;
                        }
                    }
                    catch (Exception e)
                    {
                        _logger?.Error("Error while getting all songs.", e);

                        returnValue.FilePath = filePath;
                        returnValue.Album = string.Empty;
                        returnValue.Artist = string.Empty;
                        returnValue.Title = Path.GetFileName(filePath);
                    }
                }
            }
            catch (Exception e)
            {
                _logger?.Error("Error while getting all songs.", e);

                returnValue.FilePath = filePath;
                returnValue.Album = string.Empty;
                returnValue.Artist = string.Empty;
                returnValue.Title = Path.GetFileName(filePath);
            }

            return returnValue;
        }

        public void GetAllAvailableSongsAsync()
        {
        }

        public List<Song> GetAllAvailableSongsInRange(int offset, int count)
        {
            return new List<Song>();
        }

        public void GetAllAvailableSongsInRangeAsync(int offset, int count)
        {
        }

        public string GetPlayablePath(Song song)
        {
            // A null song yields an empty string instead of an exception.
            if (song != null)
                return song.FilePath;
            else
                return string.Empty;
        }

        public void Open(string source, string directory, double currentStorageEngineVersion, bool resetStorage, List<ISongConverter> songConverters, IAbLog logger)
        {
            // A null or blank location throws before any state changes.
            if (string.IsNullOrWhiteSpace(source)) throw new ArgumentNullException("source");

            if (_storageService != null)
            {
                // Releases the storage instance of the previous database file before switching to
                // the new one.
                StorageServiceFactory.ResetStorageServiceInstance(_source);
            }

            // The database file is music.db inside the given location, and Source returns this
            // combined path.
            _source = Path.Combine(source, "music.db");
            _directory = directory;
            _resetStorage = resetStorage;
            _storageService = StorageServiceFactory.GetStorageServiceInstance(_source, currentStorageEngineVersion, _resetStorage);
            _currentStorageEngineVersion = currentStorageEngineVersion;

            var metaInformation = _storageService.GetMetaInformation(_metaInformation);

            // Only the major version must match: stored 1.3 against an expected 1.0 is accepted,
            // while stored 2.0 throws before the watcher starts and before the open flag is set.
            if (metaInformation.MajorVersion != _metaInformation.MajorVersion)
            {
                throw new InvalidOperationException(string.Format("Database major version mismatch! Found: {0}, Expected: {1}", metaInformation.CurrentVersionString, _metaInformation.CurrentVersionString));
            }

            _metaInformation = metaInformation;

            // Dispose old watcher, it it exists
            if (_fileSystemWatcher != null)
            {
                // The old watcher is detached from every handler, so its events no longer re-arm
                // the timer.
                _fileSystemWatcher.EnableRaisingEvents = false;
                _fileSystemWatcher.Changed -= _fileSystemWatcher_Changed;
                _fileSystemWatcher.Created -= _fileSystemWatcher_Created;
                _fileSystemWatcher.Deleted -= _fileSystemWatcher_Deleted;
                _fileSystemWatcher.Disposed -= _fileSystemWatcher_Disposed;
                _fileSystemWatcher.Error -= _fileSystemWatcher_Error;
                _fileSystemWatcher.Renamed -= _fileSystemWatcher_Renamed;
                _fileSystemWatcher = null;
            }

            // The FileSystemWatcher constructor throws for a folder that does not exist, so Open
            // then fails before the open flag is set.
            _fileSystemWatcher = new FileSystemWatcher(_directory);
            _fileSystemWatcher.Changed += _fileSystemWatcher_Changed;
            _fileSystemWatcher.Created += _fileSystemWatcher_Created;
            _fileSystemWatcher.Deleted += _fileSystemWatcher_Deleted;
            _fileSystemWatcher.Disposed += _fileSystemWatcher_Disposed;
            _fileSystemWatcher.Error += _fileSystemWatcher_Error;
            _fileSystemWatcher.Renamed += _fileSystemWatcher_Renamed;
            _fileSystemWatcher.EnableRaisingEvents = true;

            // Set only after every earlier step has succeeded, so on a fresh instance CheckIfOpen
            // turns fetches away after a failed Open.
            _isOpen = true;
            _songConverters = songConverters;
            _logger = logger;
        }

        public void Update(string source)
        {
        }

        public void Update(Song song)
        {
        }

        #endregion Public Methods

        #region Private Methods

        private void CheckIfOpen()
        {
            if (_isOpen == false)
            {
                throw new InvalidOperationException("Call \"Open\" before calling this method.");
            }
        }

        private void CheckIfSongIsValid(Song song)
        {
            if (song == null)
            {
                throw new ArgumentNullException("song", "Song must not be null.");
            }
        }

        private void _fileSystemWatcher_Renamed(object sender, RenamedEventArgs e)
        {
            // Each watcher event restarts the 2000 ms countdown. With events 500 ms apart,
            // OnDataSourceUpdated fires once, 2 s after the last one.
            _dataSourceUpdateTriggerTimer.Change(2000, Timeout.Infinite);
        }

        private void _fileSystemWatcher_Disposed(object sender, EventArgs e)
        {
            _dataSourceUpdateTriggerTimer.Change(2000, Timeout.Infinite);
        }

        private void _fileSystemWatcher_Deleted(object sender, FileSystemEventArgs e)
        {
            _dataSourceUpdateTriggerTimer.Change(2000, Timeout.Infinite);
        }

        private void _fileSystemWatcher_Created(object sender, FileSystemEventArgs e)
        {
            _dataSourceUpdateTriggerTimer.Change(2000, Timeout.Infinite);
        }

        private void _fileSystemWatcher_Changed(object sender, FileSystemEventArgs e)
        {
            _dataSourceUpdateTriggerTimer.Change(2000, Timeout.Infinite);
        }

        private void _fileSystemWatcher_Error(object sender, ErrorEventArgs e)
        {
            // Watcher errors are only logged and do not arm the timer.
            _logger?.Error("Error in FileSystemRepositry", e.GetException());
        }

        /// <summary>
        /// Deletion errors are logged, and the storage instance is recreated either way, with the
        /// meta information, so that the next fetch stores every song anew.
        /// </summary>
        public void ClearCache()
        {
            try
            {
                StorageServiceFactory.ResetStorageServiceInstance(_source);

                File.Delete(_source);
            }
            catch (Exception e)
            {
                _logger?.Error("Could not delete cached database", e);
            }

            _storageService = StorageServiceFactory.GetStorageServiceInstance(_source, _currentStorageEngineVersion, _resetStorage);
            _metaInformation = _storageService.GetMetaInformation(_metaInformation);
            // With the cache null, the next fetch reloads from the new, empty storage.
            _songs = null;
        }

        #endregion Private Methods
    }
}
