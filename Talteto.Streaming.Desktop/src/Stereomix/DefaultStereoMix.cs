/*
 * Records whatever plays through the default output device, so there is no player to track. The
 * constructor starts a background task that reads the default playback endpoint's friendly name
 * and publishes it through Name and PropertyChanged, falling back to "Stereomix". Init has to run
 * before StartRecording, because the cache folder it stores becomes the directory of each new song
 * file. StartRecording creates the current song and raises OnSongStarted, and StopRecording and
 * Disconnect later report that same song. Connect only raises the connected event.
 */
using AbLog.Commons.Interfaces;
using CSCore.CoreAudioAPI;
using Talteto.Core.Commons.Enums;
using Talteto.Core.Commons.IO.Helpers;
using Talteto.Core.Commons.Models;
using Talteto.Streaming.Commons.Classes;
using Talteto.Streaming.Commons.Delegates;
using Talteto.Streaming.Commons.Helpers;
using Talteto.Streaming.Commons.Interfaces;
using System;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Windows;

namespace Talteto.Streaming.Desktop.Stereomix
{
    public class DefaultStereoMix : IDesktopAudioStreamingSource, INotifyPropertyChanged
    {
        private string _name;
        private bool _isTaltetoReady;
        private IAbLog _logger;
        private string _waitingActionDescription;
        private bool disposedValue;
        private Application _application;
        private string _description = "Default Audio Device";
        private string _cachePath;
        private Song _currentSong;
        /// <summary>
        /// Each event starts with an empty handler, so raising it with no subscribers does not
        /// throw a NullReferenceException.
        /// </summary>
        public event StreamIsConnectedDelegate OnAudioStreamSourceConnected = () => { };
        public event SongStartedDelegate OnSongStarted = (Song r) => { };
        public event SongStoppedDelegate OnSongStopped = (Song r) => { };
        public event SongDataUpdatedDelegate OnSongDataUpdated = (SongDataUpdatedEventArgs r) => { };
        public event AlbumUriDelegate OnAlbumUri = (AlbumUriEventArgs r) => { };
        public event StreamIsDisconnectedDelegate OnAudioStreamSourceDisconnected = (StreamIsDisconnectedEventArgs r) => { };
        public event UpdateWaitingActionDescription OnWaitingActionDescriptionUpdated = (UpdateWaitingActionDescriptionEventArgs r) => { };
        public string Name
        {
            get
            {
                return _name;
            }
            set
            {
                _name = value;
                // Name raises PropertyChanged because the background device lookup can replace it
                // after construction, and bound views need to refresh.
                InvokePropertyChanged("Name");
            }
        }

        public string Description
        {
            get
            {
                return _description;
            }
            set
            {
                _description = value;
            }
        }

        public Guid Id
        {
            get
            {
                // The Guid is fixed, and Equals and GetHashCode rely on it, so every instance of
                // this class counts as the same source.
                return new Guid("{c9b8c497-c7bd-4972-a48a-521c29222bed}");
            }
        }

        public int ProcessId
        {
            get
            {
                return -1;
            }
        }

        public uint Order
        {
            get
            {
                return 1000;
            }
        }

        public bool UseTaltetoAudioDriver
        {
            get
            {
                return false;
            }
        }

        public bool IsControlledExternally
        {
            get
            {
                return false;
            }
        }

        public bool IsAudioSourceReady
        {
            get
            {
                return true;
            }
        }

        public bool IsTaltetoReady
        {
            get
            {
                return _isTaltetoReady;
            }
            set
            {
                _isTaltetoReady = value;
            }
        }

        public string WaitingActionDescription
        {
            get
            {
                // The getter reads an application resource, not the value the setter stores.
                // FindResource throws if the key is missing, and "as" yields null if the resource
                // is not a string.
                return _application.FindResource("Talteto.Streaming.Desktop.Stereomix.Description") as string;
            }
            set
            {
                _waitingActionDescription = value;
            }
        }

        public string WebserviceLink { get; set; }

        public DefaultStereoMix(Application application)
        {
            _application = application;
            // Setting Name here gives it a value before the background lookup finishes.
            this.Name = "Stereomix";

            // The lookup runs on a thread-pool thread, so the Name change and its PropertyChanged
            // event can arrive off the UI thread.
            Task.Factory.StartNew(() => { GetDefaultAudioOutput(); });
        }

        public void Init(IAbLog log, bool recordAds, string cachePath)
        {
            _logger = log;
            _cachePath = cachePath;
        }
        public void Connect(Playlist playlist, RecordingMode recordingMode = RecordingMode.All)
        {
            // The playlist and recording mode are not used here.
            this.OnAudioStreamSourceConnected();
        }
        public void Disconnect()
        {
            // LastSong is null if StartRecording has never run.
            this.OnAudioStreamSourceDisconnected(new StreamIsDisconnectedEventArgs() { Error = null, LastSong = _currentSong });
        }

        public override int GetHashCode()
        {
            return this.Id.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }

            // Any IAudioStreamingSource with the same Id compares equal, which matches the
            // Id-based GetHashCode.
            IAudioStreamingSource other = obj as IAudioStreamingSource;

            if (other == null)
            {
                return false;
            }

            return Id == other.Id;
        }

        public void StopRecording()
        {
            // Reports the song from the last StartRecording, or null if there was none. The song
            // is not cleared, so calling this again reports the same song.
            this.OnSongStopped.Invoke(_currentSong);
        }
        public void StartRecording()
        {
            // The title is the current local time, formatted by the current culture. Path.Combine
            // throws if Init has not yet set _cachePath.
            _currentSong = new Song
            {
                Title = DateTime.Now.ToString(),
                Artist = "Talteto",
                Album = String.Empty,
                FilePath = System.IO.Path.Combine(_cachePath, PathHelper.GetTaltetoRandomFileName())
            };

            this.OnSongStarted.Invoke(_currentSong);
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public void InvokePropertyChanged(string propertyName)
        {
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public override string ToString()
        {
            return this.Name;
        }

        public bool AreAllPrerequisitesAvailable(ref string message)
        {
            return true;
        }

        private void GetDefaultAudioOutput()
        {
            try
            {
                // Render with Role.Multimedia selects the default playback device used for media.
                MMDevice outputDevice = MMDeviceEnumerator.DefaultAudioEndpoint(DataFlow.Render, Role.Multimedia);

                if (outputDevice != null)
                {
                    if (String.IsNullOrWhiteSpace(outputDevice.FriendlyName))
                    {
                        Name = "Stereomix";
                    }
                    else
                    {
                        Name = outputDevice.FriendlyName;
                    }
                }
                else
                {
                    Name = "Stereomix";
                }
            }
            catch (Exception ex)
            {
                // Init may not have run yet when this background task fails, so the logger can
                // still be null and is called conditionally.
                _logger?.Error("Crashes while catching default audio output for Stereomix", ex);
                Name = "Stereomix";
            }
        }

        protected virtual void Dispose(bool disposing)
        {
            // No resources are held, so disposing only records that it happened.
            if (!disposedValue)
            {
                disposedValue = true;
            }
        }

        public void Dispose()
        {
            Dispose(disposing: true);
        }
    }
}
