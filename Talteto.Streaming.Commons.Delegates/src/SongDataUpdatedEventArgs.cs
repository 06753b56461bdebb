using Talteto.Core.Commons.Models;

namespace Talteto.Streaming.Commons.Delegates
{
    /// <summary>
    /// Event triggered when song data changed to update the <see cref="Song"/> previously given.
    /// 
    /// Here are some use cases of <see cref="SongDataUpdatedEventArgs"/>:
    /// 
    /// - If there are missing data to complete the <see cref="Song"/> properly (maybe the platform that is used by <see cref="AbstractStream{TService}"/> didn't have some informations).
    /// - If the platform has detected a wong information about a <see cref="Song"/> and need to update it.
    /// 
    /// </summary>
    public class SongDataUpdatedEventArgs
    {
        /// <summary>
        /// The updated <see cref="Song"/>.
        /// </summary>
        public Song Song { get; set; }
    }
}
