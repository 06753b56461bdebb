/*
 * Presents the recorded song library and plays songs from it. A LibraryManager loads the songs
 * from the configured library path in the background and hands them back through OnSongsLoaded;
 * reloads follow settings changes and repository updates. A TaltetoPlayer plays the selected song,
 * and a 300 ms DispatcherTimer copies the player's length and position into bindable properties.
 * Next, previous and play/pause work on the Songs list by the index of SelectedSong. When playback
 * stops while IsCurrentlyPlaying is true, the next song starts automatically.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using AlbeLix.Commands;
using AlbeLix.ViewModels;
using CytaLin.Interfaces;
using Talteto.Converter.Commons.Interfaces;
using Talteto.Converter.Commons.Models;
using Talteto.Converter.Commons.Notifications;
using Talteto.Core.Commons.Models;
using Talteto.Core.Library;
using Talteto.Core.Library.Interfaces;
using Talteto.Core.Player;
using Talteto.Core.Player.Delegates;
using Talteto.Gui.Patterns;
using Talteto.Gui.Services;
using Talteto.Gui.Services.Interfaces;
using Talteto.Gui.Settings;

namespace Talteto.Gui.ViewModels
{
    public class LibraryViewModel : BaseViewModel
    {
        private List<Song> _songs;
        private Song _selectedSong;
        private BitmapImage _backgroundImage;
        private ICytaLin _log;
        private ISettings _settings;
        private ISettingsPersister _settingsPersister;
        private ISongRepository _songRepository;
        private IMessageBoxService _messageBoxService;
        private List<ISongConverter> _songConverters;
        private LibraryManager _libraryManager;
        private DispatcherTimer _positionTimer;
        private TaltetoPlayer _taltetoPlayer;
        private string _songInformation;
        private int _currentRuntime;
        private int _maximumRuntime;
        private bool _isCurrentlyDragging;
        private Visibility _playPathVisibility;
        private Visibility _pausePathVisibility;
        private bool _isCurrentlyPlaying;

        /// <summary>
        /// The position timer pauses while the user drags the position slider, so ticks do not
        /// overwrite the dragged value. Releasing the slider starts the timer again.
        /// </summary>
        public bool IsCurrentlyDragging
        {
            get => _isCurrentlyDragging;
            set
            {
                if(value)
                    _positionTimer.Stop();
                else
                    _positionTimer.Start();
                _isCurrentlyDragging = value;
            }
        }

        public Song SelectedSong
        {
            get => _selectedSong;
            set
            {
                _selectedSong = value;
                InvokePropertyChanged(nameof(SelectedSong));
            }
        }

        public BitmapImage BackgroundImage
        {
            get => _backgroundImage;
            set
            {
                _backgroundImage = value;
                InvokePropertyChanged(nameof(BackgroundImage));
            }
        }

        public List<Song> Songs
        {
            get => _songs;
            set
            {
                _songs = value;
                InvokePropertyChanged(nameof(Songs));
            }
        }

        public string SongInformation
        {
            get => _songInformation;
            set
            {
                _songInformation = value;
                InvokePropertyChanged(nameof(SongInformation));
            }
        }

        /// <summary>
        /// Both TimeSpan properties read the integer runtimes as seconds.
        /// </summary>
        public TimeSpan CurrentRuntimeTimespan => TimeSpan.FromSeconds(CurrentRuntime);
        public TimeSpan MaximumRuntimeTimespan => TimeSpan.FromSeconds(MaximumRuntime);

        /// <summary>
        /// Setting the value seeks the player. Convert.ToInt32 rounds to the nearest integer, for
        /// example 12.6 becomes 13 and 2.5 becomes 2. No change notification is raised here; the
        /// next timer tick raises it.
        /// </summary>
        public double CurrentRuntime
        {
            get => Convert.ToDouble(_currentRuntime);
            set
            {
                _currentRuntime = Convert.ToInt32(value);
                _taltetoPlayer.SongPosition = _currentRuntime;
            }
        }

        public double MaximumRuntime => Convert.ToDouble(_maximumRuntime);

        public ICommand PreviousCommand { get; set; }
        public ICommand PlayPauseCommand { get; set; }
        public ICommand NextCommand { get; set; }
        public ICommand OpenLibraryInExplorerCommand { get; set; }

        public Visibility PlayPathVisibility
        {
            get => _playPathVisibility;
            set
            {
                _playPathVisibility = value;
                InvokePropertyChanged(nameof(PlayPathVisibility));
            }
        }

        public Visibility PausePathVisibility
        {
            get => _pausePathVisibility;
            set
            {
                _pausePathVisibility = value;
                InvokePropertyChanged(nameof(PausePathVisibility));
            }
        }

        /// <summary>
        /// While a song is playing, the pause icon is shown and the play icon is hidden, and the
        /// reverse when it is not playing. The flag itself raises no change notification.
        /// </summary>
        public bool IsCurrentlyPlaying
        {
            get => _isCurrentlyPlaying;
            set
            {
                _isCurrentlyPlaying = value;
                if (!IsCurrentlyPlaying)
                {
                    PlayPathVisibility = Visibility.Visible;
                    PausePathVisibility = Visibility.Collapsed;
                }
                else
                {
                    PlayPathVisibility = Visibility.Collapsed;
                    PausePathVisibility = Visibility.Visible;
                }
            }
        }

        public LibraryViewModel(ISettings settings, ISettingsPersister settingsPersister, ISongRepository songRepository,
            List<ISongConverter> songConverters, ICytaLin log, IMessageBoxService messageBoxService)
        {
            IsCurrentlyPlaying = false;
            _settings = settings;
            _settingsPersister = settingsPersister;
            _songRepository = songRepository;
            _songRepository.OnDataSourceUpdated += _songRepository_OnDataSourceUpdated;
            _songConverters = songConverters;
            _messageBoxService = messageBoxService;

            // The settings passed in are replaced by the ones returned from the persister.
            _settings = _settingsPersister.Init();
            _log = log;
            _libraryManager = new LibraryManager(_songRepository, _songConverters, log, false);
            // The handler is attached before the load starts so the result is not missed; Songs is
            // an empty list until it arrives.
            _libraryManager.OnSongsLoaded += _libraryManager_OnSongsLoaded;
            Songs = new List<Song>();

            _libraryManager.LoadSongsAsync(_settings.LibraryPath);

            _taltetoPlayer = new TaltetoPlayer(log);
            _taltetoPlayer.OnPlaybackStopped += _taltetoPlayer_OnPlaybackStopped;

            Mediator.Register(MediatorToken.ApplicationShutdown, LibraryShutdown);
            Mediator.Register(MediatorToken.SettingsChanged, SettingsChanged);

            BackgroundImage = new BitmapImage(new Uri(@"pack://application:,,,/Talteto;component/Resources/talteto_album_logo.png"));
            PlayPathVisibility = Visibility.Visible;
            PausePathVisibility = Visibility.Collapsed;
            PreviousCommand = new RelayCommand(PreviousTrack);
            PlayPauseCommand = new RelayCommand(PlayPause);
            NextCommand = new RelayCommand(NextTrack);
            OpenLibraryInExplorerCommand = new RelayCommand(OpenLibraryInExplorer);
            // Placeholder values until the first timer tick reads the player's real length and
            // position.
            _currentRuntime = 0;
            _maximumRuntime = 100;
            _positionTimer = new DispatcherTimer();
            _positionTimer.Interval = TimeSpan.FromMilliseconds(300);
            _positionTimer.Tick += _positionTimer_Tick;
            _positionTimer.IsEnabled = true;
            _positionTimer.Start();
        }

        private void SettingsChanged(object obj)
        {
            var settings = obj as TaltetoSettings;
            if (settings == null)
                return;
            _settings = settings;
            _libraryManager.LoadSongsAsync(_settings.LibraryPath);
        }

        /// <summary>
        /// Passes the library directory to Process.Start only when it exists; any failure is
        /// logged.
        /// </summary>
        private void OpenLibraryInExplorer(object obj)
        {
            try
            {
                if (Directory.Exists(_libraryManager.LibraryDirectory))
                    Process.Start(_libraryManager.LibraryDirectory);
            }
            catch (Exception e)
            {
                _log?.Error("Unable to open the LibraryDirectory", e);
            }
        }

        private void _songRepository_OnDataSourceUpdated()
        {
            _libraryManager.RefreshAsync();
        }

        /// <summary>
        /// Auto-advance: when a song ends while the view still counts as playing, the next song in
        /// the list starts. After the last song nothing is launched and the flag stays true.
        /// </summary>
        private void _taltetoPlayer_OnPlaybackStopped(PlaybackStoppedEventArgs e)
        {
            if(IsCurrentlyPlaying)
                NextTrack(null);
        }

        /// <summary>
        /// Writes the backing fields directly so the CurrentRuntime setter does not seek, then
        /// raises all four notifications for the bound controls.
        /// </summary>
        private void _positionTimer_Tick(object sender, EventArgs e)
        {
            _maximumRuntime = _taltetoPlayer.SongLength;
            _currentRuntime = _taltetoPlayer.SongPosition;
            InvokePropertyChanged(nameof(MaximumRuntimeTimespan));
            InvokePropertyChanged(nameof(CurrentRuntimeTimespan));
            InvokePropertyChanged(nameof(MaximumRuntime));
            InvokePropertyChanged(nameof(CurrentRuntime));
        }

        /// <summary>
        /// Nothing happens when the selection is missing or not in the list. With three songs and
        /// index 2 selected there is no next song, so the selection stays where it is.
        /// </summary>
        private void NextTrack(object obj)
        {
            if (SelectedSong == null)
                return;
            var indexOf = Songs.IndexOf(SelectedSong);
            if (indexOf == -1)
                return;
            if (indexOf < Songs.Count - 1)
            {
                SelectedSong = Songs[indexOf + 1];
                LaunchSong(SelectedSong);
            }
        }

        /// <summary>
        /// Within the first three units of position the selection moves back one song; later on,
        /// the same song restarts from the beginning. At index 0 the first song always restarts.
        /// </summary>
        private void PreviousTrack(object obj)
        {
            if (SelectedSong == null)
                return;
            var indexOf = Songs.IndexOf(SelectedSong);
            if (indexOf == -1)
                return;
            if (_taltetoPlayer.SongPosition <= 3)
            {
                if (indexOf >= 1)
                    SelectedSong = Songs[indexOf - 1];
            }
            LaunchSong(SelectedSong);
        }

        private void PlayPause(object obj)
        {
            try
            {
                // The song is loaded only when the player has nothing loaded; otherwise the song
                // already loaded is the one played. The flag is toggled on every call, whatever
                // state the player is in.
                if (SelectedSong != null && File.Exists(SelectedSong.FilePath))
                {
                    if (!_taltetoPlayer.IsLoaded)
                        _taltetoPlayer.Load(SelectedSong);

                    SongInformation = SelectedSong.ToString();
                    IsCurrentlyPlaying = !IsCurrentlyPlaying;
                    _taltetoPlayer.Play(false);
                }
                else
                {
                    _log?.Error("Could not play song. Selected Song was null or file didn't exist.");
                    if (SelectedSong != null)
                        _log?.Error($"Path was: {SelectedSong.FilePath}");
                }
            }
            catch (Exception e)
            {
                _log.Debug("Playing Failed.",e);
            }
        }


        /// <summary>
        /// OnLoad makes the image read the whole stream during EndInit, so the MemoryStream can be
        /// disposed when the using block ends.
        /// </summary>
        private BitmapImage ToImage(byte[] array)
        {
            using (var ms = new MemoryStream(array))
            {
                var image = new BitmapImage();
                image.BeginInit();
                image.CacheOption = BitmapCacheOption.OnLoad;
                image.StreamSource = ms;
                image.EndInit();
                return image;
            }
        }

        private void LibraryShutdown(object obj)
        {
            _taltetoPlayer.Dispose();
        }

        private void LibraryNewSong(object obj)
        {
            _libraryManager.LoadSongsAsync(_settings.LibraryPath);
        }

        /// <summary>
        /// A null list is logged and the current Songs are kept. Songs whose title is empty or
        /// whitespace are changed in place: album and artist are blanked and the title becomes the
        /// file name, so "C:\Music\track01.mp3" shows as "track01.mp3".
        /// </summary>
        private void _libraryManager_OnSongsLoaded(List<Song> songs)
        {
            if(songs == null)
                _log?.Error("Songs were null");
            else
            {
                foreach (var song in songs)
                {
                    if (string.IsNullOrWhiteSpace(song.Title))
                    {
                        song.Album = "";
                        song.Artist = "";
                        song.Title = Path.GetFileName(song.FilePath);
                    }
                }
                Songs = songs;
            }
        }

        /// <summary>
        /// Unlike PlayPause, this always reloads the given song and marks the view as playing. A
        /// null song or a missing file is silently ignored.
        /// </summary>
        internal void LaunchSong(Song song)
        {
            if (song != null && File.Exists(song.FilePath))
            {
                SongInformation = song.ToString();
                _taltetoPlayer.Load(song);
                _taltetoPlayer.Play(false);
                IsCurrentlyPlaying = true;
            }
        }
    }
}
