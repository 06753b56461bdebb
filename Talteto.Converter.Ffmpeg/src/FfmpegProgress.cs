using System;
using System.Text.RegularExpressions;

namespace Talteto.Converter.Ffmpeg
{
    /// <summary>
    /// Stateful parser: the duration from an earlier "Duration:" line is kept and attached to every
    /// later progress result, so reuse one instance per conversion and call Reset between runs.
    /// </summary>
    public class FfmpegProgress
    {
        //#regex
        private const string PROGRESS_REGEX = @".*?time.*?(?<hours>\d+).*?(?<minutes>\d+).*?(?<seconds>\d+).*?(?<miliseconds>\d+)";
        private const string VERSION_REGEX = @"ffmpeg\s+version\s+(?<version>.*?)\s+";
        /// <summary>
        /// The second alternative matches "Duration: N/A", which sets errorCondition and leaves the
        /// stored duration unchanged.
        /// </summary>
        private const string DURATION_REGEX = @".*?Duration:\s?(?<hours>\d+).*?(?<minutes>\d+).*?(?<seconds>\d+).*?(?<miliseconds>\d+)|.*?Duration:.*?(?<errorCondition> N\/A)";
        private const string FINISH_REGEX = @"video:0kB.*?(audio).*?(?<audioSize>\d+)((?:[a-z][a-z]+))";

        private Regex _progressRegex;
        private Regex _durationRegex;
        private Regex _versionRegex;
        private Regex _finishRegex;

        private TimeSpan _duration;

        public string Version { get; private set; }

        /// <summary>
        /// Constructor
        /// </summary>
        public FfmpegProgress()
        {
            _progressRegex = new Regex(PROGRESS_REGEX, RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.Singleline | RegexOptions.CultureInvariant);
            _durationRegex = new Regex(DURATION_REGEX, RegexOptions.IgnoreCase | RegexOptions.Singleline | RegexOptions.CultureInvariant);
            _versionRegex = new Regex(VERSION_REGEX, RegexOptions.IgnoreCase | RegexOptions.Singleline | RegexOptions.CultureInvariant);
            _finishRegex = new Regex(FINISH_REGEX, RegexOptions.IgnoreCase | RegexOptions.Singleline | RegexOptions.CultureInvariant);

            _duration = new TimeSpan(0);
        }

        /// <summary>
        /// Clear setted data
        /// </summary>
        public void Reset()
        {
            _duration = new TimeSpan(0);
            Version = string.Empty;
        }

        /// <summary>
        /// Parse ffmpeg standard output line
        /// </summary>
        /// <param name="line">Ffmpeg output line</param>
        /// <returns>Ffmpeg progress info</returns>
        public FfmpegProgressInfo ParseOutputLine(string line)
        {
            // Returns null for version, duration and unrecognised lines; only progress and finish
            // lines give a result.
            FfmpegLineTypes inputType = GetInputType(line);
            switch (inputType)
            {
                case FfmpegLineTypes.Version:
                    GetVersionFrom(line);
                    break;
                case FfmpegLineTypes.Duration:
                    GetDurationFrom(line);
                    break;
                case FfmpegLineTypes.Progress:
                    return CalculateProgress(line);
                case FfmpegLineTypes.Finish:
                    return FinalizeProgress(line);
            }

            return null;
        }

        /// <summary>
        /// Get input line type
        /// </summary>
        /// <param name="line">Ffmpeg output line</param>
        /// <returns>Type of ffmpeg output line</returns>
        private FfmpegLineTypes GetInputType(string line)
        {
            // Order matters: a line matching more than one prefix gets the type checked first.
            if (IsProgressLine(line))
                return FfmpegLineTypes.Progress;
            if (IsVersionLine(line))
                return FfmpegLineTypes.Version;
            if (IsDurationLine(line))
                return FfmpegLineTypes.Duration;
            if (IsFinishLine(line))
                return FfmpegLineTypes.Finish;

            return FfmpegLineTypes.Unknown;
        }

        /// <summary>
        /// Check if is progress line
        /// </summary>
        /// <param name="line">Ffmpeg output line</param>
        /// <returns>true if is progress line, false otherwise</returns>
        private bool IsProgressLine(string line)
        {
            // A null line throws here, since every check calls a method on it.
            return line.Trim().StartsWith("size=", StringComparison.Ordinal);
        }

        /// <summary>
        /// Check if is version line
        /// </summary>
        /// <param name="line">Ffmpeg output line</param>
        /// <returns>true if is version line, false otherwise</returns>
        private bool IsVersionLine(string line)
        {
            return line.StartsWith("ffmpeg version", StringComparison.InvariantCultureIgnoreCase);
        }

        /// <summary>
        /// Check if is duration line
        /// </summary>
        /// <param name="line">Ffmpeg output line</param>
        /// <returns>true if is duration line, false otherwise</returns>
        private bool IsDurationLine(string line)
        {
            return line.TrimStart(' ').StartsWith("Duration:", StringComparison.InvariantCultureIgnoreCase);
        }

        /// <summary>
        /// Check if is finish line
        /// </summary>
        /// <param name="line">Ffmpeg output line</param>
        /// <returns>true if is finish line, false otherwise</returns>
        private bool IsFinishLine(string line)
        {
            return line.Trim().StartsWith("video:0kB", StringComparison.InvariantCultureIgnoreCase);
        }

        /// <summary>
        /// Get version from ffmpeg ouput line
        /// </summary>
        /// <param name="line">Ffmpeg output line</param>
        private void GetVersionFrom(string line)
        {
            Match ffmpegVersionMatch = _versionRegex.Match(line);
            if (ffmpegVersionMatch.Success)
                Version = ffmpegVersionMatch.Groups["version"].Value;
        }

        /// <summary>
        /// Get duration from ffmpeg ouput line
        /// </summary>
        /// <param name="line">Ffmpeg output line</param>
        private void GetDurationFrom(string line)
        {
            Match match = _durationRegex.Match(line);
            if (match.Success && !match.Groups["errorCondition"].Success)
            {
                int hours = Convert.ToInt32(match.Groups["hours"].Value);
                int minutes = Convert.ToInt32(match.Groups["minutes"].Value);
                int seconds = Convert.ToInt32(match.Groups["seconds"].Value);
                int miliseconds = Convert.ToInt32(match.Groups["miliseconds"].Value);

                int days = 0;
                // TimeSpan's constructor takes hours up to 23 without trouble but here overflow is
                // moved into days, for example 26 h becomes 1 day and 2 h.
                if (hours > 23)
                {
                    // DivRem returns the quotient and writes the remainder back into hours.
                    days = Math.DivRem(hours, 24, out hours);
                }

                _duration = new TimeSpan(days, hours, minutes, seconds, miliseconds);
            }
        }

        /// <summary>
        /// Calculate ffmpeg progress based on new ouput line
        /// </summary>
        /// <param name="line">Ffmpeg output line</param>
        /// <returns>progress progress info</returns>
        private FfmpegProgressInfo CalculateProgress(string line)
        {
            FfmpegProgressInfo ffmpegProgressInfo = null;

            Match match = _progressRegex.Match(line);
            // A "size=" line without a time match gives null, not a zero position.
            if (match.Success)
            {
                int hours = Convert.ToInt32(match.Groups["hours"].Value);
                int minutes = Convert.ToInt32(match.Groups["minutes"].Value);
                int seconds = Convert.ToInt32(match.Groups["seconds"].Value);
                int miliseconds = Convert.ToInt32(match.Groups["miliseconds"].Value);

                int days = 0;

                ffmpegProgressInfo = new FfmpegProgressInfo();

                if (hours > 23)
                {
                    days = Math.DivRem(hours, 24, out hours);
                }

                ffmpegProgressInfo.Position = new TimeSpan(days, hours, minutes, seconds, miliseconds);
                // Zero if no duration line has been parsed yet, so callers computing a percentage
                // must guard against dividing by zero.
                ffmpegProgressInfo.Duration = _duration;
            }

            return ffmpegProgressInfo;
        }

        /// <summary>
        /// Calculate ffmpeg progress based on final new ouput line
        /// </summary>
        /// <param name="line">Ffmpeg output line</param>
        /// <returns>progress progress info</returns>
        private FfmpegProgressInfo FinalizeProgress(string line)
        {
            FfmpegProgressInfo ffmpegProgressInfo = null;

            // Requires "audio" followed by a number and a unit of at least two letters after
            // "video:0kB"; otherwise null is returned.
            if (_finishRegex.Match(line).Success)
            {
                ffmpegProgressInfo = new FfmpegProgressInfo();
                // The position is set to the full duration so the final report shows completion.
                ffmpegProgressInfo.Position = new TimeSpan(_duration.Days, _duration.Hours, _duration.Minutes, _duration.Seconds, _duration.Milliseconds);
                ffmpegProgressInfo.Duration = _duration;
            }

            return ffmpegProgressInfo;
        }
    }
}
