/*
 * Processes new images through ocrService every 60 seconds, timed from when the previous run
 * ended, with a 60-second check period. The task is active only with the service-desk module, a
 * non-empty Azure Computer Vision endpoint URL and key, and a set OCR processing start date.
 * Errors from ProcessNewImagesAsync are not caught and leave Action.
 */
using Mimerex.API.Common.Service.Interfaces;
using static Mimerex.Global.ModuleInfo;
using Mimerex.Service.Services.Interfaces;
using Mimerex.Service.Tasks.Interfaces;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace Mimerex.Service.Tasks;

internal class OcrProcessTask : PeriodicAfterPreviousTask
{
    private readonly IPropertyService propertyService;
    private readonly IOcrService ocrService;

    protected override int PeriodSeconds => 60;
    protected override PeriodicAfterMoment PeriodicAfter => PeriodicAfterMoment.PreviousEnded;
    protected override int CheckPeriodSeconds => 60;

    public OcrProcessTask(ILogger<OcrProcessTask> logger, IServiceScopeFactory serviceScopeFactory, IActivationKeyService activationKeyService, IPropertyService propertyService, IOcrService ocrService)
        : base(logger, serviceScopeFactory, activationKeyService)
    {
        this.propertyService = propertyService;
        this.ocrService = ocrService;
    }

    public override async Task Action(CancellationToken cancellationToken)
    {
        await ocrService.ProcessNewImagesAsync(cancellationToken);
    }

    protected override bool IsActivatedCore()
    {
        logger.LogDebug("Checking activation.");

        // Empty strings count as missing, the same as null, and all four conditions must hold.
        return activationKeyService.IsModuleActivated(ModuleId.FEATURE_MSTE_SERVICEDESK)
            && !string.IsNullOrEmpty(propertyService.AzureComputerVisionEndpointUrl)
            && !string.IsNullOrEmpty(propertyService.AzureComputerVisionKey)
            && propertyService.OcrProcessingFromDate is not null;
    }
}
