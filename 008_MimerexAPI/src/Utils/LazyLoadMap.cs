/*
 * Caches one value per key and builds a missing value on first request with the supplied creator.
 * Lookups skip the lock, while creation, replacement and removal share a single lock.
 */
using System;
using System.Collections.Concurrent;

namespace Mimerex.API.Utils
{
    public class LazyLoadMap<TKey, TValue>
    {
        private readonly ConcurrentDictionary<TKey, TValue> Items;
        private readonly Func<TKey, TValue> ItemCreator;

        /// <summary>
        /// A single lock serves all keys, so a slow creator for one key also holds up other keys.
        /// </summary>
        private readonly object SyncLock = new object();

        public LazyLoadMap(Func<TKey, TValue> itemCreator)
        {
            Items = new ConcurrentDictionary<TKey, TValue>();
            ItemCreator = itemCreator ?? throw new ArgumentNullException(nameof(itemCreator));
        }

        public TValue GetOrCreateValue(TKey key)
        {
            if (!Items.TryGetValue(key, out TValue value))
            {
                lock (this.SyncLock)
                {
                    // The second lookup inside the lock catches a value another caller stored
                    // after the first lookup, so the creator doesn't run twice for one key.
                    if (!Items.TryGetValue(key, out value))
                    {
                        value = ItemCreator(key);
                        Items[key] = value;
                    }
                }
            }

            return value;
        }

        public void SetValue(TKey key, TValue value)
        {
            lock (this.SyncLock)
            {
                Items[key] = value;
            }
        }

        public void RemoveKey(TKey key)
        {
            // TryRemove tolerates the key vanishing between this check and the lock.
            if (Items.ContainsKey(key))
            {
                lock (this.SyncLock)
                {
                    Items.TryRemove(key, out TValue _);
                }
            }
        }
    }
}
