/*
 * Callback signature carrying song-data-updated arguments to its handler.
 */
namespace Talteto.Streaming.Commons.Delegates
{
    public delegate void SongDataUpdatedDelegate(SongDataUpdatedEventArgs args);
}
