/*
 * Deflate block kinds; the values equal the block header's two-bit type codes.
 */
namespace Unity.IO.Compression
{
    internal enum BlockType
    {
        Uncompressed = 0,
        Static = 1,
        Dynamic = 2
    }
}
