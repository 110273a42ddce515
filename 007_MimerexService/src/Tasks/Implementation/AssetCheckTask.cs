/*
 * Runs the asset check every 600 seconds when both AM checks pass. All of the work is handed to
 * IAssetCheckService.RunAssetCheckAsync.
 */
using Mimerex.API.Common.Service;
using static Mimerex.Global.ModuleInfo;
using Mimerex.Service.Services;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace Mimerex.Service.Tasks.Implementation
{
    public class AssetCheckTask(ILogger<AssetCheckTask> logger, IServiceScopeFactory serviceScopeFactory, IActivationKeyService activationKeyService, IAssetCheckService assetCheckService) : PeriodicAfterPreviousTask(logger, serviceScopeFactory, activationKeyService)
    {
        protected override int PeriodSeconds => 600; //10minutes

        protected override PeriodicAfterMoment PeriodicAfter => PeriodicAfterMoment.PreviousEnded;

        public override bool IsActivated()
        {
            logger.LogDebug("Checking activation.");

            // Both calls must return true, and IsAMAutopilotActivated is not evaluated when
            // IsAMActivated returns false.
            return IsAMActivated() && IsAMAutopilotActivated();
        }

        public override async Task Action(CancellationToken cancellationToken)
        {
            try
            {
                // Errors from the check are caught and logged here, so Action returns normally
                // even when the check fails; an OperationCanceledException from the token is
                // logged the same way.
                await assetCheckService.RunAssetCheckAsync(cancellationToken);
            }
            catch (Exception ex)
            {
                logger.LogError(ex, "Error during sending Asset Check.");
            }
        }
    }
}
