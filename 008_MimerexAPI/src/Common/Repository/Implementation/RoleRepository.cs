/*
 * Reads and changes roles and their membership in SQL tables through Dapper. Each method opens a
 * scope from dbContext, runs its SQL on the scope's connection, and passes the scope's
 * transaction. tRoleRole links a member role to a containing role. tRolePerson links persons to
 * roles, and rows with a null liRolePersonIncludedRoleId are the direct ones. Adding or removing a
 * role link writes a RoleMembershipLog row in the same batch before tRoleRole changes, and targets
 * that are the everyone role or have RegisteredUsers behavior are refused. Deleting a role is
 * split into the separate calls CanBeDeleted, RemoveAllRoleMembership and Delete.
 */
using System.Collections.Generic;
using System.Linq;
using Mimerex.API.Common.Model.Database;
using Mimerex.Context.DB;
using Dapper;

namespace Mimerex.API.Common.Repository.Implementation
{
    /// <summary>
    /// Holds no state of its own; every method uses the dbContext given to the base class and
    /// disposes its scope before returning.
    /// </summary>
    internal class RoleRepository : RepositoryBase, IRoleRepository
    {
        public RoleRepository(IDbContext dbContext) : base(dbContext)
        {
        }

        public bool Exists(int? roleId)
        {
            Log.Trace("{RoleId}", roleId);

            // A null id can match no row, so it returns false without opening a scope.
            if (roleId == null)
            {
                return false;
            }

            using (var c = dbContext.GetScope())
            {
                // When no row matches, the select returns no row, QuerySingleOrDefault yields
                // null, and null == 1 is false.
                return c.Connection.QuerySingleOrDefault<int?>(
                    "select TOP 1 1 from tRole where iRoleId = @roleId", new {roleId}, c.Transaction) == 1;
            }
        }

        public tRole GetById(int roleId)
        {
            Log.Trace("{RoleId}", roleId);

            using (var c = dbContext.GetScope())
            {
                // Returns null when the id is not found; QuerySingleOrDefault throws if more than
                // one row comes back.
                return c.Connection.QuerySingleOrDefault<tRole>(
                    "select * from tRole where iRoleId = @roleId", new {roleId}, c.Transaction);
            }
        }
        public tRole GetByAzureObjectId(string azureAdObjectId)
        {
            Log.Trace("{AzureAdObjectId}", azureAdObjectId);

            using (var c = dbContext.GetScope())
            {
                return c.Connection.QuerySingleOrDefault<tRole>(
                    "select * from tRole where AzureAdObjectId = @azureAdObjectId", new { azureAdObjectId }, c.Transaction);
            }
        }

        public tRole GetEveryone()
        {
            Log.Trace("");
            using (var c = dbContext.GetScope())
            {
                // Expects a single role flagged bRoleEveryone; a second flagged role would make
                // QuerySingleOrDefault throw, and none yields null.
                return c.Connection.QuerySingleOrDefault<tRole>(
                    "select * from tRole where bRoleEveryone = 1", transaction: c.Transaction);
            }
        }

        public IEnumerable<tRole> GetAll()
        {
            Log.Trace("");

            using (var c = dbContext.GetScope())
            {
                // Dapper buffers Query results by default, so the rows are read before the scope
                // is disposed at the end of the using block.
                return c.Connection.Query<tRole>("SELECT * FROM tRole", transaction: c.Transaction);
            }
        }

        public void Create(tRole role)
        {
            Log.Trace("");
            Create<tRole>(role);
        }   

        public void Update(tRole role)
        {
            Log.Trace("");
            Update<tRole>(role);
        }
        

        public bool CanBeDeleted(int roleId)
        {
            Log.Trace("{RoleId}", roleId);

            using (var c = dbContext.GetScope())
            {
                // Adds up references to the role from seven sources, and the role can be deleted
                // only when the total is 0. UNION ALL keeps every count, so the outer SUM always
                // has seven rows and never returns null. Example: two SamAlertRule rows naming
                // role 4 make the sum 2, so the result is false. The role also counts against
                // itself when it is the everyone role or its RoleBehaviorId is not 1. An id with
                // no rows anywhere sums to 0 and returns true.
                return c.Connection.QuerySingleOrDefault<int?>(
                    @"select sum(t.cnt) cnt 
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
                        ) t", new {roleId}, c.Transaction) == 0;
            }
        }

        public void RemoveAllRoleMembership(int roleId, int deletedByPersonId)
        {
            Log.Trace("{RoleId} {DeletedByPersonId}", roleId, deletedByPersonId);
            using (var c = dbContext.GetScope())
            {
                // Removes person membership both where this is the role itself and where it is the
                // role the membership came through.
                c.Connection.Execute(
                    @"DELETE FROM tRolePerson WHERE liRolePersonRoleId = @roleId OR liRolePersonIncludedRoleId = @roleId", new {roleId}, c.Transaction);
                // Logs only links where this role is the member, and it must run before the
                // tRoleRole delete below, because it reads those rows. The left joins keep a log
                // row even if the person is missing, with ModifiedBy left null; deletedByPersonId
                // is used only here.
                c.Connection.Execute(
                    @"insert into RoleMembershipLog([TimeStamp], MemberTypeId, Member, OperationId, [Group], ModifiedBy)
                        select GETUTCDATE(), 2, MEM.sRole, 2, R.sRole, CURR.sPerson
                        from tRoleRole RR
                        left join tRole MEM on MEM.iRoleId = RR.liRoleRoleMemberRoleId
                        left join tRole R on R.iRoleId = RR.liRoleRoleRoleId
                        left join tPerson CURR on CURR.iPersonId = @personId
                        WHERE RR.liRoleRoleMemberRoleId = @roleId;",
                        new { roleId, personId = deletedByPersonId }, c.Transaction);
                c.Connection.Execute(
                    @"DELETE FROM tRoleRole WHERE liRoleRoleRoleId = @roleId or liRoleRoleMemberRoleId = @roleId;",
                        new { roleId }, c.Transaction);
            }
        }

        public void Delete(int roleId)
        {
            Log.Trace("{RoleId}", roleId);

            using (var c = dbContext.GetScope())
            {
                // Removes only the tRole row, with no reference check; CanBeDeleted and
                // RemoveAllRoleMembership are separate calls.
                c.Connection.Execute(
                    "DELETE FROM tRole WHERE iRoleId = @roleId", new {roleId}, c.Transaction);
            }
        }

        public IEnumerable<tPerson> GetDirectMemberUsers(int roleId)
        {
            Log.Trace("{RoleId}", roleId);

            using (var c = dbContext.GetScope())
            {
                // A null liRolePersonIncludedRoleId marks a person added to this role directly
                // rather than through a member role.
                return c.Connection.Query<tPerson>(
                    @"SELECT P.*
                    FROM tRolePerson RP
                        JOIN tPerson P ON RP.liRolePersonPersonId = P.iPersonId
                    WHERE liRolePersonIncludedRoleId IS NULL AND liRolePersonRoleId = @roleId", new {roleId}, c.Transaction);
            }
        } 
        
        public IEnumerable<int> GetDirectMemberUserIds(int roleId)
        {
            Log.Trace("{RoleId}", roleId);

            using (var c = dbContext.GetScope())
            {
                return c.Connection.Query<int>(
                    @"SELECT RP.liRolePersonPersonId
                    FROM tRolePerson RP
                    WHERE liRolePersonIncludedRoleId IS NULL AND liRolePersonRoleId = @roleId", new { roleId }, c.Transaction);
            }
        }

        public IEnumerable<tRole> GetDirectMemberRoles(int roleId)
        {
            Log.Trace("{RoleId}", roleId);

            using (var c = dbContext.GetScope())
            {
                // Lists only roles linked one level below this role, not their own member roles.
                return c.Connection.Query<tRole>(
                    @"SELECT R.*
                    FROM tRoleRole RR
                      JOIN tRole R ON RR.liRoleRoleMemberRoleId = R.iRoleId
                    WHERE RR.liRoleRoleRoleId = @roleId", new {roleId}, c.Transaction);
            }
        }

        public void AddToRole(int addedRoleId, int intoRoleId, int authorPersonId)
        {
            Log.Trace("{AddedRoleId} {IntoRoleId} {AuthorPersonId}", addedRoleId, intoRoleId, authorPersonId);

            using (var c = dbContext.GetScope())
            {
                // The log insert comes first because both statements skip a link that already
                // exists; run after the tRoleRole insert, its NOT EXISTS would always fail and
                // nothing would be logged. The WHERE on IntoRole columns drops the row when the
                // target role is missing, so the left join acts as an inner join. A duplicate
                // link, an everyone target, a RegisteredUsers target or an unknown target makes
                // the call a silent no-op with no error.
                c.Connection.Execute(
                    @"insert into RoleMembershipLog([TimeStamp], MemberTypeId, Member, OperationId, [Group], ModifiedBy) 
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
		                    and not exists(select * from tRoleRole RR where RR.liRoleRoleRoleId = @intoRoleId and RR.liRoleRoleMemberRoleId = @addedRoleId)", new {addedRoleId, intoRoleId, authorPersonId, registeredUsers = RoleBehavior.BehaviorId.RegisteredUsers},
                                    c.Transaction);
            }
        }

        public void RemoveFromRole(int removedRoleId, int fromRoleId, int authorPersonId)
        {
            Log.Trace("{RemovedRoleId} {FromRoleId} {AuthorPersonId}", removedRoleId, fromRoleId, authorPersonId);

            using (var c = dbContext.GetScope())
            {
                // Logs with the same MemberTypeId as AddToRole but OperationId 2 instead of 1. The
                // log runs first and requires the link to exist, so a link that isn't there writes
                // no log row. The delete repeats the guard on the target role, so links into the
                // everyone role or a RegisteredUsers role are never removed here.
                c.Connection.Execute(
                    @"insert into RoleMembershipLog([TimeStamp], MemberTypeId, Member, OperationId, [Group], ModifiedBy) 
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
                    and not exists (select 1 from tRole R where R.iRoleId = @fromRoleId and (R.bRoleEveryone=1 or R.RoleBehaviorId = @registeredUsers))", new {removedRoleId, fromRoleId, authorPersonId, registeredUsers = RoleBehavior.BehaviorId.RegisteredUsers}, c.Transaction);
            }
        }

        public tRole GetByName(string name)
        {
            Log.Trace("{Name}", name);
            using (var c = dbContext.GetScope())
            {
                // The match ignores case because LOWER is applied to both sides; two names that
                // differ only in case would make QuerySingleOrDefault throw.
                return c.Connection.QuerySingleOrDefault<tRole>("select * from tRole where LOWER(sRole) = LOWER(@name)", new { name }, c.Transaction);
            }
        }

        public tRole GetByBehaviorId(int roleBehaviorId)
        {
            Log.Trace("{RoleBehaviorId}", roleBehaviorId);
            using (var c = dbContext.GetScope())
            {
                return c.Connection.QueryFirstOrDefault<tRole>(@"
                    SELECT TOP 1 * FROM tRole WHERE RoleBehaviorId = @roleBehaviorId", new { roleBehaviorId }, c.Transaction);
            }
        }

        public IEnumerable<int> GetMembershipById(int roleId)
        {
            Log.Trace("{RoleId}", roleId);

            using (var c = dbContext.GetScope())
            {
                // Walks up tRoleRole from the role to every role that contains it directly or
                // through other roles. It returns the role itself, too. Each pass takes the rows
                // found at the current level and adds their containing roles one level higher. It
                // skips any (roleId, includedRoleId) pair already stored, which stops cycles. It
                // also stops after 15 levels or when a pass adds nothing. Example: 7 in 3 and 3 in
                // 1 give (7,7,0), (3,7,1), (1,3,2), so it returns 7, 3 and 1.
                return c.Connection.Query<int>(@"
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

	                select distinct roleId from #gmb", new {roleId}, c.Transaction);
            }
        }
        

        public IEnumerable<int> GetRequestIdsSolvingByGroups(IEnumerable<int> groupIds, bool onlyWithoutSolver = false)
        {
            Log.Trace("{OnlyWithoutSolver}", onlyWithoutSolver);

            using (var c = dbContext.GetScope())
            {
                // Dapper expands "in @groupIds" into one parameter per id. With onlyWithoutSolver
                // false, the "= 0" test is true, so every ticket of those groups is returned. With
                // true, only tickets with a null solver are returned.
                return c.Connection.Query<int>(@"
                    select iHdTicketId from tHdTicket where SolverGroupRoleId in @groupIds and (liHdTicketSolverPersonId is null or @onlyWithoutSolver = 0)", 
                    new {groupIds, onlyWithoutSolver},c.Transaction);
            }
        }

        public IEnumerable<tPerson> GetMembersWithPassedNotificationEnabled(int roleId, int sectionId)
        {
            Log.Trace("{RoleId} {SectionId}", roleId, sectionId);

            using (var c = dbContext.GetScope())
            {
                // Includes every tRolePerson row for the role, both direct and inherited, so
                // DISTINCT gives each person once. The join on tHdSection by @sectionId returns
                // nothing when that section doesn't exist. A person needs at least one of the two
                // email columns.
                return c.Connection.Query<tPerson>(@"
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
					    AND bHdSectionPersonNotifySolverOnHdTicketPassed = 1", new {roleId, sectionId}, c.Transaction);
            }
        }

        public IEnumerable<tPerson> GetAllMembersInSystemRoles(IEnumerable<RoleBehavior.BehaviorId> behaviorIds)
        {
            Log.Trace("");

            using (var c = dbContext.GetScope())
            {
                // EXISTS returns each person once, however many matching roles they hold. Unlike
                // GetMembers, hidden persons are not excluded here.
                return c.Connection.Query<tPerson>(@"
                    select P.*
                    from tPerson P
                    where P.dPersonRemoved IS NULL 
                        and P.bPersonAccountDisabled = 0
						and exists (
							select top 1 1
							from tRolePerson RP
							join tRole R on R.iRoleId = RP.liRolePersonRoleId
							where RP.liRolePersonPersonId = P.iPersonId
								and R.RoleBehaviorId in @behaviorIds)", new {behaviorIds}, c.Transaction);
            }
        }

        public IEnumerable<tPerson> GetMembers(int roleId, bool includeRemoved = false, bool includeDisabled = false, bool includeHidden = false, bool onlyWithEmail = false)
        {
            Log.Trace("{RoleId} {IncludeRemoved} {IncludeDisabled} {IncludeHidden} {OnlyWithEmail}", roleId, includeRemoved, includeDisabled, includeHidden, onlyWithEmail);

            using (var c = dbContext.GetScope())
            {
                // The optional filters have no WHERE: each is appended with AND to the JOIN's ON
                // clause, which for an inner join filters the same way. Example: with the
                // defaults, removed, disabled and hidden persons are left out, and an email is not
                // required. DISTINCT covers persons who reach the role through several member
                // roles.
                return c.Connection.Query<tPerson>($@"
                select P.* from (SELECT distinct liRolePersonPersonId
                    FROM tRolePerson RP
                    WHERE liRolePersonRoleId = @roleId) s
	                JOIN tPerson P ON s.liRolePersonPersonId = P.iPersonId
	                {(includeRemoved ? "" : "AND dPersonRemoved IS NULL")}
	                {(includeDisabled ? "" : "AND bPersonAccountDisabled = 0")}
	                {(includeHidden ? "" : "AND bHidden = 0")}
	                {(onlyWithEmail ? "AND (P.sPersonEmail IS NOT NULL OR P.Email2 IS NOT NULL) " : "")}", new { roleId }, c.Transaction);
            }
        }

        public IEnumerable<tPerson> GetGroupMembers(int groupId, string query = "")
        {
            using (var c = dbContext.GetScope())
            {
                // groupId is an int written into the SQL text, and WHERE 1=1 keeps the clause
                // valid whatever the LikeFilterWoDiacritics fragment adds after it. Results are
                // sorted by sPerson.
                var sql = $@"SELECT P.*
                            FROM (SELECT distinct liRolePersonPersonId
                                    FROM tRolePerson RP
                                    WHERE liRolePersonRoleId = {groupId}) s
                            JOIN tPerson P ON s.liRolePersonPersonId = P.iPersonId
                            WHERE 1=1 {Mimerex.Global.StringLib.LikeFilterWoDiacritics("sPerson", query)} ORDER BY P.sPerson ASC";
                return c.Connection.Query<tPerson>(sql, new { query }, c.Transaction);
            }
        }

        public void RemoveAllDataQueryPermissionsForRole(int roleId)
        {
            using (var c = dbContext.GetScope())
            {
                // T-SQL allows DELETE without FROM, so this removes every permission row for the
                // role.
                var sql = @"delete DataQueryPermission where RoleId = @roleId";
                c.Connection.Execute(sql, new { roleId }, c.Transaction);
            }
        }

        public IEnumerable<DataQuery> GetAllDataQueriesForRole(int roleId)
        {
            Log.Trace("{RoleId}", roleId);
            using (var c = dbContext.GetScope())
            {
                // DISTINCT returns a query once even if it has several permission rows for the
                // same role.
                var sql = @"select distinct DQ.* from DataQuery DQ
    inner join DataQueryPermission DQP on DQ.id = DQP.DataQueryId
    where DQP.RoleId = @roleId";
                return c.Connection.Query<DataQuery>(sql, new { roleId }, c.Transaction);
            }
        }

        public IEnumerable<int> GetPersonRoleBehaviorIds(int personId)
        {
            Log.Trace("{PersonId}", personId);
            using (var c = dbContext.GetScope())
            {
                // Counts direct and inherited tRolePerson rows alike, and GROUP BY returns each
                // behavior id once.
                var query = @"SELECT R.RoleBehaviorId FROM tRolePerson RP
                      INNER JOIN tRole R ON R.iRoleId = RP.liRolePersonRoleId
                      WHERE RP.liRolePersonPersonId = @personId
                      GROUP BY R.RoleBehaviorId";
                return c.Connection.Query<int>(query, new { personId }, c.Transaction);
            }
        }
    }
}
