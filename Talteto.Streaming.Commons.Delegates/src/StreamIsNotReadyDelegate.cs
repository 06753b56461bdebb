namespace Talteto.Streaming.Commons.Delegates
{
    /// <summary>
    /// Informs about what prerequire data you need to feed before this stream ready state.
    /// </summary>
    public delegate void StreamIsNotReadyDelegate(StreamIsNotReadyEventArgs e);
}
