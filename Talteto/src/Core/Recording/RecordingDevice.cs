/*
 * Lists BASS recording devices by asking for device info at index 0, 1, 2 and so on until a call
 * fails, pairing each index with its name. Dispose frees recording on that device after making it
 * current.
 */
using ManagedBass;
using System;
using System.Collections.Generic;

namespace Talteto.Core.Recording
{
    public class RecordingDevice : IDisposable
    {
        public int Index { get; }
        string _name;

        RecordingDevice(int Index, string Name)
        {
            this.Index = Index;
            _name = Name;
        }

        public static IEnumerable<RecordingDevice> Enumerate()
        {
            for (int i = 0; ; i++)
            {
                // The enumeration is lazy, so BASS is queried only as the caller iterates.
                if (Bass.RecordGetDeviceInfo(i, out DeviceInfo info) == false) break;
                yield return new RecordingDevice(i, info.Name);
            }
        }

        public void Dispose()
        {
            Bass.CurrentRecordingDevice = Index;
            Bass.RecordFree();
        }

        public override string ToString() => _name;
    }
}
