/*
 * Receives now-playing track data that a browser posts as JSON to a local HTTP listener, and turns
 * each new track into song events for the recorder. Init must run first: it creates and starts the
 * listener, whose callback SendResponse parses each body, compares it with the last accepted track
 * and notes the browser that sent it. Once IsAudioSourceReady and IsTaltetoReady both hold,
 * SendResponse builds a Song, adds it to the playlist and raises stopped, album-image and started
 * events. Connect supplies the playlist and recording mode; Disconnect and Dispose stop the
 * listener. A static lock serializes request handling, which changes the shared raw-JSON,
 * browser-data and song fields.
 */
using AbLog.Interfaces;
using Talteto.Core.Commons.Enums;
using Talteto.Core.Commons.IO.Helpers;
using Talteto.Core.Commons.Models;
using Talteto.Streaming.Commons.Delegates;
using Talteto.Streaming.Commons.Interfaces;
using Talteto.Streaming.Commons.Listener;
using Talteto.Streaming.Commons.Models.Web;
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Windows;
using System.Web.Script.Serialization;

namespace Talteto.Streaming.Web.GooglePlayMusic
{
    public class GooglePlayMusic : IWebAudioStreamingSource, IDisposable, INotifyPropertyChanged
    {
        #region Fields

        /// <summary>
        /// Static, so it is shared by every instance; each request body is read and handled while
        /// holding it.
        /// </summary>
        private static object _lock = new object();
        private string _name;
        private string _description;
        private WebServer _taltetoHttpServer;
        /// <summary>
        /// Last track that produced a song; it changes only after a song is raised, and new posts
        /// are compared against it to tell a track change from a pause or a repeat.
        /// </summary>
        private TaltetoBrowserData _oldTaltetoBrowserData;
        private TaltetoBrowserData _currentTaltetoBrowserData;
        private IAbLog _logger;
        private string _rawJsonData;
        /// <summary>
        /// Last raw body seen, used to drop identical posts early; it is reset to "" when the
        /// source is not ready so that the same body is handled again later.
        /// </summary>
        private string _oldRawJsonData;
        private Process _browserProcess;
        /// <summary>
        /// Holds "chrome" or "firefox", taken from the posted Browser field; it is used as the
        /// process name to search for and decides UseTaltetoAudioDriver.
        /// </summary>
        private string _usedBrowser;
        private Song _lastSong;
        private Song _currentSong;
        private bool _foundBrowser;
        private bool _isTaltetoReady;
        private string _service;
        private string _waitingActionDescription;
        private bool disposedValue;

        #endregion

        #region Events

        public event StreamIsConnectedDelegate OnAudioStreamSourceConnected = () => { };

        public event SongStartedDelegate OnSongStarted = p => { };

        public event AlbumUriDelegate OnAlbumUri = p => { };

        public event SongStoppedDelegate OnSongStopped = p => { };

        public event StreamIsDisconnectedDelegate OnAudioStreamSourceDisconnected = p => { };

        public event UpdateWaitingActionDescription OnWaitingActionDescriptionUpdated = p => { };

        #endregion

        Application _application;
        public GooglePlayMusic(Application application)
        {
            _application = application;
            Name = "Google Play Music";
            Description = "Google Play Music";
            _oldRawJsonData = "";
            _rawJsonData = "";
            _service = null;
            _foundBrowser = false;
        }

        #region Properties

        public string Name
        {
            get { return _name; }
            set { _name = value; OnPropertyChanged("Name"); }
        }

        public string Description
        {
            get { return _description; }
            set { _description = value; OnPropertyChanged("Description"); }
        }

        public Guid Id { get { return new Guid("{03f57eee-8527-4541-ace8-34ae16591b8b}"); } }

        public bool IsControlledExternally { get { return true; } }

        public uint Order { get { return 2; } }

        /// <summary>
        /// Only Chrome uses the audio driver; "firefox" or an empty value gives false.
        /// </summary>
        public bool UseTaltetoAudioDriver { get => _usedBrowser == "chrome"; }

        /// <summary>
        /// Stays 0 until IsAudioSourceReady has found a browser process with a window.
        /// </summary>
        public int ProcessId { get => _browserProcess?.Id ?? 0; }

        /// <summary>
        /// Reading this property has a side effect: on success it stores the matching browser
        /// process in _browserProcess.
        /// </summary>
        public bool IsAudioSourceReady
        {
            get
            {
                if (string.IsNullOrWhiteSpace(_usedBrowser))
                    return false;
                // The service must be exactly "Google Play Music" (case-sensitive) for the source
                // to count as ready.
                if (string.IsNullOrWhiteSpace(_service))
                    return false;
                if (!string.IsNullOrWhiteSpace(_service) && !_service.Equals("Google Play Music"))
                    return false;


                // GetProcessesByName takes the name without extension, so "chrome" matches every
                // chrome.exe; most of these have no main window, so only a windowed one is kept.
                var foundProcesses = Process.GetProcessesByName(_usedBrowser);
                if (foundProcesses.Where(p => p.MainWindowHandle != IntPtr.Zero).Any())
                {
                    _browserProcess = foundProcesses.Where(p => p.MainWindowHandle != IntPtr.Zero).FirstOrDefault();
                    return true;
                }

                return false;
            }
        }

        public bool IsTaltetoReady { get => _isTaltetoReady; set => _isTaltetoReady = value; }

        /// <summary>
        /// The getter reads the text from the application's resources; the setter stores into
        /// _waitingActionDescription, which the getter does not read.
        /// </summary>
        public string WaitingActionDescription { get => _application.FindResource("Talteto.Streaming.Web.GooglePlayMusic.Description") as string; set => _waitingActionDescription = value; }

        #endregion

        #region Register/Unregister Audio Data

        /// <summary>
        /// Fresh empty browser-data objects give SendResponse a non-null baseline to compare
        /// against. The listener starts here, before Connect, so posts can arrive while _playlist
        /// is still null; that case is handled where the playlist is used.
        /// </summary>
        public void Init(IAbLog log, bool recordAds, string cachePath)
        {
            IsTaltetoReady = false;
            _currentTaltetoBrowserData = new TaltetoBrowserData();
            _oldTaltetoBrowserData = new TaltetoBrowserData();
            _logger = log;
            _cachePath = cachePath;
            // The browser side must post to this prefix for any track to be seen.
            _taltetoHttpServer = new WebServer(SendResponse, new string[] { "http://localhost:60024/" });
            _taltetoHttpServer.Run();
        }

        /// <summary>
        /// Returns the text sent back to the browser: null when the request has no body, "Thanks"
        /// when the source is not ready, and "Thanks!" in every other case.
        /// </summary>
        private string SendResponse(HttpListenerRequest request)
        {
            if (request.HasEntityBody)
            {
                using (Stream body = request.InputStream)
                {
                    using (StreamReader reader = new StreamReader(body, Encoding.UTF8))
                    {
                        lock (_lock)
                        {
                            _rawJsonData = reader.ReadToEnd();

                            // skip if the data is the same
                            if (_oldRawJsonData.Equals(_rawJsonData, StringComparison.CurrentCultureIgnoreCase))
                                return "Thanks!";


                            _logger?.Debug("Found new song!");
                            _logger?.Debug("Old Raw JSON data: " + _oldRawJsonData);
                            _logger?.Debug("New Raw JSON data: " + _rawJsonData);

                            // Stored before parsing, so a body that fails to deserialize is
                            // skipped if it is posted again unchanged.
                            _oldRawJsonData = _rawJsonData;
                            _logger?.Debug("Saved new Json data.");
                            try
                            {
                                var jsonConverter = new JavaScriptSerializer();
                                _currentTaltetoBrowserData = jsonConverter.Deserialize<TaltetoBrowserData>(_rawJsonData);

                                if (_currentTaltetoBrowserData == null)
                                    return "Thanks!";

                                // After Disconnect the baseline is null, so every post stops here
                                // until Init creates a new one.
                                if (_oldTaltetoBrowserData is null)
                                    return "Thanks!";

                                // if old album and new album are the same --> check for paused mode
                                if (_currentTaltetoBrowserData.SongTitle.Equals(_oldTaltetoBrowserData.SongTitle)
                                    && _currentTaltetoBrowserData.SongArtist.Equals(_oldTaltetoBrowserData.SongArtist)
                                    && _currentTaltetoBrowserData.SongAlbum.Equals(_oldTaltetoBrowserData.SongAlbum))
                                {
                                    // Title, artist and album match the last accepted track, so
                                    // each of the four old/new IsPlaying combinations returns
                                    // without raising a song; pausing, resuming or reposting the
                                    // same track never starts a new recording.
                                    if (_oldTaltetoBrowserData.IsPlaying == false && _currentTaltetoBrowserData.IsPlaying == true)
                                    {
                                        _logger.Info("Skipped because of pause in song switch (old = false, new = true).");
                                        return "Thanks!"; // just save them, but don't save song
                                    }
                                    else if (_oldTaltetoBrowserData.IsPlaying == true && _currentTaltetoBrowserData.IsPlaying == false)
                                    {
                                        _logger.Info("Skipped because of pause in song switch (old = true, new = false).");
                                        return "Thanks!"; // just save them, but don't save song
                                    }
                                    else if (_oldTaltetoBrowserData.IsPlaying == true && _currentTaltetoBrowserData.IsPlaying == true)
                                    {
                                        _logger.Info("Skipped because of pause in song switch (old = true, new = true).");
                                        return "Thanks!"; // just save them, but don't save song
                                    }
                                    else if (_oldTaltetoBrowserData.IsPlaying == false && _currentTaltetoBrowserData.IsPlaying == false)
                                    {
                                        _logger.Info("Skipped because of pause in song switch (old = false, new = false).");
                                        return "Thanks!"; // just save them, but don't save song
                                    }
                                }
                                else
                                {

                                    // Only runs when the track changed; the browser name is
                                    // compared in lower case, and any value other than firefox or
                                    // chrome leaves _usedBrowser as it was.
                                    if (_currentTaltetoBrowserData.Browser.ToLowerInvariant().Equals("firefox"))
                                        FindFirefoxProcess();
                                    if (_currentTaltetoBrowserData.Browser.ToLowerInvariant().Equals("chrome"))
                                        FindChromeProcess();
                                }

                                _service = _currentTaltetoBrowserData.Service;

                                // When not ready, clearing _oldRawJsonData lets the next identical
                                // post be parsed again, so the current track is still picked up
                                // once both flags hold.
                                if (!IsAudioSourceReady || !IsTaltetoReady)
                                {
                                    _logger?.Debug("Not ready yet.");
                                    _oldRawJsonData = "";
                                    return "Thanks";
                                }

                                _currentSong = new Song();

                                // Track number is 0 with no playlist or in UseSongDatabase mode;
                                // otherwise the playlist supplies the next number for this album.
                                _currentSong.TrackNumber = _playlist == null || _recordingMode == RecordingMode.UseSongDatabase ? 0 : _playlist.GetNextTracknumber(_currentTaltetoBrowserData.SongAlbum, _recordingMode);
                                _currentSong.Album = _currentTaltetoBrowserData.SongAlbum;
                                _currentSong.Artist = _currentTaltetoBrowserData.SongArtist;
                                _currentSong.Title = _currentTaltetoBrowserData.SongTitle;
                                // Each song gets its own random file name inside the cache path
                                // given to Init.
                                _currentSong.FilePath = System.IO.Path.Combine(_cachePath, PathHelper.GetTaltetoRandomFileName());

                                try
                                {
                                    // All three sizes come from the same small image URI; for
                                    // example a URI containing "=s90-c-" becomes "=s640-c-" for
                                    // 600. If one call throws, the sizes after it stay unset and
                                    // the error is only logged.
                                    _currentSong.LargeAlbumImageUri = GetCorrectImageUri(_currentTaltetoBrowserData.SmallAlbumImageUri, 600);
                                    _currentSong.MediumAlbumImageUri = GetCorrectImageUri(_currentTaltetoBrowserData.SmallAlbumImageUri, 320);
                                    _currentSong.SmallAlbumImageUri = GetCorrectImageUri(_currentTaltetoBrowserData.SmallAlbumImageUri, 160);
                                }
                                catch (Exception e)
                                {
                                    _logger?.Error("Amazon images could not be loaded.", e);
                                }

                                _playlist?.Add(_currentSong);

                                // The previous song is reported as stopped before the switch; for
                                // the first song _lastSong is null, so handlers receive null.
                                OnSongStopped(_lastSong);
                                _lastSong = _currentSong;
                                _logger?.Debug($"Issued new song notification. Song: {_currentSong.ToString()}");
                                OnAlbumUri(new AlbumUriEventArgs()
                                {
                                    SmallAlbumImageUri = _currentSong.SmallAlbumImageUri,
                                    MediumAlbumImageUri = _currentSong.MediumAlbumImageUri,
                                    LargeAlbumImageUri = _currentSong.LargeAlbumImageUri
                                });
                                _logger?.Debug("Loaded new Album.");
                                OnSongStarted(_currentSong);
                                // The baseline advances only here, after a song was raised; the
                                // early returns above leave it unchanged.
                                _oldTaltetoBrowserData = _currentTaltetoBrowserData;
                            }
                            catch (Exception e)
                            {
                                // Any exception in this block is logged and swallowed, including
                                // ones thrown by event handlers, and the browser still gets
                                // "Thanks!".
                                _logger?.Error("Could not convert Json to Object", e);
                            }
                            return "Thanks!";
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Swaps the size token in the image URI. A blank URI gives an empty string; a URI without
        /// "=s90-c-", or a size other than 160, 320 or 600, comes back unchanged. Note that 600
        /// maps to s640.
        /// </summary>
        private string GetCorrectImageUri(string baseUri, int size)
        {
            if (string.IsNullOrWhiteSpace(baseUri))
            {
                return string.Empty;
            }

            switch (size)
            {
                case 160:
                    return baseUri.Replace("=s90-c-", "=s160-c-");
                case 320:
                    return baseUri.Replace("=s90-c-", "=s320-c-");
                case 600:
                    return baseUri.Replace("=s90-c-", "=s640-c-");
                default:
                    return baseUri;
            }
        }

        /// <summary>
        /// Only records the process name; the search for the process happens in IsAudioSourceReady.
        /// </summary>
        private void FindChromeProcess()
        {
            _usedBrowser = "chrome";
        }

        private void FindFirefoxProcess()
        {
            _usedBrowser = "firefox";
        }
        #endregion

        #region Connect and Disconnect

        /// <summary>
        /// Relies on the listener created by Init and calls Run on it again before the playlist and
        /// mode are stored.
        /// </summary>
        public void Connect(Playlist playlist, RecordingMode recordingMode = RecordingMode.UseSongDatabase)
        {
            _taltetoHttpServer.Run();
            _playlist = playlist;
            _recordingMode = recordingMode;
            OnAudioStreamSourceConnected.Invoke();
        }

        /// <summary>
        /// Clears all track and browser state so the next session starts from nothing; an error
        /// from stopping the listener is passed in the event arguments, not thrown. _lastSong is
        /// kept and reported as the last song.
        /// </summary>
        public void Disconnect()
        {
            Exception exception = null;
            _oldTaltetoBrowserData = null;
            _currentTaltetoBrowserData = null;
            _oldRawJsonData = null;
            _rawJsonData = null;
            _service = null;
            _usedBrowser = "";
            try
            {
                _taltetoHttpServer.Stop();
                _taltetoHttpServer = null;
            }
            catch (Exception e)
            {
                exception = e;
            }
            OnAudioStreamSourceDisconnected(new StreamIsDisconnectedEventArgs { Error = exception, LastSong = _lastSong });
        }
        #endregion

        #region Property Changes

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Copying the delegate to a local first keeps the call safe if the last subscriber leaves
        /// between the null check and the call.
        /// </summary>
        public void OnPropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        #endregion

        #region Equality

        /// <summary>
        /// Hash and equality both rest on the fixed Id, so they agree with each other.
        /// </summary>
        public override int GetHashCode()
        {
            return Id.GetHashCode();
        }

        /// <summary>
        /// Any IAudioStreamingSource with the same Id counts as equal, whatever its type.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }
            IAudioStreamingSource sourceObj = obj as IAudioStreamingSource;

            if (sourceObj == null)
            {
                return false;
            }
            else
            {
                return Id == sourceObj.Id;
            }
        }

        #endregion

        #region Dummy methods

        /// <summary>
        /// Left empty; this source has no recording step of its own.
        /// </summary>
        public void StopRecording()
        {
        }

        public void StartRecording()
        {
        }

        public override string ToString()
        {
            return Name;
        }

        #endregion

        private RecordingMode _recordingMode;

        /// <summary>
        /// Always reports success and leaves message as it was.
        /// </summary>
        public bool AreAllPrerequisitesAvailable(ref string message) => true;

        private string _cachePath;
        private Playlist _playlist;

        /// <summary>
        /// Clears the browser name and stops the listener; a failure is logged, not rethrown.
        /// </summary>
        private void DisposeWebServer()
        {
            try
            {
                _usedBrowser = "";
                _taltetoHttpServer.Stop();
                _taltetoHttpServer = null;
            }
            catch (Exception e)
            {
                _logger.Error("Error while disposing webserver", e);
            }
        }

        /// <summary>
        /// disposedValue makes this run at most once; when disposing is false, the listener is left
        /// as it is.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    DisposeWebServer();
                }

                disposedValue = true;
            }
        }
        public void Dispose()
        {
            Dispose(true);
        }
    }
}
