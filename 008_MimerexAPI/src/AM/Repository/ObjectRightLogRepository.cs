/*
 * Appends one NodeRightLog audit row per Write call by inserting the model through Dapper.Contrib
 * on the connection and transaction of a scope opened for that call.
 */
using Mimerex.API.Common.Model.Database;
using Mimerex.API.Common.Repository;
using Mimerex.Context.DB;
using Dapper.Contrib.Extensions;
using Mimerex.API.AM.Repository.Interfaces;

namespace Mimerex.API.AM.Repository
{
    internal class ObjectRightLogRepository : RepositoryBase, IObjectRightLogRepository
    {
        public ObjectRightLogRepository(IDbContext dbContext) : base(dbContext)
        {

        }

        public void Write(NodeRightLog model)
        {
            Log.Trace("Write");

            using var scope = dbContext.GetScope();

            scope.Connection.Insert(model, scope.Transaction);
        }
    }
}
