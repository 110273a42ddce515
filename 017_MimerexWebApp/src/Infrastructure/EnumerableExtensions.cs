using Mimerex.API.AI.Model;
using Mimerex.WebApp.Models;
using Dapper;
using Newtonsoft.Json;
using System.Collections;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Text;

namespace Mimerex.WebApp.Infrastructure;

/// <summary>
/// Small LINQ-style helpers used across the web app, plus the SQL DECLARE tracer.
/// </summary>
public static class EnumerableExtensions
{
    /// <summary>
    /// Returns null when source or func is null and an empty string for an empty sequence. Items
    /// are joined by repeated concatenation, so ["a","b","c"] with ", " gives "a, b, c".
    /// </summary>
    public static string Reduce<TSource>(this IEnumerable<TSource> source, string delimiter, Func<TSource, string> func)
    {
        if (func == null || source == null) return null;

        var items = source.Select(func);

        if (!items.Any())
            return string.Empty;

        return items.Aggregate((sequence, next) => sequence + delimiter + next);
    }

    /// <summary>
    /// Calls func on each item in order until it returns false, then returns the same source
    /// unchanged. The source may be enumerated again by the caller.
    /// </summary>
    public static IEnumerable<TSource> Map<TSource>(this IEnumerable<TSource> source, Func<TSource, bool> func)
    {
        if (func == null || source == null) return source;

        foreach (var item in source)
        {
            bool extractNext = func(item);
            if (!extractNext)
                break;
        }

        return source;
    }

    /// <summary>
    /// Zero-based position of the first match, or -1 when nothing matches or an argument is null.
    /// </summary>
    public static int IndexOf<TSource>(this IEnumerable<TSource> source, Func<TSource, bool> func)
    {
        if (func == null || source == null)
            return -1;

        int index = 0;
        foreach (var item in source)
        {
            if (func(item))
                return index;

            index++;
        }

        return -1;
    }

    /// <summary>
    /// Keeps only values whose Id appears in the results, ordered by descending similarity.
    /// Duplicate EntityIds keep the first result, since ToDictionary would throw on them.
    /// </summary>
    public static List<T> GetSortedSimilarityList<T>(this IEnumerable<T> values, IEnumerable<SimilarEntityResult> similarEntityResults, bool updateSimilarity = false)
        where T : BaseTileModel
    {
        // 1. Create a dictionary for fast lookups from similarEntityResults
        var similarEntityDict = similarEntityResults
            .DistinctBy(a => a.EntityId)
            .ToDictionary(a => a.EntityId);

        // 2. Filter and order the items
        var orderedItems = values
            .Where(v => similarEntityDict.ContainsKey(v.Id))
            .Select(v => new SimilarityItem<T>
            {
                Value = v
            })
            .ToList();

        // 3. Copy the similarity from the results
        foreach (var item in orderedItems)
        {
            if (similarEntityDict.TryGetValue(item.Value.Id, out SimilarEntityResult r))
            {
                item.Similarity = r.Similarity;
            }
        }

        // 4. Sort the items and create the final list
        var itemsWithSimilarity = orderedItems
            .OrderByDescending(i => i.Similarity)
            .Select(i => i.Value)
            .ToList();

        // Writing back is optional because it mutates the caller's tile models; the returned list
        // holds the same instances.
        if (updateSimilarity)
        {
            foreach (var item in orderedItems)
            {
                item.Value.Similarity = item.Similarity;
            }
        }

        return itemsWithSimilarity;
    }

    /// <summary>
    /// Pairs a value with its score so sorting does not touch the model unless asked.
    /// </summary>
    private class SimilarityItem<T>
    {
        public T Value { get; set; }

        public double Similarity { get; set; }
    }

    /// <summary>
    /// Dedupes items and sources by Id, trims items from the end to leave room for
    /// minItemsPerSource from each source, then fills round-robin up to maxCount. Sources are
    /// mutated in place. Returns true when the distinct count exceeded maxCount.
    /// </summary>
    public static bool MergeItems<T>(this List<T> items, int maxCount, int minItemsPerSource, params List<T>[] sources)
        where T : BaseTileModel
    {
        // 0. Pre-filter: Filter out all null or empty source lists first
        var activeSources = sources.Where(s => s != null && s.Count > 0).ToList();

        // 1. Efficient deduplication using an auto-incrementing temporary ID dictionary
        var ticketIdToIndex = new Dictionary<int, int>(); // Key: Real Ticket ID (or temp ID), Value: insertion order
        var removedItems = new List<T>();
        // Seeds temporary IDs above every real Id in items and sources so they cannot collide with them.
        int maxTicketId = 0;

        foreach (var item in items)
        {
            if (item.Id > maxTicketId)
                maxTicketId = item.Id;

            if (!ticketIdToIndex.ContainsKey(item.Id))
            {
                ticketIdToIndex[item.Id] = ticketIdToIndex.Count;
            }
            else
            {
                removedItems.Add(item);
            }
        }

        foreach (var item in removedItems)
        {
            items.Remove(item);
        }
        removedItems.Clear();

        maxTicketId = Math.Max(maxTicketId, activeSources.SelectMany(s => s).Select(i => i.Id).DefaultIfEmpty(0).Max());

        // Deduplicate and calculate requested minimum items per source
        int requestedMinimumCount = 0;
        foreach (var sourceList in activeSources)
        {
            foreach (var item in sourceList)
            {
                int ticketId;
                // Id 0 means not yet stored; each such item gets a fresh ID, so it is never
                // treated as a duplicate.
                if (item.Id == 0)
                {
                    // Generate a temporary ID for models without a real database ID
                    maxTicketId++;
                    ticketId = maxTicketId;
                }
                else
                {
                    ticketId = item.Id;
                }

                if (!ticketIdToIndex.ContainsKey(ticketId))
                {
                    ticketIdToIndex[ticketId] = ticketIdToIndex.Count;
                }
                else
                {
                    removedItems.Add(item);
                }
            }
            foreach (var item in removedItems)
            {
                sourceList.Remove(item);
            }
            removedItems.Clear();
            // Counted after dedupe, so a source of 5 with minimum 3 asks for 3, and a source of 1
            // asks for 1.
            requestedMinimumCount += Math.Min(sourceList.Count, minItemsPerSource);
        }

        bool needsToComputeSimilarityScore = ticketIdToIndex.Count > maxCount;

        // 2. Trim items to leave room for the minimum items of each source
        int overflowBefore = Math.Min(items.Count, Math.Max(0, items.Count + requestedMinimumCount - maxCount));
        if (overflowBefore > 0)
        {
            items.RemoveRange(items.Count - overflowBefore, overflowBefore);
        }

        // 3. Determine how many items to take from each source (Round-Robin Phase 1)
        int[] takeCounts = new int[activeSources.Count];
        int currentTotalCount = items.Count;

        for (int idx = 0; idx < activeSources.Count; idx++)
        {
            int take = Math.Min(activeSources[idx].Count, minItemsPerSource);
            takeCounts[idx] = take;
            currentTotalCount += take;
        }

        // 4. Distribute remaining space to fill up to maxCount (Round-Robin Phase 2)
        while (currentTotalCount < maxCount)
        {
            bool addedAny = false;
            for (int idx = 0; idx < activeSources.Count; idx++)
            {
                if (takeCounts[idx] < activeSources[idx].Count)
                {
                    takeCounts[idx]++;
                    currentTotalCount++;
                    addedAny = true;

                    // Stop within a pass too, so earlier sources get the last slot and the total
                    // never exceeds maxCount.
                    if (currentTotalCount >= maxCount)
                        break;
                }
            }
            // All sources exhausted; without this the loop would never end.
            if (!addedAny)
                break;
        }

        // 5. Concatenate final results safely using lazy enumerables
        for (int idx = 0; idx < activeSources.Count; idx++)
        {
            // Sources are added in order, each contributing its first takeCounts entries.
            items.AddRange(activeSources[idx].Take(takeCounts[idx]));
        }

        return needsToComputeSimilarityScore;
    }

    /// <summary>
    /// Traces the parameters as a T-SQL DECLARE block so the query can be rerun by hand; does
    /// nothing when there are no parameters.
    /// </summary>
    public static void ShowDeclareSql(this DynamicParameters _whereParameters)
    {
        if (_whereParameters == null || !_whereParameters.ParameterNames.Any())
        {
            return;
        }

        // 2. Usar StringBuilder para construir la sección DECLARE más eficientemente
        StringBuilder declareSection = new("DECLARE");

        // 3. Iterar sobre los nombres de los parámetros y construir cada línea DECLARE
        foreach (var paramName in _whereParameters.ParameterNames)
        {
            var (sqlType, formattedValue) = GetParameterTypeAndValue(_whereParameters, paramName);
            declareSection.AppendLine();
            // Each line ends with a comma, and only the last one is trimmed below.
            declareSection.Append($"@{paramName} {sqlType} = {formattedValue},");
        }

        // 4. Eliminar la coma final que sobra en la última línea
        string finalDeclareScript = declareSection.ToString().TrimEnd(',');

        // 5. Mostrar el resultado con el mismo trmino Trace
        Trace.TraceInformation(finalDeclareScript);
    }

    /// <summary>
    /// Maps a parameter's CLR value to a SQL type and literal. Unmatched types fall back to
    /// nvarchar(max) with their ToString text.
    /// </summary>
    private static (string sqlType, string formattedValue) GetParameterTypeAndValue(DynamicParameters _whereParameters, string name)
    {
        if (!_whereParameters.ParameterNames.Contains(name))
        {
            return ("nvarchar(max)", "NULL");
        }

        // 1. Obtener el valor del parmetro
        object value = _whereParameters.Get<object>(name);

        // Tipo SQL por defecto y valor formateado
        string sqlType = "nvarchar(max)";

        if (value == null)
        {
            return (sqlType, "NULL");
        }

        // 2. Determinar el tipo SQL y formatear el valor segn el tipo C#
        if (value is int)
        {
            sqlType = "int";
        }
        else if (value is long)
        {
            sqlType = "bigint";
        }
        else if (value is DateTime dt)
        {
            // Formato ISO 8601 para compatibilidad universal en SQL Server
            sqlType = "datetime";
            // The "s" format gives yyyy-MM-ddTHH:mm:ss, which SQL Server reads independently of
            // its language settings.
            value = $"'{dt:s}'";
        }
        else if (value is bool b)
        {
            sqlType = "bit";
            value = b ? "1" : "0";
        }
        else if (value is decimal dec)
        {
            sqlType = "decimal(18, 2)";
            // Invariant culture keeps a dot decimal separator; the value is rounded to two places,
            // matching decimal(18, 2).
            value = dec.ToString("0.00", CultureInfo.InvariantCulture);
        }
        else if (value is double dbl)
        {
            sqlType = "float";
            value = dbl.ToString(CultureInfo.InvariantCulture);
        }
        else if (value is float flt)
        {
            sqlType = "real";
            value = flt.ToString(CultureInfo.InvariantCulture);
        }
        else if (value is string s)
        {
            // Cadenas: envolver en N' y escapar comillas simples (' -> '')
            sqlType = "nvarchar(max)";
            value = "N'" + s.Replace("'", "''") + "'";
        }
        else if (value is float[])
        {
            // Vectores (for Similarity Query)
            sqlType = "vector(1536)";
            // Serialized as a JSON array string such as '[0.1,0.2]'.
            value = "'" + JsonConvert.SerializeObject(value) + "'";
        }

        return (sqlType, value?.ToString() ?? "NULL");
    }
}
