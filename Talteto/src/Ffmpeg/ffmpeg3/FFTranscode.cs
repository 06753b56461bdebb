/*
 * Runs ffmpeg.exe from the assembly's folder as a child process with stdin, stdout and stderr
 * redirected. Record blocks its caller: it starts the process, raises Connected, reads stdout in
 * chunks of up to 4096 bytes and raises OnOutputDataReceived for each until the stream ends.
 * Meanwhile stderr lines arrive on another thread through OnErrorDataReceived. Write feeds
 * ffmpeg's stdin from other threads once Record has opened it, and Stop kills the process, which
 * closes stdout and ends the read loop.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading;
using AbLog.Commons.Interfaces;
using ZetaLongPaths;

namespace Talteto.Ffmpeg.ffmpeg3
{
    public class FFTranscode
    {
        /// <summary>
        /// Events start with empty handlers, so raising them needs no null check.
        /// </summary>
        public event Action<byte[]> OnOutputDataReceived = c => { };
        public event Action<string> OnErrorDataReceived = c => { };
        public event Action OnProcessExited = () => { };
        public event Action Connected = () => { };

        private readonly string _ffmpegPath;
        private readonly IAbLog _log;

        /// <summary>
        /// Replaced on every Record call, so Stop and Write act on the most recent process.
        /// </summary>
        private Process _ffmpeg;
        private BinaryWriter _inputWriter;

        public FFTranscode(IAbLog log)
        {
            _log = log;
            // ffmpeg.exe must sit next to the executing assembly; if it is missing, Start throws
            // and Record logs the failure.
            _ffmpegPath = ZlpPathHelper.Combine(ZlpPathHelper.GetDirectoryPathNameFromFilePath(Assembly.GetExecutingAssembly().Location), "ffmpeg.exe");
        }

        /// <summary>
        /// Blocks until ffmpeg's stdout has ended and its stderr has closed.
        /// </summary>
        public void Record(string filePath, string additionalArguments, string workingDirectory = "")
        {
            // Blank arguments throw before any process is created.
            if (string.IsNullOrWhiteSpace(additionalArguments))
                throw new ArgumentNullException(nameof(additionalArguments));
            
            using (var outputWaitHandle = new AutoResetEvent(false))
            using (var errorWaitHandle = new AutoResetEvent(false))
            {
                _ffmpeg = new Process();
                _log?.Debug($"Recorder Path: {_ffmpegPath}");

                // filePath goes last and in quotes; for example, arguments "-i pipe:0" and path
                // a.mp3 give -i pipe:0 "a.mp3".
                var processStartInfo = new ProcessStartInfo(_ffmpegPath, $"{additionalArguments} \"{filePath}\"")
                {
                    RedirectStandardError = true,
                    RedirectStandardOutput = true,
                    RedirectStandardInput = true,
                    UseShellExecute = false,
                    WindowStyle = ProcessWindowStyle.Hidden,
                    CreateNoWindow = true
                };

                // Exited fires only with EnableRaisingEvents set.
                _ffmpeg.Exited += Ffmpeg_Exited;
                _ffmpeg.EnableRaisingEvents = true;

                // An empty working directory starts the process in the current directory.
                processStartInfo.WorkingDirectory = workingDirectory;
                _ffmpeg.StartInfo = processStartInfo;
                _log?.Debug($"Working Directory: {_ffmpeg.StartInfo.WorkingDirectory}");

                try
                {
                    _ffmpeg.ErrorDataReceived += (sender, e) =>
                    {
                        // A null line marks the end of stderr and releases the error wait in
                        // finally.
                        if (e.Data == null)
                        {
                            // ReSharper disable once AccessToDisposedClosure
                            errorWaitHandle.Set();
                        }
                        else
                        {
                            OnInternalErrorDataReceived(sender, e);
                            _log?.Error($"ffmpeg:{e.Data}");
                        }
                    };

                    _ffmpeg.Start();
                    _ffmpeg.BeginErrorReadLine();

                    // Stdout is read as raw bytes from the base stream, not as text lines.
                    var reader = new BinaryReader(_ffmpeg.StandardOutput.BaseStream);
                    // Write does nothing until this writer exists, which is just before Connected
                    // is raised.
                    _inputWriter = new BinaryWriter(_ffmpeg.StandardInput.BaseStream);

                    try
                    {
                        // Connected runs on this thread before reading starts, so a handler that
                        // blocks stalls the read loop.
                        Connected();

                        // Each chunk is handed on as read, and its length can be below 4096. An
                        // empty chunk means ffmpeg has closed stdout.
                        byte[] chunk;
                        while ((chunk = reader.ReadBytes(4096)).Length > 0)
                        {
                            OnOutputDataReceived(chunk);
                        }
                    }
                    catch (Exception ex)
                    {
                        // A read failure is logged, and the output wait is still released below,
                        // so finally then waits only for stderr to close.
                        _log?.Error($"Error while sending data with ffmpeg. Commandline: {additionalArguments}", ex);
                    }
                    // ReSharper disable once AccessToDisposedClosure
                    outputWaitHandle.Set();
                }
                catch (Exception ex)
                {
                    _log?.Error($"Error while recording with ffmpeg. Commandline: {additionalArguments}", ex);
                    // ffmpeg did not start, so neither stream is read and nothing else releases
                    // the waits below.
                    outputWaitHandle.Set();
                    errorWaitHandle.Set();
                }
                finally
                {
                    // ReSharper disable once AccessToDisposedClosure
                    outputWaitHandle.WaitOne();

                    // ReSharper disable once AccessToDisposedClosure
                    errorWaitHandle.WaitOne();
                }
            }
        }

        /// <summary>
        /// Sends length bytes from the start of data to ffmpeg's stdin. Data passed before Record
        /// has opened the writer is dropped.
        /// </summary>
        public void Write(byte[] data, int length)
        {
            if (_inputWriter == null) return;

            _inputWriter.Write(data, 0, length);
        }

        /// <summary>
        /// Raised on a thread-pool thread when the process exits.
        /// </summary>
        private void Ffmpeg_Exited(object sender, EventArgs e)
        {
            OnProcessExited();
        }

        public void Stop()
        {
            // Killing ffmpeg closes its stdout, so the read loop in Record ends.
            if (_ffmpeg != null && !_ffmpeg.HasExited) _ffmpeg.Kill();
        }

        /// <summary>
        /// Forwards each non-null stderr line to subscribers.
        /// </summary>
        private void OnInternalErrorDataReceived(object sender, DataReceivedEventArgs e)
        {
            OnErrorDataReceived(e.Data);
        }
    }
}
