/*
 * Contract for a disposable song player. Load takes a song, Play takes an optional loop flag that
 * defaults to false, Stop halts playback, and the current playback state can be queried. Position,
 * length, volume and the loaded flag are settable, and stops are reported through an event.
 */
using System;
using Talteto.Core.Commons.Models;
using Talteto.Core.Player.Delegates;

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
        void Play(bool loop = false);
        void Stop();
        PlaybackState GetCurrentPlaybackState();
    }
}
