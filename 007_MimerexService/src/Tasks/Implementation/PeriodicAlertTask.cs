/*
 * Every 15 minutes, timed from the start of the previous run, sends each periodic alert that the
 * alert service reports as due. One service lists the alerts and another sends them, and the send
 * is given the database connection string. Failures are tracked per alert ID in failedAttempts
 * across runs. An alert with three failures is skipped until its record is cleared, either because
 * a day has passed or because the alert was modified after its last failure.
 */
using Mimerex.API.Common.Service;
using Mimerex.Service.Infrastructure;
using Mimerex.Service.Providers;
using Mimerex.Service.Services;
using Mimerex.Service.Utils;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Mimerex.Service.Tasks.Implementation
{
    public class PeriodicAlertTask : PeriodicAfterPreviousTask
    {
        protected override int PeriodSeconds => 15 * 60; // 15 minutes

        protected override PeriodicAfterMoment PeriodicAfter => PeriodicAfterMoment.PreviousStarted;

        /// <summary>
        /// Failure record for one alert: how many sends failed and the UTC time of the latest
        /// failure, as given by the date provider.
        /// </summary>
        class PeriodicAlertError
        {
            public int ErrorCount { get; set; }
            public DateTime LastError { get; set; }
        }

        private readonly API.Common.Service.IPeriodicAlertService periodicAlertServiceAS;
        private readonly Services.IPeriodicAlertService periodicAlertService;
        private readonly Providers.IDateTimeProvider dateTimeProvider;
        private readonly ITenantDiagnosticsLogService tenantDiagnosticsLogService;

        /// <summary>
        /// Keyed by alert ID. An entry exists only while an alert has unresolved failures, because
        /// a successful send removes it.
        /// </summary>
        private readonly Dictionary<int, PeriodicAlertError> failedAttempts = new();

        public PeriodicAlertTask(
            ILogger<PeriodicAlertTask> logger,
            IServiceScopeFactory serviceScopeFactory,
            IActivationKeyService activationKeyService,
            API.Common.Service.IPeriodicAlertService periodicAlertServiceAPI,
            Services.IPeriodicAlertService periodicAlertService,
            Providers.IDateTimeProvider dateTimeProvider,
            ITenantDiagnosticsLogService tenantDiagnosticsLogService) : base(logger, serviceScopeFactory, activationKeyService)
        {
            periodicAlertServiceAS = periodicAlertServiceAPI;
            this.periodicAlertService = periodicAlertService;
            this.dateTimeProvider = dateTimeProvider;
            this.tenantDiagnosticsLogService = tenantDiagnosticsLogService;
        }

        public override bool IsActivated()
        {
            logger.LogDebug("Checking activation.");

            return IsSDActivated() || IsAMActivated();
        }

        public override async Task Action(CancellationToken cancellationToken)
        {
            var alerts = await periodicAlertService.GetAllToSendAsync(cancellationToken);
            foreach (var alert in alerts)
            {
                // Cancellation ends the run between alerts, and the remaining alerts wait for the
                // next period.
                if (cancellationToken.IsCancellationRequested)
                    return;

                int alertId = alert.id;
                try
                {
                    if (failedAttempts.ContainsKey(alertId))
                    {
                        // The record is dropped when the alert was modified after the last
                        // failure, or when that failure falls on yesterday's UTC date or earlier.
                        // For example, on day D a failure at 23:50 on day D-1 gives D-1 <= D-1, so
                        // the count restarts even though less than an hour has passed.
                        if (alert.LastModified > failedAttempts[alertId].LastError || failedAttempts[alertId].LastError.Date <= dateTimeProvider.UtcNow.AddDays(-1).Date)
                            failedAttempts.Remove(alertId);
                    }

                    // Allow only 3 errors per day to avoid multiple sending of alert if sending fails
                    if (!failedAttempts.ContainsKey(alertId) || failedAttempts[alertId].ErrorCount < 3)
                    {
                        await periodicAlertServiceAS.SendAsync(alert, DatabaseConfig.GetConnectionString(), cancellationToken);
                        // A successful send clears any record. An alert skipped for reaching its
                        // limit keeps its record unchanged.
                        failedAttempts.Remove(alertId);
                    }
                }
                catch (Exception e)
                {
                    // Increments the existing record, or starts a new one at 1, and stamps the
                    // current UTC time either way. The third failure within a day is what blocks
                    // further sends.
                    if (failedAttempts.ContainsKey(alertId))
                    {
                        failedAttempts[alertId].ErrorCount++;
                        failedAttempts[alertId].LastError = dateTimeProvider.UtcNow;
                    }
                    else
                    {
                        failedAttempts.Add(alertId, new PeriodicAlertError
                        {
                            ErrorCount = 1,
                            LastError = dateTimeProvider.UtcNow
                        });    
                    }

                    tenantDiagnosticsLogService.GetDiagnosticsLogger().Error(e, "Error in periodic alert {alertName} with ID: {alertId}, message: {Message}", alert.Name, alertId, e.Message);
                }
            }
        }
    }
}
