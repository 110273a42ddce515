/*
 * Recomputes vectors through ICalculateVectorService whenever at least one of three service-desk
 * modules is activated. The interval is read from the ServiceDesk_PeriodicActionIntervalMinutes
 * property each time PeriodSeconds is evaluated. Action passes two module flags to CalculateAsync.
 */
using Mimerex.API.Common.Service;
using static Mimerex.Global.ModuleInfo;
using Mimerex.Service.Services;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace Mimerex.Service.Tasks.Implementation
{
    internal class CalculateVectorsTask(ILogger<CalculateVectorsTask> logger, IServiceScopeFactory serviceScopeFactory, IActivationKeyService activationKeyService, IPropertyService propertyService, ICalculateVectorService calculateVectorService) : PeriodicAfterPreviousTask(logger, serviceScopeFactory, activationKeyService)
    {
        private readonly IPropertyService propertyService = propertyService;
        private readonly ICalculateVectorService calculateVectorService = calculateVectorService;

        /// <summary>
        /// Minutes are converted to seconds on every read, so a changed property value is used the
        /// next time it is read; 15 gives 900 seconds and 0 gives 0.
        /// </summary>
        protected override int PeriodSeconds => propertyService.ServiceDesk_PeriodicActionIntervalMinutes * 60; //default 15min

        protected override PeriodicAfterMoment PeriodicAfter => PeriodicAfterMoment.PreviousEnded;

        protected override int CheckPeriodSeconds => 60; //if changed, CheckMinute orientation won't work

        public override bool IsActivated()
        {
            logger.LogDebug("Checking activation.");

            // The task counts as activated if any one of the three modules is; when only
            // MimerexSDService_KnowledgeBase is activated, Action still runs and passes false for
            // both flags.
            return activationKeyService.IsModuleActivated(ModuleId.MimerexSD_FAQNetIQ) || activationKeyService.IsModuleActivated(ModuleId.MimerexSD_Virtual) || activationKeyService.IsModuleActivated(ModuleId.MimerexSDService_KnowledgeBase);
        }
        public override async Task Action(CancellationToken cancellationToken)
        {
            try
            {
                // The flag passed as the virtual-agent argument comes from MimerexSD_FAQNetIQ,
                // and the next one from MimerexSD_Virtual. Keep this order matched to the
                // CalculateAsync parameters.
                var isActivatedVirtualAgent = activationKeyService.IsModuleActivated(ModuleId.MimerexSD_FAQNetIQ);
                var isActivatedKnowledgeBase = activationKeyService.IsModuleActivated(ModuleId.MimerexSD_Virtual);

                await calculateVectorService.CalculateAsync(isActivatedVirtualAgent, isActivatedKnowledgeBase, cancellationToken);
            }
            catch (Exception ex)
            {
                // Errors, including an OperationCanceledException from the token, are logged and
                // not rethrown, so Action completes normally.
                logger.LogError(ex, "Error during vector calculation.");
            }
        }
    }
}
