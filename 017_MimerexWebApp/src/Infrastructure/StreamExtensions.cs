using System.IO;

namespace Mimerex.WebApp.Infrastructure
{
    /// <summary>
    /// Buffered reading for streams whose data may arrive in smaller pieces than requested.
    /// </summary>
    public static class StreamExtensions
    {
        private static long BufferLen = (long)(100 * 1024); // 100kb

        /// <summary>
        /// Reads from a stream of unknown length
        /// using the specified buffered amount each iteration until all stream is consumed.
        /// </summary>
        /// <param name="stream">The stream we are reading all the bytes from.</param>
        /// <param name="buffer">Our holding array to buffer the stream read chunk to.</param>
        /// <param name="count">amount of bytes to read from the stream</param>
        public static void ReadAllBuffered(this Stream stream, byte[] buffer, long count = -1)
        {
            if (stream == null || buffer == null)
                return;

            int read = 0;
            int bytesRead = 0;

            // Without a count the whole stream length is read, which needs a seekable stream.
            if (count == -1)
            {
                count = stream.Length;
            }

            do
            {
                // Each read asks for at most 100 KB, e.g. 250 KB arrives as 100, 100, then 50.
                bytesRead = stream.Read(buffer, read, (int)System.Math.Min(count - read, BufferLen));
                read += bytesRead;

            } while (bytesRead > 0 && read < count);
        }
    }
}
