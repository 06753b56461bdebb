/*
 * Rounds a TimeSpan to a given number of decimal digits of a second.
 */
using System;

namespace System
{
    public static class TimeSpanExtensions
    {
        public static TimeSpan Round(this TimeSpan ts, int precision)
        {
            if (precision < 0) throw new ArgumentException("precision must be non-negative");
            // There are 10^7 ticks per second, so precision 3 gives div 10000, which rounds to
            // whole milliseconds.
            var div = (int)Math.Pow(10, 7 - precision);
            return new TimeSpan((long)Math.Round(1.0 * ts.Ticks / div) * div);
        }
    }
}
