/*
 * Callback signature carrying arguments for a stream that has disconnected.
 */
namespace Talteto.Streaming.Commons.Delegates
{
    public delegate void StreamIsDisconnectedDelegate(StreamIsDisconnectedEventArgs e);
}
