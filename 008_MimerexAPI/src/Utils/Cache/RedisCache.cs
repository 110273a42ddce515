/*
 * A shared cache layer on Redis that stores values as JSON strings, using the caller's expiration
 * as the key's time to live. The multiplexer connects in the constructor and is reused for every
 * call. A missing key, or JSON that cannot be deserialized to T, counts as a miss.
 */
using StackExchange.Redis;
using Newtonsoft.Json;

namespace Mimerex.API.Utils.Cache;

internal sealed class RedisCache : ICache
{
    private readonly ConnectionMultiplexer redis;

    public RedisCache(string connectionString)
    {
        redis = ConnectionMultiplexer.Connect(connectionString);
    }

    public bool IsLocalOnly => false;

    public bool TryGet<T>(string key, out T? item, CacheUtil.SpecialCacheFlags flags)
    {
        var database = redis.GetDatabase();
        var cachedValue = database.StringGet(key);
        if (cachedValue.IsNull)
        {
            item = default;
            return false;
        }
        else
        {
            try
            {
                item = JsonConvert.DeserializeObject<T>((string)cachedValue!);
                return true;
            }
            catch (JsonException)
            {
                item = default;
                return false;
            }
        }
    }

    public void Set<T>(string key, T? item, TimeSpan expiration, CacheUtil.SpecialCacheFlags flags)
    {
        var database = redis.GetDatabase();
        try
        {
            // A null item is stored as the JSON text null, which later reads back as a hit with a
            // default value.
            database.StringSet(key, JsonConvert.SerializeObject(item), expiration);
        }
        catch (NotSupportedException)
        {
            throw new ArgumentException("Item cannot be serialized to JSON.");
        }

    }

    public void Remove(string key)
    {
        var database = redis.GetDatabase();
        database.KeyDelete(key);
    }

    public void Clear()
    {

    }

    public void Dispose()
    {
        redis.Dispose();
    }
}
