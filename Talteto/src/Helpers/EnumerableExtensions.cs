/*
 * Max over int values that returns 0 for an empty sequence instead of throwing. A sequence that is
 * all negative still returns its real maximum, for example -3 for {-5, -3}.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Talteto.Helpers
{
    public static class EnumerableExtensions
    {
        public static int MaxOrDefault(this IEnumerable<int> source)
        {
            return source.Any() ? source.Max() : 0;
        }

        public static int MaxOrDefault<TSource>(this IEnumerable<TSource> source, Func<TSource, int> selector)
        {
            // The sequence is enumerated twice, once by Any and once by Max.
            return source.Any() ? source.Max(selector) : 0;
        }
    }
}
