/*
 * Compresses a string to GZip bytes via UTF-8, and wraps a stream for lazy GZip decompression.
 */
using System.IO;
using System.IO.Compression;
using System.Text;

namespace Mimerex.API.Utils
{
    class GZipUtil
    {
        public static byte[] Compress(string stringData)
        {
            var dataBytes = Encoding.UTF8.GetBytes(stringData);

            using (var compressStream = new MemoryStream())
            {
                using (var compressor = new GZipStream(compressStream, CompressionLevel.SmallestSize))
                {
                    compressor.Write(dataBytes, 0, dataBytes.Length);
                }
                // Read only after the compressor is disposed, because disposing writes the
                // remaining compressed data and the GZip footer.
                return compressStream.ToArray();
            }
        }

        public static Stream Decompress(Stream gzipStream)
        {
            // Rewinds seekable input so decompression starts at the header. The returned stream
            // wraps the input and closes it when disposed.
            if (gzipStream.CanSeek)
                gzipStream.Position = 0;
            return new GZipStream(gzipStream, CompressionMode.Decompress);
        }
    }
}
