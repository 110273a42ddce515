/*
 * Queues actions to run later, bucketed by savepoint name with null stored under string.Empty, so
 * they can be dropped or moved per savepoint and flattened into one list for execution.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Mimerex.API.Context;

internal class TransactionDelayedNotifications<T>
{
    private readonly Dictionary<string, List<Action<T>>> notifications = new();

    public int TotalActionsCount => notifications.Values.Sum(n => n.Count);

    /// <summary>
    /// Returns a new list, so clearing the queue afterwards leaves it intact; order follows bucket
    /// enumeration, then insertion order within a bucket.
    /// </summary>
    public List<Action<T>> ToLinearArray()
    {
        return notifications.Values
            .SelectMany(n => n)
            .ToList();
    }

    public void Add(string transactionSavePointName, Action<T> action)
    {
        if (transactionSavePointName == null)
            transactionSavePointName = string.Empty;

        if (notifications.TryGetValue(transactionSavePointName, out var actionList))
        {
            actionList.Add(action);
        }
        else
        {
            notifications.Add(transactionSavePointName, new List<Action<T>>() { action });
        }
    }

    /// <summary>
    /// Appends the old bucket's actions after any already under the new name, then removes the old
    /// bucket; nothing happens when the old name has no bucket.
    /// </summary>
    public void ChangeSavePoint(string transactionSavePointNameOld, string transactionSavePointNameNew)
    {
        if (notifications.TryGetValue(transactionSavePointNameOld, out var actionList))
        {
            foreach (var item in actionList)
            {
                Add(transactionSavePointNameNew, item);
            }

            Clear(transactionSavePointNameOld);
        }
    }

    /// <summary>
    /// Null clears every bucket, not just the string.Empty one.
    /// </summary>
    public void Clear(string transactionSavePointName = null)
    {
        if (transactionSavePointName == null)
        {
            notifications.Clear();
            return;
        }

        notifications.Remove(transactionSavePointName);
    }
}
