/*
 * Records what the WASAPI output plays into one WAV file per song, driven by events from an audio
 * streaming source. The constructor subscribes to the source's connection and song events and sets
 * up a background worker that polls until the source reports it is ready. OnSongStartedLocal opens
 * a WaveFileWriter at the song's path, OutWasapiProc writes each captured block into it under a
 * static lock, and OnSongStoppedLocal closes it and may raise OnConvertSong. InitializeBass fills
 * _waveFormat, which every writer opened afterwards uses, and the default-output notification
 * repeats it on the new device.
 */
using ManagedBass;
using ManagedBass.Wasapi;
using Talteto.Core.Commons.Enums;
using Talteto.Core.Commons.Models;
using Talteto.Core.Recording.Delegates;
using Talteto.Core.Recording.Interfaces;
using Talteto.Patterns;
using Talteto.Patterns.Interfaces;
using Talteto.Streaming.Commons.Delegates;
using Talteto.Streaming.Commons.Interfaces;
using AbLog.Commons.Interfaces;
using System;
using System.ComponentModel;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using ZetaLongPaths;

namespace Talteto.Core.Recording
{
    public abstract partial class BaseBassRecorder : IRecorder
    {
        /// <summary>
        /// Static, so every recorder instance shares it. It guards _writer between the WASAPI
        /// callback thread and the song start and stop handlers.
        /// </summary>
        static readonly object _locky = new object();

        /// <summary>
        /// Each event starts with an empty handler, so raising it needs no null check even with no
        /// subscribers.
        /// </summary>
        public event AlbumUriDelegate OnAlbumUri = c => { };
        public event SongDataUpdatedDelegate OnSongDataUpdated = c => { };
        public event StreamIsReadyDelegate OnAudioSourceIsReady = () => { };
        public event StreamIsNotReadyDelegate OnAudioSourceIsNotReady = (c) => { };

        public event StreamIsDisconnectedDelegate OnStreamIsDisconnected = (c) => { };
        public event StreamIsConnectedDelegate OnStreamIsConnected = () => { };

        public event SongStartedDelegate OnSongStarted = c => { };
        public event SongStoppedDelegate OnSongStopped = c => { };

        public event ConvertSongDelegate OnConvertSong = c => { };

        protected readonly IAbLog _log;
        readonly IMediator _mediator;

        string _baseFolder;

        readonly IAudioStreamingSource _currentAudioStreamingSource;
        readonly bool _recordAds;
        readonly string _cachePath;
        readonly bool _isReady;
        bool _isConnected;
        bool _isRecording;

        WaveFileWriter _writer;
        WaveFormat _waveFormat;
        RecordingMode _recordingMode;
        byte[] _buffer;
        /// <summary>
        /// The callbacks are kept in fields so the delegates stay reachable while native BASS holds
        /// pointers to them.
        /// </summary>
        private readonly WasapiProcedure _wasapiProcedure;
        private readonly WasapiNotifyProcedure _wasapiNotifyProcedure;
        private readonly BackgroundWorker _isAudioSourceReadyWorker;
        /// <summary>
        /// PrepareForConnection sets this when it cancels a running check, and
        /// CheckAudioSourceReadyCompleted clears it and starts the worker again.
        /// </summary>
        private bool _restartAudioSourceReadyWorker;

        public IAudioStreamingSource AudioStreamingSource
        {
            get => _currentAudioStreamingSource;
        }
        public bool IsConnected { get => _isConnected; }
        public bool IsReady { get => _isReady; }
        public bool IsRecording { get => _isRecording; }
        public bool CancelWhenSilent { get; set; }
        public int TimeoutForSilence { get; set; }

        /// <summary>
        /// recordingMode is not stored here; _recordingMode is set by Connect.
        /// </summary>
        public BaseBassRecorder(IAudioStreamingSource currentAudioStreamingSource, string baseFolder, string cachePath, bool recordAds = true, IAbLog log = null, RecordingMode recordingMode = RecordingMode.Single)
        {
            _currentAudioStreamingSource = currentAudioStreamingSource;
            _log = log;
            _baseFolder = baseFolder;
            _recordAds = recordAds;
            _cachePath = cachePath;
            _mediator = Mediator.Instance;

            _currentAudioStreamingSource.OnAudioStreamSourceConnected += (() => OnAudioStreamingSourceConnected());
            _currentAudioStreamingSource.OnAudioStreamSourceDisconnected += ((e) => OnAudioStreamingSourceDisconnected(e));

            _isAudioSourceReadyWorker = new BackgroundWorker();
            _isAudioSourceReadyWorker.DoWork += CheckAudioSourceReady;
            _isAudioSourceReadyWorker.RunWorkerCompleted += CheckAudioSourceReadyCompleted;
            _isAudioSourceReadyWorker.WorkerSupportsCancellation = true;

            _currentAudioStreamingSource.OnSongStarted += (song => OnSongStartedLocal(song));
            _currentAudioStreamingSource.OnSongStopped += (song => OnSongStoppedLocal(song));
            _currentAudioStreamingSource.OnAlbumUri += OnAudioStreamSourceAlbumUri;
            _currentAudioStreamingSource.OnSongDataUpdated += OnAudioStreamSongDataUpdated;

            _currentAudioStreamingSource.IsTaltetoReady = false;

            // Each delegate is created once, so every Init call passes the same instance.
            _wasapiProcedure = OutWasapiProc;
            _wasapiNotifyProcedure = WasapiNotifyProc;
        }

        protected virtual void OnSongStoppedInternal(Song song)
        {
            OnSongStopped(song);
        }
        protected virtual void OnConvertSongInternal(ConvertSongArguments args)
        {
            OnConvertSong(args);
        }
        private void OnAudioStreamSongDataUpdated(SongDataUpdatedEventArgs args)
        {
            OnSongDataUpdated(args);
        }
        private void OnAudioStreamSourceAlbumUri(AlbumUriEventArgs e)
        {
            OnAlbumUri(e);
        }
        /// <summary>
        /// The writer is closed first, so the song's file is complete before conversion is
        /// requested.
        /// </summary>
        protected virtual void OnSongStoppedLocal(Song song)
        {
            _log?.Info($"Song stopped: {song}");

            lock (_locky)
            {
                if (_writer != null)
                {
                    _writer.Dispose();
                    _writer = null;
                }
            }
            if (song != null)
            {
                if (_isRecording)
                {
                    // A stopped song is converted only while recording, when at least one of
                    // artist, album or title is non-blank and it is not an advertisement. For
                    // example, a song with only a title and a non-advertisement type is converted.
                    if ((!string.IsNullOrWhiteSpace(song.Artist)
                        || !string.IsNullOrWhiteSpace(song.Album)
                        || !string.IsNullOrWhiteSpace(song.Title))
                        && (song.SongType != SongTypes.Advertisment))
                    {
                        _log?.Debug($"Will convert last song. Song: {song}");
                        OnConvertSong(new ConvertSongArguments()
                        {
                            Song = song
                        });
                        // In the website build one converted song ends the session: recording
                        // stops and the mediator tells its colleagues to force-stop.
                        if (App.IsWebsiteVersion)
                        {
                            StopRecording();
                            _mediator.NotifyColleagues(MediatorToken.ForceStopRecording, null);
                        }
                    }
                }
            }
            // OnSongStopped is raised for every stop, including a null song or one that was not
            // converted.
            OnSongStopped(song);
        }
        /// <summary>
        /// Opens the song's file with OpenOrCreate and FileShare.Read and wraps it in a writer
        /// using the current _waveFormat. From then on OutWasapiProc writes captured audio into it.
        /// </summary>
        private void OnSongStartedLocal(Song song)
        {
            _log?.Info($"Song started: {song}");

            lock (_locky)
            {
                _writer = new WaveFileWriter(new FileStream(song.FilePath, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.Read), _waveFormat);
            }


            OnSongStarted(song);
        }


        /// <summary>
        /// Runs on the worker thread and polls IsAudioSourceReady every 125 ms until it turns true
        /// or cancellation is requested. A cancel sets e.Cancel, so the completed handler sees
        /// Cancelled.
        /// </summary>
        private void CheckAudioSourceReady(object sender, DoWorkEventArgs e)
        {
            if (_currentAudioStreamingSource == null)
            {
                _log?.Error("_currentAudioStreamingSource was null while checking for being ready.");
                // An exception thrown here reaches CheckAudioSourceReadyCompleted as e.Error.
                throw new ArgumentNullException("_currentAudioStreamingSource");
            }

            _log?.Debug("Waiting for AudioSource to become ready.");
            while (_currentAudioStreamingSource != null && !_currentAudioStreamingSource.IsAudioSourceReady)
            {
                if (_isAudioSourceReadyWorker.CancellationPending)
                {

                    e.Cancel = true;
                    return;
                }
                Thread.Sleep(125);
            }
        }
        /// <summary>
        /// Maps the worker's outcome to events: a cancel raises OnAudioSourceIsNotReady with
        /// IsCancelled, an error raises it with the exception, and a normal finish raises
        /// OnAudioSourceIsReady.
        /// </summary>
        private void CheckAudioSourceReadyCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (e.Cancelled)
            {
                _log?.Info($"Canceled AudioSourceReadyWorker.");
                OnAudioSourceIsNotReady(new StreamIsNotReadyEventArgs()
                {
                    IsCancelled = true
                });
            }
            else if (e.Error != null)
            {
                _log?.Error($"AudioSourceReadyWorker throws error:{e.Error?.ToString()}");
                OnAudioSourceIsNotReady(new StreamIsNotReadyEventArgs()
                {
                    IsCancelled = false,
                    Error = e.Error
                });
            }
            else
            {
                OnAudioSourceIsReady();
                _log?.Info($"AudioSource signal is ready.");
            }
            // A check cancelled by PrepareForConnection starts again here, once the worker is free.
            if (_restartAudioSourceReadyWorker)
            {
                _restartAudioSourceReadyWorker = false;
                _isAudioSourceReadyWorker.RunWorkerAsync();
            }
        }
        private void OnAudioStreamingSourceDisconnected(StreamIsDisconnectedEventArgs e)
        {
            // The connection flag is cleared first. Then BassWasapi.Free is repeated until it
            // returns false, releasing WASAPI before BASS itself is freed.
            _isConnected = false;

            while (BassWasapi.Free()) ;
            Bass.Free();
            CloseWriter();

            // When not recording, LastSong is cleared, so subscribers receive no song to keep.
            if (!IsRecording)
            {
                e.LastSong = null;
            }

            OnStreamIsDisconnected(e);
        }
        /// <summary>
        /// Initializes WASAPI with buffering, a 0.4 buffer and 0.05 period length, feeding blocks
        /// to OutWasapiProc. It then builds _waveFormat from the device's reported frequency and
        /// channels.
        /// </summary>
        private void InitializeBass()
        {
            bool alreadyInitialized = false;
            if (!BassWasapi.Init(-3, 0, 0, WasapiInitFlags.Buffer, 0.4f, 0.05f, this._wasapiProcedure, IntPtr.Zero))
            {
                switch (Bass.LastError)
                {
                    case ManagedBass.Errors.Unknown:
                        _log?.Error("An unkown error occured while initializing the WASAPI device.");
                        break;
                    case ManagedBass.Errors.Driver:
                        _log?.Error("The driver wasn't valid when initializing the WASAPI device.");
                        break;
                    case ManagedBass.Errors.SampleFormat:
                        _log?.Error("The sample format was invalid while initializing the WASAPI device.");
                        break;
                    case ManagedBass.Errors.Init:
                        _log?.Error("Init failed while initializing WASAPI.");
                        break;
                    case ManagedBass.Errors.Already:
                        alreadyInitialized = true;
                        break;
                    case ManagedBass.Errors.SampleRate:
                        _log?.Error("The sample rate is invalid.");
                        break;
                    default:
                        _log?.Error($"An unknown error occured while trying to init WASAPI. Error: {Bass.LastError}");
                        break;
                }
                // An Already error counts as success, so the existing init is reused and GetInfo
                // still runs. Every other error is logged and leaves _waveFormat unchanged.
                if (!alreadyInitialized) return;
            }
            if (!BassWasapi.GetInfo(out WasapiInfo info))
            {
                _log?.Error($"Unable to retrieve info from the WASAPI device. Error: {Bass.LastError}");
                return;
            }
            else
                _waveFormat = WaveFormat.CreateIeeeFloat(info.Frequency, info.Channels);
        }
        void WasapiNotifyProc(WasapiNotificationType notify, int device, IntPtr user)
        {
            // When the default output changes, WASAPI is stopped, freed from the old device,
            // reinitialised on the new default device and restarted.
            if (notify == WasapiNotificationType.DefaultOutput)
            {
                // restart the output now
                BassWasapi.Stop(true);
                BassWasapi.Free();
                // InitializeBass also refreshes _waveFormat from the new device, and writers
                // created afterwards use it.
                this.InitializeBass();
                BassWasapi.Start();
            }
        }
        /// <summary>
        /// Called on the WASAPI thread with each block. The unlocked null check skips copying when
        /// no song is open, and 1 is returned for every block, whether written or skipped.
        /// </summary>
        int OutWasapiProc(IntPtr Buffer, int Length, IntPtr User)
        {
            if (_writer == null) return 1;
            lock (_locky)
            {
                // The copy array only grows, so it ends up sized for the largest block seen, and
                // only the first Length bytes are written.
                if (_buffer == null || _buffer.Length < Length) _buffer = new byte[Length];
                Marshal.Copy(Buffer, _buffer, 0, Length);
                try
                {
                    // The writer is checked again inside the lock because a song stop can null it
                    // between the unlocked check and taking the lock.
                    _writer?.Write(_buffer, Length);
                }
                catch (NullReferenceException)
                {
                }
            }
            return 1;
        }

        /// <summary>
        /// Initializes the source with this recorder's settings, then starts the readiness check.
        /// Its outcome arrives later through OnAudioSourceIsReady or OnAudioSourceIsNotReady.
        /// </summary>
        public void PrepareForConnection()
        {
            _log?.Debug($"Preparing for Connection...");

            
            _log?.Debug("Init BaseStreamingRecorder");
            _currentAudioStreamingSource.Init(_log, _recordAds, _cachePath, this);

            _log?.Debug("Starting _isAudioSourceReadyWorker");
            // RunWorkerAsync throws while the worker is busy, so a running check is cancelled
            // before it is started again. The worker is free only once its completed handler has
            // run, which may be queued to this very thread, so that handler starts the new check.
            if (_isAudioSourceReadyWorker.IsBusy)
            {
                _restartAudioSourceReadyWorker = true;
                _isAudioSourceReadyWorker.CancelAsync();
            }
            else
            {
                _isAudioSourceReadyWorker.RunWorkerAsync();
            }
        }

        /// <summary>
        /// Stores the mode, then asks the source to connect. Connection changes come back through
        /// the source events subscribed in the constructor.
        /// </summary>
        public void Connect(Playlist playlist, RecordingMode recordingMode)
        {
            _log?.Info($"Connecting...");
            _recordingMode = recordingMode;

            _currentAudioStreamingSource.Connect(playlist, recordingMode);
        }

        /// <summary>
        /// keepSong is passed through to the source, and the log line is written after that call
        /// returns.
        /// </summary>
        public void Disconnect(bool keepSong = true)
        {
            _currentAudioStreamingSource?.Disconnect(keepSong);

            _log?.Info($"Disconnecting...");
        }

        public void StartRecording()
        {
            _log?.Info($"Start Recording...");
            _isRecording = true;
            _currentAudioStreamingSource.StartRecording();
        }
        public void StopRecording()
        {
            _log?.Info($"Stopping Recording...");
            // The flag is cleared before the source stops, so a song stop raised while stopping is
            // not sent for conversion.
            _isRecording = false;
            CloseWriter();
            _currentAudioStreamingSource.StopRecording();
        }
        /// <summary>
        /// Creates the folder if needed and stores it as _baseFolder only on success. Any exception
        /// is logged and leaves the previous folder in place.
        /// </summary>
        public void RefreshLibraryFolder(string path)
        {
            _log?.Info($"Refreshing Library Folder-..");
            try
            {
                ZetaLongPaths.ZlpIOHelper.CreateDirectory(path);
            }
            catch (UnauthorizedAccessException ex)
            {
                _log?.Error($"The caller does not have the required permission.", ex);
                return;
            }
            catch (ArgumentNullException ex)
            {
                _log?.Error($"{nameof(path)} is null.", ex);
                return;
            }
            catch (PathTooLongException ex)
            {
                _log?.Error($"The specified path, file name, or both exceed the system-defined maximum length. For example, on Windows-based platforms, paths must be less than 248 characters and file names must be less than 260 characters.", ex);
                return;
            }
            catch (ArgumentException ex)
            {
                _log?.Error($"{nameof(path)} is a zero-length string, contains only white space, or contains one or more invalid characters. You can query for invalid characters by using the GetInvalidPathChars method - or - {nameof(path)} is prefixed with, or contains, only a colon character(:).", ex);
                return;
            }
            catch (DirectoryNotFoundException ex)
            {
                _log?.Error($"The specified path is invalid (for example, it is on an unmapped drive).", ex);
                return;
            }
            catch (NotSupportedException ex)
            {
                _log?.Error($"{nameof(path)} contains a colon character (:) that is not part of a drive label (\"C:\\\").", ex);
                return;
            }
            catch (IOException ex)
            {
                _log?.Error($"The directory specified by {nameof(path)} is a file. - or - The network name is not known.", ex);
                return;
            }
            catch (Exception ex)
            {
                _log?.Error($"A generic exception occured.", ex);
                return;
            }
            _baseFolder = path;
        }

        #region IDisposable Support
        private bool _disposedValue = false;
        /// <summary>
        /// The flag makes repeat calls do nothing. disposing is not consulted, so the same release
        /// runs either way.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!_disposedValue)
            {
                ManagedBass.Bass.Free();
                _disposedValue = true;
            }
        }
        public void Dispose()
        {
            Dispose(true);
        }
        #endregion
    }
}
