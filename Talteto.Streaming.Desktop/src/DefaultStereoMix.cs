/*
 * Presents the default playback device as an audio streaming source that hands out one song per
 * recording. The constructor starts a background task that reads the default render endpoint's
 * friendly name into Name, which raises PropertyChanged. Init must run before StartRecording,
 * because the new song's file path is built under the cache path it stores. Connect and Disconnect
 * only raise events, and StopRecording goes through Disconnect so the last started song is passed
 * back. Equality and hashing rest only on the fixed Id.
 */
using CytaLin.Commons.Interfaces;
using CSCore.CoreAudioAPI;
using Talteto.Core.Commons.Enums;
using Talteto.Core.Commons.IO.Helpers;
using Talteto.Core.Commons.Models;
using Talteto.Streaming.Commons.Delegates;
using Talteto.Streaming.Commons.Interfaces;
using System;
using System.IO;
using System.Threading.Tasks;
using System.Windows;

namespace Talteto.Streaming.Desktop
{
    public class DefaultStereoMix : IDesktopAudioStreamingSource, IAudioStreamingSource, IDisposable, System.ComponentModel.INotifyPropertyChanged
    {
        private string _name;
        private bool _isTaltetoReady;
        private ICytaLin _logger;
        private string _waitingActionDescription;
        private bool disposedValue;
        private Application _application;
        private string _cachePath;
        private Song _currentSong;

        /// <summary>
        /// Every event starts with an empty handler, so the Invoke calls below work even when
        /// nobody has subscribed.
        /// </summary>
        public event StreamIsConnectedDelegate OnAudioStreamSourceConnected = () => { };

        public event SongStartedDelegate OnSongStarted = r => { };

        public event SongStoppedDelegate OnSongStopped = r => { };

        public event SongDataUpdatedDelegate OnSongDataUpdated = r => { };

        public event AlbumUriDelegate OnAlbumUri = r => { };

        public event StreamIsDisconnectedDelegate OnAudioStreamSourceDisconnected = r => { };

        public event UpdateWaitingActionDescription OnWaitingActionDescriptionUpdated = r => { };

        /// <summary>
        /// The setter raises PropertyChanged, so listeners see the device name when the background
        /// lookup replaces the initial value.
        /// </summary>
        public string Name { get => _name; set { _name = value; InvokePropertyChanged("Name"); } }
        public string Description { get => _description; set => _description = value; }
        /// <summary>
        /// The Id is a constant, so all instances of this class compare equal under Equals and
        /// share one hash code.
        /// </summary>
        public Guid Id => new Guid("{C9B8C497-C7BD-4972-A48A-521C29222BED}");

        public int ProcessId => -1;

        public uint Order => 1000;

        public bool UseTaltetoAudioDriver => false;

        public bool IsControlledExternally => false;

        public bool IsAudioSourceReady => true;

        public bool IsTaltetoReady { get => _isTaltetoReady; set => _isTaltetoReady = value; }

        public string WaitingActionDescription { get => string.Empty; set => _waitingActionDescription = value; }

        public string WebserviceLink { get; set; }

        private string _description = "Default Audio Device";

        public DefaultStereoMix(Application application)
        {
            _application = application;
            // A fallback name is set right away so Name has a value before the background lookup
            // finishes.
            Name = "Stereomix";
            // The task is not awaited, so it may finish before or after Init runs.
            Task.Factory.StartNew(() =>
            {
                GetDefaultAudioOutput();
            });
        }

        public void Init(ICytaLin log, bool recordAds, string cachePath)
        {
            _logger = log;
            _cachePath = cachePath;
        }

        /// <summary>
        /// Both parameters are ignored; connecting only raises OnAudioStreamSourceConnected.
        /// </summary>
        public void Connect(Playlist playlist, RecordingMode recordingMode = RecordingMode.Stereomix)
        {
            OnAudioStreamSourceConnected.Invoke();
        }

        public void Disconnect()
        {
            // LastSong is the song from the latest StartRecording, or null if recording never
            // started.
            OnAudioStreamSourceDisconnected.Invoke(new StreamIsDisconnectedEventArgs()
            {
                Error = null,
                LastSong = _currentSong
            });
        }

        public override int GetHashCode()
        {
            return Id.GetHashCode();
        }

        /// <summary>
        /// Any IAudioStreamingSource with the same Id counts as equal, not only instances of this
        /// class.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }

            if (!(obj is IAudioStreamingSource audioStreamingSource))
            {
                return false;
            }

            return this.Id == audioStreamingSource.Id;
        }

        public void StopRecording()
        {
            Disconnect();
        }

        public void StartRecording()
        {
            // The title is the current local time in the current culture's format. Path.Combine
            // throws ArgumentNullException if Init has not set _cachePath.
            _currentSong = new Song()
            {
                Title = DateTime.Now.ToString(),
                Artist = "Talteto",
                Album = string.Empty,
                FilePath = Path.Combine(_cachePath, PathHelper.GetTaltetoRandomFileName())
            };
            OnSongStarted.Invoke(_currentSong);
        }

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        public void InvokePropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
        }

        public override string ToString()
        {
            return Name;
        }

        public bool AreAllPrerequisitesAvailable(ref string message)
        {
            // No checks are made, and message is left unchanged.
            return true;
        }

        #region Private Methods

        /// <summary>
        /// Reads the default render endpoint for the Multimedia role. A missing device, a blank
        /// friendly name or any exception all fall back to "Stereomix".
        /// </summary>
        void GetDefaultAudioOutput()
        {
            try
            {
                MMDevice defaultDevice = MMDeviceEnumerator.DefaultAudioEndpoint(DataFlow.Render, Role.Multimedia);
                if (defaultDevice != null)
                {
                    if (!string.IsNullOrWhiteSpace(defaultDevice.FriendlyName))
                    {
                        Name = defaultDevice.FriendlyName;
                    }
                    else
                    {
                        Name = "Stereomix";
                    }
                }
                else
                {
                    Name = "Stereomix";
                }
            }
            catch (Exception ex)
            {
                // _logger is still null if the background task gets here before Init, so the
                // null-conditional call skips logging in that case.
                _logger?.Error("Crashes while catching default audio output for Stereomix", ex);
                Name = "Stereomix";
            }
        }

        #endregion

        #region IDispose

        protected virtual void Dispose(bool disposing)
        {
            // Only the flag is set, so a second call does nothing.
            if (!disposedValue)
            {
                disposedValue = true;
            }
        }

        public void Dispose()
        {
            // Ne pas modifier ce code. Placez le code de nettoyage dans la méthode 'Dispose(bool disposing)'
            Dispose(true);
        }

        #endregion
    }
}
