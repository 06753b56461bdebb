// Stand-in for ManagedBass (.NET wrapper of the BASS audio library; not served by any registry):
// WaveFormat and WaveFileWriter, which write a real RIFF/WAVE file of 32-bit IEEE float samples.
using System;
using System.IO;

namespace ManagedBass
{
    /// <summary>
    /// Describes a 32-bit float format and writes it as a WAVE file whose size fields are filled in
    /// on Dispose; unlike ManagedBass, whose WaveFormat has public constructors and public
    /// properties, this stub keeps its constructor private and its properties internal, so
    /// CreateIeeeFloat is the only way to build one.
    /// </summary>
    public class WaveFormat
    {
        const short IeeeFloatTag = 3;

        WaveFormat(short formatTag, int sampleRate, int channels, int bitsPerSample)
        {
            if (sampleRate <= 0) throw new ArgumentOutOfRangeException(nameof(sampleRate));
            if (channels <= 0) throw new ArgumentOutOfRangeException(nameof(channels));
            FormatTag = formatTag;
            SampleRate = sampleRate;
            Channels = channels;
            BitsPerSample = bitsPerSample;
        }

        public static WaveFormat CreateIeeeFloat(int SampleRate, int Channels) => new WaveFormat(IeeeFloatTag, SampleRate, Channels, 32);

        internal short FormatTag { get; }
        internal int SampleRate { get; }
        internal int Channels { get; }
        internal int BitsPerSample { get; }
        internal int BlockAlign => Channels * BitsPerSample / 8;
        internal int AverageBytesPerSecond => SampleRate * BlockAlign;
    }

    /// <summary>
    /// Writes the header when created, the sample bytes as they come, and the sizes into the
    /// header when disposed (disposing also closes the stream).
    /// </summary>
    public class WaveFileWriter : IDisposable
    {
        readonly Stream _stream;
        readonly BinaryWriter _writer;
        readonly WaveFormat _format;
        readonly long _start;
        long _riffSizePosition, _factPosition, _dataSizePosition;
        long _dataLength;
        bool _disposed;

        public WaveFileWriter(Stream Stream, WaveFormat Format)
        {
            _stream = Stream ?? throw new ArgumentNullException(nameof(Stream));
            _format = Format ?? throw new ArgumentNullException(nameof(Format));
            _writer = new BinaryWriter(_stream);
            _start = _stream.Position;
            WriteHeader();
        }

        void WriteHeader()
        {
            _writer.Write(new[] { 'R', 'I', 'F', 'F' });
            _riffSizePosition = _stream.Position;
            _writer.Write(0u);
            _writer.Write(new[] { 'W', 'A', 'V', 'E' });

            _writer.Write(new[] { 'f', 'm', 't', ' ' });
            _writer.Write(18);
            _writer.Write(_format.FormatTag);
            _writer.Write((short)_format.Channels);
            _writer.Write(_format.SampleRate);
            _writer.Write(_format.AverageBytesPerSecond);
            _writer.Write((short)_format.BlockAlign);
            _writer.Write((short)_format.BitsPerSample);
            _writer.Write((short)0);

            // Non-PCM data carries a fact chunk with the number of sample frames.
            _writer.Write(new[] { 'f', 'a', 'c', 't' });
            _writer.Write(4);
            _factPosition = _stream.Position;
            _writer.Write(0u);

            _writer.Write(new[] { 'd', 'a', 't', 'a' });
            _dataSizePosition = _stream.Position;
            _writer.Write(0u);
        }

        /// <summary>Writes the first Length bytes of Data.</summary>
        public void Write(byte[] Data, int Length)
        {
            if (_disposed) throw new ObjectDisposedException(nameof(WaveFileWriter));
            _writer.Write(Data, 0, Length);
            _dataLength += Length;
        }

        public void Dispose()
        {
            if (_disposed) return;
            _disposed = true;
            try
            {
                long end = _stream.Position;
                _stream.Position = _riffSizePosition;
                _writer.Write(ClampToUInt(end - _start - 8));
                _stream.Position = _factPosition;
                _writer.Write(ClampToUInt(_dataLength / _format.BlockAlign));
                _stream.Position = _dataSizePosition;
                _writer.Write(ClampToUInt(_dataLength));
                _stream.Position = end;
                _writer.Flush();
            }
            finally
            {
                _writer.Dispose();
            }
        }

        static uint ClampToUInt(long value) => value > uint.MaxValue ? uint.MaxValue : (uint)value;
    }
}
