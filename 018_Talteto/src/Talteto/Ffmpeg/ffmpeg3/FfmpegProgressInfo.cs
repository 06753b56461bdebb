using System;

namespace Talteto.Ffmpeg.ffmpeg3
{
    /// <summary>
    /// Class treat Ffmpeg progress information.
    /// </summary>
    public class FfmpegProgressInfo
    {
        /// <summary>
        /// Totat time duration of the operation.
        /// </summary>
        public TimeSpan Duration { get; set; }

        /// <summary>
        ///  Current operstion position that processed 
        /// </summary>
        public TimeSpan Position { get; set; }
    }
}
