/*
 * Exposes the Entra client id, read from a database property, and the tenant id. The tenant id is
 * taken from the AAD_TenantId setting, or else from MSEntraTenant.GetForLogin, and is cached under
 * a fixed key. Authentication counts as enabled only when both ids are non-empty. Init must run
 * before TenantId is first computed, because the lookup reads the configuration that Init stores.
 */
using Mimerex.API.Common;
using Mimerex.API.Common.Model.Database;
using Mimerex.API.Utils;
using Microsoft.Extensions.Configuration;

namespace Mimerex.CustomApps.WebService.AAD;

public static class AADConfig
{
    private static IConfiguration _configuration;

    public static bool AADAuthEnabled => !string.IsNullOrEmpty(ClientId) && !string.IsNullOrEmpty(TenantId);
    public static string ClientId => DbProperty.AzureApplicationId;

    public static string TenantId => CacheUtil.GetOrCreateCachedItem(
        "AAD_TenantIdCache",
        () =>
        {
            var tenantIdString = _configuration[ConfigurationNames.TenantId] ?? string.Empty;
            if (!string.IsNullOrWhiteSpace(tenantIdString)) return tenantIdString;
            return MSEntraTenant.GetForLogin();
        },
        10);

    public static void Init(IConfiguration configuration)
    {
        _configuration = configuration;
    }

    private static class ConfigurationNames
    {
        public const string TenantId = "AAD_TenantId";
    }
}
