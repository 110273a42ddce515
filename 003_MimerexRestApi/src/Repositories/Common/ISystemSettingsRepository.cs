/*
 * Synchronous reads of two string settings: database version and tenant id.
 */
namespace Mimerex.Rest.Api.Repositories.Common
{
    public interface ISystemSettingsRepository
    {
        string GetDbVersion();
        string GetAzureTenantId();
    }
}
