/*
 * Loads the song list of a library folder on a background task and hands it to the UI thread.
 * LoadSongsAsync checks and records the folder, clears Songs, sets the sync flag and starts
 * CollectAllSongs on a task. RefreshAsync repeats that for the recorded folder. CollectAllSongs
 * opens the repository, reads its songs, closes it and posts OnSongsLoaded through the dispatcher,
 * with an empty list on failure. The sync flag is shared between the caller and the task.
 */
using AbLog.Commons.Interfaces;
using Talteto.Converter.Commons.Interfaces;
using Talteto.Core.Commons.Models;
using Talteto.Core.Library.Interfaces;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using System.Windows.Threading;

namespace Talteto.Core.Library
{
    public class LibraryManager
    {
        private List<Song> _songs;
        private string _libraryDirectory;

        /// <summary>
        /// Set by LoadSongsAsync before it starts the worker task and by CollectAllSongs; while
        /// true, RefreshAsync and LoadSongsAsync return without doing anything.
        /// </summary>
        private bool _isSynching;

        private ISongRepository _songRepository;

        private List<ISongConverter> _songConverters;
        private IAbLog _logger;
        private string _dataFolder;
        private Dispatcher _applicationDispatcher;
        private double _currentStorageEngineVersion;
        private bool _resetStorage;

        public List<Song> Songs
        {
            get { return _songs; }
            set { _songs = value; }
        }

        public string LibraryDirectory
        {
            get { return _libraryDirectory; }
        }

        /// <summary>
        /// Starts with an empty handler, so raising it needs no null check. It is raised only
        /// through the dispatcher, so with a null dispatcher no handler runs.
        /// </summary>
        public event Action<List<Song>> OnSongsLoaded = e => { };

        /// <summary>
        /// Only a null repository is rejected. The logger and the dispatcher may be null, since
        /// each use of them goes through the null-conditional operator.
        /// </summary>
        public LibraryManager(ISongRepository songRepository, List<ISongConverter> songConverters, string dataFolder, double currentStorageEngineVersion, bool resetStorage, IAbLog logger, Dispatcher applicationDispatcher, bool activateFileSystemWatcher = false)
        {
            _logger = logger;
            _dataFolder = dataFolder;

            if (songRepository == null)
            {
                throw new ArgumentNullException("songRepository", "Song Repository must not be Null");
            }

            _songRepository = songRepository;

            _songConverters = songConverters;
            _applicationDispatcher = applicationDispatcher;

            _currentStorageEngineVersion = currentStorageEngineVersion;
            _resetStorage = resetStorage;
            Songs = new List<Song>();
        }

        /// <summary>
        /// Reuses the folder recorded by the last LoadSongsAsync. It throws
        /// InvalidOperationException if no folder has been loaded yet, and
        /// DirectoryNotFoundException if that folder has since been removed.
        /// </summary>
        public void RefreshAsync()
        {
            if (_isSynching)
                return;

            if (string.IsNullOrWhiteSpace(_libraryDirectory))
            {
                throw new InvalidOperationException("Choose a valid library directory before refreshing.");
            }

            if (!Directory.Exists(_libraryDirectory))
            {
                throw new DirectoryNotFoundException(string.Format("The directory \"{0}\" doesn't exist.", _libraryDirectory));
            }

            LoadSongsAsync(_libraryDirectory);
        }

        public void LoadSongsAsync(string libraryDirectory)
        {
            if (_isSynching)
                return;

            if (string.IsNullOrWhiteSpace(libraryDirectory))
            {
                throw new ArgumentException("Choose a valid library directory before loading songs.");
            }

            _logger?.Debug("Fetching songs async... Directory: " + libraryDirectory);

            // Creates the folder when it is missing, so the first load of a new path goes on
            // instead of failing the check below.
            Directory.CreateDirectory(libraryDirectory);

            if (!Directory.Exists(libraryDirectory))
            {
                throw new DirectoryNotFoundException(string.Format("The directory \"{0}\" doesn't exist.", _libraryDirectory));
            }

            _libraryDirectory = libraryDirectory;

            Songs.Clear();

            // Set here, not only in the worker, so a second call made before the worker starts
            // is turned away too.
            _isSynching = true;

            Task.Factory.StartNew(() =>
            {
                CollectAllSongs();
            });
        }

        private void CollectAllSongs()
        {
            _logger?.Debug("Fetching songs.");

            try
            {
                _isSynching = true;

                // The repository is opened anew on every collection, with the data folder as
                // storage location and the library folder as the folder to scan.
                _songRepository.Open(_dataFolder, _libraryDirectory, _currentStorageEngineVersion, _resetStorage, _songConverters, _logger);

                var songs = _songRepository.GetAllAvailableSongs();

                _songRepository.Close();

                // The list reaches listeners on the dispatcher's thread. The flag is cleared only
                // after the post is queued.
                _applicationDispatcher?.BeginInvoke(new Action(() =>
                {
                    OnSongsLoaded(songs);
                }));

                _isSynching = false;
            }
            catch (Exception e)
            {
                _logger?.Error("Could not collect all songs", e);

                // A failure still posts an empty list, so listeners waiting for OnSongsLoaded get
                // a reply.
                _isSynching = false;

                var songs = new List<Song>();

                _applicationDispatcher?.BeginInvoke(new Action(() =>
                {
                    OnSongsLoaded(songs);
                }));
            }
        }

        /// <summary>
        /// Runs CollectAllSongs on the caller's thread, not on a task, and takes the library
        /// directory from the new repository's Source.
        /// </summary>
        public void UpdateRepository(ISongRepository songRepository)
        {
            _songRepository = songRepository;
            _libraryDirectory = _songRepository.Source;
            CollectAllSongs();
        }
    }
}
