/*
 * Declares the same three setting reads as the settings repository interface.
 */
namespace Mimerex.RestApi.Services.Common.Interfaces;

public interface ISystemSettingsService
{
    public string GetDbVersion();
    public string GetAzureTenantId();
    public int GetDbLocaleId();
}
