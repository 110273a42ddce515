/*
 * Sends periodic alerts that are due, every 900 seconds counted from when the previous run
 * started, while either IsSDActivated or IsAMActivated returns true. Alerts are fetched through
 * one IPeriodicAlertService and sent through the other, which receives the database connection
 * string. failedAttempts keeps failure counts per alert across runs. After three failures an alert
 * is skipped until it is modified after its last error or the last error's date falls a day or
 * more behind.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Mimerex.API.Common.Model.Database;
using Mimerex.API.Common.Service.Interfaces;
using Mimerex.Service.Infrastructure;
using Mimerex.Service.Providers.Interfaces;
using Mimerex.Service.Services.Interfaces;
using Mimerex.Service.Tasks.Interfaces;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using IAPI = Mimerex.API.Common.Service.Interfaces;
using IPeriodicAlertService = Mimerex.Service.Services.Interfaces.IPeriodicAlertService;

namespace Mimerex.Service.Tasks;

public class PeriodicAlertTask : PeriodicAfterPreviousTask
{
    private readonly IAPI.IPeriodicAlertService periodicAlertServiceAS;
    private readonly IPeriodicAlertService periodicAlertService;
    private readonly IDateTimeProvider dateTimeProvider;
    private readonly ITenantDiagnosticsLogService tenantDiagnosticsLogService;

    protected override int PeriodSeconds => 900;

    protected override PeriodicAfterMoment PeriodicAfter => PeriodicAfterMoment.PreviousStarted;

    public PeriodicAlertTask(ILogger<PeriodicAlertTask> logger, IServiceScopeFactory serviceScopeFactory, IActivationKeyService activationKeyService,
        IAPI.IPeriodicAlertService periodicAlertServiceAPI, IPeriodicAlertService periodicAlertService, IDateTimeProvider dateTimeProvider,
        ITenantDiagnosticsLogService tenantDiagnosticsLogService)
        : base(logger, serviceScopeFactory, activationKeyService)
    {
        periodicAlertServiceAS = periodicAlertServiceAPI;
        this.periodicAlertService = periodicAlertService;
        this.dateTimeProvider = dateTimeProvider;
        this.tenantDiagnosticsLogService = tenantDiagnosticsLogService;
    }

    protected override bool IsActivatedCore()
    {
        logger.LogDebug("Checking activation.");
        return IsSDActivated() || IsAMActivated();
    }

    /// <summary>
    /// The dictionary is keyed by alert id and kept in memory for the life of the task instance, so
    /// restarting the service clears all counts.
    /// </summary>
    private readonly Dictionary<int, PeriodicAlertError> failedAttempts = new();

    public override async Task Action(CancellationToken cancellationToken)
    {
        // Fetching alerts is outside any try block, so a failure here propagates out of Action.
        IEnumerable<PeriodicAlert> alerts = await periodicAlertService.GetAllToSendAsync(cancellationToken);
        foreach (var alert in alerts)
        {
            // Cancellation is checked between alerts, and the method returns without sending the
            // remaining ones.
            if (cancellationToken.IsCancellationRequested)
                return;

            var alertId = alert.id;
            try
            {
                // An entry is cleared when the alert changed after the last error, or when the
                // error's UTC date is on or before yesterday's date. A null LastModified becomes
                // MinValue and never counts as changed. Because whole dates are compared, an error
                // at 23:50 is cleared by a run at 00:10 the next day.
                if (failedAttempts.ContainsKey(alertId) &&
                    ((alert.LastModified?? DateTime.MinValue) > failedAttempts[alertId].LastError ||
                    failedAttempts[alertId].LastError.Date <= dateTimeProvider.UtcNow.AddDays(-1).Date))
                {
                    failedAttempts.Remove(alertId);
                }

                // Sends are attempted while the count is below 3, which allows three attempts. A
                // success removes the entry.
                if (!failedAttempts.ContainsKey(alertId) || failedAttempts[alertId].ErrorCount < 3)
                {
                    await periodicAlertServiceAS.SendAsync(alert, DatabaseConfig.GetConnectionString(), cancellationToken);
                    failedAttempts.Remove(alertId);
                }
            }
            catch (Exception ex)
            {
                // A failure creates an entry with count 1, or adds 1 to an existing count, and
                // stamps the time with UtcNow.
                if (failedAttempts.ContainsKey(alertId))
                {
                    failedAttempts[alertId].ErrorCount++;
                    failedAttempts[alertId].LastError = dateTimeProvider.UtcNow;
                }
                else
                {
                    failedAttempts.Add(alertId, new PeriodicAlertError { ErrorCount = 1, LastError = dateTimeProvider.UtcNow });
                }
                tenantDiagnosticsLogService.GetDiagnosticsLogger().Error(ex, "Error in periodic alert {alertName} with ID: {alertId}, message: {Message}", alert.Name, alertId, ex.Message);
            }
        }
    }

    /// <summary>
    /// Holds the failure count and the last error time for one alert in failedAttempts.
    /// </summary>
    private class PeriodicAlertError
    {
        public int ErrorCount { get; set; }
        public DateTime LastError { get; set; }
    }
}
