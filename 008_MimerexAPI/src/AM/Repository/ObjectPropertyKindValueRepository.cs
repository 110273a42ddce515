/*
 * Reads and inserts rows of tblKindValue through Dapper, each call opening its own scope from the
 * injected database context and passing that scope's transaction. Values are fetched either for
 * one kind id or for the kind with a given code, and new values are inserted as a batch.
 */
using Mimerex.API.AM.Repository.Interfaces;
using Mimerex.API.Common.Model.Database;
using Mimerex.API.Common.Repository;
using Mimerex.Context.DB;
using Dapper;
using Dapper.Contrib.Extensions;
using System.Collections.Generic;

namespace Mimerex.API.AM.Repository
{
    internal class ObjectPropertyKindValueRepository : RepositoryBase, IObjectPropertyKindValueRepository
    {
        public ObjectPropertyKindValueRepository(IDbContext dbContext) : base(dbContext) {}

        public IEnumerable<tblKindValue> GetValuesByKindCode(tblKind.KindCode kindCode)
        {
            Log.Trace("{KindCode}", kindCode);
            using var scope = dbContext.GetScope();
            // The join to tblKind lets callers filter by kind code instead of kind id; the enum is
            // cast to int to match intKindCode.
            return scope.Connection.Query<tblKindValue>(@"
                    select kv.*
                    from tblKindValue kv
                    inner join tblKind k on kv.lintKindId = k.intKindId
                    where k.intKindCode = @kindCode",
                new { kindCode = (int)kindCode }, scope.Transaction);
        }

        public IEnumerable<tblKindValue> GetByKindId(int kindId)
        {
            Log.Trace("{KindId}", kindId);
            using var scope = dbContext.GetScope();
            return scope.Connection.Query<tblKindValue>(@"
                    select 
                        *
                    from tblKindValue
                    where lintKindId = @kindId",
                new { kindId = kindId }, scope.Transaction);
        }

        public void InsertValues(IEnumerable<tblKindValue> values)
        {
            Log.Trace("");
            using var scope = dbContext.GetScope();
            // Dapper.Contrib inserts each element of the sequence; the returned count is
            // discarded.
            scope.Connection.Insert(values, scope.Transaction);
        }
    }
}
