/*
 * Runs one restart loop per tenant, all awaited together by ExecuteAsync; the tenant list is read
 * once at start, so the set of loops is fixed for the host's life. Each loop runs a TaskPlanner
 * inside Task.Run with a fresh database context and its own scope, waits PlannerRestartDelay after
 * every run, and stops only when the host's token is cancelled.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Mimerex.Context;

namespace Mimerex.Service
{
    /// <summary>
    /// Hosted service that asks the tenant service for the tenants and keeps one TaskPlanner running
    /// for each until the host stops; a planner that fails is started again after a minute.
    /// </summary>
    public class MimerexService : BackgroundService
    {
        private static readonly TimeSpan PlannerRestartDelay = TimeSpan.FromMinutes(1);

        private readonly ILogger<MimerexService> logger;
        private readonly ILogger<TaskPlanner> taskPlannerLogger;
        private readonly IServiceProvider serviceProvider;
        private readonly IConfiguration configuration;
        private readonly IMimerexTenantService tenantService;
        private readonly IHostApplicationLifetime lifetime;

        public MimerexService(ILogger<MimerexService> logger, ILoggerFactory loggerFactory, IServiceProvider serviceProvider,
            IConfiguration configuration, IMimerexTenantService tenantService, IHostApplicationLifetime lifetime)
        {
            this.logger = logger;
            // Made once here and shared by every planner, since TaskPlanner is built by hand, not
            // resolved from the container.
            taskPlannerLogger = loggerFactory.CreateLogger<TaskPlanner>();
            this.serviceProvider = serviceProvider;
            this.configuration = configuration;
            this.tenantService = tenantService;
            this.lifetime = lifetime;
        }

        protected override async Task ExecuteAsync(CancellationToken cancellationToken)
        {
            logger.LogInformation("MimerexService has started.");
            // Disposed only when ExecuteAsync returns, that is after every planner loop has
            // stopped.
            using var shutdownWatcher = new WebJobShutdownWatcher(lifetime.StopApplication);

            var tenants = GetTenants();
            logger.LogInformation("Starting planners for {TenantCount} tenant(s).", tenants.Count);

            // Each planner is told the tenant count; WhenAll finishes when the last loop breaks on
            // cancellation.
            await Task.WhenAll(tenants.Select(t => RunPlannerAsync(t.Organization, t.ConnectionString, tenants.Count, cancellationToken)));
        }

        private List<(string Organization, string ConnectionString)> GetTenants()
        {
            if (tenantService.IsMultitenantEnabled)
            {
                return tenantService.AllTenants.Select(t => (t.Organization, t.ConnectionString)).ToList();
            }

            // Single-tenant mode yields one entry with an empty organization, so exactly one
            // planner runs.
            return [(string.Empty, tenantService.SingleTenantConnectionString)];
        }

        private async Task RunPlannerAsync(string organization, string connectionString, int tenantCount, CancellationToken cancellationToken)
        {
            while (!cancellationToken.IsCancellationRequested)
            {
                try
                {
                    // Each planner runs on its own flow and scope, so the tenant settings and the
                    // database context it uses stay its own.
                    await Task.Run(async () =>
                    {
                        // Must come before CreateScope: the scoped IDbContext is taken from the
                        // current context of this flow, so a scope made first would share the
                        // parent flow's context.
                        MimerexContext.DbContextProvider.StartNewContextAfterFork();
                        using var scope = serviceProvider.CreateScope();
                        // The planner gets both the root provider and an IDbService from this
                        // scope; the scope and what it resolved are disposed when StartAsync
                        // finishes or throws.
                        var planner = new TaskPlanner(serviceProvider, taskPlannerLogger, configuration,
                            scope.ServiceProvider.GetRequiredService<IDbService>(), connectionString, organization, tenantCount);
                        await planner.StartAsync(cancellationToken);
                    }, cancellationToken);
                }
                catch (OperationCanceledException) when (cancellationToken.IsCancellationRequested)
                {
                    // Only cancellation of the host's token ends the loop here; an
                    // OperationCanceledException without it is handled as a failure below.
                    break;
                }
                catch (Exception ex)
                {
                    logger.LogError(ex, "Planner of tenant '{Organization}' failed; restarting in {Delay}.", organization, PlannerRestartDelay);
                }

                try
                {
                    // Reached after a failure and after a normal return alike, so a planner that
                    // finishes is started again a minute later.
                    await Task.Delay(PlannerRestartDelay, cancellationToken);
                }
                catch (OperationCanceledException)
                {
                    break;
                }
            }
        }
    }
}
