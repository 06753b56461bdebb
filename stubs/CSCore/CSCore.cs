// Stand-in for CSCore (.NET audio library over Windows Core Audio, WASAPI and Media Foundation; a
// sound device and its driver, not served by any registry): what the program uses of it. There is
// one active render device; CodecFactory opens a file, and MediaFoundationDecoder a stream, as a
// source whose length comes from the audio itself (read with TagLibSharp); WasapiOut "plays" a
// source by advancing its position with the clock and stops at its end. No sound is made.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using CSCore.CoreAudioAPI;
using CSCore.MediaFoundation;

namespace CSCore
{
    /// <summary>A source of audio with a length and a position that can be set.</summary>
    public interface IWaveSource : IDisposable
    {
        TimeSpan GetLength();
        TimeSpan GetPosition();
        void SetPosition(TimeSpan position);
    }
}

namespace CSCore.Codecs
{
    public class CodecFactory
    {
        CodecFactory() { }

        public static CodecFactory Instance { get; } = new CodecFactory();

        /// <summary>
        /// Opens an audio file. A file that cannot be decoded ends in a MediaFoundationException
        /// (Media Foundation is the decoder of last resort).
        /// </summary>
        public IWaveSource GetCodec(string filename)
        {
            if (filename == null) throw new ArgumentNullException(nameof(filename));
            if (!System.IO.File.Exists(filename)) throw new System.IO.FileNotFoundException("File not found.", filename);

            TimeSpan duration;
            try
            {
                using (var tagFile = TagLib.File.Create(filename))
                {
                    if (tagFile.Properties == null || tagFile.Properties.AudioChannels <= 0)
                        throw new MediaFoundationException($"No audio stream in {filename}.");
                    duration = tagFile.Properties.Duration;
                }
            }
            catch (MediaFoundationException)
            {
                throw;
            }
            catch (Exception ex)
            {
                throw new MediaFoundationException($"Could not decode {filename}.", ex);
            }
            // The source returned keeps only a length, taken from the tags' duration, and a
            // position; unlike CSCore's decoders it yields no audio data and no wave format.
            return new FileWaveSource(duration);
        }

        internal sealed class FileWaveSource : IWaveSource
        {
            readonly TimeSpan _length;
            TimeSpan _position;
            bool _disposed;

            public FileWaveSource(TimeSpan length) { _length = length; }

            public TimeSpan GetLength()
            {
                CheckDisposed();
                return _length;
            }

            public TimeSpan GetPosition()
            {
                CheckDisposed();
                lock (this) return _position;
            }

            public void SetPosition(TimeSpan position)
            {
                CheckDisposed();
                if (position < TimeSpan.Zero || position > _length) throw new ArgumentOutOfRangeException(nameof(position));
                lock (this) _position = position;
            }

            void CheckDisposed()
            {
                if (_disposed) throw new ObjectDisposedException(nameof(IWaveSource));
            }

            public void Dispose() { _disposed = true; }
        }
    }
}

namespace CSCore.MediaFoundation
{
    public class MediaFoundationException : Exception
    {
        public MediaFoundationException(string message, Exception innerException = null) : base(message, innerException) { }
    }

    /// <summary>
    /// Opens audio held in a stream. Its length is read with TagLibSharp, which is told each of the
    /// formats in turn, as the stream has no name to tell it by.
    /// </summary>
    public class MediaFoundationDecoder : IWaveSource
    {
        readonly IWaveSource _source;

        public MediaFoundationDecoder(System.IO.Stream stream)
        {
            if (stream == null) throw new ArgumentNullException(nameof(stream));
            // Only these five container formats are tried, each through TagLibSharp's properties;
            // CSCore's Media Foundation decoder instead hands the stream to Windows, which decodes
            // with whatever codecs are installed.
            foreach (var mimeType in new[] { "taglib/wav", "taglib/mp3", "taglib/flac", "taglib/m4a", "taglib/ogg" })
            {
                try
                {
                    stream.Position = 0;
                    using (var file = TagLib.File.Create(new StreamAbstraction(stream), mimeType, TagLib.ReadStyle.Average))
                    {
                        if (file.Properties == null || file.Properties.AudioChannels <= 0) continue;
                        _source = new Codecs.CodecFactory.FileWaveSource(file.Properties.Duration);
                        return;
                    }
                }
                catch (TagLib.CorruptFileException) { }
                catch (TagLib.UnsupportedFormatException) { }
            }
            throw new MediaFoundationException("No audio stream in the given stream.");
        }

        public TimeSpan GetLength() => _source.GetLength();
        public TimeSpan GetPosition() => _source.GetPosition();
        public void SetPosition(TimeSpan position) => _source.SetPosition(position);
        public void Dispose() => _source.Dispose();

        /// <summary>The caller's stream, left open when TagLibSharp closes the file.</summary>
        sealed class StreamAbstraction : TagLib.File.IFileAbstraction
        {
            readonly System.IO.Stream _stream;

            public StreamAbstraction(System.IO.Stream stream) { _stream = stream; }

            public string Name => "stream";
            public System.IO.Stream ReadStream => _stream;
            public System.IO.Stream WriteStream => _stream;
            public void CloseStream(System.IO.Stream stream) { }
        }
    }
}

namespace CSCore.CoreAudioAPI
{
    public enum DataFlow
    {
        Render,
    }

    public enum DeviceState
    {
        Active,
    }

    public enum Role
    {
        Multimedia,
    }

    public class MMDevice
    {
        internal MMDevice(string friendlyName) { FriendlyName = friendlyName; }

        public string FriendlyName { get; }
    }

    public class MMDeviceEnumerator
    {
        // The one render device of the stand-in, active and the default for every role.
        static readonly MMDevice _renderDevice = new MMDevice("Speakers (stand-in render device)");

        /// <summary>
        /// The data flow and state mask are ignored: this stub always returns its one render
        /// device, where CSCore lists the system's endpoints that match both.
        /// </summary>
        public IEnumerable<MMDevice> EnumAudioEndpoints(DataFlow dataFlow, DeviceState stateMask)
        {
            return new[] { _renderDevice };
        }

        /// <summary>
        /// Both arguments are ignored and the same device always comes back, where CSCore asks
        /// Windows for the default endpoint of that flow and role.
        /// </summary>
        public MMDevice GetDefaultAudioEndpoint(DataFlow dataFlow, Role role) => _renderDevice;

        public static MMDevice DefaultAudioEndpoint(DataFlow dataFlow, Role role) => new MMDeviceEnumerator().GetDefaultAudioEndpoint(dataFlow, role);
    }
}

namespace CSCore.SoundOut
{
    public enum PlaybackState
    {
        Stopped,
        Playing,
        Paused,
    }

    public class PlaybackStoppedEventArgs : EventArgs
    {
        public PlaybackStoppedEventArgs(Exception exception = null) { Exception = exception; }

        public Exception Exception { get; }
        public bool HasError => Exception != null;
    }

    /// <summary>
    /// Plays an IWaveSource on a render device (the default one unless Device is set): a thread
    /// moves the source's position on with the clock while playing. Stopped is raised by Stop and
    /// when the source has played to its end.
    /// </summary>
    public class WasapiOut : IDisposable
    {
        readonly object _lock = new object();
        IWaveSource _source;
        float _volume = 1.0f;
        volatile PlaybackState _state = PlaybackState.Stopped;
        Thread _thread;
        AutoResetEvent _wake;
        bool _disposed;

        public event EventHandler<PlaybackStoppedEventArgs> Stopped;

        public MMDevice Device { get; set; } = MMDeviceEnumerator.DefaultAudioEndpoint(DataFlow.Render, Role.Multimedia);

        public PlaybackState PlaybackState => _state;

        public float Volume
        {
            get => _volume;
            set
            {
                if (value < 0f || value > 1f) throw new ArgumentOutOfRangeException(nameof(value));
                // The value is only stored: nothing is rendered, so unlike CSCore a change here
                // affects nothing that is heard.
                _volume = value;
            }
        }

        public void Initialize(IWaveSource source)
        {
            CheckDisposed();
            lock (_lock)
            {
                if (_state != PlaybackState.Stopped) throw new InvalidOperationException("Stop playback before initializing.");
                _source = source ?? throw new ArgumentNullException(nameof(source));
            }
        }

        public void Play()
        {
            CheckDisposed();
            lock (_lock)
            {
                if (_source == null) throw new InvalidOperationException("Call Initialize() before Play().");
                if (_state == PlaybackState.Playing) return;
                _state = PlaybackState.Playing;
                if (_thread == null)
                {
                    _wake = new AutoResetEvent(false);
                    _thread = new Thread(Run) { IsBackground = true, Name = "Stand-in WasapiOut" };
                    _thread.Start();
                }
                else _wake.Set();
            }
        }

        public void Pause()
        {
            CheckDisposed();
            lock (_lock)
            {
                if (_state == PlaybackState.Playing) _state = PlaybackState.Paused;
            }
        }

        public void Resume()
        {
            CheckDisposed();
            lock (_lock)
            {
                if (_state != PlaybackState.Paused) return;
                _state = PlaybackState.Playing;
                _wake.Set();
            }
        }

        public void Stop()
        {
            CheckDisposed();
            lock (_lock)
            {
                if (_state == PlaybackState.Stopped) return;
                _state = PlaybackState.Stopped;
            }
            Stopped?.Invoke(this, new PlaybackStoppedEventArgs());
        }

        void Run()
        {
            var clock = Stopwatch.StartNew();
            TimeSpan last = clock.Elapsed;
            while (true)
            {
                bool playing;
                lock (_lock)
                {
                    if (_disposed) return;
                    playing = _state == PlaybackState.Playing;
                }
                if (!playing)
                {
                    _wake.WaitOne(100);
                    last = clock.Elapsed;
                    continue;
                }

                Thread.Sleep(10);
                TimeSpan now = clock.Elapsed;
                Exception error = null;
                bool ended = false;
                lock (_lock)
                {
                    if (_disposed) return;
                    if (_state != PlaybackState.Playing) continue;
                    try
                    {
                        // Playback is imitated by moving the position on by the real time elapsed;
                        // CSCore instead reads the source and writes its samples to the device.
                        TimeSpan position = _source.GetPosition() + (now - last);
                        TimeSpan length = _source.GetLength();
                        if (position >= length)
                        {
                            position = length;
                            ended = true;
                        }
                        _source.SetPosition(position);
                    }
                    catch (Exception ex)
                    {
                        error = ex;
                        ended = true;
                    }
                    last = now;
                    if (ended) _state = PlaybackState.Stopped;
                }
                if (ended) Stopped?.Invoke(this, new PlaybackStoppedEventArgs(error));
            }
        }

        void CheckDisposed()
        {
            if (_disposed) throw new ObjectDisposedException(nameof(WasapiOut));
        }

        public void Dispose()
        {
            Thread thread;
            lock (_lock)
            {
                if (_disposed) return;
                _disposed = true;
                _state = PlaybackState.Stopped;
                thread = _thread;
                _thread = null;
                _wake?.Set();
            }
            if (thread != null && thread != Thread.CurrentThread) thread.Join();
            _wake?.Dispose();
        }
    }
}
