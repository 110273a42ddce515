/*
 * Reads and inserts the values (tblKindValue rows) that belong to property kinds. Each method runs
 * its Dapper call on the connection and transaction of a scope opened from the shared context.
 */
using Mimerex.API.Common.Model.Database;
using Mimerex.API.Common.Repository;
using Mimerex.API.Common.Repository.Implementation;
using Mimerex.Context.DB;
using Dapper;
using Dapper.Contrib.Extensions;
using System.Collections.Generic;

namespace Mimerex.API.AM.Repository.Implementation
{
    internal class ObjectPropertyKindValueRepository : RepositoryBase, IObjectPropertyKindValueRepository
    {
        public ObjectPropertyKindValueRepository(IDbContext dbContext) : base(dbContext)
        {
        }

        /// <summary>
        /// Joins values to their kind so that callers can select by kind code instead of id; the
        /// code is cast to int to match intKindCode.
        /// </summary>
        public IEnumerable<tblKindValue> GetValuesByKindCode(tblKind.KindCode kindCode)
        {
            Log.Trace("{KindCode}", kindCode);
            using (var scope = dbContext.GetScope())
            {
                return scope.Connection.Query<tblKindValue>(@"
                    select kv.*
                    from tblKindValue kv
                    inner join tblKind k on kv.lintKindId = k.intKindId
                    where k.intKindCode = @kindCode", new { kindCode = (int)kindCode}, scope.Transaction);
            }
        }

        /// <summary>
        /// Returns every value row of one kind, or an empty sequence when the id has none.
        /// </summary>
        public IEnumerable<tblKindValue> GetByKindId(int kindId)
        {
            Log.Trace("{KindId}", kindId);
            using (var scope = dbContext.GetScope())
            {
                return scope.Connection.Query<tblKindValue>(@"
                    select 
                        *
                    from tblKindValue
                    where lintKindId = @kindId", new { kindId}, scope.Transaction);
            }
        }

        public void InsertValues(IEnumerable<tblKindValue> values)
        {
            Log.Trace("");
            using (var scope = dbContext.GetScope())
            {
                // Dapper.Contrib inserts each element of the sequence as its own row, all inside
                // the scope's transaction.
                scope.Connection.Insert(values, scope.Transaction);
            }
        }
    }
}
