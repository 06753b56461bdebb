namespace Talteto.Streaming.Commons.Delegates
{
    /// <summary>
    /// Delegate informing about a change on the stream status, it will always be called after the status property has been successfully set.
    /// </summary>
    /// <param name="streamStatus">The new status.</param>
    public delegate void StreamStatusChangedDelegate(StreamStatus streamStatus);
}
