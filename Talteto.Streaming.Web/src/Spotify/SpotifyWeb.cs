/*
 * Turns JSON posts from a browser into song events for the recorder. Init starts a local WebServer
 * whose handler, SendResponse, reads each posted body under a static lock and deserializes it into
 * TaltetoBrowserData. SendResponse compares the body with the last one it stored, and compares the
 * parsed data with the data of the last started song. From that it either updates the album and
 * image of the current song or starts a new Song and raises the stopped, album and started events.
 * Connect must follow Init, because only Init creates the server. Disconnect and Dispose stop the
 * server and set it to null.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Text;
using System.Web.Script.Serialization;
using System.Windows;
using AbLog.Commons.Interfaces;
using Talteto.Core.Commons.Enums;
using Talteto.Core.Commons.IO.Helpers;
using Talteto.Core.Commons.Models;
using Talteto.Streaming.Commons.Delegates;
using Talteto.Streaming.Commons.Interfaces;
using Talteto.Streaming.Commons.Listener;
using Talteto.Streaming.Commons.Models.Web;

namespace Talteto.Streaming.Web.Spotify
{
    /// <summary>
    /// Equality and hashing depend only on the fixed Id, so every instance counts as the same
    /// source.
    /// </summary>
    public class SpotifyWeb : IWebAudioStreamingSource
    {
        #region Fields

        private string _name;
        private string _description;
        /// <summary>
        /// Created only in Init. Disconnect and DisposeWebServer set it back to null, so Init has
        /// to run again before Connect can call Run.
        /// </summary>
        private volatile WebServer _taltetoHttpServer;
        /// <summary>
        /// Static, so posts handled by different instances of this class are also serialized
        /// against each other, not only posts to one instance.
        /// </summary>
        private static readonly object _lock = new object();
        /// <summary>
        /// Moves forward only when a song actually starts (the last step of SendResponse). A post
        /// with an unchanged title and artist is therefore compared against the last started song,
        /// not against the previous post.
        /// </summary>
        private TaltetoBrowserData _oldTaltetoBrowserData;
        private TaltetoBrowserData _currentTaltetoBrowserData;

        private IAbLog _logger;
        /// <summary>
        /// Holds the latest posted body. _oldRawJsonData holds the last one accepted, which lets
        /// SendResponse drop repeated posts before parsing them.
        /// </summary>
        private string _rawJsonData;
        private string _oldRawJsonData;
        private Process _browserProcess;
        private string _usedBrowser;
        /// <summary>
        /// The song that is currently running. It is passed to OnSongStopped when the next song
        /// starts, and it is the target of in-place album and image updates.
        /// </summary>
        private Song _lastSong;
        private Song _currentSong;
        private bool _foundBrowser;
        private bool _isTaltetoReady;
        private string _service;
        private bool _isAudioSourceReady;
        private string _waitingActionDescription;

        #endregion

        #region Constructors

        /// <summary>
        /// The application is kept only so WaitingActionDescription can look up its resource
        /// string.
        /// </summary>
        public SpotifyWeb(Application application)
        {
            _application = application;
            Name = "Spotify Web";
            Description = "Spotify Web";
            _oldRawJsonData = "";
            _rawJsonData = "";
            _service = null;
            _foundBrowser = false;
            _isAudioSourceReady = false;
            WebserviceLink = "https://open.spotify.com";
        }

        #endregion

        #region Properties

        public string WebserviceLink { get; set; }

        public string Name
        {
            get => _name;
            set
            {
                _name = value;
                OnPropertyChanged("Name");
            }
        }

        public string Description
        {
            get => _description;
            set
            {
                _description = value;
                OnPropertyChanged("Description");
            }
        }

        public Guid Id { get; } = new Guid("{00DD683E-B474-45ED-A8DB-AF7A8EC47500}");

        public bool IsControlledExternally { get; } = true;

        public uint Order { get; } = 1;

        /// <summary>
        /// True only when _usedBrowser equals "chrome". Disconnect and DisposeWebServer reset it to
        /// an empty string.
        /// </summary>
        public bool UseTaltetoAudioDriver => _usedBrowser == "chrome";

        /// <summary>
        /// Returns 0 when no browser process is held.
        /// </summary>
        public int ProcessId
        {
            get
            {
                if (_browserProcess == null)
                {
                    return 0;
                }

                return _browserProcess.Id;
            }
        }

        public bool IsAudioSourceReady => _isAudioSourceReady;

        public bool IsTaltetoReady
        {
            get => _isTaltetoReady;
            set => _isTaltetoReady = value;
        }

        /// <summary>
        /// The getter reads the resource through an as-cast, so it yields null when the resource is
        /// not a string.
        /// </summary>
        public string WaitingActionDescription 
        { 
            get => _application.FindResource("Talteto.Streaming.Web.Spotify.Description") as string;
            set => _waitingActionDescription = value;
        }

        #endregion

        #region Events

        /// <summary>
        /// Each event starts with an empty handler, so the class can raise it without checking for
        /// null subscribers.
        /// </summary>
        public event StreamIsConnectedDelegate OnAudioStreamSourceConnected = () => { };

        public event SongStartedDelegate OnSongStarted = (q) => { };

        public event AlbumUriDelegate OnAlbumUri = (q) => { };

        public event SongDataUpdatedDelegate OnSongDataUpdated = (q) => { };

        public event SongStoppedDelegate OnSongStopped = (q) => { };

        public event StreamIsDisconnectedDelegate OnAudioStreamSourceDisconnected = (q) => { };
        public event UpdateWaitingActionDescription OnWaitingActionDescriptionUpdated = (q) => { };

        #endregion

        #region Public Methods

        /// <summary>
        /// Resets the parse state to empty TaltetoBrowserData objects rather than null. This lets
        /// the first post pass the null checks in SendResponse and be compared against empty
        /// titles.
        /// </summary>
        public void Init(IAbLog log, bool recordAds, string cachePath)
        {
            IsTaltetoReady = false;

            _currentTaltetoBrowserData = new TaltetoBrowserData();
            _oldTaltetoBrowserData = new TaltetoBrowserData();
            _oldRawJsonData = "";

            _logger = log;
            _isAudioSourceReady = false;

            _cachePath = cachePath;

            _taltetoHttpServer = new WebServer(SendResponse, "http://localhost:60023/");

            _taltetoHttpServer.Run();
        }

        /// <summary>
        /// Every path that reads a body answers with a fixed acknowledgement string; a request
        /// without a body gets null. Events are raised while _lock is held, so subscribers run
        /// inside the lock.
        /// </summary>
        private string SendResponse(HttpListenerRequest request)
        {
            if (!request.HasEntityBody)
            {
                return null;
            }

            using (var body = request.InputStream) // here we have data
            {
                using (var reader = new StreamReader(body, Encoding.UTF8))
                {
                    lock (_lock)
                    {
                        _rawJsonData = reader.ReadToEnd();

                        // Drops a repeated post before parsing. The check ignores case, so two
                        // bodies that differ only in letter case count as the same post.
                        if (_oldRawJsonData
                            .Equals(_rawJsonData, StringComparison.CurrentCultureIgnoreCase))
                        {
                            return "Thanks!";
                        }

                        _logger?.Debug("Found new song!");

                        _logger?.Debug("Old Raw JSON data: " + _oldRawJsonData);
                        _logger?.Debug("New Raw JSON data: " + _rawJsonData);
                        // The body is stored before it is parsed. If a post fails to deserialize,
                        // the same body is ignored by the check above when it arrives again.
                        _oldRawJsonData = _rawJsonData;

                        _logger?.Debug("Saved new Json data.");

                        try
                        {
                            var serializer = new JavaScriptSerializer();
                            _currentTaltetoBrowserData = serializer.Deserialize<TaltetoBrowserData>(_rawJsonData);

                            if (_currentTaltetoBrowserData == null)
                            {
                                return "Thanks!";
                            }

                            // After Disconnect this field is null, so parsed posts stop here
                            // without raising any event.
                            if (_oldTaltetoBrowserData == null)
                            {
                                return "Thanks!";
                            }

                            // Same title and artist as the last started song means the same track.
                            // This branch only updates metadata and always returns, so it never
                            // starts a new song.
                            if (string.Equals(_currentTaltetoBrowserData.SongTitle, _oldTaltetoBrowserData.SongTitle)
                                && string.Equals(_currentTaltetoBrowserData.SongArtist, _oldTaltetoBrowserData.SongArtist))
                            {
                                // If the image changed, it is pushed through OnAlbumUri and copied
                                // into _lastSong. The small image URI is used for all three sizes
                                // here.
                                if (_lastSong != null
                                    && !string.Equals(_currentTaltetoBrowserData.SmallAlbumImageUri, _lastSong.SmallAlbumImageUri))
                                {
                                    OnAlbumUri(new AlbumUriEventArgs()
                                    {
                                        SmallAlbumImageUri = _currentTaltetoBrowserData.SmallAlbumImageUri,
                                        MediumAlbumImageUri = _currentTaltetoBrowserData.SmallAlbumImageUri,
                                        LargeAlbumImageUri = _currentTaltetoBrowserData.SmallAlbumImageUri,
                                    });

                                    _lastSong.SmallAlbumImageUri = _currentTaltetoBrowserData.SmallAlbumImageUri;
                                    _lastSong.MediumAlbumImageUri = _currentTaltetoBrowserData.SmallAlbumImageUri;
                                    _lastSong.LargeAlbumImageUri = _currentTaltetoBrowserData.SmallAlbumImageUri;
                                }

                                // If the album name changed, the running song is updated and the
                                // new data is sent through OnSongDataUpdated.
                                if (_lastSong != null)
                                {
                                    if (!string.Equals(_currentTaltetoBrowserData.SongAlbum, _lastSong.Album))
                                    {
                                        _lastSong.Album = _currentTaltetoBrowserData.SongAlbum;

                                        OnSongDataUpdated.Invoke(new SongDataUpdatedEventArgs()
                                        {
                                            Song = _lastSong
                                        });
                                    }
                                }

                                // These four checks only log the combination of old and new
                                // IsPlaying values. Each of them, and the fallthrough, returns the
                                // same answer.
                                if (_oldTaltetoBrowserData.IsPlaying == false
                                    && _currentTaltetoBrowserData.IsPlaying == true)
                                {
                                    _logger.Info("Skipped because of pause in song switch (old = false, new = true).");
                                    return "Thanks!";
                                }

                                if (_oldTaltetoBrowserData.IsPlaying == true
                                    && _currentTaltetoBrowserData.IsPlaying == false)
                                {
                                    _logger.Info("Skipped because of pause in song switch (old = true, new = false).");
                                    return "Thanks!";
                                }

                                if (_oldTaltetoBrowserData.IsPlaying == true
                                    && _currentTaltetoBrowserData.IsPlaying == true)
                                {
                                    _logger.Info("Skipped because of pause in song switch (old = true, new = true).");
                                    return "Thanks!";
                                }

                                if (_oldTaltetoBrowserData.IsPlaying == false
                                    && _currentTaltetoBrowserData.IsPlaying == false)
                                {
                                    _logger.Info("Skipped because of pause in song switch (old = false, new = false).");
                                    return "Thanks!";
                                }

                                return "Thanks!";
                            }

                            // IsAudioSourceReady and the service name are set as soon as a post
                            // with a different title or artist parses, even when no song is
                            // started below.
                            _isAudioSourceReady = true;
                            _service = _currentTaltetoBrowserData.Service;

                            // Clearing the stored body lets the same post be handled again once
                            // IsTaltetoReady is true. IsAudioSourceReady is already true at this
                            // point, even though no song was started.
                            if (IsTaltetoReady == false)
                            {
                                _logger?.Debug("Not ready yet.");
                                _oldRawJsonData = "";
                                return "Thanks";
                            }

                            // TrackNumber is 0 without a playlist or in Track mode. Otherwise the
                            // playlist supplies the next number for the album. The audio file gets
                            // a random name inside the cache path from Init.
                            _currentSong = new Song()
                            {
                                TrackNumber = _playlist == null || _recordingMode == RecordingMode.Track ? 0 : _playlist.GetNextTracknumber(_currentTaltetoBrowserData.SongAlbum, _recordingMode),
                                Album = _currentTaltetoBrowserData.SongAlbum,
                                Artist = _currentTaltetoBrowserData.SongArtist,
                                Title = _currentTaltetoBrowserData.SongTitle,
                                FilePath = Path.Combine(_cachePath, PathHelper.GetTaltetoRandomFileName())
                            };

                            try
                            {
                                // All three sizes are derived from the posted small image URI. An
                                // exception here is logged, and the song still starts with
                                // whatever URIs were set.
                                _currentSong.LargeAlbumImageUri = GetCorrectImageUri(_currentTaltetoBrowserData.SmallAlbumImageUri, 600);
                                _currentSong.MediumAlbumImageUri = GetCorrectImageUri(_currentTaltetoBrowserData.SmallAlbumImageUri, 320);
                                _currentSong.SmallAlbumImageUri = GetCorrectImageUri(_currentTaltetoBrowserData.SmallAlbumImageUri, 160);
                            }
                            catch (Exception ex)
                            {
                                _logger?.Error("Amazon images could not be loaded.", ex);
                            }

                            // The order matters: the previous song is stopped before _lastSong is
                            // replaced and the new song is started. On the first song,
                            // OnSongStopped receives null.
                            _playlist?.Add(_currentSong);

                            OnSongStopped(_lastSong);
                            _lastSong = _currentSong;
                            _logger?.Debug("Issued new song notification. Song: " + _currentSong);

                            OnAlbumUri(new AlbumUriEventArgs()
                            {
                                SmallAlbumImageUri = _currentSong.SmallAlbumImageUri,
                                MediumAlbumImageUri = _currentSong.MediumAlbumImageUri,
                                LargeAlbumImageUri = _currentSong.LargeAlbumImageUri,
                            });

                            _logger?.Debug("Loaded new Album.");

                            OnSongStarted(_currentSong);

                            // Recorded only after a successful start. Later posts for this track
                            // are then caught by the same-title check above.
                            _oldTaltetoBrowserData = _currentTaltetoBrowserData;
                        }
                        catch (Exception ex)
                        {
                            _logger?.Error("Could not convert Json to Object", ex);

                            return "Thanks!";
                        }

                        return "Thanks!";
                    }
                }
            }
        }

        /// <summary>
        /// Rewrites the size token in the URI. For example "...=s90-c-..." with size 600 becomes
        /// "...=s640-c-...". Other sizes, or a URI without the token, come back unchanged; a null
        /// or blank URI gives an empty string.
        /// </summary>
        private string GetCorrectImageUri(string baseUri, int size)
        {
            if (string.IsNullOrWhiteSpace(baseUri))
            {
                return string.Empty;
            }

            string returnUri;

            switch (size)
            {
                case 160:
                    returnUri = baseUri.Replace("=s90-c-", "=s160-c-");
                    break;
                case 320:
                    returnUri = baseUri.Replace("=s90-c-", "=s320-c-");
                    break;
                case 600:
                    returnUri = baseUri.Replace("=s90-c-", "=s640-c-");
                    break;
                default:
                    returnUri = baseUri;
                    break;
            }

            return returnUri;
        }

        public void Connect(Playlist playlist, RecordingMode recordingMode = RecordingMode.Track)
        {
            // Calls Run again on the server that Init created. This throws if the server was set
            // to null by Disconnect or Dispose.
            _taltetoHttpServer.Run();

            _playlist = playlist;
            _recordingMode = recordingMode;

            OnAudioStreamSourceConnected();
        }

        /// <summary>
        /// Clears all parse state so later posts are ignored. _lastSong is kept so the disconnect
        /// event can report it.
        /// </summary>
        public void Disconnect()
        {
            Exception eResult = null;

            _oldTaltetoBrowserData = null;
            _currentTaltetoBrowserData = null;

            _oldRawJsonData = null;
            _rawJsonData = null;
            _service = null;
            _isAudioSourceReady = false;

            _usedBrowser = "";

            // An exception from Stop is not thrown. It is handed to subscribers as the Error of
            // the disconnect event.
            try
            {
                _taltetoHttpServer.Stop();

                _taltetoHttpServer = null;
            }
            catch (Exception ex)
            {
                eResult = ex;
            }

            OnAudioStreamSourceDisconnected(new StreamIsDisconnectedEventArgs()
            {
                Error = eResult,
                LastSong = _lastSong
            });
        }

        public event PropertyChangedEventHandler PropertyChanged;

        // OnPropertyChanged raises the event PropertyChanged which signals
        // to the UI that a property has changed thus allowing ui update.
        public void OnPropertyChanged(string propertyName)
        {
            var handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// Hashes only the fixed Id, which matches Equals.
        /// </summary>
        public override int GetHashCode()
        {
            return Id.GetHashCode();
        }

        /// <summary>
        /// Equal to any IAudioStreamingSource that has the same Id, including instances of other
        /// classes.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }

            if (!(obj is IAudioStreamingSource objAsSource))
            {
                return false;
            }

            return (Id == objAsSource.Id);
        }

        /// <summary>
        /// Both are empty because recording is driven by the events raised from SendResponse.
        /// </summary>
        public void StopRecording() { }

        public void StartRecording() { }

        public override string ToString()
        {
            return Name;
        }

        /// <summary>
        /// Always reports success and never writes the message.
        /// </summary>
        public bool AreAllPrerequisitesAvailable(ref string message)
        {
            return true;
        }

        #endregion
        #region Private Methods

        #region IDisposable Support

        /// <summary>
        /// _playlist and _recordingMode are set by Connect and read by SendResponse when it numbers
        /// and adds a new song. _cachePath is set by Init.
        /// </summary>
        private readonly Application _application;
        private string _cachePath;
        private Playlist _playlist;
        private RecordingMode _recordingMode;

        /// <summary>
        /// Errors from Stop are logged, not rethrown, so disposing does not throw because of the
        /// server.
        /// </summary>
        private void DisposeWebServer()
        {
            try
            {
                _usedBrowser = "";
                _taltetoHttpServer.Stop();
                _taltetoHttpServer = null;
            }
            catch (Exception ex)
            {
                _logger.Error("Error while disposing webserver", ex);
            }
        }

        #region IDisposable Support

        private bool disposedValue;


        /// <summary>
        /// Does its work only on the first call. With disposing false the server is left as it is.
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

        // This code added to correctly implement the disposable pattern.
        public void Dispose()
        {
            // No finalizer is shown, so the server is stopped only when Dispose is called
            // explicitly.
            Dispose(true);
        }

        #endregion

        #endregion

        #endregion
    }
}
