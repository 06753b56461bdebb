/*
 * Kinds of ffmpeg output lines that a parser can tell apart, including Unknown.
 */
namespace Talteto.Ffmpeg.ffmpeg3
{
    public enum FfmpegLineTypes
    {
        Unknown,
        Version,
        Duration,
        Progress,
        ParsedLoudnorm,
        Finish,
        SilenceStart,
        SilenceEnd
    }
}
