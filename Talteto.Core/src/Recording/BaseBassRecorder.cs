using CytaLin.Commons.Interfaces;
using Newtonsoft.Json.Linq;
using Talteto.Core.Commons.Helper;
using Talteto.Core.Commons.Infos;
using Talteto.Core.Commons.Models;
using Talteto.Core.Recording.Delegates;
using Talteto.Core.Recording.Interfaces;
using Talteto.Streaming.Commons.Delegates;
using Talteto.Streaming.Commons.Interfaces;
using System;
using System.ComponentModel;
using System.IO;
using ManagedBass;
using ManagedBass.Wasapi;
using System.Runtime.InteropServices;
using System.Threading;
using Talteto.Core.Commons.Enums;

namespace Talteto.Core.Recording
{
    /// <summary>
    /// Records system playback through WASAPI loopback while a streaming source plays, writing each
    /// song to its own wave file between the source's song-started and song-stopped events.
    /// </summary>
    public abstract class BaseBassRecorder : IRecorder, IDisposable
    {
        /// <summary>
        /// The AudioStreamSource that connects to the audio stream.
        /// </summary>
        private IAudioStreamingSource _currentAudioStreamingSource;
        public IAudioStreamingSource AudioStreamingSource { get => _currentAudioStreamingSource; }
        // Callbacks
        /// <summary>
        /// Callback as soon the AudioStreamSource has been able to obtain the album artwork uri.
        /// </summary>
        public event AlbumUriDelegate OnAlbumUri = new AlbumUriDelegate((AlbumUriEventArgs e) => { });

        /// <summary>
        /// Callback after the AudioStreamSource has updated the current song. After updating, the new song will be saved.
        /// </summary>
        public event SongDataUpdatedDelegate OnSongDataUpdated = new SongDataUpdatedDelegate((SongDataUpdatedEventArgs e) => { });
        /// <summary>
        /// Callback as soon the AudioStreamSource is ready for recording.
        /// </summary>
        public event StreamIsReadyDelegate OnAudioSourceIsReady = new StreamIsReadyDelegate(() => { });

        /// <summary>
        /// Callback if the AudioStreamSource got somehow into a faulty state.
        /// </summary>
        public event StreamIsNotReadyDelegate OnAudioSourceIsNotReady = new StreamIsNotReadyDelegate((StreamIsNotReadyEventArgs e) => { });
        /// <summary>
        /// Callback if the AudioStreamSource got disconnected from the audio stream.
        /// </summary>
        public event StreamIsDisconnectedDelegate OnStreamIsDisconnected = new StreamIsDisconnectedDelegate((StreamIsDisconnectedEventArgs e) => { });
        /// <summary>
        /// Callback if the AudioStreamSource connected to the audio stream successfully.
        /// </summary>
        public event StreamIsConnectedDelegate OnStreamIsConnected = new StreamIsConnectedDelegate(() => { });
        /// <summary>
        /// Callback if a new song on the audio stream started.
        /// </summary>
        public event SongStartedDelegate OnSongStarted = new SongStartedDelegate((Song e) => { });
        /// <summary>
        /// Callback if the song on the audio stream stopped.
        /// </summary>
        public event SongStoppedDelegate OnSongStopped = new SongStoppedDelegate((Song e) => { });
        /// <summary>
        /// Callback as soon the RecordingManager is able to convert a song into the desired format.
        /// </summary>
        public event ConvertSongDelegate OnConvertSong = new ConvertSongDelegate((ConvertSongArguments e) => { });

        // Necessary Instances
        private ICytaLin _log;

        // Possible Recording handles
        public bool IsConnected { get => _isConnected; }
        public bool IsReady { get => _isReady; }
        public bool IsRecording { get => _isRecording; }

        // Prefereces
        private string _baseFolder;
        public bool CancelWhenSilent { get; set; }
        public int TimeoutForSilence { get; set; }
        private bool _recordAds;
        private string _cachePath;

        // State
        /// <summary>
        /// Whether the BaseStreamRecorder is connected to the audio stream successfully.
        /// </summary>
        private bool _isConnected;
        private bool _isReady;
        private bool _isRecording;
        /// <summary>
        /// The current state of the AudioStreamSource. Whether its regular buffer is active or the additional one.
        /// </summary>
        private bool _currentBufferA;
        public static object locky = new object();
        private WaveFileWriter _writer;
        private WasapiProcedure _wasapiProcedure;

        // Background Worker
        private BackgroundWorker _isAudioSourceReadyWorker;
        private bool _restartAudioSourceReadyWorker;
        private WaveFormat _waveFormat;
        private RecordingMode _recordingMode;
        private bool disposedValue = false;

        /// <summary>
        /// Handlers are wired to the source here, but WASAPI itself is only initialised once the
        /// source reports a connection.
        /// </summary>
        public BaseBassRecorder(IAudioStreamingSource currentAudioStreamingSource, string baseFolder, string cachePath, bool recordAds = true, ICytaLin log = null, RecordingMode recordingMode = RecordingMode.Quality)
        {
            _currentAudioStreamingSource = currentAudioStreamingSource;
            _log = log;
            _baseFolder = baseFolder;
            _recordAds = recordAds;
            _cachePath = cachePath;
            _currentBufferA = true;
            // Init stream source
            _currentAudioStreamingSource.OnAudioStreamSourceConnected += () => OnAudioStreamingSourceConnected();
            _currentAudioStreamingSource.OnAudioStreamSourceDisconnected += (StreamIsDisconnectedEventArgs e) => OnAudioStreamingSourceDisconnected(e);
            _isAudioSourceReadyWorker = new BackgroundWorker();
            _isAudioSourceReadyWorker.DoWork += CheckAudioSourceReady;
            _isAudioSourceReadyWorker.RunWorkerCompleted += CheckAudioSourceReadyCompleted;
            _isAudioSourceReadyWorker.WorkerSupportsCancellation = true;
            _currentAudioStreamingSource.OnSongStarted +=  (Song song) => OnSongStartedLocal(song);
            _currentAudioStreamingSource.OnSongStopped += (Song song) => OnSongStoppedLocal(song);
            _currentAudioStreamingSource.OnAlbumUri += OnAudioStreamSourceAlbumUri;
            _currentAudioStreamingSource.OnSongDataUpdated += OnAudioStreamSongDataUpdated;
            // The source is told the recorder is not ready until WASAPI has started and a wave
            // format is known.
            _currentAudioStreamingSource.IsTaltetoReady = false;
            // The delegate is kept in a field so the garbage collector does not collect it while
            // native WASAPI still calls back into it.
            _wasapiProcedure = OutWasapiProc;
        }

        private void OnAudioStreamSongDataUpdated(SongDataUpdatedEventArgs args)
        {
            OnSongDataUpdated(args);
        }

        private void OnAudioStreamSourceAlbumUri(AlbumUriEventArgs e)
        {
            OnAlbumUri(e);
        }


        private void OnSongStoppedLocal(Song song)
        {
            _log?.Info($"Song stopped: {song}");
            // The writer is closed under the same lock the capture callback holds, so no block is
            // written into a disposed writer.
            lock (locky)
            {
                _writer?.Dispose();
                _writer = null;
            }
            if (song != null)
            {
                // Convert only if in recording mode - and only valid songs
                if (_isRecording)
                {
                    // A song is passed on for conversion only while recording, when at least one
                    // of artist, album or title is filled, and when it is not an advertisement.
                    if ((
                        !string.IsNullOrWhiteSpace(song.Artist) ||
                        !string.IsNullOrWhiteSpace(song.Album) ||
                        !string.IsNullOrWhiteSpace(song.Title)
                        ) && song.SongType != SongTypes.Advertisment)
                    {
                        _log?.Debug($"Will convert last song. Song: {song.ToString()}");
                        OnConvertSong(new ConvertSongArguments()
                        {
                            Song = song
                        });
                    }
                }
            }
            // Listeners are told the song stopped even when it was null or skipped for conversion.
            OnSongStopped(song);
        }

        private void OnSongStartedLocal(Song song)
        {
            _log?.Info($"Song started: {song}");
            lock (locky)
            {
                // OpenOrCreate does not truncate, so an existing longer file at this path keeps
                // trailing bytes past the new data; FileShare.Read lets other readers open the
                // file while it is being written.
                _writer = new WaveFileWriter(new FileStream(song.FilePath, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.Read), _waveFormat);
            }
            OnSongStarted(song);
        }

        private void CheckAudioSourceReady(object sender, DoWorkEventArgs e)
        {
            if (_currentAudioStreamingSource == null)
            {
                _log?.Error($"_currentAudioStreamingSource was null while checking for being ready.");
                throw new ArgumentNullException($"_currentAudioStreamingSource");
            }
            _log?.Debug($"Waiting for AudioSource to become ready.");
            // Polls readiness every 125 ms and checks for cancellation between polls, so a cancel
            // takes effect within one interval.
            while (_currentAudioStreamingSource != null && _currentAudioStreamingSource.IsAudioSourceReady == false)
            {
                if (_isAudioSourceReadyWorker.CancellationPending)
                {
                    e.Cancel = true;
                    return;
                }
                Thread.Sleep(125);
            }
        }
        private void CheckAudioSourceReadyCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Runs after the worker ends; a cancelled wait and a thrown error both lead to the
            // not-ready event, and only a normal finish leads to the ready event.
            if (e.Cancelled)
            {
                _log?.Debug($"Cancelled AudioSourceReadyWorker.");
                OnAudioSourceIsNotReady(new StreamIsNotReadyEventArgs() { IsCancelled = true });
            }
            else if (e.Error != null)
            {
                _log?.Error($"AudioSourceReadyWorker throws error:{e.Error}");
                OnAudioSourceIsNotReady(new StreamIsNotReadyEventArgs() { IsCancelled = false, Error = e.Error });
            }
            else
            {
                OnAudioSourceIsReady();
                _log?.Debug($"AudioSource signals being ready.");
            }
            // A wait cancelled by PrepareForConnection starts again here, once the worker is free.
            if (_restartAudioSourceReadyWorker)
            {
                _restartAudioSourceReadyWorker = false;
                _isAudioSourceReadyWorker.RunWorkerAsync();
            }
        }

        private void OnAudioStreamingSourceDisconnected(StreamIsDisconnectedEventArgs e)
        {
            _isConnected = false;
            while (BassWasapi.Free()) ;
            ManagedBass.Bass.Free();
            OnStreamIsDisconnected(e);
        }

        private void OnAudioStreamingSourceConnected()
        {
            _isConnected = true;
            // Device -3 is passed to BASSWASAPI as the loopback device, so the system output is
            // captured rather than a microphone. The format arguments are zero, so the device mix
            // format is used. 0.4 and 0.05 are the buffer and update period in seconds.
            if (!BassWasapi.Init(-3, 0, 0, WasapiInitFlags.Shared, 0.4f, 0.05f, _wasapiProcedure, IntPtr.Zero))
            {
                switch (Bass.LastError)
                {
                    case Errors.Unknown:
                        _log?.Error("An unkown error occured while initializing the WASAPI device.");
                        break;
                    case Errors.Init:
                        _log?.Error("Init failed while initializing WASAPI.");
                        break;
                    case Errors.Driver:
                        _log?.Error("The driver wasn't valid when initializing the WASAPI device.");
                        break;
                    case Errors.SampleFormat:
                        _log?.Error("The sample format was invalid while initializing the WASAPI device.");
                        break;
                    case Errors.SampleRate:
                        _log?.Error("The sample rate is invalid.");
                        break;
                    default:
                        _log?.Error($"An unknown error occured while trying to init WASAPI. Error: {Bass.LastError}");
                        break;
                }
            }
            else if (!BassWasapi.GetInfo(out WasapiInfo info))
            {
                _log?.Error($"Unable to retrieve info from the WASAPI device. Error: {Bass.LastError}");
            }
            else
            {
                // The file format is taken from the device mix, for example 48000 Hz and 2
                // channels, giving 32-bit float samples that match the bytes WASAPI delivers.
                _waveFormat = WaveFormat.CreateIeeeFloat(info.Frequency, info.Channels);
                BassWasapi.Start();
                // Readiness is signalled to the source only after capture has started, so songs
                // that start after this point are recorded.
                _currentAudioStreamingSource.IsTaltetoReady = true;
                OnStreamIsConnected();
            }
        }
        byte[] _buffer;
        /// <summary>
        /// Runs on the WASAPI thread. Blocks arriving while no song is open are dropped. The
        /// callback returns 1 in every case so capture continues.
        /// </summary>
        int OutWasapiProc(IntPtr Buffer, int Length, IntPtr User)
        {
            if (_writer != null)
            {
                lock (locky)
                {
                    // The shared buffer only grows and is reused; it is guarded by locky together
                    // with the writer.
                    if (_buffer == null || _buffer.Length < Length)
                        _buffer = new byte[Length];
                    Marshal.Copy(Buffer, _buffer, 0, Length);
                    _writer?.Write(_buffer, Length);
                }
            }
            else
                return 1;
            return 1;
        }
        /// <summary>
        /// This methods prepares the RecordManager for an upcoming connection.
        /// </summary>
        public void PrepareForConnection()
        {
            _log?.Debug($"Preparing for Connection...");
            _log?.Debug($"Init BaseStreamingRecorder");
            _currentAudioStreamingSource.Init(_log, _recordAds, _cachePath);
            _log?.Debug($"Starting _isAudioSourceReadyWorker");
            // If a previous readiness wait is still running it is cancelled first, because
            // RunWorkerAsync on a busy worker throws. The worker is free again only after its
            // completed handler has run, which may be queued to this very thread, so instead of
            // waiting here that handler starts the new wait.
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
        /// Connects the <see cref="AudioSourceRecorder"/> to its <see cref="IAudioStreamingSource"/> and starts the connecting process.
        /// </summary>
        /// <param name="playlist">The playlist that the audio source should play.</param>
        /// <param name="recordingMode">The recording mode to use.</param>
        public void Connect(Playlist playlist, RecordingMode recordingMode)
        {
            _log?.Info($"Connecting...");
            // The mode is stored before the source connects, so the value is in place when the
            // connected handler runs.
            _recordingMode = recordingMode;
            _currentAudioStreamingSource.Connect(playlist, recordingMode);
        }

        /// <summary>
        /// Logs a disconnect request.
        /// </summary>
        public void Disconnect()
        {
            _log?.Info($"Disconnecting...");
        }
        /// <summary>
        /// Starts the recording of the <see cref="AudioStreamingSource"/>.
        /// </summary>
        public void StartRecording()
        {
            _log?.Info($"Start Recording...");
            // The flag is set before the source starts, so a song stopping soon after is already
            // eligible for conversion.
            _isRecording = true;
            _currentAudioStreamingSource.StartRecording();
        }
        /// <summary>
        /// Stops the recording of the <see cref="IAudioStreamingSource"/>.
        /// </summary>
        public void StopRecording()
        {
            _log?.Info($"Stopping Recording...");
            // The flag is cleared first, so a song stopping while the source shuts down is not
            // converted.
            _isRecording = false;
            _currentAudioStreamingSource.StopRecording();
        }

        /// <summary>
        /// Refreshes the library folder when the corresponding setting has been changed in the preferences.
        /// </summary>
        /// <param name="path">The new base folder path.</param>
        public void RefreshLibraryFolder(string path)
        {
            _log?.Info($"Refreshing Library Folder-..");
            // Any failure to create the folder is logged and the previous base folder is kept.
            try
            {
                // Create if not exists
                Directory.CreateDirectory(path);
            }
            catch (UnauthorizedAccessException e)
            {
                _log?.Error($"The caller does not have the required permission.", e);
                return;
            }
            catch (ArgumentNullException e)
            {
                _log?.Error($"path is null.", e);
                return;
            }
            catch (PathTooLongException e)
            {
                _log?.Error($"The specified path, file name, or both exceed the system-defined maximum length. For example, on Windows-based platforms, paths must be less than 248 characters and file names must be less than 260 characters.", e);
                return;
            }
            catch (ArgumentException e)
            {
                _log?.Error($"path is a zero-length string, contains only white space, or contains one or more invalid characters. You can query for invalid characters by using the GetInvalidPathChars method - or - path is prefixed with, or contains, only a colon character(:).", e);
                return;
            }
            catch (DirectoryNotFoundException e)
            {
                _log?.Error($"The specified path is invalid (for example, it is on an unmapped drive).", e);
                return;
            }
            catch (NotSupportedException e)
            {
                _log?.Error($"path contains a colon character (:) that is not part of a drive label (\"C:\\\").", e);
                return;
            }
            catch (IOException e)
            {
                _log?.Error($"The directory specified by path is a file. - or - The network name is not known.", e);
                return;
            }
            catch (Exception e)
            {
                _log?.Error($"A generic exception occured.", e);
                return;
            }
            // The folder is only replaced after CreateDirectory succeeded, so _baseFolder always
            // points to a folder that was created or already existed.
            _baseFolder = path;
        }

        protected virtual void Dispose(bool disposing)
        {
            // The flag stops Bass.Free from running twice when Dispose is called more than once.
            if (!disposedValue)
            {
                if (disposing)
                {
                }
                Bass.Free();
                disposedValue = true;
            }
        }

        
        public void Dispose()
        {
            Dispose(true);
        }
    }
}
