/*
 * Writes one HdSectionRightsLog record per call, inserting the model with Dapper.Contrib on a
 * connection scope from the injected database context and using the scope's transaction.
 */
using Dapper;
using Mimerex.API.SD.Repository.Interfaces;
using Mimerex.Context.DB;
using Mimerex.API.Common.Repository;
using Mimerex.API.Common.Model.Database;
using Dapper.Contrib.Extensions;

namespace Mimerex.API.SD.Repository
{
    internal class HdSectionRightsLogRepository : RepositoryBase, IHdSectionRightsLogRepository
    {
        public HdSectionRightsLogRepository(IDbContext dbContext) : base(dbContext) { }

        public void Write(HdSectionRightsLog model)
        {
            Log.Trace("Write");
            using (IConnectionScope scope = dbContext.GetScope())
                scope.Connection.Insert(model, scope.Transaction);
        }
    }
}
