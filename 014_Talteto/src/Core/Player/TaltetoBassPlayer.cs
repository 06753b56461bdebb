using ManagedBass;
using Talteto.Core.Commons.Models;
using Talteto.Core.Player.Delegates;
using Talteto.Core.Player.Interfaces;
using System;

namespace Talteto.Core.Player
{
    public class TaltetoBassPlayer : ITaltetoPlayer
    {
        public event PlaybackStoppedDelegate OnPlaybackStopped;

        private int _bassFileStream;
        private Song _song;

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
