/*
 * Defines the asset search request that a chatbot tool receives as JSON. AssetQuery carries free
 * text, an optional result limit and a list of AssetRecordFilter conditions, each pairing an
 * AssetFilterColumn with an operator and a string value. JsonPropertyName fixes the camelCase wire
 * names, the Description attributes carry the schema text, and ToString on both classes builds a
 * one-line summary of the query.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text.Json.Serialization;

namespace Mimerex.WebApp.Models.Common.Chatbot;

// !!! NOTE: Do not forget to update Chatbot.local.md instructions in the Mimerex project if you change, add, or remove a filter.

[Description("Column to filter by.")]
public enum AssetFilterColumn
{
    /// <summary>
    /// The declared order fixes the underlying values 0 to 4, so reordering the members changes
    /// what a numeric value means.
    /// </summary>
    Owner,
    SerialNumber,
    InventoryNumber,
    Type,
    Manufacturer
}

[Description("Represents a query to find assets with search text and filters.")]
public class AssetQuery
{
    [JsonPropertyName("searchText")]
    [Description("Search text to find assets. It will be used for full-text and semantic search of assets.")]
    public string SearchText { get; set; }
    
    [JsonPropertyName("filters")]
    [Description("List of filter conditions. Each filter has:\r\nColumn (one of: Owner, SerialNumber, InventoryNumber, Type, Manufacturer)\r\nOperator (one of: Eq, Neq, Gt, Lt, Gte, Lte, Contains, StartsWith),\r\nValue (String representation of the value)")]
    public List<AssetRecordFilter> Filters { get; set; } = [];
    
    [JsonPropertyName("limit")]
    [Description("Maximum number of results")]
    public int? Limit { get; set; }

    public override string ToString()
    {
        // A null or empty Filters list yields an empty string, while two filters give e.g. "(Owner
        // Eq '@me') AND (Type Contains 'x')".
        var filters = Filters?.Count > 0 ? string.Join(" AND ", Filters.Select(f => f.ToString())) : "";
        return $"SearchText: {SearchText ?? "null"}, Filters: {filters}, Top: {Limit?.ToString() ?? "null"})";
    }
}

public class AssetRecordFilter
{
    [Description("Column to filter by.")]
    [JsonPropertyName("column")]
    public AssetFilterColumn Column { get; set; }
    
    [Description("Operator to apply for filtering.")]
    [JsonPropertyName("operator")]
    public FilterOperator Operator { get; set; }
    
    [Description("Value to filter by.\r\nUse ISO 8601 format for dates.\r\nTo filter current user, use \"@me\".")]
    [JsonPropertyName("value")]
    public string Value { get; set; }

    public override string ToString()
    {
        return $"({this.Column} {this.Operator} '{this.Value}')";
    }
}
