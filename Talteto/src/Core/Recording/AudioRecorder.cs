/*
 * Wraps a BASS recording channel. Procedure copies each native block into a reusable managed array
 * and raises DataAvailable, Start and Stop play or stop the channel handle, and Dispose frees
 * recording on the stored device.
 */
using ManagedBass;
using System;
using System.Runtime.InteropServices;

namespace Talteto.Core.Recording
{
    public delegate void DataAvailableHandler(byte[] Buffer, int Length);
    public class AudioRecorder : IDisposable
    {
        int _device = -1;
        int _handle;
        byte[] _buffer;

        bool Procedure(int Handle, IntPtr Buffer, int Length, IntPtr User)
        {
            // The array only grows, so handlers must read just the first Length bytes; a 512-byte
            // block after a 1024-byte one reuses the 1024-byte array.
            if (_buffer == null || _buffer.Length < Length) _buffer = new byte[Length];
            Marshal.Copy(Buffer, _buffer, 0, Length);
            DataAvailable?.Invoke(_buffer, Length);
            // Returning true asks BASS to keep recording.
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
            Bass.CurrentRecordingDevice = _device;
            Bass.RecordFree();
        }
    }
}
