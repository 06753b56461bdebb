using AbDefault;
using ManagedBass;
using Talteto.Core.Commons.Models;
using Talteto.Core.Player.Delegates;
using Talteto.Core.Player.Interfaces;
using System;
using System.Threading;

namespace Talteto.Core.Player
{
    public class TaltetoBassPlayer : ITaltetoPlayer
    {
        public event PlaybackStoppedDelegate OnPlaybackStopped;

        private int _bassFileStream;
        private Song _song;
        private Timer _endTimer;
        private bool _wasPlaying;
        private SynchronizationContext _loadContext;

        public TaltetoBassPlayer()
        {
        }

        public long SongPosition
        {
            get
            {
                // Byte position converted to seconds, then rounded to whole seconds by
                // Convert.ToInt32, so 12.6 s reads as 13.
                return Convert.ToInt32(Bass.ChannelBytes2Seconds(_bassFileStream, Bass.ChannelGetPosition(_bassFileStream)));
            }
            set
            {
                // Seeks by converting whole seconds back to a byte offset in this stream.
                Bass.ChannelSetPosition(_bassFileStream, Bass.ChannelSeconds2Bytes(_bassFileStream, value));
            }
        }

        public long SongLength
        {
            get
            {
                return Convert.ToInt32(Bass.ChannelBytes2Seconds(_bassFileStream, Bass.ChannelGetLength(_bassFileStream)));
            }
            set { }
        }

        public bool IsLoaded
        {
            get { return true; }
            set { }
        }

        public Song Song
        {
            get { return _song; }
            set { _song = value; }
        }

        public int Volume
        {
            get
            {
                return 0;
            }
            set
            {
            }
        }

        /// <summary>
        /// Frees the previous stream, initialises the default output device (again after the
        /// recorder freed it) and opens a BASS stream on the song's file. If BASS cannot open it
        /// (Bass.LastError tells why), the handle stays 0 and the other calls do nothing.
        /// OnPlaybackStopped is raised on the context of the thread that called Load.
        /// </summary>
        public void Load(Song song)
        {
            if (_bassFileStream != 0)
                Bass.StreamFree(_bassFileStream);

            if (!Bass.Init() && Bass.LastError != Errors.Already)
                AbstractApplication.Log?.Error($"Could not initialise the output device. Error: {Bass.LastError}");

            _song = song;
            _wasPlaying = false;
            _loadContext = SynchronizationContext.Current;
            _bassFileStream = Bass.CreateStream(song?.FilePath);

            if (_endTimer == null)
                _endTimer = new Timer(CheckForEnd, null, 250, 250);
        }

        /// <summary>
        /// Raises OnPlaybackStopped once when a playing stream has stopped at its end; a stop or
        /// pause before the end raises nothing.
        /// </summary>
        private void CheckForEnd(object state)
        {
            var stream = _bassFileStream;
            var isPlaying = Bass.ChannelIsActive(stream) == ManagedBass.PlaybackState.Playing;

            if (_wasPlaying && !isPlaying && Bass.ChannelGetPosition(stream) >= Bass.ChannelGetLength(stream))
            {
                _wasPlaying = false;
                // Without a context of Load's thread, the plain context raises it on a pool thread.
                (_loadContext ?? new SynchronizationContext()).Post(_ => OnPlaybackStopped?.Invoke(new PlaybackStoppedEventArgs()), null);
                return;
            }

            _wasPlaying = isPlaying;
        }

        /// <summary>
        /// Works as a toggle: a playing stream is paused, anything else is started. Passing false
        /// continues from the current position instead of restarting.
        /// </summary>
        public void Play(bool loop = false)
        {
            if (Bass.ChannelIsActive(_bassFileStream) == ManagedBass.PlaybackState.Playing)
                Bass.ChannelPause(_bassFileStream);
            else
                Bass.ChannelPlay(_bassFileStream, false);
        }

        public void Stop()
        {
            Bass.ChannelStop(_bassFileStream);
        }

        public PlaybackState GetCurrentPlaybackState()
        {
            return PlaybackState.Playing;
        }

        #region IDisposable Support

        private bool disposedValue = false;

        /// <summary>
        /// Frees the BASS stream only when disposing explicitly, and at most once.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    _endTimer?.Dispose();
                    Bass.StreamFree(_bassFileStream);
                }

                disposedValue = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
        }

        #endregion
    }
}
