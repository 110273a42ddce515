/*
 * Exposes the current, today, UTC and minimum DateTime values behind an interface.
 */
using System;

namespace Mimerex.Snmp.Scanner.Providers
{
    public interface IDateTimeProvider
    {
        DateTime Now { get; }
        DateTime Today { get; }
        DateTime UtcNow { get; }
        DateTime MinValue { get; }
    }
}
