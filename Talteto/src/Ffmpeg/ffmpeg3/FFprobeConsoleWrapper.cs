/*
 * Resolves ffprobe.exe next to the executing assembly once, at construction. Each Call starts it
 * with the given arguments and working directory, forwards every standard output line to
 * OnOutputDataReceived, logs both streams, and returns only after the process exits and both
 * redirected streams have reported their end. Two AutoResetEvents, one per stream, carry that
 * end-of-stream signal from the reader threads to the finally block. IsFfprobeExeAvailable lets a
 * caller check the resolved path before calling.
 */
using System;
using System.Diagnostics;
using System.Reflection;
using System.Threading;
using AbLog.Commons.Interfaces;
using ZetaLongPaths;

namespace Talteto.Ffmpeg.ffmpeg3
{
    /// <summary>
    /// Runs the bundled ffprobe.exe at below-normal priority and waits for it to finish. Failures
    /// are logged, not thrown, so callers get results only through OnOutputDataReceived.
    /// </summary>
    public class FFprobeConsoleWrapper
    {
        /// <summary>
        /// Starts with an empty handler, so it can be raised without a null check. It is raised on
        /// the process's reader thread, not on the thread that called Call.
        /// </summary>
        public event DataReceivedEventHandler OnOutputDataReceived = (c, d) => { };

        private readonly IAbLog _log;
        private readonly string _ffprobePath;
        /// <summary>
        /// This is the limit in milliseconds for WaitForExit and for both handle waits. It is one
        /// less than int.MaxValue.
        /// </summary>
        private readonly int _timeout = 2147483646;

        public FFprobeConsoleWrapper(IAbLog log)
        {
            _log = log;
            // The path is only built here and is not checked; IsFfprobeExeAvailable does that
            // check.
            _ffprobePath = ZlpPathHelper.Combine(ZlpPathHelper.GetDirectoryPathNameFromFilePath(Assembly.GetExecutingAssembly().Location), "ffprobe.exe");
        }

        public void Call(string additionalArguments, string workingDirectory = "")
        {
            var exitCode = 0;

            // Whitespace-only arguments are rejected too, and null, empty and blank all raise
            // ArgumentNullException.
            if (string.IsNullOrWhiteSpace(additionalArguments))
                throw new ArgumentNullException(nameof(additionalArguments));

            // Each handle is set when its stream signals end of data. The usings unwind in reverse
            // order, so the process is disposed before the handles it signals.
            using (var outputWaitHandle = new AutoResetEvent(false))
            using (var errorWaitHandle = new AutoResetEvent(false))
            using (var process = new Process())
            {
                _log?.Debug("ffprobe path: " + _ffprobePath);
                // Redirecting streams needs UseShellExecute false; CreateNoWindow and Hidden keep
                // the console window from showing.
                var processStartInfo = new ProcessStartInfo(_ffprobePath, additionalArguments)
                {
                    RedirectStandardError = true,
                    RedirectStandardOutput = true,
                    RedirectStandardInput = true,
                    UseShellExecute = false,
                    WindowStyle = ProcessWindowStyle.Hidden,
                    CreateNoWindow = true
                };

                // An empty string leaves Process to start in the current directory.
                processStartInfo.WorkingDirectory = workingDirectory;
                process.StartInfo = processStartInfo;
                _log?.Debug("Working Directory: " + process.StartInfo.WorkingDirectory);

                // Tells the catch block whether the asynchronous readers were started. If they
                // were, the streams set the handles themselves when they end.
                var isReading = false;
                try
                {
                    // Standard output lines are what OnOutputDataReceived raises; standard error
                    // lines are only logged.
                    process.OutputDataReceived += (sender, e) =>
                    {
                        // A null line is how Process reports that standard output has closed.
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
                    // A true result here does not promise that the asynchronous handlers have
                    // finished. The handle waits in finally cover that.
                    if (process.WaitForExit(_timeout))
                    {
                        exitCode = process.ExitCode;
                    }
                    else
                    {
                        _log?.Info("ffprobe process timed out.");
                    }
                }
                catch (Exception ex) {
                    _log?.Error("Error while working with ffprobe. Commandline: " + additionalArguments, ex);
                    if (!isReading)
                    {
                        // ffprobe did not start, so no stream will end and release the waits below.
                        outputWaitHandle.Set();
                        errorWaitHandle.Set();
                    }
                }
                finally
                {
                    // Call does not return until both streams have ended, so no handler is still
                    // raising OnOutputDataReceived afterwards.
                    outputWaitHandle.WaitOne(_timeout);
                    errorWaitHandle.WaitOne(_timeout);
                }
            }
        }

        /// <summary>
        /// Only checks that a file exists at the path fixed in the constructor.
        /// </summary>
        public bool IsFfprobeExeAvailable()
        {
            return ZlpIOHelper.FileExists(_ffprobePath);
        }
    }
}
