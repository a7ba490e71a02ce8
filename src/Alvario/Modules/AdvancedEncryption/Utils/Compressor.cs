/*
 * Compresses and decompresses byte arrays in memory with raw Deflate, with no zlib or gzip header,
 * so Decompress accepts only data in the form Compress produces.
 */
using System.IO;
using System.IO.Compression;

namespace Alvario.Modules.AdvancedEncryption.Utils
{
    public static class Compressor
    {
        public static byte[] Compress(byte[] data)
        {
            var output = new MemoryStream();
            // The stream must be disposed before ToArray so its last block is flushed into output;
            // calling ToArray inside the using would return cut-off data.
            using (var dstream = new DeflateStream(output, CompressionMode.Compress))
            {
                dstream.Write(data, 0, data.Length);
            }
            return output.ToArray();
        }

        public static byte[] Decompress(byte[] data)
        {
            using (var input = new DeflateStream(new MemoryStream(data), CompressionMode.Decompress))
            {
                var buffer = new byte[4096];
                using (var output = new MemoryStream())
                {
                    int read;
                    do
                    {
                        // Reads 4096-byte chunks until Read returns 0, so the decompressed size
                        // need not be known in advance.
                        read = input.Read(buffer, 0, 4096);
                        if (read > 0)
                            output.Write(buffer, 0, read);
                    } while (read > 0);
                    return output.ToArray();
                }
            }
        }
    }
}
