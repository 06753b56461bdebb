/*
 * Describes a wave input by codec name, channels and frequency, all kept as strings rather than
 * numbers.
 */
namespace Talteto.Core.Normalization.EbuR128
{
    public class WaveInputParameters
    {
        public string CodecName { get; set; }
        public string Channels { get; set; }
        public string Frequency { get; set; }
    }
}
