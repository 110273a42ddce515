/*
 * Declares a disposable cache keyed by string, whose generic set and try-get take special flags
 * and whose entries expire.
 */
namespace Mimerex.API.Utils.Cache;

internal interface ICache : IDisposable
{
    bool IsLocalOnly { get; }

    void Clear();

    void Remove(string key);

    void Set<T>(string key, T item, TimeSpan expiration, CacheUtil.SpecialCacheFlags flags);

    bool TryGet<T>(string key, out T? item, CacheUtil.SpecialCacheFlags flags);
}
