/*
 * Reads AzureAdTenant rows, either all of them with a plain query or one by key through
 * Dapper.Contrib's Get, each inside its own scope from the db context and on that scope's
 * transaction.
 */
using Mimerex.API.Common.Model.Database;
using Mimerex.Context.DB;
using Dapper;
using Dapper.Contrib.Extensions;
using System.Collections.Generic;

namespace Mimerex.API.Common.Repository.Implementation
{
    internal class MSEntraTenantRepository : RepositoryBase, IMSEntraTenantRepository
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
            // Contrib's Get looks the row up by the entity's key property and returns null when no
            // row matches.
            return scope.Connection.Get<AzureAdTenant>(id, transaction: scope.Transaction);
        }
    }
}
