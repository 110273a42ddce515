/*
 * Microsoft Entra tenant queries: whether a feature is enabled, the tenant string used for login,
 * and all tenants.
 */
using Mimerex.API.Common;
using Mimerex.API.Common.Model.Database;
using System.Collections.Generic;

namespace Mimerex.Service.Services;

public interface IMSEntraTenantService
{
    bool IsFeatureEnabled(MSEntraTenant.Feature feature);
    string GetForLogin();
    IEnumerable<AzureAdTenant> GetAll();
}
