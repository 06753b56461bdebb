/*
 * Connects a streaming source to a recorder, switches the shell between the connection, waiting
 * and player views, and passes recorded songs on to a background conversion queue. Control arrives
 * as mediator messages: WaitingForTarget builds a recorder through RecorderFactory, and that
 * recorder's events drive Connect, the view changes and the song notifications. Settings and the
 * converter choice are copied into the SongConversionQueue, whose start, progress and finish
 * events are relayed back to the mediator. A silent endless source plays on the Talteto device for
 * the view model's lifetime. The static AudioStreamSourceFactory.CurrentAudioStreamSource is set
 * and cleared here and read when the record button text is chosen.
 */
using System;
using System.Threading.Tasks;
using AlbeLix.ViewModels;
using CytaLin.Interfaces;
using CSCore;
using Talteto.Converter;
using Talteto.Converter.Commons.Delegates;
using Talteto.Converter.Commons.Interfaces;
using Talteto.Converter.Commons.Models;
using Talteto.Converter.Commons.Naming;
using Talteto.Core.Commons.Models;
using Talteto.Core.Devices.Factories;
using Talteto.Core.Player;
using Talteto.Core.Recording.Delegates;
using Talteto.Core.Recording.Factories;
using Talteto.Core.Recording.Interfaces;
using Talteto.Core.WaveSource;
using Talteto.Gui.Patterns;
using Talteto.Gui.Settings;
using Talteto.Streaming;
using Talteto.Streaming.Commons.Delegates;
using Talteto.Streaming.Commons.Interfaces;
using Application = System.Windows.Application;

namespace Talteto.Gui.ViewModels
{
    public class HomeViewModel : BaseViewModel, IDisposable
    {
        private ISettings _settings;
        private ISettingsPersister _settingsPersister;
        private ICytaLin _log;
        /// <summary>
        /// The recorder for the active streaming source, or null while none is connected; every
        /// handler checks for null before using it.
        /// </summary>
        private IRecorder _currentRecorder;
        /// <summary>
        /// Copies of the latest TaltetoSettings values, written only by SettingsChanged and passed
        /// to new recorders.
        /// </summary>
        private string _baseFolder;
        private NamingScheme _namingScheme;
        private ISongConverter _songConverter;
        private string _selectedView;
        private bool _recordAds;
        private string _injectionLogFile;
        private SongConversionQueue _songConversionQueue;
        private string _cacheFolder;
        /// <summary>
        /// Stays false until the background check started in the constructor finishes, so a
        /// recorder created earlier is built with false.
        /// </summary>
        private bool _isDriverAvailable;
        //To detect redundant calls
        private bool disposedValue = false;
        private TaltetoPlayer _taltetoSilencePlayer;

        public string SelectedView
        {
            get => _selectedView;
            set
            {
                _selectedView = value;
                _log?.Debug("Sets selected view to: " + value);
                InvokePropertyChanged(nameof(SelectedView));
            }
        }

        public string RecordText { get; set; }
        public string StartRecordText { get; set; }
        public string StopRecordText { get; set; }

        public HomeViewModel(ISettings settings, ISettingsPersister settingsPersister, ICytaLin log, ISongConverter songConverter, bool recordAds,
            string injectionLogFile)
        {
            // At design time nothing is wired up and every field stays at its default.
            if (AlbeLix.Helper.DebugHelper.IsDesignTime()) return;

            _settings = settings;
            _settingsPersister = settingsPersister;
            _log = log;
            _songConverter = songConverter;
            _recordAds = recordAds;

            _log?.Debug("Creating HomeViewModel");

            _injectionLogFile = injectionLogFile;

            _isDriverAvailable = false;

            _songConversionQueue = new SongConversionQueue(_log);
            _songConversionQueue.OnConversionStarted += OnConversionStarted;
            _songConversionQueue.OnConversionProgress += OnConversionProgress;
            _songConversionQueue.OnConversionFinished += OnConversionFinished;
            
            _songConversionQueue.SongConverterId = _songConverter.Id;
            _songConversionQueue.ConverterPluginsSettings = _settings.ConverterPluginsSettings;

            // This fills the queue's naming scheme and folders before the queue starts. If the
            // settings are not TaltetoSettings, SettingsChanged returns early and those stay
            // unset.
            SettingsChanged(_settings);

            //Load a silent audio file to hold the virtual audio device active.
            try
            {
                LoadSilenceForVirtualAudioDevice();
            }
            catch (Exception e)
            {
                _log?.Error("Failed to load silent audio.", e);
            }

            // The queue is started only after SettingsChanged has given it folders and a naming
            // scheme.
            _songConversionQueue.Start();

            // The driver check runs on the thread pool so a slow device query does not hold up
            // construction.
            Task.Factory.StartNew(() => CheckDriverAvailable());

            Mediator.Register(MediatorToken.Disconnect, TaltetoDisconnect);
            Mediator.Register(MediatorToken.WaitingForTarget, WaitingForTarget);
            Mediator.Register(MediatorToken.CancelWaitingForTarget, CancelWaitingForTarget);
            Mediator.Register(MediatorToken.SwitchRecordingState, SwitchRecordingState);
            Mediator.Register(MediatorToken.ApplicationShutdown, ApplicationShutDown);
            Mediator.Register(MediatorToken.CurrentSongConverterChanged, CurrentSongConverterChanged);
            Mediator.Register(MediatorToken.SettingsChanged, SettingsChanged);
        }

        /// <summary>
        /// An endless source is played on the Talteto device so the virtual device stays active.
        /// The source and the output each get their own GetTaltetoDevice call.
        /// </summary>
        private void LoadSilenceForVirtualAudioDevice()
        {
            _taltetoSilencePlayer = new TaltetoPlayer(_log);
            _taltetoSilencePlayer.Load(new EndlessWaveSource(TaltetoDeviceFactory.GetTaltetoDevice(true, null)),
                TaltetoDeviceFactory.GetTaltetoDevice(true, null));
            _taltetoSilencePlayer.OnPlaybackStopped += _taltetoSilencePlayer_OnPlaybackStopped;
            _taltetoSilencePlayer.Play(true);
        }

        /// <summary>
        /// Only failed playback is logged; a normal stop is ignored.
        /// </summary>
        private void _taltetoSilencePlayer_OnPlaybackStopped(Talteto.Core.Player.Delegates.PlaybackStoppedEventArgs e)
        {
            if (e.HasError)
                _log?.Error("EndlessWaveSource had an error", e.Exception);
        }

        private void CheckDriverAvailable()
        {
            try
            {
                // Any exception from the driver query is treated the same as no driver being
                // present.
                _isDriverAvailable = TaltetoDeviceFactory.IsDriverAvailable(null);
            }
            catch (Exception e)
            {
                _log?.Error("DriverCheck failed.", e);
                _isDriverAvailable = false;
            }
        }

        /// <summary>
        /// These three handlers relay the queue's events to the mediator: start shows the
        /// conversion notification, progress updates it and finish hides it.
        /// </summary>
        private void OnConversionFinished(SongConversionItem songConversionItem)
        {
            Mediator.NotifyColleagues(MediatorToken.HideConversionNotification, songConversionItem);
        }

        private void OnConversionProgress(SongConversionProgressArgs args)
        {
            Mediator.NotifyColleagues(MediatorToken.ProgressConversionNotification, args);
        }

        private void OnConversionStarted(SongConversionItem songConversionItem)
        {
            Mediator.NotifyColleagues(MediatorToken.ShowConversionNotification, songConversionItem);
        }

        /// <summary>
        /// The recorder is disconnected before it is disposed, and the field is cleared so later
        /// handlers and SetRecordButtonText treat it as gone. The payload is ignored, so
        /// CancelWaitingForTarget can pass null.
        /// </summary>
        private void TaltetoDisconnect(object obj)
        {
            if (_currentRecorder != null)
            {
                _currentRecorder.Disconnect();
                _currentRecorder.Dispose();
                _currentRecorder = null;
            }
            SelectedView = nameof(ViewNames.ConnectionView);
        }

        public void Init()
        {
            _log?.Debug("Initializes " + nameof(HomeViewModel));
            SelectedView = nameof(ViewNames.ConnectionView);
        }

        /// <summary>
        /// The payload must be a boxed bool: true starts recording and false stops it. Without a
        /// recorder the message is ignored and the button text is left unchanged.
        /// </summary>
        private void SwitchRecordingState(object obj)
        {
            var isRecording = (bool) obj;
            if (_currentRecorder != null)
            {
                if (isRecording)
                    _currentRecorder.StartRecording();
                else
                {
                    _currentRecorder.StopRecording();
                }
                SetRecordButtonText(isRecording);
            }
        }

        /// <summary>
        /// The generic RecordText is sent when there is no recorder, no current stream source, or
        /// the source is controlled externally. Otherwise the text reflects the next action: with
        /// isRecording true the button shows StopRecordText, and with false it shows
        /// StartRecordText.
        /// </summary>
        public void SetRecordButtonText(bool isRecording)
        {
            if (_currentRecorder == null)
                Mediator.NotifyColleagues(MediatorToken.SetRecordButtonText, RecordText);
            else if (AudioStreamSourceFactory.CurrentAudioStreamSource == null)
                Mediator.NotifyColleagues(MediatorToken.SetRecordButtonText, RecordText);
            else if (!AudioStreamSourceFactory.CurrentAudioStreamSource.IsControlledExternally)
            {
                if (isRecording)
                    Mediator.NotifyColleagues(MediatorToken.SetRecordButtonText, StopRecordText);
                else
                    Mediator.NotifyColleagues(MediatorToken.SetRecordButtonText, StartRecordText);
            }
            else
                Mediator.NotifyColleagues(MediatorToken.SetRecordButtonText, RecordText);
        }

        /// <summary>
        /// Payloads that are not TaltetoSettings are ignored. Otherwise the library path, cache
        /// path and naming scheme are copied into the queue, so songs queued afterwards use the new
        /// values.
        /// </summary>
        private void SettingsChanged(object obj)
        {
            var settings = obj as TaltetoSettings;
            if (settings == null)
                return;
            _settings = settings;
            _baseFolder = _settings.LibraryPath;
            _cacheFolder = _settings.CachePath;
            // The scheme is looked up from the stored id each time, so a change of scheme in
            // settings takes effect for the next queued song.
            _namingScheme = NamingSchemeFactory.GetNamingSchemeById(_settings.SelectedNamingSchemeId);
            _songConversionQueue.NamingScheme = _namingScheme;
            _songConversionQueue.BaseFolder = _baseFolder;
            _songConversionQueue.CacheFolder = _cacheFolder;

            if (_currentRecorder != null)
            {
                //To refresh already loaded song list
                _currentRecorder.RefreshLibraryFolder(_settings.LibraryPath);
            }
        }

        /// <summary>
        /// A null payload is logged and ignored. Plugin settings are copied again from the current
        /// settings together with the new converter id.
        /// </summary>
        private void CurrentSongConverterChanged(object obj)
        {
            var converter = obj as ISongConverter;
            if (obj == null)
            {
                _log?.Error("Received song converter has been null.");
                return;
            }
            _songConverter = converter;
            _songConversionQueue.SongConverterId = converter.Id;
            _songConversionQueue.ConverterPluginsSettings = _settings.ConverterPluginsSettings;
        }

        /// <summary>
        /// Stops the queue, then releases the recorder and the silence player. Any exception from
        /// these steps is caught and discarded, so it never reaches the mediator's caller.
        /// </summary>
        private void ApplicationShutDown(object obj)
        {
            try
            {
                _songConversionQueue?.Stop();
                _currentRecorder?.Dispose();
                _taltetoSilencePlayer?.Dispose();
            }
            catch
            {
                
            }
        }

        private void CancelWaitingForTarget(object obj)
        {
            TaltetoDisconnect(null);
            SelectedView = nameof(ViewNames.ConnectionView);
        }

        /// <summary>
        /// The waiting view is shown even when the payload is not a streaming source. When it is
        /// one, it becomes the global current source before the recorder is built, because
        /// SetRecordButtonText reads that static property.
        /// </summary>
        private void WaitingForTarget(object obj)
        {
            try
            {
                _log?.Debug("Switching to WaitingForTarget view.");
                SelectedView = nameof(ViewNames.WaitingForTargetView);
                var audioStreamSource = obj as IBaseAudioStreamingSource;
                if (audioStreamSource == null)
                    return;
                AudioStreamSourceFactory.CurrentAudioStreamSource = audioStreamSource;
                SetCurrentRecorder(
                    audioStreamSource, 
                    _baseFolder, 
                    _injectionLogFile, 
                    _settings.CachePath,
                    _isDriverAvailable, 
                    _settings.UseTaltetoAudioDevice,
                    _recordAds, 
                    _log);
            }
            catch (Exception e)
            {
                _log?.Error("Error while waiting for target", e);
            }
        }

        /// <summary>
        /// All handlers are attached before PrepareForConnection, so readiness events raised from
        /// then on reach them. A ready source leads to Connect, then to a connected event that
        /// shows the player view; a source that is not ready leads back to the connection view.
        /// </summary>
        private void SetCurrentRecorder(IBaseAudioStreamingSource audioStreamSource, string baseFolder, string injectionLogFile, 
            string cachePath, bool isDriverAvailable, bool useTaltetoAudioDevice, bool recordAds, ICytaLin log)
        {
            _currentRecorder = RecorderFactory.GetMatchingRecorder(audioStreamSource, baseFolder, injectionLogFile, 
                cachePath, isDriverAvailable, useTaltetoAudioDevice, recordAds, log);

            _currentRecorder.OnAudioSourceIsNotReady += OnAudioSourceIsNotReady;
            _currentRecorder.OnAudioSourceIsReady += OnAudioSourceIsReady;
            _currentRecorder.OnStreamIsConnected += OnStreamIsConnected;
            _currentRecorder.OnStreamIsDisconnected += OnStreamIsDisconnected;
            _currentRecorder.OnSongStarted += OnSongStarted;
            _currentRecorder.OnSongStopped += OnSongStopped;
            _currentRecorder.OnAlbumUri += OnAlbumUri;
            _currentRecorder.OnConvertSong += OnConvertSong;

            _log?.Debug("Adapts the RecordButtonText");
            // A new recorder starts out not recording.
            SetRecordButtonText(false);

            _log?.Debug("Current audio streaming source: " + _currentRecorder.AudioStreamingSource.Name +
                        " Id: " + _currentRecorder.AudioStreamingSource.Id);
            _log?.Debug("Current recorder should prepare for connection.");
            _currentRecorder.PrepareForConnection();
        }

        private void OnConvertSong(ConvertSongArguments e)
        {
            ConvertSong(e.Song);
        }

        /// <summary>
        /// Null songs are logged and skipped; any other song is appended to the conversion queue.
        /// </summary>
        private void ConvertSong(Song song)
        {
            _log?.Debug("Got new song for conversion.");
            if (song == null)
            {
                _log?.Debug("Object was null, returning.");
                return;
            }
            _songConversionQueue.Add(song);
        }

        private void OnAlbumUri(AlbumUriEventArgs e)
        {
            Mediator.NotifyColleagues(MediatorToken.AlbumUri, e);
        }

        private void OnSongStopped(Song song)
        {
            Mediator.NotifyColleagues(MediatorToken.SongStopped, song);
        }

        private void OnSongStarted(Song song)
        {
            Mediator.NotifyColleagues(MediatorToken.SongStarted, song);
        }

        /// <summary>
        /// The song still in progress when the stream drops is queued for conversion, so it is not
        /// lost. The current source is cleared last, after the view has been switched.
        /// </summary>
        private void OnStreamIsDisconnected(StreamIsDisconnectedEventArgs e)
        {
            if(e.LastSong != null)
                OnConvertSong(new ConvertSongArguments() { Song = e.LastSong });
            Mediator.NotifyColleagues(MediatorToken.ShowInformationNotification,
                Application.Current.FindResource("Talteto.Gui.ShellView.Disconnected") as string);
            Mediator.NotifyColleagues(MediatorToken.Disconnected, e.Error);
            SelectedView = nameof(ViewNames.ConnectionView);
            AudioStreamSourceFactory.CurrentAudioStreamSource = null;
        }

        private void OnStreamIsConnected()
        {
            SelectedView = nameof(ViewNames.PlayerView);
        }

        private void OnAudioSourceIsReady()
        {
            _currentRecorder?.Connect();
        }

        private void OnAudioSourceIsNotReady(StreamIsNotReadyEventArgs e)
        {
            SelectedView = nameof(ViewNames.ConnectionView);
        }


        #region IDisposable Support
        // This code added to correctly implement the disposable pattern.
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    _taltetoSilencePlayer?.Dispose();
                }

                disposedValue = true;
            }
        }

        // This code added to correctly implement the disposable pattern.
        public void Dispose()
        {
            // Do not change this code. Put cleanup code in Dispose(bool disposing) above.
            Dispose(true);
        }
        #endregion
    }
}
