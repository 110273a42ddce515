/*
 * Serves person lookups and group membership changes to the services as Dapper queries over
 * tPerson, tRolePerson and related tables. The name, e-mail, login and directory lookups skip
 * persons with a removal date. Where one row is picked from several candidates, the final
 * tie-break is the lowest iPersonId, so repeated calls give the same person. AddToGroup and
 * RemoveFromGroup each write the RoleMembershipLog row before changing tRolePerson, and both
 * statements use the same direct-membership test. Reversing that order would flip the test and
 * lose the log entry. Notification lookups all pass through GetNotificationRecipientList, which
 * GetByIdForNotification calls with a single id.
 */
using Mimerex.API.Common.Model.Database;
using Mimerex.API.Common.Repository.Interfaces;
using Mimerex.Context.DB;
using Dapper;

namespace Mimerex.API.Common.Repository;

/// <summary>
/// Persons (tPerson), their group membership (tRolePerson, logged in RoleMembershipLog as
/// RoleRepository logs groups) and the lookups the services make on them. Every call opens a scope
/// from the shared context and passes its transaction.
/// </summary>
internal class PersonRepository : RepositoryBase, IPersonRepository
{
    /// <summary>
    /// Passes the context to RepositoryBase, whose dbContext and Log members every method here
    /// uses.
    /// </summary>
    public PersonRepository(IDbContext dbContext) : base(dbContext)
    {
    }

    /// <summary>
    /// Synchronous lookup by key through the base class's generic Get; GetByIdAsync below runs an
    /// explicit query instead.
    /// </summary>
    public tPerson GetById(int personId)
    {
        Log.Trace("{PersonId}", personId);
        return Get<tPerson>(personId);
    }

    /// <summary>
    /// Applies no removal filter, so removed persons are returned too. An unknown id yields null.
    /// The token reaches Dapper through the CommandDefinition.
    /// </summary>
    public async Task<tPerson> GetByIdAsync(int personId, CancellationToken cancellationToken = default)
    {
        Log.Trace("{PersonId}", personId);
        using var scope = dbContext.GetScope();
        return await scope.Connection.QueryFirstOrDefaultAsync<tPerson>(new CommandDefinition(
            "select * from tPerson where iPersonId = @personId", new { personId }, scope.Transaction, cancellationToken: cancellationToken));
    }

    /// <summary>
    /// Matches either address column. A match on the primary address ranks before one on Email2,
    /// and the lowest id decides between equals. Example: person 7 with Email2 = x and person 9
    /// with sPersonEmail = x gives person 9.
    /// </summary>
    public tPerson GetByEmail(string email)
    {
        Log.Trace("{Email}", email);
        using var scope = dbContext.GetScope();
        return scope.Connection.QueryFirstOrDefault<tPerson>(@"select top 1 * from tPerson
            where (sPersonEmail = @email or Email2 = @email) and dPersonRemoved is null
            order by case when sPersonEmail = @email then 0 else 1 end, iPersonId", new { email }, scope.Transaction);
    }

    /// <summary>
    /// Applies no ranking between the two address columns. Exactly one active match returns that
    /// person, and zero or several give null. Fetching top 2 is enough to tell one match from many.
    /// </summary>
    public tPerson GetByEmailUnique(string email)
    {
        Log.Trace("{Email}", email);
        using var scope = dbContext.GetScope();
        var persons = scope.Connection.Query<tPerson>(@"select top 2 * from tPerson
            where (sPersonEmail = @email or Email2 = @email) and dPersonRemoved is null", new { email }, scope.Transaction).ToList();
        // Two matches make the address ambiguous, so nobody is returned.
        return persons.Count == 1 ? persons[0] : null;
    }

    /// <summary>
    /// Display names may repeat, so the lowest-id active match is returned, or null when none
    /// exists.
    /// </summary>
    public tPerson GetByDisplayName(string displayName)
    {
        Log.Trace("{DisplayName}", displayName);
        using var scope = dbContext.GetScope();
        return scope.Connection.QueryFirstOrDefault<tPerson>(
            "select top 1 * from tPerson where sPerson = @displayName and dPersonRemoved is null order by iPersonId", new { displayName }, scope.Transaction);
    }

    /// <summary>
    /// Returns the lowest-id active person with that login, or null.
    /// </summary>
    public tPerson GetByLogin(string login)
    {
        Log.Trace("{Login}", login);
        using var scope = dbContext.GetScope();
        return scope.Connection.QueryFirstOrDefault<tPerson>(
            "select top 1 * from tPerson where sPersonLogin = @login and dPersonRemoved is null order by iPersonId", new { login }, scope.Transaction);
    }

    /// <summary>
    /// Returns every active person with that object id, so callers must handle zero or several.
    /// Dapper buffers by default, so the rows are read before the scope is disposed.
    /// </summary>
    public IEnumerable<tPerson> GetByAzureObjectId(string azureAdObjectId)
    {
        Log.Trace("{AzureAdObjectId}", azureAdObjectId);
        using var scope = dbContext.GetScope();
        return scope.Connection.Query<tPerson>(
            "select * from tPerson where AzureAdObjectId = @azureAdObjectId and dPersonRemoved is null", new { azureAdObjectId }, scope.Transaction);
    }

    /// <summary>
    /// Like the object-id lookup, this returns all active matches for the SID, possibly several.
    /// </summary>
    public IEnumerable<tPerson> GetBySid(string userSid)
    {
        Log.Trace("{UserSid}", userSid);
        using var scope = dbContext.GetScope();
        return scope.Connection.Query<tPerson>(
            "select * from tPerson where sPersonSID = @userSid and dPersonRemoved is null", new { userSid }, scope.Transaction);
    }

    /// <summary>
    /// One query serves both cases: when includeRemoved is true the first condition holds for every
    /// row, and when false only rows without a removal date pass.
    /// </summary>
    public IEnumerable<tPerson> GetAll(bool includeRemoved)
    {
        Log.Trace("{IncludeRemoved}", includeRemoved);
        using var scope = dbContext.GetScope();
        return scope.Connection.Query<tPerson>(
            "select * from tPerson where @includeRemoved = 1 or dPersonRemoved is null", new { includeRemoved }, scope.Transaction);
    }

    /// <summary>
    /// Does not check removal. With several guest rows the lowest id wins, and with none the result
    /// is null.
    /// </summary>
    public tPerson GetGuest()
    {
        Log.Trace("");
        using var scope = dbContext.GetScope();
        return scope.Connection.QueryFirstOrDefault<tPerson>(
            "select top 1 * from tPerson where bPersonGuest = 1 order by iPersonId", transaction: scope.Transaction);
    }

    /// <summary>
    /// Same pattern as GetGuest, keyed on the system flag instead.
    /// </summary>
    public tPerson GetSystem()
    {
        Log.Trace("");
        using var scope = dbContext.GetScope();
        return scope.Connection.QueryFirstOrDefault<tPerson>(
            "select top 1 * from tPerson where bPersonSystem = 1 order by iPersonId", transaction: scope.Transaction);
    }

    /// <summary>
    /// Narrows the base class Create result to int with an explicit cast.
    /// </summary>
    public int Create(tPerson person)
    {
        Log.Trace("");
        return (int)Create<tPerson>(person);
    }

    /// <summary>
    /// The null-conditional keeps tracing from throwing when person is null.
    /// </summary>
    public void Update(tPerson person)
    {
        Log.Trace("{PersonId}", person?.iPersonId);
        Update<tPerson>(person);
    }

    /// <summary>
    /// Adds the person as a direct member; returns the number of memberships added (0 when the
    /// person already is a direct member).
    /// </summary>
    public int AddToGroup(int personId, int roleId, int modifiedByPersonId)
    {
        Log.Trace("{PersonId} {RoleId} {ModifiedByPersonId}", personId, roleId, modifiedByPersonId);
        using var scope = dbContext.GetScope();
        var parameters = new { personId, roleId, modifiedByPersonId };
        // Logs the add with OperationId 1 before inserting, because after the insert the
        // not-exists test would fail and nothing would be logged. The inner join on tPerson and
        // tRole writes no log row for unknown ids. The left join leaves ModifiedBy null when the
        // modifier is unknown.
        scope.Connection.Execute(@"insert into RoleMembershipLog([TimeStamp], MemberTypeId, Member, OperationId, [Group], ModifiedBy)
                select GETUTCDATE(), 1, P.sPerson, 1, R.sRole, CURR.sPerson
                from tPerson P
                join tRole R on R.iRoleId = @roleId
                left join tPerson CURR on CURR.iPersonId = @modifiedByPersonId
                where P.iPersonId = @personId
                and not exists (select 1 from tRolePerson RP where RP.liRolePersonRoleId = @roleId and RP.liRolePersonPersonId = @personId and RP.liRolePersonIncludedRoleId is null)",
            parameters, scope.Transaction);
        // Only rows with a null liRolePersonIncludedRoleId count as direct, so membership
        // inherited through another role does not block this insert. The single-row select returns
        // 1 or 0.
        return scope.Connection.Execute(@"insert into tRolePerson (liRolePersonRoleId, liRolePersonPersonId)
                select @roleId, @personId
                where not exists (select 1 from tRolePerson RP where RP.liRolePersonRoleId = @roleId and RP.liRolePersonPersonId = @personId and RP.liRolePersonIncludedRoleId is null)",
            parameters, scope.Transaction);
    }

    /// <summary>
    /// Adds a direct membership to every role whose RoleBehaviorId is the registered-users
    /// behavior, skipping roles the person already directly belongs to. Unlike AddToGroup, this
    /// writes nothing to RoleMembershipLog.
    /// </summary>
    public void AddToRegisteredUsersGroup(int personId)
    {
        Log.Trace("{PersonId}", personId);
        using var scope = dbContext.GetScope();
        scope.Connection.Execute(@"insert into tRolePerson (liRolePersonRoleId, liRolePersonPersonId)
                select R.iRoleId, @personId from tRole R
                where R.RoleBehaviorId = @registeredUsers
                and not exists (select 1 from tRolePerson RP where RP.liRolePersonRoleId = R.iRoleId and RP.liRolePersonPersonId = @personId and RP.liRolePersonIncludedRoleId is null)",
            new { personId, registeredUsers = (int)RoleBehavior.BehaviorId.RegisteredUsers }, scope.Transaction);
    }

    /// <summary>
    /// Removes the direct membership; returns the number of memberships removed.
    /// </summary>
    public int RemoveFromGroup(int personId, int roleId, int modifiedByPersonId)
    {
        Log.Trace("{PersonId} {RoleId} {ModifiedByPersonId}", personId, roleId, modifiedByPersonId);
        using var scope = dbContext.GetScope();
        var parameters = new { personId, roleId, modifiedByPersonId };
        // Logs the removal with OperationId 2 first, since its exists test looks for the very row
        // the delete below removes.
        scope.Connection.Execute(@"insert into RoleMembershipLog([TimeStamp], MemberTypeId, Member, OperationId, [Group], ModifiedBy)
                select GETUTCDATE(), 1, P.sPerson, 2, R.sRole, CURR.sPerson
                from tPerson P
                join tRole R on R.iRoleId = @roleId
                left join tPerson CURR on CURR.iPersonId = @modifiedByPersonId
                where P.iPersonId = @personId
                and exists (select 1 from tRolePerson RP where RP.liRolePersonRoleId = @roleId and RP.liRolePersonPersonId = @personId and RP.liRolePersonIncludedRoleId is null)",
            parameters, scope.Transaction);
        // Deletes only the direct row and leaves memberships through included roles untouched.
        // Returns 0 when there was no direct membership.
        return scope.Connection.Execute(
            "delete from tRolePerson where liRolePersonRoleId = @roleId and liRolePersonPersonId = @personId and liRolePersonIncludedRoleId is null",
            parameters, scope.Transaction);
    }

    /// <summary>
    /// Counts direct and inherited rows alike because the included-role column is not filtered. No
    /// row gives null, which compares unequal to 1.
    /// </summary>
    public bool IsMemberOfGroup(int personId, int roleId)
    {
        Log.Trace("{PersonId} {RoleId}", personId, roleId);
        using var scope = dbContext.GetScope();
        return scope.Connection.ExecuteScalar<int?>(
            "select top 1 1 from tRolePerson where liRolePersonPersonId = @personId and liRolePersonRoleId = @roleId", new { personId, roleId }, scope.Transaction) == 1;
    }

    /// <summary>
    /// The memberships through roles within roles (liRolePersonIncludedRoleId) are rebuilt by
    /// spRefreshRolePersonMembership, which both adds the missing and drops the stale ones.
    /// </summary>
    public void GrowIncludedRolePerson()
    {
        Log.Trace("");
        RefreshRolePersonMembership();
    }

    /// <summary>
    /// Runs the same refresh as GrowIncludedRolePerson, so either call brings the included-role
    /// memberships up to date.
    /// </summary>
    public void ReduceIncludedRolePerson()
    {
        Log.Trace("");
        RefreshRolePersonMembership();
    }

    /// <summary>
    /// Passes the scope's transaction so the procedure's changes belong to it.
    /// </summary>
    private void RefreshRolePersonMembership()
    {
        using var scope = dbContext.GetScope();
        scope.Connection.Execute("spRefreshRolePersonMembership", transaction: scope.Transaction, commandType: System.Data.CommandType.StoredProcedure);
    }

    /// <summary>
    /// A null id returns false without a query. Removed persons still count as existing because no
    /// removal filter applies.
    /// </summary>
    public bool Exists(int? personId)
    {
        Log.Trace("{PersonId}", personId);
        if (!personId.HasValue)
            return false;

        using var scope = dbContext.GetScope();
        return scope.Connection.ExecuteScalar<int?>("select top 1 1 from tPerson where iPersonId = @personId", new { personId }, scope.Transaction) == 1;
    }

    /// <summary>
    /// With onlyDirectMembership false, inherited rows are included. Distinct collapses a role
    /// reached both directly and through an included role into one id.
    /// </summary>
    public IEnumerable<int> GetGroupMembership(int personId, bool onlyDirectMembership)
    {
        Log.Trace("{PersonId} {OnlyDirectMembership}", personId, onlyDirectMembership);
        using var scope = dbContext.GetScope();
        return scope.Connection.Query<int>(@"select distinct liRolePersonRoleId from tRolePerson
                where liRolePersonPersonId = @personId and (@onlyDirectMembership = 0 or liRolePersonIncludedRoleId is null)",
            new { personId, onlyDirectMembership }, scope.Transaction);
    }

    /// <summary>
    /// The SLA is the person's in the section when an SLA right of the section names the person or
    /// one of the person's groups.
    /// </summary>
    public bool HasSlaInSection(int personId, int slaId, int sectionId)
    {
        Log.Trace("{PersonId} {SlaId} {SectionId}", personId, slaId, sectionId);
        using var scope = dbContext.GetScope();
        // Group rights count through any membership row, direct or inherited. No row yields null
        // and so false.
        return scope.Connection.ExecuteScalar<int?>(@"select top 1 1 from tSlaRights sr
                where sr.liSlaRightsSlaId = @slaId and sr.liHdSectionId = @sectionId
                and (sr.liSlaRightsPersonId = @personId
                    or sr.liSlaRightsRoleId in (select liRolePersonRoleId from tRolePerson where liRolePersonPersonId = @personId))",
            new { personId, slaId, sectionId }, scope.Transaction) == 1;
    }

    /// <summary>
    /// Only default-flagged rights in the section on non-removed SLAs qualify. A right naming the
    /// person outranks one through a group, then the lowest SLA id wins. Example: group default for
    /// SLA 3 and direct default for SLA 8 returns SLA 8.
    /// </summary>
    public tSla GetDefaultSlaInSection(int personId, int sectionId)
    {
        Log.Trace("{PersonId} {SectionId}", personId, sectionId);
        using var scope = dbContext.GetScope();
        return scope.Connection.QueryFirstOrDefault<tSla>(@"select top 1 s.* from tSla s
                join tSlaRights sr on sr.liSlaRightsSlaId = s.iSlaId
                where sr.bSlaRightsDefault = 1 and sr.liHdSectionId = @sectionId and s.dSlaRemoved is null
                and (sr.liSlaRightsPersonId = @personId
                    or sr.liSlaRightsRoleId in (select liRolePersonRoleId from tRolePerson where liRolePersonPersonId = @personId))
                order by case when sr.liSlaRightsPersonId = @personId then 0 else 1 end, s.iSlaId",
            new { personId, sectionId }, scope.Transaction);
    }

    public bool IsSystem(int personId)
    {
        Log.Trace("{PersonId}", personId);
        using var scope = dbContext.GetScope();
        // An unknown person or a null flag both give false through the nullable comparison.
        return scope.Connection.ExecuteScalar<bool?>("select bPersonSystem from tPerson where iPersonId = @personId", new { personId }, scope.Transaction) == true;
    }

    public void InsertToEmailUsage(int personId, string email)
    {
        Log.Trace("{PersonId} {Email}", personId, email);
        using var scope = dbContext.GetScope();
        // Delegates to the stored procedure, passing the address under the parameter name
        // personEmail.
        scope.Connection.Execute("spInsertToPersonEmailUsage", new { personId, personEmail = email }, scope.Transaction, commandType: System.Data.CommandType.StoredProcedure);
    }

    /// <summary>
    /// Returns all active persons of that tenant, possibly none.
    /// </summary>
    public IEnumerable<tPerson> GetByAzureTenant(int azureAdTenantId)
    {
        Log.Trace("{AzureAdTenantId}", azureAdTenantId);
        using var scope = dbContext.GetScope();
        return scope.Connection.Query<tPerson>(
            "select * from tPerson where AzureAdTenantId = @azureAdTenantId and dPersonRemoved is null", new { azureAdTenantId }, scope.Transaction);
    }

    public void RecomputePersonManager()
    {
        Log.Trace("");
        using var scope = dbContext.GetScope();
        // Runs the parameterless procedure inside the scope's transaction.
        scope.Connection.Execute("spUpdatePersonManager", transaction: scope.Transaction, commandType: System.Data.CommandType.StoredProcedure);
    }

    public tAccount GetOrganization(int personId)
    {
        Log.Trace("{PersonId}", personId);
        using var scope = dbContext.GetScope();
        // Joins through the person's liAccountId, so an unknown person or one without a matching
        // account gives null.
        return scope.Connection.QueryFirstOrDefault<tAccount>(
            "select a.* from tAccount a join tPerson p on p.liAccountId = a.iAccountId where p.iPersonId = @personId", new { personId }, scope.Transaction);
    }

    /// <summary>
    /// The signature the person sends in the ticket's messages, as 004's mail code builds it.
    /// </summary>
    public string GetSignatureForTicket(int personId, int ticketId)
    {
        Log.Trace("{PersonId} {TicketId}", personId, ticketId);
        using var scope = dbContext.GetScope();
        // Hands the helper the scope's legacy connection and transaction rather than the Dapper
        // ones.
        return Mimerex.Hd.Db.GetDefaultEmailSignature(scope.LegacyConnection, scope.LegacyTransaction, personId, ticketId);
    }

    /// <summary>
    /// Null when the person can't be notified that way: removed or disabled, without an e-mail
    /// address, or (for Teams) without an Entra ID account.
    /// </summary>
    public tPerson GetByIdForNotification(int personId, bool teams = false)
    {
        Log.Trace("{PersonId} {Teams}", personId, teams);
        // Wraps the id in a one-element list; FirstOrDefault yields null when the list query
        // filters the person out.
        return GetNotificationRecipientList(new[] { personId }, teams).FirstOrDefault();
    }

    public void SetTeamsConversationId(int personId, string conversationId)
    {
        Log.Trace("{PersonId} {ConversationId}", personId, conversationId);
        using var scope = dbContext.GetScope();
        // Overwrites any previous id. An unknown person updates no row, and no error is raised.
        scope.Connection.Execute("update tPerson set TeamsConversationId = @conversationId where iPersonId = @personId", new { personId, conversationId }, scope.Transaction);
    }

    /// <summary>
    /// Stamps the section as the one the person last used (OperatorServiceUsage, which the REST
    /// API reads for the service the operator used last).
    /// </summary>
    public void InsertToMainSolverServiceUsage(int personId, int sectionId)
    {
        Log.Trace("{PersonId} {SectionId}", personId, sectionId);
        using var scope = dbContext.GetScope();
        // Updates first, then inserts in the same batch: @@ROWCOUNT 0 means no row exists yet for
        // that person and section, so one is added with the current UTC time.
        scope.Connection.Execute(@"update OperatorServiceUsage set LastUsed = GETUTCDATE() where PersonId = @personId and HdSectionId = @sectionId
                if @@ROWCOUNT = 0
                    insert into OperatorServiceUsage (HdSectionId, PersonId, LastUsed) values (@sectionId, @personId, GETUTCDATE())",
            new { personId, sectionId }, scope.Transaction);
    }

    /// <summary>
    /// The first active person matching the AD guid, else the login, else the e-mail; 0 when none.
    /// </summary>
    public int GetUserIdByAdGuidUsernameorEmail(string guid, string username, string email)
    {
        Log.Trace("{Guid} {Username} {Email}", guid, username, email);
        using var scope = dbContext.GetScope();
        // The case ranks a GUID match before a login match before an e-mail-only match, with the
        // lowest id within each. Example: person 4 matching by e-mail and person 9 by login gives
        // 9. No match returns null, which becomes 0.
        return scope.Connection.ExecuteScalar<int?>(@"select top 1 iPersonId from tPerson
                where dPersonRemoved is null and (sPersonAdGuid = @guid or sPersonLogin = @username or sPersonEmail = @email)
                order by case when sPersonAdGuid = @guid then 0 when sPersonLogin = @username then 1 else 2 end, iPersonId",
            new { guid, username, email }, scope.Transaction) ?? 0;
    }

    public IEnumerable<tPerson> GetNotificationRecipientList(IEnumerable<int> recipients, bool teams = false)
    {
        Log.Trace("{Teams}", teams);
        // Duplicates are dropped first. Null or empty input returns an empty result without
        // touching the database.
        var ids = recipients?.Distinct().ToArray() ?? [];
        if (ids.Length == 0)
            return [];

        using var scope = dbContext.GetScope();
        // teams selects the required channel: a non-empty e-mail address for mail, or a non-empty
        // Entra object id for Teams. Removed and disabled persons are excluded either way, and
        // ToList reads the rows before the scope is disposed.
        return scope.Connection.Query<tPerson>(@"select * from tPerson
                where iPersonId in @ids and dPersonRemoved is null and bPersonAccountDisabled = 0
                and ((@teams = 0 and isnull(sPersonEmail, '') <> '') or (@teams = 1 and isnull(AzureAdObjectId, '') <> ''))",
            new { ids, teams }, scope.Transaction).ToList();
    }

    public byte[]? GetPortrait(int personId)
    {
        Log.Trace("{PersonId}", personId);
        using var scope = dbContext.GetScope();
        // Returns null when the person is unknown or has no portrait stored.
        return scope.Connection.ExecuteScalar<byte[]>("select PersonPortrait from tPerson where iPersonId = @personId", new { personId }, scope.Transaction);
    }

    /// <summary>
    /// The person whose user object (vAssetUserPerson) is the given object.
    /// </summary>
    public int? GetIdByObjectId(int objectId)
    {
        Log.Trace("{ObjectId}", objectId);
        using var scope = dbContext.GetScope();
        // Several persons for one object resolve to the lowest PersonId, and none gives null.
        return scope.Connection.ExecuteScalar<int?>("select top 1 PersonId from vAssetUserPerson where NodeId = @objectId order by PersonId", new { objectId }, scope.Transaction);
    }

    /// <summary>
    /// True when some active object names the person's user object as the person responsible for
    /// it (NodeCust.PersonResponsibleForAsset).
    /// </summary>
    public async Task<bool> IsResponsibleForAssetAsync(int personId, CancellationToken cancellationToken = default)
    {
        Log.Trace("{PersonId}", personId);
        using var scope = dbContext.GetScope();
        // fnFindAssetUserFromPerson maps the person to a user object, and removed nodes are
        // skipped. No row returns null, which compares unequal to 1.
        return await scope.Connection.ExecuteScalarAsync<int?>(new CommandDefinition(@"select top 1 1 from NodeCust nc
                join tblNode n on n.intNodeId = nc.NodeId
                where n.IsRemoved = 0 and nc.PersonResponsibleForAsset = dbo.fnFindAssetUserFromPerson(@personId)",
            new { personId }, scope.Transaction, cancellationToken: cancellationToken)) == 1;
    }

    public async Task<IEnumerable<tPerson>> GetActiveMsEntraUsersAsync(CancellationToken cancellationToken, int? tenantId = null)
    {
        Log.Trace("{TenantId}", tenantId);
        using var scope = dbContext.GetScope();
        // Appends the tenant condition only when tenantId has a value; the trailing space in the
        // base text keeps the appended AND apart. Example: tenantId 5 adds AzureAdTenantId = 5,
        // while null lists active Entra users of every tenant.
        var sql = @"SELECT * FROM tPerson P
                WHERE P.AzureAdObjectId IS NOT NULL
                    AND P.dPersonRemoved IS NULL
                    AND P.bPersonAccountDisabled = 0 " + (tenantId.HasValue ? "AND AzureAdTenantId = @tenantId" : string.Empty);
        // tenantId is always passed as a parameter, and the query simply ignores it when no
        // condition was appended.
        return await scope.Connection.QueryAsync<tPerson>(new CommandDefinition(sql, new { tenantId }, scope.Transaction, cancellationToken: cancellationToken));
    }
}
