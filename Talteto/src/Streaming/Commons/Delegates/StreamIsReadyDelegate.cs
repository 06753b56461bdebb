/*
 * Parameterless callback signature announcing that a stream is ready.
 */
namespace Talteto.Streaming.Commons.Delegates
{
    public delegate void StreamIsReadyDelegate();
}
