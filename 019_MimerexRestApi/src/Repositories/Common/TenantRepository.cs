/*
 * Finds a tenant id by its SCIM secret token hash, comparing without regard to letter case and
 * returning null when no tenant matches.
 */
using System.Threading.Tasks;
using Mimerex.Context.DB;
using Mimerex.RestApi.Repositories.Common.Interfaces;
using Dapper;

namespace Mimerex.RestApi.Repositories.Common
{
    public class TenantRepository : BaseRepository, ITenantRepository
    {
        public TenantRepository(IDbContext dbContext) : base(dbContext)
        {
        }

        public async Task<int?> GetTenantIdBySecret(string secretHash)
        {
            using (var scope = dbContext.GetScope())
            {
                // nameof keeps the @secretHash parameter name in step with the anonymous object
                // below. lower() on both sides makes "AB12" match "ab12".
                const string GetTenantIdSql = $"select id from AzureAdTenant where lower(ScimSecretTokenHash) = lower(@{nameof(secretHash)})";

                // ExecuteScalarAsync yields the first column of the first row, or null when no row
                // matches.
                var tenantId = await scope.Connection.ExecuteScalarAsync<int?>(
                    GetTenantIdSql,
                    new { secretHash },
                    scope.Transaction);

                return tenantId;
            }
        }
    }
}
