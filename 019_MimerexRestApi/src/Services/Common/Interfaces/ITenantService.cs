/*
 * Declares obtaining an NLog logger for diagnostics.
 */
using NLog;

namespace Mimerex.RestApi.Services.Common.Interfaces;

public interface ITenantService
{
    NLog.ILogger GetDiagnosticsLogger();
}
