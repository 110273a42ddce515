/*
 * Writes SlaRightsLog entries by inserting each model through Dapper.Contrib on the context
 * scope's connection and transaction.
 */
using Mimerex.API.Common.Model;
using Mimerex.API.Common.Model.Database;
using Mimerex.API.Common.Repository;
using Mimerex.API.SD.Repository.Interfaces;
using Mimerex.Context.DB;
using Dapper.Contrib.Extensions;

namespace Mimerex.API.SD.Repository
{
    internal class SlaRightsLogRepository : RepositoryBase, ISlaRightsLogRepository
    {
        public SlaRightsLogRepository(IDbContext dbContext) : base(dbContext) { }

        /// <summary>
        /// Each call inserts one new row, and nothing is read back or returned.
        /// </summary>
        public void Write(SlaRightsLog model)
        {
            Log.Trace("Write");
            using var sql = dbContext.GetScope();
            sql.Connection.Insert(model, sql.Transaction);
        }
    }
}
