/*
 * Callback signature carrying arguments for a stream that cannot connect.
 */
namespace Talteto.Streaming.Commons.Delegates
{
    public delegate void StreamCannotConnectDelegate(StreamCannotConnectEventArgs e);
}
