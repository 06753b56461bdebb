/*
 * Delegate for passing a slice of a byte array to a handler.
 */
namespace Talteto.Radio.Commons.Delegates
{
    public delegate void DataAvailableDelegate(byte[] data, int offset, int count);
}
