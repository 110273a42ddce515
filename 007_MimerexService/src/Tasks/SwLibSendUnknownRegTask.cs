/*
 * Runs the unknown software registration processing of the software library service every hour,
 * counted from the end of the previous run. This happens while the LM and SAM SW library modules
 * are both activated.
 */
using Mimerex.API.Common.Service.Interfaces;
using static Mimerex.Global.ModuleInfo;
using Mimerex.Service.Services.Interfaces;
using Mimerex.Service.Tasks.Interfaces;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Mimerex.Service.Tasks;

/// <summary>
/// Periodical task for processing approved unknown SW software approved events. It means it sends notification about approved software and creates missing registration.
/// </summary>
internal class SwLibSendUnknownRegTask : PeriodicAfterPreviousTask
{
    private readonly ISwLibService swLibService;

    public SwLibSendUnknownRegTask(ILogger<SwLibSendUnknownRegTask> logger, IActivationKeyService activationService,
                                   ISwLibService swLibService, IServiceScopeFactory serviceScopeFactory)
        : base(logger, serviceScopeFactory, activationService)
    {
        this.swLibService = swLibService;
    }

    /// <summary>
    /// 1 hour = 3600 seconds between runs.
    /// </summary>
    protected override int PeriodSeconds => (int)TimeSpan.FromHours(1).TotalSeconds;
    /// <summary>
    /// The task is checked every 600 seconds (10 minutes), which is more often than the 3600-second
    /// run period.
    /// </summary>
    protected override int CheckPeriodSeconds => (int)TimeSpan.FromMinutes(10).TotalSeconds;
    protected override PeriodicAfterMoment PeriodicAfter => PeriodicAfterMoment.PreviousEnded;

    protected override bool IsActivatedCore()
    {
        logger.LogDebug("Checking activation.");
        return activationKeyService.IsModuleActivated(Module_LM.ModuleId) && activationKeyService.IsModuleActivated(Module_SAM_SW_Library.ModuleId);
    }

    public override Task Action(CancellationToken cancellationToken)
    {
        // The service's task is returned unawaited and without a catch, so its exceptions and
        // cancellation surface to the caller of Action.
        return swLibService.SendSwLibUnknownRegAsync(cancellationToken);
    }
}
