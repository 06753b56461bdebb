/*
 * Receives song metadata that a browser posts as JSON to a local HTTP listener, and turns changes
 * in it into song start, stop, album image and song data events. Init resets the state and starts
 * the listener with SendResponse as its callback. Connect stores the playlist and recording mode,
 * and Disconnect clears the state and stops the listener. Each post is first compared with the
 * previous body text, then deserialized and compared by title and artist with the data of the last
 * started song. New songs are only created once IsTaltetoReady is true, and a static lock
 * serializes the handling of posts.
 */
using AbLog.Commons.Interfaces;
using Talteto.Core.Commons.Enums;
using Talteto.Core.Commons.IO.Helpers;
using Talteto.Core.Commons.Models;
using Talteto.Streaming.Commons.Delegates;
using Talteto.Streaming.Commons.Enums;
using Talteto.Streaming.Commons.Interfaces;
using Talteto.Streaming.Commons.Listener;
using Talteto.Streaming.Commons.Models.Web;
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Text;
using System.Web.Script.Serialization;
using System.Windows;

namespace Talteto.Streaming.Web
{
    /// <summary>
    /// Derived classes supply the identity and display members (name, description, Id, order,
    /// webservice link, waiting text), while this base owns the listener, change detection and
    /// event raising.
    /// </summary>
    public abstract class BaseWebAudioStreamingSource : IWebAudioStreamingSource, IAudioStreamingSource, IDisposable, INotifyPropertyChanged
    {
        private string _name;
        private string _description;
        private WebServer _taltetoHttpServer;
        /// <summary>
        /// Holds the data of the last song that was started, not the last post, because it is only
        /// replaced at a song start; title and artist of each post are compared with it.
        /// </summary>
        private TaltetoBrowserData _oldTaltetoBrowserData;
        private TaltetoBrowserData _currentTaltetoBrowserData;
        private IAbLog _logger;
        private string _rawJsonData;
        /// <summary>
        /// Body text of the last post that passed the duplicate check; it is reset to an empty
        /// string while not ready, so the same post is handled again later.
        /// </summary>
        private string _oldRawJsonData;
        /// <summary>
        /// Static, so one lock object is shared by every instance of every derived class, and posts
        /// to any source are processed one at a time.
        /// </summary>
        private static object _lock = new object();
        private Process _browserProcess;
        private string _usedBrowser;
        /// <summary>
        /// The song most recently started; it is changed in place when its album or image changes,
        /// and it is handed to OnSongStopped and to the disconnect event args.
        /// </summary>
        private Song _lastSong;
        private Song _currentSong;
        private bool _foundBrowser;
        private bool _isTaltetoReady;
        private string _service;
        private bool _isAudioSourceReady;
        private string _waitingActionDescription;
        private bool disposedValue;
        private Application _application;
        private string _cachePath;
        private Playlist _playlist;
        private RecordingMode _recordingMode;

        public bool IsControlledExternally => true;

        /// <summary>
        /// Only chrome uses the Talteto audio driver.
        /// </summary>
        public bool UseTaltetoAudioDriver => _usedBrowser == "chrome";

        /// <summary>
        /// Returns 0 while no browser process is held.
        /// </summary>
        public int ProcessId => _browserProcess != null ? _browserProcess.Id : 0;

        public bool IsAudioSourceReady => _isAudioSourceReady;

        public bool IsTaltetoReady { get => _isTaltetoReady; set => _isTaltetoReady = value; }

        public abstract string WebserviceLink { get; set; }

        public abstract string Name { get; set; }
        public abstract string Description { get; set; }
        public abstract Guid Id { get; }
        public abstract uint Order { get; }
        public abstract string WaitingActionDescription { get; set; }

        /// <summary>
        /// Each event starts with an empty handler, so the Invoke calls below need no null check
        /// when nobody has subscribed.
        /// </summary>
        public event StreamIsConnectedDelegate OnAudioStreamSourceConnected = () => { };

        public event SongStartedDelegate OnSongStarted = (q) => { };

        public event AlbumUriDelegate OnAlbumUri = (q) => { };

        public event SongDataUpdatedDelegate OnSongDataUpdated = (q) => { };

        public event SongStoppedDelegate OnSongStopped = (q) => { };

        public event StreamIsDisconnectedDelegate OnAudioStreamSourceDisconnected = (q) => { };

        public event UpdateWaitingActionDescription OnWaitingActionDescriptionUpdated = (q) => { };

        /// <summary>
        /// The raw-JSON fields start empty so that the first non-empty post never counts as a
        /// repeat.
        /// </summary>
        public BaseWebAudioStreamingSource(Application application)
        {
            _application = application;
            _oldRawJsonData = "";
            _rawJsonData = "";
            _service = null;
            _foundBrowser = false;
            _isAudioSourceReady = false;
        }

        /// <summary>
        /// Any listener left from an earlier call is stopped before a new one is made, so Init can
        /// be called again to restart. Both browser-data objects start empty, which lets the null
        /// checks in SendResponse pass for the first post.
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

            if (_taltetoHttpServer != null)
            {
                _taltetoHttpServer.Stop();
            }

            _taltetoHttpServer = new WebServer(SendResponse, "http://localhost:60023/");
            _taltetoHttpServer.Run();
        }

        /// <summary>
        /// Returns null for a request without a body and a thanks string otherwise. All parsing,
        /// comparison and event raising run inside the shared lock, so handlers of the raised
        /// events run while the lock is held.
        /// </summary>
        string SendResponse(HttpListenerRequest request)
        {
            if (request.HasEntityBody)
            {
                using (var body = request.InputStream)
                {
                    using (var reader = new StreamReader(body, Encoding.UTF8))
                    {
                        lock (_lock)
                        {

                            _rawJsonData = reader.ReadToEnd();

                            // The comparison uses the current culture and ignores case, so a body
                            // that differs only in letter case counts as unchanged and is dropped
                            // here.
                            if (_oldRawJsonData.Equals(_rawJsonData, StringComparison.CurrentCultureIgnoreCase))
                            {
                                return "Thanks!";
                            }

                            //New Song found.
                            _logger?.Debug($"Found new song!");

                            _logger?.Debug($"Old Raw JSON data: {_oldRawJsonData}");
                            _logger?.Debug($"New Raw JSON data: {_rawJsonData}");

                            // The body is stored before it is parsed, so a body that fails to
                            // deserialize is still treated as seen, and repeats of it return at
                            // the check above.
                            _oldRawJsonData = _rawJsonData;

                            _logger?.Debug($"Saved new Json data.");

                            try
                            {
                                _currentTaltetoBrowserData = new JavaScriptSerializer().Deserialize<TaltetoBrowserData>(_rawJsonData);

                                // A body such as the JSON literal null deserializes to null, and
                                // the post then stops here.
                                if (_currentTaltetoBrowserData == null)
                                    return "Thanks!";

                                if (_oldTaltetoBrowserData == null)
                                    return "Thanks!";

                                // Compared with the data of the last started song, not the last
                                // post, because _oldTaltetoBrowserData only moves forward when a
                                // song starts.
                                if (string.Equals(_currentTaltetoBrowserData.SongTitle, _oldTaltetoBrowserData.SongTitle) && string.Equals(_currentTaltetoBrowserData.SongArtist, _oldTaltetoBrowserData.SongArtist))
                                {
                                    // Same title and artist as the last started song: only its
                                    // metadata is refreshed. For example, a post with the same
                                    // track but a new image URI raises one OnAlbumUri and starts
                                    // no song. The small URI fills all three size slots.
                                    if (_lastSong != null && !string.Equals(_currentTaltetoBrowserData.SmallAlbumImageUri, _lastSong.SmallAlbumImageUri))
                                    {
                                        OnAlbumUri.Invoke(new AlbumUriEventArgs() { SmallAlbumImageUri = _currentTaltetoBrowserData.SmallAlbumImageUri, MediumAlbumImageUri = _currentTaltetoBrowserData.SmallAlbumImageUri, LargeAlbumImageUri = _currentTaltetoBrowserData.SmallAlbumImageUri });
                                        _lastSong.SmallAlbumImageUri = _currentTaltetoBrowserData.SmallAlbumImageUri;
                                        _lastSong.MediumAlbumImageUri = _currentTaltetoBrowserData.SmallAlbumImageUri;
                                        _lastSong.LargeAlbumImageUri = _currentTaltetoBrowserData.SmallAlbumImageUri;
                                    }

                                    //Update Song Album
                                    if(_lastSong != null && !string.Equals(_currentTaltetoBrowserData.SongAlbum, _lastSong.Album))
                                    {
                                        // The album of the existing song object is changed first,
                                        // so OnSongDataUpdated carries the updated song.
                                        _lastSong.Album = _currentTaltetoBrowserData.SongAlbum;
                                        OnSongDataUpdated.Invoke(new SongDataUpdatedEventArgs() { Song = _lastSong });
                                    }

                                    // The four play-state branches differ only in their log text.
                                    // Every combination returns without starting a song, so
                                    // pausing or resuming the same track never begins a new one.
                                    if (!_oldTaltetoBrowserData.IsPlaying && _currentTaltetoBrowserData.IsPlaying)
                                    {
                                        _logger.Info("Skipped because of pause in song switch (old = false, new = true).");
                                        return "Thanks!";
                                    }
                                    else if (_oldTaltetoBrowserData.IsPlaying && !_currentTaltetoBrowserData.IsPlaying)
                                    {
                                        _logger.Info("Skipped because of pause in song switch (old = true, new = false).");
                                        return "Thanks!";
                                    }
                                    else if (_oldTaltetoBrowserData.IsPlaying && _currentTaltetoBrowserData.IsPlaying)
                                    {
                                        _logger.Info("Skipped because of pause in song switch (old = true, new = true).");
                                        return "Thanks!";
                                    }
                                    else if (!_oldTaltetoBrowserData.IsPlaying && !_currentTaltetoBrowserData.IsPlaying)
                                    {
                                        _logger.Info("Skipped because of pause in song switch (old = false, new = false).");
                                        return "Thanks!";
                                    }
                                    else
                                    {
                                        return "Thanks!";
                                    }
                                }
                                else
                                {
                                    // Any post with a different title or artist marks the audio
                                    // source ready and records the service, even while
                                    // IsTaltetoReady is still false.
                                    _isAudioSourceReady = true;

                                    _service = _currentTaltetoBrowserData.Service;

                                    // Until IsTaltetoReady is set, a changed song is only noted.
                                    // Clearing the stored body makes the same post count as new
                                    // once recording is ready.
                                    if (!IsTaltetoReady)
                                    {
                                        _logger?.Debug($"Not ready yet.");
                                        _oldRawJsonData = "";
                                        return "Thanks";
                                    }
                                    else
                                    {
                                        // TrackNumber is 0 when there is no playlist or the mode
                                        // is MusicOnly; otherwise the playlist gives the next
                                        // number for this album and mode. Each song gets a new
                                        // random file name under the cache path given to Init.
                                        _currentSong = new Song()
                                        {
                                            TrackNumber = _playlist == null || _recordingMode == RecordingMode.MusicOnly ? 0 : _playlist.GetNextTracknumber(_currentTaltetoBrowserData.SongAlbum, _recordingMode),
                                            Album = _currentTaltetoBrowserData.SongAlbum,
                                            Artist = _currentTaltetoBrowserData.SongArtist,
                                            Title = _currentTaltetoBrowserData.SongTitle,
                                            FilePath = Path.Combine(_cachePath, PathHelper.GetTaltetoRandomFileName())
                                        };

                                        try
                                        {
                                            _currentSong.LargeAlbumImageUri = _currentTaltetoBrowserData.SmallAlbumImageUri;
                                            _currentSong.MediumAlbumImageUri = _currentTaltetoBrowserData.SmallAlbumImageUri;
                                            _currentSong.SmallAlbumImageUri = _currentTaltetoBrowserData.SmallAlbumImageUri;
                                        }
                                        catch (Exception ex)
                                        {
                                            _logger?.Error($"Amazon images could not be loaded.", ex);
                                        }

                                        // The order of steps matters. The song is added to the
                                        // playlist, the previous song is reported as stopped (null
                                        // for the first song), _lastSong moves on, then the album
                                        // and start events fire. Subscribers therefore see the
                                        // stop before the start.
                                        _playlist?.Add(_currentSong);
                                        
                                        OnSongStopped.Invoke(_lastSong);

                                        _lastSong = _currentSong;

                                        _logger?.Debug($"Issued new song notification. Song: {_currentSong}");

                                        OnAlbumUri.Invoke(new AlbumUriEventArgs() { SmallAlbumImageUri = _currentSong.SmallAlbumImageUri, MediumAlbumImageUri = _currentSong.MediumAlbumImageUri, LargeAlbumImageUri = _currentSong.LargeAlbumImageUri });
                                        _logger?.Debug($"Loaded new Album.");

                                        OnSongStarted.Invoke(_currentSong);

                                        // The baseline only moves here, so later posts for the
                                        // same title and artist are treated as updates to this
                                        // song.
                                        _oldTaltetoBrowserData = _currentTaltetoBrowserData;
                                    }

                                    return "Thanks!";
                                }
                            }
                            catch (Exception ex)
                            {
                                // Parse errors are logged and the post is acknowledged; because
                                // the body was already stored, an identical retry is ignored.
                                _logger?.Error($"Could not convert Json to Object", ex);
                                return "Thanks!";
                            }
                        }
                    }
                }
            }

            // Requests without a body get no thanks text.
            return null;
        }

        /// <summary>
        /// Relies on Init having created the listener, and calls Run on it again. With a null
        /// playlist, track numbers stay 0 and songs are not added to any list.
        /// </summary>
        public void Connect(Playlist playlist, RecordingMode recordingMode = RecordingMode.MusicOnly)
        {
            _taltetoHttpServer.Run();
            _playlist = playlist;
           _recordingMode = recordingMode;

            OnAudioStreamSourceConnected.Invoke();
        }

        /// <summary>
        /// Clears all comparison state and stops the listener. A failure while stopping is not
        /// thrown; it is passed in the event args together with the last song, which is kept. Init
        /// must run again before the source can receive posts.
        /// </summary>
        public void Disconnect()
        {
            Exception exception = null;

            _oldTaltetoBrowserData = null;
            _currentTaltetoBrowserData = null;
            _oldRawJsonData = null;
            _rawJsonData = null;
            _service = null;
            _isAudioSourceReady = false;
            _usedBrowser = "";
            
            try
            {
                _taltetoHttpServer.Stop();
                _taltetoHttpServer = null;
            }
            catch (Exception ex)
            {
                exception = ex;
            }
            
            OnAudioStreamSourceDisconnected.Invoke(new StreamIsDisconnectedEventArgs() { Error = exception,  LastSong = _lastSong });
        }

        /// <summary>
        /// Empty: songs are started and stopped from posted browser data, not through these calls.
        /// </summary>
        public void StartRecording()
        {
        }

        public void StopRecording()
        {
        }

        #region INotifyPropertyChanged

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The handler is copied to a local first, so a subscriber removed between the check and
        /// the call does not cause a null invocation.
        /// </summary>
        public void OnPropertyChanged(string propertyName)
        {
            var handler = PropertyChanged;
            if (handler != null)
            {
                handler.Invoke(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        #endregion INotifyPropertyChanged

        #region Overrides

        /// <summary>
        /// The hash and equality use Id only, which keeps them consistent for use in hashed
        /// collections.
        /// </summary>
        public override int GetHashCode()
        {
            return this.Id.GetHashCode();
        }

        /// <summary>
        /// Any IAudioStreamingSource with the same Id counts as equal, even if it is of another
        /// class.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }
            if (!(obj is IAudioStreamingSource objAsItem))
            {
                return false;
            }
            else
            {
                return this.Id == objAsItem.Id;
            }
        }

        public override string ToString()
        {
            return Name;
        }

        #endregion Overrides

        /// <summary>
        /// Always reports success and leaves the message unchanged.
        /// </summary>
        public bool AreAllPrerequisitesAvailable(ref string message)
        {
            return true;
        }

        /// <summary>
        /// Errors from Stop are logged rather than thrown, including the null reference raised when
        /// Disconnect has already cleared the listener.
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

        /// <summary>
        /// disposedValue makes only the first call do any work; with disposing false, only the flag
        /// is set.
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

        /// <summary>
        /// Calls the virtual overload with true, so derived classes can add their own cleanup by
        /// overriding it.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
        }

        #endregion IDisposable Support
    }
}
