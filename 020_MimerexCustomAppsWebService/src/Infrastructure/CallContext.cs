/*
 * Emulates a named call context on top of AsyncLocal. Each name maps to one shared AsyncLocal
 * slot, and its value follows the current async flow.
 */
using System.Collections.Concurrent;

namespace Mimerex.CustomApps.WebService.Infrastructure
{
    public static class CallContext
    {
        private static ConcurrentDictionary<string, AsyncLocal<object>> state = new();

        public static void SetData(string name, object data) =>
            state.GetOrAdd(name, _ => new AsyncLocal<object>()).Value = data;

        public static object GetData(string name)
        {
            // An unknown name returns null without creating a slot.
            state.TryGetValue(name, out var asyncLocal);
            return asyncLocal?.Value;
        }
    }
}
