/*
 * A local cache that caps entry lifetime at maxCacheTime unless the item is flagged LocalOnly.
 * With a five-minute cap, a one-hour request lasts five minutes, while a LocalOnly item keeps its
 * hour.
 */
namespace Mimerex.API.Utils.Cache;

internal class LocalCacheTimeLimited : LocalCache
{
    private readonly TimeSpan maxCacheTime;

    public LocalCacheTimeLimited(TimeSpan maxCacheTime)
    {
        this.maxCacheTime = maxCacheTime;
    }

    public override void Set<T>(string key, T? item, TimeSpan expiration, CacheUtil.SpecialCacheFlags flags) where T : default
    {
        var adjustedExpiration = (!flags.HasFlag(CacheUtil.SpecialCacheFlags.LocalOnly) && expiration > maxCacheTime) ? maxCacheTime : expiration;
        base.Set(key, item, adjustedExpiration, flags);
    }
}
