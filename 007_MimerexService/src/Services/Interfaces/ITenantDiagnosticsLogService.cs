/*
 * Provides an NLog logger for the tenant diagnostics log.
 */
using NLog;

namespace Mimerex.Service.Services.Interfaces
{
    public interface ITenantDiagnosticsLogService
    {
        NLog.ILogger GetDiagnosticsLogger();
    }
}
