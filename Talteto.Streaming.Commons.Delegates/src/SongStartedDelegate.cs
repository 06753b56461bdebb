using Talteto.Core.Commons.Models;

namespace Talteto.Streaming.Commons.Delegates
{
    /// <summary>
    /// Delegate that informs about a new started <see cref="Song"/>.
    /// 
    /// Update the current <see cref="Song"/>, append the previous one in your history (if the previous was stopped successfully).
    /// </summary>
    /// <param name="song">New started <see cref="Song"/> informations.</param>
    public delegate void SongStartedDelegate(Song song);
}
