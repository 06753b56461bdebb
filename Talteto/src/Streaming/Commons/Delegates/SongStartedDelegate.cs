/*
 * Callback signature passing the song that started to its handler.
 */
using Talteto.Core.Commons.Models;

namespace Talteto.Streaming.Commons.Delegates
{
    public delegate void SongStartedDelegate(Song song);
}
