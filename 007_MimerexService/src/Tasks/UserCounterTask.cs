/*
 * Recounts solvers and requesters across sections on a cron schedule that CronUtils builds from
 * "4" with a random minute. CheckPeriodSeconds is set to 600, and the task is active while
 * IsSDActivated returns true. Errors are logged and swallowed, and the work is synchronous, so
 * Action returns an already completed task.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Mimerex.API.Common.Service.Interfaces;
using Mimerex.API.SD.Service.Interfaces;
using Mimerex.Service.Tasks.Interfaces;
using Mimerex.Service.Utils;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using ISectionService = Mimerex.API.SD.Service.Interfaces.ISectionService;

namespace Mimerex.Service.Tasks;

public class UserCounterTask : PeriodicAtTimeTask
{
    private readonly ISectionService sectionService;

    protected override int CheckPeriodSeconds => 600;
    protected override string Schedule => CronUtils.GetExpressionWithRandomMinute("4");

    public UserCounterTask(ILogger<UserCounterTask> logger, IServiceScopeFactory serviceScopeFactory, IActivationKeyService activationKeyService,
        ISectionService sectionService)
        : base(logger, serviceScopeFactory, activationKeyService)
    {
        this.sectionService = sectionService;
    }

    protected override bool IsActivatedCore()
    {
        logger.LogDebug("Checking activation.");
        return IsSDActivated();
    }

    public override Task Action(CancellationToken cancellationToken)
    {
        try
        {
            sectionService.RecountSolversAndRequesters();
        }
        catch (Exception ex)
        {
            logger.LogError(ex, "Error during counting users.");
        }

        return Task.CompletedTask;
    }
}
