namespace Talteto.Streaming.Commons.Delegates
{
    /// <summary>
    /// An exact dimension of the current <see cref="AbstractStream{TService}"/> status.
    /// </summary>
    public enum StreamStatus
    {
        /// <summary>
        /// Waiting for target to stream from.
        /// </summary>
        WaitingForTarget,
        /// <summary>
        /// Is connecting.
        /// </summary>
        Connecting,
        /// <summary>
        /// Has successful connection.
        /// </summary>
        Connected,
        /// <summary>
        /// Is running, receiving data from target.
        /// </summary>
        Running,
        /// <summary>
        /// Is disconnected, after with or without <see cref="Error"/>.
        /// </summary>
        Disconnected,
        /// <summary>
        /// Status dedicated when <see cref="StreamStatusChangedDelegate"/> encounters error connecting.
        /// </summary>
        Error
    }
}
