/*
 * Runs automatic content translation hourly when the translate app module is licensed and
 * automatic translation is enabled in the properties. The gate sits in IsActivatedCore rather than
 * IsActivated, and the period uses PreviousStarted as its reference moment.
 */
using Mimerex.API.Common.Service;
using Mimerex.Service.Services;
using Microsoft.Extensions.Logging;

namespace Mimerex.Service.Tasks.Implementation;

internal class TranslationsTask : PeriodicAfterPreviousTask
{
    private readonly ITranslationsService translationsService;
    private readonly IPropertyService propertyService;

    public TranslationsTask(ILogger<TranslationsTask> logger,
        IServiceScopeFactory serviceScopeFactory, ITranslationsService translationsService,
        IActivationKeyService activationService, IPropertyService propertyService) : base(logger, serviceScopeFactory,
        activationService)
    {
        this.translationsService = translationsService;
        this.propertyService = propertyService;
    }

    /// <summary>
    /// One hour expressed in seconds gives 3600.
    /// </summary>
    protected override int PeriodSeconds => (int)TimeSpan.FromHours(1).TotalSeconds;

    protected override PeriodicAfterMoment PeriodicAfter => PeriodicAfterMoment.PreviousStarted;

    public override async Task Action(CancellationToken cancellationToken)
    {
        await translationsService.TranslateAsync(cancellationToken);
    }

    protected override bool IsActivatedCore()
    {
        logger.LogDebug("Checking activation.");
        // The property is read only when the module is licensed.
        return activationKeyService.IsModuleActivated(Global.ModuleInfo.ModuleId.ServiceDesk_TranslateApp) &&
               propertyService.AutomaticContentTranslation_Enabled;
    }
}
