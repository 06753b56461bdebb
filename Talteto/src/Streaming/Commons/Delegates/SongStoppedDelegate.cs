/*
 * Callback signature passing the song that stopped to its handler.
 */
using Talteto.Core.Commons.Models;

namespace Talteto.Streaming.Commons.Delegates
{
    public delegate void SongStoppedDelegate(Song song);
}
