/*
 * Declares synchronous reads of the database version, tenant id and locale id.
 */
namespace Mimerex.RestApi.Repositories.Common.Interfaces;

public interface ISystemSettingsRepository
{
    public string GetDbVersion();
    public string GetAzureTenantId();
    public int GetDbLocaleId();
}
