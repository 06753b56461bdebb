namespace Talteto.Streaming.Commons.Delegates
{
    /// <summary>
    /// Delegate in order to inform an album uri ready to be download.
    /// </summary>
    public delegate void AlbumUriDelegate(AlbumUriEventArgs e);
}
