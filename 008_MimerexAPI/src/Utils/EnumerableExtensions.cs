/*
 * LINQ-style helpers over sequences: taking the first element with a chosen fallback, joining
 * projected strings, running a predicate until it returns false, finding an index, and flattening
 * a tree breadth first. Reduce, Map and IndexOf return null, the source or -1 instead of throwing
 * when the source or the delegate is null.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Mimerex.API.Utils
{
    static class EnumerableExtensions
    {
        public static T FirstOrDefaultValue<T>(this IEnumerable<T> enumerable, T defaultValue)
        {
            var current = enumerable.GetEnumerator();
            if (current.MoveNext()) return current.Current;
            return defaultValue;
        }

        public static string Reduce<TSource>(this IEnumerable<TSource> source, string delimiter, Func<TSource, string> func)
        {
            if (func == null || source == null) return null;

            var strings = source.Select(func);

            // The projection is lazy, so Count and Aggregate each enumerate the source and call
            // func per element again. For example, [1,2,3] with ", " gives "1, 2, 3", and an empty
            // source gives "".
            if (strings.Count() < 1) return String.Empty;

            return strings.Aggregate((sequence, next) => sequence + delimiter + next);
        }

        public static IEnumerable<TSource> Map<TSource>(this IEnumerable<TSource> source, Func<TSource, bool> func)
        {
            if (func == null || source == null) return source;

            // Runs eagerly and stops at the first false; the unchanged source is returned.
            foreach (var item in source)
                if (func.Invoke(item) == false) break;

            return source;
        }

        public static int IndexOf<TSource>(this IEnumerable<TSource> source, Func<TSource, bool> func)
        {
            if (func == null || source == null) return -1;

            int index = 0;
            foreach (var item in source)
            {
                if (func(item) == true) return index;
                index++;
            }

            return -1;
        }

        public static IEnumerable<T> FlattenTree<T>(this IEnumerable<T> source, 
                                                    Func<T, IEnumerable<T>> childrenSelector)
        {
            // All roots are queued first, so with roots A and B, where A has child C, the order is
            // A, B, C. The queue is filled on the first MoveNext. A null child list counts as no
            // children, and a cycle would never empty the queue.
            var queue = new Queue<T>(source);

            while (queue?.Count > 0)
            {
                var current = queue.Dequeue();
                yield return current;

                var children = childrenSelector.Invoke(current) ?? new List<T>();
                foreach (var child in children)
                {
                    queue.Enqueue(child);
                }
            }
        }
    }
}
