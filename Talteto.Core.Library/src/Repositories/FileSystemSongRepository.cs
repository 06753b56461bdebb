/*
 * Serves songs from one folder on disk. Open validates the folder, keeps the converters and
 * logger, and starts a FileSystemWatcher whose create, change, delete, rename and dispose
 * notifications all surface as the single OnDataSourceUpdated event. GetAllAvailableSongs asks
 * each converter for its extensions, lists the matching files and turns each file into a Song
 * through the first converter that accepts it. The async variants run that work on a new task and
 * hand the list to OnSongsReceived. Most public members check the _isOpen flag, so Open must run
 * first; Close only clears that flag and leaves the watcher running.
 */
using AbLog.Interfaces;
using Talteto.Converter.Commons.Interfaces;
using Talteto.Core.Commons.Helpers;
using Talteto.Core.Commons.IO.Helpers;
using Talteto.Core.Commons.Models;
using Talteto.Core.Library.Interfaces;
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Collections.Generic;

namespace Talteto.Core.Library.Repositories
{
    public class FileSystemSongRepository : ISongRepository, IDisposable
    {
        #region Events

        /// <summary>
        /// Both events start with an empty handler, so raising them needs no null check even when
        /// nobody has subscribed.
        /// </summary>
        public event Action<List<Song>> OnSongsReceived = (List<Song> e) => { };
        public event Action OnDataSourceUpdated = () => { };

        #endregion

        #region Fields

        /// <summary>
        /// Set by Open, and by Update(string) when a watcher exists; cleared by Close; read by
        /// CheckIfOpen.
        /// </summary>
        private bool _isOpen;
        private string _directory;
        private List<ISongConverter> _songConverters;
        private FileSystemWatcher _fileSystemWatcher;
        private IAbLog _logger;

        #endregion

        #region Properties

        public string Source => _directory;

        #endregion

        #region Methods

        /// <summary>
        /// All validation happens before any field changes, so a blank source
        /// (ArgumentNullException) or a missing folder (DirectoryNotFoundException) leaves a
        /// previous opening intact.
        /// </summary>
        public void Open(string source, List<ISongConverter> songConverters, IAbLog logger)
        {
            if (String.IsNullOrWhiteSpace(source))
                throw new ArgumentNullException(nameof(source), "Choose a valid source before opening the repository.");

            if (!System.IO.Directory.Exists(source))
                throw new DirectoryNotFoundException(String.Format("The directory \"{0}\" doesn't exist.", source));

            _directory = source;

            // On a repeated Open the old watcher is silenced and its handlers are detached, so the
            // previous folder no longer raises OnDataSourceUpdated.
            if (_fileSystemWatcher != null)
            {
                _fileSystemWatcher.EnableRaisingEvents = false;
                _fileSystemWatcher.Changed -= _fileSystemWatcher_Changed;
                _fileSystemWatcher.Created -= _fileSystemWatcher_Created;
                _fileSystemWatcher.Deleted -= _fileSystemWatcher_Deleted;
                _fileSystemWatcher.Disposed -= _fileSystemWatcher_Disposed;
                _fileSystemWatcher.Error -= _fileSystemWatcher_Error;
                _fileSystemWatcher.Renamed -= _fileSystemWatcher_Renamed;

                _fileSystemWatcher = null;
            }

            _fileSystemWatcher = new FileSystemWatcher(_directory);
            _fileSystemWatcher.Changed += _fileSystemWatcher_Changed;
            _fileSystemWatcher.Created += _fileSystemWatcher_Created;
            _fileSystemWatcher.Deleted += _fileSystemWatcher_Deleted;
            _fileSystemWatcher.Disposed += _fileSystemWatcher_Disposed;
            _fileSystemWatcher.Error += _fileSystemWatcher_Error;
            _fileSystemWatcher.Renamed += _fileSystemWatcher_Renamed;
            _fileSystemWatcher.EnableRaisingEvents = true;

            _isOpen = true;
            _songConverters = songConverters;
            _logger = logger;
        }

        /// <summary>
        /// Watcher errors are only logged; no event is raised and the watcher is not restarted.
        /// </summary>
        private void _fileSystemWatcher_Error(object sender, ErrorEventArgs e)
        {
            _logger?.Error("Error in FileSystemRepositry", e.GetException());
        }

        /// <summary>
        /// Only the flag changes, so the watcher keeps raising OnDataSourceUpdated after Close.
        /// </summary>
        public void Close()
        {
            if (_isOpen)
            {
                _isOpen = false;
            }
        }

        /// <summary>
        /// Returns the stored FilePath as it is, without checking that the file still exists.
        /// </summary>
        public string GetPlayablePath(Song song)
        {
            CheckIfOpen();
            CheckIfSongIsValid(song);

            return song.FilePath;
        }

        public List<Song> GetAllAvailableSongs()
        {
            CheckIfOpen();

            List<Song> _availableSongs = new List<Song>();

            // Each extension of each converter costs one FileHelper.GetFiles call on the folder.
            // With converters for [mp3] and [mp3, flac], an mp3 file is listed twice and so added
            // twice. ToArray collects the full file list before any conversion starts.
            _songConverters
                .Select(p => p.FileExtensions)
                .SelectMany(i => i)
                .SelectMany(i => FileHelper.GetFiles(_directory, i, _logger))
                .ToArray().ToList().ForEach(file =>
                {
                    try
                    {
                        int counter = 0;
                        // Converters are tried in list order, and the first whose CanConvert
                        // returns true wins; a file that no converter accepts is skipped without
                        // logging.
                        var converter =
                        _songConverters.Where(p =>
                        p.CanConvert(file) == true)?.FirstOrDefault();

                        if (converter != null)
                        {
                            var isCancelled = false;

                            try
                            {
                                // Polls for a lock every 250 ms. The counter reaches 11 after the
                                // eleventh sleep, about 2.75 s, which cancels the wait and drops
                                // the file from the result.
                                while (FileHelper.WhoIsLocking(file).Any() && !isCancelled)
                                {
                                    counter++;
                                    Thread.Sleep(TimeSpan.FromMilliseconds(250));

                                    if (counter > 10)
                                    {
                                        isCancelled = true;
                                    }
                                }

                                if (!isCancelled)
                                {
                                    _availableSongs.Add(converter.GetSongInstanceFrom(file));
                                }
                            }
                            catch (Exception exception)
                            {
                                // A failure in the lock probe or in GetSongInstanceFrom is logged,
                                // and the loop moves on to the next file.
                                _logger?.Error($"Error while getting all songs.", exception);
                            }
                        }
                    }
                    catch (Exception exception)
                    {
                        // Catches failures in converter selection, such as CanConvert throwing, so
                        // one bad file does not abort the whole list.
                        _logger?.Error($"Error while getting all songs.", exception);
                    }
                });

            // A new list is built on every call; it is empty when no file matches or every file
            // fails.
            return _availableSongs;
        }

        /// <summary>
        /// The open check runs on the caller's thread and throws there. The task is created cold
        /// and started only after its continuation is attached, so OnSongsReceived fires on a pool
        /// thread.
        /// </summary>
        public void GetAllAvailableSongsAsync()
        {
            CheckIfOpen();

            var _taskLoadSongsFromStorage = new Task<List<Song>>(() =>
            {
                return GetAllAvailableSongs();
            });

            _taskLoadSongsFromStorage.ContinueWith((songsList) =>
            {
                OnSongsReceived(songsList.Result);
            });

            _taskLoadSongsFromStorage.Start();
        }

        /// <summary>
        /// Returns an empty list for any offset and count, without the open check.
        /// </summary>
        public List<Song> GetAllAvailableSongsInRange(int offset, int count)
        {
            return new List<Song>();
        }

        /// <summary>
        /// Follows the same task pattern as GetAllAvailableSongsAsync, so subscribers receive the
        /// empty list from GetAllAvailableSongsInRange through OnSongsReceived.
        /// </summary>
        public void GetAllAvailableSongsInRangeAsync(int offset, int count)
        {
            CheckIfOpen();

            var _taskLoadSongsFromStorage = new Task<List<Song>>(() =>
            {
                return GetAllAvailableSongsInRange(offset, count);
            });

            _taskLoadSongsFromStorage.ContinueWith((songsList) =>
            {
                OnSongsReceived(songsList.Result);
            });

            _taskLoadSongsFromStorage.Start();
        }

        /// <summary>
        /// Add, Delete and Update(Song) only run the open and null checks; the folder is not
        /// touched.
        /// </summary>
        public void Add(Song song)
        {
            CheckIfOpen();
            CheckIfSongIsValid(song);
        }

        public void Delete(Song song)
        {
            CheckIfOpen();
            CheckIfSongIsValid(song);
        }

        public void Update(Song song)
        {
            CheckIfOpen();
            CheckIfSongIsValid(song);
        }

        /// <summary>
        /// Replaces the watched folder and leaves the repository open on it. A missing folder
        /// throws before anything changes; otherwise nothing happens if Open was never called.
        /// </summary>
        public void Update(string source)
        {
            // Unlike Open, there is no blank check; Directory.Exists returns false for null, so
            // null also ends in DirectoryNotFoundException.
            if (!System.IO.Directory.Exists(source))
                throw new DirectoryNotFoundException(String.Format("The directory \"{0}\" doesn't exist.", source));

            Close();

            if (_fileSystemWatcher != null)
            {
                _directory = source;

                if (_fileSystemWatcher != null)
                {
                    _fileSystemWatcher.EnableRaisingEvents = false;
                    _fileSystemWatcher.Changed -= _fileSystemWatcher_Changed;
                    _fileSystemWatcher.Created -= _fileSystemWatcher_Created;
                    _fileSystemWatcher.Deleted -= _fileSystemWatcher_Deleted;
                    _fileSystemWatcher.Disposed -= _fileSystemWatcher_Disposed;
                    _fileSystemWatcher.Error -= _fileSystemWatcher_Error;
                    _fileSystemWatcher.Renamed -= _fileSystemWatcher_Renamed;

                    _fileSystemWatcher = null;
                }

                // The new watcher points at the new folder, while the converters and logger from
                // Open are kept.
                _fileSystemWatcher = new FileSystemWatcher(_directory);
                _fileSystemWatcher.Changed += _fileSystemWatcher_Changed;
                _fileSystemWatcher.Created += _fileSystemWatcher_Created;
                _fileSystemWatcher.Deleted += _fileSystemWatcher_Deleted;
                _fileSystemWatcher.Disposed += _fileSystemWatcher_Disposed;
                _fileSystemWatcher.Error += _fileSystemWatcher_Error;
                _fileSystemWatcher.Renamed += _fileSystemWatcher_Renamed;
                _fileSystemWatcher.EnableRaisingEvents = true;

                _isOpen = true;
            }
        }

        /// <summary>
        /// Guards every member that needs Open to have run, throwing InvalidOperationException
        /// otherwise.
        /// </summary>
        private void CheckIfOpen()
        {
            if (!_isOpen)
                throw new InvalidOperationException("Call \"Open\" before calling this method.");
        }

        /// <summary>
        /// Only rejects null; the song's FilePath is not checked here.
        /// </summary>
        private void CheckIfSongIsValid(Song song)
        {
            if (song == null)
                throw new ArgumentNullException("song", "Song must not be null.");
        }

        #endregion

        #region Event Handler

        /// <summary>
        /// Every watcher notification becomes the same argument-less event, so subscribers must
        /// reload to learn what changed; it is raised on the watcher's thread.
        /// </summary>
        private void _fileSystemWatcher_Renamed(object sender, RenamedEventArgs e)
        {
            OnDataSourceUpdated();
        }

        /// <summary>
        /// Disposal of the watcher is reported as a data-source update as well, except from
        /// Dispose, which detaches this handler first.
        /// </summary>
        private void _fileSystemWatcher_Disposed(object sender, EventArgs e)
        {
            OnDataSourceUpdated();
        }

        private void _fileSystemWatcher_Deleted(object sender, FileSystemEventArgs e)
        {
            OnDataSourceUpdated();
        }

        private void _fileSystemWatcher_Created(object sender, FileSystemEventArgs e)
        {
            OnDataSourceUpdated();
        }

        private void _fileSystemWatcher_Changed(object sender, FileSystemEventArgs e)
        {
            OnDataSourceUpdated();
        }

        #endregion

        public void Dispose()
        {
            // Closing first makes later calls that check _isOpen throw instead of using a disposed
            // watcher.
            Close();

            // The Disposed handler is detached first, so disposing is not reported as a
            // data-source update.
            if (_fileSystemWatcher != null)
            {
                _fileSystemWatcher.Disposed -= _fileSystemWatcher_Disposed;
                _fileSystemWatcher.Dispose();
            }
        }
    }
}
