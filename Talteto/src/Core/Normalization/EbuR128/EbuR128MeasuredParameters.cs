/*
 * Holds five double loudness figures named after EBU R128 measurements: integrated target,
 * loudness range, true peak, threshold and target offset, each freely settable.
 */
namespace Talteto.Core.Normalization.EbuR128
{
    public class EbuR128MeasuredParameters
    {
        public double IntegratedLoudnessTarget { get; set; }

        public double LoudnessRange { get; set; }

        public double TruePeak { get; set; }

        public double Threshold { get; set; }

        public double TargetOffset { get; set; }

        public EbuR128MeasuredParameters Parse(string[] lines)
        {
            return null;
        }
    }
}
