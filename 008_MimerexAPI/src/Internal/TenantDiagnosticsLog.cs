using NLog;

using Mimerex.API.Common.Service.Interfaces;
using Mimerex.API.Setting;
using Mimerex.API.Utils;

using ILogger = NLog.ILogger;

namespace Mimerex.API.Internal;

public static class TenantDiagnosticsLog
{
    /// <summary>
    /// Returns the diagnostics logger of the current tenant when the service provider is available,
    /// otherwise falls back to a logger named TenantDiagnosticsLog
    /// </summary>
    public static NLog.ILogger Get()
    {
        // Before the service provider exists, ActionInvoker has nothing to resolve services from,
        // so this returns a plain NLog logger and avoids a failure during startup or shutdown.
        if (LibraryLifecycle.ServiceProvider == null)
        {
            return LogManager.GetLogger("TenantDiagnosticsLog");
        }
        // Once services are available, the logger is supplied per tenant by ITenantLogService.
        return ActionInvoker<ITenantLogService>.InvokeAction(s => s.GetDiagnosticsLogger());
    }
}
