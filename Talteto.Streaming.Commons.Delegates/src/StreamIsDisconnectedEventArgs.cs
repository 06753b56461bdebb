using Talteto.Core.Commons.Models;
using System;

namespace Talteto.Streaming.Commons.Delegates
{
    /// <summary>
    /// Informations about a disconnection of a <see cref="AbstractStream{TService}"/>. By default, the Error value is null.
    /// 
    /// Here is some use cases of <see cref="StreamIsDisconnectedEventArgs"/>:
    /// 
    /// - When the app is updated on the client app,
    /// - When the stream lost internet connection,
    /// - When the batterry of the device is low, that does everything the stop the stream,
    /// - Etc.
    /// 
    /// </summary>
    public class StreamIsDisconnectedEventArgs
    {
        /// <summary>
        /// If the disconnection isn't cause by a manual way, then you'll have a <see cref="Exception"/> cause the disconnection.
        /// </summary>
        public Exception Error { get; set; }
        /// <summary>
        /// If there was a current <see cref="Song"/> playing just before the disconnection happened. So a line in your history can be updated to the real stopping time.
        /// </summary>
        public Song LastSong { get; set; }
    }
}
