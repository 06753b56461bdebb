/*
 * Declares a class with no members.
 */
using System.Collections.Generic;

namespace Talteto.Core.Library.Library.Comparer
{
    public class SongFilePathComparer
    {
    }
}
