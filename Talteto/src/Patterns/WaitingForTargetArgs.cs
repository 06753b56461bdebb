using Talteto.Core.Commons.Enums;
using Talteto.Core.Commons.Models;
using Talteto.Streaming.Commons.Interfaces;

namespace Talteto.Patterns
{
    /// <summary>
    /// Payload of MediatorToken.WaitingForTarget: the chosen source and how to record it. The
    /// connection screen sends it without a mode, which then means a single track.
    /// </summary>
    public class WaitingForTargetArgs
    {
        public IAudioStreamingSource AudioStreamingSource { get; set; }
        public RecordingMode RecordingMode { get; set; } = RecordingMode.Single;
        /// <summary>
        /// Null when recording single tracks.
        /// </summary>
        public Playlist Playlist { get; set; }
    }
}
