/*
 * Reports update progress as a value out of a maximum, with the current song.
 */
using Talteto.Core.Commons.Models;

namespace Talteto.Core.Library.Library.Delegates
{
    public delegate void UpdateProgressDelegate(int value, int maximum, Song song);
}
