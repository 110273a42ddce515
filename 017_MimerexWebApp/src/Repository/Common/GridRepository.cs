/*
 * Reads shared grid views through Dapper on ConnectionScope's connection and transaction, skipping
 * any view marked Removed. GetAllSharedViews returns full rows plus the owner's display name,
 * while GetAllSharedViewsForUser returns only the ids that one person can see.
 */
using Mimerex.WebApp.Infrastructure.Data;
using Mimerex.WebApp.Models.Database;
using Mimerex.WebApp.Repository.Common.Interfaces;
using Dapper;
using System.Collections.Generic;

namespace Mimerex.WebApp.Repository.Common;

public class GridRepository : IGridRepository
{

    public List<SharedViewExtended> GetAllSharedViews()
    {
        using (ScopeInfo scope = ConnectionScope.Get())
        {
            // The inner join to tPerson leaves out any view whose owner has no person row.
            var sql = @"
	                    select sw.*, p.sPerson as OwnerPersonName 
                        from SharedView sw 
                        join tPerson p on p.iPersonId = sw.OwnerPersonId
                        where sw.Removed is null";

            return scope.Connection.Query<SharedViewExtended>(sql, null, scope.Transaction).AsList();
        }
    }

    public List<int> GetAllSharedViewsForUser(int personId)
    {
        using (ScopeInfo scope = ConnectionScope.Get())
        {
            // A person sees a view they received directly, received through a recipient role they
            // belong to, or own. UNION merges the ids so a view reached by several paths appears
            // once.
            var sql = @"
                    select sw.id
                    from SharedView sw 
                    join SharedViewRecipient swg on sw.id = swg.SharedViewId 
                    left join tRolePerson rp on swg.RoleId = rp.liRolePersonRoleId
                    where (rp.liRolePersonPersonId = @personId or swg.PersonId = @personId)
	                    and sw.Removed is null

                    union 

                    select sw.id
                    from SharedView sw 
                    where sw.OwnerPersonId = @personId
	                    and sw.Removed is null";

            return scope.Connection.Query<int>(sql, new { personId }, scope.Transaction).AsList();
        }
    }
}
