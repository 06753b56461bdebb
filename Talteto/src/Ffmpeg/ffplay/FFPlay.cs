/*
 * Starts ffmpeg.exe from the assembly's directory with the given arguments followed by a URI. Play
 * then passes the process's raw standard output to OnOutputDataReceived in chunks of up to 4096
 * bytes, on the calling thread, until the stream ends or Stop is called. Standard error lines go
 * to OnErrorDataReceived and to the error log, and the first such line raises Connected. Play
 * blocks for the whole run, and _ffmpeg holds the running process only during that time, which is
 * how Stop, called from another thread, finds the process to cancel and kill. OnProcessExited is
 * raised through the Process Exited event.
 */
using System;
using System.Diagnostics;
using System.Reflection;
using System.Threading;
using AbLog.Commons.Interfaces;
using ZetaLongPaths;

namespace Talteto.Ffmpeg.ffplay
{
    public class FFPlay
    {
        /// <summary>
        /// Each call gets the array that ReadBytes returned for that chunk.
        /// </summary>
        public event Action<byte[]> OnOutputDataReceived = c => { };
        public event Action<string> OnErrorDataReceived = c => { };
        public event Action OnProcessExited = () => { };
        /// <summary>
        /// Raised at most once per Play, on the reader thread, when the first non-null standard
        /// error line arrives.
        /// </summary>
        public event Action Connected = () => { };

        private readonly string _ffmpegPath;
        private readonly IAbLog _log;
        /// <summary>
        /// Set while Play runs and cleared in its finally block. Stop reads it.
        /// </summary>
        private Process _ffmpeg;
        private CancellationTokenSource _cancellationTokenSource;
        private CancellationToken _cancellationToken;

        public FFPlay(IAbLog log)
        {
            _log = log;
            _ffmpegPath = ZlpPathHelper.Combine(ZlpPathHelper.GetDirectoryPathNameFromFilePath(Assembly.GetExecutingAssembly().Location), "ffmpeg.exe");
        }

        /// <summary>
        /// The command line is additionalArguments, a space, then uri. The token source is replaced
        /// before the argument check, so a call with invalid arguments still replaces it.
        /// </summary>
        public void Play(string uri, string additionalArguments, string workingDirectory = "")
        {
            var isConnected = false;

            _cancellationTokenSource = new CancellationTokenSource();
            _cancellationToken = _cancellationTokenSource.Token;

            if (string.IsNullOrWhiteSpace(additionalArguments))
                throw new ArgumentNullException(nameof(additionalArguments));

            using (var outputWaitHandle = new AutoResetEvent(false))
            using (var errorWaitHandle = new AutoResetEvent(false))
            using (var process = _ffmpeg = new Process())
            {
                _log?.Debug("Player Path: " + _ffmpegPath);
                var processStartInfo = new ProcessStartInfo(_ffmpegPath, additionalArguments + " " + uri)
                {
                    RedirectStandardError = true,
                    RedirectStandardOutput = true,
                    RedirectStandardInput = true,
                    UseShellExecute = false,
                    WindowStyle = ProcessWindowStyle.Hidden,
                    CreateNoWindow = true
                };


                _ffmpeg.Exited += Ffmpeg_Exited;
                // Process raises Exited only when this is true.
                _ffmpeg.EnableRaisingEvents = true;
                processStartInfo.WorkingDirectory = workingDirectory;
                _ffmpeg.StartInfo = processStartInfo;
                _log?.Debug("Working Directory: " + _ffmpeg.StartInfo.WorkingDirectory);

                try
                {
                    _ffmpeg.ErrorDataReceived += (sender, e) =>
                    {
                        if (e.Data == null)
                        {
                            errorWaitHandle.Set();
                        }
                        else
                        {
                            // isConnected is a local captured by the handler, so every Play call
                            // starts unconnected.
                            if (!isConnected)
                            {
                                Connected();
                                isConnected = true;
                            }
                            OnInternalErrorDataReceived(sender, e);
                            _log?.Error("ffmpeg:" + e.Data);
                        }
                    };
                    _ffmpeg.Start();
                    _ffmpeg.BeginErrorReadLine();

                    // Standard output is read synchronously as bytes instead of through
                    // BeginOutputReadLine, so the data is not split into text lines. For that
                    // reason outputWaitHandle is set by hand below and not by a handler.
                    var br = new System.IO.BinaryReader(_ffmpeg.StandardOutput.BaseStream);
                    try
                    {
                        // Cancellation is checked only between reads. A read that is blocked ends
                        // when Stop kills the process and the pipe closes.
                        while (!_cancellationToken.IsCancellationRequested)
                        {
                            // ReadBytes returns fewer bytes than asked only at end of stream, so
                            // the last chunk can be short, and an empty array means the stream has
                            // ended.
                            var buffer = br.ReadBytes(4096);
                            if (buffer.Length == 0)
                                break;
                            OnOutputDataReceived(buffer);
                        }
                    }
                    catch (Exception ex)
                    {
                        // Read failures are logged and not rethrown, so Play still goes on to wait
                        // for standard error to finish.
                        _log?.Error("Error while sending data with ffmpeg. Commandline: " + additionalArguments, ex);
                    }
                    // Reached both after a normal end of stream and after a read failure.
                    outputWaitHandle.Set();
                }
                catch (Exception ex)
                {
                    _log?.Error("Error while playing with ffmpeg. Commandline: " + additionalArguments, ex);
                    // ffmpeg did not start, so neither stream is read and nothing else releases
                    // the waits below.
                    outputWaitHandle.Set();
                    errorWaitHandle.Set();
                }
                finally
                {
                    // Waits for both streams to finish so no stream handler runs after Play
                    // returns. The process is disposed next, so Stop leaves it alone from here.
                    outputWaitHandle.WaitOne();
                    errorWaitHandle.WaitOne();
                    _ffmpeg = null;
                }
            }
        }

        /// <summary>
        /// Process raises this event itself, not on Play's thread.
        /// </summary>
        private void Ffmpeg_Exited(object sender, EventArgs e)
        {
            OnProcessExited();
        }

        /// <summary>
        /// Does nothing if Play is not running or the process has already exited. The token is
        /// cancelled before the kill, so the loop stops after its current read instead of starting
        /// another.
        /// </summary>
        public void Stop()
        {
            if (_ffmpeg != null && !_ffmpeg.HasExited)
            {
                _cancellationTokenSource.Cancel();
                _ffmpeg.Kill();
            }
        }

        void OnInternalErrorDataReceived(object sender, DataReceivedEventArgs e)
        {
            // Only the line text is passed on, without the sender.
            OnErrorDataReceived(e.Data);
        }
    }
}
