/*
 * Signals that an update ended, with its final value and maximum.
 */
using Talteto.Core.Commons.Models;

namespace Talteto.Core.Library.Library.Delegates
{
    public delegate void UpdateEndDelegate(int value, int maximum);
}
