using Mimerex.API.Common.Model.Database;
using Mimerex.WebApp.Infrastructure.Data;
using Mimerex.WebApp.Repository.Common.Interfaces;
using Dapper;
using Dapper.Contrib.Extensions;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Mimerex.WebApp.Repository.Common
{
    public class EntraRepository : IEntraRepository
    {
        public int Create(AzureAdTenant model)
        {
            using (ScopeInfo scope = ConnectionScope.Get())
            {
                return (int)scope.Connection.Insert(model, scope.Transaction);
            }
        }

        public void DisableUsers(IEnumerable<int> ids)
        {
            var sql = @"update tPerson set bPersonAccountDisabled = 1, AzureAdTenantId = null where AzureAdTenantId in @ids";
            using (ScopeInfo scope = ConnectionScope.Get())
            {
                scope.Connection.Execute(sql, new { ids }, scope.Transaction);
            }
        }

        public void RemoveTenantIdFromGroups(IEnumerable<int> tenantIds)
        {
            var sql = @"update tRole set AzureAdTenantId = null where AzureAdTenantId in @tenantIds";
            using (ScopeInfo scope = ConnectionScope.Get())
            {
                scope.Connection.Execute(sql, new { tenantIds }, scope.Transaction);
            }
        }

        public AzureAdTenant? GetById(int id)
        {
            var sql = @"select * from AzureAdTenant where id = @id";
            using (ScopeInfo scope = ConnectionScope.Get())
            {
                return scope.Connection.QueryFirstOrDefault<AzureAdTenant>(sql, new { id }, scope.Transaction);
            }
        }

        public int GetEntraTenantsCount()
        {
            var sql = @"SELECT COUNT(*) [Count] FROM AzureAdTenant";
            using (ScopeInfo scope = ConnectionScope.Get())
            {
                return scope.Connection.QueryFirstOrDefault<int>(sql, null, scope.Transaction);
            }
        }

        public void Remove(IEnumerable<int> ids)
        {
            var sql = @"delete AzureAdTenant where id in @ids";
            using (ScopeInfo scope = ConnectionScope.Get())
            {
                scope.Connection.Execute(sql, new { ids }, scope.Transaction);
            }
        }

        public void Rename(int id, string name)
        {
            var sql = @"update AzureAdTenant set Name = @name where id = @id";
            using (ScopeInfo scope = ConnectionScope.Get())
            {
                scope.Connection.Execute(sql, new { id, name }, scope.Transaction);
            }
        }

        public void SetFeature(int id, string dbColumn, bool isEnabled)
        {
            var sql = @$"update AzureAdTenant set [{dbColumn?.Replace("]", "]]")}] = @isEnabled where id = @id";
            using (ScopeInfo scope = ConnectionScope.Get())
            {
                scope.Connection.Execute(sql, new { id, isEnabled }, scope.Transaction);
            }
        }

        public void SetFeatureAndDisableForOthers(int id, string dbColumn, bool isEnabled)
        {
            var column = $"[{dbColumn?.Replace("]", "]]")}]";
            var sql = @$"update AzureAdTenant set {column} = ~@isEnabled where id <> @id and {column} = @isEnabled
update AzureAdTenant set {column} = @isEnabled where id = @id";
            using (ScopeInfo scope = ConnectionScope.Get())
            {
                scope.Connection.Execute(sql, new { id, isEnabled }, scope.Transaction);
            }
        }

        public bool TenantIdAlreadyExists(int? id, string tenantId)
        {
            var sql = @"select TOP 1 1 from AzureAdTenant where AzureTenantId = @tenantId and (@id is null or id != @id)";
            using (ScopeInfo scope = ConnectionScope.Get())
            {
                return scope.Connection.QueryFirstOrDefault<bool>(sql, new { id, tenantId }, scope.Transaction);
            }
        }

        public void UpdateScimSecretToken(int id, string tokenHash, DateTime generated)
        {
            var sql = "UPDATE AzureAdTenant SET ScimSecretTokenHash = @tokenHash, ScimSecretTokenHashLastGenerated = @generated WHERE id = @id";

            using (ScopeInfo scope = ConnectionScope.Get())
            {
                scope.Connection.Execute(sql, new { id, tokenHash, generated }, scope.Transaction);
            }
        }

        public async Task<int?> GetDefaultTenantIdAsync(CancellationToken cancellationToken)
        {
            var sql = "select top 1 id from AzureAdTenant";
            using var scope = ConnectionScope.Get();
            var id = await scope.Connection.QueryFirstOrDefaultAsync<int?>(new CommandDefinition(sql, transaction: scope.Transaction, cancellationToken: cancellationToken));
            return id;
        }
    }
}
