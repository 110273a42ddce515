/*
 * Reads AzureAdTenant records by id, all at once or by MSEntraTenant.Feature. It checks whether a
 * feature is enabled, either globally or for one tenant id.
 */
using Mimerex.API.Common.Model.Database;
using System.Collections.Generic;

namespace Mimerex.API.Common.Service.Interfaces;

public interface IMSEntraTenantService
{
    AzureAdTenant GetById(int tenantId);
    string GetForLogin();
    bool IsFeatureEnabled(MSEntraTenant.Feature feature);
    bool IsFeatureEnabled(MSEntraTenant.Feature feature, int tenantId);
    IEnumerable<AzureAdTenant> GetAll();
    IEnumerable<AzureAdTenant> GetByFeature(MSEntraTenant.Feature feature);
}
