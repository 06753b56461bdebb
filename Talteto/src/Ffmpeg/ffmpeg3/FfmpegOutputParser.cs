/*
 * Sorts single lines of ffmpeg console output into kinds and pulls values out of them with regular
 * expressions. A caller first asks GetLineType, then calls the extractor that matches.
 * GetVersionFrom fills Version, GetDurationFrom stores the total duration, and
 * GetProgressInformation turns progress and finish lines into FfmpegProgressInfo objects that
 * carry that stored duration. The stored duration is shared state that every duration and silence
 * extractor overwrites. So the duration line has to be parsed before progress lines for their
 * Duration to hold the total, and Reset clears it between runs.
 */
using System;
using System.Text.RegularExpressions;
using Talteto.Ffmpeg.Exceptions;

namespace Talteto.Ffmpeg.ffmpeg3
{
    public class FfmpegOutputParser
    {
        //frame=    2 fps=0.0 q=-1.0 Lsize=      22kB time=00:00:01.71 bitrate= 105.0kbits/s dup=1 drop=28 speed= 9.8x   

        private const string PROGRESS_REGEX = ".*?time.*?(?<hours>\\d+).*?(?<minutes>\\d+).*?(?<seconds>\\d+).*?(?<miliseconds>\\d+)";
        private const string VERSION_REGEX = "ffmpeg\\s+version\\s+(?<version>.*?)\\s+";
        /// <summary>
        /// The first alternative takes the first four digit runs after "Duration:". For "Duration:
        /// 00:03:25.47" that gives 0, 3, 25 and 47, and 47 lands in the milliseconds slot.
        /// </summary>
        private const string DURATION_REGEX = ".*?Duration:\\s?(?<hours>\\d+).*?(?<minutes>\\d+).*?(?<seconds>\\d+).*?(?<miliseconds>\\d+)|.*?Duration:.*?(?<errorCondition> N\\/A)"; // N/A when using -album_art
        /// <summary>
        /// The name group takes the first digit run after "audio", followed by two or more letters.
        /// For "video:0kB audio:345kB" it gives 345, then "kB".
        /// </summary>
        private const string FINISH_REGEX = "video:0kB.*?(audio).*?(?<audioSize>\\d+)((?:[a-z][a-z]+))"; // Used to detect end of conversion when -loglevel info switch is not available
        /// <summary>
        /// \D+ skips everything up to the first digit. For "silence_start: 12.5" the time group is
        /// "12.5".
        /// </summary>
        private const string SILENCE_START_REGEX = @"silence_start:\D+(?<start_time>\d+\.\d+|\d+)";
        /// <summary>
        /// For "silence_end: 15.5 | silence_duration: 3.25", \D* skips the text between the two
        /// numbers, giving end_time "15.5" and silence_duration "3.25".
        /// </summary>
        private const string SILENCE_END_REGEX = @"silence_end:\D+(?<end_time>\d+\.\d+|\d+)\D*(?<silence_duration>\d+\.\d+|\d+)";

        /// <summary>
        /// Built from PROGRESS_REGEX, which lazily finds "time" and then four digit runs. For
        /// "time=00:00:01.71" that gives 0, 0, 1 and 71.
        /// </summary>
        private Regex _progressRegex;
        private Regex _durationRegex;
        private Regex _versionRegex;
        private Regex _finishRegex;
        private Regex _silenceStartRegex;
        private Regex _silenceEndRegex;

        /// <summary>
        /// Holds the last value set by a duration or silence extractor. CalculateProgress and
        /// FinalizeProgress read it, and it is zero until one of those extractors succeeds.
        /// </summary>
        private TimeSpan _duration;

        public string Version { get; private set; }

        public FfmpegOutputParser()
        {
            _progressRegex = new Regex(PROGRESS_REGEX, RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.Singleline | RegexOptions.CultureInvariant);
            _durationRegex = new Regex(DURATION_REGEX, RegexOptions.IgnoreCase | RegexOptions.Singleline | RegexOptions.CultureInvariant);
            _versionRegex = new Regex(VERSION_REGEX, RegexOptions.IgnoreCase | RegexOptions.Singleline| RegexOptions.CultureInvariant);
            _finishRegex = new Regex(FINISH_REGEX, RegexOptions.IgnoreCase | RegexOptions.Singleline | RegexOptions.CultureInvariant);
            _silenceStartRegex = new Regex(SILENCE_START_REGEX, RegexOptions.IgnoreCase | RegexOptions.Singleline | RegexOptions.CultureInvariant);
            _silenceEndRegex = new Regex(SILENCE_END_REGEX, RegexOptions.IgnoreCase | RegexOptions.Singleline | RegexOptions.CultureInvariant);
            
            _duration = TimeSpan.Zero;
        }

        public void Reset()
        {
            _duration = TimeSpan.Zero;
            // Until Reset is called, Version is null rather than empty.
            Version = string.Empty;
        }

        /// <summary>
        /// Returns null for every line type other than Progress and Finish. It also returns null
        /// when the chosen pattern does not match the line.
        /// </summary>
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
        /// The checks run in this order and the first hit wins. A null line throws from Trim or
        /// StartsWith.
        /// </summary>
        public FfmpegLineTypes GetLineType(string line)
        {
            if (IsProgressLine(line))
                return FfmpegLineTypes.Progress;

            if (IsVersionLine(line))
                return FfmpegLineTypes.Version;

            if (IsDurationLine(line))
                return FfmpegLineTypes.Duration;

            if (IsFinishLine(line))
                return FfmpegLineTypes.Finish;

            if (IsLoudnormLine(line))
                return FfmpegLineTypes.ParsedLoudnorm;

            if (IsSilenceStartLine(line))
                return FfmpegLineTypes.SilenceStart;

            if (IsSilenceEndLine(line))
                return FfmpegLineTypes.SilenceEnd;

            return FfmpegLineTypes.Unknown;
        }

        private bool IsProgressLine(string line)
        {
            // Only lines that start with "size=" after trimming count as progress. The test is
            // ordinal, so "Size=" does not count.
            return line.Trim().StartsWith("size=", StringComparison.Ordinal);
        }

        private bool IsVersionLine(string line)
        {
            // The line is not trimmed here, so a version line with leading spaces is not
            // recognised.
            return line.StartsWith("ffmpeg version", StringComparison.InvariantCultureIgnoreCase);
        }

        private bool IsDurationLine(string line)
        {
            // Only spaces are trimmed, so a line that starts with a tab is not a duration line.
            return line.TrimStart(' ').StartsWith("Duration:", StringComparison.InvariantCultureIgnoreCase);
        }

        private bool IsFinishLine(string line)
        {
            return line.Trim().StartsWith("video:0kB", StringComparison.InvariantCultureIgnoreCase);
        }

        private bool IsLoudnormLine(string line)
        {
            // The prefix test is case-sensitive and names instance 0, so "[Parsed_loudnorm_1"
            // gives Unknown.
            return line.Trim().StartsWith("[Parsed_loudnorm_0", StringComparison.Ordinal);
        }

        private bool IsSilenceStartLine(string line)
        {
            // The bracket must come right before "silence_start:", as in a filter-prefixed log
            // line.
            return line.Trim().Contains("] silence_start:");
        }

        private bool IsSilenceEndLine(string line)
        {
            return line.Trim().Contains("] silence_end:");
        }

        public void GetVersionFrom(string line)
        {
            var match = _versionRegex.Match(line);

            if (match.Success)
            {
                // If the pattern does not match, Version keeps its previous value.
                Version = match.Groups["version"].Value;
            }
        }

        public TimeSpan GetDurationFrom(string line)
        {
            var match = _durationRegex.Match(line);

            // If the line does not match, TimeSpan.Zero is returned and the stored duration is
            // left unchanged.
            if (match.Success)
            {
                if (match.Groups["errorCondition"].Value.Equals("N/A"))
                {
                    _duration = new TimeSpan(0);
                    throw new FFmpegDurationUnavailableException();
                }
                var hours = Convert.ToInt32(match.Groups["hours"].Value);
                var minutes = Convert.ToInt32(match.Groups["minutes"].Value);
                var seconds = Convert.ToInt32(match.Groups["seconds"].Value);
                var miliseconds = Convert.ToInt32(match.Groups["miliseconds"].Value);
                var days = 0;
                if (hours > 23)
                {
                    // Hours beyond a day are moved into days, because the TimeSpan constructor is
                    // given days separately; for example, 49 hours becomes 2 days and 1 hour.
                    days = Math.DivRem(hours, 24, out hours);
                }
                _duration = new TimeSpan(days, hours, minutes, seconds, miliseconds);
                return _duration;
            }
            else
                return TimeSpan.Zero;
        }

        public TimeSpan GetSilenceStartFrom(string line)
        {
            var match = _silenceStartRegex.Match(line);

            if (match.Success)
            {
                if (match.Groups["errorCondition"].Value.Equals("N/A"))
                {
                    _duration = new TimeSpan(0);
                    throw new FFmpegDurationUnavailableException();
                }

                // The TryParse result is ignored, so text that cannot be parsed yields 0 seconds.
                double.TryParse(match.Groups["start_time"].Value, System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out double silence_start);
                // Splits seconds into whole and fractional parts. For example, 12.5 gives 12 s and
                // 500 ms, and this value also replaces the stored duration.
                _duration = new TimeSpan(0, 0, 0, (int)Math.Floor(silence_start), (int)((silence_start % 1) * 1000));
                return _duration;
            }
            else
                return TimeSpan.Zero;
        }
        public TimeSpan GetSilenceEndFrom(string line)
        {
            var match = _silenceEndRegex.Match(line);

            if (match.Success)
            {
                if (match.Groups["errorCondition"].Value.Equals("N/A"))
                {
                    _duration = new TimeSpan(0);
                    throw new FFmpegDurationUnavailableException();
                }

                double.TryParse(match.Groups["end_time"].Value, System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out double silence_end);
                // Uses the same split as the start time; 15.5 gives 15 s and 500 ms.
                _duration = new TimeSpan(0, 0, 0, (int)Math.Floor(silence_end), (int)((silence_end % 1) * 1000));
                return _duration;
            }
            else
                return TimeSpan.Zero;
        }

        /// <summary>
        /// Reads the third group of the same pattern that GetSilenceEndFrom uses; for example, 3.25
        /// gives 3 s and 250 ms.
        /// </summary>
        public TimeSpan GetSilenceDurationFrom(string line)
        {
            var match = _silenceEndRegex.Match(line);

            if (match.Success)
            {
                if (match.Groups["errorCondition"].Value.Equals("N/A"))
                {
                    _duration = new TimeSpan(0);
                    throw new FFmpegDurationUnavailableException();
                }

                double.TryParse(match.Groups["silence_duration"].Value, System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out double silence_duration);
                _duration = new TimeSpan(0, 0, 0, (int)Math.Floor(silence_duration), (int)((silence_duration % 1) * 1000));
                return _duration;
            }
            else
                return TimeSpan.Zero;
        }

        /// <summary>
        /// Position comes from the line's time field and Duration from the stored value. If no
        /// duration was parsed, Duration is zero.
        /// </summary>
        private FfmpegProgressInfo CalculateProgress(string line)
        {
            FfmpegProgressInfo progressInfo = null;
            var match = _progressRegex.Match(line);

            if (match.Success)
            {
                var hours = Convert.ToInt32(match.Groups["hours"].Value);
                var minutes = Convert.ToInt32(match.Groups["minutes"].Value);
                var seconds = Convert.ToInt32(match.Groups["seconds"].Value);
                var miliseconds = Convert.ToInt32(match.Groups["miliseconds"].Value);
                var days = 0;
                progressInfo = new FfmpegProgressInfo();

                if (hours > 23)
                {
                    days = Math.DivRem(hours, 24, out hours);
                }

                progressInfo.Position = new TimeSpan(days, hours, minutes, seconds, miliseconds);
                progressInfo.Duration = _duration;
            }

            return progressInfo;
        }

        /// <summary>
        /// A finish line reports completion by setting Position equal to the stored duration.
        /// Rebuilding it from its parts drops any ticks below one millisecond.
        /// </summary>
        private FfmpegProgressInfo FinalizeProgress(string line)
        {
            FfmpegProgressInfo progressInfo = null;
            var match = _finishRegex.Match(line);

            if (match.Success)
            {
                progressInfo = new FfmpegProgressInfo();
                progressInfo.Position = new TimeSpan(_duration.Days, _duration.Hours, _duration.Minutes, _duration.Seconds, _duration.Milliseconds);
                progressInfo.Duration = _duration;
            }

            return progressInfo;
        }
    }
}
