/*
 * Reads registered tenant rows from the AzureAdTenant table. Each call opens its own scope from
 * the shared context and runs inside that scope's transaction.
 */
using Mimerex.API.Common.Model.Database;
using Mimerex.API.Common.Repository.Interfaces;
using Mimerex.Context.DB;
using Dapper;
using Dapper.Contrib.Extensions;
using System.Collections.Generic;

namespace Mimerex.API.Common.Repository
{
    /// <summary>
    /// The class is used to get registered MSEntraTenants
    /// </summary>
    class MSEntraTenantRepository : RepositoryBase, IMSEntraTenantRepository
    {
        public MSEntraTenantRepository(IDbContext dbContext) : base(dbContext)
        {
        }

        public IEnumerable<AzureAdTenant> GetAll()
        {
            using var scope = dbContext.GetScope();
            return scope.Connection.Query<AzureAdTenant>("SELECT * FROM AzureAdTenant", transaction: scope.Transaction);
        }

        public AzureAdTenant GetById(int id)
        {
            using var scope = dbContext.GetScope();
            // Dapper.Contrib Get looks up the row by the type's key and returns null when none
            // exists.
            return scope.Connection.Get<AzureAdTenant>(id, scope.Transaction);
        }
    }
}
