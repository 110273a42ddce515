/*
 * Declares reads of AzureAdTenant records, either all at once or by id.
 */
using Mimerex.API.Common.Model.Database;

namespace Mimerex.API.Common.Repository.Interfaces
{
    interface IMSEntraTenantRepository
    {
        IEnumerable<AzureAdTenant> GetAll();
        AzureAdTenant GetById(int id);
    }
}
