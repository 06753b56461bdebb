namespace Talteto.Streaming.Commons.Interfaces
{
    using System;
    using AbLog.Interfaces;
    using Talteto.Streaming.Commons.Delegates;

    /// <summary>
    /// Defines the <see cref="IBaseAudioStreamingSource" />.
    /// </summary>
    public interface IBaseAudioStreamingSource : IDisposable
    {
        /// <summary>
        /// Defines the OnAudioStreamSourceConnected.
        /// </summary>
        event StreamIsConnectedDelegate OnAudioStreamSourceConnected;

        /// <summary>
        /// Defines the OnAudioStreamSourceDisconnected.
        /// </summary>
        event StreamIsDisconnectedDelegate OnAudioStreamSourceDisconnected;

        /// <summary>
        /// Defines the OnSongStarted.
        /// </summary>
        event SongStartedDelegate OnSongStarted;

        /// <summary>
        /// Defines the OnAlbumUri.
        /// </summary>
        event AlbumUriDelegate OnAlbumUri;

        /// <summary>
        /// Defines the OnSongStopped.
        /// </summary>
        event SongStoppedDelegate OnSongStopped;

        /// <summary>
        /// Defines the OnWaitingActionDescriptionUpdated.
        /// </summary>
        event UpdateWaitingActionDescription OnWaitingActionDescriptionUpdated;

        /// <summary>
        /// Gets or sets the Name.
        /// </summary>
        string Name { get; set; }

        /// <summary>
        /// Gets or sets the Description.
        /// </summary>
        string Description { get; set; }

        /// <summary>
        /// Gets or sets the WaitingActionDescription.
        /// </summary>
        string WaitingActionDescription { get; set; }

        /// <summary>
        /// Gets the Id.
        /// </summary>
        Guid Id { get; }

        /// <summary>
        /// Gets a value indicating whether IsControlledExternally.
        /// </summary>
        bool IsControlledExternally { get; }

        /// <summary>
        /// Gets the Order.
        /// </summary>
        uint Order { get; }

        /// <summary>
        /// Gets a value indicating whether UseTaltetoAudioDriver.
        /// </summary>
        bool UseTaltetoAudioDriver { get; }

        /// <summary>
        /// Gets the ProcessId.
        /// </summary>
        int ProcessId { get; }

        /// <summary>
        /// Gets a value indicating whether IsAudioSourceReady.
        /// </summary>
        bool IsAudioSourceReady { get; }

        /// <summary>
        /// Defines what to do when stream has open talteto audio session and ready to record.
        /// </summary>
        bool IsTaltetoReady { get; set; }

        /// <summary>
        /// Main function that should be implemented and execute what is necessary to run the streaming source.
        /// </summary>
        void Init(IAbLog log, bool recordAds, String cachePath);

        /// <summary>
        /// I'ts called by the handler just after all the prerequisites were checked, and everything should be ready to start the salve.
        /// </summary>
        void Connect();

        /// <summary>
        /// Prepare the component to unload.
        /// </summary>
        void Disconnect();

        /// <summary>
        /// Tells the source that it should stop recording.
        /// </summary>
        void StopRecording();

        /// <summary>
        /// Tells the source to start recording.
        /// </summary>
        void StartRecording();

        /// <summary>
        /// Returns true if everything that's needed to execute the script has been acquired.
        /// </summary>
        /// <param name="message">
        /// Is the list of all the reasons.
        /// </param>
        /// <returns>
        /// The <see cref="bool"/>.
        /// </returns>
        bool AreAllPrerequisitesAvailable(ref String message);
    }
}
