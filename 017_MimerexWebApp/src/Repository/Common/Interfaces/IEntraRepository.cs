/*
 * Declares Entra tenant management: creating, renaming and removing tenants, feature switches,
 * SCIM token updates, disabling users, clearing tenant ids from groups, and lookups. SetFeature
 * and SetFeatureAndDisableForOthers take a database column name as a string; TenantIdAlreadyExists
 * takes a nullable id.
 */
using Mimerex.API.Common.Model.Database;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Mimerex.WebApp.Repository.Common.Interfaces;

public interface IEntraRepository
{
    int Create(AzureAdTenant model);
    void DisableUsers(IEnumerable<int> ids);
    AzureAdTenant GetById(int id);
    int GetEntraTenantsCount();
    void Remove(IEnumerable<int> ids);
    void RemoveTenantIdFromGroups(IEnumerable<int> tenantIds);
    void Rename(int value, string name);
    void SetFeature(int id, string dbColumn, bool isEnabled);
    bool TenantIdAlreadyExists(int? id, string tenantId);
    void UpdateScimSecretToken(int id, string tokenHash, DateTime generated);
    Task<int?> GetDefaultTenantIdAsync(CancellationToken cancellationToken);
    void SetFeatureAndDisableForOthers(int id, string dbColumn, bool isEnabled);
}
