using System;
using System.Collections.Generic;
using System.Linq;

namespace Mimerex.Global
{
    public static class IEnumerableExtensions
    {
        /// <summary>
        /// The source is read once into a list, so a costly or one-shot source is enumerated only
        /// once. Each chunk is a lazy Take over a Skip chain on that list.
        /// </summary>
        public static IEnumerable<IEnumerable<T>> ToChunks<T>(this IEnumerable<T> source, int chunksize)
        {
            if (chunksize <= 0)
                throw new ArgumentException("Chunk size must be greater than zero.", nameof(chunksize));
            source = source.ToList();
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
