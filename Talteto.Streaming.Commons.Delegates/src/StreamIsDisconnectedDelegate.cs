namespace Talteto.Streaming.Commons.Delegates
{
    /// <summary>
    /// Delegate informing that the stream has been disconnected. It informs about the disconnection cause, and <see cref="Song"/> from last update.
    /// </summary>
    public delegate void StreamIsDisconnectedDelegate(StreamIsDisconnectedEventArgs e);
}
