// Stand-in for ManagedBass (.NET wrapper of the BASS audio library; a sound device and its driver,
// not served by any registry): the output device's file streams, the recording-device calls and the
// shared error state that the program uses. Like the device, the output takes streams only between
// Init and Free; a stream's length comes from the file itself (read with TagLibSharp) and its position
// advances with the clock while it plays. No sound is made.
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace ManagedBass
{
    public enum Errors
    {
        OK,
        Unknown,
        Init,
        Already,
        Driver,
        Device,
        Handle,
        FileOpen,
        FileFormat,
        SampleFormat,
        SampleRate,
        Position,
        NotPlaying,
        NotAvailable,
    }

    public enum PlaybackState
    {
        Stopped,
        Playing,
        Paused,
    }

    [Flags]
    public enum BassFlags
    {
        /// <summary>16-bit samples, the stream's own rate and channels.</summary>
        Default = 0,
    }

    public struct DeviceInfo
    {
        public string Name { get; set; }
    }

    public static class Bass
    {
        [ThreadStatic] static Errors _lastError;

        /// <summary>The error of the last call made on this thread.</summary>
        public static Errors LastError
        {
            get => _lastError;
            internal set => _lastError = value;
        }

        static readonly object _lock = new object();
        static readonly Dictionary<int, FileChannel> _streams = new Dictionary<int, FileChannel>();
        static int _nextHandle = 0x10000;
        static bool _initialized;

        // The stand-in has one recording device: the loopback capture of the output that
        // ManagedBass.Wasapi.BassWasapi serves.
        static readonly string[] _recordingDevices = { "Stereo Mix (stand-in loopback)" };
        static int _currentRecordingDevice = -1;

        /// <summary>Initialises the default output device; a second call fails with Errors.Already.</summary>
        public static bool Init()
        {
            lock (_lock)
            {
                if (_initialized) return Fail(Errors.Already, false);
                _initialized = true;
                LastError = Errors.OK;
                return true;
            }
        }

        /// <summary>
        /// Creates a stream for a file on the initialised output device (else Errors.Init). The file must exist and be an audio file TagLibSharp can
        /// read; Offset and Length (a part of the file) are not available in the stand-in.
        /// Returns the handle, or 0 with LastError set.
        /// </summary>
        public static int CreateStream(string File, long Offset = 0, long Length = 0, BassFlags Flags = BassFlags.Default)
        {
            lock (_lock)
                if (!_initialized) return Fail(Errors.Init, 0);
            if (Offset != 0 || Length != 0) return Fail(Errors.NotAvailable, 0);
            if (string.IsNullOrEmpty(File) || !System.IO.File.Exists(File)) return Fail(Errors.FileOpen, 0);

            TimeSpan duration;
            int sampleRate, channels;
            try
            {
                using (var tagFile = TagLib.File.Create(File))
                {
                    duration = tagFile.Properties.Duration;
                    sampleRate = tagFile.Properties.AudioSampleRate;
                    channels = tagFile.Properties.AudioChannels;
                }
            }
            catch (Exception)
            {
                return Fail(Errors.FileFormat, 0);
            }
            if (sampleRate <= 0 || channels <= 0) return Fail(Errors.FileFormat, 0);

            var channel = new FileChannel(sampleRate, channels, duration);
            lock (_lock)
            {
                int handle = _nextHandle++;
                _streams.Add(handle, channel);
                LastError = Errors.OK;
                return handle;
            }
        }

        public static bool StreamFree(int Handle)
        {
            lock (_lock)
            {
                if (!_streams.Remove(Handle)) return Fail(Errors.Handle, false);
                LastError = Errors.OK;
                return true;
            }
        }

        /// <summary>Frees every stream of the output device and the device itself, until the next Init.</summary>
        public static bool Free()
        {
            lock (_lock)
            {
                _streams.Clear();
                _initialized = false;
                LastError = Errors.OK;
                return true;
            }
        }

        /// <summary>
        /// Starts or resumes a stream. With Restart, or when the stream has played to its end, it
        /// starts from the beginning.
        /// </summary>
        public static bool ChannelPlay(int Handle, bool Restart = false)
        {
            lock (_lock)
            {
                if (!_streams.TryGetValue(Handle, out var channel)) return Fail(Errors.Handle, false);
                channel.Play(Restart);
                LastError = Errors.OK;
                return true;
            }
        }

        public static bool ChannelPause(int Handle)
        {
            lock (_lock)
            {
                if (!_streams.TryGetValue(Handle, out var channel)) return Fail(Errors.Handle, false);
                if (channel.State != PlaybackState.Playing) return Fail(Errors.NotPlaying, false);
                channel.Pause();
                LastError = Errors.OK;
                return true;
            }
        }

        /// <summary>Stops a stream; its position stays where it was.</summary>
        public static bool ChannelStop(int Handle)
        {
            lock (_lock)
            {
                if (!_streams.TryGetValue(Handle, out var channel)) return Fail(Errors.Handle, false);
                channel.Stop();
                LastError = Errors.OK;
                return true;
            }
        }

        public static PlaybackState ChannelIsActive(int Handle)
        {
            lock (_lock)
            {
                if (!_streams.TryGetValue(Handle, out var channel)) return Fail(Errors.Handle, PlaybackState.Stopped);
                LastError = Errors.OK;
                return channel.State;
            }
        }

        /// <summary>Position in bytes, or -1 with LastError set.</summary>
        public static long ChannelGetPosition(int Handle)
        {
            lock (_lock)
            {
                if (!_streams.TryGetValue(Handle, out var channel)) return Fail(Errors.Handle, -1L);
                LastError = Errors.OK;
                return channel.Position;
            }
        }

        public static bool ChannelSetPosition(int Handle, long Position)
        {
            lock (_lock)
            {
                if (!_streams.TryGetValue(Handle, out var channel)) return Fail(Errors.Handle, false);
                if (Position < 0 || Position > channel.Length) return Fail(Errors.Position, false);
                channel.Seek(Position);
                LastError = Errors.OK;
                return true;
            }
        }

        /// <summary>Length in bytes, or -1 with LastError set.</summary>
        public static long ChannelGetLength(int Handle)
        {
            lock (_lock)
            {
                if (!_streams.TryGetValue(Handle, out var channel)) return Fail(Errors.Handle, -1L);
                LastError = Errors.OK;
                return channel.Length;
            }
        }

        /// <summary>Bytes to seconds for this stream's format; negative with LastError set on error.</summary>
        public static double ChannelBytes2Seconds(int Handle, long Position)
        {
            lock (_lock)
            {
                if (!_streams.TryGetValue(Handle, out var channel)) return Fail(Errors.Handle, -1.0);
                if (Position < 0) return Fail(Errors.Position, -1.0);
                LastError = Errors.OK;
                return (double)Position / channel.BytesPerSecond;
            }
        }

        /// <summary>Seconds to bytes for this stream's format, rounded down to whole sample frames.</summary>
        public static long ChannelSeconds2Bytes(int Handle, double Position)
        {
            lock (_lock)
            {
                if (!_streams.TryGetValue(Handle, out var channel)) return Fail(Errors.Handle, -1L);
                LastError = Errors.OK;
                return channel.AlignToFrame((long)(Position * channel.BytesPerSecond));
            }
        }

        public static bool RecordGetDeviceInfo(int Device, out DeviceInfo Info)
        {
            if (Device < 0 || Device >= _recordingDevices.Length)
            {
                Info = default(DeviceInfo);
                return Fail(Errors.Device, false);
            }
            Info = new DeviceInfo { Name = _recordingDevices[Device] };
            LastError = Errors.OK;
            return true;
        }

        /// <summary>The recording device that RecordFree acts on.</summary>
        public static int CurrentRecordingDevice
        {
            get => _currentRecordingDevice;
            set
            {
                if (value < 0 || value >= _recordingDevices.Length) { LastError = Errors.Device; return; }
                _currentRecordingDevice = value;
                LastError = Errors.OK;
            }
        }

        /// <summary>
        /// Frees the current recording device. Recording through BASS is never initialised in the
        /// stand-in (the program captures through BassWasapi), so this always ends in Errors.Init.
        /// </summary>
        public static bool RecordFree()
        {
            return Fail(Errors.Init, false);
        }

        static T Fail<T>(Errors error, T result)
        {
            LastError = error;
            return result;
        }

        /// <summary>
        /// A file stream on the stand-in output device: 16-bit samples at the file's rate and
        /// channels. While playing, the position is the one at the last start plus the time since,
        /// up to the end, where the stream stops by itself.
        /// </summary>
        sealed class FileChannel
        {
            readonly int _frameSize;
            readonly Stopwatch _clock = new Stopwatch();
            long _startPosition;
            bool _paused;

            public FileChannel(int sampleRate, int channels, TimeSpan duration)
            {
                _frameSize = channels * 2;
                BytesPerSecond = (long)sampleRate * _frameSize;
                Length = AlignToFrame((long)(duration.TotalSeconds * BytesPerSecond));
            }

            public long BytesPerSecond { get; }
            public long Length { get; }

            public long AlignToFrame(long bytes) => bytes - bytes % _frameSize;

            public long Position
            {
                get
                {
                    if (!_clock.IsRunning) return _startPosition;
                    long position = _startPosition + AlignToFrame((long)(_clock.Elapsed.TotalSeconds * BytesPerSecond));
                    return Math.Min(position, Length);
                }
            }

            public PlaybackState State
            {
                get
                {
                    if (_clock.IsRunning) return Position >= Length ? PlaybackState.Stopped : PlaybackState.Playing;
                    return _paused ? PlaybackState.Paused : PlaybackState.Stopped;
                }
            }

            public void Play(bool restart)
            {
                long position = Position;
                if (restart || position >= Length) position = 0;
                _startPosition = position;
                _paused = false;
                _clock.Restart();
            }

            public void Pause()
            {
                _startPosition = Position;
                _clock.Reset();
                _paused = true;
            }

            public void Stop()
            {
                _startPosition = Position;
                _clock.Reset();
                _paused = false;
            }

            public void Seek(long position)
            {
                _startPosition = position;
                if (_clock.IsRunning) _clock.Restart();
            }
        }
    }
}
