/*
 * Chains cache layers in the order they were added and searches them front to back. A read that
 * hits a layer copies the value into every layer before it. A miss calls the factory and writes
 * the result to all layers, last to first. Flags narrow the chain: LocalOnly keeps only local
 * layers, and when Disabled is set only AllowInDisabledCache items see any layer at all.
 */
using Mimerex.API.Setting;

namespace Mimerex.API.Utils.Cache;

internal class CacheChain
{
    private readonly LinkedList<ICache> cacheList = new();

    /// <summary>
    /// Set for the Disabled cache mode: only items flagged AllowInDisabledCache reach the layers.
    /// </summary>
    public bool Disabled { get; set; }

    public void AddCacheLayer(ICache cache)
    {
        cacheList.AddLast(cache);
    }

    public T GetOrCreateCachedItem<T>(string cacheId, Func<T> valueFactory, TimeSpan cacheExpiration, CacheUtil.SpecialCacheFlags flags = CacheUtil.SpecialCacheFlags.None)
    {
        (var foundItem, var item, var layer) = TryGetFromLayers<T>(cacheId, cacheExpiration, flags);

        if (!foundItem)
        {
            item = valueFactory();
            // Pointing at the last layer makes the backfill write the new value into every layer.
            // With an empty filtered list, Last is null, nothing is stored and the factory runs on
            // every call.
            layer = GetFilteredCacheList(flags).Last;
        }

        // For example, with layers local, Redis and storage, a hit in storage writes to Redis and
        // then to local, while a hit in local writes nothing.
        BackfillLayers(cacheId, item, layer, cacheExpiration, flags);
        return item;
    }

    public async Task<T> GetOrCreateCachedItemAsync<T>(string cacheId, Func<Task<T>> valueFactory, TimeSpan cacheExpiration, CacheUtil.SpecialCacheFlags flags = CacheUtil.SpecialCacheFlags.None)
    {
        (var foundItem, var item, var layer) = TryGetFromLayers<T>(cacheId, cacheExpiration, flags);

        if (!foundItem)
        {
            item = await valueFactory();
            layer = GetFilteredCacheList(flags).Last;
        }

        BackfillLayers(cacheId, item, layer, cacheExpiration, flags);
        return item;
    }

    public void UpdateOrCreateItem<T>(string cacheId, T item, TimeSpan cacheExpiration, CacheUtil.SpecialCacheFlags flags = CacheUtil.SpecialCacheFlags.None)
    {
        cacheId = GetPrefixedCacheId(cacheId);

        foreach (var cache in GetFilteredCacheList(flags))
        {
            if (flags.HasFlag(CacheUtil.SpecialCacheFlags.LocalOnly) && !cache.IsLocalOnly)
                continue;

            cache.Set(cacheId, item, cacheExpiration, flags);
        }
    }

    public bool TryGetFromCache<T>(string cacheId, out T? item, CacheUtil.SpecialCacheFlags flags = CacheUtil.SpecialCacheFlags.None)
    {
        cacheId = GetPrefixedCacheId(cacheId);

        foreach (var cache in GetFilteredCacheList(flags))
        {
            if (flags.HasFlag(CacheUtil.SpecialCacheFlags.LocalOnly) && !cache.IsLocalOnly)
                continue;

            if (cache.TryGet(cacheId, out item, flags))
            {
                return true;
            }
        }

        item = default;
        return false;
    }

    public void RemoveItem(string cacheId)
    {
        cacheId = GetPrefixedCacheId(cacheId);

        // Removal and clearing ignore Disabled and the flags, and they reach every layer.
        foreach (var cache in cacheList)
        {
            cache.Remove(cacheId);
        }
    }

    public void ClearCache()
    {
        foreach (var cache in cacheList)
        {
            cache.Clear();
        }
    }

    private (bool found, T? item, LinkedListNode<ICache>? foundInLayer) TryGetFromLayers<T>(string cacheId, TimeSpan cacheExpiration, CacheUtil.SpecialCacheFlags flags)
    {
        cacheId = GetPrefixedCacheId(cacheId);

        for (var layer = GetFilteredCacheList(flags).First; layer != null; layer = layer.Next)
        {
            if (layer.Value.TryGet(cacheId, out T? foundItem, flags))
            {
                // The node before the hit is returned, so layers that already hold the value are
                // not rewritten.
                return (true, foundItem, layer.Previous);
            }
        }

        return (false, default, null);
    }

    private void BackfillLayers<T>(string cacheId, T value, LinkedListNode<ICache>? fromLayer, TimeSpan cacheExpiration, CacheUtil.SpecialCacheFlags flags)
    {
        cacheId = GetPrefixedCacheId(cacheId);

        while (fromLayer != null)
        {
            fromLayer.Value.Set(cacheId, value, cacheExpiration, flags);
            fromLayer = fromLayer.Previous;
        }
    }

    private LinkedList<ICache> GetFilteredCacheList(CacheUtil.SpecialCacheFlags flags)
    {
        if (Disabled && !flags.HasFlag(CacheUtil.SpecialCacheFlags.AllowInDisabledCache))
        {
            // A fresh empty list makes every lookup miss and every write do nothing.
            return new LinkedList<ICache>();
        }
        if (flags.HasFlag(CacheUtil.SpecialCacheFlags.LocalOnly))
        {
            return new LinkedList<ICache>(cacheList.Where(x => x.IsLocalOnly));
        }
        else
        {
            return cacheList;
        }
    }

    private string GetPrefixedCacheId(string cacheId)
    {
        // For example, prefix "T1" and id "abc" give "T1_abc". With no settings provider the null
        // prefix concatenates as empty, giving "_abc". Every public method prefixes internally, so
        // callers pass unprefixed ids.
        return ProviderSetting.CacheSettingsProvider?.GetCachePrefix() + "_" + cacheId;
    }
}
