namespace Talteto.Streaming.Commons.Delegates
{
    /// <summary>
    /// Represents the event arguments for a stream connection error.
    /// </summary>
    public class StreamCannotConnectEventArgs
    {
        /// <summary>
        /// The error code for the connection failure.
        /// </summary>
        public int Reason;

    }

    /// <summary>
    /// Represents a delegate invoked when a connection to a streaming provider has failed.
    /// </summary>
    /// <param name="e">The event information.</param>
    public delegate void StreamCannotConnectDelegate(StreamCannotConnectEventArgs e);
}
