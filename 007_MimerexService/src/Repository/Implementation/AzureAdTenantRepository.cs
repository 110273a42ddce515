/*
 * Reads the Azure AD tenant id from the AzureAdTenant table over the connection scope supplied by
 * the context, and disposes that scope when the method returns.
 */
using Mimerex.Asset.Lib.Repository;
using Mimerex.Context;
using Dapper;
using Microsoft.Extensions.Logging;

namespace Mimerex.Service.Repository.Implementation
{
    public class AzureAdTenantRepository : RepositoryBase, IAzureAdTenantRepository
    {
        public AzureAdTenantRepository(ILogger<AzureAdTenantRepository> logger) : base(logger)
        {
        }

        public string? GetTenantId()
        {
            using var connScope = MimerexContext.GetConnectionScope();

            // The scope's transaction is passed so the query joins it; Dapper yields null when no
            // row exists.
            return connScope.Connection.ExecuteScalar<string>($"SELECT TOP 1 AzureTenantId FROM AzureAdTenant", transaction: connScope.Transaction);
        }
    }
}
