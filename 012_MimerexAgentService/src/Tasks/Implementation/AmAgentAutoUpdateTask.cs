/*
 * Runs the agent's self-update on a 7-minute poll, but only when no scan is in progress and the
 * stored last-update time is old enough. The scan/update exclusion is coordinated through flags on
 * a shared sync service guarded by its lock. The last-update time is read from the agent state via
 * the data service and written back after every attempt, whether or not the update succeeded.
 */
using Mimerex.AgentService.Services;
using Mimerex.AgentService.Services.Implementations;
using Microsoft.Extensions.Logging;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Mimerex.AgentService.Tasks.Implementation;

public class AmAgentAutoUpdateTask : PeriodicAfterPreviousTask
{
    private readonly IAmAgentAutoUpdateService amAgentAutoUpdateService;
    private readonly ScanAutoUpdateSyncService scanAutoUpdateSyncService;
    private readonly IAgentDataService agentDataService;

    private const int UpdateIntervalHours = 6;
    private const int UpdateDelaySeconds = 30;

    private const int CheckPeriodMinutes = 7;
    protected override int PeriodSeconds => 7 * 60; // Must be longer than CheckPeriodSeconds
    protected override PeriodicAfterMoment PeriodicAfter => PeriodicAfterMoment.PreviousEnded;

    public AmAgentAutoUpdateTask(
        ILogger<AmAgentAutoUpdateTask> logger,
        IAmAgentAutoUpdateService amAgentAutoUpdateService,
        ScanAutoUpdateSyncService scanAutoUpdateSyncService,
        IAgentDataService agentDataService) : base(logger)
    {
        this.amAgentAutoUpdateService = amAgentAutoUpdateService;
        this.scanAutoUpdateSyncService = scanAutoUpdateSyncService;
        this.agentDataService = agentDataService;
        // Delays the first run by 30 seconds after construction; without this the base class's
        // MinValue would make it run at the first check.
        NextRun = DateTime.Now.AddSeconds(UpdateDelaySeconds);
    }

    public override async Task Action(CancellationToken cancellationToken)
    {
        logger.LogTrace("Agent autoupdate task started.");

        // Checking the scan flag and setting the update flag under one lock means any code that
        // takes the same lock before starting a scan sees the update as in progress.
        lock (scanAutoUpdateSyncService.ConditionsLock)
        {
            if (scanAutoUpdateSyncService.IsScanInProgress || !IsTimeToUpdate())
            {
                return;
            }
            scanAutoUpdateSyncService.IsAutoUpdateInProgress = true;
        }
        try
        {
            await amAgentAutoUpdateService.UpdateAsync(cancellationToken);
        }
        finally
        {
            // Runs even when UpdateAsync throws, so a failed attempt still records the date and
            // clears the flag; otherwise scans would stay blocked.
            lock (scanAutoUpdateSyncService.ConditionsLock)
            {
                UpdateLastAutoUpdateDate();
                scanAutoUpdateSyncService.IsAutoUpdateInProgress = false;
                logger.LogTrace("Agent autoupdate task ended.");
            }
        }
    }

    /// <summary>
    /// Example: last update today at 08:40 and now 15:05 gives 8 + 6 = 14 &lt; 15, so true; at
    /// 14:59 it is false. An earlier day, month or year component returns true regardless of the
    /// hour.
    /// </summary>
    private bool IsTimeToUpdate()
    {
        var lastUpdated = agentDataService.GetState().LastAutoUpdateDate;
        var now = DateTime.Now;
        return lastUpdated.Year < now.Year ||
               lastUpdated.Month < now.Month ||
               lastUpdated.Day < now.Day ||
               lastUpdated.Hour + UpdateIntervalHours < now.Hour;
    }

    private void UpdateLastAutoUpdateDate()
    {
        var state = agentDataService.GetState();
        state.LastAutoUpdateDate = DateTime.Now;
        agentDataService.SaveState(state);
    }
}
