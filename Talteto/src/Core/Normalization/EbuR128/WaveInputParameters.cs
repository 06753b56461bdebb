namespace Talteto.Core.Normalization.EbuR128
{
    /// <summary>
    /// Loudness input configuration parameters.
    /// </summary>
    public class WaveInputParameters
    {
        /// <summary>
        /// input format
        /// </summary>
        public string CodecName { get; set; }

        /// <summary>
        /// Channels found when parsing input.
        /// </summary>
        public string Channels { get; set; }

        /// <summary>
        /// Frequency / Sampling rate (sample/s) found when parsing input.
        /// </summary>
        public string Frequency { get; set; }


    }
}
