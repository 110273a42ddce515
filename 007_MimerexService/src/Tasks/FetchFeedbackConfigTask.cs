/*
 * Fetches feedback form configuration on a cron schedule from CronUtils and hands the work to the
 * feedback form service. The task is active when either IsSDActivated or IsAMActivated reports
 * true.
 */
using Mimerex.API.Common.Service.Interfaces;
using Mimerex.Service.Services.Interfaces;
using Mimerex.Service.Tasks.Interfaces;
using Mimerex.Service.Utils;

namespace Mimerex.Service.Tasks;

internal class FetchFeedbackConfigTask : PeriodicAtTimeTask
{
    private readonly IFeedbackFormService feedbackFormService;

    public FetchFeedbackConfigTask(ILogger<FetchFeedbackConfigTask> loggerX, IServiceScopeFactory serviceScopeFactory, IActivationKeyService activationService, IFeedbackFormService feedbackFormService) 
        : base(loggerX, serviceScopeFactory, activationService)
    {
        this.feedbackFormService = feedbackFormService;
    }

    protected override string Schedule => CronUtils.GetExpressionWithRandomMinute("2", "*", "*", "*");

    public override async Task Action(CancellationToken cancellationToken)
    {
        // Any exception is logged and swallowed, so a failed fetch never propagates out of Action
        // to the base task.
        try
        {
            await feedbackFormService.RunFetchFeedbackForms(cancellationToken);
        }
        catch (Exception ex)
        {
            logger.LogError(ex, "Error during fetching feedback.");
        }
    }

    protected override bool IsActivatedCore()
    {
        logger.LogDebug("Checking activation.");

        return IsSDActivated() || IsAMActivated();
    }
}
