using Mimerex.API.Common.Service.Interfaces;
using Mimerex.RestApi.Services.Common.Interfaces;

namespace Mimerex.RestApi.Services.Common;

/// <summary>
/// Per-tenant diagnostics of the REST API: the tenant's diagnostics logger that 008's tenant log
/// service keeps.
/// </summary>
public class TenantService : BaseService, ITenantService
{
    private readonly ITenantLogService tenantLogService;

    public TenantService(ITenantLogService tenantLogService)
    {
        this.tenantLogService = tenantLogService;
    }

    public NLog.ILogger GetDiagnosticsLogger() => tenantLogService.GetDiagnosticsLogger();
}
