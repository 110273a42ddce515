/*
 * Fetches the feedback form configuration on a cron schedule with a random minute and second "2",
 * and runs when either the SD or the AM activation check passes.
 */
using Mimerex.API.Common.Service;
using Mimerex.Service.Services;
using Mimerex.Service.Utils;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Mimerex.Service.Tasks.Implementation
{
    class FetchFeedbackConfigTask : PeriodicAtTimeTask
    {
		IFeedbackFormService feedbackFormService;

		public FetchFeedbackConfigTask(ILogger<FetchFeedbackConfigTask> loggerX, IServiceScopeFactory serviceScopeFactory, IActivationKeyService activationService, IFeedbackFormService feedbackFormService) : base(loggerX, serviceScopeFactory, activationService)
		{
			this.feedbackFormService = feedbackFormService;
		}

		protected override string Schedule => CronUtils.GetExpressionWithRandomMinute(seconds: "2");

		public override async Task Action(CancellationToken cancellationToken)
        {
            // Any exception from the fetch, cancellation included, is logged and swallowed, so
            // Action completes normally and the failure never reaches its caller.
            try
            {
				await feedbackFormService.RunFetchFeedbackForms(cancellationToken);
            }
            catch (Exception ex)
            {
                logger.LogError(ex, "Error during fetching feedback.");
            }
        }

        public override bool IsActivated()
        {
            logger.LogDebug("Checking activation.");
            // Either check passing is enough, so the task is off only when both fail.
            return IsSDActivated() || IsAMActivated();
        }
    }
}
