/*
 * Coordinates one recording session and its follow-up conversion by reacting to mediator messages
 * and to events from a recorder and a song conversion queue. The constructor builds and starts the
 * conversion queue, and settings messages keep its folders, naming scheme and normalization flag
 * current. A WaitingForTarget message creates a recorder whose readiness, connection and song
 * events are forwarded to other view models as mediator notifications. Finished songs are queued
 * for conversion, with the playlist attached in playlist mode. Each change of the SelectedView
 * property is queued onto the WPF dispatcher, so the shown view changes only after the current
 * handler returns.
 */
using AbCommons.Helper;
using AbLanguage;
using AbLog.Commons.Interfaces;
using Talteto.Converter;
using Talteto.Converter.Commons.Interfaces;
using Talteto.Converter.Commons.Models;
using Talteto.Converter.Commons.Naming;
using Talteto.Core.Commons.Enums;
using Talteto.Core.Commons.Models;
using Talteto.Core.Player;
using Talteto.Core.Recording.Factories;
using Talteto.Core.Recording.Interfaces;
using Talteto.Patterns;
using Talteto.Patterns.Interfaces;
using Talteto.Settings;
using Talteto.Streaming;
using Talteto.Streaming.Commons.Delegates;
using Talteto.Streaming.Commons.Interfaces;
using Talteto.ViewModels.Base;
using System;
using System.Windows;

namespace Talteto.ViewModels
{
    /// <summary>
    /// View model behind the home shell; besides its own IDisposable it has a Shutdown path that
    /// also stops the queue and releases the recorder.
    /// </summary>
    public class HomeViewModel : TaltetoViewModel, IDisposable
    {
        private readonly ISettingsPersister _settingsPersister;
        private readonly bool _recordAds;
        private readonly bool _isDriverAvailable;
        private readonly TaltetoPlayer _taltetoSilencePlayer;
        private readonly Language _language;

        private ITaltetoSettings _settings;
        /// <summary>
        /// Null until WaitingForTarget builds a recorder, and set back to null by
        /// TaltetoDisconnect.
        /// </summary>
        private IRecorder _currentRecorder;
        private string _baseFolder;

        /// <summary>
        /// Chosen by SelectedNamingSchemeId in SettingsChanged and copied onto the conversion queue
        /// there.
        /// </summary>
        private NamingScheme _namingScheme;
        private ISongConverter _songConverter;
        private SongConversionQueue _songConversionQueue;
        private string _cacheFolder;
        private IAudioStreamingSource _audioStreamSource;
        private Playlist _playlist;
        private RecordingMode _recordingMode;
        /// <summary>
        /// Last song reported by OnSongStarted; converted when recording is switched off by hand.
        /// </summary>
        private Song _currentSong;
        public string SelectedView
        {
            get => _selectedView;
            // Logs the new value and raises PropertyChanged even when the value is unchanged.
            set
            {
                _selectedView = value;
                Log?.Info($"Setting selected view to: {value}");
                InvokePropertyChanged(nameof(SelectedView));
            }
        }
        private string _selectedView;

        // To detect redundant calls
        private bool disposedValue = false;
        /// <summary>
        /// At design time the constructor leaves every field unset, so the queue is never started.
        /// </summary>
        public HomeViewModel(ITaltetoSettings settings, ISettingsPersister settingsPersister, IAbLog log, ISongConverter songConverter, IMediator mediator, bool recordAds, Language language) : base(log, mediator)
        {
            if (DebugHelper.IsDesignTime())
                return;

            _settings = settings;
            _settingsPersister = settingsPersister;

            _language = language;
            _songConverter = songConverter;
            _recordAds = recordAds;

            _isDriverAvailable = false;
            _recordingMode = RecordingMode.Single;
            Log?.Debug($"Creating {nameof(HomeViewModel)}");
            // The queue must exist before SettingsChanged runs, because that method writes folders
            // and the naming scheme onto it, and those values are in place before Start is called.
            InitializeSongConversionQueue(Log);
            // Only a TaltetoSettings instance is applied here; for any other ITaltetoSettings the
            // base folder, cache folder and naming scheme stay null.
            SettingsChanged(_settings);
            _songConversionQueue.Start();
            Log?.Debug($"Created {nameof(HomeViewModel)}");
        }

        private void InitializeSongConversionQueue(IAbLog log)
        {
            _songConversionQueue = new SongConversionQueue(log);
            _songConversionQueue.OnConversionStarted += OnConversionStarted;
            _songConversionQueue.OnConversionProgress += OnConversionProgress;
            _songConversionQueue.OnConversionFinished += OnConversionFinished;
            _songConversionQueue.OnNormalizationStarted += OnNormalizationStarted;
            _songConversionQueue.OnNormalizationProgress += OnNormalizationProgress;
            _songConversionQueue.OnNormalizationFinished += OnNormalizationFinished;
            _songConversionQueue.OnNormalizationFailed += SongConversionQueue_OnNormalizationFailed;
            // Converter id and plugin settings are set here once, and set again only when a
            // CurrentSongConverterChanged message arrives.
            _songConversionQueue.SongConverterId = _songConverter.Id;
            _songConversionQueue.ConverterPluginsSettings = _settings.ConverterPluginsSettings;
            _songConversionQueue.NormalizeSongs = _settings.NomalizeAfterRecording;
        }

        private void SongConversionQueue_OnNormalizationFailed(Guid id, Song song, Exception ex)
        {
            // The failure callback gets an id and a song rather than an item, so a new
            // SongConversionItem is built to hide the matching notification.
            NotifyColleagues(MediatorToken.HideNormalizationNotification, new SongConversionItem(id, song));
            Log?.Error($"Failed to apply normalization operation on: {song.FilePath}, Id: {id}.", ex);
        }

        private void OnNormalizationFinished(Converter.Commons.Models.SongConversionItem songConversionItem)
        {
            NotifyColleagues(MediatorToken.HideNormalizationNotification, songConversionItem);
        }

        private void OnNormalizationProgress(Core.Normalization.Delegates.SongNormalizationProgressArgs args)
        {
            NotifyColleagues(MediatorToken.ProgressNormalizationNotification, args);
        }

        private void OnNormalizationStarted(Converter.Commons.Models.SongConversionItem songConversionItem)
        {
            NotifyColleagues(MediatorToken.ShowNormalizationNotification, songConversionItem);
        }

        private void OnConversionFinished(SongConversionItem songConversionItem)
        {
            NotifyColleagues(MediatorToken.HideConversionNotification, songConversionItem);
        }

        private void OnConversionProgress(Converter.Commons.Delegates.SongConversionProgressArgs args)
        {
            NotifyColleagues(MediatorToken.ProgressConversionNotification, args);
        }

        private void OnConversionStarted(SongConversionItem songConversionItem)
        {
            NotifyColleagues(MediatorToken.ShowConversionNotification, songConversionItem);
        }

        /// <summary>
        /// The argument is the disconnect flag: a boxed bool is passed through, and null or any
        /// other object gives true. The recorder is disconnected, disposed and dropped, so a new
        /// one is created only by the next WaitingForTarget message.
        /// </summary>
        private void TaltetoDisconnect(object obj)
        {
            if (_currentRecorder == null)
                return;
            _currentRecorder.Disconnect(obj as bool? ?? true);
            _currentRecorder.Dispose();
            _currentRecorder = null;
            Application.Current.Dispatcher.BeginInvoke((Action)(() => SelectedView = "ConnectionView"));
        }

        /// <summary>
        /// Queues the switch to the connection view on the UI dispatcher.
        /// </summary>
        public void Init()
        {
            Log?.Debug($"Initializes {nameof(HomeViewModel)}");
            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                SelectedView = "ConnectionView";
            }));
        }

        /// <summary>
        /// The argument must be a boxed bool, since the cast unboxes it directly. Stopping sends
        /// the current song to conversion; with no recorder the message does nothing.
        /// </summary>
        private void SwitchRecordingState(object obj)
        {
            var state = (bool)obj;
            if (_currentRecorder != null)
            {
                if (state == true)
                    _currentRecorder.StartRecording();
                else
                {
                    _currentRecorder.StopRecording();
                    ConvertSong(_currentSong);
                }
            }

        }

        /// <summary>
        /// Handles both the constructor call and the SettingsChanged message, and passes the new
        /// library path to a live recorder.
        /// </summary>
        private void SettingsChanged(object obj)
        {
            // Anything that is not a TaltetoSettings instance is ignored, and the previous
            // folders and naming scheme remain in place.
            if (!(obj is TaltetoSettings settings))
                return;

            _settings = settings;

            _baseFolder = _settings.LibraryPath;
            _cacheFolder = _settings.CachePath;
            _namingScheme = NamingSchemeFactory.GetNamingSchemeById(_settings.SelectedNamingSchemeId);

            _songConversionQueue.NamingScheme = _namingScheme;
            _songConversionQueue.BaseFolder = _baseFolder;
            _songConversionQueue.CacheFolder = _cacheFolder;
            _songConversionQueue.NormalizeSongs = _settings.NomalizeAfterRecording;
            if (_currentRecorder != null)
            {
                _currentRecorder.RefreshLibraryFolder(_settings.LibraryPath);
            }
        }

        /// <summary>
        /// A null message is logged and ignored; otherwise the converter and the queue's converter
        /// id and plugin settings are replaced together.
        /// </summary>
        private void CurrentSongConverterChanged(object obj)
        {
            var converter = obj as ISongConverter;
            if (obj == null)
            {
                Log?.Error("Received song converter has been null.");
                return;
            }
            _songConverter = converter;
            _songConversionQueue.SongConverterId = converter.Id;
            _songConversionQueue.ConverterPluginsSettings = _settings.ConverterPluginsSettings;
        }

        /// <summary>
        /// Each step has its own try block, so a failure in one does not stop the next; exceptions
        /// are dropped without logging.
        /// </summary>
        private void ApplicationShutDown(object obj)
        {
            try
            {
                _songConversionQueue?.Stop();
            }
            catch { }

            try
            {
                _currentRecorder?.Dispose();
            }
            catch { }

            try
            {
                _taltetoSilencePlayer?.Dispose();
            }
            catch { }
        }

        /// <summary>
        /// Disconnects with the flag true, then queues a switch to the connection view; when a
        /// recorder existed, TaltetoDisconnect has queued the same switch already.
        /// </summary>
        private void CancelWaitingForTarget(object obj)
        {
            TaltetoDisconnect(null);
            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                SelectedView = "ConnectionView";
            }));
        }

        /// <summary>
        /// Handles the Waiting for target event.
        /// </summary>
        /// <param name="obj">The object.</param>
        private void WaitingForTarget(object obj)
        {
            try
            {
                var args = obj as WaitingForTargetArgs;
                Log?.Debug("Switching to WaitingForTarget view.");
                // The view switch is queued before the arguments are read. A null argument throws
                // on the next line and ends in the catch below, and a missing streaming source
                // returns early; in both cases the waiting view stays shown.
                Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                {
                    SelectedView = "WaitingForTargetView";
                }));

                _audioStreamSource = args.AudioStreamingSource;
                if (_audioStreamSource == null)
                    return;
                _playlist = args.Playlist;
                _recordingMode = args.RecordingMode;
                // The source is published on the factory and its id is stored in the settings,
                // which are then broadcast so other listeners see the active plugin.
                AudioStreamSourceFactory.CurrentAudioStreamSource = _audioStreamSource;

                _settings.CurrentStreamingPlugin = _audioStreamSource.Id;
                NotifyColleagues(MediatorToken.SettingsChanged, _settings);

                // The library folder comes from the cached _baseFolder, while the cache path is
                // read straight from the settings.
                SetCurrentRecorder(_audioStreamSource, _baseFolder, _settings.CachePath, _isDriverAvailable, _settings.CancelWhenSilent, _settings.TimeoutForSilence, _recordAds, Log);
            }
            catch (Exception ex)
            {
                Log?.Error("Error happened while waiting for target.", ex);
            }
        }

        /// <summary>
        /// Handlers are attached before PrepareForConnection is called, so every event raised from
        /// then on reaches this view model. The usual sequence is ready, then Connect in
        /// OnAudioSourceIsReady, then connected, then the player view.
        /// </summary>
        private void SetCurrentRecorder(IAudioStreamingSource audioStreamSource, string baseFolder, string cachePath, bool isDriverAvailable, bool cancelWhenSilent, int timeoutForSilence, bool recordAds, IAbLog log)
        {
            // The recording mode comes from the field set by WaitingForTarget, not from a
            // parameter.
            _currentRecorder = RecorderFactory.GetMatchingBassRecorder(audioStreamSource, baseFolder, cachePath, isDriverAvailable, cancelWhenSilent, timeoutForSilence, recordAds, log, _recordingMode);
            _currentRecorder.OnAudioSourceIsNotReady += OnAudioSourceIsNotReady;
            _currentRecorder.OnAudioSourceIsReady += OnAudioSourceIsReady;
            _currentRecorder.OnStreamIsConnected += OnStreamIsConnected;
            _currentRecorder.OnStreamIsDisconnected += OnStreamIsDisconnected;
            _currentRecorder.OnSongStarted += OnSongStarted;
            _currentRecorder.OnSongStopped += OnSongStopped;
            _currentRecorder.OnSongDataUpdated += OnSongDataUpdated;
            _currentRecorder.OnAlbumUri += OnAlbumUri;
            _currentRecorder.OnConvertSong += OnConvertSong;

            Log?.Debug("Adapts the RecordButtonText");
            Log?.Info($"Current audio streaming source: {_currentRecorder.AudioStreamingSource.Name}; Id: {_currentRecorder.AudioStreamingSource.Id}");

            Log?.Debug("Current recorder should prepare for connection.");
            _currentRecorder.PrepareForConnection();
        }

        private void OnSongDataUpdated(SongDataUpdatedEventArgs args)
        {
            NotifyColleagues(MediatorToken.SongDataUpdated, args);
        }

        private void OnConvertSong(Core.Recording.Delegates.ConvertSongArguments e)
        {
            ConvertSong(e.Song);
        }

        /// <summary>
        /// Entry point for the ConvertSong message; anything that is not a Song becomes null and is
        /// dropped by the overload below.
        /// </summary>
        private void ConvertSong(object obj)
        {
            var song = obj as Song;
            ConvertSong(song);
        }

        private void ConvertSong(Song song)
        {
            Log?.Debug("Got new song for conversion.");
            if (song == null)
            {
                Log?.Debug("Object was null, returning.");
                return;
            }

            // Only playlist mode passes the stored playlist; single mode passes null.
            if (_recordingMode == RecordingMode.Playlist)
                _songConversionQueue.Add(song, _language, _playlist);
            else
                _songConversionQueue.Add(song, _language, null);
        }

        /// <summary>
        /// Same as the application shutdown: stops the conversion queue and releases the recorder
        /// and the silence player.
        /// </summary>
        public override void Shutdown()
        {
            ApplicationShutDown(null);
        }

        /// <summary>
        /// Binds each mediator token to its handler; SettingsChanged is registered here as well,
        /// besides the direct constructor call.
        /// </summary>
        public override void RegisterCustomListeners()
        {
            Register(MediatorToken.Disconnect, TaltetoDisconnect);
            Register(MediatorToken.WaitingForTarget, WaitingForTarget);
            Register(MediatorToken.SelectRecordingMode, SelectRecordingMode);
            Register(MediatorToken.CancelWaitingForTarget, CancelWaitingForTarget);
            Register(MediatorToken.SwitchRecordingState, SwitchRecordingState);
            Register(MediatorToken.ApplicationShutdown, ApplicationShutDown);
            Register(MediatorToken.CurrentSongConverterChanged, CurrentSongConverterChanged);
            Register(MediatorToken.ConvertSong, ConvertSong);
            Register(MediatorToken.SettingsChanged, SettingsChanged);

        }



        /// <summary>
        /// Stores the chosen source, or null when the message carries none, and shows the recording
        /// mode view; WaitingForTarget later replaces it with the source from its own arguments.
        /// </summary>
        private void SelectRecordingMode(object obj)
        {
            _audioStreamSource = null;
            _audioStreamSource = obj as IAudioStreamingSource;

            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                SelectedView = "RecordingModeView";
            }));
        }


        private void OnAlbumUri(AlbumUriEventArgs e)
        {
            NotifyColleagues(MediatorToken.AlbumUri, e);
        }

        private void OnSongStopped(Song song)
        {
            NotifyColleagues(MediatorToken.SongStopped, song);
        }

        private void OnSongStarted(Song song)
        {
            _currentSong = song;
            NotifyColleagues(MediatorToken.SongStarted, song);
        }

        /// <summary>
        /// The last song is queued for conversion before the playlist is cleared, so in playlist
        /// mode it still goes in with its playlist. Listeners then get a translated notice and the
        /// error, and the connection view is queued.
        /// </summary>
        private void OnStreamIsDisconnected(StreamIsDisconnectedEventArgs e)
        {
            if (e.LastSong != null)
            {
                OnConvertSong(new Core.Recording.Delegates.ConvertSongArguments() { Song = e.LastSong });
            }
            _playlist = null;
            NotifyColleagues(MediatorToken.ShowInformationNotification, _language.GetTranslation("Talteto.ShellView.Disconnected"));
            NotifyColleagues(MediatorToken.Disconnected, e.Error);
            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                SelectedView = "ConnectionView";
            }));
        }

        /// <summary>
        /// The view switch is only queued, so ConnectionEstablished is usually sent before the
        /// player view appears.
        /// </summary>
        private void OnStreamIsConnected()
        {
            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                SelectedView = "PlayerView";
            }));
            NotifyColleagues(MediatorToken.ConnectionEstablished, null);
        }

        /// <summary>
        /// Connects with the playlist and recording mode stored by WaitingForTarget; does nothing
        /// once the recorder has been dropped.
        /// </summary>
        private void OnAudioSourceIsReady()
        {
            _currentRecorder?.Connect(_playlist, _recordingMode);
        }


        /// <summary>
        /// The event arguments are not read; the UI just goes back to the connection view.
        /// </summary>
        private void OnAudioSourceIsNotReady(StreamIsNotReadyEventArgs e)
        {
            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                SelectedView = "ConnectionView";
            }));
        }

        // IDisposable
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    if (_taltetoSilencePlayer != null)
                        _taltetoSilencePlayer.Dispose();
                }

                disposedValue = true;
            }
        }

        /// <summary>
        /// Calls Dispose(true) without GC.SuppressFinalize, as the type declares no finalizer.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
        }
    }
}
