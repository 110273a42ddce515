/*
 * A process-local cache layer over a System.Runtime.Caching MemoryCache, with an absolute
 * expiration for each entry. Null values are stored as a shared placeholder object, because
 * MemoryCache rejects null, and a lookup that finds the placeholder reports a hit with a default
 * item.
 */
using System.Runtime.Caching;

namespace Mimerex.API.Utils.Cache;

internal class LocalCache : Disposable, ICache
{
    private static readonly object nullPlaceholder = new object();
    private MemoryCache cache = new MemoryCache("LocalCache");
    public bool IsLocalOnly => true;

    public virtual bool TryGet<T>(string key, out T? item, CacheUtil.SpecialCacheFlags flags)
    {
        var cachedItem = cache.Get(key);
        if (cachedItem != null && cachedItem is T)
        {
            item = (T)cachedItem;
            return true;
        }
        else if (cachedItem != null && cachedItem == nullPlaceholder)
        {
            item = default;
            return true;
        }
        else
        {
            item = default;
            return false;
        }
    }

    public virtual void Set<T>(string key, T? item, TimeSpan expiration, CacheUtil.SpecialCacheFlags flags)
    {
        object value = item != null ? item : nullPlaceholder;
        cache.Set(key, value, DateTimeOffset.Now.Add(expiration));
    }

    public virtual void Remove(string key)
    {
        cache.Remove(key);
    }

    public virtual void Clear()
    {
        // Clearing disposes the whole instance and starts a new, empty one, which drops every
        // entry at once.
        cache.Dispose();
        cache = new MemoryCache("LocalCache");
    }

    protected override void DisposeCore()
    {
        cache.Dispose();
    }
}
