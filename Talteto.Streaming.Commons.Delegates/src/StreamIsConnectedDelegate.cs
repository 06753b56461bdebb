namespace Talteto.Streaming.Commons.Delegates
{
    /// <summary>
    /// Delegate informing that the connection between this stream and his target is successful.
    /// </summary>
    public delegate void StreamIsConnectedDelegate();
}
