using System;
using System.Diagnostics;
using System.Reflection;
using System.Threading;
using System.IO;
using AbLog.Interfaces;

namespace Talteto.Converter.Ffmpeg
{
    /// <summary>
    /// Runs ffmpeg.exe from the directory of the executing assembly with the caller's arguments,
    /// blocking until it exits or the timeout passes.
    /// </summary>
    public class FfmpegConverter
    {
        /// <summary>
        /// Initialised to an empty handler so it can be raised without a null check; it fires for
        /// every non-null stderr line, before the line is logged.
        /// </summary>
        public event DataReceivedEventHandler OnErrorDataReceived = (e, l) => { };
        private IAbLog _log;

        //Path to executable
        string _ffmpegPath;

        public FfmpegConverter(IAbLog log)
        {
            _log = log;
            //Set the ffmpeg executable path
            _ffmpegPath = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "ffmpeg.exe");
        }

        //timeout ist 100 minuten
        int timeout = 6000000;

        /// <summary>
        /// Converts source video file to another format file using ffmpeg
        /// </summary>
        /// <param name="additionalArguments">Additional arguments passed to ffmpeg</param>
        /// <param name="workingDirectory">Working directory of the ffmpeg process</param>
        public void Convert(string additionalArguments, string workingDirectory="")
        {
            if (string.IsNullOrWhiteSpace(additionalArguments))
                throw new ArgumentNullException("additionalArguments");

            // Each handle is set when its stream sends the final null line, so the finally block
            // can wait until all buffered output has been delivered before disposing.
            using (AutoResetEvent outputWaitHandle = new AutoResetEvent(false))
            using (AutoResetEvent errorWaitHandle = new AutoResetEvent(false))
            using (Process process = new Process())
            {
                _log.Debug("Converter Path: " + _ffmpegPath);

                ProcessStartInfo processStartInfo = new ProcessStartInfo(_ffmpegPath, additionalArguments)
                {
                    RedirectStandardError = true,
                    RedirectStandardOutput = true,
                    RedirectStandardInput = true,
                    UseShellExecute = false,
                    WindowStyle = ProcessWindowStyle.Hidden,
                    CreateNoWindow = true
                };
                // An empty string, the default, leaves the working directory at that of the
                // calling process.
                processStartInfo.WorkingDirectory = workingDirectory;
                process.StartInfo = processStartInfo;
                _log.Debug("Working Directory: " + process.StartInfo.WorkingDirectory);

                var isReading = false;
                try
                {
                    // handlers which are fired when new data is available from the event
                    process.OutputDataReceived += (object sender, DataReceivedEventArgs e) =>
                    {
                        // A null Data marks the end of the stream.
                        if (e.Data == null)
                        {
                            outputWaitHandle.Set();
                        }
                        else
                        {
                            _log?.Info("ffmpeg:" + e.Data);
                        }
                    };
                    process.ErrorDataReceived += (object sender, DataReceivedEventArgs e) =>
                    {
                        if (e.Data == null)
                        {
                            errorWaitHandle.Set();
                        }
                        else
                        {
                            // ffmpeg writes its version, duration and progress lines to stderr, so
                            // subscribers get them here, for example to feed FfmpegProgress.
                            OnErrorDataReceived(sender, e);
                            _log?.Error("ffmpeg:" + e.Data);
                        }
                    };
                    // Handlers are attached before Start so no early line is missed.
                    process.Start();

                    // Reading begins before the priority is set: a process that has already
                    // exited makes that setter throw, and its streams must still reach their end.
                    //read the data from the event
                    process.BeginOutputReadLine();
                    // Both streams must be read asynchronously; if one pipe fills while unread,
                    // ffmpeg blocks and WaitForExit only ends at the timeout.
                    process.BeginErrorReadLine();
                    isReading = true;

                    //Set the process priority to below normal
                    process.PriorityClass = ProcessPriorityClass.BelowNormal;

                    // The timeout is in milliseconds: 6,000,000 ms is 100 minutes. On timeout the
                    // process is left running and nothing is killed.
                    if (process.WaitForExit(timeout))
                    {
                        int exitCode = process.ExitCode;
                    }
                    else
                    {
                        _log?.Info("ffmpeg process timed out.");
                    }
                }
                catch (Exception ex)
                {
                    // Exceptions are logged, not rethrown, so callers cannot tell a failed start
                    // from a successful run.
                    _log?.Error("Error while converting with ffmpeg. Commandline: " + additionalArguments, ex);
                    if (!isReading)
                    {
                        // ffmpeg did not start, so no stream will end and release the waits below.
                        outputWaitHandle.Set();
                        errorWaitHandle.Set();
                    }
                }
                finally
                {
                    outputWaitHandle.WaitOne(timeout);
                    errorWaitHandle.WaitOne(timeout);
                }
            }
        }

        /// <summary>
        /// Only checks that the file exists next to the assembly, not that it can run.
        /// </summary>
        public bool IsFfmpegExeAvailable()
        {
            return File.Exists(_ffmpegPath);
        }

    }
}
