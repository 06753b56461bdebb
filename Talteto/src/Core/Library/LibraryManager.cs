using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Threading;
using AbLog.Commons.Interfaces;
using Talteto.Converter.Commons.Interfaces;
using Talteto.Core.Commons.Models;
using Talteto.Core.Library.Interfaces;
using ZetaLongPaths;

namespace Talteto.Core.Library
{
    /// <summary>
    /// Provides information from repository.
    /// </summary>
    public class LibraryManager
    {
        private string _libraryDirectory;
        /// <summary>
        /// Both load entry points return at once while this is true. LoadSongsAsync sets it before
        /// it starts the worker task, CollectAllSongs on entry; CollectAllSongs clears it on
        /// success and on failure.
        /// </summary>
        private bool _isSynching;
        private ISongRepository _songRepository;
        private readonly List<ISongConverter> _songConverters;
        private readonly IAbLog _log;
        private readonly string _dataFolder;
        private readonly Dispatcher _applicationDispatcher;
        private readonly double _currentStorageEngineVersion;
        private readonly bool _resetStorage;
        public List<Song> Songs { get; }

        #region References

        /// <summary>
        /// Provides the directory containing the songs.
        /// </summary>
        public string LibraryDirectory => _libraryDirectory;
        #endregion

        /// <summary>
        /// Only songRepository is checked for null. log and applicationDispatcher are null-checked
        /// wherever they are used.
        /// </summary>
        public LibraryManager(ISongRepository songRepository, List<ISongConverter> songConverters, string dataFolder, double currentStorageEngineVersion, bool resetStorage, IAbLog log, Dispatcher applicationDispatcher, bool activateFileSystemWatcher = false)
        {
            _log = log;
            _dataFolder = dataFolder;
            _songRepository = songRepository ?? throw new ArgumentNullException(nameof(songRepository), "Song Repository must not be Null");
            _songConverters = songConverters;
            _applicationDispatcher = applicationDispatcher;
            _currentStorageEngineVersion = currentStorageEngineVersion;
            _resetStorage = resetStorage;
            Songs = new List<Song>();
        }

        /// <summary>
        /// Reload all songs form directory. Async.
        /// </summary>
        public void RefreshAsync()
        {
            // A refresh asked for during a running sync is dropped, not queued.
            if (_isSynching) return;

            if (string.IsNullOrWhiteSpace(_libraryDirectory))
                throw new InvalidOperationException("Choose a valid library directory before refreshing.");
            if (!ZlpIOHelper.DirectoryExists(_libraryDirectory))
                throw new System.IO.DirectoryNotFoundException("The directory \"" + _libraryDirectory + "\" doesn't exist.");
            LoadSongsAsync(_libraryDirectory);
        }

        /// <summary>
        /// Load all songs from given directory.
        /// </summary>
        /// <param name="libraryDirectory">Directory that contains the songs.</param>
        public void LoadSongsAsync(string libraryDirectory)
        {
            if (_isSynching) return;

            if (string.IsNullOrWhiteSpace(libraryDirectory))
                throw new ArgumentException("Choose a valid library directory before loading songs.");
            _log?.Info("Fetching songs async... Directory: " + libraryDirectory);
            // A missing library folder is created instead of rejected, so the check below fails
            // only if creating it did not work.
            ZlpIOHelper.CreateDirectory(libraryDirectory);
            if (!ZlpIOHelper.DirectoryExists(libraryDirectory))
                throw new System.IO.DirectoryNotFoundException("The directory \"" + libraryDirectory + "\" doesn't exist.");
            _libraryDirectory = libraryDirectory;
            // Songs is emptied on the calling thread. The loaded songs are delivered through
            // OnSongsLoaded.
            Songs.Clear();
            // Set here, not only in the worker, so a second call made before the worker starts is
            // turned away too.
            _isSynching = true;
            Task.Factory.StartNew(() => CollectAllSongs());
        }

        /// <summary>
        /// Stores all known songs into the "Songs" list.
        /// </summary>
        private void CollectAllSongs()
        {
            _log?.Debug("Fetching songs.");
            try
            {
                _isSynching = true;
                // The repository is opened for each collection and closed right after the songs
                // are fetched.
                _songRepository.Open(_dataFolder, _libraryDirectory, _currentStorageEngineVersion, _resetStorage, _songConverters, _log);

                var songs = _songRepository.GetAllAvailableSongs();
                _songRepository.Close();
                // Listeners run on the dispatcher thread. Without a dispatcher, OnSongsLoaded is
                // never raised.
                if (_applicationDispatcher != null)
                    _applicationDispatcher.BeginInvoke((System.Action)(() => { OnSongsLoaded(songs); }), null);

                _isSynching = false;
            }
            catch (Exception ex)
            {
                _log?.Error($"Could not collect all songs", ex);
                _isSynching = false;
                // On failure listeners still get exactly one event, with an empty list.
                var songs = new List<Song>();
                if (_applicationDispatcher != null)
                    _applicationDispatcher.BeginInvoke((System.Action)(() => { OnSongsLoaded(songs); }), null);
            }
        }

        #region Events
        /// <summary>
        /// Starts with a no-op handler, so it can be raised without a null check.
        /// </summary>
        public event Action<List<Song>> OnSongsLoaded = _=>{  };

        #endregion
        /// <summary>
        /// Runs CollectAllSongs on the calling thread, unlike LoadSongsAsync. The repository's
        /// Source becomes the library directory.
        /// </summary>
        public void UpdateRepository(ISongRepository songRepository)
        {
            _songRepository = songRepository;
            _libraryDirectory = _songRepository.Source;
            CollectAllSongs();
        }
    }
}
