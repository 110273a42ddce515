/*
 * Runs the asset check through the injected asset check service every 600 seconds, counted from
 * when the previous run ended, and only when both inherited activation checks pass. Any exception
 * from the service is logged and swallowed, so Action itself never throws.
 */
using Mimerex.API.Common.Service.Interfaces;

namespace Mimerex.Service.Tasks
{
    public class AssetCheckTask : PeriodicAfterPreviousTask
    {
        protected override int PeriodSeconds => 600;
        protected override PeriodicAfterMoment PeriodicAfter => PeriodicAfterMoment.PreviousEnded;
        private readonly IAssetCheckService assetCheckService;

        public AssetCheckTask(ILogger<AssetCheckTask> logger, IServiceScopeFactory serviceScopeFactory, IActivationKeyService activationKeyService, IAssetCheckService assetCheckService) : base(logger, serviceScopeFactory, activationKeyService)
        {
            this.assetCheckService = assetCheckService;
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
                await assetCheckService.RunAssetCheckAsync(cancellationToken);
            }
            catch (Exception e)
            {
                logger.LogError(e, "Error during sending Asset Check.");
            }
        }
    }
}
