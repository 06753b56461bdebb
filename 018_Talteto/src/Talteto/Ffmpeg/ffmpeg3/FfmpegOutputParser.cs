using System;
using System.Text.RegularExpressions;
using Talteto.Ffmpeg.Exceptions;

namespace Talteto.Ffmpeg.ffmpeg3
{
    /// <summary>
    /// ParsedLoudnorm is detected, but GetProgressInformation returns null for it.
    /// </summary>
    public enum FfmpegLineTypes
    {
        Unknown,
        Version,
        Duration,
        Progress,
        ParsedLoudnorm,
        Finish
    }

    /// <summary>
    /// Parser class to parse FFmpegs output
    /// </summary>
    public class FfmpegOutputParser
    {
        /// <summary>
        /// A regular expression for parsing the progress lines
        /// </summary>
        private const string PROGRESS_REGEX = ".*?time.*?(?<hours>\\d+).*?(?<minutes>\\d+).*?(?<seconds>\\d+).*?(?<miliseconds>\\d+)";
        /// <summary>
        /// Regex for parsing FFmpeg version number
        /// </summary>
        private const string VERSION_REGEX = "ffmpeg\\s+version\\s+(?<version>.*?)\\s+";
        /// <summary>
        /// Regex for parsing media file duration
        /// </summary>
        private const string DURATION_REGEX = ".*?Duration:\\s?(?<hours>\\d+).*?(?<minutes>\\d+).*?(?<seconds>\\d+).*?(?<miliseconds>\\d+)|.*?Duration:.*?(?<errorCondition> N\\/A)";
        /// <summary>
        /// Regex for finding the finished message
        /// </summary>
        private const string FINISH_REGEX = "video:0kB.*?(audio).*?(?<audioSize>\\d+)((?:[a-z][a-z]+))";

        private Regex _progressRegex;
        private Regex _durationRegex;
        private Regex _versionRegex;
        private Regex _finishRegex;
        private TimeSpan _duration;

        /// <summary>
        /// Used FFmpeg Version.
        /// </summary>
        public string Version
        {
            get;
            private set;
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public FfmpegOutputParser()
        {
            _progressRegex = new Regex(PROGRESS_REGEX, RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.Singleline | RegexOptions.CultureInvariant);
            _durationRegex = new Regex(DURATION_REGEX, RegexOptions.IgnoreCase | RegexOptions.Singleline | RegexOptions.CultureInvariant);
            _versionRegex = new Regex(VERSION_REGEX, RegexOptions.IgnoreCase | RegexOptions.Singleline | RegexOptions.CultureInvariant);
            _finishRegex = new Regex(FINISH_REGEX, RegexOptions.IgnoreCase | RegexOptions.Singleline | RegexOptions.CultureInvariant);

            _duration = TimeSpan.Zero;
        }

        /// <summary>
        /// Resets the Parser to its initial state
        /// </summary>
        public void Reset()
        {
            _duration = TimeSpan.Zero;
            // Version is null until the first Reset or successful GetVersionFrom, and empty after
            // Reset.
            Version = string.Empty;
        }

        /// <summary>
        /// Returns the progress information based on the given line and its identified type
        /// </summary>
        /// <param name="line"></param>
        /// <param name="ffmpegLineType"></param>
        /// <returns>returns null when the line is not parseable</returns>
        public FfmpegProgressInfo GetProgressInformation(string line, FfmpegLineTypes ffmpegLineType)
        {
            switch (ffmpegLineType)
            {
                case FfmpegLineTypes.Progress:
                    return CalculateProgress(line);
                case FfmpegLineTypes.Finish:
                    return FinalizeProgress(line);
            }
            return null;
        }

        /// <summary>
        /// Returns the type of the given line
        /// </summary>
        /// <param name="line"></param>
        /// <returns>the type of the given line</returns>
        public FfmpegLineTypes GetLineType(string line)
        {
            // The first matching check wins. Lines must not be null, since every check calls a
            // method on the line.
            if (IsProgressLine(line))
            {
                return FfmpegLineTypes.Progress;
            }
            else if (IsVersionLine(line))
            {
                return FfmpegLineTypes.Version;
            }
            else if (IsDurationLine(line))
            {
                return FfmpegLineTypes.Duration;
            }
            else if (IsFinishLine(line))
            {
                return FfmpegLineTypes.Finish;
            }
            else if (IsLoudnormLine(line))
            {
                return FfmpegLineTypes.ParsedLoudnorm;
            }
            else
            {
                return FfmpegLineTypes.Unknown;
            }
        }

        /// <summary>
        /// Checks if the given line is a parsed_loudnorm message.
        /// </summary>
        /// <param name="line"></param>
        /// <returns></returns>
        private bool IsLoudnormLine(string line)
        {
            return line.Trim().StartsWith("[Parsed_loudnorm_0", StringComparison.Ordinal);
        }

        /// <summary>
        /// Cheks if the given line is a progress information line
        /// </summary>
        /// <param name="line"></param>
        /// <returns>True if it is a progress information line</returns>
        private bool IsProgressLine(string line)
        {
            return line.Trim().StartsWith("size=", StringComparison.Ordinal);
        }

        /// <summary>
        /// Checks if the give line ist a ffmpeg version number line
        /// </summary>
        /// <param name="line"></param>
        /// <returns>True if it is a version line</returns>
        private bool IsVersionLine(string line)
        {
            // This check is not trimmed, so a version line with leading spaces is not recognized.
            return line.StartsWith("ffmpeg version", StringComparison.InvariantCultureIgnoreCase);
        }

        /// <summary>
        /// Checks if the given line is a Duration line
        /// </summary>
        /// <param name="line"></param>
        /// <returns>True if it is a Duration line</returns>
        private bool IsDurationLine(string line)
        {
            // Only leading spaces are trimmed here, not tabs.
            return line.TrimStart(' ').StartsWith("Duration:", StringComparison.InvariantCultureIgnoreCase);
        }

        private bool IsFinishLine(string line)
        {
            return line.Trim().StartsWith("video:0kB", StringComparison.InvariantCultureIgnoreCase);
        }

        /// <summary>
        /// Parse and populate FFmpeg version from the given line
        /// </summary>
        /// <param name="line"></param>
        public void GetVersionFrom(string line)
        {
            Match match = _versionRegex.Match(line);
            if (match.Success)
            {
                Version =  match.Groups["version"].Value;
            }
        }

        /// <summary>
        /// Parses and Duration information from the given line
        /// </summary>
        /// <param name="line"></param>
        /// <returns></returns>
        public TimeSpan GetDurationFrom(string line)
        {
            Match match = _durationRegex.Match(line);
            if (match.Success)
            {
                // The stored duration is set to zero before throwing, so later progress lines
                // report a zero duration.
                if (match.Groups["errorCondition"].Value.Equals(" N/A"))
                {
                    _duration = new TimeSpan(0);
                    throw new FFmpegDurationUnavailableException();
                }

                // Convert.ToInt32 throws OverflowException for a digit run that is too long for an
                // int.
                int hours = Convert.ToInt32(match.Groups["hours"].Value);
                int minutes = Convert.ToInt32(match.Groups["minutes"].Value);
                int seconds = Convert.ToInt32(match.Groups["seconds"].Value);
                int miliseconds = Convert.ToInt32(match.Groups["miliseconds"].Value);
                int days = 0;

				// Hours above 23 are split into days, for example 25 h becomes days = 1 day and
				// hours = 1.
				if (hours > 23)
				{
					days = Math.DivRem(hours, 24, out hours);
				}

				_duration = new TimeSpan(days, hours, minutes, seconds, miliseconds);
                return _duration;
            }

            // If nothing matches, the stored duration is left unchanged.
            return TimeSpan.Zero;
        }

        /// <summary>
        /// Parses and computes progress information from the given line
        /// </summary>
        /// <param name="line"></param>
        private FfmpegProgressInfo CalculateProgress(string line)
        {
            FfmpegProgressInfo progressInfo = null;

            Match match = _progressRegex.Match(line);

            if (match.Success)
            {
                int hours = Convert.ToInt32(match.Groups["hours"].Value);
                int minutes = Convert.ToInt32(match.Groups["minutes"].Value);
                int seconds = Convert.ToInt32(match.Groups["seconds"].Value);
                int miliseconds = Convert.ToInt32(match.Groups["miliseconds"].Value);
	            int days = 0;

                progressInfo = new FfmpegProgressInfo();

				if (hours > 23)
				{
					days = Math.DivRem(hours, 24, out hours);
				}

				progressInfo.Position = new TimeSpan(days, hours, minutes, seconds, miliseconds);
                // The duration comes from the last Duration line seen, or zero if none was seen.
                progressInfo.Duration = _duration;
            }
            return progressInfo;
        }

        private FfmpegProgressInfo FinalizeProgress(string line)
        {
            FfmpegProgressInfo progressInfo = null;

            Match match = _finishRegex.Match(line);

            if (match.Success)
            {
                progressInfo = new FfmpegProgressInfo();

                // On finish, Position is set equal to Duration, truncated to whole milliseconds,
                // so consumers see the run as complete.
                progressInfo.Position = new TimeSpan(_duration.Days, _duration.Hours, _duration.Minutes, _duration.Seconds , _duration.Milliseconds);
                progressInfo.Duration = _duration;
            }
            return progressInfo;
        }
    }
}
