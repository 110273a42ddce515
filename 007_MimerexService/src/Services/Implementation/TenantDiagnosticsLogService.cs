/*
 * Supplies the NLog logger used for tenant diagnostics. Where that logger comes from depends on
 * whether the library's service provider has been set.
 */
using Mimerex.API.Common.Service;
using Mimerex.API.Setting;
using Microsoft.Extensions.Logging;

namespace Mimerex.Service.Services.Implementation
{
    public class TenantDiagnosticsLogService : ServiceBase, ITenantDiagnosticsLogService
    {
        private readonly ITenantLogService tenantLogService;

        public TenantDiagnosticsLogService(
            ILogger<TenantDiagnosticsLogService> logger,
            ITenantLogService tenantLogService) : base(logger)
        {
            this.tenantLogService = tenantLogService;
        }

        public NLog.ILogger GetDiagnosticsLogger()
        {
            // With no service provider, the logger is fetched from NLog directly by the tenant
            // diagnostics logger name. Otherwise the tenant log service hands out its own
            // diagnostics logger.
            return LibraryLifecycle.ServiceProvider == null
                ? NLog.LogManager.GetLogger(tenantLogService.GetTenantDiagnosticsLoggerName())
                : tenantLogService.GetDiagnosticsLogger();
        }
    }
}
