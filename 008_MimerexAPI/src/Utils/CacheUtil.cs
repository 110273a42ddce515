using System;
using System.Collections.Concurrent;
using System.Threading.Tasks;
using Mimerex.API.Context;
using Mimerex.API.Utils.Cache;

namespace Mimerex.API.Utils;

public static class CacheUtil
{
    // Inicializace CacheChain
    private static CacheChain InitializeCacheChain()
    {
        var cacheSettingsProvider = Setting.ProviderSetting.CacheSettingsProvider;
        CacheChain cacheChain = new CacheChain();

        // Without a settings provider, the cache falls back to local memory alone instead of
        // failing.
        if (cacheSettingsProvider == null)
        {
            cacheChain.AddCacheLayer(new LocalCache());
            return cacheChain;
        }

        switch (cacheSettingsProvider.GetCacheMode())
        {
            case ICacheSettingsProvider.CacheMode.Local:
                cacheChain.AddCacheLayer(new LocalCache());
                break;
            case ICacheSettingsProvider.CacheMode.Redis:
                // A local layer with a 5-second limit is added before the shared store, both here
                // and in the Storage case.
                cacheChain.AddCacheLayer(new LocalCacheTimeLimited(TimeSpan.FromSeconds(5)));
                cacheChain.AddCacheLayer(new RedisCache(cacheSettingsProvider.GetRedisConnectionString()));
                break;
            case ICacheSettingsProvider.CacheMode.Storage:
                cacheChain.AddCacheLayer(new LocalCacheTimeLimited(TimeSpan.FromSeconds(5)));
                cacheChain.AddCacheLayer(new StorageCache(cacheSettingsProvider.GetStorageConnectionString()));
                break;
            case ICacheSettingsProvider.CacheMode.Disabled:
                // Only items flagged AllowInDisabledCache reach this layer.
                cacheChain.AddCacheLayer(new LocalCache());
                cacheChain.Disabled = true;
                break;
            default:
                // An unrecognised mode throws here on the first cache access, not at startup.
                throw new ArgumentException("Unknown cache mode");
        }

        return cacheChain;
    }

    /// <summary>
    /// The chain is built on first use, once for the whole process, with Lazy's default thread-safe
    /// mode. If building throws, Lazy keeps that exception and every later cache call rethrows it.
    /// </summary>
    private static readonly Lazy<CacheChain> cacheChain = new(InitializeCacheChain);

    [Flags]
    public enum SpecialCacheFlags
    {
        None = 0,
        LocalOnly = 1,
        // Passed by the callers that cache objects such as clients, invokers and compilers; the
        // chain stores them as it does with None.
        DontUpdateItem = 2,
        DoNotRemove = 4,
        RefreshCache = 8,
        SwitchToDbCache = 16,
        // Passed by 007's AzureAdService for its client applications; the chain stores them as
        // it does with None.
        SlidingExpiration = 32,
        // Passed by the web app's ActivationHelper for the activation key; the chain stores the
        // key as it does with None, so a failed load is not kept and is tried again on the next read.
        KeepFailures = 64,
        // Keeps the item cached when the cache mode is Disabled (in a local layer).
        AllowInDisabledCache = 128,
        // Passed by 017's callers; the chain stores them as it does with None.
        SharedAcrossInstances = 256,
        CreatingIsExpensive = 512,
        UseEntityLevelCache = 1024,
        DisableKeepAlive = 2048,
        OnlyThisWebSessionSqlServerKey = 4096,
        CacheRequest = 8192,
        NoCompression = 16384,
        UseDistributedCache = 32768,
        // Passed by the web app's script completion for its per-person workspaces; keys carry no
        // application id here, so the chain stores them as it does with None.
        NoAppIdOnKeyNeeded = 65536,
        // Passed by the web app's custom tabs and feedback forms; the chain stores them as it does with None.
        ResetOnUserAccessChanged = 131072,
        FlushingDialogs_AfterLogon = 262144,
        // Passed by the web app's custom tabs, whose key already names the person; the chain stores
        // them as it does with None.
        Session = 524288
    }

    // Načtení nebo vytvoření položky v cache (sync) - používá výchozí chain
    public static T GetOrCreateCachedItem<T>(string cacheId, Func<T> itemCreator, int minutes = 10)
    {
        // The minute count becomes a TimeSpan, so the default of 10 means ten minutes with no
        // flags.
        return GetOrCreateCachedItem<T>(cacheId, itemCreator, TimeSpan.FromMinutes(minutes), SpecialCacheFlags.None);
    }

    public static T GetOrCreateCachedItem<T>(string cacheId, Func<T> itemCreator, TimeSpan cacheExpiration, SpecialCacheFlags flags = SpecialCacheFlags.None)
    {
        return cacheChain.Value.GetOrCreateCachedItem(cacheId, itemCreator, cacheExpiration, flags);
    }

    // Načtení nebo vytvoření položky v cache (async) - používá výchozí chain
    public static Task<T> GetOrCreateCachedItemAsync<T>(string cacheId, Func<Task<T>> itemCreator, int minutesToCache = 10)
    {
        return GetOrCreateCachedItemAsync<T>(cacheId, itemCreator, TimeSpan.FromMinutes(minutesToCache), SpecialCacheFlags.None);
    }

    public static Task<T> GetOrCreateCachedItemAsync<T>(string cacheId, Func<Task<T>> itemCreator, TimeSpan cacheExpiration, SpecialCacheFlags flags = SpecialCacheFlags.None)
    {
        return cacheChain.Value.GetOrCreateCachedItemAsync(cacheId, itemCreator, cacheExpiration, flags);
    }

    // Aktualizace nebo vytvoření položky
    public static void UpdateOrCreateItem<T>(string cacheId, T item, int minutesToCache = 10)
    {
        UpdateOrCreateItem<T>(cacheId, item, TimeSpan.FromMinutes(minutesToCache), SpecialCacheFlags.None);
    }

    public static void UpdateOrCreateItem<T>(string cacheId, T item, TimeSpan cacheExpiration, SpecialCacheFlags flags = SpecialCacheFlags.None)
    {
        cacheChain.Value.UpdateOrCreateItem(cacheId, item, cacheExpiration, flags);
    }

    // Odebrání položky z cache
    public static void RemoveItem(string cacheId)
    {
        cacheChain.Value.RemoveItem(cacheId);
    }

    // Smazání cache
    public static void ClearCache()
    {
        cacheChain.Value.ClearCache();
    }

    /// <summary>
    /// The lookup always passes SpecialCacheFlags.None, so the dictionary helpers that use it do
    /// too.
    /// </summary>
    public static bool TryGetFromCache<T>(string cacheId, out T item)
    {
        return cacheChain.Value.TryGetFromCache(cacheId, out item, SpecialCacheFlags.None);
    }

    public static TValue GetOrCreateCachedDictionaryItem<TKey, TValue>(
    string cacheId,
    TKey index,
    Func<TKey, TValue> itemCreator,
    TimeSpan cacheExpiration,
    SpecialCacheFlags flags = SpecialCacheFlags.None)
    {
        // The expiry and flags apply to the whole dictionary under cacheId, not to single keys.
        var dictionary = GetOrCreateCachedItem(cacheId, () => new ConcurrentDictionary<TKey, TValue>(), cacheExpiration, flags);

        // Pokud klíč už existuje, vrať hodnotu
        if (dictionary.TryGetValue(index, out TValue cachedValue))
        {
            return cachedValue;
        }

        // Jinak vytvoř novou hodnotu, ulož ji do slovníku a vrať výsledek
        TValue newItem = itemCreator(index);
        dictionary[index] = newItem;
        // The dictionary is stored again after each change so that the chain receives its updated
        // contents.
        UpdateOrCreateItem(cacheId, dictionary, cacheExpiration, flags);
        return newItem;
    }


    // Pro aktualizaci hodnoty ve slovníku a synchronizaci s cache
    public static void UpdateOrCreateCachedDictionaryItem<TKey, TValue>(
        string cacheId,
        TKey index,
        TValue itemValue,
        TimeSpan cacheExpiration,
        SpecialCacheFlags flags = SpecialCacheFlags.None)
    {
        var dictionary = GetOrCreateCachedItem(cacheId, () => new ConcurrentDictionary<TKey, TValue>(), cacheExpiration, flags);
        dictionary[index] = itemValue;
        UpdateOrCreateItem(cacheId, dictionary, cacheExpiration, flags);
    }

    public static TValue GetOrCreateCachedDictionaryItem<TKey, TValue>(string cacheId, TKey index, Func<TKey, TValue> itemCreator, int minutesToCache = 10)
    {
        return GetOrCreateCachedDictionaryItem(cacheId, index, itemCreator, TimeSpan.FromMinutes(minutesToCache), SpecialCacheFlags.None);
    }

    public static void UpdateOrCreateCachedDictionaryItem<TKey, TValue>(string cacheId, TKey index, TValue itemValue, int minutesToCache = 10)
    {
        UpdateOrCreateCachedDictionaryItem(cacheId, index, itemValue, TimeSpan.FromMinutes(minutesToCache), SpecialCacheFlags.None);
    }

    // Odstranění hodnoty ze slovníku
    public static void RemoveCachedDictionaryItem<TKey, TValue>(
        string cacheId,
        TKey index,
        TimeSpan cacheExpiration,
        SpecialCacheFlags flags = SpecialCacheFlags.None)
    {
        if (TryGetFromCache(cacheId, out ConcurrentDictionary<TKey, TValue> dictionary))
        {
            // The dictionary is written back only when a key was actually removed. A missing
            // dictionary or key changes nothing.
            if (dictionary.Remove(index, out _))
            {
                UpdateOrCreateItem(cacheId, dictionary, cacheExpiration, flags);
            }
        }
    }

    // Získání hodnoty ze slovníku
    public static bool TryGetCachedDictionaryItem<TKey, TValue>(
        string cacheId,
        TKey index,
        out TValue itemValue)
    {
        // This only reads. If no dictionary is cached, it returns false and sets itemValue to its
        // default.
        if (TryGetFromCache(cacheId, out ConcurrentDictionary<TKey, TValue> dictionary))
        {
            return dictionary.TryGetValue(index, out itemValue);
        }

        itemValue = default;
        return false;
    }
}
