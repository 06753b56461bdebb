/*
 * Runs ffmpeg.exe for a single stream and relays its raw standard output to OnOutputDataReceived
 * on the calling thread. Standard error lines go to OnErrorDataReceived and the log from a reader
 * thread. Play blocks until the output ends, while Stop, called from another thread, cancels the
 * token and kills the process, which closes the output and frees the blocked read. The ffmpeg
 * field and the cancellation source are shared by the two methods. Play replaces both on each call
 * and clears ffmpeg before disposing it, so a late Stop finds nothing to kill.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading;
using AbLog.Interfaces;

namespace Talteto.Ffmpeg.ffplay
{
    /// <summary>
    /// Plays a stream with ffmpeg.exe and passes its output on.
    /// </summary>
    public class FFPlay
    {
        private readonly string _ffmpegPath;
        private readonly IAbLog _log;
        /// <summary>
        /// Non-null only while Play is running; Stop reads it from another thread.
        /// </summary>
        private Process ffmpeg;
        /// <summary>
        /// Replaced on every Play call, so a cancellation from an earlier run does not carry over
        /// into a later one.
        /// </summary>
        private CancellationTokenSource _cancellationTokenSource;
        private CancellationToken _cancellationToken;

        public event Action<byte[]> OnOutputDataReceived = (c) => { };

        public event Action<string> OnErrorDataReceived = (c) => { };

        public event Action OnProcessExited = () => { };
        /// <summary>
        /// Raised on the first standard error line rather than at process start, and from the
        /// reader thread.
        /// </summary>
        public event Action Connected = () => { };

        public FFPlay(IAbLog log)
        {
            _log = log;
            _ffmpegPath = Path.Combine(
                Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "ffmpeg.exe");
        }
        /// <summary>
        /// Blocks the calling thread, reading standard output in chunks of up to 4096 bytes until
        /// the output ends, Stop cancels the token or a read or subscriber throws.
        /// </summary>
        public void Play(string uri, string additionalArguments, string workingDirectory = "")
        {
            // Captured by the standard error handler, so Connected fires at most once per Play
            // call.
            bool isConnected = false;
            // Created before the argument check, so even a rejected call replaces the previous
            // token source.
            _cancellationTokenSource = new CancellationTokenSource();
            _cancellationToken = _cancellationTokenSource.Token;
            if (string.IsNullOrWhiteSpace(additionalArguments))
            {
                throw new ArgumentNullException("additionalArguments");
            }
            using (AutoResetEvent outputWaitHandle = new AutoResetEvent(false))
            {
                using (AutoResetEvent errorWaitHandle = new AutoResetEvent(false))
                {
                    using (ffmpeg = new Process())
                    {
                        _log?.Debug($"Converter Path: {_ffmpegPath}");

                        // Arguments and uri are joined with one space and the uri is not quoted.
                        // For example, -f s16le with out.raw gives -f s16le out.raw, but a uri
                        // containing a space would split into two arguments.
                        var processStartInfo =
                                new ProcessStartInfo(_ffmpegPath, string.Format("{0} {1}", additionalArguments, uri))
                                {
                                    RedirectStandardError = true,
                                    RedirectStandardOutput = true,
                                    RedirectStandardInput = true,
                                    UseShellExecute = false,
                                    WindowStyle = ProcessWindowStyle.Hidden,
                                    CreateNoWindow = true
                                };

                        // Exited fires only because EnableRaisingEvents is set next, and
                        // OnProcessExited then runs on another thread.
                        ffmpeg.Exited += Ffmpeg_Exited;
                        ffmpeg.EnableRaisingEvents = true;

                        ffmpeg.StartInfo = processStartInfo;
                        ffmpeg.StartInfo.WorkingDirectory = workingDirectory;

                        _log?.Debug($"Working Directory: {ffmpeg.StartInfo.WorkingDirectory}");

                        try
                        {
                            ffmpeg.ErrorDataReceived += (sender, e) =>
                            {
                                if (e.Data == null)
                                {
                                    errorWaitHandle.Set();
                                }
                                else
                                {
                                    if (!isConnected)
                                    {
                                        Connected();
                                        isConnected = true;
                                    }
                                    OnInternalErrorDataReceived(sender, e);
                                    // Every standard error line is logged at error level,
                                    // including ffmpeg's ordinary status output.
                                    _log?.Error("ffmpeg:" + e.Data);
                                }
                            };

                            // If Start throws, for example because ffmpeg.exe is missing, the
                            // outer catch logs it and Play returns normally.
                            ffmpeg.Start();
                            ffmpeg.BeginErrorReadLine();

                            BinaryReader ffmpegReader = new BinaryReader(ffmpeg.StandardOutput.BaseStream);

                            try
                            {
                                // At end of stream ReadBytes returns an empty array, which ends
                                // the loop as well as a cancellation does.
                                while (!_cancellationToken.IsCancellationRequested)
                                {
                                    // ReadBytes keeps reading until it has 4096 bytes or the
                                    // stream ends, so a cancellation is only noticed after a read
                                    // returns.
                                    var buffer = ffmpegReader.ReadBytes(4096);
                                    if (buffer.Length == 0)
                                        break;
                                    OnOutputDataReceived(buffer);
                                }
                            }
                            catch (Exception e)
                            {
                                _log?.Error($"Error while sending data with ffmpeg. Commandline: {additionalArguments}", e);
                            }
                            // Marks the output side as done. The finally block still waits for
                            // standard error to end, which a kill also brings about.
                            outputWaitHandle.Set();

                            return;
                        }
                        catch (Exception ex)
                        {
                            _log?.Error($"Error while converting with ffmpeg. Commandline: {additionalArguments}", ex);
                            // ffmpeg did not start, so neither stream is read and nothing else
                            // releases the waits below.
                            outputWaitHandle.Set();
                            errorWaitHandle.Set();
                            return;
                        }
                        finally
                        {
                            // The process is disposed next, so Stop leaves it alone from here.
                            outputWaitHandle.WaitOne();
                            errorWaitHandle.WaitOne();
                            ffmpeg = null;
                        }
                    }
                }
            }
        }

        private void Ffmpeg_Exited(object sender, EventArgs e)
        {
            OnProcessExited();
        }

        /// <summary>
        /// Does nothing if Play is not running or ffmpeg has already exited. The token is cancelled
        /// before the kill, so the loop stops even if the last read after the kill still returns
        /// data.
        /// </summary>
        public void Stop()
        {
            if (ffmpeg != null)
            {
                if (!ffmpeg.HasExited)
                {
                    _cancellationTokenSource.Cancel();

                    ffmpeg.Kill();
                }
            }
        }

        /// <summary>
        /// Passes on only the line text and drops the sender.
        /// </summary>
        private void OnInternalErrorDataReceived(object sender, DataReceivedEventArgs e)
        {
            OnErrorDataReceived(e.Data);
        }
    }
}
