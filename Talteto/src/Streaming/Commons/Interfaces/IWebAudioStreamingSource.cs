using System.ComponentModel;

namespace Talteto.Streaming.Commons.Interfaces
{
    /// <summary>
    /// A source played in a browser tab; the browser extension reports its songs to the local
    /// listener. The source list binds to its Name, so it reports property changes.
    /// </summary>
    public interface IWebAudioStreamingSource : IAudioStreamingSource, INotifyPropertyChanged
    {
    }
}
