/*
 * An action filter that lets the action run and, if the configured number of milliseconds has
 * elapsed by the time it finishes, replaces its result with status 408.
 */
using System;
using Microsoft.AspNetCore.Mvc.Filters;
using Microsoft.AspNetCore.Mvc;
using System.Threading;
using System.Threading.Tasks;

namespace Mimerex.WebApp.Infrastructure
{
	[AttributeUsage(AttributeTargets.Method, AllowMultiple = false)]
	public class AsyncTimeoutAttribute : ActionFilterAttribute
	{
		private readonly int _timeoutMilliseconds;

		public AsyncTimeoutAttribute(int timeoutMilliseconds)
		{
			_timeoutMilliseconds = timeoutMilliseconds;
		}

		public async override Task OnActionExecutionAsync(ActionExecutingContext context, ActionExecutionDelegate next)
		{
			// The timer starts before the action runs. The token is never handed to the action, so
			// it only marks elapsed time, and the check happens after the action completes.
			using var cts = new CancellationTokenSource(_timeoutMilliseconds);
			var cancellationToken = cts.Token;

			var executedContext = await next();

			if (cancellationToken.IsCancellationRequested)
			{
				executedContext.Result = new StatusCodeResult(408);
			}
		}
	}
}
