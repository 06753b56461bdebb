/*
 * Callback signature carrying an album URI arguments object to its handler.
 */
namespace Talteto.Streaming.Commons.Delegates
{
    public delegate void AlbumUriDelegate(AlbumUriEventArgs e);
}
