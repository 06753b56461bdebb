/*
 * Picks a BASS recorder for a streaming source. Externally controlled sources get a
 * StereomixBassRecorder and all others a UserControlledBassRecorder. Both receive the same
 * folders, ad, log and mode settings, plus the silence options.
 */
using AbLog.Commons.Interfaces;
using Talteto.Core.Commons.Enums;
using Talteto.Streaming.Commons.Interfaces;
using Talteto.Core.Recording.Streaming;

namespace Talteto.Core.Recording.Factories
{
    public class RecorderFactory
    {
        public static BaseBassRecorder GetMatchingBassRecorder(IAudioStreamingSource baseAudioStreamingSource, string baseFolder, string cachePath, bool isDriverAvailable, bool cancelWhenSilent = false, int timeoutForSilence = 5, bool recordAds = true, IAbLog log = null, RecordingMode recordingMode = RecordingMode.Single)
        {
            // A null source yields null instead of a recorder, so callers must check the result.
            if (baseAudioStreamingSource == null) return null;
            if (baseAudioStreamingSource.IsControlledExternally)
            {
                // The silence options are set through initializers after the base constructor has
                // run.
                return new StereomixBassRecorder(baseAudioStreamingSource, baseFolder, cachePath, recordAds, log, recordingMode)
                {
                    CancelWhenSilent = cancelWhenSilent,
                    TimeoutForSilence = timeoutForSilence
                };
            }
            else
            {
                return new UserControlledBassRecorder(baseAudioStreamingSource, baseFolder, cachePath, recordAds, log, recordingMode)
                {
                    CancelWhenSilent = cancelWhenSilent,
                    TimeoutForSilence = timeoutForSilence
                };
            }
        }
    }
}
