/*
 * Contract for a disposable song player. Load takes a song, Play and Stop control playback, and
 * GetCurrentPlaybackState reports the state. Subscribers to OnPlaybackStopped learn when playback
 * stops.
 */
using Talteto.Core.Commons.Models;
using Talteto.Core.Player.Delegates;
using System;

namespace Talteto.Core.Player.Interfaces
{
    public interface ITaltetoPlayer : IDisposable
    {
        long SongPosition { get; set; }
        long SongLength { get; set; }
        bool IsLoaded { get; set; }
        Song Song { get; set; }
        int Volume { get; set; }

        event PlaybackStoppedDelegate OnPlaybackStopped;

        void Load(Song song);
        /// <summary>
        /// Omitting the argument passes false for loop.
        /// </summary>
        void Play(bool loop = false);
        void Stop();
        PlaybackState GetCurrentPlaybackState();
    }
}
