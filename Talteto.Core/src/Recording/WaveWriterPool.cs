/*
 * Fans captured audio out to several WAV writers keyed by song id. OnDataAvailable, run for each
 * capture event, drains the converted source in half-second chunks and writes each chunk to every
 * writer that is not disposing. Add and Remove change the set of writers under the same lock.
 * Remove also disposes the writer and waits for it to finish.
 */
using AbLog.Commons.Interfaces;
using CSCore;
using CSCore.Codecs.WAV;
using CSCore.SoundIn;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Talteto.Core.Recording
{
	public class WaveWriterPool
	{
		private Dictionary<Guid, WaveWriter> _waveWriterPool;
		private IWaveSource _convertedSource;
		private byte[] _buffer;

		public bool ReceivedData { get; private set; }

		public WaveWriterPool(IWaveSource convertedSource)
		{
			this._waveWriterPool = new Dictionary<Guid, WaveWriter>();
			this._convertedSource = convertedSource;
			// Half a second of audio: at 176400 bytes per second (44.1 kHz, 16-bit stereo) this is
			// 88200 bytes.
			this._buffer = new byte[this._convertedSource.WaveFormat.BytesPerSecond / 2];
			this.ReceivedData = false;
		}

		public void Add(Guid songId, WaveWriter waveWriter)
		{
			// The capture thread enumerates the pool under this lock, so changes take it too.
			lock (_lockingObject)
			{
				this._waveWriterPool.Add(songId, waveWriter);
			}
		}

		public void Remove(Guid songId)
		{
			if (songId == Guid.Empty) return;
			int tries = 0;

			try
			{
				WaveWriter waveWriter;
				lock (_lockingObject)
				{
					waveWriter = this._waveWriterPool[songId];
					this._waveWriterPool.Remove(songId);
				}
				waveWriter.Dispose();

				// Polls at most 20 times, 100 ms apart, so it waits up to about two seconds for
				// disposal to complete.
				while (!waveWriter.IsDisposed && tries < 20)
				{
					Task.Delay(100).Wait();
					tries++;
				}
				waveWriter = null;
			}
			catch (System.Collections.Generic.KeyNotFoundException)
			{
				return;
			}
			catch (System.ArgumentException)
			{

			}
		}

		/// <summary>
		/// Static, so every pool instance shares this one lock.
		/// </summary>
		private static readonly object _lockingObject = new object();

		public void OnDataAvailable(object sender, DataAvailableEventArgs e)
		{
			int bytesRead;

			while ((bytesRead = _convertedSource.Read(_buffer, 0, _buffer.Length)) > 0)
			{
				lock (_lockingObject)
				{
					this.ReceivedData = true;
					foreach (var item in this._waveWriterPool.Values)
					{
						if (item.IsDisposing || item.IsDisposed) continue;
						item.Write(_buffer, e.Offset, bytesRead);
					}
					Array.Clear(_buffer, 0, _buffer.Length);
				}
			}
		}
	}
}
