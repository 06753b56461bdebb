using System;
using CSCore;
using Talteto.Radio.Commons.Models;
using Talteto.Radio.Recording.Events;

namespace Talteto.Radio.Recording.Interfaces
{
    /// <summary>
    /// Recorder will be used to record a RadioStream to a file.
    /// </summary>
    public interface IRadioRecorder:IDisposable
    {
        /// <summary>
        /// Raised when a recording ends, with details in RecordingFinishedEventArgs.
        /// </summary>
        event Action<RecordingFinishedEventArgs> OnRecordingFinished;
        
        /// <summary>
        /// Reports the recording duration as it grows.
        /// </summary>
        event Action<double> OnDurationProgress;
        /// <summary>
        /// Will return the current recording station
        /// </summary>
        Station CurrentStation { get; }

        /// <summary>
        /// The duration of the current record in seconds
        /// </summary>
        double RecordingDuration { get; }

        /// <summary>
        /// Temp folder to store the temp files
        /// </summary>
        string TempFolder { get; set; }

        /// <summary>
        /// True while a recording started with Record has not yet been stopped.
        /// </summary>
        bool IsRecording { get; }
        
        /// <summary>
        /// Sets the current wave format that will be used for recording
        /// </summary>
        /// <param name="waveFormat"></param>
        void SetWaveFormat(WaveFormat waveFormat);
        
        /// <summary>
        /// Records the current stream from radio station
        /// </summary>
        /// <param name="station">Current radio station</param>
        /// <param name="currentSongPath">Path to the current song. This will be attached to the result of a recording, to mark
        /// that this recording was the same as the actual song on the recording date </param>
        void Record(Station station, string currentSongPath = null);

        /// <summary>
        /// Writes the parameter data to the stream
        /// </summary>
        /// <param name="data"></param>
        /// <param name="offset"></param>
        /// <param name="count"></param>
        void Write(byte[] data, int offset, int count);

        /// <summary>
        /// Stops the recording and triggers saving the recording to the target file.
        /// </summary>
        void Stop();
    }
}
