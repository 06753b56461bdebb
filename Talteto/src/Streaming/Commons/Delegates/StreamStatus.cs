/*
 * Stream lifecycle states, from waiting for a target through running to disconnected or error.
 */
namespace Talteto.Streaming.Commons.Delegates
{
    public enum StreamStatus
    {
        WaitingForTarget,
        Connecting,
        Connected,
        Running,
        Disconnected,
        Error
    }
}
