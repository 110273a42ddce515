/*
 * The same two synchronous string setting reads as ISystemSettingsRepository.
 */
namespace Mimerex.Rest.Api.Services.Common
{
    public interface ISystemSettingsService
    {
        string GetDbVersion();
        string GetAzureTenantId();
    }
}
