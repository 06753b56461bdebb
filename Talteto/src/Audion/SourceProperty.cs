namespace Audion
{
    /// <summary>
    /// The different properties of an Audio Source.
    /// </summary>
    public enum SourceProperty { 
        /// <summary>
        /// Each value names one property of an audio source.
        /// </summary>
        FftData,
        PlaybackState,
        Position,
        WaveformData,
        RecordingState
    }
}
