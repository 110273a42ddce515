/*
 * Declares a lookup of the stored Azure tenant id, possibly null.
 */
namespace Mimerex.Service.Repository
{
    public interface IAzureAdTenantRepository
    {
        string? GetTenantId();
    }
}
