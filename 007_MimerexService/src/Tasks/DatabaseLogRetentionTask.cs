/*
 * Removes old database logs by calling the retention service on a CronUtils schedule built from
 * "1" and three "*" fields. The task has no activation override of its own. Every exception from a
 * run is written to the error log, so none leaves Action.
 */
using Mimerex.API.Common.Service.Interfaces;
using Mimerex.Service.Services.Interfaces;
using Mimerex.Service.Tasks.Interfaces;
using Mimerex.Service.Utils;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Mimerex.Service.Tasks;

/// <summary>
/// Periodical task for removing old database logs.
/// </summary>
public class DatabaseLogRetentionTask : PeriodicAtTimeTask
{
    private readonly IDatabaseLogRetentionService databaseLogRetentionService;

    /// <summary>
    /// Overrides the base check period to 600 seconds (10 * 60).
    /// </summary>
    protected override int CheckPeriodSeconds => 10 * 60;
    protected override string Schedule => CronUtils.GetExpressionWithRandomMinute("1", "*", "*", "*");

    public DatabaseLogRetentionTask(ILogger<DatabaseLogRetentionTask> logger, IServiceScopeFactory serviceScopeFactory, IActivationKeyService activationKeyService,
                                    IDatabaseLogRetentionService databaseLogRetentionService)
        : base(logger, serviceScopeFactory, activationKeyService)
    {
        this.databaseLogRetentionService = databaseLogRetentionService;
    }

    public override async Task Action(CancellationToken cancellationToken)
    {
        try
        {
            // The token is passed through, so a cancellation surfaces as an exception that the
            // catch below logs as an error.
            await databaseLogRetentionService.RunAllAsync(cancellationToken);
        }
        catch (Exception ex)
        {
            logger.LogError(ex, "Error during database log retention.");
        }
    }
}
