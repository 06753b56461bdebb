using Talteto.Core.Commons.Models;

namespace Talteto.Streaming.Commons.Delegates
{
    /// <summary>
    /// Delegate that informs about a new stopped <see cref="Song"/>. It's always called, before the song be append to the history.
    /// 
    /// Use this function to update in your own memory the <see cref="Song"/> time getter and setter.
    /// </summary>
    /// <param name="song">New stopped <see cref="Song"/> informations.</param>
    public delegate void SongStoppedDelegate(Song song);
}
