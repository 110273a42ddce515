/*
 * Stores and looks up Azure AD tenant records. Creation rejects a tenant without an id or name
 * before touching the database, and lookups go by the Entra tenant id.
 */
using System;
using Mimerex.API.Common.Model.Database;
using Mimerex.Context.DB;
using Mimerex.WebApp.Infrastructure.Data;
using Mimerex.WebApp.Repository.Common.Interfaces;
using Dapper;
using Dapper.Contrib.Extensions;

namespace Mimerex.WebApp.Repository.Common
{
    public class TenantRepository : ITenantRepository
    {
        private IDbContext dbContext;

        public TenantRepository(IDbContext dbContext)
        {
            this.dbContext = dbContext;
        }

        /// <summary>
        /// Throws ArgumentException when AzureTenantId or Name is null, empty or whitespace.
        /// Otherwise it returns the new row's identity.
        /// </summary>
        public int Create(AzureAdTenant tenant)
        {
            if (string.IsNullOrWhiteSpace(tenant.AzureTenantId))
                throw new ArgumentException($"'{nameof(tenant.AzureTenantId)}' cannot be empty.", nameof(tenant.AzureTenantId));

            if (string.IsNullOrWhiteSpace(tenant.Name))
                throw new ArgumentException($"'{nameof(tenant.Name)}' cannot be empty.", nameof(tenant.Name));

            using (var scope = ConnectionScope.Get())
            {
                // Contrib Insert returns the generated key as a long, which is narrowed to int.
                var id = scope.Connection.Insert(tenant, transaction: scope.Transaction);
                return (int)id;
            }
        }

        public AzureAdTenant GetByEntraId(string entraTenantId)
        {
            using (var scope = ConnectionScope.Get())
            {
                // Returns null when no tenant has this id.
                return scope.Connection.QueryFirstOrDefault<AzureAdTenant>("select top 1 * from AzureAdTenant where AzureTenantId  = @entraTenantId", new { entraTenantId }, scope.Transaction);
            }
        }
    }
}
