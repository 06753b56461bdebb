/*
 * Cuts a time range out of an audio file by running FFmpeg with stream copy on a worker thread,
 * then can rewrite the title tag in a second FFmpeg pass. CutAudioAsync validates its arguments
 * first and builds one command line from the start time and duration. It passes FFmpeg's progress
 * lines through OnProgressDataReceived into the caller's IProgress, and checks that the output
 * file exists before the metadata step. A failed cut surfaces as InvalidOperationException and
 * cancellation as OperationCanceledException, while a failed title update is only logged and the
 * cut file is still returned.
 */
using System;
using System.IO;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using AbLog.Commons.Interfaces;
using Talteto.Core.Commons.IO.Helpers;
using Talteto.Ffmpeg.ffmpeg3;
using Talteto.Services.Interfaces;
using ZetaLongPaths;

namespace Talteto.Services
{
    /// <summary>
    /// Service for cutting audio files using FFmpeg with metadata preservation
    /// </summary>
    public sealed class AudioCuttingService : IAudioCuttingService
    {
        /// <summary>
        /// Optional logger; each log call in this class uses ?., so a null log only silences these
        /// messages.
        /// </summary>
        private readonly IAbLog _log;

        public AudioCuttingService(IAbLog log)
        {
            _log = log;
        }

        /// <summary>
        /// Cut an audio file to the specified time range
        /// </summary>
        public async Task<string> CutAudioAsync(string sourcePath, double startSeconds, double endSeconds,
            string outputPath, string newTitle = null, IProgress<int> progress = null,
            CancellationToken cancellationToken = default)
        {
            // Because the method is async, a validation exception is stored in the returned task
            // instead of being thrown at the call site. It is not wrapped by the catch blocks
            // below, so callers see ArgumentException or FileNotFoundException directly.
            ValidateParameters(sourcePath, startSeconds, endSeconds, outputPath);

            return await Task.Run(() =>
            {
                // Task.Run does not start the delegate if the token is already cancelled; this
                // check also catches a cancellation that arrives between scheduling and execution.
                cancellationToken.ThrowIfCancellationRequested();

                try
                {
                    _log?.Info($"Starting audio cut operation: {sourcePath} from {startSeconds}s to {endSeconds}s");

                    // Ensure output directory exists
                    var outputDir = ZlpPathHelper.GetDirectoryPathNameFromFilePath(outputPath);
                    // Creating the folder first means the caller can pass an output path inside a
                    // subfolder that does not exist yet.
                    if (!ZlpIOHelper.DirectoryExists(outputDir))
                    {
                        ZlpIOHelper.CreateDirectory(outputDir);
                    }

                    // Calculate duration to cut
                    var cutDuration = endSeconds - startSeconds;
                    
                    // Build FFmpeg command for cutting
                    var startArg = TimeSpan.FromSeconds(startSeconds);
                    // Example: start 65.5 and end 90 give a 24.5 second cut, which is formatted
                    // below as 00:01:05.500 for -ss and 00:00:24.500 for -t. The hh specifier is
                    // only the hours component, so the format expects ranges under a day.
                    var durationArg = TimeSpan.FromSeconds(cutDuration);
                    
                    // Use more robust FFmpeg command with progress reporting
                    var ffmpegCommand =
                                  $"-ss {startArg:hh\\:mm\\:ss\\.fff} -i \"{sourcePath}\" -t {durationArg:hh\\:mm\\:ss\\.fff} -c copy -progress pipe:1 -y \"{outputPath}\"";

                    // In the command, -ss before -i seeks in the input, -t limits the output
                    // length, and -c copy keeps the streams without re-encoding. -progress pipe:1
                    // writes key=value progress lines to standard output, and -y overwrites an
                    // existing output file.
                    _log?.Info($"FFmpeg command: {ffmpegCommand}");

                    // Execute FFmpeg cutting
                    var ffmpeg = new FfmpegConsoleWrapper(_log);
                    
                    // Subscribe to progress events if progress reporting requested
                    if (progress != null)
                    {
                        // Progress is measured against durationArg, the length of the cut rather
                        // than of the source, because the output time FFmpeg reports counts from
                        // the start of the cut.
                        ffmpeg.OnProgressDataReceived += (sender, e) => 
                            OnProgressDataReceived(e.Data, progress, durationArg);
                    }

                    // No cancellation token is passed to this call, so cancellation is only
                    // observed before it starts and after it returns. A false result becomes an
                    // exception that the general catch below wraps again.
                    var success = ffmpeg.Call(ffmpegCommand);

                    if (!success)
                    {
                        throw new InvalidOperationException("FFmpeg cutting operation failed.");
                    }

                    // A cancellation noticed here leaves any file FFmpeg already wrote in place
                    // and skips the metadata step.
                    cancellationToken.ThrowIfCancellationRequested();

                    // Verify output file exists
                    if (!ZlpIOHelper.FileExists(outputPath))
                    {
                        throw new InvalidOperationException($"Output file was not created: {outputPath}");
                    }

                    // Update metadata if new title provided
                    if (!string.IsNullOrWhiteSpace(newTitle))
                    {
                        // Whitespace-only titles are skipped; any error inside the update is
                        // logged there and never fails the cut.
                        UpdateAudioMetadata(outputPath, newTitle, cancellationToken);
                    }

                    _log?.Info($"Audio cut completed successfully: {outputPath}");
                    // The final 100 is reported here whatever the progress lines delivered, so a
                    // caller with a progress handler sees completion on every successful cut.
                    progress?.Report(100);

                    return outputPath;
                }
                catch (OperationCanceledException)
                {
                    // Cancellation is rethrown unchanged so that the handler below does not turn
                    // it into an InvalidOperationException.
                    _log?.Info("Audio cut was cancelled.");
                    throw;
                }
                catch (Exception ex)
                {
                    _log?.Error("Failed to cut audio file", ex);
                    // Every other failure, including the InvalidOperationExceptions thrown above,
                    // is wrapped once more, so their messages reach the caller prefixed with
                    // "Failed to cut audio file:".
                    throw new InvalidOperationException($"Failed to cut audio file: {ex.Message}", ex);
                }
            }, cancellationToken);
        }

        /// <summary>
        /// Validate input parameters
        /// </summary>
        private void ValidateParameters(string sourcePath, double startSeconds, double endSeconds, string outputPath)
        {
            if (string.IsNullOrWhiteSpace(sourcePath))
                throw new ArgumentException("Source path cannot be null or empty", nameof(sourcePath));

            if (!ZlpIOHelper.FileExists(sourcePath))
                throw new FileNotFoundException($"Source file not found: {sourcePath}", sourcePath);

            if (startSeconds < 0)
                throw new ArgumentException("Start time cannot be negative", nameof(startSeconds));

            // Requiring the end to be strictly after the start keeps the cut duration positive;
            // equal times such as 10 and 10 are rejected.
            if (endSeconds <= startSeconds)
                throw new ArgumentException("End time must be greater than start time", nameof(endSeconds));

            if (string.IsNullOrWhiteSpace(outputPath))
                throw new ArgumentException("Output path cannot be null or empty", nameof(outputPath));

            // An existing output file is not an error, because the -y flag overwrites it, so this
            // only logs.
            if (ZlpIOHelper.FileExists(outputPath))
            {
                _log?.Info($"Output file already exists and will be overwritten: {outputPath}");
            }
        }

        /// <summary>
        /// Parse FFmpeg progress output to extract percentage
        /// </summary>
        private void OnProgressDataReceived(string line, IProgress<int> progress, TimeSpan cutDuration)
        {
            // Empty lines and a zero duration are ignored, which also prevents a division by zero
            // below.
            if (string.IsNullOrEmpty(line) || cutDuration.Ticks == 0)
                return;

            // FFmpeg progress output format: "out_time_ms=123456789"
            if (line.StartsWith("out_time_ms="))
            {
                // Twelve characters is the length of "out_time_ms=". The value is treated as
                // microseconds: for a 24.5 second cut the divisor is 24,500 ms times 1000, so
                // out_time_ms=12250000 gives 1,225,000,000 / 24,500,000 = 50 percent.
                if (long.TryParse(line.Substring(12), out var microseconds))
                {
                    var percentage = (int)((microseconds * 100) / (cutDuration.TotalMilliseconds * 1000));
                    // Clamping to 0..100 keeps values from early or overshooting progress lines
                    // inside the percentage range.
                    percentage = Math.Min(100, Math.Max(0, percentage));
                    progress.Report(percentage);
                }
            }
            // Alternative format: "out_time=00:01:23.456"
            else if (line.StartsWith("out_time="))
            {
                // Nine characters is the length of "out_time="; the rest is parsed as a TimeSpan,
                // so 00:00:12.250000 against a 24.5 second cut gives 50 percent from the tick
                // ratio.
                var timeString = line.Substring(9).Trim();
                if (TimeSpan.TryParse(timeString, out var currentPosition))
                {
                    var percentage = (int)((currentPosition.Ticks * 100) / cutDuration.Ticks);
                    percentage = Math.Min(100, Math.Max(0, percentage));
                    progress.Report(percentage);
                }
            }
        }

        /// <summary>
        /// Update metadata of the cut audio file
        /// </summary>
        private void UpdateAudioMetadata(string filePath, string newTitle, CancellationToken cancellationToken)
        {
            try
            {
                _log?.Info($"Updating metadata for: {filePath} with title: {newTitle}");

                // Create temporary output file
                var directory = Path.GetDirectoryName(filePath);
                var fileName = Path.GetFileNameWithoutExtension(filePath);
                var extension = Path.GetExtension(filePath);
                // The temporary file sits next to the original and keeps its extension, so
                // song.mp3 is written as song.tmp.mp3 and FFmpeg picks the same container from the
                // name.
                var tempPath = Path.Combine(directory, $"{fileName}.tmp{extension}");

                // Quote-safe title for the command line
                var escapedTitle = Regex.Replace(Regex.Replace(newTitle, @"(\\*)""", @"$1$1\"""), @"(\\+)$", "$1$1");

                // Use FFmpeg to update metadata without re-encoding
                var command = $"-i \"{filePath}\" -metadata title=\"{escapedTitle}\" -c copy -y \"{tempPath}\"";

                // The title was escaped above by the usual Windows argument rules. A quote gains a
                // backslash and any backslashes before it are doubled, and trailing backslashes
                // are doubled so they cannot escape the closing quote; for example a"b becomes
                // a\"b.
                var ffmpeg = new FfmpegConsoleWrapper(_log);
                // Unlike the cut, this pass receives the cancellation token.
                var success = ffmpeg.Call(command, cancellationToken: cancellationToken);

                // The original is replaced only when FFmpeg reports success and the temp file
                // exists; it is deleted first so the move can take its name.
                if (success && ZlpIOHelper.FileExists(tempPath))
                {
                    // Replace original file with updated metadata version
                    ZlpIOHelper.DeleteFile(filePath);
                    ZlpIOHelper.MoveFile(tempPath, filePath);
                    
                    _log?.Info("Metadata updated successfully");
                }
                else
                {
                    // On failure the untagged cut file stays as it is, and any partial temp file
                    // is removed.
                    _log?.Warn("Failed to update metadata, but cut file exists");
                    if (ZlpIOHelper.FileExists(tempPath))
                        ZlpIOHelper.DeleteFile(tempPath);
                }
            }
            catch (Exception ex)
            {
                _log?.Error($"Failed to update metadata for {filePath}", ex);
                // Don't throw - cut was successful even if metadata update failed
            }
        }
    }
}
