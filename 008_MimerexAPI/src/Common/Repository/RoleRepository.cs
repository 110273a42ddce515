/*
 * Reads and writes role data with Dapper: roles, role-in-role links (tRoleRole), person membership
 * rows (tRolePerson), membership audit rows, and role-linked tickets, data queries and people.
 * Every method opens a scope from the shared dbContext, runs one SQL batch on scope.Connection and
 * passes scope.Transaction with each command. Methods that change role-in-role links write the
 * RoleMembershipLog row in the same batch, before the change, so the audit query can still see the
 * state it depends on.
 */
using Mimerex.API.Common.Model.Database;
using Mimerex.API.Common.Repository.Interfaces;
using Mimerex.Context.DB;
using Dapper;

namespace Mimerex.API.Common.Repository;

/// <summary>
/// Repository over tRole and its link tables; the dbContext field and the Create/Update helpers
/// come from RepositoryBase.
/// </summary>
internal class RoleRepository : RepositoryBase, IRoleRepository
{
    public RoleRepository(IDbContext dbContext) : base(dbContext)
    {
    }

    /// <summary>
    /// Returns false for a null id without touching the database.
    /// </summary>
    public bool Exists(int? roleId)
    {
        Log.Trace("{RoleId}", roleId);
        if (!roleId.HasValue)
            return false;

        using (var scope = dbContext.GetScope())
        {
            // TOP 1 1 yields 1 when a row exists and null when none does, so the comparison with 1
            // turns the result into a bool.
            return scope.Connection.QuerySingleOrDefault<int?>("select TOP 1 1 from tRole where iRoleId = @roleId",
                new { roleId },
                scope.Transaction) == 1;
        }
    }

    public tRole GetById(int roleId)
    {
        Log.Trace("{RoleId}", roleId);
        using (var scope = dbContext.GetScope())
        {
            // Returns null when no role has the id; Dapper's QuerySingleOrDefault throws if more
            // than one row comes back.
            return scope.Connection.QuerySingleOrDefault<tRole>("select * from tRole where iRoleId = @roleId", new { roleId }, scope.Transaction);
        }
    }

    public tRole? GetByAzureObjectId(string azureAdObjectId)
    {
        Log.Trace("{AzureAdObjectId}", azureAdObjectId);
        using (var scope = dbContext.GetScope())
        {
            // The lookup key is the role's AzureAdObjectId column; a missing match gives null.
            return scope.Connection.QuerySingleOrDefault<tRole?>("select * from tRole where AzureAdObjectId = @azureAdObjectId", new { azureAdObjectId }, scope.Transaction);
        }
    }

    public tRole GetEveryone()
    {
        Log.Trace("");
        using (var scope = dbContext.GetScope())
        {
            // Expects at most one role flagged bRoleEveryone; Dapper throws if the query returns
            // several.
            return scope.Connection.QuerySingleOrDefault<tRole>("select * from tRole where bRoleEveryone = 1", null, scope.Transaction);
        }
    }

    public IEnumerable<tRole> GetAll()
    {
        Log.Trace("");
        using (var scope = dbContext.GetScope())
        {
            return scope.Connection.Query<tRole>("SELECT * FROM tRole", null, scope.Transaction);
        }
    }

    public void Create(tRole role)
    {
        Log.Trace("");
        base.Create(role);
    }

    public void Update(tRole role)
    {
        Log.Trace("");
        base.Update(role);
    }

    /// <summary>
    /// A role counts as deletable only when the summed count over all seven subqueries is zero. Any
    /// reference from alert rules, SLA receivers, approval schema items, transfer-confirm rules or
    /// document folder rights blocks it. So does the role having RoleBehaviorId other than 1, or
    /// being the everyone role. Example: two SamAlertRule rows plus zero elsewhere sum to 2, so the
    /// method returns false.
    /// </summary>
    public bool CanBeDeleted(int roleId)
    {
        Log.Trace("{RoleId}", roleId);
        using (var scope = dbContext.GetScope())
        {
            return scope.Connection.QuerySingleOrDefault<int?>(@"select sum(t.cnt) cnt 
                        from(
                            select count(1) cnt from SamAlertRule where AlertRoleId = @roleId
                            union all
                            select count(1) cnt from SlaAlertRuleReceiver where RoleId = @roleId
                            union all
                            select count(1) cnt from tApprovalSchemaItem where liApprovalSchemaItemAuthorityRoleId = @roleId
                            union all
                            select count(1) cnt from TransferConfirmAlertRule where AlertRoleId = @roleId
                            union all
                            select count(1) cnt from tRole where iRoleId = @roleId and RoleBehaviorId <> 1
	                        union all
                            select count(1) cnt from tRole where iRoleId = @roleId and bRoleEveryone = 1
                            union all
                            select count(1) cnt from DocumentFolderRight where RoleId = @roleId
                        ) t", new { roleId }, scope.Transaction) == 0;
        }
    }

    /// <summary>
    /// Clears every membership the role takes part in: person rows where it is the role or the
    /// included role, then role links in both directions.
    /// </summary>
    public void RemoveAllRoleMembership(int roleId, int deletedByPersonId)
    {
        Log.Trace("{RoleId} {DeletedByPersonId}", roleId, deletedByPersonId);
        using (var scope = dbContext.GetScope())
        {
            scope.Connection.Execute("DELETE FROM tRolePerson WHERE liRolePersonRoleId = @roleId OR liRolePersonIncludedRoleId = @roleId", new { roleId }, scope.Transaction);
            // Logs only the links where this role is the member (liRoleRoleMemberRoleId), one row
            // per containing role; links where it is the container are deleted below without a log
            // row. The insert runs before the delete because it reads the tRoleRole rows that the
            // delete removes.
            scope.Connection.Execute(@"insert into RoleMembershipLog([TimeStamp], MemberTypeId, Member, OperationId, [Group], ModifiedBy)
                        select GETUTCDATE(), 2, MEM.sRole, 2, R.sRole, CURR.sPerson
                        from tRoleRole RR
                        left join tRole MEM on MEM.iRoleId = RR.liRoleRoleMemberRoleId
                        left join tRole R on R.iRoleId = RR.liRoleRoleRoleId
                        left join tPerson CURR on CURR.iPersonId = @personId
                        WHERE RR.liRoleRoleMemberRoleId = @roleId;", new { roleId, personId = deletedByPersonId }, scope.Transaction);
            scope.Connection.Execute("DELETE FROM tRoleRole WHERE liRoleRoleRoleId = @roleId or liRoleRoleMemberRoleId = @roleId;", new { roleId }, scope.Transaction);
        }
    }

    public void Delete(int roleId)
    {
        Log.Trace("{RoleId}", roleId);
        using (var scope = dbContext.GetScope())
        {
            // Deletes only the tRole row; callers would normally use CanBeDeleted and
            // RemoveAllRoleMembership first, since this method does neither.
            scope.Connection.Execute("DELETE FROM tRole WHERE iRoleId = @roleId", new { roleId }, scope.Transaction);
        }
    }

    public IEnumerable<tPerson> GetDirectMemberUsers(int roleId)
    {
        Log.Trace("{RoleId}", roleId);
        using (var scope = dbContext.GetScope())
        {
            // Rows with a null liRolePersonIncludedRoleId are the person's own membership, as
            // opposed to rows that carry an included role id.
            return scope.Connection.Query<tPerson>(@"SELECT P.*
                    FROM tRolePerson RP
                        JOIN tPerson P ON RP.liRolePersonPersonId = P.iPersonId
                    WHERE liRolePersonIncludedRoleId IS NULL AND liRolePersonRoleId = @roleId", new { roleId }, scope.Transaction);
        }
    }

    public IEnumerable<int> GetDirectMemberUserIds(int roleId)
    {
        Log.Trace("{RoleId}", roleId);
        using (var scope = dbContext.GetScope())
        {
            // Same filter as GetDirectMemberUsers, but returns only the person ids and skips the
            // join to tPerson.
            return scope.Connection.Query<int>(@"SELECT RP.liRolePersonPersonId
                    FROM tRolePerson RP
                    WHERE liRolePersonIncludedRoleId IS NULL AND liRolePersonRoleId = @roleId", new { roleId }, scope.Transaction);
        }
    }

    public IEnumerable<tRole> GetDirectMemberRoles(int roleId)
    {
        Log.Trace("{RoleId}", roleId);
        using (var scope = dbContext.GetScope())
        {
            // Returns only roles linked directly into this one; nested roles further down are not
            // followed.
            return scope.Connection.Query<tRole>(@"SELECT R.*
                    FROM tRoleRole RR
                      JOIN tRole R ON RR.liRoleRoleMemberRoleId = R.iRoleId
                    WHERE RR.liRoleRoleRoleId = @roleId", new { roleId }, scope.Transaction);
        }
    }

    /// <summary>
    /// Adds addedRoleId as a member of intoRoleId unless the target is the everyone role, has the
    /// registered-users behavior, or the link already exists. The log insert comes first and uses
    /// the same not-exists guard. After the tRoleRole insert that guard would be false, so swapping
    /// the order would drop the audit row. Calling twice adds and logs once. Both writes select
    /// from tRole, so an unknown role id writes nothing.
    /// </summary>
    public void AddToRole(int addedRoleId, int intoRoleId, int authorPersonId)
    {
        Log.Trace("{AddedRoleId} {IntoRoleId} {AuthorPersonId}", addedRoleId, intoRoleId, authorPersonId);
        using (var scope = dbContext.GetScope())
        {
            // OperationId 1 marks an addition here, where the removal paths use 2.
            scope.Connection.Execute(@"insert into RoleMembershipLog([TimeStamp], MemberTypeId, Member, OperationId, [Group], ModifiedBy) 
                        select GETUTCDATE(), 2, AddRole.sRole, 1, IntoRole.sRole, CURR.sPerson 
                        from tRole AddRole 
                        left join tRole IntoRole on IntoRole.iRoleId = @intoRoleId 
                        left join tPerson CURR on CURR.iPersonId = @authorPersonId
                        where AddRole.iRoleId = @addedRoleId 
                        and IntoRole.bRoleEveryone=0
						and IntoRole.RoleBehaviorId <> @registeredUsers
                        and not exists(select * from tRoleRole RR where RR.liRoleRoleRoleId = @intoRoleId and RR.liRoleRoleMemberRoleId = @addedRoleId)

                    insert into tRoleRole(liRoleRoleRoleId, liRoleRoleMemberRoleId) 
	                    select iRoleId, @addedRoleId
		                    from tRole 
		                    where iRoleId=@intoRoleId
		                    and bRoleEveryone=0 
                            and RoleBehaviorId <> @registeredUsers
		                    and not exists(select * from tRoleRole RR where RR.liRoleRoleRoleId = @intoRoleId and RR.liRoleRoleMemberRoleId = @addedRoleId)",
            new { addedRoleId, intoRoleId, authorPersonId, registeredUsers = RoleBehavior.BehaviorId.RegisteredUsers },
            scope.Transaction);
        }
    }

    /// <summary>
    /// Removes the link between removedRoleId and fromRoleId, guarded as in AddToRole. The log
    /// insert needs the link to still exist, so it must run before the delete. The delete carries
    /// its own guard against everyone and registered-users roles, so neither statement acts for
    /// those roles. A missing link leaves both statements with no rows.
    /// </summary>
    public void RemoveFromRole(int removedRoleId, int fromRoleId, int authorPersonId)
    {
        Log.Trace("{RemovedRoleId} {FromRoleId} {AuthorPersonId}", removedRoleId, fromRoleId, authorPersonId);
        using (var scope = dbContext.GetScope())
        {
            scope.Connection.Execute(@"insert into RoleMembershipLog([TimeStamp], MemberTypeId, Member, OperationId, [Group], ModifiedBy) 
                    select GETUTCDATE(), 2, RemovedRole.sRole, 2, FromRole.sRole, CURR.sPerson 
                    from tRole RemovedRole 
                    left join tRole FromRole on FromRole.iRoleId = @fromRoleId 
                    left join tPerson CURR on CURR.iPersonId = @authorPersonId
                    where RemovedRole.iRoleId = @removedRoleId 
					and FromRole.bRoleEveryone=0
					and FromRole.RoleBehaviorId <> @registeredUsers
                    and exists(select * from tRoleRole RR where RR.liRoleRoleRoleId = @fromRoleId and RR.liRoleRoleMemberRoleId = @removedRoleId)
	
                    delete from tRoleRole
                    where liRoleRoleRoleId = @fromRoleId and liRoleRoleMemberRoleId = @removedRoleId
                    and not exists (select 1 from tRole R where R.iRoleId = @fromRoleId and (R.bRoleEveryone=1 or R.RoleBehaviorId = @registeredUsers))",
                    new { removedRoleId, fromRoleId, authorPersonId, registeredUsers = RoleBehavior.BehaviorId.RegisteredUsers },
                    scope.Transaction);
        }
    }

    public tRole GetByName(string name)
    {
        Log.Trace("{Name}", name);
        using (var scope = dbContext.GetScope())
        {
            // Compares names case-insensitively by lowering both sides; if two roles differ only
            // in case, QuerySingleOrDefault throws.
            return scope.Connection.QuerySingleOrDefault<tRole>("select * from tRole where LOWER(sRole) = LOWER(@name)", new { name }, scope.Transaction);
        }
    }

    public tRole GetByBehaviorId(int roleBehaviorId)
    {
        Log.Trace("{RoleBehaviorId}", roleBehaviorId);
        using (var scope = dbContext.GetScope())
        {
            // TOP 1 with QueryFirstOrDefault tolerates several roles sharing a behavior. With no
            // ORDER BY, which one comes back is up to the database.
            return scope.Connection.QueryFirstOrDefault<tRole>(@"
                    SELECT TOP 1 * FROM tRole WHERE RoleBehaviorId = @roleBehaviorId", new { roleBehaviorId }, scope.Transaction);
        }
    }

    /// <summary>
    /// Returns the role plus every role that contains it, directly or through nesting, walking
    /// tRoleRole upward level by level. Each pass takes the rows added at the current level and
    /// inserts their containing roles at the next level. The anti-join on #gmb skips a (role,
    /// included role) pair already stored, so cycles stop growing. The loop ends when a pass
    /// inserts nothing or after 15 levels. Example: 5 is in 7, and 7 is in 9. Level 0 stores (5,5),
    /// level 1 (7,5), level 2 (9,7), level 3 adds nothing. The result is {5, 7, 9}.
    /// </summary>
    public IEnumerable<int> GetMembershipById(int roleId)
    {
        Log.Trace("{RoleId}", roleId);
        using (var scope = dbContext.GetScope())
        {
            return scope.Connection.Query<int>(@"
                    if object_id('tempdb..#gmb') is not null
	                    drop table #gmb

                    create table #gmb (roleId int, includedRoleId int, lvl int)

	                insert #gmb
	                select @roleId, @roleId, 0

	                declare @inserted int=@@rowcount

	                create clustered index ix1 on #gmb (roleId,includedRoleId)

	                declare @actLvl int=0
	                while(@inserted>0 and @actLvl<15)
	                begin
		                insert #gmb
		                select
			                rr.liRoleRoleRoleId,
			                rp.roleId,
			                @actLvl+1
		                from #gmb rp
			                join tRoleRole rr on rr.liRoleRoleMemberRoleId=rp.roleId
			                left join #gmb rp2 on rp2.roleId=rr.liRoleRoleRoleId and rp2.includedRoleId=rp.roleId
		                where rp.lvl=@actLvl
			                and rp2.roleId is null

		                set @inserted=@@rowcount
		                set @actLvl+=1
	                end

	                select distinct roleId from #gmb", new { roleId }, scope.Transaction);
        }
    }

    public IEnumerable<int> GetRequestIdsSolvingByGroups(IEnumerable<int> groupIds, bool onlyWithoutSolver = false)
    {
        Log.Trace("{OnlyWithoutSolver}", onlyWithoutSolver);
        using (var scope = dbContext.GetScope())
        {
            return scope.Connection.Query<int>(@"
                    select iHdTicketId from tHdTicket where SolverGroupRoleId in @groupIds and (liHdTicketSolverPersonId is null or @onlyWithoutSolver = 0)", new { groupIds, onlyWithoutSolver }, scope.Transaction);
        }
    }

    public IEnumerable<tPerson> GetMembersWithPassedNotificationEnabled(int roleId, int sectionId)
    {
        Log.Trace("{RoleId} {SectionId}", roleId, sectionId);
        using (var scope = dbContext.GetScope())
        {
            // Distinct person ids come first because a person can have several tRolePerson rows
            // for one role. The person must have a vHdSectionPerson row for the section with the
            // ticket-passed notification flag set. They must also be active, not hidden and have
            // at least one email address. The join to tHdSection returns nothing when the section
            // id does not exist.
            return scope.Connection.Query<tPerson>(@"
                    SELECT P.*
					FROM (SELECT distinct liRolePersonPersonId
						  FROM tRolePerson RP
                          WHERE liRolePersonRoleId = @roleId) s
	                JOIN tPerson P ON s.liRolePersonPersonId = P.iPersonId
                    JOIN vHdSectionPerson AS HDSP ON HDSP.liHdSectionPersonPersonId=P.iPersonId AND HDSP.liHdSectionPersonHdSectionId = @sectionId
					JOIN tHdSection HDS ON HDS.iHdSectionId = @sectionId
	                WHERE dPersonRemoved IS NULL 
	                    AND bPersonAccountDisabled = 0
	                    AND bHidden = 0
	                    AND (P.sPersonEmail IS NOT NULL OR P.Email2 IS NOT NULL)
					    AND bHdSectionPersonNotifySolverOnHdTicketPassed = 1", new { roleId, sectionId }, scope.Transaction);
        }
    }

    /// <summary>
    /// Returns active, not-removed people who hold at least one role whose RoleBehaviorId is in the
    /// list; the exists subquery keeps each person once even with several matching roles.
    /// </summary>
    public IEnumerable<tPerson> GetAllMembersInSystemRoles(params IEnumerable<RoleBehavior.BehaviorId> behaviorIds)
    {
        Log.Trace("");
        using (var scope = dbContext.GetScope())
        {
            return scope.Connection.Query<tPerson>(@"
                    select P.*
                    from tPerson P
                    where P.dPersonRemoved IS NULL 
                        and P.bPersonAccountDisabled = 0
						and exists (
							select top 1 1
							from tRolePerson RP
							join tRole R on R.iRoleId = RP.liRolePersonRoleId
							where RP.liRolePersonPersonId = P.iPersonId
								and R.RoleBehaviorId in @behaviorIds)", new { behaviorIds }, scope.Transaction);
        }
    }

    public IEnumerable<tPerson> GetMembers(int roleId, bool includeRemoved = false, bool includeDisabled = false, bool includeHidden = false, bool onlyWithEmail = false)
    {
        Log.Trace("{RoleId} {IncludeRemoved} {IncludeDisabled} {IncludeHidden} {OnlyWithEmail}", roleId, includeRemoved, includeDisabled, includeHidden, onlyWithEmail);
        using (var scope = dbContext.GetScope())
        {
            // Each optional filter is appended to the JOIN's ON condition rather than a WHERE
            // clause. For this inner join that drops the same rows. Example: with all defaults,
            // the removed, disabled and hidden filters apply and the email filter does not.
            return scope.Connection.Query<tPerson>($@"
                select P.* from (SELECT distinct liRolePersonPersonId
                    FROM tRolePerson RP
                    WHERE liRolePersonRoleId = @roleId) s
	                JOIN tPerson P ON s.liRolePersonPersonId = P.iPersonId
	                {(includeRemoved ? "" : "AND dPersonRemoved IS NULL")}
	                {(includeDisabled ? "" : "AND bPersonAccountDisabled = 0")}
	                {(includeHidden ? "" : "AND bHidden = 0")}
	                {(onlyWithEmail ? "AND (P.sPersonEmail IS NOT NULL OR P.Email2 IS NOT NULL) " : "")}", new { roleId }, scope.Transaction);
        }
    }

    public IEnumerable<tPerson?> GetGroupMembers(int groupId, string query = "")
    {
        using (var scope = dbContext.GetScope())
        {
            // groupId is an int, so interpolating it yields a plain number; the filter text comes
            // from StringLib and query is also passed as a parameter. Results are ordered by
            // person name.
            var sql = $@"SELECT P.*
                            FROM (SELECT distinct liRolePersonPersonId
                                    FROM tRolePerson RP
                                    WHERE liRolePersonRoleId = {groupId}) s
                            JOIN tPerson P ON s.liRolePersonPersonId = P.iPersonId
                            WHERE 1=1 {Mimerex.Global.StringLib.LikeFilterWoDiacritics("sPerson", query)} ORDER BY P.sPerson ASC";

            return scope.Connection.Query<tPerson?>(sql, new { query }, scope.Transaction);
        }
    }

    public void RemoveAllDataQueryPermissionsForRole(int roleId)
    {
        using (var scope = dbContext.GetScope())
        {
            // Removes every DataQueryPermission row for the role; other roles' permissions on the
            // same queries stay.
            string sql = "delete DataQueryPermission where RoleId = @roleId";
            scope.Connection.Execute(sql, new { roleId }, scope.Transaction);
        }
    }

    public IEnumerable<DataQuery> GetAllDataQueriesForRole(int roleId)
    {
        Log.Trace("{RoleId}", roleId);
        using (var scope = dbContext.GetScope())
        {
            // distinct keeps each query once even if several permission rows link it to the role.
            string sql = @"select distinct DQ.* from DataQuery DQ
    inner join DataQueryPermission DQP on DQ.id = DQP.DataQueryId
    where DQP.RoleId = @roleId";

            return scope.Connection.Query<DataQuery>(sql, new { roleId }, scope.Transaction);
        }
    }

    public IEnumerable<int> GetPersonRoleBehaviorIds(int personId)
    {
        Log.Trace("{PersonId}", personId);
        using (var scope = dbContext.GetScope())
        {
            // GROUP BY returns each behavior id once per person, however many roles share it.
            return scope.Connection.Query<int>(
                @"SELECT R.RoleBehaviorId FROM tRolePerson RP
                      INNER JOIN tRole R ON R.iRoleId = RP.liRolePersonRoleId
                      WHERE RP.liRolePersonPersonId = @personId
                      GROUP BY R.RoleBehaviorId", new { personId }, scope.Transaction);
        }
    }
}
