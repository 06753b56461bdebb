/*
 * Runs ffmpeg.exe from the assembly's folder once per Call for one-shot jobs and blocks until it
 * exits or the timeout elapses. Standard output is drained but discarded, and only its end is
 * signalled. Each standard error line is raised through OnErrorDataReceived and logged; this is
 * where ffmpeg writes its banner, duration and progress lines. The two wait handles let the
 * finally block hold the call until both streams have ended before the Process is disposed.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading;
using AbLog.Interfaces;

namespace Talteto.Ffmpeg.ffmpeg3
{
    /// <summary>
    /// Used to work with ffmpeg.exe
    /// </summary>
    public class FfmpegConsoleWrapper
    {
        /// <summary>
        /// Must not be null, because Call dereferences it directly for its Debug messages.
        /// </summary>
        private readonly IAbLog _log;
        private readonly string _ffmpegPath;
        /// <summary>
        /// In milliseconds: 6,000,000 is 100 minutes, applied to the exit wait and to each stream
        /// wait.
        /// </summary>
        private int timeout = 6000000;

        /// <summary>
        /// Raised per standard error line on the reader thread. These lines can be fed to
        /// FfmpegOutputParser.GetLineType for classification.
        /// </summary>
        public event DataReceivedEventHandler OnErrorDataReceived = (c, e) => { };

        public FfmpegConsoleWrapper(IAbLog log)
        {
            _log = log;
            _ffmpegPath = Path.Combine(
                Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "ffmpeg.exe");
        }

        /// <summary>
        /// Enables calling ffmpeg with the specified parameters
        /// </summary>
        /// <param name="additionalArguments">Commandline arguments to be passed to ffmpeg</param>
        /// <param name="workingDirectory"></param>
        public void Call(string additionalArguments, string workingDirectory = "")
        {
            if (string.IsNullOrWhiteSpace(additionalArguments))
            {
                throw new ArgumentNullException("additionalArguments");
            }

            using (AutoResetEvent outputWaitHandle = new AutoResetEvent(false))
            using (AutoResetEvent errorWaitHandle = new AutoResetEvent(false))
            using (Process process = new Process())
            {
                _log.Debug($"Converter Path: {_ffmpegPath}");

                var processStartInfo =
                        new ProcessStartInfo(_ffmpegPath, additionalArguments)
                        {
                            RedirectStandardError = true,
                            RedirectStandardOutput = true,
                            RedirectStandardInput = true,
                            UseShellExecute = false,
                            WindowStyle = ProcessWindowStyle.Hidden,
                            CreateNoWindow = true
                        };

                process.StartInfo = processStartInfo;
                process.StartInfo.WorkingDirectory = workingDirectory;

                _log.Debug($"Working Directory: {process.StartInfo.WorkingDirectory}");

                // Stays false until both streams are being read. The catch block uses it to know
                // whether the wait handles still need releasing by hand.
                var isReading = false;
                try
                {
                    // Standard output is read only so that its pipe is drained and its end
                    // detected; its lines are dropped.
                    process.OutputDataReceived += (sender, e) =>
                    {
                        if (e.Data == null)
                        {
                            outputWaitHandle.Set();
                        }
                    };

                    process.ErrorDataReceived += (sender, e) =>
                    {
                        if (e.Data == null)
                        {
                            errorWaitHandle.Set();
                        }
                        else
                        {
                            OnErrorDataReceived(sender, e);
                            _log?.Info("ffmpeg:" + e.Data);
                        }
                    };

                    process.Start();

                    // Reading begins before the priority is set: a process that has already
                    // exited makes that setter throw, and its streams must still reach their end.
                    process.BeginOutputReadLine();
                    process.BeginErrorReadLine();
                    isReading = true;

                    // Lowers ffmpeg's scheduling priority. If this setter throws, control reaches
                    // the catch block with isReading already true.
                    process.PriorityClass = ProcessPriorityClass.BelowNormal;

                    // A timed-out process is logged and left running; disposing the Process object
                    // afterwards does not end it.
                    if (!process.WaitForExit(timeout))
                    {
                        _log?.Info("ffmpeg process timed out.");
                    }
                    else
                    {
                        int exitCode = process.ExitCode;
                    }
                }
                catch (Exception ex)
                {
                    _log?.Error($"Error while converting with ffmpeg. Commandline: {additionalArguments}", ex);
                    if (!isReading)
                    {
                        // ffmpeg did not start, so no stream will end and release the waits below.
                        outputWaitHandle.Set();
                        errorWaitHandle.Set();
                    }
                }
                finally
                {
                    // Both waits are capped, so in the worst case Call returns about 300 minutes
                    // after starting.
                    outputWaitHandle.WaitOne(timeout);
                    errorWaitHandle.WaitOne(timeout);
                }
            }
        }

        /// <summary>
        /// Checks only that ffmpeg.exe exists beside the assembly, at the same path Call starts.
        /// </summary>
        public bool IsFfmpegExeAvailable()
        {
            return File.Exists(_ffmpegPath);
        }
    }
}
