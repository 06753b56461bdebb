using ManagedBass;

namespace Audion
{
    /// <summary>
    /// With exactSize any length mismatch reallocates; otherwise a longer buffer is reused, so
    /// callers must track the used length.
    /// </summary>
    public static class Extensions
    {
        /// <summary>
        /// Checks if current instance is null or smaller then requried size then allocate new space of given size.
        /// </summary>
        /// <typeparam name="T">Type of the array element.</typeparam>
        /// <param name="inst">Array instance this mthod used on.</param>
        /// <param name="size">Desired array size.</param>
        /// <returns>Instance if its not null and bigger then desired size, newly crated array otherwise.</returns>
        public static T[] CheckBuffer<T> (this T[] inst, long size, bool exactSize = false) => inst is null || exactSize && inst.Length != size || inst.Length < size ? new T[size] : inst;
    }
}
