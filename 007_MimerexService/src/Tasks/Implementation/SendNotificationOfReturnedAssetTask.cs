/*
 * Every 600 seconds, when both AM checks pass, calls IAssetAssignmentService.RunAutoSendAsync to
 * send the notifications for returned assets. Errors from that call are logged and kept inside
 * Action.
 */
using Mimerex.API.Common.Service;
using static Mimerex.Global.ModuleInfo;
using Mimerex.Service.Services;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace Mimerex.Service.Tasks.Implementation
{
    public class SendNotificationOfReturnedAssetTask(ILogger<SendNotificationOfReturnedAssetTask> logger, IServiceScopeFactory serviceScopeFactory, IActivationKeyService activationKeyService, IAssetAssignmentService assetAssignmentService) : PeriodicAfterPreviousTask(logger, serviceScopeFactory, activationKeyService)
    {
        private readonly IAssetAssignmentService assetAssignmentService = assetAssignmentService;

        protected override int PeriodSeconds => 600; //10minutes

        protected override PeriodicAfterMoment PeriodicAfter => PeriodicAfterMoment.PreviousEnded;

        public override bool IsActivated()
        {
            logger.LogDebug("Checking activation.");

            // IsAMAutopilotActivated is called only when IsAMActivated returns true.
            return IsAMActivated() && IsAMAutopilotActivated();
        }

        public override async Task Action(CancellationToken cancellationToken)
        {
            try
            {
                // Any failure, including cancellation surfacing as an exception, is logged and not
                // rethrown, so Action completes normally even when no notification was sent.
                await assetAssignmentService.RunAutoSendAsync(cancellationToken);
            }
            catch (Exception ex)
            {
                logger.LogError(ex, "Error during sending returned asset notification.");
            }
        }
    }
}
