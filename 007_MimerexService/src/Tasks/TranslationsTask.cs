/*
 * Runs automatic content translation through the translations service every 3600 seconds, counted
 * from when the previous run started. Action has no catch, so errors reach the base class. The
 * task is internal to the assembly.
 */
using System.Threading.Tasks;
using Mimerex.API.Common.Service.Interfaces;
using static Mimerex.Global.ModuleInfo;
using Mimerex.Service.Services.Interfaces;
using Mimerex.Service.Tasks.Interfaces;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using ITranslationsService = Mimerex.Service.Services.Interfaces.ITranslationsService;

namespace Mimerex.Service.Tasks;

internal class TranslationsTask : PeriodicAfterPreviousTask
{
    private readonly ITranslationsService translationsService;
    private readonly IPropertyService propertyService;

    public TranslationsTask(ILogger<TranslationsTask> logger, IServiceScopeFactory serviceScopeFactory,
        ITranslationsService translationsService, IActivationKeyService activationService,
        IPropertyService propertyService)
        : base(logger, serviceScopeFactory, activationService)
    {
        this.translationsService = translationsService;
        this.propertyService = propertyService;
    }

    protected override int PeriodSeconds => 3600;

    protected override PeriodicAfterMoment PeriodicAfter => PeriodicAfterMoment.PreviousStarted;

    public override async Task Action(System.Threading.CancellationToken cancellationToken) 
        => await translationsService.TranslateAsync(cancellationToken);

    protected override bool IsActivatedCore()
    {
        logger.LogDebug("Checking activation.");
        // The && stops early, so the AutomaticContentTranslation_Enabled property is read only
        // when the ContentTranslation module is activated.
        return activationKeyService.IsModuleActivated(ModuleId.ContentTranslation) 
            && propertyService.AutomaticContentTranslation_Enabled;
    }
}
