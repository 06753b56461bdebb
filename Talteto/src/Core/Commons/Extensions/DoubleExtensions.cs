namespace Talteto.Core.Commons.Extensions
{
    public static class DoubleExtensions
    {
        /// <summary>
        /// True when the value lies between min and max, both bounds included (II = inclusive, inclusive).
        /// </summary>
        public static bool IsBetweenII(this double value, double min, double max)
        {
            return value >= min && value <= max;
        }
    }
}
