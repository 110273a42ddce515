namespace Mimerex.API.Context;

/// <summary>
/// Chooses where cached data lives and how to reach it.
/// </summary>
public interface ICacheSettingsProvider
{
    enum CacheMode
    {
        Local = 0,
        Redis = 1,
        Storage = 2,
        // Nothing is cached but the items flagged AllowInDisabledCache.
        Disabled = 3
    }

    CacheMode GetCacheMode();

    /// <summary>
    /// Prefix that keeps one tenant's cache keys apart from another's.
    /// </summary>
    string GetCachePrefix();

    string GetRedisConnectionString();

    string GetStorageConnectionString();
}
