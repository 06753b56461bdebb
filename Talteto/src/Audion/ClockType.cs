namespace Audion
{
    /// <summary>
    /// The different ways a clock can display time.
    /// </summary>
    public enum ClockType
    {
        TimeElapsed,
        /// <summary>
        /// Counts down the time left instead of counting up.
        /// </summary>
        TimeRemaining
    }
}
