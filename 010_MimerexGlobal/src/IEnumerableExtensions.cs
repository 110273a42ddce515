using System;
using System.Collections.Generic;
using System.Linq;

namespace Mimerex.Global
{
    public static class IEnumerableExtensions
    {
        /// <summary>
        /// Each chunk is a lazy Take over a Skip chain, so the source is re-enumerated from the
        /// start for every chunk and every Any check. Materialize it first if enumeration is costly
        /// or one-shot.
        /// </summary>
        public static IEnumerable<IEnumerable<T>> ToChunks<T>(this IEnumerable<T> source, int chunksize)
        {
            if (chunksize <= 0)
                throw new ArgumentException("Chunk size must be greater than zero.", nameof(chunksize));
            while (source.Any())
            {
                // Chunks are not materialized; enumerating a chunk later re-runs all the Skips
                // before it.
                yield return source.Take(chunksize);
                source = source.Skip(chunksize);
            }
        }
    }
}
