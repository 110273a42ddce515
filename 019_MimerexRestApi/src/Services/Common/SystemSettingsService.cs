using Mimerex.RestApi.Repositories.Common.Interfaces;
using Mimerex.RestApi.Services.Common.Interfaces;

namespace Mimerex.RestApi.Services.Common;

/// <summary>
/// The database's version, locale and Entra tenant, read through the system settings repository.
/// </summary>
public class SystemSettingsService : BaseService, ISystemSettingsService
{
    private readonly ISystemSettingsRepository systemSettingsRepository;

    public SystemSettingsService(ISystemSettingsRepository systemSettingsRepository)
    {
        this.systemSettingsRepository = systemSettingsRepository;
    }

    public string GetDbVersion() => systemSettingsRepository.GetDbVersion();

    public string GetAzureTenantId() => systemSettingsRepository.GetAzureTenantId();

    public int GetDbLocaleId() => systemSettingsRepository.GetDbLocaleId();
}
