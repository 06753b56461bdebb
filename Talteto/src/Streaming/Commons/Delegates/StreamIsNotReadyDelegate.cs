/*
 * Callback signature carrying arguments for a stream that isn't ready.
 */
namespace Talteto.Streaming.Commons.Delegates
{
    public delegate void StreamIsNotReadyDelegate(StreamIsNotReadyEventArgs e);
}
