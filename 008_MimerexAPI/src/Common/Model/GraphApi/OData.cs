using Newtonsoft.Json;

namespace Mimerex.API.Common.Model.GraphApi;

/// <summary>
/// The envelope of a Microsoft Graph OData response. Value holds the payload, which is a collection
/// for list requests.
/// </summary>
public class OData<T>
{
    /// <summary>
    /// URI used to collections of entities in Microsoft Graph
    /// https://learn.microsoft.com/en-us/graph/query-parameters?tabs=http
    /// </summary>
    [JsonProperty("@odata.context")]
    public string Metadata { get; set; }

    /// <summary>
    /// Graph sends this only when the request asks for $count, so when it is absent it stays null
    /// rather than 0.
    /// </summary>
    [JsonProperty("@odata.count")]
    public int? Count { get; set; }

    /// <summary>
    /// Contains the actual requested entities or data associated with that call.
    /// (e.g. returned users if GET https://graph.microsoft.com/v1.0/users, 
    ///  returned requested user based on key if GET https://graph.microsoft.com/v1.0/users/{user-id})
    /// https://learn.microsoft.com/en-us/graph/purview-dataconnectors-best-practices#filter-to-avoid-paging
    /// </summary>
    [JsonProperty("value")]
    public T? Value { get; set; }

    /// <summary>
    /// Declared when there are more objects available in the collection defined in value.
    /// https://learn.microsoft.com/en-us/graph/api/overview#paging
    /// </summary>
    [JsonProperty("@odata.nextLink")]
    public string? NextLink { get; set; }
}
