/*
 * Contract for a disposable streaming plugin paired with a recorder. It is initialised with a log,
 * an ad-recording flag, a cache path and the recorder, and then connects to a playlist in
 * single-song mode by default. It starts and stops recording and disconnects. Events report
 * connection, disconnection, song start, stop and data updates, album URIs and waiting-text
 * changes. Properties give identity, order, readiness and process id.
 */
using System;
using Talteto.Core.Commons.Enums;
using Talteto.Core.Commons.Models;
using Talteto.Core.Recording.Interfaces;
using Talteto.Streaming.Commons.Delegates;
using AbLog.Commons.Interfaces;

namespace Talteto.Streaming.Commons.Interfaces
{
    public interface IAudioStreamingSource : IDisposable
    {
        #region Events
        event StreamIsConnectedDelegate OnAudioStreamSourceConnected;
        event StreamIsDisconnectedDelegate OnAudioStreamSourceDisconnected;
        event SongStartedDelegate OnSongStarted;
        event AlbumUriDelegate OnAlbumUri;
        event SongDataUpdatedDelegate OnSongDataUpdated;
        event SongStoppedDelegate OnSongStopped;
        event UpdateWaitingActionDescription OnWaitingActionDescriptionUpdated;
        #endregion

        #region Properties
        string Name { get; set; }
        string Description { get; set; }
        string WaitingActionDescription { get; set; }
        string WebserviceLink { get; set; }
        Guid Id { get; }
        bool IsControlledExternally { get; }
        uint Order { get; }
        bool UseTaltetoAudioDriver { get; }
        int ProcessId { get; }
        bool IsAudioSourceReady { get; }
        bool IsTaltetoReady { get; set; }
        #endregion

        #region API
        void Init(IAbLog log, bool recordAds, string cachePath, IRecorder recorder);
        void Connect(Playlist playlist, RecordingMode recordingMode = RecordingMode.Single);
        void Disconnect(bool keepSong = true);
        void StopRecording();
        void StartRecording();
        /// <summary>
        /// Returns a bool and can replace the caller's message through the ref parameter.
        /// </summary>
        bool AreAllPrerequisitesAvailable(ref string message);
        #endregion
    }
}
