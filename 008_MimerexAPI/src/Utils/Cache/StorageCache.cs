/*
 * A shared cache layer in an Azure Table named CacheTable, which the constructor creates if it is
 * missing. Each key maps to one entity: the URL-encoded key is the partition key and a constant is
 * the row key. The entity holds the JSON value, its type's assembly-qualified name and an expiry
 * time. Reads check that expiry themselves, so expired rows stay in the table and read as misses
 * until they are overwritten or removed.
 */
using Azure;
using Azure.Data.Tables;
using Newtonsoft.Json;
using System.Web;

namespace Mimerex.API.Utils.Cache;

internal class StorageCache : ICache
{
    private class CacheEntity : ITableEntity
    {
        public string? PartitionKey { get; set; }
        public string? RowKey { get; set; }
        public DateTimeOffset? Timestamp { get; set; }
        public ETag ETag { get; set; }

        public DateTimeOffset CacheExpiration { get; set; }
        public string? CachedValue { get; set; }
        public string? CachedValueType { get; set; }
    }

    private const string RowKeyCacheConstant = "Cache";

    private readonly TableClient tableClient;

    public StorageCache(string connectionString)
    {
        tableClient = new TableClient(connectionString, "CacheTable");
        tableClient.CreateIfNotExists();
    }
    public bool IsLocalOnly => false;

    public void Clear()
    {
    }

    void IDisposable.Dispose()
    {
    }

    public void Remove(string key)
    {
        // Keys are URL-encoded because table keys may not contain characters such as '/', '\', '#'
        // or '?'.
        tableClient.DeleteEntity(HttpUtility.UrlEncode(key), RowKeyCacheConstant);
    }

    public void Set<T>(string key, T? item, TimeSpan expiration, CacheUtil.SpecialCacheFlags flags)
    {
        var entity = new CacheEntity
        {
            PartitionKey = HttpUtility.UrlEncode(key),
            RowKey = RowKeyCacheConstant,
            CacheExpiration = DateTimeOffset.UtcNow.Add(expiration),
            CachedValue = JsonConvert.SerializeObject(item),
            CachedValueType = typeof(T).AssemblyQualifiedName,
        };

        try
        {
            // Replace overwrites the whole entity, so an earlier value and expiry are discarded. A
            // value too large for a table property is silently skipped, and this layer then simply
            // does not hold it.
            tableClient.UpsertEntity(entity, TableUpdateMode.Replace);
        }
        catch (RequestFailedException exception) when (exception.ErrorCode == "PropertyValueTooLarge")
        {
        }
    }

    public bool TryGet<T>(string key, out T? item, CacheUtil.SpecialCacheFlags flags)
    {
        try
        {
            var entity = tableClient.GetEntity<CacheEntity>(HttpUtility.UrlEncode(key), RowKeyCacheConstant);
            if (entity.HasValue)
            {
                if (entity.Value.CacheExpiration > DateTimeOffset.UtcNow)
                {
                    var itemType = Type.GetType(entity.Value.CachedValueType!)!;
                    // The stored type name picks the deserialization type. If that type is not T,
                    // the cast throws InvalidCastException, which is caught below and treated as a
                    // miss.
                    item = (T?)JsonConvert.DeserializeObject(entity.Value.CachedValue!, itemType)!;
                    return true;
                }
                else
                {
                    item = default;
                    return false;
                }
            }
            else
            {
                item = default;
                return false;
            }
        }
        catch (RequestFailedException exception) when (exception.Status == 404)
        {
            // Item not found
            item = default;
            return false;
        }
        catch (InvalidCastException)
        {
            item = default;
            return false;
        }
    }
}
