/*
 * Keeps a song cache in a storage file named music.db and reconciles it with the music files in
 * one directory. Open must run first: it binds the storage service, checks the stored major
 * version and starts a FileSystemWatcher on the directory. GetAllAvailableSongs then drops entries
 * whose files are gone, reads files not yet stored through the first converter that accepts them,
 * and stores them. Progress events are raised along the way. Every watcher event restarts a
 * one-shot two-second timer, so a burst of changes raises OnDataSourceUpdated only once.
 * ClearCache deletes the database file and starts over.
 */
using Talteto.Core.Commons.Models;
using Talteto.Core.Library.Interfaces;
using Talteto.Core.Storage.Interfaces;
using Talteto.Core.Storage.Models;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using ZetaLongPaths;
using Talteto.Converter.Commons.Interfaces;
using AbLog.Commons.Interfaces;
using Talteto.Core.Storage.Factories;
using Talteto.Core.Library.Library.Delegates;
using Talteto.Core.Commons.IO.Helpers;
using Talteto.Core.Commons.Data;

namespace Talteto.Core.Library.Repositories
{
    public class LiteDbSongRepository : ISongRepository
    {
        /// <summary>
        /// Created stopped. The watcher handlers arm it with Change(2000, Infinite), a single run
        /// that each new event pushes back. Example: events at 0 s and 1.5 s fire the callback
        /// once, at 3.5 s.
        /// </summary>
        private readonly Timer _dataSourceUpdateTriggerTimer;
        private StorageMetaInformation _metaInformation;
        private IStorageService _storageService;
        private List<ISongConverter> _songConverters;
        private FileSystemWatcher _fileSystemWatcher;
        private IAbLog _log;
        private bool _isOpen;
        private string _directory;
        /// <summary>
        /// In-memory cache of the stored songs, returned as-is by GetAllAvailableSongs. It is
        /// reloaded from storage whenever it is null or empty.
        /// </summary>
        private List<Song> _songs;
        private readonly string _currentVersionString = "1.0";
        private double _currentStorageEngineVersion;
        private bool _resetStorage;

        #region Properties
        /// <summary>
        /// Currently used datasource.
        /// </summary>
        public string Source { get; private set; }

        #endregion
        #region Actions 

        /// <summary>
        /// Called when the datasource was updated (from outside of Talteto).
        /// </summary>
        public event Action OnDataSourceUpdated;

        /// <summary>
        /// Called when Songs fetched.
        /// </summary>
        public event Action<List<Song>> OnSongsReceived;

        /// <summary>
        /// Delegate: called when the update process is started. 
        /// </summary>
        public event UpdateStartDelegate OnUpdateStart = () => { };

        /// <summary>
        /// Delegate: called when the update process reports progress. 
        /// </summary>
        public event UpdateProgressDelegate OnUpdateProgress = (_, __, ___) => { };

        /// <summary>
        /// Delegate: called when the update process is finished. 
        /// </summary>
        public event UpdateEndDelegate OnUpdateEnd = (_, __) => { };
        #endregion


        public LiteDbSongRepository(string directory)
        {
            _directory = directory;
            _metaInformation = new StorageMetaInformation()
            {
                MajorVersion = 1,
                MinorVersion = 0,
                CurrentVersionString = _currentVersionString,
                Directory = _directory
            };
            // Holds -1 until Open supplies the real engine version; ClearCache called before Open
            // passes -1 to the factory.
            _currentStorageEngineVersion = -1;
            _resetStorage = false;
            _dataSourceUpdateTriggerTimer = new Timer(OnDataSourceUpdatedTimerCallback, null, Timeout.Infinite, Timeout.Infinite);
        }

        /// <summary>
        /// Runs on a thread-pool thread. OnDataSourceUpdated has no default handler, so it is
        /// raised only when somebody subscribed.
        /// </summary>
        private void OnDataSourceUpdatedTimerCallback(object state)
        {
            OnDataSourceUpdated?.Invoke();
        }

        /// <summary>
        /// Insert song.
        /// </summary>
        public void Add(Song song)
        {


        }

        /// <summary>
        /// Close connection to storage.
        /// </summary>
        public void Close()
        {
        }

        /// <summary>
        /// Delete song.
        /// </summary>
        /// <param name="song"></param>
        public void Delete(Song song)
        {
        }

        /// <summary>
        /// Dispose ressources.
        /// </summary>
        public void Dispose()
        {
            // The Disposed handler is detached first, so disposing does not arm the timer, which
            // is stopped for good right after.
            if (_fileSystemWatcher != null)
            {
                _fileSystemWatcher.Disposed -= FileSystemWatcher_Disposed;
                _fileSystemWatcher.Dispose();
            }

            _dataSourceUpdateTriggerTimer.Dispose();
        }

        /// <summary>
        /// Gets all avaiable songs from storage.
        /// </summary>
        public List<Song> GetAllAvailableSongs()
        {
            // Throws InvalidOperationException unless Open has completed.
            CheckIfOpen();
            // The three update events start with empty handlers, so they can be invoked without
            // null checks.
            OnUpdateStart();

            var unknownSongsFiles = new List<string>();
            var notExistingSongs = new List<Song>();
            if (_songs == null || _songs.Count == 0)
                _songs = _storageService.GetAllItems<Song>("Songs");


            // _metaInformation.Directory comes from storage after Open. If the music directory
            // changed, the stored songs and meta record are dropped and rewritten, so the scan
            // below stores everything anew.
            if (!_directory.Equals(_metaInformation.Directory))
            {
                _storageService.DropCollection<Song>();
                _songs?.Clear();
                _metaInformation.Directory = _directory;
                _storageService.DropCollection<StorageMetaInformation>();
                _storageService.Insert("StorageMetaInformation", _metaInformation);
            }

            try
            {
                // Collects every extension of every converter and gathers the matching files. If
                // enumeration throws, the list stays empty, and this pass then only removes stale
                // entries.
                unknownSongsFiles = _songConverters
                    .Select(p => p.FileExtensions)
                    .SelectMany(p => p)
                    .SelectMany(i => FileHelper.GetFiles(_directory, i, _log))
                    .ToList();
            }
            catch (Exception ex)
            {
                _log?.Error("Unable to enumerate all files.", ex);
            }


            // Walks the cached list by index. A song whose file is gone is deleted from storage at
            // once, but it is removed from the list only after the loop, so the indexes stay
            // valid.
            for (var index = 0; index < _songs.Count; index++)
            {
                try
                {
                    OnUpdateProgress(index, _songs.Count, _songs[index]);
                    if (!ZlpIOHelper.FileExists(_songs[index].FilePath))
                    {
                        _storageService.Delete<Song>(_songs[index].Id);
                        notExistingSongs.Add(_songs[index]);
                    }
                    else
                    {
                        // A stored path is struck from the file list. What remains afterwards is
                        // only files not yet in storage. The match is by exact string equality.
                        unknownSongsFiles.Remove(_songs[index].FilePath);
                    }
                }
                catch (Exception ex)
                {
                    _log?.Error("Error while checking songs in library.", ex);
                }
            }

            foreach (var notExistingSong in notExistingSongs)
            {
                _songs.Remove(notExistingSong);
            }

            notExistingSongs = null;
            var counter = 0;
            // Each remaining file is read and stored. A failure on one file is logged and the rest
            // continue.
            foreach (var filePath in unknownSongsFiles)
            {
                try
                {
                    var song = GetSongFromFilePath(filePath);
                    OnUpdateProgress(counter, unknownSongsFiles.Count, song);
                    // A file still locked, or one that no converter reads, gives a song without
                    // path: it is not stored, and the next pass tries the file again.
                    if (string.IsNullOrEmpty(song.FilePath)) continue;
                    _storageService.Insert("Songs", song);
                    _songs.Add(song);
                }
                catch (Exception ex)
                {
                    _log?.Error("Error while inserting songs into library.", ex);
                }
                finally
                {
                    // Incremented in finally, so progress advances even for files that fail.
                    counter++;
                }
            }

            // End is always reported as 100 of 100, whatever the counts were.
            OnUpdateEnd(100, 100);
            // Returns the cached list itself; later calls change this same instance.
            return _songs;
        }

        private Song GetSongFromFilePath(string filePath)
        {
            var song = new Song();
            try
            {
                var lockingProcessCycles = 0;
                // Only the first converter whose CanConvert accepts the path is used. With none,
                // the returned song has no path and GetAllAvailableSongs skips it.
                var converter = _songConverters.Where(p => p.CanConvert(filePath)).FirstOrDefault();
                
                if (converter != null)
                {
                    var exitFlag = false;
                    try
                    {
                        // Polls every 250 ms while any process holds the file. The counter passes
                        // 10 on the 11th wait, so a file still locked after about 2.75 s is given
                        // up, and a song without a path is returned.
                        while (FileHelper.WhoIsLocking(filePath).Any() && !exitFlag)
                        {
                            lockingProcessCycles++;
                            Thread.Sleep(250);
                            if (lockingProcessCycles > 10)
                            {
                                exitFlag = true;
                            }
                        }
                        if (!exitFlag)
                        {
                            // The whole file is read into memory to compute the hash before the
                            // converter reads the tags.
                            var fileBytes = ZlpIOHelper.ReadAllBytes(filePath);
                            var hash = xxHash.CalculateHash(fileBytes);
                            song = converter.GetSongInstanceFrom(filePath);
                            song.FileHash = hash;
                        }
                    }
                    catch (Exception ex)
                    {
                        _log?.Error("Error while getting all songs.", ex);
                        song.FilePath = filePath;
                        song.Album = string.Empty;
                        song.Artist = string.Empty;
                        song.Title = ZlpPathHelper.GetFileNameFromFilePath(filePath);
                    }
                }

            }
            catch (Exception ex)
            {
                _log?.Error("Error while getting all songs.", ex);
                song.FilePath = filePath;
                song.Album = string.Empty;
                song.Artist = string.Empty;
                song.Title = ZlpPathHelper.GetFileNameFromFilePath(filePath);
            }

            return song;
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

        /// <summary>
        /// Gets the path of the song that can be played.
        /// </summary>
        /// <returns></returns>
        public string GetPlayablePath(Song song)
        {
            // A null song, or one without a path, gives an empty string.
            return song?.FilePath ?? string.Empty;
        }

        /// <summary>
        /// Open directory as data source.
        /// </summary>
        /// <param name="source">DataSource provided.</param>
        /// <param name="directory">Typically the directory of a music library.</param>
        /// <param name="currentStorageEngineVersion"></param>
        /// <param name="resetStorage"></param>
        /// <param name="songConverters"></param>
        /// <param name="log"></param>
        public void Open(string source, string directory, double currentStorageEngineVersion, bool resetStorage, List<ISongConverter> songConverters, IAbLog log)
        {
            // Blank or whitespace sources are rejected too, not only null.
            if (string.IsNullOrWhiteSpace(source))
                throw new ArgumentNullException(nameof(source));
            // The factory instance for the previous Source is reset before Source is overwritten
            // below. Otherwise the new path would be reset instead of the old one.
            if (_storageService != null)
                StorageServiceFactory.ResetStorageServiceInstance(Source);
            // Example: a source of "C:\Data" gives the database file "C:\Data\music.db".
            Source = ZlpPathHelper.Combine(source, "music.db");
            _directory = directory;
            _resetStorage = resetStorage;
            _storageService =
                StorageServiceFactory.GetStorageServiceInstance(Source, currentStorageEngineVersion, _resetStorage);
            _currentStorageEngineVersion = currentStorageEngineVersion;

            var metaInfo = _storageService.GetMetaInformation(_metaInformation);
            // A differing major version throws here, before the watcher is touched and before
            // _isOpen is set.
            if (metaInfo.MajorVersion != _metaInformation.MajorVersion)
            {
                throw new InvalidOperationException($"Database major version mismatch! Found: {metaInfo.CurrentVersionString}, Expected: {_metaInformation.CurrentVersionString}");
            }

            // The stored record replaces the defaults, so its Directory is the one
            // GetAllAvailableSongs compares against.
            _metaInformation = metaInfo;


            // The previous watcher is stopped and all its handlers are detached, so it can no
            // longer arm the timer.
            if (_fileSystemWatcher != null)
            {
                _fileSystemWatcher.EnableRaisingEvents = false;
                _fileSystemWatcher.Changed -= FileSystemWatcher_Changed;
                _fileSystemWatcher.Created -= FileSystemWatcher_Created;
                _fileSystemWatcher.Deleted -= FileSystemWatcher_Deleted;
                _fileSystemWatcher.Disposed -= FileSystemWatcher_Disposed;
                _fileSystemWatcher.Error -= FileSystemWatcher_Error;
                _fileSystemWatcher.Renamed -= FileSystemWatcher_Renamed;
                _fileSystemWatcher = null;
            }
            // FileSystemWatcher throws ArgumentException for a directory that does not exist. Its
            // defaults watch only the top level of the directory.
            _fileSystemWatcher = new FileSystemWatcher(_directory);
            _fileSystemWatcher.Changed += FileSystemWatcher_Changed;
            _fileSystemWatcher.Created += FileSystemWatcher_Created;
            _fileSystemWatcher.Deleted += FileSystemWatcher_Deleted;
            _fileSystemWatcher.Disposed += FileSystemWatcher_Disposed;
            _fileSystemWatcher.Error += FileSystemWatcher_Error;
            _fileSystemWatcher.Renamed += FileSystemWatcher_Renamed;
            _fileSystemWatcher.EnableRaisingEvents = true;
            // Set only after storage, version check and watcher have all succeeded.
            _isOpen = true;

            // The converters and log set here are the ones the next GetAllAvailableSongs uses.
            _songConverters = songConverters;
            _log = log;
        }

        /// <summary>
        /// Open new datasource. Defaults: Filestorage and directory "CurrentMachinesMusicDirectory".
        /// </summary>
        public void Update(string source)
        {
        }

        /// <summary>
        /// Update song.
        /// </summary>
        /// <param name="song"></param>
        public void Update(Song song)
        {
        }

        private void CheckIfOpen()
        {
            if (!_isOpen)
                throw new InvalidOperationException("Call \"Open\" before calling this method.");
        }

        private void CheckIfSongIsValid(Song song)
        {
            // Throws ArgumentNullException for a null song.
            if (song == null)
                throw new ArgumentNullException(nameof(song), $"{nameof(Song)} must not be null.");
        }

        /// <summary>
        /// The Renamed, Disposed, Deleted, Created and Changed handlers all restart the same
        /// two-second one-shot delay. The data source update is therefore raised two seconds after
        /// the last change.
        /// </summary>
        private void FileSystemWatcher_Renamed(object sender, RenamedEventArgs e)
        {
            _dataSourceUpdateTriggerTimer.Change(2000, Timeout.Infinite);
        }

        private void FileSystemWatcher_Disposed(object sender, EventArgs e)
        {
            _dataSourceUpdateTriggerTimer.Change(2000, Timeout.Infinite);
        }

        private void FileSystemWatcher_Deleted(object sender, FileSystemEventArgs e)
        {
            _dataSourceUpdateTriggerTimer.Change(2000, Timeout.Infinite);
        }

        private void FileSystemWatcher_Created(object sender, FileSystemEventArgs e)
        {
            _dataSourceUpdateTriggerTimer.Change(2000, Timeout.Infinite);
        }

        private void FileSystemWatcher_Changed(object sender, FileSystemEventArgs e)
        {
            _dataSourceUpdateTriggerTimer.Change(2000, Timeout.Infinite);
        }

        private void FileSystemWatcher_Error(object sender, ErrorEventArgs e)
        {
            // Watcher errors are only logged; they do not arm the timer.
            _log?.Error("Error in FileSystemRepositry", e.GetException());
        }

        /// <summary>
        /// Deletes the database file and gets a storage instance at the same path again, with the
        /// meta information, so that the next fetch stores every song anew. A failed delete is only
        /// logged, and the old file is then opened again.
        /// </summary>
        public void ClearCache()
        {
            try
            {
                // The factory's instance for this path is reset before the file is deleted.
                StorageServiceFactory.ResetStorageServiceInstance(Source);
                ZlpIOHelper.DeleteFile(Source);
            }
            catch (Exception ex)
            {
                _log?.Error("Could not delete cached database", ex);
            }

            _storageService = StorageServiceFactory.GetStorageServiceInstance(Source,
                _currentStorageEngineVersion, _resetStorage);
            _metaInformation = _storageService.GetMetaInformation(_metaInformation);
            // Dropping the cache makes the next GetAllAvailableSongs reload from the new storage.
            _songs = null;
        }
    }
}
