namespace Audion
{
    #region Enums

    /// <summary>
    /// Recording state enumeration.
    /// </summary>
    public enum RecordingState { Stopped, Recording, Paused }
    #endregion Enums
}
