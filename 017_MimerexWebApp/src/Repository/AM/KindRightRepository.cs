/*
 * Reads and writes KindRight rows with Dapper, opening a ConnectionScope in each method and
 * passing its Transaction to every command. Single-row reads and writes use the Dapper.Contrib
 * entity mapping, while the deletes and the default-rights setup run raw SQL keyed on a kind id or
 * a set of row ids.
 */
using Mimerex.API.Common.Model.Database;
using Mimerex.WebApp.Infrastructure.Data;
using Mimerex.WebApp.Repository.AM.Interfaces;
using Dapper;
using Dapper.Contrib.Extensions;
using System.Collections.Generic;

namespace Mimerex.WebApp.Repository.AM;

public class KindRightRepository : IKindRightRepository {
    public KindRight GetById(int id) {
        using (var scope = ConnectionScope.Get()) {
            return scope.Connection.Get<KindRight>(id, scope.Transaction);
        }
    }
    public void Create(KindRight dbModel) {
        using (var scope = ConnectionScope.Get()) {
            scope.Connection.Insert(dbModel, scope.Transaction);
        }
    }
    public void Update(KindRight dbModel) {
        using (var scope = ConnectionScope.Get()) {
            scope.Connection.Update(dbModel, scope.Transaction);
        }
    }
    public void DeleteAllRightsForKind(int kindId) {
        using (var scope = ConnectionScope.Get()) {
            // Removes every right row of the kind, whatever its role or class.
            scope.Connection.Execute("DELETE FROM KindRight WHERE KindId = @kindId", new { kindId }, scope.Transaction);
        }
    }

    public void DeleteBulk(IEnumerable<int> ids) {
        using (var scope = ConnectionScope.Get()) {
            // Dapper expands the ids sequence into one parameter per id for the IN list.
            scope.Connection.Execute("delete KindRight where id in @ids", new { ids }, scope.Transaction);
        }
    }

    public void InsertDefaultValuesForNewKind(int kindId) {
        using (var scope = ConnectionScope.Get()) {
            // Adds two rows for the kind with no class. The role whose RoleBehaviorId is 17 gets
            // CanRead 1 and CanModify NULL, and the role with 18 gets both set to 1. If no such
            // role exists, the subquery leaves RoleId NULL.
            scope.Connection.Execute(@"insert into KindRight(KindId,RoleId,ClassId,CanRead,CanModify) values (@kindId, (select iRoleId from tRole where RoleBehaviorId = 17), NULL, 1, NULL); 
                                                       insert into KindRight(KindId,RoleId,ClassId,CanRead,CanModify) values (@kindId, (select iRoleId from tRole where RoleBehaviorId = 18), NULL, 1, 1)",
                                                           new {
                                                               kindId,
                                                               roleReadBehaviorId = 17,
                                                               roleModifyBehaviorId = 18
                                                           }, scope.Transaction);
        }
    }
}
