using System.Collections.Generic;
using System.Linq;

namespace Mimerex.Hd
{
    public static class IEnumerableExtensions
    {
        /// <summary>
        /// Source is read once into a list, so an input that cannot be read twice gives the right
        /// chunks; each chunk is a lazy Take over that list.
        /// </summary>
        public static IEnumerable<IEnumerable<T>> Chunk<T>(this IEnumerable<T> source, int chunksize)
        {
            if (chunksize <= 0) throw new System.ArgumentException("Chunk size must be greater than zero.", "chunksize");
            source = source.ToList();
            while (source.Any())
            {
                yield return source.Take(chunksize);
                source = source.Skip(chunksize);
            }
        }
    }
}
