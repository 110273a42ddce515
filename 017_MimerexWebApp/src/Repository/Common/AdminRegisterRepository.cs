/*
 * Returns the role ids whose RoleBehaviorId is one of three values: the Administrators behavior,
 * the AssetManagementAdministrators behavior, or the literal 8. It reads them through a
 * ConnectionScope opened for this call.
 */
using Mimerex.WebApp.Infrastructure.Data;
using Mimerex.WebApp.Repository.Common.Interfaces;
using Dapper;
using System.Collections.Generic;
using Mimerex.WebApp.Models.Database;

namespace Mimerex.WebApp.Repository.Common
{
    public class AdminRegisterRepository : IAdminRegisterRepository
    {
        #region General
        public IEnumerable<int> GetRoleIdsForAdmin()
        {
            using var scope = ConnectionScope.Get();
            var connection = scope.Connection;

            // buffered: true loads every id into a list before the method returns. The result
            // therefore does not depend on the scope's connection after the using declaration
            // disposes the scope at method exit.
            return connection.Query<int>(@"SELECT iRoleId
                                        FROM tRole r
                                        WHERE r.RoleBehaviorId IN (@admins, @admimAM, @solvers)",
                                    new
                                    {
                                        admins = RoleBehavior.RoleBehaviorId.Administrators,
                                        admimAM = RoleBehavior.RoleBehaviorId.AssetManagementAdministrators,
                                        solvers = 8
                                    },
                                    transaction: scope.Transaction, buffered: true);
        }
        #endregion
    }
}
