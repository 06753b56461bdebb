/*
 * Declares the callback signatures for a library update: start, progress with the current song,
 * and end.
 */
using Talteto.Core.Commons.Models;

namespace Talteto.Core.Library.Library.Delegates
{
    public delegate void UpdateStartDelegate();
    public delegate void UpdateProgressDelegate(int value, int maximum, Song song);
    public delegate void UpdateEndDelegate(int value, int maximum);
}
