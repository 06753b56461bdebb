/*
 * Holds the player panel's display state: song text, album or playlist name, cover image, playback
 * position and duration with their formatted text and 0 to 1 color offsets, and the recording
 * flag. It reacts to mediator messages wired in RegisterCustomListeners for song starts, song data
 * updates, album image URIs, recording state, settings, target waiting and disconnects, and sends
 * SwitchRecordingState and Disconnect messages back out. Cover images are fetched by a WebClient
 * whose completion handler assigns BackgroundImage through the dispatcher, falling back to the
 * bundled default image. A static silence event from the spectrum analyzer disconnects while
 * recording, and Shutdown removes that subscription and the pending download.
 */
using AbCommons.Commands;
using AbCommons.Helper;
using AbLog.Commons.Interfaces;
using Audion.Visualization;
using Talteto.Core.Commons.Enums;
using Talteto.Core.Commons.Helper;
using Talteto.Core.Commons.IO.Helpers;
using Talteto.Core.Commons.Models;
using Talteto.Patterns;
using Talteto.Patterns.Interfaces;
using Talteto.Settings;
using Talteto.Streaming.Commons.Delegates;
using Talteto.ViewModels.Base;
using Talteto.ViewModels.Interfaces;
using System;
using System.Net;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using ZetaLongPaths;

namespace Talteto.ViewModels
{
    public class PlayerViewModel : TaltetoViewModel, IPlayerViewModel
    {
        /// <summary>
        /// One image shared by every instance; it is shown whenever there is no cover, a download
        /// fails or is cancelled, or the player disconnects.
        /// </summary>
        private static readonly BitmapImage _defaultBackgroundImage = new BitmapImage(new Uri("pack://application:,,,/Talteto;component/Resources/talteto_album_logo.png"));

        public event Action<Song> OnDisconnect;

        public event Action<Song> OnRecording;

        public event Action<Song> OnStopRecording;

        /// <summary>
        /// Replaced by AlbumLoaded for each cover download, with DownloadDataCompleted attached to
        /// every new client.
        /// </summary>
        private WebClient _webClient;
        private readonly string _imageSource;
        private string _songInformation;
        private BitmapImage _backgroundImage;
        private string _albumURL;
        private bool _isRecording;
        /// <summary>
        /// True only after WaitingForTarget has shown a playlist name in Playlist mode; while set,
        /// song and data updates leave PlaylistOrAlbumName unchanged.
        /// </summary>
        private bool _isPlaylistNameShown;
        private ITaltetoSettings _taltetoSettings;
        private string _playlistOrAlbumName;
        private RecordingMode _recordingMode;
        private Visibility _multiTabHintVisibility;
        private int _playbackPosition;
        private int _playbackDuration;
        /// <summary>
        /// While not recording it follows the playback position; while recording it stays where
        /// recording began and only moves down when playback jumps back before it.
        /// </summary>
        private int _notRecordedPosition;
        private double _notRecordedPositionColorOffset;
        private double _playbackPositionColorOffset;
        /// <summary>
        /// Holds the name of the grid to display, either "EmptyGrid" or "DisconnectHelpGrid".
        /// </summary>
        private string _disconnectHelpView;


        public ITaltetoSettings TaltetoSettings { get => _taltetoSettings; }
        public string ImageSource { get => _imageSource; }
        public Visibility MultiTabHintVisibility { get => _multiTabHintVisibility; private set => SetProperty(ref _multiTabHintVisibility, value); }
        public string SongInformation { get => _songInformation; private set => SetProperty(ref _songInformation, value); }
        public string PlaylistOrAlbumName { get => _playlistOrAlbumName; private set => SetProperty(ref _playlistOrAlbumName, value); }
        public BitmapImage BackgroundImage { get => _backgroundImage; set => SetProperty(ref _backgroundImage, value); }
        public string DisconnectHelpView { get => _disconnectHelpView; set => SetProperty(ref _disconnectHelpView, value); }

        public bool IsRecording
        {
            get => _isRecording;
            set
            {
                // Only a real change is logged and broadcast; RecordingState, Disconnected and
                // ForceStopSong write the field directly so they do not send a switch.
                if (SetProperty(ref _isRecording, value))
                {
                    Log?.Info($"Switching Recording State to: {value}");
                    base.NotifyColleagues(MediatorToken.SwitchRecordingState, value);
                }
            }
        }

        public double NotRecordedPositionColorOffset
        {
            get => _notRecordedPositionColorOffset;
            set => base.SetProperty(ref _notRecordedPositionColorOffset, value);
        }

        public double PlaybackPositionColorOffset
        {
            get => _playbackPositionColorOffset;
            set => base.SetProperty(ref _playbackPositionColorOffset, value);
        }

        public int PlaybackPosition
        {
            get => _playbackPosition;
            set
            {
                var result = false;

                // Example: recording with the marker at 120 and a new position of 90 sets both to
                // 90. A value of 0 is excluded, so a reset to zero leaves the marker in place.
                if (_isRecording && value > 0 && value < NotRecordedPosition)
                {
                    result = base.SetProperty(ref _playbackPosition, value);
                    NotRecordedPosition = value;
                    InvokePropertyChanged(nameof(NotRecordedPosition));
                }
                else
                {
                    result = base.SetProperty(ref _playbackPosition, value);
                }

                if (result)
                {
                    InvokePropertyChanged(nameof(PlaybackPositionText));
                    // Fraction of the song played, e.g. 45 of 180 seconds gives 0.25; a zero
                    // duration yields 0 instead of dividing by zero.
                    PlaybackPositionColorOffset = PlaybackDuration > 0 ? (PlaybackPosition / (double)PlaybackDuration) : 0d;
                }
            }
        }

        public int PlaybackDuration
        {
            get => _playbackDuration; 
            set
            {
                // A new duration does not recompute either color offset; they pick it up on the
                // next position or marker change.
                if (base.SetProperty(ref _playbackDuration, value))
                {
                    InvokePropertyChanged(nameof(PlaybackDurationText));
                }
            }
        }

        public int NotRecordedPosition
        {
            get => _notRecordedPosition;
            set 
            {
                if (SetProperty(ref _notRecordedPosition, value))
                {
                    InvokePropertyChanged(nameof(PlaybackDurationText));
                    // Example: marker 30 with duration 120 gives 0.25; zero duration gives 0.
                    NotRecordedPositionColorOffset = PlaybackDuration > 0 ? (value / (double)PlaybackDuration) : 0d;
                }
            }
        }

        public string PlaybackPositionText => ConvertPlaybackTime(PlaybackPosition);

        public string PlaybackDurationText => ConvertPlaybackTime(PlaybackDuration);

        /// <summary>
        /// Compared against the current settings and refreshed through SettingsChanged, since it is
        /// computed on read.
        /// </summary>
        public bool IsDefaultStereoMixSelected => _taltetoSettings.CurrentStreamingPlugin == Core.Commons.Helper.AudioStreamingSourceHelper.DefaultStereoMixId;

        /// <summary>
        /// Shown as the song information while an advertisement plays.
        /// </summary>
        public string AdvertismentText { get; set; }

        public bool IsWebsiteVersion => App.IsWebsiteVersion;

        public ICommand DisconnectCommand { get; }
        public ICommand StartRecordCommand { get; }
        public ICommand StopRecordCommand { get; }
        public ICommand CloseDisconnectViewCommand { get; }
        public ICommand ShowDisconnectViewCommand { get; }
        public ICommand RecordPauseCommand { get; }
        public ICommand ShowTipFeatureLimitationScreenCommand { get; }


        public PlayerViewModel(ITaltetoSettings settings, IAbLog log, IMediator mediator) : base(log, mediator)
        {
            // The commands are created before the design-time return so they exist in the
            // designer; settings, the web client and the silence subscription are only set up at
            // run time, leaving them null in design mode.
            DisconnectCommand = new RelayCommand(DisconnectOperation);
            CloseDisconnectViewCommand = new RelayCommand(SwapDisconnectView);
            ShowDisconnectViewCommand = new RelayCommand(ShowDisconnectView);
            // Start is enabled only when not recording and Stop only when recording; setting
            // IsRecording broadcasts the switch through its setter.
            StartRecordCommand = new RelayCommand(obj => IsRecording = true, obj => !IsRecording);
            StopRecordCommand = new RelayCommand(obj => IsRecording = false, obj => IsRecording);
            ShowTipFeatureLimitationScreenCommand = new RelayCommand(ShowTipFeatureLimitationScreen);

            if (DebugHelper.IsDesignTime()) return;

            MultiTabHintVisibility = Visibility.Collapsed;

            _isRecording = false;

            _taltetoSettings = settings;

            BackgroundImage = _defaultBackgroundImage;

            _webClient = new WebClient();
            _webClient.DownloadDataCompleted += new DownloadDataCompletedEventHandler(DownloadDataCompleted);
            _isPlaylistNameShown = false;
            DisconnectHelpView = "EmptyGrid";

            // Static event, so this subscription must be removed in Shutdown.
            SpectrumAnalyzer.HasSilence += StopRecording;
        }

        private void ShowTipFeatureLimitationScreen(object obj)
        {
            // Refreshes the binding before the screen opens, since the property reads App state on
            // each access.
            InvokePropertyChanged(nameof(IsWebsiteVersion));

            var mainWindow = Application.Current as App;
            mainWindow.ShowTipFeatureLimitationScreen();
        }

        private void ShowDisconnectView(object obj) 
        {
            // While recording the first click toggles the help grid instead of disconnecting;
            // otherwise a Disconnect with a null payload is sent at once.
            if (IsRecording)
            {
                SwapDisconnectView(null);
            }
            else Disconnect(null);
        }

        private void DisconnectOperation(object obj)
        {
            // The payload is true only when the parameter is exactly the string
            // "SAVEANDDISCONNECT"; any other value, non-string or null gives false.
            NotifyColleagues(MediatorToken.Disconnect, Equals(obj as string, "SAVEANDDISCONNECT"));
            SongInformation = string.Empty;
            DisconnectHelpView = "EmptyGrid";
        }

        private void SwapDisconnectView(object obj) 
        {
            // Toggle: "EmptyGrid" becomes "DisconnectHelpGrid", and any other value becomes
            // "EmptyGrid".
            DisconnectHelpView = DisconnectHelpView.Equals("EmptyGrid") ? "DisconnectHelpGrid" : "EmptyGrid";
        }

        private void StopRecording(object o, EventArgs e)
        {
            // Silence only matters during a recording; otherwise it is ignored.
            if (_isRecording)
            {
                Disconnect(null);
            }
        }

        #region Private_Methods

        private void SettingsChanged(object obj)
        {
            // Payloads that are not settings are ignored, leaving the current settings and
            // subscribers untouched.
            var settings = obj as ITaltetoSettings;
            if (settings != null)
            {
                _taltetoSettings = settings;
                OnSettingsChanged(_taltetoSettings);
                InvokePropertyChanged(nameof(IsDefaultStereoMixSelected));
            }
        }

        /// <summary>
        /// Error and cancellation fall back to the default image and log; BackgroundImage is always
        /// assigned through the dispatcher in every branch.
        /// </summary>
        private void DownloadDataCompleted(object sender, DownloadDataCompletedEventArgs e)
        {
            if (e.Error != null)
            {
                Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                {
                    BackgroundImage = _defaultBackgroundImage;
                }));
                Log?.Error("Error while loading Album image", e.Error);
            }
            else if (e.Cancelled)
            {
                Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                {
                    BackgroundImage = _defaultBackgroundImage;
                }));
                Log?.Info("Image download cancelled.");
            }
            else
            {
                // The task only queues work on the dispatcher, so the byte-to-image conversion by
                // ToImage runs inside the dispatcher callback.
                Task.Factory.StartNew(() =>
                {
                    Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        BackgroundImage = e.Result.ToImage(Log);
                    }));
                });
            }
        }

        private void Disconnect(object obj)
        {
            Log?.Info("[CMD] Disconnect clicked.");
            // Sends a null payload, unlike DisconnectOperation, which sends a bool.
            base.NotifyColleagues(MediatorToken.Disconnect, null);
        }

        #endregion

        #region Public_Methods

        /// <summary>
        /// Starts with an empty handler so SettingsChanged can raise it without a null check.
        /// </summary>
        public event Action<ITaltetoSettings> OnSettingsChanged = (c) => { };

        public void Init() 
        {
            BackgroundImage = _defaultBackgroundImage;
            SongInformation = string.Empty;
            // Broadcasts a switch only if recording was on.
            IsRecording = false;
        }

        #endregion

        private void Disconnected(object obj)
        {
            // The image reset is queued; the flag is written directly so the disconnect is not
            // echoed as a recording switch. Playback position and duration are left as they were.
            Application.Current.Dispatcher.BeginInvoke(new Action(() => BackgroundImage = _defaultBackgroundImage));
            _isRecording = false;
            InvokePropertyChanged(nameof(IsRecording));
            SongInformation = string.Empty;
        }

        private void RecordingState(object obj)
        {
            // The cast throws if the payload is not a bool. The state was changed elsewhere, so it
            // is mirrored without the setter, which would broadcast it back as a switch.
            if (IsRecording == (bool)obj) return;
            _isRecording = (bool)obj;
            InvokePropertyChanged(nameof(IsRecording));
        }
        private void AlbumLoaded(object obj)
        {
            // Cancelling the previous client still runs its completion with Cancelled, which
            // queues the default image.
            _webClient.CancelAsync();

            // A cover is fetched only for an AlbumUriEventArgs payload with no error and a
            // non-blank URI; any other case shows the default image and clears _albumURL.
            if (obj is AlbumUriEventArgs albumEventArgs && albumEventArgs.Error == null && !string.IsNullOrWhiteSpace(albumEventArgs.LargeAlbumImageUri))
            {
                // A relative or malformed URI throws here, because UriKind.Absolute is required.
                var uri = new Uri(albumEventArgs.LargeAlbumImageUri, UriKind.Absolute);
                // The random cache path is passed to DownloadDataAsync as its user state object;
                // DownloadDataCompleted does not read it, and the data is kept in memory.
                _albumURL = ZlpPathHelper.Combine(_taltetoSettings.CachePath, PathHelper.GetTaltetoRandomFileName());
                // A cancelled client stays busy until its completion has run, so each download gets a new client.
                _webClient = new WebClient();
                _webClient.DownloadDataCompleted += new DownloadDataCompletedEventHandler(DownloadDataCompleted);
                _webClient.DownloadDataAsync(uri, _albumURL);
            }
            else
            {
                _albumURL = string.Empty;
                Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                {
                    BackgroundImage = _defaultBackgroundImage;
                }));
            }
        }

        private void NewSong(object obj)
        {
            // Anything other than a Song is ignored.
            if (!(obj is Song song)) return;

            if (song.SongType == SongTypes.Advertisment)
            {
                // Advertisements clear the album name unless a playlist name is pinned, and leave
                // position and duration unchanged.
                if (!_isPlaylistNameShown)
                {
                    PlaylistOrAlbumName = string.Empty;
                }
                SongInformation = AdvertismentText;
            }
            else 
            {
                if (!_isPlaylistNameShown)
                {
                    PlaylistOrAlbumName = song.Album;
                }
                SongInformation = song.ToString();
                // Duration is set before position so the position's color offset uses the new
                // song's length; the marker is then aligned to the start position, e.g. 0 for a
                // song starting from the beginning.
                PlaybackDuration = song.PlaybackDuration;
                PlaybackPosition = song.PlaybackPosition;
                NotRecordedPosition = PlaybackPosition;
            }
        }

        public void SetSong(Song song) 
        {
            // Public route into the same handling as a SongStarted message.
            NewSong(song);
        }

        public override void RegisterCustomListeners()
        {
            Register(MediatorToken.SettingsChanged, SettingsChanged);
            Register(MediatorToken.WaitingForTarget, WaitingForTarget);
            Register(MediatorToken.SongStarted, NewSong);
            Register(MediatorToken.ForceStopRecording, ForceStopSong);
            Register(MediatorToken.AlbumUri, AlbumLoaded);
            Register(MediatorToken.SongDataUpdated, SongDataUpdated);
            Register(MediatorToken.RecordingStateChanged, RecordingState);
            Register(MediatorToken.Disconnected, Disconnected);
        }

        /// <summary>
        /// Drops the silence subscription, since the static event would keep this view model alive
        /// and let it still disconnect, and ends a pending cover download without its handler.
        /// </summary>
        public override void Shutdown()
        {
            SpectrumAnalyzer.HasSilence -= StopRecording;
            if (_webClient == null) return;
            _webClient.DownloadDataCompleted -= DownloadDataCompleted;
            _webClient.CancelAsync();
            _webClient.Dispose();
        }

        private void ForceStopSong(object obj)
        {
            // The field is written directly, so no switch is broadcast; requerying makes the Start
            // and Stop commands re-evaluate their IsRecording predicates.
            _isRecording = false;
            InvokePropertyChanged(nameof(IsRecording));
            CommandManager.InvalidateRequerySuggested();
        }

        private void SongDataUpdated(object obj)
        {
            // A payload that is not SongDataUpdatedEventArgs raises a NullReferenceException on
            // the cast result, which is caught and logged.
            try
            {
                if (!_isPlaylistNameShown)
                {
                    PlaylistOrAlbumName = (obj as SongDataUpdatedEventArgs).Song.Album;
                }

                PlaybackDuration = (obj as SongDataUpdatedEventArgs).Song.PlaybackDuration;
                PlaybackPosition = (obj as SongDataUpdatedEventArgs).Song.PlaybackPosition;

                // While recording, the marker stays put so the unrecorded part keeps its offset.
                if (!IsRecording)
                {
                    NotRecordedPosition = (obj as SongDataUpdatedEventArgs).Song.PlaybackPosition;
                }
            }
            catch (Exception ex)
            {
                Log?.Error("Could not update song", ex);
            }
        }

        private void WaitingForTarget(object obj)
        {
            var args = obj as WaitingForTargetArgs;

            // With a playlist, its name is pinned only in Playlist mode; other modes clear the
            // name and let song albums fill it. Without a playlist the name is cleared and
            // unpinned.
            if (args.Playlist != null)
            {
                _recordingMode = args.RecordingMode;
                _isPlaylistNameShown = true;

                if (_recordingMode == RecordingMode.Playlist)
                    PlaylistOrAlbumName = args.Playlist.Name;
                else
                {
                    _isPlaylistNameShown = false;
                    PlaylistOrAlbumName = string.Empty;
                }
                
            }
            else 
            {
                _recordingMode = args.RecordingMode;
                _isPlaylistNameShown = false;
                PlaylistOrAlbumName = string.Empty;
            }
        }

        private string ConvertPlaybackTime(int totalSeconds)
        {
            // Splits seconds into days, hours, minutes and seconds; leading fields appear only
            // when nonzero or a larger one is, e.g. 75 gives "01:15", 3725 gives "01:02:05" and
            // 90061 gives "01:01:01:01".
            int days = totalSeconds / (3600 * 24);
            totalSeconds %= (3600 * 24);

            int hours = totalSeconds / 3600;
            totalSeconds %= 3600;

            int mins = totalSeconds / 60;
            var secs = totalSeconds % 60;
            string timeString = string.Empty;

            if (days > 0)
            {
                timeString += days.ToString("00") + ":";
            }

            if (hours > 0 || days > 0)
            {
                timeString += hours.ToString("00") + ":";
            }

            if (secs > 0 || mins > 0 || hours > 0 || days > 0)
            {
                timeString += mins.ToString("00") + ":";
            }

            // The string is empty only when every field is zero; the custom format "00:00" then
            // renders 0 as "00:00".
            timeString += string.IsNullOrEmpty(timeString) ? secs.ToString("00:00") : secs.ToString("00");
            return timeString;
        }

    }
}
