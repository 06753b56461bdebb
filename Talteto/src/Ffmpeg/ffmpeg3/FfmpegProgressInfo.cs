/*
 * Holds one ffmpeg progress report: the current Position and the total Duration.
 */
using System;

namespace Talteto.Ffmpeg.ffmpeg3
{
    public class FfmpegProgressInfo
    {
        #region Properties

        public TimeSpan Duration { get; set; }

        public TimeSpan Position { get; set; }
        
        #endregion
    }
}
