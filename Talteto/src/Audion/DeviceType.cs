namespace Audion
{
    #region Enums

    /// <summary>
    /// The different types of audio devices that can be enumerated.
    /// </summary>
    public enum DeviceType {
        Capture,
        /// <summary>
        /// Captures what the system plays back rather than an input device.
        /// </summary>
        LoopbackCapture
    }
    #endregion Enums
}
