using System.Threading.Tasks;
using Mimerex.Context.DB;
using Dapper;

namespace Mimerex.RestApi.Repositories.Common.Implementation;

public class TenantRepository : BaseRepository, ITenantRepository
{
	public TenantRepository(IDbContext dbContext) : base(dbContext)
    { }

    /// <summary>
    /// Retrieves a tenant id from the database based on the provided SCIM secret token hash. The method returns
    /// a tenant id if a match is found, otherwise it returns null.
    /// </summary>
	public async Task<int?> GetTenantIdBySecret(string secretHash)
	{
		using (var scope = dbContext.GetScope())
		{
			// Both sides are lower-cased, so a hash matches regardless of hex letter case. With
			// several matching tenants, the first row's id is returned.
			var tenantId = await scope.Connection.ExecuteScalarAsync<int?>("select id from AzureAdTenant where lower(ScimSecretTokenHash) = lower(@secretHash)",
				new { secretHash }, scope.Transaction);

			// Null when no tenant matches.
			return tenantId;
        }
	}
}
