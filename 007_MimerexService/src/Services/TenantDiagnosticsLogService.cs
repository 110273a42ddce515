/*
 * Hands out the NLog logger used for tenant diagnostics messages, such as the per-person failures
 * in the asset check.
 */
using Mimerex.API.Common.Service.Interfaces;
using Mimerex.API.Setting;
using Mimerex.Service.Services.Interfaces;
using Microsoft.Extensions.Logging;
using NLog;

namespace Mimerex.Service.Services
{
    /// <summary>
    /// Encapsulates access to instance of application logger and includes debug log functionality.
    /// </summary>
    public class TenantDiagnosticsLogService : ServiceBase, ITenantDiagnosticsLogService
    {
        private readonly ITenantLogService tenantLogService;

        public TenantDiagnosticsLogService(ILogger<TenantDiagnosticsLogService> logger, ITenantLogService tenantLogService)
            : base(logger)
        {
            this.tenantLogService = tenantLogService;
        }

        public NLog.ILogger GetDiagnosticsLogger() 
        {
            // Without a service provider, the logger is fetched directly from NLog's LogManager
            // under the tenant diagnostics logger name. Otherwise the tenant log service supplies
            // it.
            if (LibraryLifecycle.ServiceProvider == null) 
            {
                return LogManager.GetLogger(tenantLogService.GetTenantDiagnosticsLoggerName());
            }
            return tenantLogService.GetDiagnosticsLogger();
        }
    }
}
