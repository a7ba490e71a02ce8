/*
 * Direction of a compression stream: Decompress is zero and Compress is one.
 */
namespace Unity.IO.Compression
{
    public enum CompressionMode
    {
        Decompress = 0,
        Compress
    }
}
