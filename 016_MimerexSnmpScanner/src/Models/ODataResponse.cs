using System.Text.Json.Serialization;

namespace Mimerex.Snmp.Scanner.Models;

/// <summary>
/// Class representing the standard OData response structure.
/// </summary>
/// <typeparam name="T">The type of the items in the "value" collection.</typeparam>
public class ODataResponse<T>
{
    /// <summary>
    /// Gets or sets the collection of items returned by the OData service.
    /// </summary>
    public List<T> Value { get; set; }
}

/// <summary>
/// Media metadata of odata.
/// </summary>
public class ODataResponse
{
    /// <summary>
    /// Standard OData metadata.
    /// Represents the context URL for the OData service.
    /// </summary>
    [JsonPropertyName("@odata.context")]
    public string? ODataContext { get; set; }

    /// <summary>
    /// OData metadata containing the count of items in the "value" collection.
    /// </summary>
    [JsonPropertyName("@odata.count")]
    public int ODataCount { get; set; }

    /// <summary>
    /// The URI of the next page  of results.
    /// </summary>
    [JsonPropertyName("@odata.nextLink")]
    public string? ODataNextLink { get; set; }
}
