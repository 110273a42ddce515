namespace Mimerex.API.Utils
{
	/// <summary>
	/// Allows to retry an asynchronous call or code synchronously.
	/// </summary>
	public static class Retry
	{
		/// <summary>Does the specified task.</summary>
		/// <param name="task">The task to retry.</param>
		/// <param name="retryInterval">The retry interval between 2 calls.</param>
		/// <param name="maxAttemptCount">The maximum attempt count.</param>
		/// <param name="exceptionHandling">Exception handling function, containing actual exceptions and the time that can be modified to
		/// adapt the retry interval for the next attempt (e.g. exponential backoff)</param>
		/// <param name="retryLogging">Logging function to be called before retry including the last exception</param>
		public static async void Do(
			Func<Task> task,
			TimeSpan? retryInterval = null,
			int maxAttemptCount = 0,
			Action<List<Exception>, TimeSpanWrapper> exceptionHandling = null,
			Action retryLogging = null)
		{
			// async void: the caller cannot await this, so a final failure is not rethrown; each
			// failure is reported only through exceptionHandling.
			try
			{
				await Do<object>(async () => { await task(); return null; }, retryInterval, maxAttemptCount, exceptionHandling, retryLogging);
			}
			catch (Exception)
			{
			}
		}

		/// <summary>Does the specified task.</summary>
		/// <typeparam name="T">Task result type</typeparam>
		/// <param name="action">The task to retry.</param>
		/// <param name="retryInterval">The retry interval between 2 calls.</param>
		/// <param name="maxAttemptCount">The maximum attempt count.</param>
		/// <param name="exceptionHandling">Exception handling function, containing actual exceptions and the time that can be modified to
		/// adapt the retry interval for the next attempt (e.g. exponential backoff)</param>
		/// <param name="retryLogging">Logging function to be called before retry including the last exception</param>
		/// <returns>Task result</returns>
		public static async Task<T> Do<T>(
			Func<Task<T>> action,
			TimeSpan? retryInterval = null,
			int maxAttemptCount = 0,
			Action<List<Exception>, TimeSpanWrapper> exceptionHandling = null,
			Action retryLogging = null)
		{
			var exceptions = new List<Exception>();
			var timeWrapper = new TimeSpanWrapper(retryInterval);

			// The action always runs at least once, even with the default maxAttemptCount of 0.
			for (var attempted = 0; attempted == 0 || attempted < maxAttemptCount; attempted++)
			{
				try
				{
					// The delay and the logging callback run only before retries, never before the
					// first attempt.
					if (attempted > 0)
					{
						// exponential backoff can fill the retry interval - between retries delay
						if (timeWrapper.RetryInterval != null)
						{
							await Task.Delay(timeWrapper.RetryInterval.Value);
						}

						retryLogging?.Invoke();
					}
					return await action();
				}
				catch (Exception ex)
				{
					//save the exception
					exceptions.Add(ex);

                    // notify about exceptions
                    exceptionHandling?.Invoke(exceptions, timeWrapper);
				}
			}

			//all attempts failed, we throw an aggregated exception
			throw new AggregateException(exceptions);
		}
	}

	/// <summary>
	/// Simple time span wrapper
	/// </summary>
	public class TimeSpanWrapper
	{
		public TimeSpan? RetryInterval { get; set; }

		public TimeSpanWrapper(TimeSpan? time)
		{
			RetryInterval = time;
		}
	}
}
