/*
 * Declares a lookup of a tenant id by secret hash, with a nullable result.
 */
namespace Mimerex.RestApi.Repositories.Common.Interfaces;

public interface ITenantRepository
{    
    Task<int?> GetTenantIdBySecret(string secretHash);
}
