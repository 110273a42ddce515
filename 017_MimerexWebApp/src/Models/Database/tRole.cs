/*
 * Maps the dbo.tRole table through Dapper and gathers the static SQL work on groups: single-row
 * lookups, create and update, delete, membership edits, and name searches that return suggestion
 * rows for pickers. Every method opens its own ConnectionScope and passes scope.Transaction to
 * each statement. The membership edits first select the rows they will touch so they can write
 * audit records. They then log to RoleMembershipLog and change tRoleRole or tRolePerson in one
 * batch. Several of them finish by calling RolePersonIncluded_Reduce or RolePersonIncluded_Grow so
 * derived person memberships follow the group nesting. The suggestion queries share one column
 * shape: Id, DisplayLine1, Description, Tenant, IsPerson and null person placeholders.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dapper.Contrib.Extensions;
using Dapper;
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Infrastructure.Data;
using Mimerex.WebApp.Models.Common;
using Mimerex.API.Common;
using Mimerex.API.Utils;

namespace Mimerex.WebApp.Models.Database
{
    /// <summary>
    /// Dapper.Contrib takes the table name from this attribute for Get, Insert and Update, so those
    /// calls work on dbo.tRole whatever the class name.
    /// </summary>
    [Table("dbo.tRole")]
    public class tRole
    {
        public virtual DateTime? AdCreated { get; set; }
        public virtual bool AdDistributionGroup { get; set; }
        public virtual string AdPath { get; set; }
        /// <summary>
        /// Text column; none of the queries in this class filter or join on it.
        /// </summary>
        public virtual string AzureAdObjectId { get; set; }
        /// <summary>
        /// The suggestion queries left join this to AzureAdTenant.id to fill the Tenant column, so
        /// a null here gives a null Tenant rather than dropping the row.
        /// </summary>
        public virtual int? AzureAdTenantId { get; set; }
        /// <summary>
        /// Marks the everyone group: CanBeEdited refuses it, and the tRoleRole removal queries skip
        /// links that pair it with the registered-users group in either direction.
        /// </summary>
        public virtual bool bRoleEveryone { get; set; }
        public virtual string DistributionEmail { get; set; }
        /// <summary>
        /// Set to the current UTC time when CreateOrUpdate inserts a new role; updates leave it as
        /// loaded.
        /// </summary>
        public virtual DateTime? dRoleCreated { get; set; }

        /// <summary>
        /// Dapper.Contrib treats this as the database-generated key, so Insert leaves it out of the
        /// column list and Get and Update find the row by it.
        /// </summary>
        [Key]
        public virtual int iRoleId { get; set; }
        public virtual bool IsSample { get; set; }
        public virtual DateTime? LastImport { get; set; }
        /// <summary>
        /// Compared with RoleBehavior.RoleBehaviorId values: CreateOrUpdate gives new roles Common,
        /// and the RegisteredUsers value marks the group that GetRegisteredUsers returns and that
        /// most membership edits leave alone.
        /// </summary>
        public virtual int RoleBehaviorId { get; set; }
        public virtual string sDesc { get; set; }
        public virtual string sRole { get; set; }
        public virtual string sRoleAdGuid { get; set; }


        /// <summary>
        /// Loads one row by primary key through Dapper.Contrib and returns null when no row has
        /// that id.
        /// </summary>
        public static tRole GetById(int id)
        {
            using (var scope = ConnectionScope.Get())
            {
                return scope.Connection.Get<tRole>(id, scope.Transaction);
            }
        }

        /// <summary>
        /// Returns the first role whose RoleBehaviorId is RegisteredUsers, or null when there is
        /// none; the query has no order by, so with several matches the row picked is up to the
        /// database.
        /// </summary>
        public static tRole GetRegisteredUsers()
        {
            using (var scope = ConnectionScope.Get())
            {
                var group = scope.Connection.Query<tRole>(@"
                select * from tRole where RoleBehaviorId = @registeredUsersGroupId", new { registeredUsersGroupId = (int)RoleBehavior.RoleBehaviorId.RegisteredUsers }, scope.Transaction).FirstOrDefault();
                return group;
            }
        }

        /// <summary>
        /// Builds a single suggestion row for a picker in the same shape as the search methods,
        /// with the person columns null and IsPerson 0. The left join to tHdSectionRights can give
        /// one row per rights row of the role, and FirstOrDefault keeps the first. A role with no
        /// rights row still yields one row with IsExceptionalSolverGroup 0, and an unknown id
        /// yields null.
        /// </summary>
        public static dynamic SuggestOne(int id)
        {
            using (var scope = ConnectionScope.Get())
            {
                return scope.Connection.Query(@"
                select r.iRoleId Id,
	                r.sRole DisplayLine1,
	                NULL as PersonEmail,
	                NULL as PersonEmail2,
	                NULL as DisplayLine2,
                    r.sDesc as Description,
                    NULL as Tenant, 
	                convert(bit, 0) as IsPerson,
	                NULL as PersonPortraitHash,
                    convert(bit,(case when hsr.SolverGroup = 1 and hsr.ExceptionalSolver = 1 then 1 else 0 end)) as IsExceptionalSolverGroup
                from tRole r
                left join tHdSectionRights hsr on hsr.liHdSectionRightsRoleId = r.iRoleId
                where iRoleId = @roleId
                order by DisplayLine1 asc", new { roleId = id }, scope.Transaction).FirstOrDefault();
            }
        }

        /// <summary>
        /// Takes a comma-separated string of role ids, writes a GroupRemove audit record for each
        /// group that a listed role is a member of, and then deletes each role through Role.Delete.
        /// An id string that parses to no ids returns before any database work.
        /// </summary>
        public static void Delete(string ids)
        {
            List<int> iProductIds = ids.ToIntList(',');
            if (iProductIds.Count() == 0) return;

            using (var scope = ConnectionScope.Get())
            {
                // Selects the links where a listed role is the member (liRoleRoleMemberRoleId),
                // paired with the names of the member and its parent group; links where a listed
                // role is the parent are not selected.
                string sql = @"               
select MEM.sRole AS removed, R.sRole
from tRoleRole RR 
left join tRole MEM on MEM.iRoleId = RR.liRoleRoleMemberRoleId
left join tRole R on R.iRoleId = RR.liRoleRoleRoleId 
WHERE RR.liRoleRoleMemberRoleId IN @roleIds;";

                var removedMemberRoles = scope.Connection.Query(sql, new { roleIds = iProductIds, registeredUsersGroupId = RoleBehavior.RoleBehaviorId.RegisteredUsers }, scope.Transaction);

                // One audit record per selected link; for example ids "4,7" with role 4 inside
                // groups 1 and 2 and role 7 in no group writes two records, both naming role 4 as
                // removed.
                foreach (var e in removedMemberRoles)
                {
                    Dictionary<string, string> properties = new Dictionary<string, string>();
                    properties.Add("Group/person", "[" + e.removed + "]");
                    properties.Add("Group name", "[" + e.sRole + "]");
                    AuditLog.LogAuditRecord(AuditLog.MessageType.GroupRemove, properties, true);
                }

                // All audit records are written before the first deletion, and each Role.Delete
                // call handles one id in list order.
                foreach (int id in iProductIds)
                {
                    Mimerex.API.Common.Role.Delete(id);
                }                    
            }
        }

        /// <summary>
        /// Sums the references to the role in five tables: SAM alert rules, SLA alert receivers,
        /// approval schema items, transfer-confirm alert rules and document folder rights. Deletion
        /// is allowed only when the total is zero; memberships in tRoleRole or tRolePerson are not
        /// counted.
        /// </summary>
        public static bool CanBeDeleted(int id)
        {
            using (var scope = ConnectionScope.Get())
            {
                // union all keeps equal counts apart; a plain union would merge them, e.g. two
                // tables each returning 1 would sum to 1 instead of 2 and three zero rows would
                // collapse to one.
                var res = scope.Connection.Query<int>(@"
select sum(t.cnt) cnt 
from ( 
select count(*) cnt from SamAlertRule where AlertRoleId = @RoleId
union all 
select count(*) cnt from SlaAlertRuleReceiver where RoleId = @RoleId 
union all 
select count(*) cnt from tApprovalSchemaItem where liApprovalSchemaItemAuthorityRoleId = @RoleId
union all 
select count(*) cnt from TransferConfirmAlertRule where AlertRoleId = @RoleId
union all 
select count(*) cnt from DocumentFolderRight where RoleId = @RoleId
		) t;", new { RoleId = id }, scope.Transaction).SingleOrDefault();

                // The sum always has one row because count(*) never returns null, so
                // SingleOrDefault gives the real total and 0 means no references.
                return res == 0;
            }
        }

        /// <summary>
        /// Allows editing of any existing role except the everyone group and the registered-users
        /// group. GetById returns null for an unknown id, and reading bRoleEveryone on that null
        /// throws a NullReferenceException.
        /// </summary>
        public static bool CanBeEdited(int id)
        {
            using (var scope = ConnectionScope.Get())
            {
                var variable = GetById(id);
                return !variable.bRoleEveryone && !(variable.RoleBehaviorId == (int)RoleBehavior.RoleBehaviorId.RegisteredUsers);
            }
        }

        /// <summary>
        /// A positive iRoleId loads the stored row and copies only sRole and sDesc onto it, so AD,
        /// tenant, behavior and sample fields keep their stored values. Zero or a negative id
        /// inserts the model as a new role with behavior Common, stamped with the current UTC time.
        /// Both branches return true; database failures come out as exceptions.
        /// </summary>
        public static bool CreateOrUpdate(GroupEditModel model)
        {
            using (var scope = ConnectionScope.Get())
            {
                if (model.iRoleId > 0)
                {
                    // For an id with no row GetById returns null and the assignment below throws.
                    var current = GetById(model.iRoleId);

                    current.sRole = model.sRole;
                    current.sDesc = model.sDesc;

                    scope.Connection.Update(current, scope.Transaction);
                }
                else
                {
                    model.RoleBehaviorId = (int)RoleBehavior.RoleBehaviorId.Common;
                    model.dRoleCreated = DateTime.UtcNow;
                    // The model is passed as tRole, so Dapper.Contrib builds the insert from the
                    // tRole properties against dbo.tRole and skips the key column.
                    scope.Connection.Insert<tRole>(model, scope.Transaction);
                }

                return true;
            }
        }

        public static void RolePersonIncluded_Reduce()
        {
            // delete rolepersons derived from not existing indirect group membership
            // e.g. person A does not belong for group B directly, but is included via another group, for example via the group C: "Group B -> Group C -> person A"
            // A client manager deletes the direct membership from the group C, no person-derived memeberships for groups A and B with they will  remain in the database
            int deleteCount = 0;

            using (var scope = ConnectionScope.Get())
            {
                do
                {
                    // A derived row (role, person, via group) survives only while tRoleRole still
                    // links role to the via group and the via group still has that person in
                    // tRolePerson, directly or derived.
                    deleteCount = scope.Connection.Execute(@"
delete from tRolePerson
where not liRolePersonIncludedRoleId is null
and not exists( 
select *
from tRoleRole as rr
inner join tRolePerson as rp on rp.liRolePersonRoleId=rr.liRoleRoleMemberRoleId
where rr.liRoleRoleRoleId=tRolePerson.liRolePersonRoleId 
and rp.liRolePersonPersonId=tRolePerson.liRolePersonPersonId 
and rp.liRolePersonRoleId=tRolePerson.liRolePersonIncludedRoleId)", null, scope.Transaction);
                }
                while (deleteCount > 0);

                // Runs once, after the loop has settled, so the procedure sees the final set of
                // memberships.
                scope.Connection.Execute("exec spUpdateHdSectionRightsCache", null, scope.Transaction);
            }
        }

        public static void RolePersonIncluded_Grow()
        {
            // insert rolepersons derived from indirect group membership
            // e.g. person A belongs directly to the group C, but it is an indirect membership for groups A and B because "Group B -> Group C -> person A"
            // this membership makes person A a solver and requester of tickets assigned to group A or B
            int insertCount = 0;

            using (var scope = ConnectionScope.Get())
            {
                do
                {
                    insertCount = scope.Connection.Execute(@"
insert into tRolePerson(liRolePersonRoleId, liRolePersonPersonId, liRolePersonIncludedRoleId)
    select rr.liRoleRoleRoleId, rp.liRolePersonPersonId, rp.liRolePersonRoleId 
    from tRoleRole as rr
    inner join tRolePerson as rp on rp.liRolePersonRoleId=rr.liRoleRoleMemberRoleId        
    where not exists(
        select * from tRolePerson as rp2 
        where rp2.liRolePersonRoleId=rr.liRoleRoleRoleId and rp2.liRolePersonPersonId=rp.liRolePersonPersonId and rp2.liRolePersonIncludedRoleId=rp.liRolePersonRoleId)", null, scope.Transaction);
                }
                while (insertCount > 0);

                // Refreshes the section-rights cache once the derived memberships are complete, as
                // Reduce does.
                scope.Connection.Execute("exec spUpdateHdSectionRightsCache", null, scope.Transaction);
            }
        }

        /// <summary>
        /// Removes tRoleRole links by their iRoleRoleId, except links that pair the everyone group
        /// with the registered-users group in either direction. Returns false when fewer links
        /// qualified than ids were given, which happens with protected links or unknown ids.
        /// Returns true otherwise, including for an empty list.
        /// </summary>
        public static bool RemoveGroupMembershipFrom(string ids)
        {
            List<int> iProductIds = ids.ToIntList(',');
            if (iProductIds.Count() == 0) return true;

            using (var scope = ConnectionScope.Get())
            {
                // This select runs before the delete so the group names can still be joined for
                // the audit records.
                string sql = @"               
select MEM.sRole AS removed, R.sRole
    from tRoleRole RR 
        left join tRole R on R.iRoleId = RR.liRoleRoleRoleId 
        left join tRole MEM on MEM.iRoleId = RR.liRoleRoleMemberRoleId 
     where RR.iRoleRoleId in @roleRoleIds
        and not (R.bRoleEveryone = 1 and MEM.RoleBehaviorId = @registeredUsers) 
        and not (MEM.bRoleEveryone = 1 and R.RoleBehaviorId = @registeredUsers)";

                var removedMemberRoles = scope.Connection.Query(sql, new { roleRoleIds = iProductIds, registeredUsers = RoleBehavior.RoleBehaviorId.RegisteredUsers }, scope.Transaction);

                foreach (var e in removedMemberRoles)
                {
                    Dictionary<string, string> properties = new Dictionary<string, string>();
                    properties.Add("Group/person", "[" + e.removed + "]");
                    properties.Add("Group name", "[" + e.sRole + "]");
                    AuditLog.LogAuditRecord(AuditLog.MessageType.GroupRemove, properties, true);
                }

                // The log insert and the delete share the same filters, so each logged row matches
                // one deleted link. The insert comes first because after the delete its joins
                // would find nothing.
                string UpdateGroupMemberships = $@"
insert into RoleMembershipLog([TimeStamp], MemberTypeId, Member, OperationId, [Group], ModifiedBy) 
select GETUTCDATE(), 2, MEM.sRole, 2, R.sRole, CURR.sPerson
    from tRoleRole RR 
        left join tRole R on R.iRoleId = RR.liRoleRoleRoleId 
        left join tRole MEM on MEM.iRoleId = RR.liRoleRoleMemberRoleId 
        left join tPerson CURR on CURR.iPersonId = @PersonId
     where RR.iRoleRoleId in @roleRoleIds
        and not (R.bRoleEveryone = 1 and MEM.RoleBehaviorId = @registeredUsers) 
        and not (MEM.bRoleEveryone = 1 and R.RoleBehaviorId = @registeredUsers)
	
    delete rr
    from tRoleRole rr
        left join tRole r1 on r1.iRoleId = rr.liRoleRoleRoleId 
        left join tRole r2 on r2.iRoleId = rr.liRoleRoleMemberRoleId
    where iRoleRoleId in @roleRoleIds
        and not (r1.bRoleEveryone = 1 and r2.RoleBehaviorId = @registeredUsers) 
        and not (r2.bRoleEveryone = 1 and r1.RoleBehaviorId = @registeredUsers)";

                // ModifiedBy comes from the tPerson row of the current person; with no such row
                // the left join leaves it null and the link is still logged and deleted.
                scope.Connection.Execute(UpdateGroupMemberships, new { roleRoleIds = iProductIds, PersonId = PersonPrincipal.CurrentPersonId, registeredUsers = RoleBehavior.RoleBehaviorId.RegisteredUsers }, scope.Transaction);

                // Drops derived person rows that depended on the removed links; this opens its own
                // scope inside the current one.
                RolePersonIncluded_Reduce();

                // For example ids "10,11,12" where 11 is a protected link selects two rows, so the
                // call returns false while links 10 and 12 are still removed.
                if (removedMemberRoles.Count() != iProductIds.Count()) return false;
                return true;
            }
        }

        /// <summary>
        /// Removes tRolePerson rows by their iRolePersonId, skipping rows that belong to the
        /// registered-users group, then removes derived rows that lost their support. userId only
        /// supplies the person name written to RoleMembershipLog; the rows deleted are chosen by
        /// the id list alone. The return value follows the same count comparison as
        /// RemoveGroupMembershipFrom.
        /// </summary>
        public static bool RemoveUserMembershipFrom(int userId, string ids)
        {
            List<int> iProductIds = ids.ToIntList(',');
            if (iProductIds.Count() == 0) return true;

            using (var scope = ConnectionScope.Get())
            {
                // The login shown in the audit record falls back to SamAccountName when
                // sPersonLogin is null.
                string sql = @"               
select R.sRole, P.sPerson, isnull(P.sPersonLogin, P.SamAccountName) as sPersonLogin
    from tRolePerson RP 
        left join tRole R on R.iRoleId = RP.liRolePersonRoleId
	    left join tPerson P on P.iPersonId = RP.liRolePersonPersonId
	where RP.iRolePersonId in @rolePersonIds
        and R.RoleBehaviorId <> @registeredUsers";

                var removedMemberRoles = scope.Connection.Query(sql, new { rolePersonIds = iProductIds, registeredUsers = RoleBehavior.RoleBehaviorId.RegisteredUsers }, scope.Transaction);

                foreach (var e in removedMemberRoles)
                {
                    Dictionary<string, string> properties = new Dictionary<string, string>();
                    properties.Add("Group/person", "" + e.sPerson + " (" + e.sPersonLogin + ")");
                    properties.Add("Group name", "[" + e.sRole + "]");
                    AuditLog.LogAuditRecord(AuditLog.MessageType.GroupRemove, properties, true);
                }

                // Member comes from the tPerson row for @UserId rather than from each link's own
                // person, so every log row in one call names the same person.
                string UpdateGroupMemberships = $@"
insert into RoleMembershipLog([TimeStamp], MemberTypeId, Member, OperationId, [Group], ModifiedBy) 
    select GETUTCDATE(), 1, P.sPerson, 2, R.sRole, CURR.sPerson 
    from tRolePerson RP 
        left join tRole R on R.iRoleId = RP.liRolePersonRoleId 
        left join tPerson P on P.iPersonId = @UserId
        left join tPerson CURR on CURR.iPersonId = @PersonId 
    where RP.iRolePersonId  in @rolePersonIds
        and R.RoleBehaviorId <> @registeredUsers
	
    delete rp
    from tRolePerson rp
        inner join tRole r on r.iRoleId = rp.liRolePersonRoleId
    where iRolePersonId in @rolePersonIds
        and r.RoleBehaviorId != @registeredUsers";

                scope.Connection.Execute(UpdateGroupMemberships, new { rolePersonIds = iProductIds, UserId = userId, PersonId = PersonPrincipal.CurrentPersonId, registeredUsers = RoleBehavior.RoleBehaviorId.RegisteredUsers }, scope.Transaction);

                // Removing direct rows can strand derived rows that went through them; Reduce
                // clears those.
                RolePersonIncluded_Reduce();

                if (removedMemberRoles.Count() != iProductIds.Count()) return false;
                return true;
            }
        }

        /// <summary>
        /// Removes tRolePerson rows by id like RemoveUserMembershipFrom, but the audit and log name
        /// each row's own person. The inner join to tRole means rows whose role no longer exists
        /// are neither logged nor deleted. This method does not call RolePersonIncluded_Reduce and
        /// returns nothing.
        /// </summary>
        public static void RemoveUsersFromGroup(string ids)
        {
            List<int> iProductIds = ids.ToIntList(',');
            if (iProductIds.Count() == 0) return;

            using (var scope = ConnectionScope.Get())
            {
                string sql = @"               
    select P.sPerson, isnull(P.sPersonLogin, P.SamAccountName) as sPersonLogin, R.sRole
    from tRolePerson RP 
        inner join tRole R on R.iRoleId = RP.liRolePersonRoleId
		left join tPerson P on P.iPersonId = RP.liRolePersonPersonId
    where RP.iRolePersonId in @rolePersonIds
        and R.RoleBehaviorId <> @registeredUsers;";

                var removedMember = scope.Connection.Query(sql, new { rolePersonIds = iProductIds, registeredUsers = RoleBehavior.RoleBehaviorId.RegisteredUsers }, scope.Transaction);

                foreach (var e in removedMember)
                {
                    Dictionary<string, string> properties = new Dictionary<string, string>();
                    properties.Add("Group/person", "" + e.sPerson + " (" + e.sPersonLogin + ")");
                    properties.Add("Group name", "[" + e.sRole + "]");
                    AuditLog.LogAuditRecord(AuditLog.MessageType.GroupRemove, properties, true);
                }

                // Both statements repeat the inner join and the registered-users filter of the
                // select above, so log, audit and delete all cover the same rows.
                string UpdateGroupMemberships = $@"
insert into RoleMembershipLog([TimeStamp], MemberTypeId, Member, OperationId, [Group], ModifiedBy) 
    select GETUTCDATE(), 1, P.sPerson, 2, R.sRole, CURR.sPerson
    from tRolePerson RP 
        inner join tRole R on R.iRoleId = RP.liRolePersonRoleId
		left join tPerson P on P.iPersonId = RP.liRolePersonPersonId
		left join tPerson CURR on CURR.iPersonId = @PersonId 
    where RP.iRolePersonId in @rolePersonIds
        and R.RoleBehaviorId <> @registeredUsers;

    delete rp
    from tRolePerson rp
        inner join tRole r on r.iRoleId = rp.liRolePersonRoleId
    where iRolePersonId in @rolePersonIds
        and r.RoleBehaviorId <> @registeredUsers";

                scope.Connection.Execute(UpdateGroupMemberships, new { rolePersonIds = iProductIds, PersonId = PersonPrincipal.CurrentPersonId, registeredUsers = RoleBehavior.RoleBehaviorId.RegisteredUsers }, scope.Transaction);
            }
        }

        /// <summary>
        /// Removes tRoleRole links by id with the same everyone/registered-users guard as
        /// RemoveGroupMembershipFrom and logs each one, but returns nothing and does not call
        /// RolePersonIncluded_Reduce.
        /// </summary>
        public static void RemoveRolesFromGroup(string ids)
        {
            List<int> iProductIds = ids.ToIntList(',');
            if (iProductIds.Count() == 0) return;

            using (var scope = ConnectionScope.Get())
            {
                string sql = @"               
       select MEM.sRole AS removed, R.sRole 
    from tRoleRole RR 
        left join tRole R on R.iRoleId = RR.liRoleRoleRoleId 
        left join tRole MEM on MEM.iRoleId = RR.liRoleRoleMemberRoleId 
    where RR.iRoleRoleId in @roleRoleIds
        and not (R.bRoleEveryone = 1 and MEM.RoleBehaviorId = @registeredUsers) 
        and not (MEM.bRoleEveryone = 1 and R.RoleBehaviorId = @registeredUsers);";

                var removedMember = scope.Connection.Query(sql, new { roleRoleIds = iProductIds, registeredUsers = RoleBehavior.RoleBehaviorId.RegisteredUsers }, scope.Transaction);

                foreach (var e in removedMember)
                {
                    Dictionary<string, string> properties = new Dictionary<string, string>();
                    properties.Add("Group/person", "[" + e.removed + "]");
                    properties.Add("Group name", "[" + e.sRole + "]");
                    AuditLog.LogAuditRecord(AuditLog.MessageType.GroupRemove, properties, true);
                }

                // The delete repeats the guard of the log insert word for word, so protected links
                // are neither logged nor removed.
                string UpdateGroupMemberships = $@"
insert into RoleMembershipLog([TimeStamp], MemberTypeId, Member, OperationId, [Group], ModifiedBy) 
    select GETUTCDATE(), 2, MEM.sRole, 2, R.sRole, CURR.sPerson 
    from tRoleRole RR 
        left join tRole R on R.iRoleId = RR.liRoleRoleRoleId 
        left join tRole MEM on MEM.iRoleId = RR.liRoleRoleMemberRoleId 
        left join tPerson CURR on CURR.iPersonId = @PersonId
    where RR.iRoleRoleId in @roleRoleIds
        and not (R.bRoleEveryone = 1 and MEM.RoleBehaviorId = @registeredUsers) 
        and not (MEM.bRoleEveryone = 1 and R.RoleBehaviorId = @registeredUsers)

delete rr
from tRoleRole rr
    left join tRole R on R.iRoleId = rr.liRoleRoleRoleId 
    left join tRole MEM on MEM.iRoleId = rr.liRoleRoleMemberRoleId 
where rr.iRoleRoleId in @roleRoleIds
    and not (R.bRoleEveryone = 1 and MEM.RoleBehaviorId = @registeredUsers) 
    and not (MEM.bRoleEveryone = 1 and R.RoleBehaviorId = @registeredUsers)";

                scope.Connection.Execute(UpdateGroupMemberships, new { roleRoleIds = iProductIds, PersonId = PersonPrincipal.CurrentPersonId, registeredUsers = RoleBehavior.RoleBehaviorId.RegisteredUsers }, scope.Transaction);
            }
        }

        /// <summary>
        /// Adds direct person members and then member groups to roleId, one round trip per id. For
        /// each id the same existence test gates the audit record, the log row and the insert, so
        /// an id that is already linked produces none of them. RolePersonIncluded_Grow runs once at
        /// the end to spread the new memberships to parent groups.
        /// </summary>
        public static void AddMembersToGroup(int roleId, string roleIds, string personIds)
        {
            using (var scope = ConnectionScope.Get())
            {
                if (!String.IsNullOrEmpty(personIds))
                {
                    // The pieces are not parsed in C#; each string is bound as a parameter and
                    // compared with the integer columns in SQL, so a non-numeric piece fails at
                    // the database.
                    string[] arrayIds = personIds.Split(',');
                    foreach (string id in arrayIds)
                    {
                        // Only direct rows (liRolePersonIncludedRoleId null) count as existing
                        // membership, so a person reached only through a nested group still gets a
                        // direct row.
                        string sql = @"               
  select P.sPerson, isnull(P.sPersonLogin, P.SamAccountName) as sPersonLogin, R.sRole 
    from tRole R 
        left join tPerson P on P.iPersonId = @AddedPersonId
    where R.iRoleId = @RoleId
        and R.RoleBehaviorId != @registeredUsers
        and not exists(select * from tRolePerson where liRolePersonRoleId=@RoleId and liRolePersonPersonId=@AddedPersonId and liRolePersonIncludedRoleId IS NULL)";

                        // Returns no row when roleId does not exist, is the registered-users
                        // group, or already has the person as a direct member; the person join is
                        // left, so an unknown person still gives a row with a null name.
                        var addedMember = scope.Connection.Query(sql, new { RoleId = roleId, AddedPersonId = id, registeredUsers = RoleBehavior.RoleBehaviorId.RegisteredUsers }, scope.Transaction);

                        if (addedMember.Count() != 0)
                        {
                            Dictionary<string, string> properties = new Dictionary<string, string>();
                            properties.Add("Group/person", "" + addedMember.First().sPerson + " (" + addedMember.First().sPersonLogin + ")");
                            properties.Add("Group name", "[" + addedMember.First().sRole + "]");
                            AuditLog.LogAuditRecord(AuditLog.MessageType.GroupAdd, properties, true);
                        }

                        string UpdateGroupMemberships = $@"
insert into RoleMembershipLog([TimeStamp], MemberTypeId, Member, OperationId, [Group], ModifiedBy) 
    select GETUTCDATE(), 1, P.sPerson, 1, R.sRole, CURR.sPerson 
    from tRole R 
        left join tPerson P on P.iPersonId = @AddedPersonId
        left join tPerson CURR on CURR.iPersonId =  @PersonId
    where R.iRoleId = @RoleId
        and R.RoleBehaviorId != @registeredUsers
        and not exists(select * from tRolePerson where liRolePersonRoleId=@RoleId and liRolePersonPersonId=@AddedPersonId and liRolePersonIncludedRoleId IS NULL)

insert into tRolePerson (liRolePersonRoleId, liRolePersonPersonId) 
    select @RoleId, iPersonId 
    from tPerson 
    where iPersonId=@AddedPersonId 
        and not exists(select * from tRolePerson where liRolePersonRoleId=@RoleId and liRolePersonPersonId=@AddedPersonId and liRolePersonIncludedRoleId IS NULL)
";

                        // Query runs the insert batch here; its result is not used.
                        scope.Connection.Query(UpdateGroupMemberships, new { RoleId = roleId, PersonId = PersonPrincipal.CurrentPersonId, AddedPersonId = id, registeredUsers = RoleBehavior.RoleBehaviorId.RegisteredUsers }, scope.Transaction);
                    }
                }

                if (!String.IsNullOrEmpty(roleIds))
                {
                    string[] arrayRoleIds = roleIds.Split(',');

                    foreach (string id in arrayRoleIds)
                    {
                        // Skips the audit when the group would be added to itself or the link
                        // already exists.
                        string sql = @"               
  select RR.sRole AS Added, R.sRole 
    from tRole R 
        left join tRole RR on RR.iRoleId = @AddedRoleId 
    where R.iRoleId = @RoleId
        and R.iRoleId <> @AddedRoleId
        and not exists(select * from tRoleRole where liRoleRoleRoleId=@RoleId and liRoleRoleMemberRoleId=@AddedRoleId)";

                        var addedMember = scope.Connection.Query(sql, new { RoleId = roleId, AddedRoleId = id, registeredUsers = RoleBehavior.RoleBehaviorId.RegisteredUsers }, scope.Transaction);

                        if (addedMember.Count() != 0)
                        {
                            Dictionary<string, string> properties = new Dictionary<string, string>();
                            properties.Add("Group/person", "[" + addedMember.First().Added + "]");
                            properties.Add("Group name", "[" + addedMember.First().sRole + "]");
                            AuditLog.LogAuditRecord(AuditLog.MessageType.GroupAdd, properties, true);
                        }

                        string UpdateGroupMemberships = $@"
insert into RoleMembershipLog([TimeStamp], MemberTypeId, Member, OperationId, [Group], ModifiedBy) 
    select GETUTCDATE(), 2, RR.sRole, 1, R.sRole, CURR.sPerson 
    from tRole R 
        left join tRole RR on RR.iRoleId = @AddedRoleId 
        left join tPerson CURR on CURR.iPersonId = @PersonId
    where R.iRoleId = @RoleId
        and R.iRoleId <> @AddedRoleId
        and not exists(select * from tRoleRole where liRoleRoleRoleId=@RoleId and liRoleRoleMemberRoleId=@AddedRoleId)

insert into tRoleRole (liRoleRoleRoleId, liRoleRoleMemberRoleId) 
    select iRoleId, @AddedRoleId  
    from tRole 
    where iRoleId=@RoleId 
        and iRoleId<>@AddedRoleId 
        and not exists(select * from tRoleRole where liRoleRoleRoleId=@RoleId and liRoleRoleMemberRoleId=@AddedRoleId )
";

                        scope.Connection.Query(UpdateGroupMemberships, new { RoleId = roleId, PersonId = PersonPrincipal.CurrentPersonId, AddedRoleId = id }, scope.Transaction);
                    }
                }

                // Runs inside this method's scope after all ids, so derived rows cover both the
                // new persons and the new nested groups.
                RolePersonIncluded_Grow();
            }
        }

        /// <summary>
        /// Makes roleId a member of each listed group, the reverse of the group branch of
        /// AddMembersToGroup. Target groups that are the everyone group, the registered-users group
        /// or roleId itself are skipped, as are links that already exist. roleIds is split without
        /// a null check.
        /// </summary>
        public static void AddGroupMembership(int roleId, string roleIds)
        {
            using (var scope = ConnectionScope.Get())
            {
                string[] arrayRoleIds = roleIds.Split(',');

                foreach (string id in arrayRoleIds)
                {
                    // The aliases are swapped compared with AddMembersToGroup: R is the parent
                    // group being joined and RR is roleId, so "added" names roleId and sRole names
                    // the parent.
                    string sql = @"               
  select RR.sRole AS added, R.sRole 
    from tRole R 
        left join tRole RR on RR.iRoleId =@RoleId 
    where R.iRoleId=@AddedRoleId 
        and R.bRoleEveryone=0 
        and R.iRoleId<>@RoleId 
        and R.RoleBehaviorId <> @registeredUsers
        and not exists(select * from tRoleRole where liRoleRoleRoleId=@AddedRoleId and liRoleRoleMemberRoleId=@RoleId)";

                    var addedMember = scope.Connection.Query(sql, new { RoleId = roleId, AddedRoleId = id, registeredUsers = RoleBehavior.RoleBehaviorId.RegisteredUsers }, scope.Transaction);

                    if (addedMember.Count() != 0)
                    {
                        Dictionary<string, string> properties = new Dictionary<string, string>();
                        properties.Add("Group/person", "[" + addedMember.First().added + "]");
                        properties.Add("Group name", "[" + addedMember.First().sRole + "]");
                        AuditLog.LogAuditRecord(AuditLog.MessageType.GroupAdd, properties, true);
                    }

                    string UpdateGroupMemberships = $@"
insert into RoleMembershipLog([TimeStamp], MemberTypeId, Member, OperationId, [Group], ModifiedBy) 
    select GETUTCDATE(), 2, RR.sRole, 1, R.sRole, CURR.sPerson 
    from tRole R 
        left join tRole RR on RR.iRoleId =@RoleId 
        left join tPerson CURR on CURR.iPersonId = @PersonId 
    where R.iRoleId=@AddedRoleId 
        and R.bRoleEveryone=0 
        and R.iRoleId<>@RoleId 
        and R.RoleBehaviorId <> @registeredUsers
        and not exists(select * from tRoleRole where liRoleRoleRoleId=@AddedRoleId and liRoleRoleMemberRoleId=@RoleId)

insert into tRoleRole (liRoleRoleRoleId, liRoleRoleMemberRoleId)
    select iRoleId, @RoleId
    from tRole 
    where iRoleId=@AddedRoleId
        and bRoleEveryone=0 
        and iRoleId<>@RoleId 
        and RoleBehaviorId <> @registeredUsers
        and not exists(select * from tRoleRole where liRoleRoleRoleId=@AddedRoleId and liRoleRoleMemberRoleId=@RoleId)";

                    scope.Connection.Query(UpdateGroupMemberships, new { RoleId = roleId, PersonId = PersonPrincipal.CurrentPersonId, AddedRoleId = id, registeredUsers = RoleBehavior.RoleBehaviorId.RegisteredUsers }, scope.Transaction);
                }
            }

            // Called after this method's scope is disposed, unlike AddMembersToGroup, which calls
            // it inside its scope.
            RolePersonIncluded_Grow();
        }

        /// <summary>
        /// Searches groups whose name contains pattern, without regard to case or accents through
        /// the Latin1_General_CI_AI collation. A null pattern becomes empty, and with the
        /// surrounding % wildcards that matches every name. Rows carry the tenant name and the
        /// shared suggestion shape.
        /// </summary>
        public static IEnumerable<object> GetSuggestedGroups(string pattern = "", bool checkRightsForGroups = false, bool includeRegisteredUsers = false, bool includeEveryone = false)
        {
            using (var scope = ConnectionScope.Get())
            {
                pattern = pattern ?? string.Empty;
                string sql = "";

                // Non-admins asking for a rights check get a recursive query instead, and
                // includeEveryone and includeRegisteredUsers are not applied on that path.
                if (checkRightsForGroups && !PersonPrincipal.CurrentPerson.IsAdmin())
                {
                    // RoleMembers pairs every role with itself at level 0 and with each role
                    // nested under it, down to level 99. Groups nested at any depth under a role
                    // whose RoleBehaviorId equals the formatted constant are excluded, and so are
                    // those roles themselves through their level 0 row. maxrecursion 100 sits
                    // above the lvl < 99 cap, so the cap ends the recursion before SQL Server's
                    // limit raises an error.
                    sql = string.Format(@"
                    ;with RoleMembers as
                    (
                        select iRoleId as RoleId, iRoleId as MemberRoleId, 0 as lvl from tRole
                        union all
                        select RM.RoleId, RR.liRoleRoleMemberRoleId, RM.lvl + 1
                        from RoleMembers RM
                        inner join tRoleRole RR ON RM.MemberRoleId = RR.liRoleRoleRoleId
                        where RM.lvl < 99
                    )

                    select r.iRoleId Id,
	                    r.sRole DisplayLine1,
	                    NULL as PersonEmail,
	                    NULL as PersonEmail2,
	                    NULL as DisplayLine2,
                        r.sDesc as Description,
                        t.[Name] as Tenant,
	                    convert(bit, 0) as IsPerson, 
	                    NULL as PersonPortraitHash 
                        From tRole r
                        left join AzureAdTenant t on r.AzureAdTenantId=t.id
	                    where r.sRole like '%' + @pattern + '%' collate Latin1_General_CI_AI
		                    and r.iRoleId not in (select MemberRoleId from RoleMembers where 
                                RoleMembers.RoleId IN (SELECT iRoleId FROM tRole WHERE RoleBehaviorId = {0})
                            )
                    order by DisplayLine1 asc
                    option (maxrecursion 100)", 3);
                }
                else
                {
                     // The flag filters are appended as literal SQL; a true flag drops its clause,
                     // e.g. includeEveryone false adds "AND r.bRoleEveryone != 1".
                     sql = @"               
                    select r.iRoleId Id,
	                    r.sRole DisplayLine1,
	                    NULL as PersonEmail,
	                    NULL as PersonEmail2,
	                    NULL as DisplayLine2,
                        r.sDesc as Description,
                        t.[Name] as Tenant,
	                    convert(bit, 0) as IsPerson, 
                        NULL as PersonPortraitHash
                        From tRole r
                        left join AzureAdTenant t on r.AzureAdTenantId=t.id
	                    where r.sRole like '%' + @pattern + '%' collate Latin1_General_CI_AI " + (includeEveryone ? "" : "AND r.bRoleEveryone != 1 ") + (includeRegisteredUsers ? "" : "AND r.RoleBehaviorId != 20 ") + "order by DisplayLine1 asc";
                }

                // Dapper returns dynamic rows, which callers see as object.
                return scope.Connection.Query(sql, new { pattern = pattern }, scope.Transaction);
            }
        }

        /// <summary>
        /// Lists groups with SolverGroup and Solver rights on sectionId. With isTemplate the
        /// requester is ignored. Otherwise the rights row's RequesterRoleId must be a group that
        /// requesterId is in through tRolePerson, which includes derived rows built by
        /// RolePersonIncluded_Grow. distinct merges a group that has several matching rights rows
        /// in the section.
        /// </summary>
        public static IEnumerable<object> GetSectionSolverGroups(int sectionId, int requesterId, bool isTemplate = false, string pattern = "")
        {
            using (var scope = ConnectionScope.Get())
            {
                if (pattern == null)
                {
                    pattern = "";
                }

                string sql = "";
                if (isTemplate)
                {
                    sql = @"
select distinct r.iRoleId Id,
	r.sRole DisplayLine1,
	NULL as PersonEmail,
	NULL as PersonEmail2,
	NULL as DisplayLine2,
    r.sDesc as Description,
    t.[Name] as Tenant,
	convert(bit, 0) as IsPerson,
    NULL as PersonPortraitHash
from tRole r
join tHdSectionRights hsr on hsr.liHdSectionRightsRoleId = r.iRoleId
left join AzureAdTenant t on r.AzureAdTenantId=t.id
where hsr.liHdSectionRightsHdSectionId = @sectionId 
    and hsr.SolverGroup = 1 
    and hsr.Solver = 1 
    and r.sRole like '%' + @pattern + '%' collate Latin1_General_CI_AI
order by DisplayLine1 asc";
                }
                else
                {
                    sql = @"               
select distinct r.iRoleId Id,
	r.sRole DisplayLine1,
	NULL as PersonEmail,
	NULL as PersonEmail2,
	NULL as DisplayLine2,
    r.sDesc as Description,
    t.[Name] as Tenant,
	convert(bit, 0) as IsPerson,
    NULL as PersonPortraitHash
from tRole r
join tHdSectionRights hsr on hsr.liHdSectionRightsRoleId = r.iRoleId
left join AzureAdTenant t on r.AzureAdTenantId=t.id
where hsr.liHdSectionRightsHdSectionId = @sectionId 
    and hsr.SolverGroup = 1 
    and hsr.Solver = 1 
    and hsr.RequesterRoleId in (select distinct liRolePersonRoleId from tRolePerson where liRolePersonPersonId = @requesterId) 
    and r.sRole like '%' + @pattern + '%' collate Latin1_General_CI_AI
order by DisplayLine1 asc";
                }

                return scope.Connection.Query(sql, new { sectionId = sectionId, requesterId = requesterId, pattern = pattern }, scope.Transaction);
            }
        }

        /// <summary>
        /// Same as GetSectionSolverGroups except that rights rows are filtered on ExceptionalSolver
        /// instead of Solver.
        /// </summary>
        public static IEnumerable<object> GetSectionExceptionalSolverGroups(int sectionId, int requesterId, bool isTemplate = false, string pattern = "")
        {
            using (var scope = ConnectionScope.Get())
            {
                if (pattern == null)
                {
                    pattern = "";
                }

                string sql = "";

                if (isTemplate)
                {
                    sql = @"     
select distinct r.iRoleId Id,
	r.sRole DisplayLine1,
	NULL as PersonEmail,
	NULL as PersonEmail2,
	NULL as DisplayLine2,
    r.sDesc as Description,
    t.[Name] as Tenant,
	convert(bit, 0) as IsPerson,
    NULL as PersonPortraitHash
from tRole r
join tHdSectionRights hsr on hsr.liHdSectionRightsRoleId = r.iRoleId
left join AzureAdTenant t on r.AzureAdTenantId=t.id
where hsr.liHdSectionRightsHdSectionId = @sectionId 
	and SolverGroup = 1 
	and ExceptionalSolver = 1 
	and r.sRole like '%' + @pattern + '%' collate Latin1_General_CI_AI
order by DisplayLine1 asc";
                }
                else
                {
                    sql = @"
select distinct r.iRoleId Id,
	r.sRole DisplayLine1,
	NULL as PersonEmail,
	NULL as PersonEmail2,
	NULL as DisplayLine2,
    r.sDesc as Description,
    t.[Name] as Tenant,
	convert(bit, 0) as IsPerson,
    NULL as PersonPortraitHash
from tRole r
join tHdSectionRights hsr on hsr.liHdSectionRightsRoleId = r.iRoleId
left join AzureAdTenant t on r.AzureAdTenantId=t.id
where hsr.liHdSectionRightsHdSectionId = @sectionId 
	and SolverGroup = 1 
	and ExceptionalSolver = 1 
    and hsr.RequesterRoleId in (select distinct liRolePersonRoleId from tRolePerson where liRolePersonPersonId = @requesterId) 
	and r.sRole like '%' + @pattern + '%' collate Latin1_General_CI_AI
order by DisplayLine1 asc";
                }

                return scope.Connection.Query(sql, new { sectionId = sectionId, requesterId = requesterId, pattern = pattern }, scope.Transaction);
            }
        }

        /// <summary>
        /// Solver groups of every section whose TicketTypeId equals processId, with no requester
        /// filter; distinct merges a group that serves several of those sections.
        /// </summary>
        public static IEnumerable<object> GetSolverGroupsForProcess(int processId, string pattern = "")
        {
            using (var scope = ConnectionScope.Get())
            {
                pattern = pattern ?? string.Empty;
                string sql = @"               
select distinct r.iRoleId Id,
	r.sRole DisplayLine1,
	NULL as PersonEmail,
	NULL as PersonEmail2,
	NULL as DisplayLine2,
    r.sDesc as Description,
    t.[Name] as Tenant,
	convert(bit, 0) as IsPerson,
    NULL as PersonPortraitHash
from tHdSection s
join tHdSectionRights hsr on hsr.liHdSectionRightsHdSectionId = s.iHdSectionId and hsr.SolverGroup = 1 and hsr.Solver = 1
join tRole r on r.iRoleId = hsr.liHdSectionRightsRoleId and r.sRole like '%' + @pattern + '%' collate Latin1_General_CI_AI
left join AzureAdTenant t on r.AzureAdTenantId=t.id
where s.TicketTypeId = @processId
order by DisplayLine1 asc";

                return scope.Connection.Query(sql, new { processId = processId, pattern = pattern }, scope.Transaction);
            }
        }

        /// <summary>
        /// Same as GetSolverGroupsForProcess except that the rights join requires ExceptionalSolver
        /// instead of Solver.
        /// </summary>
        public static IEnumerable<object> GetExceptionalSolverGroupsForProcess(int processId, string pattern = "")
        {
            using (var scope = ConnectionScope.Get())
            {
                pattern = pattern ?? string.Empty;
                string sql = @"               
select distinct r.iRoleId Id,
	r.sRole DisplayLine1,
	NULL as PersonEmail,
	NULL as PersonEmail2,
	NULL as DisplayLine2,
    r.sDesc as Description,
    t.[Name] as Tenant,
	convert(bit, 0) as IsPerson,
    NULL as PersonPortraitHash
from tHdSection s
join tHdSectionRights hsr on hsr.liHdSectionRightsHdSectionId = s.iHdSectionId and hsr.SolverGroup = 1 and hsr.ExceptionalSolver = 1
join tRole r on r.iRoleId = hsr.liHdSectionRightsRoleId and r.sRole like '%' + @pattern + '%' collate Latin1_General_CI_AI
left join AzureAdTenant t on r.AzureAdTenantId=t.id
where s.TicketTypeId = @processId
order by DisplayLine1 asc";

                return scope.Connection.Query(sql, new { processId = processId, pattern = pattern }, scope.Transaction);
            }
        }

        /// <summary>
        /// Returns the solver groups that fit every listed ticket at once. The ticket ids are
        /// loaded into the temporary table #temp1 so the main query can join and count them, and
        /// each id gets its own parameter.
        /// </summary>
        public static IEnumerable<object> GetSolverGroupsForTickets(string ticketIds, string pattern = "")
        {
            using (var scope = ConnectionScope.Get())
            {
                if (pattern == null)
                {
                    pattern = "";
                }

                scope.Connection.Execute("create table #temp1 (liHdTicketId int)", null, scope.Transaction);
                string insertSql = @"insert into #temp1 (liHdTicketId) values ";
                var insertParameters = new DynamicParameters();
                string[] ticketArray = ticketIds.Split(',');
                // One VALUES tuple per id: "5,9" builds "values (@ticketId0),(@ticketId1)," and
                // the trailing comma is removed after the loop.
                for (int i = 0; i < ticketArray.Length; i++)
                {
                    insertSql += $@"(@ticketId{i}),";
                    insertParameters.Add("ticketId" + i, ticketArray[i]);
                }
                insertSql = insertSql.Remove(insertSql.Length - 1);
                scope.Connection.Execute(insertSql, insertParameters, scope.Transaction);   

                // The inner query gives one row per group and ticket where the group solves the
                // ticket's own section and the ticket user belongs to the rights row's requester
                // group. The outer group by counts tickets per group and keeps groups whose count
                // equals the #temp1 row count. For tickets 5 and 9, a group fitting both counts 2
                // and is kept; one fitting only ticket 5 counts 1 and is dropped.
                string sql = @"               
select tr.iRoleId Id,
	tr.sRole DisplayLine1,
	NULL as PersonEmail,
	NULL as PersonEmail2,
	NULL as DisplayLine2,
    tr.sDesc as Description,
    tr.Tenant as Tenant,
	convert(bit, 0) as IsPerson,
    NULL as PersonPortraitHash
from (
    select iRoleId, sRole, sDesc, Tenant, COUNT(*) cnt
	from (
        select r.iRoleId, r.sRole, sDesc, t.iHdTicketId, aat.[Name] as Tenant
        from tRole r
        join tHdSectionRights hsr on hsr.liHdSectionRightsRoleId = r.iRoleId
        join tHdTicket t on t.liHdTicketHdSectionId = hsr.liHdSectionRightsHdSectionId
        join #temp1 tmp on tmp.liHdTicketId = t.iHdTicketId
        left join AzureAdTenant aat on r.AzureAdTenantId=aat.id
        where SolverGroup = 1 and hsr.Solver = 1 and hsr.RequesterRoleId in (select distinct liRolePersonRoleId from tRolePerson where liRolePersonPersonId = liHdTicketUserPersonId) 
        group by r.iRoleId, r.sRole, r.sDesc, t.iHdTicketId, aat.[Name]
    ) as tab
    group by iRoleId, sRole, sDesc, Tenant
    having count(*) = (select count(*) from #temp1)
) as tr 
where tr.sRole like '%' + @pattern + '%' collate Latin1_General_CI_AI
order by tr.sRole";

                // The pattern is applied after the count check, so it narrows the result without
                // changing which groups pass the all-tickets test.
                return scope.Connection.Query(sql, new { pattern = pattern }, scope.Transaction);
            }
        }

        /// <summary>
        /// Same as GetSolverGroupsForTickets except that rights rows are filtered on
        /// ExceptionalSolver instead of Solver.
        /// </summary>
        public static IEnumerable<object> GetExceptionalSolverGroupsForTickets(string ticketIds, string pattern = "")
        {
            using (var scope = ConnectionScope.Get())
            {
                if (pattern == null)
                {
                    pattern = "";
                }

                scope.Connection.Execute("create table #temp1 (liHdTicketId int)", null, scope.Transaction);
                string insertSql = @"insert into #temp1 (liHdTicketId) values ";
                var insertParameters = new DynamicParameters();
                string[] ticketArray = ticketIds.Split(',');
                for (int i = 0; i < ticketArray.Length; i++)
                {
                    insertSql += $@"(@ticketId{i}),";
                    insertParameters.Add("ticketId" + i, ticketArray[i]);
                }
                insertSql = insertSql.Remove(insertSql.Length - 1);
                scope.Connection.Execute(insertSql, insertParameters, scope.Transaction);   

                // If a ticket id repeats, #temp1 counts it twice while the inner group by counts
                // that ticket once per group, so no group reaches the total.
                string sql = @"               
select tr.iRoleId Id,
	tr.sRole DisplayLine1,
	NULL as PersonEmail,
	NULL as PersonEmail2,
	NULL as DisplayLine2,
    tr.sDesc as Description,
    tr.Tenant as Tenant,
	convert(bit, 0) as IsPerson,
    NULL as PersonPortraitHash
from (
    select iRoleId, sRole, sDesc, Tenant, COUNT(*) cnt
	from (
        select r.iRoleId, r.sRole, sDesc, t.iHdTicketId, aat.[Name] as Tenant
        from tRole r
        join tHdSectionRights hsr on hsr.liHdSectionRightsRoleId = r.iRoleId
        join tHdTicket t on t.liHdTicketHdSectionId = hsr.liHdSectionRightsHdSectionId
        join #temp1 tmp on tmp.liHdTicketId = t.iHdTicketId
        left join AzureAdTenant aat on r.AzureAdTenantId=aat.id        
        where SolverGroup = 1 and ExceptionalSolver = 1 and hsr.RequesterRoleId in (select distinct liRolePersonRoleId from tRolePerson where liRolePersonPersonId = liHdTicketUserPersonId) 
        group by r.iRoleId, r.sRole, r.sDesc, t.iHdTicketId, aat.[Name]
    ) as tab
    group by iRoleId, sRole, sDesc, Tenant
    having count(*) = (select count(*) from #temp1)
) as tr 
where tr.sRole like '%' + @pattern + '%' collate Latin1_General_CI_AI
order by tr.sRole";

                return scope.Connection.Query(sql, new { pattern = pattern }, scope.Transaction);
            }
        }

        /// <summary>
        /// Like GetSolverGroupsForTickets, but every ticket is checked against the rights of
        /// sectionId instead of the ticket's own section. The path starts from the ticket user's
        /// tRolePerson rows to rights rows whose RequesterRoleId matches.
        /// </summary>
        public static IEnumerable<object> GetSolverGroupsTicketsForSection(string ticketIds, int sectionId, string pattern = "")
        {
            using (var scope = ConnectionScope.Get())
            {
                if (pattern == null)
                {
                    pattern = "";
                }

                scope.Connection.Execute("create table #temp1 (liHdTicketId int)", null, scope.Transaction);
                string insertSql = @"insert into #temp1 (liHdTicketId) values ";
                var insertParameters = new DynamicParameters();
                string[] ticketArray = ticketIds.Split(',');
                for (int i = 0; i < ticketArray.Length; i++)
                {
                    insertSql += $@"(@ticketId{i}),";
                    insertParameters.Add("ticketId" + i, ticketArray[i]);
                }
                insertSql = insertSql.Remove(insertSql.Length - 1);
                scope.Connection.Execute(insertSql, insertParameters, scope.Transaction);

                // A group must have a matching rights row in sectionId for every ticket in #temp1,
                // through that ticket's user's group memberships.
                string sql = @"               
select tr.iRoleId Id,
	tr.sRole DisplayLine1,
	NULL as PersonEmail,
	NULL as PersonEmail2,
	NULL as DisplayLine2,
    tr.sDesc as Description,
    tr.Tenant as Tenant,
	convert(bit, 0) as IsPerson,
    NULL as PersonPortraitHash
from (
	select iRoleId, sRole, sDesc, Tenant, COUNT(*) cnt
	from (
		select r.iRoleId, r.sRole, sDesc, t.iHdTicketId, aat.[Name] as Tenant 
		from tHdTicket t
		join tRolePerson rp on rp.liRolePersonPersonId = t.liHdTicketUserPersonId
		join tHdSectionRights hsr on hsr.RequesterRoleId = rp.liRolePersonRoleId
		join tRole r on r.iRoleId = hsr.liHdSectionRightsRoleId
        left join AzureAdTenant aat on r.AzureAdTenantId=aat.id
		where t.iHdTicketId in (select liHdTicketId from #temp1) and hsr.SolverGroup = 1 and hsr.Solver = 1 and hsr.liHdSectionRightsHdSectionId = @sectionId  
		group by r.iRoleId, r.sRole, sDesc, t.iHdTicketId, aat.[Name]
	) as tab
	group by iRoleId, sRole, sDesc, Tenant
	having count(*) = (select count(*) from #temp1)
) as tr 
where tr.sRole like '%' + @pattern + '%' collate Latin1_General_CI_AI
order by tr.sRole";

                return scope.Connection.Query(sql, new { pattern = pattern, sectionId = sectionId }, scope.Transaction);
            }
        }

        /// <summary>
        /// Same as GetSolverGroupsTicketsForSection except that rights rows are filtered on
        /// ExceptionalSolver instead of Solver.
        /// </summary>
        public static IEnumerable<object> GetExceptionalSolverGroupsTicketsForSection(string ticketIds, int sectionId, string pattern = "")
        {
            using (var scope = ConnectionScope.Get())
            {
                if (pattern == null)
                {
                    pattern = "";
                }

                scope.Connection.Execute("create table #temp1 (liHdTicketId int)", null, scope.Transaction);
                string insertSql = @"insert into #temp1 (liHdTicketId) values ";
                var insertParameters = new DynamicParameters();
                string[] ticketArray = ticketIds.Split(',');
                for (int i = 0; i < ticketArray.Length; i++)
                {
                    insertSql += $@"(@ticketId{i}),";
                    insertParameters.Add("ticketId" + i, ticketArray[i]);
                }
                insertSql = insertSql.Remove(insertSql.Length - 1);
                scope.Connection.Execute(insertSql, insertParameters, scope.Transaction);

                string sql = @"               
select tr.iRoleId Id,
	tr.sRole DisplayLine1,
	NULL as PersonEmail,
	NULL as PersonEmail2,
	NULL as DisplayLine2,
    tr.sDesc as Description,
    tr.Tenant as Tenant,
	convert(bit, 0) as IsPerson,
    NULL as PersonPortraitHash
from (
	select iRoleId, sRole, sDesc, Tenant, COUNT(*) cnt
	from (
		select r.iRoleId, r.sRole, sDesc, t.iHdTicketId, aat.[Name] as Tenant 
		from tHdTicket t
		join tRolePerson rp on rp.liRolePersonPersonId = t.liHdTicketUserPersonId
		join tHdSectionRights hsr on hsr.RequesterRoleId = rp.liRolePersonRoleId
		join tRole r on r.iRoleId = hsr.liHdSectionRightsRoleId
        left join AzureAdTenant aat on r.AzureAdTenantId=aat.id
		where t.iHdTicketId in (select liHdTicketId from #temp1) and hsr.SolverGroup = 1 and ExceptionalSolver = 1 and hsr.liHdSectionRightsHdSectionId = @sectionId  
		group by r.iRoleId, r.sRole, sDesc, t.iHdTicketId, aat.[Name]
	) as tab
	group by iRoleId, sRole, sDesc, Tenant
	having count(*) = (select count(*) from #temp1)
) as tr 
where tr.sRole like '%' + @pattern + '%' collate Latin1_General_CI_AI
order by tr.sRole";

                return scope.Connection.Query(sql, new { pattern = pattern, sectionId = sectionId }, scope.Transaction);
            }
        }

        /// <summary>
        /// Narrows a comma-separated list of tRoleRole ids to those the current person may remove
        /// and returns them as a comma-separated string. An id string that parses to no ids gives
        /// an empty string. Admins get the input string back unchanged.
        /// </summary>
        public static string CheckGroupsBeforeRemoving(string ids)
        {
            List<int> iProductIds = ids.ToIntList(',');
            List<int> canRemovedIds = new List<int>();

            if (!iProductIds.Any()) return "";

            if (PersonPrincipal.CurrentPerson.IsAdmin())
            {
                return ids;
            }
            else
            {
                using (var scope = ConnectionScope.Get())
                {
                    // Uses the same everyone/registered-users guard as the removal methods, so
                    // protected links never come back for non-admins.
                    string sql = @"               
                select R.iRoleId AS removedRoleId, RR.iRoleRoleId
                from tRoleRole RR 
                    left join tRole R on R.iRoleId = RR.liRoleRoleRoleId 
                    left join tRole MEM on MEM.iRoleId = RR.liRoleRoleMemberRoleId 
                where RR.iRoleRoleId in @originalRoleRoleIds
                    and not (R.bRoleEveryone = 1 and MEM.RoleBehaviorId = @registeredUsers) 
                    and not (MEM.bRoleEveryone = 1 and R.RoleBehaviorId = @registeredUsers)";

                    var removedMemberRoles = scope.Connection.Query(sql, new { originalRoleRoleIds = iProductIds, registeredUsers = RoleBehavior.RoleBehaviorId.RegisteredUsers }, scope.Transaction);
                    foreach (var e in removedMemberRoles)
                    {   
                        // Permission is checked on the parent group of each link, not on the
                        // member; for example link 10 between parent 1 and member 2 is kept only
                        // if CanManipulateWithGroups(1) is true.
                        if (PersonPrincipal.CurrentPerson.CanManipulateWithGroups((int)e.removedRoleId))
                        {
                            canRemovedIds.Add(e.iRoleRoleId);
                        }
                    }

                    // Ids come back in the order the query returned them, which need not match the
                    // input order.
                    return String.Join(",", canRemovedIds);
                }
            }
        }
    }
}
