/*
 * Callback signature handing recorded data over as a byte array plus an int length.
 */
namespace Talteto.Core.Recording
{
    public delegate void DataAvailableHandler(byte[] Buffer, int Length);
}
