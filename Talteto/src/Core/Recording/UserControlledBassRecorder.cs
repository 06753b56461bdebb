/*
 * Recorder for sources that are not controlled externally. When a song stops, it requests
 * conversion for songs that carry metadata and are not ads, then hands the stop to the base.
 */
using AbLog.Commons.Interfaces;
using Talteto.Core.Commons.Enums;
using Talteto.Core.Commons.Models;
using Talteto.Streaming.Commons.Interfaces;

namespace Talteto.Core.Recording
{
    public class UserControlledBassRecorder
        : BaseBassRecorder
    {
        public UserControlledBassRecorder(IAudioStreamingSource currentAudioStreamingSource, string baseFolder, string cachePath, bool recordAds = true, IAbLog log = null, RecordingMode recordingMode = RecordingMode.Single)
            : base(currentAudioStreamingSource, baseFolder, cachePath, recordAds, log, recordingMode)
        {
        }

        protected override void OnSongStoppedLocal(Song song)
        {
            _log?.Debug($"Stopped user-controlled Song.");

            // A null song returns here, so the base stop handling does not run.
            if (song == null) return;

            // A song needs at least one non-blank artist, album or title and must not be an
            // advertisement; for example, a lone title is enough.
            if (song != null
                && (!string.IsNullOrWhiteSpace(song.Artist) || !string.IsNullOrWhiteSpace(song.Album) || !string.IsNullOrWhiteSpace(song.Title))
                && song.SongType != SongTypes.Advertisment)
            {
                _log?.Debug($"Will convert last song. Song: {song.ToString()}");

                OnConvertSongInternal(new Delegates.ConvertSongArguments()
                {
                    Song = song
                });
            }

            // Runs for converted and skipped songs alike, after any conversion request.
            OnSongStoppedInternal(song);
        }
    }
}
