/*
 * Mutable holder that lets Retry's exception handler change the wait before the next attempt; null
 * means no delay.
 */
namespace Mimerex.Service.Utils;

public class TimeSpanWrapper
{
    public TimeSpan? RetryInterval { get; set; }

    public TimeSpanWrapper(TimeSpan? time)
    {
        RetryInterval = time;
    }
}
