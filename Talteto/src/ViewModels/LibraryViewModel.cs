/*
 * Backs a WPF library view: it loads songs through a LibraryManager built on the song repository,
 * shows them as an observable collection, and drives a BASS-based player for play, pause, next and
 * previous. A 300 ms DispatcherTimer polls the player's length and position into runtime
 * properties and is paused while the user drags the position slider. In edit mode, selecting or
 * launching a song reads its metadata, sets the cut range to the full duration and loads waveform
 * peaks in the background. The range then feeds an export that passes the selection to the cutting
 * service with progress and cancellation. A song change goes through an async handler that can ask
 * for confirmation when the range is marked dirty and revert the selection.
 */
using AbCommons.Commands;
using AbCommons.Helper;
using AbDefault;
using AbLog.Commons.Interfaces;
using NAudio.Wave;
using Talteto.Core.Commons.Helper;
using Talteto.Core.Commons.Models;
using Talteto.Core.Library;
using Talteto.Core.Library.Interfaces;
using Talteto.Core.Player.Interfaces;
using Talteto.Core.Player;
using Talteto.Patterns;
using Talteto.Converter.Commons.Interfaces;
using Talteto.Patterns.Interfaces;
using Talteto.Properties;
using Talteto.Services.Interfaces;
using Talteto.Services;
using Talteto.Settings;
using Talteto.Services.Models;
using Talteto.ViewModels.Base;
using Talteto.Views;
using Ookii.Dialogs.Wpf;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Threading;
using AbLanguage.Interface;
using AbGui.Controls.Dialogs.AbMessageBox;
using Microsoft.Win32;
using System.Windows;
using System.Windows.Controls;
using Talteto.Views.Dialogs;
using Talteto.ViewModels.Dialogs;
using System.Windows.Media.Imaging;
using ManagedBass;
using ZetaLongPaths;
using System.Numerics;
using Talteto.Core.Player.Delegates;

namespace Talteto.ViewModels
{
    public class LibraryViewModel : TaltetoViewModel
    {
        /// <summary>
        /// Static, so every instance shares one lock object. EnableCollectionSynchronization
        /// registers it so WPF locks on it when the bound collection is touched from a thread other
        /// than the UI thread.
        /// </summary>
        private static readonly object _collectionLock = new object();

        #region Fields
        private readonly ISettingsPersister _settingsPersister;
        private readonly ISongRepository _songRepository;
        private readonly List<ISongConverter> _songConverters;
        private readonly LibraryManager _libraryManager;
        private readonly DispatcherTimer _positionTimer;
        private readonly ITaltetoPlayer _taltetoPlayer;
        private readonly ILanguage _language;
        private readonly IWaveformService _waveformService;
        private readonly IAudioCuttingService _audioCuttingService;
        /// <summary>
        /// Used to run the save dialog and the progress text updates of an export on the UI thread.
        /// </summary>
        private readonly Dispatcher dispatcher;

        private ObservableCollection<Song> _songs;
        private Song? _selectedSong;
        private BitmapImage? _backgroundImage;

        private ITaltetoSettings _settings;
        private string _songInformation;

        /// <summary>
        /// Both runtimes are whole numbers in seconds, because the Timespan properties convert them
        /// with TimeSpan.FromSeconds. The timer tick overwrites both from the player.
        /// </summary>
        private long _currentRuntime;
        private long _maximumRuntime;
        private bool _isCurrentlyDragging;

        private Visibility _playPathVisibility;
        private Visibility _pausePathVisibility;
        private bool _isCurrentlyPlaying;
        private bool _isEditMode;

        private string _updateProgressText;

        private Song? _currentlyPlayingSong;
        private double _totalDuration;
        private double _rangeStart;
        private double _rangeEnd;
        private bool _isDirty;
        private IReadOnlyList<float> _waveformData;

        private bool _isCuttingInProgress;
        /// <summary>
        /// Token source of the export that is running. ExportAsync replaces it on every run and
        /// disposes and nulls it in its finally block. CancelCut cancels it.
        /// </summary>
        private CancellationTokenSource? _cts;

        private bool _isWaveformLoading = false;
        /// <summary>
        /// Token source of the current waveform load. Each new load cancels and replaces it, and
        /// leaving edit mode in EditSong cancels it.
        /// </summary>
        private CancellationTokenSource? _waveformCts;
        #endregion


        public string UpdateProgressText
        {
            get => _updateProgressText;
            set => SetProperty(ref _updateProgressText, value);
        }

        /// <summary>
        /// No change notification is raised. Stopping the timer keeps the ticks from overwriting
        /// CurrentRuntime while the slider is being dragged. Releasing the slider restarts polling.
        /// </summary>
        public bool IsCurrentlyDragging
        {
            get => _isCurrentlyDragging;
            set
            {
                if (value)
                    _positionTimer.Stop();
                else
                    _positionTimer.Start();

                _isCurrentlyDragging = value;
            }
        }

        public bool IsWaveformLoading
        {
            get => _isWaveformLoading;
            set => SetProperty(ref _isWaveformLoading, value);
        }

        public IReadOnlyList<float> WaveformData
        {
            get => _waveformData;
            private set => SetProperty(ref _waveformData, value);
        }

        public Song? CurrentlyPlayingSong
        {
            get
            {
                return _currentlyPlayingSong;
            }
            set
            {
                SetProperty(ref _currentlyPlayingSong, value);
            }
        }

        public Song? SelectedSong
        {
            get => _selectedSong;
            // The field is assigned before the handler starts, so the handler and anything it
            // calls see the new song. The setter raises no notification of its own. The handler
            // may later write the old song back if the user declines the switch.
            set
            {
                if (_selectedSong == value)
                    return; // No change

                var oldValue = _selectedSong;
                _selectedSong = value;

                // Fire and forget, do not await (avoid async void)
                _ = HandleSelectedSongChangeAsync(oldValue, value);
            }
        }

        public bool IsSongSelected
        {
            // Raises no change notification itself. OnSelectedSongChanged raises it.
            get => _selectedSong != null;
        }

        public BitmapImage? BackgroundImage
        {
            get => _backgroundImage;
            set => SetProperty(ref _backgroundImage, value);
        }

        public ObservableCollection<Song> Songs
        {
            get => _songs;
            set => SetProperty(ref _songs, value);
        }

        #region Properties
        public string SongInformation
        {
            get => _songInformation;
            set => SetProperty(ref _songInformation, value);
        }

        public bool IsEditMode
        {
            get => _isEditMode;
            set
            {
                // Soft lock edit feature
                if (IsWebsiteVersion)
                {
                    value = false;
                }

                SetProperty(ref _isEditMode, value);
            }
        }

        public TimeSpan CurrentRuntimeTimespan
        {
            // For example, a CurrentRuntime of 125 gives 00:02:05.
            get => TimeSpan.FromSeconds(CurrentRuntime);
        }

        public TimeSpan MaximumRuntimeTimespan
        {
            get => TimeSpan.FromSeconds(MaximumRuntime);
        }

        /// <summary>
        /// The setter rounds the value to a whole second with Convert.ToInt32 before storing it.
        /// Only a real change seeks the player, so writing the same second twice does not seek
        /// again.
        /// </summary>
        public double CurrentRuntime
        {

            get => Convert.ToDouble(_currentRuntime);
            set
            {

                // PositionTimer_Tick writes _currentRuntime directly and skips this setter.
                // Because of that, polling the position never seeks the player back to where it
                // already is.
                if (SetProperty(ref _currentRuntime, (long)Convert.ToInt32(value)))
                    _taltetoPlayer.SongPosition = _currentRuntime;
            }
        }

        public double MaximumRuntime
        {
            get => Convert.ToDouble(_maximumRuntime);
        }

        public Visibility PlayPathVisibility
        {
            get => _playPathVisibility;
            set => SetProperty(ref _playPathVisibility, value);
        }

        public Visibility PausePathVisibility
        {
            get => _pausePathVisibility;
            set => SetProperty(ref _pausePathVisibility, value);
        }

        /// <summary>
        /// The flag raises no notification itself. The setter only swaps which of the two icon
        /// paths is visible, so the play icon shows while stopped and the pause icon shows while
        /// playing.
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

        /// <summary>
        /// For example, title "Intro" with artist "Band" gives "Intro | Band". A blank artist gives
        /// "Intro" alone.
        /// </summary>
        public string SelectedSongInfo
        {
            get
            {
                if (SelectedSong == null)
                    return string.Empty;

                return string.IsNullOrWhiteSpace(SelectedSong.Artist) ? SelectedSong.Title : (SelectedSong.Title + " | " + SelectedSong.Artist);
            }
        }

        /// <summary>
        /// Private setter. TotalDuration changes only through LoadWaveformForSelectedSong, and each
        /// change re-raises CanCut.
        /// </summary>
        public double TotalDuration
        {
            get => _totalDuration;
            private set
            {
                if (SetProperty(ref _totalDuration, value))
                {
                    // Notify properties depending on TotalDuration
                    InvokePropertyChanged(nameof(CanCut));
                }
            }
        }

        /// <summary>
        /// The value is clamped to 0..RangeEnd, so the current RangeEnd limits it. With RangeEnd
        /// 30, a value of 45 becomes 30 and -5 becomes 0. To widen the range, set RangeEnd first,
        /// or the start is cut to the old end.
        /// </summary>
        public double RangeStart
        {
            get => _rangeStart;
            set
            {
                // Ensure start <= end
                var clampedStart = Math.Max(0, Math.Min(value, RangeEnd));
                if (SetProperty(ref _rangeStart, clampedStart))
                {
                    InvokePropertyChanged(nameof(RangeStartFormatted));
                    InvokePropertyChanged(nameof(SelectedRangeDisplay));
                    InvokePropertyChanged(nameof(CanCut));
                }
            }
        }

        /// <summary>
        /// The value is clamped to RangeStart..TotalDuration. With TotalDuration 180 and RangeStart
        /// 20, a value of 200 becomes 180 and 10 becomes 20. When TotalDuration is 0, the end
        /// collapses onto RangeStart.
        /// </summary>
        public double RangeEnd
        {
            get => _rangeEnd;
            set
            {
                // Ensure start <= end <= duration
                var clampedEnd = Math.Max(RangeStart, Math.Min(value, TotalDuration));

                if (SetProperty(ref _rangeEnd, clampedEnd))
                {
                    InvokePropertyChanged(nameof(RangeEndFormatted));
                    InvokePropertyChanged(nameof(SelectedRangeDisplay));
                    InvokePropertyChanged(nameof(CanCut));
                }
            }
        }

        /// <summary>
        /// Set only through MarkDirty and reset on every completed song change.
        /// HandleSelectedSongChangeAsync reads it to decide whether to ask before switching songs.
        /// </summary>
        public bool IsDirty
        {
            get => _isDirty;
            private set => SetProperty(ref _isDirty, value);
        }

        public bool IsCuttingInProgress
        {
            get => _isCuttingInProgress;
            private set => SetProperty(ref _isCuttingInProgress, value);
        }

        /// <summary>
        /// The hh format shows only the hours part of the TimeSpan, so a length of a day or more
        /// loses its days.
        /// </summary>
        public string RangeStartFormatted =>
            TimeSpan.FromSeconds(RangeStart).ToString(@"hh\:mm\:ss");

        public string RangeEndFormatted =>
            TimeSpan.FromSeconds(RangeEnd).ToString(@"hh\:mm\:ss");

        /// <summary>
        /// For example, a start of 30 and an end of 95 give "00:00:30 - 00:01:35 (&lt;translated
        /// label&gt;: 00:01:05)".
        /// </summary>
        public string SelectedRangeDisplay
        {
            get
            {
                if (!IsSongSelected)
                    return string.Empty;

                double duration = RangeEnd - RangeStart;
                string labelDuration = _language.GetTranslation($"{nameof(Talteto)}.{nameof(LibraryView)}.Duration");

                return $"{RangeStartFormatted} - {RangeEndFormatted} ({labelDuration}: {TimeSpan.FromSeconds(duration):hh\\:mm\\:ss})";
            }
        }

        /// <summary>
        /// ExportCommand uses this as its can-execute check. WPF re-reads it when
        /// CommandManager.InvalidateRequerySuggested is called, which the export and waveform code
        /// do when they finish. The TotalDuration setter does not re-clamp RangeEnd, so the
        /// RangeEnd &lt;= TotalDuration test is checked here as well.
        /// </summary>
        public bool CanCut
        {
            get
            {
                return IsSongSelected &&
                    RangeEnd > RangeStart &&
                    RangeEnd <= TotalDuration &&
                    !IsCuttingInProgress &&
                    !IsWaveformLoading;
            }
        }

        /// <summary>
        /// When true, IsEditMode is forced to false and EditSong shows the limitation screen
        /// instead of editing.
        /// </summary>
        public bool IsWebsiteVersion
        {
            get => App.IsWebsiteVersion;
        }
        #endregion

        #region Commands
        public ICommand PreviousCommand { get; }
        public ICommand PlayPauseCommand { get; }
        public ICommand NextCommand { get; }
        public ICommand ResetRangeCommand { get; }
        public ICommand EditCommand { get; }

        public ICommand OpenLibraryInExplorerCommand { get; }
        public ICommand ExportCommand { get; }
        public ICommand CancelCutCommand { get; }
        #endregion

        /// <summary>
        /// At design time the constructor returns at once, leaving fields, commands and the timer
        /// unset. Otherwise it follows this order: it hooks the repository events, builds the
        /// library manager, creates and synchronizes the collection, and starts the song load. It
        /// then creates the player and finally starts the position timer, which reads from the
        /// player on each tick.
        /// </summary>
        public LibraryViewModel(
            ITaltetoSettings settings,
            ISettingsPersister settingsPersister,
            ISongRepository songRepository,
            List<ISongConverter> songConverters,
            IMediator mediator,
            IAbLog? log,
            ILanguage language,
            IWaveformService waveformService,
            IAudioCuttingService audioCuttingService,
            Dispatcher applicationDispatcher,
            string dataFolder
            ) : base(log, mediator)
        {
            if (DebugHelper.IsDesignTime())
                return;

            IsCurrentlyPlaying = false;

            _settings = settings;
            _settingsPersister = settingsPersister;

            _songRepository = songRepository;
            _songRepository.OnDataSourceUpdated += SongRepository_OnDataSourceUpdated;

            _songRepository.OnUpdateStart += SongRepository_OnUpdateStart;
            _songRepository.OnUpdateProgress += SongRepository_OnUpdateProgress;
            _songRepository.OnUpdateEnd += SongRepository_OnUpdateEnd;

            _songConverters = songConverters;

            _waveformService = waveformService;
            _audioCuttingService = audioCuttingService;

            // The settings returned by the persister replace the settings argument stored just
            // above. The library manager and the library path are taken from this result.
            _settings = _settingsPersister.Init();

            _language = language;


            dispatcher = applicationDispatcher;

            // The storage engine version and reset flag from the loaded settings are passed to the
            // library manager.
            _libraryManager = new LibraryManager(_songRepository, _songConverters, dataFolder, _settings.CurrentStorageEngineVersion, _settings.ResetStorage, log, applicationDispatcher, false);
            _libraryManager.OnSongsLoaded += LibraryManager_OnSongsLoaded;

            Songs = new ObservableCollection<Song>();
            BindingOperations.EnableCollectionSynchronization(Songs, _collectionLock);

            // The load is started without being awaited here. The loaded songs arrive later
            // through LibraryManager_OnSongsLoaded, which replaces Songs.
            _libraryManager.LoadSongsAsync(_settings.LibraryPath);

            _taltetoPlayer = new TaltetoBassPlayer();
            _taltetoPlayer.OnPlaybackStopped += TaltetoPlayer_OnPlaybackStopped;

            BackgroundImage = new BitmapImage(new Uri($"pack://application:,,,/{nameof(Talteto)};component/Resources/talteto_album_logo_webstore.png"));

            PlayPathVisibility = Visibility.Visible;
            PausePathVisibility = Visibility.Collapsed;

            // Previous, play/pause and next are enabled only while a song is selected.
            PreviousCommand = new RelayCommand(PreviousTrack, obj => IsSongSelected);
            PlayPauseCommand = new RelayCommand(PlayPause, obj => IsSongSelected);
            NextCommand = new RelayCommand(NextTrack, obj => IsSongSelected);

            OpenLibraryInExplorerCommand = new RelayCommand(OpenLibraryInExplorer);


            // Reset is disabled while peaks are loading. Export follows CanCut, and cancel is
            // enabled only while a cut runs.
            ResetRangeCommand = new RelayCommand(ResetRange, obj => !IsWaveformLoading);
            EditCommand = new RelayCommand(EditSong);
            ExportCommand = new RelayCommand(ExportAsync, obj => CanCut);
            CancelCutCommand = new RelayCommand(CancelCut, obj => IsCuttingInProgress);

            // Starting values that the UI shows until the first tick reads the real values from
            // the player.
            _currentRuntime = 0;
            _maximumRuntime = 100;

            // DispatcherTimer ticks on the UI thread, so the property notifications in
            // PositionTimer_Tick are raised there.
            _positionTimer = new DispatcherTimer();
            _positionTimer.Interval = TimeSpan.FromMilliseconds(300);
            _positionTimer.Tick += PositionTimer_Tick;
            _positionTimer.IsEnabled = true;
            _positionTimer.Start();
        }

        #region Methods
        #region Cutting
        /// <summary>
        /// Cancels the token passed to CutAudioAsync. If the service then throws
        /// OperationCanceledException, ExportAsync shows the cancel text.
        /// </summary>
        private void CancelCut(object obj)
        {
            _cts?.Cancel();
        }

        /// <summary>
        /// Runs as async void from the command. CanCut guarantees a selected song when the command
        /// is enabled. The flow is: cancel any earlier export's token, ask for an output path on
        /// the UI thread, cut the range with progress, show a status for a few seconds, then
        /// refresh the library if the file landed inside it. The finally block runs on every path,
        /// including the early return.
        /// </summary>
        private async void ExportAsync(object obj)
        {
            _cts?.Cancel();
            _cts?.Dispose();
            _cts = new CancellationTokenSource();
            var token = _cts.Token;

            try
            {
                Log?.Info("[CMD] ExportAsync; " + $"SelectedSong: {SelectedSong?.FilePath}, Range: {RangeStart}s - {RangeEnd}s");

                string outputPath = await dispatcher.InvokeAsync(() =>
                {
                    var saveFileDialog = new SaveFileDialog
                    {
                        Title = "Export Audio As",
                        Filter = "Audio Files|*.mp3;*.wav;*.m4a;*.aac|All Files|*.*",
                        DefaultExt = Path.GetExtension(SelectedSong.FilePath),
                        FileName = Path.GetFileNameWithoutExtension(SelectedSong.FilePath) + "_export"
                    };

                    // ShowDialog returns a nullable bool, and only true yields a path. Closing or
                    // cancelling the dialog gives null, which ends the export below.
                    return saveFileDialog.ShowDialog() == true ? saveFileDialog.FileName : null;
                });

                if (string.IsNullOrEmpty(outputPath))
                {
                    Log?.Info("Export cancelled by user");
                    return;
                }

                // Set only after a path is chosen, so a cancelled dialog never shows the cut as
                // running.
                IsCuttingInProgress = true;

                // Create Progress Reporter
                var progress = new Progress<int>(percent =>
                {
                    // Update UI on Main Thread
                    dispatcher.Invoke(() =>
                    {
                        UpdateProgressText = $"{_language.GetTranslation($"{nameof(Talteto)}.{nameof(LibraryView)}.Export.Progress.Percentage")}: {percent}%";
                    });
                });

                // Use the service
                string resultPath = await _audioCuttingService.CutAudioAsync(
                    SelectedSong.FilePath,
                    RangeStart,
                    RangeEnd,
                    outputPath,
                    SelectedSong.Title + " (Exported)",
                    progress,
                    token);

                Log?.Info($"Audio export completed: {resultPath}");

                dispatcher.Invoke(() => UpdateProgressText = _language.GetTranslation($"{nameof(Talteto)}.{nameof(LibraryView)}.Export.Progress.Complete"));
                // The completion text stays for two seconds before it is cleared.
                await Task.Delay(2000);

                UpdateProgressText = string.Empty;
                IsCuttingInProgress = false;

                // A case-insensitive prefix test on the returned path. Only an export written
                // under the library directory triggers a refresh so that the new file can appear
                // in the list.
                if (resultPath.StartsWith(_libraryManager.LibraryDirectory, StringComparison.OrdinalIgnoreCase))
                {
                    await Task.Run(() => _libraryManager.RefreshAsync());
                }
                return;
            }
            catch (OperationCanceledException)
            {
                Log?.Info("Export canceled by user.");
                UpdateProgressText = _language.GetTranslation($"{nameof(Talteto)}.{nameof(LibraryView)}.Export.Progress.Cancel");
                await Task.Delay(2000);

                UpdateProgressText = string.Empty;
                return;
            }
            catch (Exception ex)
            {
                Log?.Error($"Failed to export audio file", ex);
                UpdateProgressText = $"Error: {ex.Message}";
                await Task.Delay(5000);

                UpdateProgressText = string.Empty;
            }
            finally
            {
                // The flag is cleared again here because the cancel, error and early-return paths
                // skip the earlier reset. InvalidateRequerySuggested then makes Export and
                // CancelCut re-check whether they can run.
                IsCuttingInProgress = false;

                _cts?.Dispose();
                _cts = null;

                CommandManager.InvalidateRequerySuggested();
            }
        }
        #endregion

        #region Library-related
        #region Song information
        /// <summary>
        /// A null list is logged and ignored. A song with a blank title gets the file name from its
        /// path as its title, and its album and artist are cleared. The whole list then becomes a
        /// new Songs collection rather than being merged into the old one.
        /// </summary>
        private void LibraryManager_OnSongsLoaded(List<Song> songs)
        {
            if (songs == null)
            {
                Log?.Error($"Songs were null");
                return;
            }

            foreach (var song in songs)
            {
                if (string.IsNullOrWhiteSpace(song.Title))
                {
                    song.Album = string.Empty;
                    song.Artist = string.Empty;
                    song.Title = ZlpPathHelper.GetFileNameFromFilePath(song.FilePath);
                }
            }

            Songs = new ObservableCollection<Song>(songs);
        }

        /// <summary>
        /// Returns silently for a null song or a file that no longer exists. CurrentlyPlayingSong
        /// is taken from SelectedSong, not from the argument; the callers shown here pass
        /// SelectedSong.
        /// </summary>
        internal void LaunchSong(Song song)
        {
            if (song == null || !ZlpIOHelper.FileExists(song.FilePath))
            {
                return;
            }

            SongInformation = song.ToString();
            CurrentlyPlayingSong = SelectedSong;
            _taltetoPlayer.Load(song);
            _taltetoPlayer.Play(false);
            IsCurrentlyPlaying = true;

            // In edit mode, launching a song also reloads its waveform and resets the range to the
            // full length.
            if (IsEditMode)
                LoadWaveformForSelectedSong();
        }
        #endregion

        #region Waveform
        /// <summary>
        /// Reads the metadata synchronously on the calling thread. TotalDuration is set before the
        /// range, so the RangeEnd clamp already has the new upper limit. For example, a 215.4 s
        /// file gives TotalDuration 215.4 and a range of 0..215.4. Invalid metadata sets all three
        /// values to 0 and skips the peak load.
        /// </summary>
        private void LoadWaveformForSelectedSong()
        {
            if (SelectedSong == null || !ZlpIOHelper.FileExists(SelectedSong.FilePath))
                return;

            AudioMetadata metadata = AudioMetadata.FromFile(SelectedSong.FilePath);

            // Sanity check for invalid metadata
            if (!metadata.IsValid)
            {
                Log?.Warn($"Invalid metadata for {SelectedSong.FilePath}. Cannot display waveform.");
                TotalDuration = 0;
                RangeStart = 0;
                RangeEnd = 0;

                return;
            }

            // Update TotalDuration
            TotalDuration = metadata.Duration.TotalSeconds;

            // Update RangeStart and RangeEnd
            RangeStart = 0;
            RangeEnd = TotalDuration;

            // Launch background task to load waveform
            LoadWaveformDataAsync(SelectedSong);
        }

        /// <summary>
        /// Loads waveform data asynchronously. Does nothing if the given song has no file path
        /// </summary>
        /// <param name="song"></param>
        private void LoadWaveformDataAsync(Song song)
        {
            _waveformCts?.Cancel();
            _waveformCts?.Dispose();
            _waveformCts = new CancellationTokenSource();
            var token = _waveformCts.Token;

            if (song == null || string.IsNullOrEmpty(song.FilePath))
                return;

            IsWaveformLoading = true;
            // Clear previous data to update UI (and free up memory)
            WaveformData = null;

            // .InvokeAsync will post the lambda to the UI thread queue and return a task.
            Application.Current.Dispatcher.InvokeAsync(async () =>
            {
                try
                {
                    Log?.Info($"Loading waveform for: {song.FilePath}");

                    // First peaks
                    List<float> peaks = await _waveformService.GeneratePeaksAsync(song.FilePath, targetPointCount: 1000, token);
                    // Discards the result of a load that was replaced while the service was still
                    // working, even if the service itself finished.
                    token.ThrowIfCancellationRequested();
                    // A null result from the service becomes an empty list.
                    WaveformData = peaks ?? new();

                    Log?.Info($"Waveform loaded: {peaks?.Count} peaks");
                }
                catch (OperationCanceledException)
                {
                    Log?.Info("Waveform loading cancelled.");
                }
                catch (Exception ex)
                {
                    Log?.Error("Failed to load waveform data", ex);

                    // Set empty data so the UI doesn't keep spinning the loading animation forever
                    WaveformData = null;
                }
                finally
                {
                    // The flags and properties are raised again and the commands re-queried, so
                    // Reset and Export update once loading ends, whatever the outcome.
                    IsWaveformLoading = false;

                    InvokePropertyChanged(nameof(WaveformData));
                    InvokePropertyChanged(nameof(IsWaveformLoading));

                    CommandManager.InvalidateRequerySuggested();
                }
            });
        }
        #endregion
        #endregion

        #region EditMode / Library Edit Mode
        /// <summary>
        /// A Song passed as the command parameter wins over the current selection. IsEditMode is
        /// read as already set when this runs: false cancels a pending waveform load, and true
        /// selects the song and loads its waveform. If the song was not selected yet, assigning it
        /// already loads the waveform through OnSelectedSongChanged in edit mode. The call below
        /// then starts a second load, which cancels the first.
        /// </summary>
        private void EditSong(object obj)
        {
            if (IsWebsiteVersion)
            {
                ((App)Application.Current).ShowTipFeatureLimitationScreen();
                return;
            }

            var song = obj as Song ?? SelectedSong;

            if (song == null)
            {
                Log?.Warn("No song selected for editing");
                return;
            }

            Log?.Info($"[CMD] EditSong; Song: {song?.FilePath}");

            if (!IsEditMode)
            {
                // If edit mode is being closed, cancel any ongoing waveform load
                _waveformCts?.Cancel();
                return;
            }

            if (SelectedSong != song)
            {
                SelectedSong = song;
            }

            LoadWaveformForSelectedSong();
        }

        /// <summary>
        /// Sets RangeStart before RangeEnd, so the start can drop to 0 before the end widens. With
        /// TotalDuration 180 the range becomes 0..180. A reset also counts as an unsaved change.
        /// </summary>
        private void ResetRange(object obj)
        {
            if (SelectedSong == null)
                return;

            RangeStart = 0;
            RangeEnd = TotalDuration;

            MarkDirty();
            Log?.Info("[CMD] Range reset to full duration");
        }

        /// <summary>
        /// Public so that the view can flag range edits. Only a later song change clears the flag.
        /// </summary>
        public void MarkDirty() => IsDirty = true;

        /// <summary>
        /// With an earlier song and a dirty range, the handler waits for the dialog. While the
        /// dialog is open, _selectedSong already holds the new song. A No answer writes the old
        /// song back to the field and only raises a notification. Any other answer continues with
        /// the switch.
        /// </summary>
        private async Task HandleSelectedSongChangeAsync(Song oldSong, Song newSong)
        {
            // Check for unsaved changes before switching songs
            if (oldSong != null && IsDirty)
            {
                MessageBoxResult result = await ShowConfirmationDialogAsync();

                // User cancelled, revert selection
                if (result == MessageBoxResult.No)
                {
                    // Going through the SelectedSong setter here would start this handler again.
                    _selectedSong = oldSong; // Direct field access to avoid infinite loop
                    InvokePropertyChanged(nameof(SelectedSong));
                    return;
                }
            }

            OnSelectedSongChanged();
        }

        /// <summary>
        /// Builds the dialog with translated title and message and passes MessageBoxButton.OK. The
        /// result is returned unchanged to the caller.
        /// </summary>
        private async Task<MessageBoxResult> ShowConfirmationDialogAsync()
        {
            UserConfirmationDialog popup = new UserConfirmationDialog()
            {
                DataContext = new UserConfirmationDialogViewModel()
                {
                    ConfirmationTitle = _language.GetTranslation($"{nameof(Talteto)}.{nameof(LibraryView)}.Dialog.ConfirmSongSwitch.Title"),
                    ConfirmationMessage = _language.GetTranslation($"{nameof(Talteto)}.{nameof(LibraryView)}.Dialog.ConfirmSongSwitch.Message")
                }
            };
            return await AbMessageBox.ShowInternalAsync(popup, null, MessageBoxButton.OK);
        }

        /// <summary>
        /// The player is stopped and the new song loaded without playing it. CurrentlyPlayingSong
        /// is left unchanged, so a later PlayPause sees a different song and loads it again before
        /// playing.
        /// </summary>
        private void OnSelectedSongChanged()
        {
            // Always reset IsDirty when song changes
            IsDirty = false;

            // Update UI and reset dependent properties
            string[] propertiesToRefresh = [
                    nameof(IsSongSelected),
                    nameof(CurrentlyPlayingSong),
                    nameof(SelectedSongInfo),
                    nameof(WaveformData),
                    nameof(RangeEnd),
                    nameof(RangeStart),
                    nameof(TotalDuration) // Must be called after RangeEnd and RangeStart
                ];

            foreach (var property in propertiesToRefresh)
                InvokePropertyChanged(property);

            _taltetoPlayer.Stop();
            IsCurrentlyPlaying = false;

            // Load waveform only if edit mode is on and a song is selected
            if (_selectedSong != null)
            {
                _taltetoPlayer.Load(SelectedSong);
                if (IsEditMode)
                {
                    // This will also reset RangeStart and RangeEnd
                    LoadWaveformForSelectedSong();
                }
            }

            CommandManager.InvalidateRequerySuggested();
        }

        #endregion

        /// <summary>
        /// Settings changes reload the library, and application shutdown disposes the player.
        /// </summary>
        public override void RegisterCustomListeners()
        {
            Register(MediatorToken.SettingsChanged, SettingsChanged);
            Register(MediatorToken.ApplicationShutdown, Shutdown);
        }

        /// <summary>
        /// Exceptions from disposing the player are swallowed, so the rest of the shutdown goes on.
        /// </summary>
        public void Shutdown(object obj)
        {
            try
            {
                _taltetoPlayer.Dispose();
            }
            catch
            {
            }
        }

        public override void Shutdown()
        {
        }

        #region Event handling
        private void SongRepository_OnUpdateEnd(int value, int maximum)
        {
            UpdateProgressText = string.Empty;
        }

        /// <summary>
        /// Falls back to built-in text when the translation is blank. For example, 3 of 120 gives
        /// "Checking 3 of 120", a line break, then the song's path.
        /// </summary>
        private void SongRepository_OnUpdateProgress(int value, int maximum, Song song)
        {
            string translatedText = AbstractApplication.Language.GetTranslation($"{nameof(Talteto)}.{nameof(LibraryView)}.ScanningProgress");
            if (string.IsNullOrWhiteSpace(translatedText))
                translatedText = "Checking {0} of {1}\r\n{2}";

            UpdateProgressText = string.Format(translatedText, value, maximum, song.FilePath);
        }

        private void SongRepository_OnUpdateStart()
        {
            string translatedText = AbstractApplication.Language.GetTranslation($"{nameof(Talteto)}.{nameof(LibraryView)}.StartScanning");
            if (string.IsNullOrWhiteSpace(translatedText))
                translatedText = "Starting update...";

            UpdateProgressText = translatedText;
        }

        /// <summary>
        /// Payloads that are not TaltetoSettings are ignored. A valid payload replaces the stored
        /// settings and reloads songs from its library path, without awaiting the load.
        /// </summary>
        private void SettingsChanged(object obj)
        {
            if (obj is not TaltetoSettings newSettings)
                return;

            _settings = newSettings;
            _libraryManager.LoadSongsAsync(_settings.LibraryPath);
        }

        /// <summary>
        /// Does nothing if the directory does not exist. Any exception from starting the process is
        /// logged and not rethrown.
        /// </summary>
        private void OpenLibraryInExplorer(object obj)
        {
            try
            {
                Log?.Info($"[CMD] OpenLibraryInExplorer; LibraryDirectory: {_libraryManager.LibraryDirectory}");
                if (ZlpIOHelper.DirectoryExists(_libraryManager.LibraryDirectory))
                    Process.Start(_libraryManager.LibraryDirectory);
            }
            catch (Exception ex)
            {
                Log?.Error($"Unable to open the LibraryDirectory", ex);
            }
        }

        /// <summary>
        /// Refreshes the library whenever the repository reports changed data. The refresh is not
        /// awaited.
        /// </summary>
        private void SongRepository_OnDataSourceUpdated()
        {
            _libraryManager.RefreshAsync();
        }

        /// <summary>
        /// When playback stops, the player moves on to the next song. At the last song NextTrack
        /// does nothing, so playback simply ends.
        /// </summary>
        private void TaltetoPlayer_OnPlaybackStopped(PlaybackStoppedEventArgs e)
        {
            IsCurrentlyPlaying = false;
            NextTrack(null);
        }

        /// <summary>
        /// Writes the backing fields directly instead of the setters, then raises all four
        /// properties. This way a tick only updates the display and never seeks.
        /// </summary>
        private void PositionTimer_Tick(object sender, EventArgs e)
        {
            _maximumRuntime = _taltetoPlayer.SongLength;
            _currentRuntime = _taltetoPlayer.SongPosition;

            InvokePropertyChanged(nameof(MaximumRuntimeTimespan));
            InvokePropertyChanged(nameof(CurrentRuntimeTimespan));

            InvokePropertyChanged(nameof(MaximumRuntime));
            InvokePropertyChanged(nameof(CurrentRuntime));
        }
        #endregion

        #region Media Control
        /// <summary>
        /// Returns without effect when nothing is selected or the selection is not in the current
        /// Songs list. At the last song nothing happens, because there is no wraparound. Otherwise
        /// the next song is selected, which stops the player and loads the song, and LaunchSong
        /// then starts playing it.
        /// </summary>
        private void NextTrack(object? obj)
        {
            if (SelectedSong == null)
                return;

            var currentPosition = Songs.IndexOf(SelectedSong);

            if (currentPosition == -1)
            {
                return;
            }

            Log?.Info($"[CMD] NextTrack; Current Position: {currentPosition}");

            if (currentPosition < Songs.Count - 1)
            {
                SelectedSong = Songs[currentPosition + 1];
                LaunchSong(SelectedSong);
            }
        }

        /// <summary>
        /// The decision depends on the player position. At 3 or less, it selects the previous song,
        /// if there is one, and plays it. Further in, it restarts the current song. For example, a
        /// position of 10 restarts the song and 2 moves back one. On the first song with a position
        /// of 2, the first song restarts.
        /// </summary>
        private void PreviousTrack(object? obj)
        {
            if (SelectedSong == null)
                return;

            var currentPosition = Songs.IndexOf(SelectedSong);

            if (currentPosition == -1)
            {
                return;
            }

            Log?.Info($"[CMD] PreviousTrack; Current Position: {currentPosition}");

            if (_taltetoPlayer.SongPosition <= 3)
            {

                if (currentPosition >= 1)
                    SelectedSong = Songs[currentPosition - 1];
            }

            LaunchSong(SelectedSong);
        }

        /// <summary>
        /// Returns after logging when nothing is selected or the file is missing. Any exception is
        /// logged and leaves the player shown as stopped.
        /// </summary>
        private void PlayPause(object? obj)
        {
            try
            {
                Log?.Info($"[CMD] Play/Pause; SelectedSong: {SelectedSong}");

                if (SelectedSong == null)
                {
                    Log?.Warn("No song selected.");
                    return;
                }

                if (!ZlpIOHelper.FileExists(SelectedSong.FilePath))
                {
                    Log?.Error($"File not found: {SelectedSong.FilePath}");
                    return;
                }

                // Check if the player is already playing the selected song/track
                if (!_taltetoPlayer.IsLoaded || CurrentlyPlayingSong != SelectedSong)
                {
                    _taltetoPlayer.Load(SelectedSong);
                    _taltetoPlayer.Play(false);
                    IsCurrentlyPlaying = true;
                }
                else
                {
                    if (_taltetoPlayer.GetCurrentPlaybackState() == Core.Player.PlaybackState.Playing && IsCurrentlyPlaying)
                    {
                        _taltetoPlayer.Stop();
                        IsCurrentlyPlaying = false;
                    }
                    else
                    {
                        _taltetoPlayer.Play(false);
                        IsCurrentlyPlaying = true;
                    }
                }

                SongInformation = SelectedSong.ToString();
                CurrentlyPlayingSong = SelectedSong;
            }
            catch (Exception ex)
            {
                Log?.Error($"Play/Pause failed", ex);
                IsCurrentlyPlaying = false;
            }
        }
        #endregion
        #endregion
    }
}
