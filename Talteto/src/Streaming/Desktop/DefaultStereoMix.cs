/*
 * Presents the system's default playback device as an audio source that needs no browser or
 * player. Construction starts a background lookup that renames the source after the device's
 * friendly name, raising PropertyChanged, or keeps "Stereomix" when that fails. Connect and
 * Disconnect only raise their events. StartRecording creates a placeholder song titled with the
 * current time, with a random file in the cache folder passed to Init, so Init must come first.
 * Equality and hashing go by Id only.
 */
using ABCommons;
using Talteto.Core.Commons.Helper;
using Talteto.Core.Recording.Interfaces;
using Talteto.Streaming.Commons.Delegates;
using Talteto.Streaming.Commons.Interfaces;
using System;
using AbLog.Commons.Interfaces;
using Talteto.Core.Commons.Enums;
using Talteto.Core.Commons.Models;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using CSCore.CoreAudioAPI;
using ZetaLongPaths;
using Talteto.Core.Commons.IO.Helpers;

namespace Talteto.Streaming.Desktop
{
    public class DefaultStereoMix : IDesktopAudioStreamingSource
    {
        private readonly Application _application;
        private string _name;
        private bool _isTaltetoReady;
        private Song _currentSong;

        /// <summary>
        /// The setter raises PropertyChanged because the device name can arrive from the background
        /// lookup after the object is already shown.
        /// </summary>
        public string Name
        {
            get { return _name; }
            set
            {
                _name = value;
                InvokePropertyChanged("Name");
            }
        }
        private string _description = "Default Audio Device";
        public string Description
        {
            get { return _description; }
            set { _description = value; }
        }
        public Guid Id => AudioStreamingSourceHelper.DefaultStereoMixId;
        public int ProcessId => -1;
        /// <summary>
        /// 1000 is the highest Order among the factory's sources, so the stereo mix sorts after
        /// every web source.
        /// </summary>
        public uint Order => 1000;
        public bool UseTaltetoAudioDriver => false;
        public bool IsControlledExternally => false;
        /// <summary>
        /// Always ready: no external player has to send data first.
        /// </summary>
        public bool IsAudioSourceReady => true;
        public bool IsTaltetoReady
        {
            get => _isTaltetoReady;
            set => _isTaltetoReady = value;
        }
        private IAbLog _log;
        private string _waitingActionDescription;
        private string _cachePath;

        public string WaitingActionDescription
        {
            // The getter always yields an empty string, whatever the setter was given.
            get => string.Empty;
            set => _waitingActionDescription = value;
        }
        public string WebserviceLink { get; set; }

        /// <summary>
        /// Each event starts with an empty handler, so the plain Invoke calls below need no null
        /// check.
        /// </summary>
        public event StreamIsConnectedDelegate OnAudioStreamSourceConnected = delegate { };
        public event SongStartedDelegate OnSongStarted = delegate { };
        public event SongStoppedDelegate OnSongStopped = delegate { };
        public event SongDataUpdatedDelegate OnSongDataUpdated = delegate { };
        public event AlbumUriDelegate OnAlbumUri = delegate { };
        public event StreamIsDisconnectedDelegate OnAudioStreamSourceDisconnected = delegate { };
        public event UpdateWaitingActionDescription OnWaitingActionDescriptionUpdated = delegate { };

        public DefaultStereoMix(Application application)
        {
            _application = application;
            // The fallback name is set first so Name has a value while the lookup runs.
            Name = "Stereomix";
#pragma warning disable CS4014 // Da auf diesen Aufruf nicht gewartet wird, wird die Ausführung der aktuellen Methode fortgesetzt, bevor der Aufruf abgeschlossen ist.
            // StartNew runs the lookup on a thread-pool thread and is not awaited, so the
            // constructor returns at once and Name, with its PropertyChanged event, may change
            // later from that thread.
            System.Threading.Tasks.Task.Factory.StartNew(() => GetDefaultAudioOutput());
#pragma warning restore CS4014 // Da auf diesen Aufruf nicht gewartet wird, wird die Ausführung der aktuellen Methode fortgesetzt, bevor der Aufruf abgeschlossen ist.
        }
        void GetDefaultAudioOutput()
        {
            try
            {
                // Asks Core Audio through CSCore for the default render endpoint in the multimedia
                // role, that is, the current output device.
                MMDevice defaultDevice = MMDeviceEnumerator.DefaultAudioEndpoint(DataFlow.Render, Role.Multimedia);
                if (defaultDevice != null)
                {
                    if (string.IsNullOrWhiteSpace(defaultDevice.FriendlyName))
                    {
                        Name = "Stereomix";
                    }
                    else
                    {
                        Name = defaultDevice.FriendlyName;
                    }
                }
                else
                {
                    Name = "Stereomix";
                }
            }
            catch (Exception ex)
            {
                // Any failure keeps the fallback name; the error is logged only if Init has
                // already supplied a log, since the lookup may run before Init.
                _log?.Error("Crashes while catching default audio output for Stereomix", ex);
                Name = "Stereomix";
            }
        }

        /// <summary>
        /// Only the log and cache path are kept; ad recording and the recorder play no part for
        /// this source.
        /// </summary>
        public void Init(IAbLog log, bool recordAds, string cachePath, IRecorder recorder)
        {
            _log = log;
            _cachePath = cachePath;
        }

        public void Connect(Playlist playlist, RecordingMode recordingMode = RecordingMode.Single)
        {
            // No connection is set up; listeners are told at once, and the playlist and recording
            // mode are not kept.
            OnAudioStreamSourceConnected.Invoke();
        }

        public void Disconnect(bool keepSong = true)
        {
            // Reports a disconnect without error; LastSong is the song from the latest
            // StartRecording when keepSong is true, and null if none was started.
            OnAudioStreamSourceDisconnected.Invoke(new StreamIsDisconnectedEventArgs()
            {
                Error = null,
                LastSong = keepSong ? _currentSong : null
            });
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
            if (obj == null) return false;

            // Any IAudioStreamingSource with the same Id counts as equal, even a different class
            // or a fresh instance from the factory.
            var audioStreamingSource = obj as IAudioStreamingSource;
            if (audioStreamingSource == null)
                return false;

            return Id == audioStreamingSource.Id;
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
            // Each call makes a new song; the title is DateTime.Now in the current culture's
            // format, and the file goes under the cache path set by Init.
            _currentSong = new Song()
            {
                Title = DateTime.Now.ToString(),
                Artist = "Talteto",
                Album = string.Empty,
                FilePath = ZlpPathHelper.Combine(_cachePath, PathHelper.GetTaltetoRandomFileName()),
            };
            // Listeners get the same Song object that Disconnect later reports as LastSong.
            OnSongStarted.Invoke(_currentSong);
        }
        private bool _disposedValue = false; // Dient zur Erkennung redundanter Aufrufe.

        public event PropertyChangedEventHandler PropertyChanged;

        public void InvokePropertyChanged([CallerMemberName]string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public override string ToString()
        {
            return Name;
        }

        public bool AreAllPrerequisitesAvailable(ref string message)
        {
            // No prerequisites are checked, and message is left unchanged.
            return true;
        }

        protected virtual void Dispose(bool disposing)
        {
            // Only a flag is set; this source holds nothing to release.
            if (!_disposedValue)
            {
                _disposedValue = true;
            }
        }


        // Dieser Code wird hinzugefügt, um das Dispose-Muster richtig zu implementieren.
        public void Dispose()
        {
            // Ändern Sie diesen Code nicht. Fügen Sie Bereinigungscode in Dispose(bool disposing) weiter oben ein.
            Dispose(true);
        }
    }
}
