using System;

namespace Talteto.Streaming.Commons.Delegates
{
    /// <summary>
    /// Informations is prerequires data that made the stream not ready by default.
    /// </summary>
    public class StreamIsNotReadyEventArgs
    {
        /// <summary>
        /// If the user is able to cancel this action (true) or not (false by default).
        /// </summary>
        public bool IsCancelled { get; set; }
        /// <summary>
        /// Will be filled if a bug has been detected before or durint the process of this action,
        /// or if the user cancel.
        /// </summary>
        public Exception Error { get; set; }
    }
}
