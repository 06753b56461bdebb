/*
 * Recorder chosen for externally controlled sources. It passes every constructor argument
 * unchanged to BaseBassRecorder and adds no behaviour of its own.
 */
using AbLog.Commons.Interfaces;
using Talteto.Core.Commons.Enums;
using Talteto.Core.Recording;
using Talteto.Streaming.Commons.Interfaces;

namespace Talteto.Core.Recording.Streaming
{
    public class StereomixBassRecorder
        : BaseBassRecorder
    {
        public StereomixBassRecorder(IAudioStreamingSource currentAudioStreamingSource, string baseFolder, string cachePath, bool recordAds = true, IAbLog log = null, RecordingMode recordingMode = RecordingMode.Single)
            : base(currentAudioStreamingSource, baseFolder, cachePath, recordAds, log, recordingMode)
        {
        }
    }
}
