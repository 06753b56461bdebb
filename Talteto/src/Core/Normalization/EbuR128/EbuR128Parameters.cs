namespace Talteto.Core.Normalization.EbuR128
{
    /// <summary>
    /// Loudness targets for EBU R128 normalization, in dB. A new instance starts at -24 integrated,
    /// a range of 7 and a maximum true peak of -2.
    /// </summary>
    public class EbuR128Parameters
    {
        /// <summary>
        /// Integrated Loudness Target (dB). Aimed integrated loudness. Default is -24.0.
        /// </summary>
        public double IntegratedLoudnessTarget { get; set; }

        /// <summary>
        /// Loudness range target (dB). Default is 7.0.
        /// </summary>
        public double LoudnessRangeTarget { get; set; }

        /// <summary>
        /// Maximum Threshold (dB). Default is -2.0.
        /// </summary>
        public double MaximumTruePeak { get; set; }

        public EbuR128Parameters()
        {
            IntegratedLoudnessTarget = -24.0;
            LoudnessRangeTarget = 7.0;
            MaximumTruePeak = -2.0;
        }
    }
}
