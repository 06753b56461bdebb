/*
 * Lists BASS recording devices by probing indices upward from zero until the info lookup fails. On
 * dispose, it frees the recording resources of the device at its own index.
 */
using ManagedBass;

using System;
using System.Collections.Generic;

namespace Talteto.Core.Recording
{
	public class RecordingDevice
		: IDisposable
	{
		private string _name;

		public int Index { get; }

		private RecordingDevice(int Index, string Name)
		{
			this.Index = Index;
			this._name = Name;
		}

		public static IEnumerable<RecordingDevice> Enumerate()
		{
			for (int i = 0; ; i++)
			{
				if (!Bass.RecordGetDeviceInfo(i, out DeviceInfo info))
				{
					yield break;
				}
				yield return new RecordingDevice(i, info.Name);
			}
		}

		public void Dispose()
		{
			// RecordFree acts on the current recording device, so this device must be selected
			// first.
			Bass.CurrentRecordingDevice = Index;
			Bass.RecordFree();
		}

		public override string ToString() => _name;
	}
}
