using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace Mimerex.WebApp.Models.Common.Chatbot;

/// <summary>
/// Helpers the chatbot tools use to turn a query's filters and sorting into SQL pieces.
/// </summary>
public static class FilteringUtility
{
    /// <summary>
    /// The ORDER BY expression (without the keywords) for the column, through the same mapping as
    /// the filters; null when no column is given. A column the mapping lacks gives null when
    /// ignoreUnknownColumn is set, else ArgumentException. Any direction other than Ascending
    /// sorts descending.
    /// </summary>
    public static string GetOrderByClause<TColumn>(TColumn? orderBy, OrderDirection orderDirection, IReadOnlyDictionary<TColumn, string> columnMapping, bool ignoreUnknownColumn)
        where TColumn : struct, Enum
    {
        if (!orderBy.HasValue)
        {
            return null;
        }

        if (!columnMapping.TryGetValue(orderBy.Value, out var column))
        {
            return ignoreUnknownColumn ? null : throw new ArgumentException($"Unsupported sort column: {orderBy.Value}", nameof(orderBy));
        }

        var direction = orderDirection == OrderDirection.Ascending ? "ASC" : "DESC";
        return column + " " + direction;
    }

    /// <summary>
    /// The first run of digits in the text as a number; 0 (no number) for an empty text or one
    /// without digits.
    /// </summary>
    public static int ExtractNumber(this string input)
    {
        if (string.IsNullOrEmpty(input))
        {
            return 0;
        }

        Match match = Regex.Match(input, @"\d+");
        if (match.Success)
        {
            int.TryParse(match.Value, out int id);
            return id;
        }
        return 0;
    }

    /// <summary>
    /// Reads 0, 1, true or false (trimmed, any case); anything else fails with the values allowed.
    /// </summary>
    public static ToolResult<bool> GetBool(this string input)
    {
        if (string.IsNullOrEmpty(input))
        {
            return ToolResult<bool>.Fail("Boolean input is null or empty. Supported values are 0, 1, true, false.");
        }

        input = input.Trim().ToLower();
        if (input == "0" || input == "false")
            return ToolResult<bool>.Ok(false);

        if (input == "1" || input == "true")
            return ToolResult<bool>.Ok(true);

        return ToolResult<bool>.Fail("Invalid boolean value. Supported values are 0, 1, true, false.");
    }
}
