/*
 * Maintains the value list of a kind in tblKindValue through Dapper, each method opening a
 * ConnectionScope and passing its Transaction.
 */
using System.Collections.Generic;

using Dapper;
using Dapper.Contrib.Extensions;

using Mimerex.WebApp.Infrastructure.Data;
using Mimerex.WebApp.Repository.AM.Interfaces;
using Mimerex.API.Common.Model.Database;

namespace Mimerex.WebApp.Repository.AM;

public class KindValueRepository : IKindValueRepository {
    public void DeleteValues(int kindId) {
        using (var scope = ConnectionScope.Get()) {
            // Only rows without a KindValueBehaviorId are deleted, so values carrying a behavior
            // id stay with the kind.
            scope.Connection.Execute(@"delete from tblKindValue where lintKindId = @kindId and KindValueBehaviorId is null", new { kindId }, scope.Transaction);
        }
    }
    public IEnumerable<tblKindValue> GetValueListValues(int kindId) {
        using (var scope = ConnectionScope.Get()) {
            // Returns every row of the kind, including the rows with a behavior id that
            // DeleteValues keeps.
            return scope.Connection.Query<tblKindValue>(@"
                    select * from tblKindValue where lintKindId = @kindId", new { kindId }, scope.Transaction);
        }
    }
    /// <summary>
    /// The insert runs within the current scope's transaction.
    /// </summary>
    public void InsertValue(tblKindValue value) {
        using (var scope = ConnectionScope.Get()) {
            scope.Connection.Insert(value, scope.Transaction);
        }
    }
}
