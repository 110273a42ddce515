/*
 * Records changed field names per two-integer key, grouped by the savepoint under which the change
 * was made, so a savepoint rollback can drop just its entries and an inner commit can move them to
 * another savepoint. A null savepoint name is stored under the string.Empty bucket.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Mimerex.API.Context;

internal class TransactionChangedFields
{
    private readonly Dictionary<string, Dictionary<Tuple<int, int>, List<string>>> changedFields =
        new();

    /// <summary>
    /// Merges all buckets: fields for the same key are concatenated across savepoints, e.g.
    /// (1,2)-&gt;[a] in one bucket and (1,2)-&gt;[b] in another give (1,2)-&gt;[a,b] in bucket
    /// enumeration order. Values are lazy queries over the live lists.
    /// </summary>
    public Dictionary<Tuple<int, int>, IEnumerable<string>> ToFlattenedDictionary()
    {
        return changedFields
            .SelectMany(outer => outer.Value.Select(inner => inner))
            .GroupBy(kvp => kvp.Key)
            .ToDictionary(
                group => group.Key,
                group => group.SelectMany(f => f.Value.Select(inner => inner))
            );
    }

    /// <summary>
    /// Returns true when the key is new in that bucket, false when the fields were appended to an
    /// existing list; repeated field names are kept.
    /// </summary>
    public bool Add(string transactionSavePointName, Tuple<int, int> key, IEnumerable<string> fields)
    {
        if (transactionSavePointName == null)
            transactionSavePointName = string.Empty;

        if (!changedFields.TryGetValue(transactionSavePointName, out var notifications))
        {
            notifications = new Dictionary<Tuple<int, int>, List<string>>();
            changedFields.Add(transactionSavePointName, notifications);
        }

        if (notifications.TryGetValue(key, out var fieldsInKey))
        {
            fieldsInKey.AddRange(fields);
            return false;
        }

        fieldsInKey = new List<string>();
        fieldsInKey.AddRange(fields);
        notifications.Add(key, fieldsInKey);
        return true;
    }

    /// <summary>
    /// Moves every entry from the old bucket into the new one, merging with keys already there,
    /// then drops the old bucket; nothing happens when the old name has no bucket.
    /// </summary>
    public void ChangeSavePoint(string transactionSavePointNameOld, string transactionSavePointNameNew)
    {
        if (changedFields.TryGetValue(transactionSavePointNameOld, out var notifications))
        {
            foreach (var item in notifications)
            {
                Add(transactionSavePointNameNew, item.Key, item.Value);
            }

            Clear(transactionSavePointNameOld);
        }
    }

    /// <summary>
    /// A null name wipes every bucket, unlike Add where null means the string.Empty bucket; pass
    /// string.Empty to clear only that one.
    /// </summary>
    public void Clear(string transactionSavePointName = null)
    {
        if (transactionSavePointName == null)
        {
            changedFields.Clear();
            return;
        }

        changedFields.Remove(transactionSavePointName);
    }
}
