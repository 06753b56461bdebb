/*
 * Parameterless callback signature announcing that a stream has connected.
 */
namespace Talteto.Streaming.Commons.Delegates
{
    public delegate void StreamIsConnectedDelegate();
}
