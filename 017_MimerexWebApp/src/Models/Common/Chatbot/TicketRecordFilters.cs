/*
 * Defines the ticket search request that a chatbot tool receives as JSON. TicketQuery combines
 * free text, an optional ticket tag or number, TicketRecordFilter conditions, optional sorting and
 * a limit. TicketFilterColumn serves both as the filter column and as the sort field.
 * JsonPropertyName fixes the camelCase wire names, the Description attributes carry the schema
 * text, including hints that map "last" or "first ticket" to sorting, and ToString renders a
 * one-line summary.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text.Json.Serialization;

namespace Mimerex.WebApp.Models.Common.Chatbot;

// !!! NOTE: Do not forget to update Chatbot.local.md instructions in the Mimerex project if you change, add, or remove a filter or sorting.

[Description("Column to filter by.")]
public enum TicketFilterColumn
{
    /// <summary>
    /// The declared order fixes the underlying values 0 to 8, so reordering changes the meaning of
    /// numeric values for both filtering and sorting.
    /// </summary>
    CreatedAt,
    ClosedAt,
    ResolvedAt,
    Status,
    Requester,
    Solver,
    ServiceName,
    IsWaitingForApproval,
    IsOpened
}

[Description("Represents a query to find tickets with search text, filters, and sorting options.\r\n\r\nUse sorting when the user asks for:\r\n- 'last ticket' → OrderBy = CreatedAt, OrderDirection = Descending, Limit = 1\r\n- 'latest tickets' → OrderBy = CreatedAt, OrderDirection = Descending\r\n- 'first ticket' → OrderBy = CreatedAt, OrderDirection = Ascending, Limit = 1")]
public class TicketQuery
{
    [JsonPropertyName("searchText")]
    [Description("Search text to find tickets. It will be used for full-text and semantic search of tickets.")]
    public string SearchText { get; set; }

    [JsonPropertyName("ticketTagOrNumber")]
    [Description("Tag or number to find a specific ticket. It can contain letters and numbers or only numbers.")]
    public string TicketTagOrNumber { get; set; }

    [JsonPropertyName("filters")]
    [Description("List of filter conditions. Each filter has:\r\nColumn (one of: CreatedAt, ClosedAt, ResolvedAt, Status, Requester, Solver, ServiceName, IsWaitingForApproval, IsOpened)\r\nOperator (one of: Eq, Neq, Gt, Lt, Gte, Lte, Contains, StartsWith),\r\nValue (String representation of the value)")]
    public List<TicketRecordFilter> Filters { get; set; } = [];

    [JsonPropertyName("orderBy")]
    [Description("Sort field, e.g. CreatedAt")]
    public TicketFilterColumn? OrderBy { get; set; }
    
    /// <summary>
    /// This property is not nullable, so an omitted direction takes the enum's zero value.
    /// </summary>
    [JsonPropertyName("orderDirection")]
    [Description("Sort direction")]
    public OrderDirection OrderDirection { get; set; }
    
    [JsonPropertyName("limit")]
    [Description("Maximum number of results")]
    public int? Limit { get; set; }

    public override string ToString()
    {
        var filters = Filters?.Count > 0 ? string.Join(" AND ", Filters.Select(f => f.ToString())) : "";
        // With OrderBy null, the sort part prints as just a space followed by the direction; with
        // OrderBy = CreatedAt and Limit = 1 it reads "CreatedAt <direction>, Top: 1)".
        return $"SearchText: {this.SearchText ?? "null"}, TicketTagOrNumber: {this.TicketTagOrNumber ?? "null"}, Filters: {filters}, {this.OrderBy} {this.OrderDirection}, Top: {this.Limit?.ToString() ?? "null"})";
    }
}

public class TicketRecordFilter
{
    [Description("Column to filter by.")]
    [JsonPropertyName("column")]
    public TicketFilterColumn Column { get; set; }
    
    [Description("Operator to apply for filtering.")]
    [JsonPropertyName("operator")]
    public FilterOperator Operator { get; set; }

    [Description("Value to filter by.\r\nUse ISO 8601 format for dates.\r\nTo filter current user, use \"@me\".")]
    [JsonPropertyName("value")]
    public string Value { get; set; }

    public override string ToString()
    {
        // Renders one condition, e.g. Requester Eq @me becomes "(Requester Eq '@me')"; TicketQuery
        // joins these with AND.
        return $"({this.Column} {this.Operator} '{this.Value}')";
    }
}
