/*
 * Runs ffmpeg.exe from the executing assembly's directory with the caller's arguments, hidden and
 * at below-normal priority, and reports success as exit code zero. Standard output lines go to
 * OnProgressDataReceived. Standard error lines go to OnErrorDataReceived and to the log. The wait
 * for exit polls every 100 ms so a CancellationToken can stop it; cancellation kills the process
 * and rethrows, while any other exception is logged and gives false. On every path the finally
 * block waits for both streams to end before Call returns.
 */
using System;
using System.Diagnostics;
using System.Reflection;
using System.Threading;
using AbLog.Commons.Interfaces;
using ZetaLongPaths;

namespace Talteto.Ffmpeg.ffmpeg3
{
    public class FfmpegConsoleWrapper
    {
        /// <summary>
        /// Raised on the process's reader thread once per standard error line.
        /// </summary>
        public event DataReceivedEventHandler OnErrorDataReceived = (c, d) => { };
        /// <summary>
        /// Raised on the reader thread once per standard output line, not only for lines that carry
        /// progress.
        /// </summary>
        public event DataReceivedEventHandler OnProgressDataReceived = (c, d) => { };

        private readonly IAbLog _log;
        private readonly string _ffmpegPath;
        private readonly int _timeout = 2147483646;

        public FfmpegConsoleWrapper(IAbLog log)
        {
            _log = log;
            _ffmpegPath = ZlpPathHelper.Combine(ZlpPathHelper.GetDirectoryPathNameFromFilePath(Assembly.GetExecutingAssembly().Location), "ffmpeg.exe");
        }

        /// <summary>
        /// Returns true only for exit code 0, so code 1, for example, gives false. A null, empty or
        /// whitespace argument string throws ArgumentNullException. Cancellation propagates as
        /// OperationCanceledException.
        /// </summary>
        public bool Call(string additionalArguments, string workingDirectory = "", CancellationToken cancellationToken = default(CancellationToken))
        {
            //We want to return false if the encoding throws an error (but we want to run it to the end so that there will be a complete log)
            if (string.IsNullOrWhiteSpace(additionalArguments))
                throw new ArgumentNullException(nameof(additionalArguments));

            using (var outputWaitHandle = new AutoResetEvent(false))
            using (var errorWaitHandle = new AutoResetEvent(false))
            using (var process = new Process())
            {
                _log?.Debug("Converter Path: " + _ffmpegPath);
                var processStartInfo = new ProcessStartInfo(_ffmpegPath, additionalArguments)
                {
                    RedirectStandardError = true,
                    RedirectStandardOutput = true,
                    RedirectStandardInput = true,
                    UseShellExecute = false,
                    WindowStyle = ProcessWindowStyle.Hidden,
                    CreateNoWindow = true
                };

                processStartInfo.WorkingDirectory = workingDirectory;
                process.StartInfo = processStartInfo;
                _log?.Debug("Working Directory: " + process.StartInfo.WorkingDirectory);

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
                            OnProgressDataReceived(sender, e);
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
                    process.PriorityClass = ProcessPriorityClass.BelowNormal;
                    // Short waits let cancellation be noticed within about 100 ms. The default
                    // token never cancels, so then the loop simply runs until the process exits.
                    while (!process.WaitForExit(100))
                    {
                        cancellationToken.ThrowIfCancellationRequested();
                    }

                    if (!process.WaitForExit(_timeout))
                    {
                        _log?.Info("ffmpeg process timed out.");
                        return false;
                    }

                    // The exit code is read only after the loop has seen the process exit.
                    return process.ExitCode == 0;
                }
                catch (OperationCanceledException ex)
                {
                    // Kill is attempted only on a running process. If the process exits between
                    // the check and the call, Kill can still throw, and that failure is dropped so
                    // the cancellation still reaches the caller.
                    if (!process.HasExited)
                    {
                        try
                        {
                            process.Kill();
                        }
                        catch { }
                    }
                    _log?.Error("ffmpeg process was cancelled.", ex);
                    // The finally block runs before the exception leaves. The killed process
                    // closes its streams, which releases the waits there.
                    throw;
                }
                catch (Exception ex)
                {
                    _log?.Error("Error while converting with ffmpeg. Commandline: " + additionalArguments, ex);
                    // If the failure came after reading began, the streams end on their own and
                    // set the handles.
                    if (!isReading)
                    {
                        // ffmpeg did not start, so no stream will end and release the waits below.
                        outputWaitHandle.Set();
                        errorWaitHandle.Set();
                    }
                    return false;
                }
                finally
                {
                    // These waits also run on the return paths, so the result reaches the caller
                    // only after both streams have ended.
                    outputWaitHandle.WaitOne(_timeout);
                    errorWaitHandle.WaitOne(_timeout);
                }
            }
        }

        /// <summary>
        /// Only checks that a file exists at the path built in the constructor.
        /// </summary>
        public bool IsFfmpegExeAvailable()
        {
            return ZlpIOHelper.FileExists(_ffmpegPath);
        }
    }
}
