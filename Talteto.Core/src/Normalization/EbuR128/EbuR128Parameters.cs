/*
 * Holds EBU R128 loudness normalization targets: integrated loudness, loudness range and maximum
 * true peak.
 */
namespace Talteto.Core.Normalization.EbuR128
{
    public class EbuR128Parameters
    {
        public double IntegratedLoudnessTarget { get; set; }
        public double LoudnessRangeTarget { get; set; }
        public double MaximumTruePeak { get; set; }

        /// <summary>
        /// Prefills the defaults -24, 7 and -2, which callers may overwrite through the setters.
        /// </summary>
        public EbuR128Parameters()
        {
            IntegratedLoudnessTarget = -24;
            LoudnessRangeTarget = 7;
            MaximumTruePeak = -2;
        }
    }
}
