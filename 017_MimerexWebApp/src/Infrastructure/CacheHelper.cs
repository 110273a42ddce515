/*
 * Serves cached values so that, per key, one caller at a time runs the creator after a cache miss,
 * while hits return at once with no locking. Each method checks the cache, then waits on a per-key
 * semaphore held in the shared Locks dictionary, and checks again once inside. Only on a second
 * miss does it create the value and store it under cacheId. Both methods share Locks, so the sync
 * and async calls for the same key wait on each other.
 */
using Mimerex.API.Utils;
using System;
using System.Collections.Concurrent;
using System.Threading;
using System.Threading.Tasks;

namespace Mimerex.WebApp.Infrastructure
{
    public static class CacheHelper
    {
        /// <summary>
        /// One semaphore (count 1) per lock key, added on first use and removed when its holder
        /// leaves.
        /// </summary>
        private static readonly ConcurrentDictionary<string, SemaphoreSlim> Locks = new ConcurrentDictionary<string, SemaphoreSlim>();

        public static async Task<T> GetOrCreateWithLockAsync<T>(string cacheId, Func<CancellationToken, Task<T>> itemCreator, TimeSpan cacheExpiration, CacheUtil.SpecialCacheFlags flags = CacheUtil.SpecialCacheFlags.UseEntityLevelCache, CancellationToken cancellationToken = default)
        {
            if (CacheUtil.TryGetFromCache(cacheId, out T value))
                return value;

            string appUniqueId = APIConfig.GetCachePrefix();
            // Only the lock key gets the app prefix; cache reads and writes use cacheId alone. For
            // example, prefix "A" with id "X" locks on "AX".
            string lockKey = appUniqueId + cacheId;

            var sem = Locks.GetOrAdd(lockKey, _ => new SemaphoreSlim(1, 1));
            // If cancelled here, the call throws before the try, so it never releases a semaphore
            // it does not hold.
            await sem.WaitAsync(cancellationToken);

            try
            {
                // A caller that waited while another created the item finds it here and skips the
                // creator.
                if (CacheUtil.TryGetFromCache(cacheId, out value))
                    return value;

                // If the creator throws, nothing is cached, the finally still releases, and the
                // next caller tries again.
                T item = await itemCreator(cancellationToken);
                T result = item;

                CacheUtil.UpdateOrCreateItem(cacheId, result, cacheExpiration, flags);
                return result;
            }
            finally
            {
                sem.Release();
                // Dropping the entry keeps the dictionary from holding a semaphore for every key
                // ever used.
                Locks.TryRemove(lockKey, out _);
            }
        }

        /// <summary>
        /// Same steps as the async version, but it blocks the thread and cannot be cancelled.
        /// </summary>
        public static T GetOrCreateWithLock<T>(string cacheId, Func<T> itemCreator, TimeSpan cacheExpiration, CacheUtil.SpecialCacheFlags flags = CacheUtil.SpecialCacheFlags.UseEntityLevelCache)
        {
            if (CacheUtil.TryGetFromCache(cacheId, out T value))
                return value;

            string appUniqueId = APIConfig.GetCachePrefix();
            string lockKey = appUniqueId + cacheId;

            var sem = Locks.GetOrAdd(lockKey, _ => new SemaphoreSlim(1, 1));
            sem.Wait();

            try
            {
                if (CacheUtil.TryGetFromCache(cacheId, out value))
                    return value;

                T result = itemCreator();

                CacheUtil.UpdateOrCreateItem(cacheId, result, cacheExpiration, flags);
                return result;
            }
            finally
            {
                sem.Release();
                Locks.TryRemove(lockKey, out _);
            }
        }
    }
}
