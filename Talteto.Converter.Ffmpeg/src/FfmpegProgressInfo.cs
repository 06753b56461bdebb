/*
 * Data types for FfmpegProgress: a position-and-duration snapshot, plus the categories it sorts
 * ffmpeg output lines into.
 */
using System;

namespace Talteto.Converter.Ffmpeg
{
    public class FfmpegProgressInfo
    {
        /// <summary>
        /// Stays zero until a Duration line has been parsed.
        /// </summary>
        public TimeSpan Duration { get; set; }
        public TimeSpan Position { get; set; }
    }

    public enum FfmpegLineTypes
    {
        Unknown,
        Version,
        Duration,
        Progress,
        Finish
    }
}
