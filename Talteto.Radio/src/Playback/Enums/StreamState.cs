/*
 * Marks whether a stream is running or stopped.
 */
namespace Talteto.Radio.Playback.Enums
{
    public enum StreamState
    {
        Running = 0,
        Stopped = 1
    }
}
