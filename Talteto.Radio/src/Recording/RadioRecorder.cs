/*
 * Records a station's PCM stream to a WAV file. SetWaveFormat has to be called before Record,
 * because the writer and the duration calculation both use the stored format. Record resets the
 * counters and opens a writer, either at the given path or at a random file name in TempFolder.
 * Each Write appends bytes and reports the running duration. Stop closes the writer and raises
 * OnRecordingFinished with the station, the duration and the path.
 */
using CSCore;
using CSCore.Codecs;
using CSCore.Codecs.WAV;
using Newtonsoft.Json;
using Talteto.Core.Commons.IO.Helpers;
using Talteto.Core.Commons.Models;
using Talteto.Radio.Commons.Models;
using Talteto.Radio.Indexing;
using Talteto.Radio.Recording.DataObjects;
using Talteto.Radio.Recording.Events;
using Talteto.Radio.Recording.Interfaces;
using System;
using System.Collections.Concurrent;
using System.IO;

namespace Talteto.Radio.Recording
{
    public class RadioRecorder : IRadioRecorder
    {
        private WaveWriter _waveWriter;
        private WaveFormat _waveFormat;
        private String _currentSongPath;
        /// <summary>
        /// Milliseconds since Record, derived from the byte count rather than from wall-clock time.
        /// </summary>
        private double _recordingDuration;
        private long _bytesWritten;
        private String _tempFolder;
        private bool _isRecording;
        
        private Ffmpeg.ffmpeg3.FFTranscode _transcoder;
        private Station _currentStation;
        public String TempFolder { get => _tempFolder; set => _tempFolder = value; }
        public Station CurrentStation { get => _currentStation; private set => _currentStation = value; }
        public double RecordingDuration => _recordingDuration;
        public bool IsRecording => _isRecording;

        public event Action<RecordingFinishedEventArgs> OnRecordingFinished = (e) => { };
        public event Action<double> OnDurationProgress = (e) => { };
        
        public RadioRecorder()
        {
            _isRecording = false;
            _transcoder = new Ffmpeg.ffmpeg3.FFTranscode(null);
        }
        public void SetWaveFormat(WaveFormat waveFormat)
        {
            _waveFormat = waveFormat;
        }

        public void Record(Station station, String currentSongPath = null)
        {
            _currentStation = station;
            _currentSongPath = currentSongPath;
            _recordingDuration = 0;
            _bytesWritten = 0;
            _isRecording = true;

            if (String.IsNullOrWhiteSpace(_currentSongPath))
            {
                // TempFolder must be set when no path is passed; Path.Combine throws on a null
                // folder.
                _currentSongPath = Path.Combine(TempFolder, PathHelper.GetTaltetoRandomFileName());
            }

            _waveWriter = new WaveWriter(_currentSongPath, _waveFormat);
        }

        public void Stop()
        {
            if (_waveWriter != null && !_waveWriter.IsDisposed && !_waveWriter.IsDisposing)
            {
                _waveWriter?.Dispose();
            }

            _isRecording = false;

            OnRecordingFinished(new RecordingFinishedEventArgs(_currentStation, TimeSpan.FromMilliseconds(_recordingDuration), _currentSongPath));
        }

        public void Write(byte[] data, int offset, int count)
        {
            // Chunks that arrive before any Record are dropped.
            if (_waveWriter == null) return;

            if (!_waveWriter.IsDisposed && !_waveWriter.IsDisposing)
            {
                // The counter is cumulative; for 44.1 kHz 16-bit stereo, 176400 bytes give 1000
                // ms.
                _bytesWritten += count;
                _recordingDuration = CalculateDuration(_bytesWritten, _waveFormat);
                OnDurationProgress(_recordingDuration);

                _waveWriter?.Write(data, offset, count);
            }
        }

        private double CalculateDuration(long totalBytesWritten, WaveFormat waveFormat)
        {
            return waveFormat.BytesToMilliseconds(totalBytesWritten);
        }

        public void Dispose()
        {
            // The transcoder is stopped only while the writer is still open.
            if (_waveWriter != null && !_waveWriter.IsDisposed && !_waveWriter.IsDisposing)
            {
                _waveWriter?.Dispose();
                _transcoder.Stop();
            }
        }
    }
}
