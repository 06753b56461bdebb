namespace Audion
{
    /// <summary>
    /// Specifies the different types of source events.
    /// </summary>
    public enum SourceEventType { Loaded, WaveformDataCompleted }
}
