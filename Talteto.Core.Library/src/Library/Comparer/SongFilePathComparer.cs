/*
 * Declares a class whose only member is a parameterless constructor with an empty body.
 */
using System.Collections.Generic;

namespace Talteto.Core.Library.Library.Comparer
{
    public class SongFilePathComparer
    {
        public SongFilePathComparer()
        {
        }
    }
}
