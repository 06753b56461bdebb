/*
 * Callback signature that receives a byte buffer together with a length value.
 */
namespace Talteto.Core.Recording
{
    public delegate void DataAvailableHandler(byte[] Buffer, int Length);
}
