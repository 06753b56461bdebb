/*
 * Runs ffprobe.exe from the assembly's folder once per Call and blocks until it exits or the
 * timeout elapses. Standard output lines are raised through OnOutputDataReceived and logged, while
 * standard error lines are only logged. Each stream signals its end through its own wait handle,
 * and the finally block waits on both before the process is disposed. IsFfprobeExeAvailable lets a
 * caller check for the executable first, since Call logs and swallows a start failure instead of
 * throwing.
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
    /// Used to work with ffprobe.exe
    /// </summary>
    public class FFprobeConsoleWrapper
    {
        /// <summary>
        /// Must not be null, because Call dereferences it directly for its Debug messages.
        /// </summary>
        private readonly IAbLog _log;
        /// <summary>
        /// In milliseconds: 6,000,000 ms is 100 minutes. It is used for the exit wait and again for
        /// each stream wait.
        /// </summary>
        private int timeout = 6000000;
        private readonly string _ffprobePath;
        /// <summary>
        /// Raised once per non-null standard output line, on the process's reader thread rather
        /// than the caller's.
        /// </summary>
        public event DataReceivedEventHandler OnOutputDataReceived = (c, e) => { };

        public FFprobeConsoleWrapper(IAbLog log)
        {
            _log = log;
            _ffprobePath = Path.Combine(
                Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "ffprobe.exe");
        }

        /// <summary>
        /// Enables calling ffprobe with the specified parameters
        /// </summary>
        /// <param name="additionalArguments">Commandline arguments to be passed to ffprobe</param>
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
                _log.Debug($"ffprobe path: {_ffprobePath}");

                // The arguments are passed unchanged; no path or URI is appended to them.
                var processStartInfo =
                    new ProcessStartInfo(_ffprobePath, additionalArguments)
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

                // Records whether asynchronous reading has begun. The catch block uses it to
                // decide whether the streams will still signal their ends on their own.
                var isReading = false;
                try
                {
                    process.OutputDataReceived += (sender, e) =>
                    {
                        if (e.Data == null)
                        {
                            outputWaitHandle.Set();
                        }
                        else
                        {
                            OnOutputDataReceived(sender, e);
                            _log?.Info("ffprobe:" + e.Data);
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
                            _log?.Info("ffprobe:" + e.Data);
                        }
                    };

                    process.Start();

                    // Reading begins before the priority is set: a process that has already
                    // exited makes that setter throw, and its streams must still reach their end.
                    process.BeginOutputReadLine();
                    process.BeginErrorReadLine();
                    isReading = true;

                    process.PriorityClass = ProcessPriorityClass.BelowNormal;

                    // On timeout the process is only logged, not killed; the using block later
                    // disposes the Process object without ending it.
                    if (!process.WaitForExit(timeout))
                    {
                        _log?.Info("ffprobe process timed out.");
                    }
                    else
                    {
                        int exitCode = process.ExitCode;
                    }
                }
                catch (Exception ex)
                {
                    _log?.Error($"Error while working with ffprobe. Commandline: {additionalArguments}", ex);
                    if (!isReading)
                    {
                        // ffprobe did not start, so no stream will end and release the waits below.
                        outputWaitHandle.Set();
                        errorWaitHandle.Set();
                    }
                }
                finally
                {
                    // Each wait is capped at timeout, so after a timed-out exit wait Call can
                    // block for two more periods, up to 300 minutes in all.
                    outputWaitHandle.WaitOne(timeout);
                    errorWaitHandle.WaitOne(timeout);
                }
            }
        }

        /// <summary>
        /// Checks for ffprobe.exe.
        /// </summary>
        public bool IsFfprobeExeAvailable()
        {
            // Only checks for the file at the same fixed path that Call starts; it does not run
            // it.
            return File.Exists(_ffprobePath);
        }
    }
}
