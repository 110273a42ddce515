using System.Collections.Generic;
using System.Linq;

namespace Mimerex.Hd
{
    public static class IEnumerableExtensions
    {
        /// <summary>
        /// Chunks are lazy and re-enumerate source from the start, so an input that cannot be read
        /// twice gives wrong chunks, and each step costs more as Skip calls nest.
        /// </summary>
        public static IEnumerable<IEnumerable<T>> Chunk<T>(this IEnumerable<T> source, int chunksize)
        {
            if (chunksize <= 0) throw new System.ArgumentException("Chunk size must be greater than zero.", "chunksize");
            while (source.Any())
            {
                yield return source.Take(chunksize);
                source = source.Skip(chunksize);
            }
        }
    }
}
