/*
 * Recalculates vectors through the vector service once a minute, counting each period from when
 * the previous run ended. It runs only while at least one of the three AI LLM modules is
 * activated. Failures, cancellation included, are logged and do not propagate out of Action.
 */
using Mimerex.API.Common.Service;
using Mimerex.Service.Services;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using System.Threading;
using System.Threading.Tasks;

namespace Mimerex.Service.Tasks.Implementation
{
    class RecalculateVectorsTask : PeriodicAfterPreviousTask
    {
        ICalculateVectorService calculateVectorService;

        public RecalculateVectorsTask(ILogger<RecalculateVectorsTask> logger,
            IServiceScopeFactory serviceScopeFactory,
            IActivationKeyService activationKeyService,
            ICalculateVectorService calculateVectorService) : base(logger, serviceScopeFactory, activationKeyService)
        {
            this.calculateVectorService = calculateVectorService;
        }

        protected override int PeriodSeconds => 60;

        protected override PeriodicAfterMoment PeriodicAfter => PeriodicAfterMoment.PreviousEnded;

        /// <summary>
        /// Set to 60 seconds, the same as PeriodSeconds.
        /// </summary>
        protected override int CheckPeriodSeconds => 60;

        public override bool IsActivated()
        {
            // This is a short-circuit OR, so the first activated module ends the check and the
            // remaining modules are not queried.
            return activationKeyService.IsModuleActivated(Mimerex.Global.ModuleInfo.ModuleId.AssetManagement_AI_LLM_WorkOrderClassification)
                || activationKeyService.IsModuleActivated(Mimerex.Global.ModuleInfo.ModuleId.AssetManagement_AI_LLM_SolvedWorkOrders)
                || activationKeyService.IsModuleActivated(Mimerex.Global.ModuleInfo.ModuleId.ServiceDesk_AI_LLM_Recommendation);
        }

        public override async Task Action(CancellationToken cancellationToken)
        {
            try
            {
                await calculateVectorService.RecalculateAsync(cancellationToken);
            }
            catch (System.Exception ex)
            {
                logger.LogError(ex, "Error during vector recalculation.");
            }
        }
    }
}
