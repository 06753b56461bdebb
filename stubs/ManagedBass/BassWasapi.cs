// Stand-in for ManagedBass.Wasapi (.NET wrapper of the BASSWASAPI add-on; a sound device and its
// driver, not served by any registry): the loopback capture of the default output (device -3).
// After Start, a thread hands the registered WasapiProcedure 32-bit float samples at real-time
// pace, read from the WAV file that the environment variable TALTETO_LOOPBACK_WAV names (what the
// output "plays"), and silence once that file has ended or when none is named. The device's mix
// format is that file's rate and channels, otherwise 44100 Hz stereo. With WasapiInitFlags.Buffer,
// GetData hands out the latest captured samples. SetNotify only takes the procedure: the stand-in's
// default output never changes.
using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;

namespace ManagedBass.Wasapi
{
    public delegate int WasapiProcedure(IntPtr Buffer, int Length, IntPtr User);

    public delegate void WasapiNotifyProcedure(WasapiNotificationType Notify, int Device, IntPtr User);

    public enum WasapiNotificationType
    {
        /// <summary>The default output device changed.</summary>
        DefaultOutput,
    }

    [Flags]
    public enum WasapiInitFlags
    {
        Shared = 0,
        /// <summary>Keep a buffer of the latest data for GetData.</summary>
        Buffer = 1,
    }

    public struct WasapiInfo
    {
        public int Frequency { get; set; }
        public int Channels { get; set; }
    }

    public static class BassWasapi
    {
        /// <summary>The environment variable naming the WAV file that the loopback device captures.</summary>
        const string LoopbackWavVariable = "TALTETO_LOOPBACK_WAV";

        const int DefaultLoopbackDevice = -3;

        static readonly object _lock = new object();
        static LoopbackCapture _capture;

        /// <summary>
        /// Initialises the default loopback device (-3). Frequency and Channels of 0 take the
        /// device's mix format; other values must match it. Fails with Errors.Already when the
        /// device is initialised already.
        /// </summary>
        public static bool Init(int Device, int Frequency, int Channels, WasapiInitFlags Flags, float Buffer, float Period, WasapiProcedure Procedure, IntPtr User)
        {
            lock (_lock)
            {
                // Only the default loopback device is accepted and other numbers fail with
                // Errors.Device, where BASSWASAPI opens any output or input device it enumerates.
                if (Device != DefaultLoopbackDevice) return Fail(Errors.Device);
                if (_capture != null) return Fail(Errors.Already);

                ILoopbackSource source;
                string wavPath = Environment.GetEnvironmentVariable(LoopbackWavVariable);
                if (string.IsNullOrEmpty(wavPath))
                {
                    source = new SilenceSource(44100, 2);
                }
                else
                {
                    try
                    {
                        source = new WavFileSource(wavPath);
                    }
                    catch (InvalidDataException)
                    {
                        return Fail(Errors.FileFormat);
                    }
                    catch (Exception)
                    {
                        return Fail(Errors.Driver);
                    }
                }

                if ((Frequency != 0 && Frequency != source.SampleRate) || (Channels != 0 && Channels != source.Channels))
                {
                    source.Dispose();
                    return Fail(Errors.SampleFormat);
                }

                // The Buffer argument is not used here, where BASSWASAPI sizes the device buffer
                // from it.
                _capture = new LoopbackCapture(source, Period > 0 ? Period : 0.01f, Procedure, User);
                _capture.Buffered = (Flags & WasapiInitFlags.Buffer) != 0;
                Bass.LastError = Errors.OK;
                return true;
            }
        }

        /// <summary>Sets the procedure told of device changes (never called by the stand-in).</summary>
        public static bool SetNotify(WasapiNotifyProcedure Procedure, IntPtr User = default(IntPtr))
        {
            Bass.LastError = Errors.OK;
            return true;
        }

        /// <summary>
        /// Copies the latest captured samples (32-bit float, oldest first) into Buffer: Length bytes,
        /// at most what Buffer holds. Needs a device initialised with WasapiInitFlags.Buffer. Returns
        /// the bytes copied, or -1 with LastError set.
        /// </summary>
        public static int GetData(float[] Buffer, int Length)
        {
            LoopbackCapture capture;
            lock (_lock) capture = _capture;
            if (capture == null) { Fail(Errors.Init); return -1; }
            if (!capture.Buffered) { Fail(Errors.NotAvailable); return -1; }
            // Length is read only as a byte count: the data flags, such as FFT requests, that
            // BASSWASAPI accepts in Length are not handled here.
            int count = capture.CopyLatest(Buffer, Math.Min(Length / sizeof(float), Buffer.Length));
            Bass.LastError = Errors.OK;
            return count * sizeof(float);
        }

        public static bool GetInfo(out WasapiInfo Info)
        {
            lock (_lock)
            {
                if (_capture == null)
                {
                    Info = default(WasapiInfo);
                    return Fail(Errors.Init);
                }
                Info = new WasapiInfo { Frequency = _capture.Source.SampleRate, Channels = _capture.Source.Channels };
                Bass.LastError = Errors.OK;
                return true;
            }
        }

        public static bool Start()
        {
            lock (_lock)
            {
                if (_capture == null) return Fail(Errors.Init);
                _capture.Start();
                Bass.LastError = Errors.OK;
                return true;
            }
        }

        public static bool Stop(bool Reset = true)
        {
            LoopbackCapture capture;
            lock (_lock)
            {
                capture = _capture;
                if (capture == null) return Fail(Errors.Init);
            }
            // Reset is ignored and the remembered samples are kept, unlike BASSWASAPI, where Reset
            // flushes the device's buffer.
            capture.Stop();
            Bass.LastError = Errors.OK;
            return true;
        }

        /// <summary>Stops and frees the device; false with Errors.Init when none is initialised.</summary>
        public static bool Free()
        {
            LoopbackCapture capture;
            lock (_lock)
            {
                capture = _capture;
                if (capture == null) return Fail(Errors.Init);
                _capture = null;
            }
            capture.Stop();
            capture.Source.Dispose();
            Bass.LastError = Errors.OK;
            return true;
        }

        static bool Fail(Errors error)
        {
            Bass.LastError = error;
            return false;
        }

        /// <summary>
        /// The capture thread: every period it hands over as many sample frames as have played
        /// since Start (at most one second's worth at once).
        /// </summary>
        sealed class LoopbackCapture
        {
            readonly float _period;
            readonly WasapiProcedure _procedure;
            readonly IntPtr _user;
            readonly object _threadLock = new object();
            Thread _thread;
            ManualResetEvent _stopRequested;

            public LoopbackCapture(ILoopbackSource source, float period, WasapiProcedure procedure, IntPtr user)
            {
                Source = source;
                _period = period;
                _procedure = procedure;
                _user = user;
            }

            public ILoopbackSource Source { get; }

            public bool Buffered { get; set; }

            // The last second of samples, a ring that _recentEnd points into.
            readonly object _recentLock = new object();
            float[] _recent;
            int _recentEnd;

            void Remember(float[] samples, int count)
            {
                lock (_recentLock)
                {
                    if (_recent == null) _recent = new float[Source.SampleRate * Source.Channels];
                    for (int i = Math.Max(0, count - _recent.Length); i < count; i++)
                    {
                        _recent[_recentEnd] = samples[i];
                        _recentEnd = (_recentEnd + 1) % _recent.Length;
                    }
                }
            }

            public int CopyLatest(float[] buffer, int count)
            {
                lock (_recentLock)
                {
                    if (_recent == null) return 0;
                    count = Math.Min(count, _recent.Length);
                    for (int i = 0; i < count; i++)
                        buffer[i] = _recent[(_recentEnd - count + i + _recent.Length) % _recent.Length];
                    return count;
                }
            }

            public void Start()
            {
                lock (_threadLock)
                {
                    if (_thread != null) return;
                    _stopRequested = new ManualResetEvent(false);
                    _thread = new Thread(Run) { IsBackground = true, Name = "Stand-in WASAPI loopback" };
                    _thread.Start(_stopRequested);
                }
            }

            public void Stop()
            {
                Thread thread;
                ManualResetEvent stopRequested;
                lock (_threadLock)
                {
                    thread = _thread;
                    stopRequested = _stopRequested;
                    _thread = null;
                    _stopRequested = null;
                }
                if (thread == null) return;
                stopRequested.Set();
                // Stop may be called from the procedure itself, on the capture thread.
                if (thread != Thread.CurrentThread) thread.Join();
            }

            void Run(object state)
            {
                var stopRequested = (ManualResetEvent)state;
                int rate = Source.SampleRate, channels = Source.Channels;
                var periodWait = TimeSpan.FromSeconds(_period);
                float[] samples = new float[0];
                IntPtr buffer = IntPtr.Zero;
                int bufferBytes = 0;
                var clock = Stopwatch.StartNew();
                long framesDelivered = 0;
                try
                {
                    while (!stopRequested.WaitOne(periodWait))
                    {
                        long due = (long)(clock.Elapsed.TotalSeconds * rate);
                        int frames = (int)Math.Min(due - framesDelivered, rate);
                        if (frames <= 0) continue;
                        framesDelivered = Math.Max(framesDelivered + frames, due - rate);

                        int count = frames * channels;
                        if (samples.Length < count) samples = new float[count];
                        Source.Read(samples, frames);
                        if (Buffered) Remember(samples, count);

                        int bytes = count * sizeof(float);
                        if (bufferBytes < bytes)
                        {
                            if (buffer != IntPtr.Zero) Marshal.FreeHGlobal(buffer);
                            buffer = Marshal.AllocHGlobal(bytes);
                            bufferBytes = bytes;
                        }
                        Marshal.Copy(samples, 0, buffer, count);
                        _procedure?.Invoke(buffer, bytes, _user);
                    }
                }
                finally
                {
                    if (buffer != IntPtr.Zero) Marshal.FreeHGlobal(buffer);
                    stopRequested.Dispose();
                }
            }
        }

        interface ILoopbackSource : IDisposable
        {
            int SampleRate { get; }
            int Channels { get; }

            /// <summary>Fills frames × Channels samples (silence past the end).</summary>
            void Read(float[] samples, int frames);
        }

        sealed class SilenceSource : ILoopbackSource
        {
            public SilenceSource(int sampleRate, int channels)
            {
                SampleRate = sampleRate;
                Channels = channels;
            }

            public int SampleRate { get; }
            public int Channels { get; }

            public void Read(float[] samples, int frames) => Array.Clear(samples, 0, frames * Channels);

            public void Dispose() { }
        }

        /// <summary>
        /// Reads a RIFF/WAVE file: PCM of 8, 16, 24 or 32 bits, or IEEE float of 32 or 64 bits
        /// (also in the extensible format), turned into 32-bit float samples.
        /// </summary>
        sealed class WavFileSource : ILoopbackSource
        {
            const int PcmTag = 1, IeeeFloatTag = 3, ExtensibleTag = 0xFFFE;

            readonly FileStream _file;
            readonly BinaryReader _reader;
            readonly int _formatTag, _bitsPerSample, _blockAlign;
            long _dataRemaining;
            byte[] _bytes = new byte[0];

            public WavFileSource(string path)
            {
                _file = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                _reader = new BinaryReader(_file);
                try
                {
                    if (ReadId() != "RIFF") throw new InvalidDataException("Not a RIFF file.");
                    _reader.ReadUInt32();
                    if (ReadId() != "WAVE") throw new InvalidDataException("Not a WAVE file.");

                    bool haveFormat = false;
                    while (true)
                    {
                        if (_file.Length - _file.Position < 8) throw new InvalidDataException("No data chunk.");
                        string id = ReadId();
                        long size = _reader.ReadUInt32();
                        if (id == "fmt ")
                        {
                            long next = _file.Position + size + (size & 1);
                            _formatTag = _reader.ReadUInt16();
                            Channels = _reader.ReadUInt16();
                            SampleRate = _reader.ReadInt32();
                            _reader.ReadInt32();
                            _blockAlign = _reader.ReadUInt16();
                            _bitsPerSample = _reader.ReadUInt16();
                            if (_formatTag == ExtensibleTag && size >= 40)
                            {
                                _reader.ReadUInt16(); // extra size
                                _reader.ReadUInt16(); // valid bits
                                _reader.ReadUInt32(); // channel mask
                                _formatTag = _reader.ReadUInt16(); // first two bytes of the sub-format GUID
                            }
                            _file.Position = next;
                            haveFormat = true;
                        }
                        else if (id == "data")
                        {
                            if (!haveFormat) throw new InvalidDataException("Data before format.");
                            _dataRemaining = Math.Min(size, _file.Length - _file.Position);
                            break;
                        }
                        else
                        {
                            _file.Position += size + (size & 1);
                        }
                    }

                    bool supported = SampleRate > 0 && Channels > 0 && _blockAlign == Channels * _bitsPerSample / 8
                        && ((_formatTag == PcmTag && (_bitsPerSample == 8 || _bitsPerSample == 16 || _bitsPerSample == 24 || _bitsPerSample == 32))
                            || (_formatTag == IeeeFloatTag && (_bitsPerSample == 32 || _bitsPerSample == 64)));
                    if (!supported) throw new InvalidDataException("Unsupported WAVE format.");
                }
                catch (EndOfStreamException)
                {
                    Dispose();
                    throw new InvalidDataException("Truncated WAVE file.");
                }
                catch
                {
                    Dispose();
                    throw;
                }
            }

            public int SampleRate { get; }
            public int Channels { get; }

            string ReadId() => Encoding.ASCII.GetString(_reader.ReadBytes(4));

            public void Read(float[] samples, int frames)
            {
                int count = frames * Channels;
                int framesAvailable = (int)Math.Min(frames, _dataRemaining / _blockAlign);
                int byteCount = framesAvailable * _blockAlign;
                if (_bytes.Length < byteCount) _bytes = new byte[byteCount];
                int read = 0;
                while (read < byteCount)
                {
                    int n = _file.Read(_bytes, read, byteCount - read);
                    if (n <= 0) break;
                    read += n;
                }
                _dataRemaining = read < byteCount ? 0 : _dataRemaining - read;

                int bytesPerSample = _bitsPerSample / 8;
                int samplesRead = read / bytesPerSample;
                for (int i = 0; i < samplesRead; i++)
                    samples[i] = Sample(i * bytesPerSample);
                Array.Clear(samples, samplesRead, count - samplesRead);
            }

            float Sample(int offset)
            {
                if (_formatTag == IeeeFloatTag)
                    return _bitsPerSample == 32 ? BitConverter.ToSingle(_bytes, offset) : (float)BitConverter.ToDouble(_bytes, offset);
                switch (_bitsPerSample)
                {
                    case 8: return (_bytes[offset] - 128) / 128f;
                    case 16: return BitConverter.ToInt16(_bytes, offset) / 32768f;
                    case 24: return ((_bytes[offset] << 8 | _bytes[offset + 1] << 16 | _bytes[offset + 2] << 24) >> 8) / 8388608f;
                    default: return BitConverter.ToInt32(_bytes, offset) / 2147483648f;
                }
            }

            public void Dispose()
            {
                _reader.Dispose();
            }
        }
    }
}
