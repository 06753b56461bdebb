/*
 * Runs ffmpeg.exe from the assembly's folder as a long-lived transcoder whose standard input and
 * output are raw byte pipes. Record blocks its caller: it starts the process, raises Connected,
 * then pumps standard output to OnOutputDataReceived until that stream ends. Meanwhile standard
 * error lines go asynchronously to OnErrorDataReceived and the log. Once Connected has fired,
 * other threads feed input through Write, which shares _inputWriter with Record. Stop kills the
 * process held in the ffmpeg field, which ends the pump, and OnProcessExited fires when the
 * process exits.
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
    public class FFTranscode
    {
        /// <summary>
        /// Full path of ffmpeg.exe beside the executing assembly. Record does not check that it
        /// exists, so a missing file surfaces as a Start failure that is logged and swallowed.
        /// </summary>
        private readonly string _ffmpegPath;
        private readonly IAbLog _log;
        /// <summary>
        /// Set by each Record call and read by Stop; it stays set after Record returns.
        /// </summary>
        private Process ffmpeg;
        /// <summary>
        /// Null until Record has started the process, so a Write before then silently drops its
        /// data.
        /// </summary>
        private BinaryWriter _inputWriter;

        /// <summary>
        /// Raised with each standard output chunk on the thread that called Record.
        /// </summary>
        public event Action<byte[]> OnOutputDataReceived = (c) => { };

        /// <summary>
        /// Raised on the process's asynchronous reader thread, so handlers run concurrently with
        /// the output handlers.
        /// </summary>
        public event Action<string> OnErrorDataReceived = (c) => { };

        /// <summary>
        /// Fires only because Record sets EnableRaisingEvents, and it is raised on another thread.
        /// </summary>
        public event Action OnProcessExited = () => { };
        public event Action Connected = () => { };

        public FFTranscode(IAbLog log)
        {
            _log = AbLog.Log.Instance;
            _ffmpegPath = Path.Combine(
                Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "ffmpeg.exe");
        }

        /// <summary>
        /// Enables calling ffmpeg with the specified parameters
        /// </summary>
        /// <param name="filePath"></param>
        /// <param name="additionalArguments">Commandline arguments to be passed to ffmpeg</param>
        /// <param name="workingDirectory"></param>
        public void Record(string filePath, string additionalArguments, string workingDirectory = "")
        {
            // Whitespace-only arguments are rejected too, even though the exception type names a
            // null argument.
            if (string.IsNullOrWhiteSpace(additionalArguments))
            {
                throw new ArgumentNullException("additionalArguments");
            }

            using (AutoResetEvent outputWaitHandle = new AutoResetEvent(false))
            using (AutoResetEvent errorWaitHandle = new AutoResetEvent(false))
            {
                ffmpeg = new Process();
                _log?.Debug($"Converter Path: {_ffmpegPath}");

                // With arguments -f s16le -i - -f mp3 and filePath out.mp3, the command line
                // becomes -f s16le -i - -f mp3 "out.mp3". The path is always the final, quoted
                // argument.
                var processStartInfo =
                    new ProcessStartInfo(_ffmpegPath, string.Format("{0} \"{1}\"", additionalArguments, filePath))
                    {
                        RedirectStandardError = true,
                        RedirectStandardOutput = true,
                        RedirectStandardInput = true,
                        UseShellExecute = false,
                        WindowStyle = ProcessWindowStyle.Hidden,
                        CreateNoWindow = true
                    };

                // Without EnableRaisingEvents the Exited event would never be raised.
                ffmpeg.Exited += Ffmpeg_Exited;
                ffmpeg.EnableRaisingEvents = true;

                ffmpeg.StartInfo = processStartInfo;
                ffmpeg.StartInfo.WorkingDirectory = workingDirectory;

                _log?.Debug($"Working Directory: {ffmpeg.StartInfo.WorkingDirectory}");

                try
                {
                    // A null Data marks the end of standard error and releases errorWaitHandle,
                    // which the finally block waits on.
                    ffmpeg.ErrorDataReceived += (sender, e) =>
                    {
                        if (e.Data == null)
                        {
                            errorWaitHandle.Set();
                        }
                        else
                        {
                            OnInternalErrorDataReceived(sender, e);
                            _log?.Error("ffmpeg:" + e.Data);
                        }
                    };

                    // All three streams are redirected, so ffmpeg can block if its output or error
                    // pipes are not drained. The pump below and BeginErrorReadLine drain both.
                    ffmpeg.Start();
                    ffmpeg.BeginErrorReadLine();

                    BinaryReader ffmpegReader = new BinaryReader(ffmpeg.StandardOutput.BaseStream);
                    _inputWriter = new BinaryWriter(ffmpeg.StandardInput.BaseStream);

                    try
                    {
                        // Raised after _inputWriter exists, so handlers can call Write and have
                        // the data reach ffmpeg's standard input.
                        Connected();
                        // There is no cancellation check, so the loop ends when ffmpeg closes its
                        // output (ReadBytes then returns an empty chunk) or the reader or a
                        // subscriber throws.
                        byte[] chunk;
                        // BinaryReader.ReadBytes keeps reading until it has 4096 bytes or the
                        // stream ends, so every chunk except the last is full size.
                        while ((chunk = ffmpegReader.ReadBytes(4096)).Length > 0)
                        {
                            OnOutputDataReceived(chunk);
                        }
                    }
                    catch (Exception e)
                    {
                        _log?.Error($"Error while sending data with ffmpeg. Commandline: {additionalArguments}", e);
                    }
                    // Set only after the pump ends; the finally block then still waits for
                    // standard error to end.
                    outputWaitHandle.Set();

                    // Returning here still runs the finally block, so Record does not return until
                    // both streams have ended.
                    return;
                }
                catch (Exception ex)
                {
                    _log?.Error($"Error while converting with ffmpeg. Commandline: {additionalArguments}", ex);
                    // ffmpeg did not start, so neither stream is read and nothing else releases
                    // the waits below.
                    outputWaitHandle.Set();
                    errorWaitHandle.Set();
                    return;
                }
                finally
                {
                    // Neither wait has a timeout, so if standard error never reaches its end,
                    // Record stays blocked.
                    outputWaitHandle.WaitOne();
                    errorWaitHandle.WaitOne();
                }
            }
        }

        /// <summary>
        /// Writes length bytes from the start of data straight to ffmpeg's standard input. length
        /// must not exceed data.Length.
        /// </summary>
        public void Write(byte[] data, int length)
        {
            if (_inputWriter == null) return;
            _inputWriter.Write(data, 0, length);
        }

        private void Ffmpeg_Exited(object sender, EventArgs e)
        {
            OnProcessExited();
        }

        /// <summary>
        /// Does nothing when Record has never run or the process has already exited. Otherwise the
        /// kill closes standard output, which ends Record's pump.
        /// </summary>
        public void Stop()
        {
            if (ffmpeg != null)
            {
                if (!ffmpeg.HasExited)
                {
                    ffmpeg.Kill();
                }
            }
        }

        private void OnInternalErrorDataReceived(object sender, DataReceivedEventArgs e)
        {
            OnErrorDataReceived(e.Data);
        }
    }
}
