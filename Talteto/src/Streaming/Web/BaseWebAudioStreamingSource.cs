/*
 * Shared base for sources that get their now-playing data from a web player in a browser. Init
 * starts a local HTTP listener on a fixed port whose requests go to SendResponse. Each posted JSON
 * body becomes a TaltetoBrowserData and is either folded into the current song or, once
 * IsTaltetoReady is true, turned into a new Song by SetupSong, which closes the previous one.
 * Connect runs the listener again and stores the playlist and recording mode that SetupSong uses
 * for track numbers. Disconnect nulls all payload state and stops the listener, so Init has to run
 * again before Connect.
 */
using AbLog.Commons.Interfaces;
using Talteto.Core.Commons.Enums;
using Talteto.Core.Commons.Helper;
using Talteto.Core.Commons.IO.Helpers;
using Talteto.Core.Commons.Models;
using Talteto.Core.Recording.Interfaces;
using Talteto.Streaming.Commons.Delegates;
using Talteto.Streaming.Commons.Interfaces;
using Talteto.Streaming.Commons.Listener;
using Talteto.Streaming.Commons.Models.Web;
using System;
using System.ComponentModel;
using System.IO;
using System.Net;
using System.Runtime.CompilerServices;
using System.Text;
using System.Web.Script.Serialization;
using System.Windows;
using ZetaLongPaths;

namespace Talteto.Streaming.Web
{
    public abstract class BaseWebAudioStreamingSource : IWebAudioStreamingSource
    {
        private readonly System.Diagnostics.Process _browserProcess;
        private string _usedBrowser;
        /// <summary>
        /// Song currently reported to listeners: same-track payloads update it in place, and it is
        /// handed to OnSongStopped when the next track starts and to Disconnect as LastSong.
        /// </summary>
        private Song _lastSong;
        private Song _currentSong;
        private string _cachePath;
        private Playlist _playlist;
        private RecordingMode _recordingMode;
        private IRecorder _recorder;
        public abstract string WebserviceLink { get; set; }
        public abstract string Name { get; set; }
        public abstract string Description { get; set; }
        public abstract Guid Id { get; }
        public abstract uint Order { get; }
        public abstract string WaitingActionDescription { get; set; }
        public bool IsControlledExternally => true;
        /// <summary>
        /// True only when _usedBrowser is exactly "chrome"; Disconnect and disposal reset it to an
        /// empty string.
        /// </summary>
        public bool UseTaltetoAudioDriver => _usedBrowser == "chrome";
        public int ProcessId => _browserProcess?.Id ?? 0;
        /// <summary>
        /// Set true by the first new-track payload, even before IsTaltetoReady; Init and Disconnect
        /// clear it.
        /// </summary>
        public bool IsAudioSourceReady { get; private set; }
        public bool IsTaltetoReady { get; set; }

        public event StreamIsConnectedDelegate OnAudioStreamSourceConnected = delegate { };
        public event SongStartedDelegate OnSongStarted = delegate { };
        public event AlbumUriDelegate OnAlbumUri = delegate { };
        public event SongDataUpdatedDelegate OnSongDataUpdated = delegate { };
        public event SongStoppedDelegate OnSongStopped = delegate { };
        public event StreamIsDisconnectedDelegate OnAudioStreamSourceDisconnected = delegate { };
        public event UpdateWaitingActionDescription OnWaitingActionDescriptionUpdated = delegate { };

        private WebServer _taltetoHttpServer;
        /// <summary>
        /// Payload of the track last started, compared by title and artist with each new payload
        /// held in _currentTaltetoBrowserData.
        /// </summary>
        private TaltetoBrowserData _oldTaltetoBrowserData;
        private TaltetoBrowserData _currentTaltetoBrowserData;
        private IAbLog _log;
        /// <summary>
        /// Raw body of the latest request and of the last accepted new-track payload; an identical
        /// body is acknowledged without parsing.
        /// </summary>
        private string _rawJsonData;
        private string _oldRawJsonData;

        public BaseWebAudioStreamingSource(Application application)
        {
            _oldRawJsonData = "";
            _rawJsonData = "";
            IsAudioSourceReady = false;
        }
        /// <summary>
        /// Init may run more than once. Any earlier listener is stopped before a new one is made,
        /// so one instance binds the port only once. Readiness is cleared, so new songs wait until
        /// IsTaltetoReady is set.
        /// </summary>
        public void Init(IAbLog log, bool recordAds, string cachePath, IRecorder recorder)
        {
            IsTaltetoReady = false;
            // Fresh empty objects have null title and artist, so the first payload carrying a
            // title or artist counts as a new track.
            _currentTaltetoBrowserData = new TaltetoBrowserData();
            _oldTaltetoBrowserData = new TaltetoBrowserData();
            _log = log;
            IsAudioSourceReady = false;
            _cachePath = cachePath;
            // Disconnect leaves the last payload null; a new connection starts as the constructor does.
            _oldRawJsonData = "";
            _taltetoHttpServer?.Stop();
            _recorder = recorder;
            // SendResponse is passed in as the handler for incoming requests.
            _taltetoHttpServer = new WebServer(SendResponse, _log, "http://localhost:60023/");

            _taltetoHttpServer.Run();

        }

        /// <summary>
        /// Static, so one lock is shared by every instance of every subclass, and payloads are
        /// handled one at a time across all sources.
        /// </summary>
        private static readonly object _lock = new object();


        /// <summary>
        /// Requests without a body get null. A payload equal to the last accepted one is only
        /// acknowledged. Same title and artist updates the current song. A different track starts a
        /// new song, but only once IsTaltetoReady is true.
        /// </summary>
        private string SendResponse(HttpListenerRequest request)
        {
            if (!request.HasEntityBody)
            {
                return null;
            }
            using (Stream body = request.InputStream) // here we have data
            {
                using (StreamReader reader = new StreamReader(body, Encoding.UTF8))
                {
                    lock (_lock)
                    {
                        _rawJsonData = reader.ReadToEnd();

                        // After Disconnect _oldRawJsonData is null, so every request is
                        // acknowledged unparsed until Init sets it back to an empty string.
                        if (_rawJsonData == null || _oldRawJsonData == null)
                            return "Thanks";

                        // The comparison ignores case under the current culture, so bodies
                        // differing only in letter case count as duplicates.
                        if (_oldRawJsonData.Equals(_rawJsonData, StringComparison.CurrentCultureIgnoreCase))
                            return "Thanks!";



                        try
                        {
                            // JavaScriptSerializer maps JSON keys onto the properties; malformed
                            // JSON throws before the assignment, so the previous payload stays in
                            // place and the catch below logs the error.
                            _currentTaltetoBrowserData = new JavaScriptSerializer().Deserialize<TaltetoBrowserData>(_rawJsonData);

                            if (_currentTaltetoBrowserData == null)
                                return "Thanks!";

                            if (_oldTaltetoBrowserData == null) return "Thanks!";
                            // Both artists turn " & " into ", ", so "A & B" and "A, B" match;
                            // titles must match exactly, including case.
                            string currentArtist = _currentTaltetoBrowserData.SongArtist?.Replace(" & ", ", ");
                            string oldArtist = _oldTaltetoBrowserData.SongArtist?.Replace(" & ", ", ");
                            if (string.Equals(_currentTaltetoBrowserData.SongTitle, _oldTaltetoBrowserData.SongTitle)
                                && string.Equals(currentArtist, oldArtist))
                            {
                                // Same track: only playback position and duration are refreshed on
                                // the song already reported.
                                _lastSong.PlaybackDuration = _currentTaltetoBrowserData.PlaybackDuration;
                                _lastSong.PlaybackPosition = _currentTaltetoBrowserData.PlaybackPosition;

                                // A changed cover sends the small image URI for all three sizes,
                                // and the song stores it the same way.
                                if (!string.Equals(_currentTaltetoBrowserData.SmallAlbumImageUri, _lastSong.SmallAlbumImageUri))
                                {
                                    OnAlbumUri.Invoke(new AlbumUriEventArgs()
                                    {
                                        SmallAlbumImageUri = _currentTaltetoBrowserData.SmallAlbumImageUri,
                                        MediumAlbumImageUri = _currentTaltetoBrowserData.SmallAlbumImageUri,
                                        LargeAlbumImageUri = _currentTaltetoBrowserData.SmallAlbumImageUri,
                                    });

                                    _lastSong.SmallAlbumImageUri = _currentTaltetoBrowserData.SmallAlbumImageUri;
                                    _lastSong.MediumAlbumImageUri = _currentTaltetoBrowserData.SmallAlbumImageUri;
                                    _lastSong.LargeAlbumImageUri = _currentTaltetoBrowserData.SmallAlbumImageUri;
                                }
                                if (_lastSong != null && !string.Equals(_currentTaltetoBrowserData.SongAlbum, _lastSong.Album))
                                {
                                    // For a playlist saved as a compilation, the album becomes the
                                    // playlist name instead of the payload's album.
                                    if (_lastSong.PlaylistAsCompilation)
                                    {
                                        _lastSong.Album = _lastSong.PlaylistName;
                                    }
                                    else
                                    {
                                        _lastSong.Album = _currentTaltetoBrowserData.SongAlbum;
                                    }
                                }


                                // Listeners receive the same Song instance that was started, now
                                // updated.
                                OnSongDataUpdated.Invoke(new SongDataUpdatedEventArgs() { Song = _lastSong });

                                // The raw body is not stored on this path, so the duplicate check
                                // keeps comparing against the body that started the track.
                                return "Thanks!";
                            }
                            var message = "Found new song!" +
                                          "\nOld Raw JSON data: " + _oldRawJsonData +
                                          "\nNew Raw JSON data: " + _rawJsonData;
                            // The same message is logged at Info once recording is ready and at
                            // Debug before.
                            if (IsTaltetoReady)
                            {
                                _log?.Info(message);
                            }
                            else
                            {
                                _log?.Debug(message);
                            }

                            _oldRawJsonData = _rawJsonData;
                            _log?.Debug("Saved new Json data.");

                            IsAudioSourceReady = true;

                            // Not ready yet: clearing the stored body and leaving
                            // _oldTaltetoBrowserData unchanged means the next post of this track
                            // is treated as new again, so the song starts as soon as
                            // IsTaltetoReady becomes true.
                            if (!IsTaltetoReady)
                            {
                                _log?.Debug("Not ready yet.");
                                _oldRawJsonData = "";
                                return "Thanks";
                            }

                            // Closes the previous song and starts this one, then records its
                            // payload so later posts of the same track take the update path.
                            SetupSong(true);
                            _oldTaltetoBrowserData = _currentTaltetoBrowserData; //for next event
                        }
                        catch (Exception ex)
                        {
                            _log?.Error("Could not convert Json to Object", ex);
                        }

                        return "Thanks!";
                    }
                }
            }
        }

        /// <summary>
        /// Builds a Song from the latest payload and announces it in this order: OnSongStopped for
        /// the previous song when isNewSong is true, then OnAlbumUri, then OnSongStarted.
        /// StartRecording passes false, so it raises no stop event.
        /// </summary>
        private void SetupSong(bool isNewSong)
        {
            // Returns without events while no payload is held, as after Disconnect.
            if (_currentTaltetoBrowserData == null)
                return;

            //build new song
            _currentSong = new Song(_recordingMode)
            {
                TrackNumber = _playlist != null && _recordingMode != RecordingMode.Single ? _playlist.GetNextTracknumber(_currentTaltetoBrowserData.SongAlbum, _recordingMode) : 0,
                Album = _currentTaltetoBrowserData.SongAlbum,
                Artist = _currentTaltetoBrowserData.SongArtist,
                Title = _currentTaltetoBrowserData.SongTitle,
                PlaybackDuration = _currentTaltetoBrowserData.PlaybackDuration,
                PlaybackPosition = _currentTaltetoBrowserData.PlaybackPosition,
                FilePath = ZlpPathHelper.Combine(_cachePath, PathHelper.GetTaltetoRandomFileName()),
            };

            try
            {
                // All three cover sizes use the small image URI.
                _currentSong.LargeAlbumImageUri = _currentTaltetoBrowserData.SmallAlbumImageUri;
                _currentSong.MediumAlbumImageUri = _currentTaltetoBrowserData.SmallAlbumImageUri;
                _currentSong.SmallAlbumImageUri = _currentTaltetoBrowserData.SmallAlbumImageUri;
            }
            catch (Exception ex)
            {
                _log?.Error("Amazon images could not be loaded.", ex);
            }

            // The song joins the playlist only while the recorder from Init reports recording, so
            // Init must have run.
            if (_recorder.IsRecording)
                _playlist?.Add(_currentSong);

            if (isNewSong)
                OnSongStopped.Invoke(_lastSong);

            _lastSong = _currentSong;

            _log?.Debug($"Issued new song notification. Song: {_currentSong}");
            OnAlbumUri.Invoke(new AlbumUriEventArgs()
            {
                SmallAlbumImageUri = _currentSong.SmallAlbumImageUri,
                MediumAlbumImageUri = _currentSong.MediumAlbumImageUri,
                LargeAlbumImageUri = _currentSong.LargeAlbumImageUri,
            });

            _log?.Info("Loaded new Album.");

            OnSongStarted.Invoke(_currentSong);
        }

        public void Connect(Playlist playlist, RecordingMode recordingMode = RecordingMode.Single)
        {
            // Calls Run on the listener made in Init; after Disconnect that field is null, so Init
            // must come before Connect again.
            _taltetoHttpServer.Run();
            _playlist = playlist;
            _recordingMode = recordingMode;
            OnAudioStreamSourceConnected.Invoke();
        }

        public void Disconnect(bool keepSong = true)
        {
            Exception error = null;
            // Nulling the payload state makes SendResponse acknowledge requests without processing
            // them until Init resets it.
            _oldTaltetoBrowserData = null;
            _currentTaltetoBrowserData = null;
            _oldRawJsonData = null;
            _rawJsonData = null;
            IsAudioSourceReady = false;
            _usedBrowser = "";

            try
            {
                // A failure to stop the listener is logged and passed to listeners as Error
                // instead of being thrown.
                _taltetoHttpServer?.Stop();
                _taltetoHttpServer = null;
            }
            catch (Exception ex)
            {
                _log?.Error("Could not stop http server.", ex);
                error = ex;
            }

            OnAudioStreamSourceDisconnected.Invoke(new StreamIsDisconnectedEventArgs
            {
                Error = error,
                LastSong = keepSong ? _lastSong : null
            });
        }

        public event PropertyChangedEventHandler PropertyChanged;
        public void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Returns a hashcode for this instance.
        /// </summary>
        /// <returns>
        /// A hash code for this instance, suitable for use in hashing algorithms and data structures like a hash table. 
        /// </returns>
        public override int GetHashCode()
        {
            return Id.GetHashCode();
        }

        /// <summary>
        /// indicating whether this instance is equal to a specified object.
        /// </summary>
        /// <param name="obj">An object to compare to this instance.</param>
        /// <returns>
        /// true if obj is an audio streaming source that has the same id as this instance; otherwise, false.
        /// </returns>
        public override bool Equals(object obj)
        {
            // Any IAudioStreamingSource with an equal Id counts as equal, and GetHashCode uses the
            // same Id, so fresh factory instances match earlier ones.
            var audioStreamingSource = obj as IAudioStreamingSource;
            if (audioStreamingSource == null)
                return false;

            return Id.Equals(audioStreamingSource.Id);
        }

        /// <summary>
        /// Stops the recording.
        /// </summary>
        public void StopRecording()
        {
        }

        /// <summary>
        /// Starts the recording.
        /// </summary>
        public void StartRecording()
        {
            // Builds a song from the payload already held without raising OnSongStopped; right
            // after Init that payload is an empty object, giving a song without title or artist.
            SetupSong(false);
        }

        public override string ToString()
        {
            return Name;
        }
        public bool AreAllPrerequisitesAvailable(ref string message)
        {
            return true;
        }

        #region IDisposable Support
        private bool _disposedValue = false; // Dient zur Erkennung redundanter Aufrufe.

        private void DisposeWebServer()
        {
            try
            {
                _usedBrowser = "";

                // Stop errors are logged and swallowed so disposal continues.
                _taltetoHttpServer?.Stop();
                _taltetoHttpServer = null;
            }
            catch (Exception ex)
            {
                _log?.Error("Error while disposing webserver", ex);
            }
        }

        protected virtual void Dispose(bool disposing)
        {
            if (!_disposedValue)
            {
                // The listener is released only on the disposing path; the flag makes repeated
                // calls do nothing.
                if (disposing)
                {
                    DisposeWebServer();
                }

                _disposedValue = true;
            }
        }

        // Dieser Code wird hinzugefügt, um das Dispose-Muster richtig zu implementieren.
        public void Dispose()
        {
            // Ändern Sie diesen Code nicht. Fügen Sie Bereinigungscode in Dispose(bool disposing) weiter oben ein.
            Dispose(true);
        }
        #endregion
    }
}
