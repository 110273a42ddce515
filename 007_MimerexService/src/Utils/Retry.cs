namespace Mimerex.Service.Utils;

public static class Retry
{
    /// <summary>
    /// Returns void, so callers cannot await it; a final failure is not rethrown, and failures are
    /// reported only through exceptionHandling.
    /// </summary>
    public static async void Do(
        Func<Task> task,
        TimeSpan? retryInterval = null,
        int maxAttemptCount = 0,
        Action<List<Exception>, TimeSpanWrapper> exceptionHandling = null,
        Action retryLogging = null
        )
    {
        try
        {
            await Do<object>(async () =>
            {
                await task();
                return null;
            }, retryInterval, maxAttemptCount, exceptionHandling, retryLogging);
        }
        catch (Exception)
        {
            // No caller can observe this exception; each failure already went to exceptionHandling.
        }
    }

    /// <summary>
    /// The action always runs at least once, even with the default maxAttemptCount of 0.
    /// </summary>
    public static async Task<T> Do<T>(
        Func<Task<T>> action,
        TimeSpan? retryInterval = null,
        int maxAttemptCount = 0,
        Action<List<Exception>, TimeSpanWrapper> exceptionHandling = null,
        Action retryLogging = null
        )
    {
        var exceptions = new List<Exception>();
        TimeSpanWrapper timeWrapper = new TimeSpanWrapper(retryInterval);

        for (int attempted = 0; attempted == 0 || attempted < maxAttemptCount; attempted++)
        {
            try
            {
                // The first attempt runs immediately; the delay and retry logging only precede
                // later attempts.
                if (attempted > 0)
                {
                    if (timeWrapper.RetryInterval.HasValue)
                    {
                        await Task.Delay(timeWrapper.RetryInterval.Value);
                    }

                    retryLogging?.Invoke();
                }

                return await action();
            }
            catch (Exception ex)
            {
                exceptions.Add(ex);
                // The handler may rethrow to stop retrying, or change the interval in the wrapper
                // to alter the next delay.
                exceptionHandling?.Invoke(exceptions, timeWrapper);
            }
        }

        // Reached only after every attempt failed; holds one exception per attempt in order.
        throw new AggregateException(exceptions);
    }
}
