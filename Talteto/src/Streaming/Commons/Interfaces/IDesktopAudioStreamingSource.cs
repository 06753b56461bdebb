using System.ComponentModel;

namespace Talteto.Streaming.Commons.Interfaces
{
    /// <summary>
    /// A source recorded from the sound card's output, started and stopped by the user. Its Name
    /// (the device name) arrives after construction, so it reports property changes.
    /// </summary>
    public interface IDesktopAudioStreamingSource : IAudioStreamingSource, INotifyPropertyChanged
    {
    }
}
