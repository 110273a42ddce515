using Mimerex.API.Common;
using Mimerex.API.Common.Model.Database;

namespace Mimerex.API.Utils;

/// <summary>
/// Reads a tenant's feature setting: the bool property named as the feature.
/// </summary>
public static class AzureAdTenantExtensions
{
    /// <summary>
    /// The tenant's setting for the feature; false when the tenant has no such setting.
    /// </summary>
    public static bool GetSettingByFeature(this AzureAdTenant tenant, MSEntraTenant.Feature feature)
    {
        var property = tenant.GetType().GetProperty(feature.ToString());
        return property?.GetValue(tenant) is bool enabled && enabled;
    }
}
