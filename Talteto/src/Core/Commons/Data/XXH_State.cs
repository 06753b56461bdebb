/*
 * Streaming hash state: total length, seed, four 32-bit values, and a byte buffer with its fill
 * count.
 */
namespace Talteto.Core.Commons.Data
{
    public struct XXH_State
    {
        public ulong total_len;
        public uint seed;
        public uint v1;
        public uint v2;
        public uint v3;
        public uint v4;
        public int memsize;

        public byte[] memory;
    }
}
