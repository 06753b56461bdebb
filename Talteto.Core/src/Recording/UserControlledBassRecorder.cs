/*
 * Forwards all constructor arguments as given to BaseBassRecorder and also stores the streaming
 * source in a private field; the defaults record ads, pass no log and pick automatic recording
 * mode.
 */
using AbLog.Commons.Interfaces;
using ManagedBass;
using Newtonsoft.Json;
using Talteto.Core.Commons.Enums;
using Talteto.Core.Commons.Interfaces;
using Talteto.Streaming.Commons.Interfaces;

namespace Talteto.Core.Recording
{
    public class UserControlledBassRecorder
		: BaseBassRecorder
	{
		private IAudioStreamingSource _currentAudioStreamingSource;
		public UserControlledBassRecorder(IAudioStreamingSource currentAudioStreamingSource, string baseFolder, string cachePath, bool recordAds = true, IAbLog log = null, RecordingMode recordingMode = RecordingMode.Auto) : base(currentAudioStreamingSource, baseFolder, cachePath, recordAds, log, recordingMode)
		{
			this._currentAudioStreamingSource = currentAudioStreamingSource;
		}
	}
}
