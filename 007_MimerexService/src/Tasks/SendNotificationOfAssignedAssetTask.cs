/*
 * Triggers the asset assignment service's user-confirmation run every 600 seconds, counted from
 * the end of the previous run, and only when both inherited activation checks pass. Exceptions are
 * logged and not rethrown.
 */
using Mimerex.API.Common.Service.Interfaces;

namespace Mimerex.Service.Tasks
{
    public class SendNotificationOfAssignedAssetTask : PeriodicAfterPreviousTask
    {
        protected override int PeriodSeconds => 600;
        protected override PeriodicAfterMoment PeriodicAfter => PeriodicAfterMoment.PreviousEnded;
        private readonly IAssetAssignmentService assetAssignmentService;

        public SendNotificationOfAssignedAssetTask(ILogger<SendNotificationOfAssignedAssetTask> logger, IServiceScopeFactory serviceScopeFactory, IActivationKeyService activationKeyService, IAssetAssignmentService assetAssignmentService) : base(logger, serviceScopeFactory, activationKeyService)
        {
            this.assetAssignmentService = assetAssignmentService;
        }

        protected override bool IsActivatedCore()
        {
            logger.LogDebug("Checking activation.");
            // Both checks must hold; the && skips IsAMAutopilotActivated when IsAMActivated is
            // false.
            return IsAMActivated() && IsAMAutopilotActivated();
        }

        public async override Task Action(CancellationToken cancellationToken)
        {
            try
            {
                // Uses the same IAssetAssignmentService as the returned-asset task, which calls
                // RunAutoSendAsync instead.
                await assetAssignmentService.RunUserConfirmAsync(cancellationToken);
            }
            catch (Exception e)
            {
                logger.LogError(e, "Error during sending assigned asset notification.");
            }
        }
    }
}
