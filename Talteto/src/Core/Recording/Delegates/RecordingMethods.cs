/*
 * Callback signature that carries a ConvertSongArguments object to its handler.
 */
using Talteto.Core.Commons.Models;

namespace Talteto.Core.Recording.Delegates
{
    public delegate void ConvertSongDelegate(ConvertSongArguments e);
}
