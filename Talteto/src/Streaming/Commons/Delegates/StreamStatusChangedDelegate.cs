/*
 * Callback signature passing the new stream status to its handler.
 */
namespace Talteto.Streaming.Commons.Delegates
{
    public delegate void StreamStatusChangedDelegate(StreamStatus streamStatus);
}
