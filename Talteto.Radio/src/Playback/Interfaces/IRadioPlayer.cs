using System;
using CSCore;
using Talteto.Core.Commons.Models;
using Talteto.Radio.Commons.Delegates;
using Talteto.Radio.Commons.Models;
using Talteto.Radio.Playback.Enums;

namespace Talteto.Radio.Playback.Interfaces
{
    /// <summary>
    /// This will manage the connection to the web radio station
    /// and connect to the stream and play it.
    /// </summary>
    public interface IRadioPlayer: IDisposable
    {
        /// <summary>
        /// Fires when a new song information is available. Calling thread is not UI thread
        /// </summary>

        event Action<Song> OnNewSong;

        /// <summary>
        /// Fires when we did connect to the stream. Calling thread is not UI thread
        /// </summary>
        event Action<Station> Connected;

        /// <summary>
        /// Fires when we connect is connecting to the stream. Calling thread is not UI thread
        /// </summary>
        event Action<Station> Connecting;

        /// <summary>
        /// Fires when we disconnected from the stream or never could connect. 
        /// </summary>
        event Action<Station> Disconnected;

        /// <summary>
        /// In debug mode, this information will be passed
        /// </summary>
        event Action<string> OnLogInformation;

        /// <summary>
        /// Raised when data is available, can be used to attach analysis
        /// </summary>
        event DataAvailableDelegate OnDataAvailable;


        /// <summary>
        /// Raised with the faults gathered while probing the stream.
        /// </summary>
        event Action<AggregateException> OnProbingFaulted;

        /// <summary>
        /// Raised with the faults gathered during playback.
        /// </summary>
        event Action<AggregateException> OnPlayFaulted;

        /// <summary>
        /// Fires when the underlying stream state is changed. That means
        /// if the stream is playing or stopped.
        /// </summary>
        event Action<StreamState> StreamStateChanged;
        
        /// <summary>
        /// Playback volume
        /// </summary>
        int Volume { get; set; }

        /// <summary>
        /// Current song, if available
        /// </summary>
        Song CurrentSong { get; set; }

        /// <summary>
        /// Underyling wave format of the stream
        /// </summary>
        WaveFormat WaveFormat { get; }

        /// <summary>
        /// Prepare staion for playback. Load will prepare/download some information for the selected station. If this is not called
        /// then the play method will call it for you. This can be used to preload a station and download the current song title.
        /// </summary>
        /// <param name="station"></param>
        void Load(Station station);

        /// <summary>
        /// Play the radio station stream
        /// </summary>
        void Play();

        /// <summary>
        /// Stop the radio station stream
        /// </summary>
        void Stop();
    }
}
