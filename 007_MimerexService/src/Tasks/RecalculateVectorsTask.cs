/*
 * Recalculates vectors every 60 seconds with PreviousEnded timing, logging and swallowing any
 * failure so that it does not leave Action. The task is active while at least one of three modules
 * is activated: advanced semantic search, ticket similarity or ticket auto-classification.
 */
using Mimerex.API.Common.Service.Interfaces;
using Mimerex.Global;
using Mimerex.Service.Services.Interfaces;
using Mimerex.Service.Tasks.Interfaces;

namespace Mimerex.Service.Tasks;

internal class RecalculateVectorsTask : PeriodicAfterPreviousTask
{
    private readonly ICalculateVectorService calculateVectorService;

    public RecalculateVectorsTask(ILogger<RecalculateVectorsTask> logger, IServiceScopeFactory serviceScopeFactory, IActivationKeyService activationKeyService, ICalculateVectorService calculateVectorService)
        : base(logger, serviceScopeFactory, activationKeyService)
    {
        this.calculateVectorService = calculateVectorService;
    }

    protected override int PeriodSeconds => 60;

    protected override PeriodicAfterMoment PeriodicAfter => PeriodicAfterMoment.PreviousEnded;

    protected override int CheckPeriodSeconds => 60;

    protected override bool IsActivatedCore()
    {
        // Activation is checked directly against activationKeyService for each module instead of
        // through a base helper, and nothing is logged here. The || stops at the first activated
        // module.
        return activationKeyService.IsModuleActivated(ModuleInfo.ModuleId.AdvancedSemanticSearch)
            || activationKeyService.IsModuleActivated(ModuleInfo.ModuleId.TicketSimilarity)
            || activationKeyService.IsModuleActivated(ModuleInfo.ModuleId.TicketAutoClassification);
    }

    public override async Task Action(CancellationToken cancellationToken)
    {
        try
        {
            await calculateVectorService.RecalculateAsync(cancellationToken);
        }
        catch (Exception ex)
        {
            logger.LogError(ex, "Error during vector recalculation.");
        }
    }
}
