/*
 * Exposes the system clock through IDateTimeProvider so dependents can be given another clock;
 * each property returns the matching DateTime static.
 */
using Mimerex.Service.Providers.Interfaces;

namespace Mimerex.Service.Providers;

public class SystemDateTimeProvider : IDateTimeProvider
{
    public DateTime Now
    {
        get { return DateTime.Now; }
    }

    public DateTime Today
    {
        get { return DateTime.Today; }
    }

    public DateTime UtcNow
    {
        get { return DateTime.UtcNow; }
    }

    public DateTime MinValue
    {
        get { return DateTime.MinValue; }
    }
}
