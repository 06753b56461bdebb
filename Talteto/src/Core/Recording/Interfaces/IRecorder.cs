/*
 * Contract for a recorder built on an audio streaming source. It prepares for and then connects to
 * a playlist in a given recording mode, starts and stops recording, and disconnects, keeping the
 * current song by default. Its events relay connection, readiness, song start, stop and data
 * updates, album URIs and conversion requests. Silence handling is set through a cancel flag and a
 * timeout.
 */
using Talteto.Core.Commons.Enums;
using Talteto.Core.Commons.Models;
using Talteto.Streaming.Commons.Delegates;
using Talteto.Streaming.Commons.Interfaces;

namespace Talteto.Core.Recording.Interfaces
{
    public interface IRecorder
    {
        IAudioStreamingSource AudioStreamingSource { get; }
        bool IsConnected { get; }
        bool IsReady { get; }
        bool IsRecording { get; }
        bool CancelWhenSilent { get; set; }
        int TimeoutForSilence { get; set; }
        event AlbumUriDelegate OnAlbumUri;
        event SongDataUpdatedDelegate OnSongDataUpdated;
        event StreamIsReadyDelegate OnAudioSourceIsReady;
        event StreamIsNotReadyDelegate OnAudioSourceIsNotReady;
        event StreamIsDisconnectedDelegate OnStreamIsDisconnected;
        event StreamIsConnectedDelegate OnStreamIsConnected;
        event SongStartedDelegate OnSongStarted;
        event SongStoppedDelegate OnSongStopped;
        event Delegates.ConvertSongDelegate OnConvertSong;
        void PrepareForConnection();
        void Connect(Playlist playlist, RecordingMode recordingMode);
        void Disconnect(bool keepSong = true);
        void StartRecording();
        void StopRecording();
        void Dispose();
        void RefreshLibraryFolder(string path);
    }
}
