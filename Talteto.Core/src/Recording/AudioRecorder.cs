/*
 * Records 44.1 kHz stereo audio from one BASS recording device. Recording starts paused, so Start
 * resumes it. Each captured block is copied into a reused managed array and passed to
 * DataAvailable subscribers.
 */
using System;
using ManagedBass;
using ManagedBass.Wasapi;
using System.Runtime.InteropServices;

namespace Talteto.Core.Recording
{
    public class AudioRecorder : IDisposable
    {
        int _device;
        int _handle;
        byte[] _buffer;
        public AudioRecorder(RecordingDevice Device)
        {
            _device = Device.Index;
            Bass.RecordInit(_device);
            _handle = Bass.RecordStart(44100, 2, BassFlags.RecordPause, Procedure, IntPtr.Zero);
        }

        bool Procedure(int Handle, IntPtr Buffer, int Length, IntPtr User)
        {
            // The array only grows and may be longer than this block, so handlers must read just
            // the first Length bytes.
            if(_buffer == null || _buffer.Length < Length)
                _buffer = new byte[Length];
            Marshal.Copy(Buffer, _buffer, 0, Length);
            DataAvailable?.Invoke(_buffer, Length);
            return true;
        }

        public event DataAvailableHandler DataAvailable;

        public void Start()
        {
            Bass.ChannelPlay(_handle);
        }

        public void Stop()
        {
            Bass.ChannelStop(_handle);
        }

        public void Dispose()
        {
            // RecordFree acts on the current recording device, so this recorder's device is
            // selected first.
            Bass.CurrentRecordingDevice = _device;
            Bass.RecordFree();
        }
    }
}
