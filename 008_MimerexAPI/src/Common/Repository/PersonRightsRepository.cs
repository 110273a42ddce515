/*
 * Answers permission questions about a person by running Dapper queries against the database
 * reached through the injected IDbContext: global role behaviours, helpdesk section roles, ticket
 * relationships, visibility of other persons, and access to asset nodes. Every public method opens
 * its own connection scope, passes the scope's transaction to Dapper, and turns the presence of a
 * row or a non-zero value into a boolean. The methods share no state beyond the context and can be
 * called in any order. The three section-role methods walk the requested SectionRoles flags in a
 * fixed order and stop at the first flag whose query finds a row. They hand the actual query to
 * one of three private helpers that differ only in the parameters they bind.
 */
using Mimerex.API.Common.Model.Database;
using static Mimerex.API.Common.Model.Database.RoleBehavior;
using Mimerex.API.Common.Repository.Interfaces;
using Mimerex.Context.DB;
using Dapper;

namespace Mimerex.API.Common.Repository
{
    /// <summary>
    /// Keeps no fields of its own; each method works through dbContext and a fresh connection
    /// scope.
    /// </summary>
    internal class PersonRightsRepository : RepositoryBase, IPersonRightsRepository
    {
        /// <summary>
        /// Whether a ticket is readable is decided entirely by the view vHdTicketPersonRead, and a
        /// matching row means the person may read the ticket. CanReadTicket and CanReadTicketAsync
        /// both use this constant, so they give the same answer.
        /// </summary>
        private const string CanReadTicketSql = @"SELECT * FROM vHdTicketPersonRead WHERE liHdTicketId = @ticketId AND liPersonId = @personId";

        /// <summary>
        /// T-SQL IF/ELSE IF cascade that returns one row with one int column: 1 from the first
        /// branch that matches, otherwise 0. First branch: the node has userNodeId as a parent in
        /// tblNodeParent (minus nodes excluded through NodeCust.PersonResponsibleForAsset), or
        /// NodeCust names userNodeId as responsible. Second branch: the responsible person,
        /// resolved through vAssetUserPerson, has personId as manager in PersonManager, restricted
        /// by a tblKind/vNodeProperty join on a fixed kind code. Third branch: a parent node
        /// belongs to a person managed by personId. The column aliases only label the branch.
        /// </summary>
        private const string CanReadNodeAsUserOrManagerSql = @"
                --majetek je sveren prihlasenemu uzivateli (jeho podrazene objekty), a nezodpovida za nej nekdo jiny NEBO za nej zodpovida prihlaseny uzivatel
	            if exists (
		            select TOP 1 1 
		            FROM tblNodeParent NP
			            WHERE NP.lintNodeId = @nodeId 
				            AND ((NP.lintParentNodeId = @userNodeId AND NP.lintNodeId NOT IN (SELECT NodeId FROM NodeCust WHERE PersonResponsibleForAsset IS NOT NULL AND PersonResponsibleForAsset <> @nodeId))
				            OR NP.lintNodeId IN (SELECT NodeId FROM NodeCust WHERE PersonResponsibleForAsset = @userNodeId))
		            )
		            select 1 IsUserResponsibleForAsset

	            --za majetek zodopovida uzivatel, jehoz nadrizeny je prihlaseny uzivatel na WA
                else if exists (
			            select TOP 1 1    
			            from NodeCust nc
    			            join tblKind k on k.intKindCode=145
                            join vNodeProperty np on np.NodeId=nc.NodeId and np.KindId=k.intKindId
    			            join vAssetUserPerson aup on aup.NodeId=nc.PersonResponsibleForAsset
    			            join PersonManager pm on pm.EmployeePersonId = aup.PersonId and pm.ManagerPersonId = @personId      
			            where nc.NodeId=@nodeId  
		            )
		            select 1 IsUserManagerOfUserResponsibleForAsset
	
                --svereny majetek (podrazene objekty) uzivatele, jehoz je prihlaseny uzivatel nadrizeny
	            else if exists (
		            select TOP 1 1 
		            from tblNodeParent NP
			            join vAssetUserPerson AU on NP.lintParentNodeId = AU.NodeId
			            join PersonManager PM on AU.PersonId = PM.EmployeePersonId and PM.ManagerPersonId = @personId
		            where NP.lintNodeId = @nodeId
		            )
		            select 1 IsUserManagerOfUsersAsset
	            else
		            select 0 NoRightToRead";

        public PersonRightsRepository(IDbContext dbContext) : base(dbContext)
        {
        }

        public bool HaveGlobalRoleDBFetch(int personId, BehaviorId behavior, bool includeRemovedHidden)
        {
            // The scope is disposed at the end of the using block, and scope.Transaction is passed
            // so the query runs inside whatever transaction the scope carries.
            using (IConnectionScope scope = dbContext.GetScope())
            {
                dynamic result = scope.Connection.QueryFirstOrDefault(@"SELECT 1 FROM tRolePerson
                    INNER JOIN tRole on iRoleId = liRolePersonRoleId
                    INNER JOIN tPerson on iPersonId=liRolePersonPersonId
			        WHERE RoleBehaviorId = @BehaviorId AND liRolePersonPersonId=@personId AND (@removedHidden=1 OR (dPersonRemoved IS NULL AND bHidden=0))",
                        new { personId, BehaviorId = (int)behavior, removedHidden = includeRemovedHidden },
                        scope.Transaction);
                // The untyped QueryFirstOrDefault returns null when no row matches, so the
                // existence of any row is the whole answer.
                return result != null;
            }
        }

        /// <summary>
        /// Returns the behaviour ids of all roles assigned to the person. GROUP BY removes
        /// duplicates when several roles share a behaviour. No removed/hidden filter applies, and
        /// an unknown person gives an empty sequence.
        /// </summary>
        public IEnumerable<int> GetPersonRoleBehaviorIds(int personId)
        {
            using (IConnectionScope scope = dbContext.GetScope())
            {
                // Dapper's Query buffers results by default, so the rows are read before the using
                // block disposes the scope.
                return scope.Connection.Query<int>(@"SELECT R.RoleBehaviorId FROM tRolePerson RP
                    INNER JOIN tRole R on iRoleId = liRolePersonRoleId
			        WHERE liRolePersonPersonId=@personId
					GROUP BY R.RoleBehaviorId",
                        new { personId },
                        scope.Transaction);
            }
        }

        /// <summary>
        /// True only when a tPerson row exists for the id and that person is removed or hidden; an
        /// id with no row also yields false.
        /// </summary>
        public bool IsPersonRemovedOrHiden(int personId)
        {
            using (IConnectionScope scope = dbContext.GetScope())
            {
                int? result = scope.Connection.QueryFirstOrDefault<int?>(@"SELECT 1 FROM tPerson WHERE iPersonId=@personId AND (dPersonRemoved IS NOT NULL OR bHidden=1)",
                        new { personId },
                        scope.Transaction);
                // QueryFirstOrDefault<int?> gives null when there is no row, so HasValue is the
                // existence test.
                return result.HasValue;
            }
        }

        /// <summary>
        /// True if the person holds at least one of the roles set in roles, in any section that is
        /// not removed. Flags are tested in the order Manager, Operator, Solver, ExceptionalSolver,
        /// Requester, Reader, IrregularOperator, and the method returns at the first hit; each
        /// check costs its own query and scope. Example: roles = Solver | Reader for a person who
        /// is only a reader: the Solver query finds nothing, the Reader query finds a row, so the
        /// result is true after two queries. With no flags set, no query runs and the result is
        /// false.
        /// </summary>
        public bool HaveAnySectionRoleDBFetch(int personId, PersonRights.SectionRoles roles)
        {
            bool hasRole = false;

            // HasFlag is true only when every bit of the given flag is present in roles.
            if (roles.HasFlag(PersonRights.SectionRoles.Manager))
            {
                // The assignment inside the condition stores the query result and returns it at
                // once when true. When false, hasRole stays false and the next flag is tried.
                if (hasRole = RunQueryAnySection(personId, @"SELECT TOP 1 1 FROM HdSectionManager HdSM
                            INNER JOIN tHdSection ON iHdSectionId=HdSM.HdSectionId
                            WHERE HdSM.PersonId=@PersonId AND dHdSectionRemoved IS NULL"))
                {
                    return hasRole;
                }
            }
            if (roles.HasFlag(PersonRights.SectionRoles.Operator))
            {
                if (hasRole = RunQueryAnySection(personId, @"SELECT TOP 1 1 FROM vHdSectionOperator HdSO
                            INNER JOIN tHdSection ON iHdSectionId=HdSO.HdSectionId
                            WHERE HdSO.PersonId=@PersonId AND dHdSectionRemoved IS NULL"))
                {
                    return hasRole;
                }
            }
            if (roles.HasFlag(PersonRights.SectionRoles.Solver))
            {
                if (hasRole = RunQueryAnySection(personId, @"SELECT TOP 1 1 FROM HdSectionSolver HdSS
                            INNER JOIN tHdSection ON iHdSectionId=HdSS.HdSectionId
                            WHERE HdSS.PersonId=@PersonId AND dHdSectionRemoved IS NULL"))
                {
                    return hasRole;
                }
            }
            if (roles.HasFlag(PersonRights.SectionRoles.ExceptionalSolver))
            {
                if (hasRole = RunQueryAnySection(personId, @"SELECT TOP 1 1 FROM vHdSectionExceptionalSolver HdSES
                            INNER JOIN tHdSection ON iHdSectionId=HdSES.SectionId
                            WHERE HdSES.PersonId=@PersonId AND dHdSectionRemoved IS NULL"))
                {
                    return hasRole;
                }
            }
            if (roles.HasFlag(PersonRights.SectionRoles.Requester))
            {
                // Requester rights come from SLA access rows in vSlaAccess rather than from a
                // section role table.
                if (hasRole = RunQueryAnySection(personId, @"SELECT TOP 1 1 FROM vSlaAccess vSA
                            INNER JOIN tHdSection ON iHdSectionId=vSA.liSlaAccessHdSectionId
                            WHERE vSA.liSlaAccessPersonId=@PersonId AND dHdSectionRemoved IS NULL"))
                {
                    return hasRole;
                }
            }
            if (roles.HasFlag(PersonRights.SectionRoles.Reader))
            {
                if (hasRole = RunQueryAnySection(personId, @"SELECT TOP 1 1 FROM HdSectionReader HdSR
                            INNER JOIN tHdSection ON iHdSectionId=HdSR.HdSectionId
                            WHERE HdSR.PersonId=@PersonId AND dHdSectionRemoved IS NULL"))
                {
                    return hasRole;
                }
            }
            // This test passes when any bit of IrregularOperator is set, whereas HasFlag needs all
            // of them. Because it is the last check, its result is returned directly.
            if ((roles & PersonRights.SectionRoles.IrregularOperator) != 0)
            {
                hasRole = RunQueryAnySection(personId, @"SELECT TOP 1 1 FROM vHdSectionIrregularOperator HdSIO
                            INNER JOIN tHdSection ON iHdSectionId=HdSIO.SectionId
                            WHERE HdSIO.PersonId=@PersonId AND dHdSectionRemoved IS NULL");
                return hasRole;
            }
            return hasRole;
        }

        /// <summary>
        /// Uses the same flag order and early return as HaveAnySectionRoleDBFetch, but each query
        /// is limited to sectionId. None of these queries joins tHdSection, so a removed section
        /// does not make the answer false.
        /// </summary>
        public bool HaveSpecificSectionRoleDBFetch(int personId, int sectionId, PersonRights.SectionRoles roles)
        {
            bool hasRole = false;

            if (roles.HasFlag(PersonRights.SectionRoles.Manager))
            {
                if (hasRole = RunQuerySpecificSection(personId, sectionId, @"SELECT TOP 1 1 FROM HdSectionManager HdSM
                            WHERE HdSM.PersonId=@PersonId AND HdSM.HdSectionId=@SectionId"))
                {
                    return hasRole;
                }
            }
            if (roles.HasFlag(PersonRights.SectionRoles.Operator))
            {
                if (hasRole = RunQuerySpecificSection(personId, sectionId, @"SELECT TOP 1 1 FROM vHdSectionOperator HdSO
                            WHERE HdSO.PersonId=@PersonId AND HdSO.HdSectionId=@SectionId"))
                {
                    return hasRole;
                }
            }
            if (roles.HasFlag(PersonRights.SectionRoles.Solver))
            {
                if (hasRole = RunQuerySpecificSection(personId, sectionId, @"SELECT TOP 1 1 FROM HdSectionSolver HdSS
                            WHERE HdSS.PersonId=@PersonId AND HdSS.HdSectionId=@SectionId"))
                {
                    return hasRole;
                }
            }
            if (roles.HasFlag(PersonRights.SectionRoles.ExceptionalSolver))
            {
                // The exceptional-solver view names its section column SectionId, not HdSectionId.
                if (hasRole = RunQuerySpecificSection(personId, sectionId, @"SELECT TOP 1 1 FROM vHdSectionExceptionalSolver HdSES
                            WHERE HdSES.PersonId=@PersonId AND HdSES.SectionId=@SectionId"))
                {
                    return hasRole;
                }
            }
            if (roles.HasFlag(PersonRights.SectionRoles.Requester))
            {
                // A requester is matched by SLA access to this exact section.
                if (hasRole = RunQuerySpecificSection(personId, sectionId, @"SELECT TOP 1 1 FROM vSlaAccess vSA
                            WHERE vSA.liSlaAccessPersonId=@PersonId AND vSA.liSlaAccessHdSectionId=@SectionId"))
                {
                    return hasRole;
                }
            }
            if (roles.HasFlag(PersonRights.SectionRoles.Reader))
            {
                if (hasRole = RunQuerySpecificSection(personId, sectionId, @"SELECT TOP 1 1 FROM HdSectionReader HdSR
                            WHERE HdSR.PersonId=@PersonId AND HdSR.HdSectionId = @SectionId"))
                {
                    return hasRole;
                }
            }
            // Tests any bit of IrregularOperator, as the any-section variant does.
            if ((roles & PersonRights.SectionRoles.IrregularOperator) != 0)
            {
                hasRole = RunQuerySpecificSection(personId, sectionId, @"SELECT TOP 1 1 FROM vHdSectionIrregularOperator HdSIO
                            WHERE HdSIO.PersonId=@PersonId AND HdSIO.SectionId=@SectionId");
                return hasRole;
            }
            return hasRole;
        }

        /// <summary>
        /// Checks whether the person holds a section role that covers a given ticket. The role row
        /// must belong to the ticket's section, and its RequesterRoleId must be one of the roles of
        /// the ticket's requester (liHdTicketUserPersonId). Only the Manager, Operator, Solver,
        /// ExceptionalSolver and Reader flags are queried, in that order with early return; other
        /// flags leave the result unchanged. Example: an operator row for section 5 with
        /// RequesterRoleId 9 covers a ticket in section 5 only if the ticket's requester holds role
        /// 9.
        /// </summary>
        public bool HaveSectionRoleForTicketDBFetch(int personId, int ticketId, PersonRights.SectionRoles roles)
        {
            bool hasRole = false;

            if (roles.HasFlag(PersonRights.SectionRoles.Manager))
            {
                if (hasRole = RunQuerySpecificTicket(personId, ticketId, @"SELECT TOP 1 1 FROM tHdTicket t
                            INNER JOIN HdSectionManager r on r.HdSectionId = t.liHdTicketHdSectionId
                            WHERE r.PersonId = @PersonId
                            AND t.iHdTicketId = @TicketId
                            AND r.RequesterRoleId IN (SELECT liRolePersonRoleId FROM tRolePerson WHERE liRolePersonPersonId = t.liHdTicketUserPersonId)"))
                {
                    return hasRole;
                }
            }
            if (roles.HasFlag(PersonRights.SectionRoles.Operator))
            {
                if (hasRole = RunQuerySpecificTicket(personId, ticketId, @"SELECT TOP 1 1 FROM tHdTicket t
                            INNER JOIN vHdSectionOperator r on r.HdSectionId = t.liHdTicketHdSectionId
                            WHERE r.PersonId = @PersonId
                            AND t.iHdTicketId = @TicketId
                            AND r.RequesterRoleId IN (SELECT liRolePersonRoleId FROM tRolePerson WHERE liRolePersonPersonId = t.liHdTicketUserPersonId)"))
                {
                    return hasRole;
                }
            }
            if (roles.HasFlag(PersonRights.SectionRoles.Solver))
            {
                if (hasRole = RunQuerySpecificTicket(personId, ticketId, @"SELECT TOP 1 1 FROM tHdTicket t
                            INNER JOIN HdSectionSolver r on r.HdSectionId = t.liHdTicketHdSectionId
                            WHERE r.PersonId = @PersonId
                            AND t.iHdTicketId = @TicketId
                            AND r.RequesterRoleId IN (SELECT liRolePersonRoleId FROM tRolePerson WHERE liRolePersonPersonId = t.liHdTicketUserPersonId)"))
                {
                    return hasRole;
                }
            }
            if (roles.HasFlag(PersonRights.SectionRoles.ExceptionalSolver))
            {
                if (hasRole = RunQuerySpecificTicket(personId, ticketId, @"SELECT TOP 1 1 FROM tHdTicket t
                            INNER JOIN vHdSectionExceptionalSolver r on r.SectionId = t.liHdTicketHdSectionId
                            WHERE r.PersonId = @PersonId
                            AND t.iHdTicketId = @TicketId
                            AND r.RequesterRoleId IN (SELECT liRolePersonRoleId FROM tRolePerson WHERE liRolePersonPersonId = t.liHdTicketUserPersonId)"))
                {
                    return hasRole;
                }
            }
            if (roles.HasFlag(PersonRights.SectionRoles.Reader))
            {
                // Reader is the last check, so its query result is returned as is.
                return hasRole = RunQuerySpecificTicket(personId, ticketId, @"SELECT TOP 1 1 FROM tHdTicket t
                            INNER JOIN HdSectionReader r on r.HdSectionId = t.liHdTicketHdSectionId
                            WHERE r.PersonId = @PersonId
                            AND t.iHdTicketId = @TicketId
                            AND r.RequesterRoleId IN (SELECT liRolePersonRoleId FROM tRolePerson WHERE liRolePersonPersonId = t.liHdTicketUserPersonId)");
            }
            return hasRole;
        }

        private bool RunQueryAnySection(int personId, string query)
        {
            using (IConnectionScope scope = dbContext.GetScope())
            {
                dynamic hasRole = scope.Connection.QueryFirstOrDefault(query,
                        new { PersonId = personId },
                        scope.Transaction);
                return hasRole != null;
            }
        }

        private bool RunQuerySpecificSection(int personId, int sectionId, string query)
        {
            using (IConnectionScope scope = dbContext.GetScope())
            {
                dynamic hasRole = scope.Connection.QueryFirstOrDefault(query,
                        new { PersonId = personId, SectionId = sectionId },
                        scope.Transaction);
                return hasRole != null;
            }
        }

        private bool RunQuerySpecificTicket(int personId, int ticketId, string query)
        {
            using (IConnectionScope scope = dbContext.GetScope())
            {
                dynamic hasRole = scope.Connection.QueryFirstOrDefault(query,
                        new { PersonId = personId, TicketId = ticketId },
                        scope.Transaction);

                return hasRole != null;
            }
        }

        /// <summary>
        /// True when vApprovalAuthority lists the person as an approval authority for the ticket;
        /// the mapped row is only tested for null.
        /// </summary>
        public bool IsTicketApprovalAuthority(int personId, int ticketId)
        {
            using (IConnectionScope scope = dbContext.GetScope())
            {
                vApprovalAuthority result = scope.Connection.QueryFirstOrDefault<vApprovalAuthority>("SELECT TOP 1 * FROM vApprovalAuthority WHERE liApprovalAuthorityHdTicketId=@ticketId AND liApprovalAuthorityPersonId=@personId",
                        new { ticketId, personId },
                        scope.Transaction);
                return result != null;
            }
        }

        /// <summary>
        /// True when the person is the ticket's assigned solver (liHdTicketSolverPersonId); removed
        /// tickets are not filtered out.
        /// </summary>
        public bool IsTicketSolver(int personId, int ticketId)
        {
            using (IConnectionScope scope = dbContext.GetScope())
            {
                dynamic result = scope.Connection.QueryFirstOrDefault("select * from tHdTicket as THD where THD.liHdTicketSolverPersonId=@personId AND THD.iHdTicketId=@ticketId",
                        new { ticketId, personId },
                        scope.Transaction);
                return result != null;
            }
        }

        /// <summary>
        /// True when the person is a member of the role stored as the ticket's SolverGroupRoleId.
        /// </summary>
        public bool IsTicketSolverGroupMember(int personId, int ticketId)
        {
            using (IConnectionScope scope = dbContext.GetScope())
            {
                // QueryFirstOrDefault<bool> maps the selected 1 to true and yields the default
                // false when no row exists, so no null test is needed.
                return scope.Connection.QueryFirstOrDefault<bool>(@"
                    select top 1 1 from tHdTicket as thd
                    join tRolePerson trp on trp.liRolePersonRoleId = thd.SolverGroupRoleId
                    where trp.liRolePersonPersonId = @personId 
                        and thd.iHdTicketId = @ticketId",
                        new { ticketId, personId },
                        scope.Transaction);
            }
        }

        /// <summary>
        /// True when the person is the ticket's requester and the ticket is not removed.
        /// </summary>
        public bool IsTicketRequester(int personId, int ticketId)
        {
            using (IConnectionScope scope = dbContext.GetScope())
            {
                // Query reads all matching rows, and FirstOrDefault takes the first one or null.
                dynamic result = scope.Connection.Query("SELECT * FROM tHdTicket AS HDT WHERE iHdTicketId=@ticketId AND liHdTicketUserPersonId=@personId AND dHdTicketRemoved IS NULL",
                        new { ticketId, personId },
                        scope.Transaction).FirstOrDefault();
                return result != null;
            }
        }

        /// <summary>
        /// True through any of three UNION branches: the person is the ticket's requester, the
        /// person is the requester's manager in PersonManager, or vHdTicketPersonRead_Custom marks
        /// the person as requester for the ticket. Unlike IsTicketRequester, removed tickets are
        /// not excluded. Only direct PersonManager rows are checked.
        /// </summary>
        public bool IsRequesterOrRequesterManager(int personId, int ticketId)
        {
            using (IConnectionScope scope = dbContext.GetScope())
            {
                dynamic result = scope.Connection.QueryFirstOrDefault(@"select 1 
                    from tHdTicket t
                    where t.iHdTicketId=@ticketId
	                    and t.liHdTicketUserPersonId=@personId

                    union

                    select 1 
                    from tHdTicket t
	                    join PersonManager pm on pm.EmployeePersonId=t.liHdTicketUserPersonId
                    where t.iHdTicketId=@ticketId
	                    and pm.ManagerPersonId=@personId

                    union

                    -- Uživatel může získat oprávnění vidět požadavek jako žadatel i customizací pohledu vHdTicketPersonRead_Custom
                    select 1
                    from vHdTicketPersonRead_Custom
                    where TicketId = @ticketId
                        and PersonId = @personId
                        and Requester = 1",
                        new { ticketId, personId },
                        scope.Transaction);
                return result != null;
            }
        }

        /// <summary>
        /// Logs both ids at trace level and leaves the decision to CanReadTicketSql.
        /// </summary>
        public bool CanReadTicket(int personId, int ticketId)
        {
            Log.Trace("{PersonId} {TicketId}", personId, ticketId);
            using (IConnectionScope scope = dbContext.GetScope())
            {
                dynamic result = scope.Connection.QueryFirstOrDefault(CanReadTicketSql,
                        new { ticketId, personId },
                        scope.Transaction);
                return result != null;
            }
        }

        /// <summary>
        /// Asynchronous twin of CanReadTicket; the CommandDefinition carries the transaction and
        /// the cancellation token to Dapper. The using block encloses the await, so the scope stays
        /// open until the query finishes.
        /// </summary>
        public async Task<bool> CanReadTicketAsync(int personId, int ticketId, CancellationToken cancellationToken)
        {
            Log.Trace("{PersonId} {TicketId}", personId, ticketId);
            using (IConnectionScope scope = dbContext.GetScope())
            {
                dynamic result = await scope.Connection.QueryFirstOrDefaultAsync(new CommandDefinition(CanReadTicketSql,
                        new { ticketId, personId },
                        transaction: scope.Transaction,
                        cancellationToken: cancellationToken));
                return result != null;
            }
        }

        /// <summary>
        /// True when personToReadId is visible to personId through any branch: both share a
        /// non-null liAccountId; both hold the same kind of role (operator, solver or manager) in a
        /// common section; the read person has SLA access to a section where the reader is
        /// operator, solver or manager; or the read person belongs to a requester role for which
        /// the reader is an irregular operator. Shared sections count only for the same role kind,
        /// so an operator and a solver of one section do not match through those branches.
        /// </summary>
        public bool CanReadPerson(int personId, int personToReadId)
        {
            using (IConnectionScope scope = dbContext.GetScope())
            {
                string sql = @"select TOP 1 1 from ( 
	                    --uživatel ze stejné organizace
	                    select iPersonId from tPerson p where p.iPersonId = @personId and p.liAccountId = (SELECT TOP 1 liAccountId from tPerson where iPersonId=@currentPersonId) and p.liAccountId is not null
	
	                    union
	                    --uživatel ze stejného řešitelského týmu -operátor
                        select PersonId from HdSectionOperator where HdSectionId in (select HdSectionId from HdSectionOperator where PersonId = @currentPersonId) and PersonId = @personId
	                    union
	                    --uživatel ze stejného řešitelského týmu -řešitel
                        select PersonId from HdSectionSolver where HdSectionId in (select HdSectionId from HdSectionSolver where PersonId = @currentPersonId) and PersonId = @personId
	                    union
	                    --uživatel ze stejného řešitelského týmu -manažer
                        select PersonId from HdSectionManager where HdSectionId in (select HdSectionId from HdSectionManager where PersonId = @currentPersonId) and PersonId = @personId
   	
	                    union
                        --uživatel má SLA do služby, kde je přihlášený člen řešitelského týmu
                        select liSlaAccessPersonId from vSlaAccess where liSlaAccessPersonId = @personId and liSlaAccessHdSectionId in 
		                    (select HdSectionId from HdSectionOperator where PersonId = @currentPersonId
                            union
                            select HdSectionId from HdSectionSolver where PersonId = @currentPersonId
                            union
                            select HdSectionId from HdSectionManager where PersonId = @currentPersonId)

                        union
                        --- uživatel je členem skupiny žadatelů, pro které má uživatel nastavenou roli Mimořádný operátor
		                    select Requester.liRolePersonPersonId from vHdSectionIrregularOperator iop
		                    join tRolePerson Requester on iop.RequesterRoleId = Requester.liRolePersonRoleId
		                    where PersonId=@currentPersonId and Requester.liRolePersonPersonId = @personId
                    ) as t";

                // The method argument personId is passed as the SQL parameter currentPersonId,
                // and personToReadId as the SQL parameter personId. Both parameters are used in
                // every branch, so swapping them changes which person's teams and account are used
                // as the reference.
                return scope.Connection.QueryFirstOrDefault<bool>(sql,
                        new { personId = personToReadId, currentPersonId = personId },
                        scope.Transaction);
            }
        }

        /// <summary>
        /// True when the ticket's section has bHdSectionHdTicketUserRead set, the person has SLA
        /// access to that section, and the person's account equals the account of the ticket's
        /// requester. The equality join means a null liAccountId on either side never matches.
        /// </summary>
        public bool IsTicketReaderDueToSectionSla(int personId, int ticketId)
        {
            using (IConnectionScope scope = dbContext.GetScope())
            {
                return scope.Connection.QueryFirstOrDefault<bool>(@"SELECT TOP 1 1 FROM dbo.tHdTicket T
INNER JOIN dbo.tHdSection S ON S.iHdSectionId = T.liHdTicketHdSectionId AND S.bHdSectionHdTicketUserRead = 1
INNER JOIN dbo.vSlaAccess A ON A.liSlaAccessHdSectionId = S.iHdSectionId AND A.liSlaAccessPersonId = @personId
INNER JOIN tPerson AS p ON p.iPersonId = T.liHdTicketUserPersonId
INNER JOIN tPerson AS cp ON cp.iPersonId = A.liSlaAccessPersonId AND cp.liAccountId = p.liAccountId
WHERE T.iHdTicketId = @ticketId",
                        new { ticketId, personId },
                        scope.Transaction);
            }
        }

        /// <summary>
        /// Leaves the decision to the view vChildTicketPersonRead, which lists who may read a child
        /// ticket through its parent; a row means true.
        /// </summary>
        public bool IsTicketReaderDueToParentTicket(int personId, int childTicketId)
        {
            using (IConnectionScope scope = dbContext.GetScope())
            {
                return scope.Connection.QueryFirstOrDefault<bool>(@"SELECT TOP 1 1 FROM vChildTicketPersonRead
WHERE PersonId = @personId AND ChildTicketId = @childTicketId",
                        new { childTicketId, personId },
                        scope.Transaction);
            }
        }

        /// <summary>
        /// True when the person holds any role whose behaviour is System_Admin. Unlike
        /// HaveGlobalRoleDBFetch with includeRemovedHidden false, removed or hidden persons are not
        /// filtered out.
        /// </summary>
        public bool IsAdmin(int personId)
        {
            Log.Trace("{PersonId}", personId);
            using (IConnectionScope scope = dbContext.GetScope())
            {
                return scope.Connection.QueryFirstOrDefault<bool>(@"
                        SELECT TOP 1 1 
                        FROM tRolePerson 
                        WHERE liRolePersonRoleId IN
                                (SELECT iRoleId FROM tRole WHERE RoleBehaviorId = @roleBehaviorId) 
                            AND liRolePersonPersonId = @personId",
                        new { personId, roleBehaviorId = (int)BehaviorId.System_Admin },
                        scope.Transaction);
            }
        }

        /// <summary>
        /// COUNT(*) always returns exactly one row, so FirstOrDefault yields the count, and any
        /// positive count means vOnlyReader lists the person for the section.
        /// </summary>
        public bool IsSectionOnlyReader(int personId, int sectionId)
        {
            using (IConnectionScope scope = dbContext.GetScope())
            {
                return scope.Connection.Query<int>("SELECT COUNT(*) FROM vOnlyReader WHERE PersonId = @personId AND SectionId = @sectionId;",
                        new { personId, sectionId },
                        scope.Transaction).FirstOrDefault() > 0;
            }
        }

        /// <summary>
        /// Async form that uses the shared SQL. userNodeId is matched as a parent node and as
        /// PersonResponsibleForAsset, while personId is matched as ManagerPersonId in
        /// PersonManager.
        /// </summary>
        public async Task<bool> CanReadNodeAsUserOrManagerAsync(int nodeId, int userNodeId, int personId, CancellationToken cancellationToken)
        {
            Log.Trace("{NodeId} {UserNodeId} {PersonId}", nodeId, userNodeId, personId);
            using (IConnectionScope scope = dbContext.GetScope())
            {
                int result = await scope.Connection.QueryFirstOrDefaultAsync<int>(new CommandDefinition(CanReadNodeAsUserOrManagerSql,
                        new { nodeId, userNodeId, personId },
                        transaction: scope.Transaction,
                        cancellationToken: cancellationToken));
                // The SQL yields 1 or 0, and QueryFirstOrDefault<int> would also give 0 if no row
                // came back, so non-zero means one of the three branches matched.
                return result != 0;
            }
        }

        /// <summary>
        /// Synchronous form of CanReadNodeAsUserOrManagerAsync, with the same parameters and the
        /// same rule for the result.
        /// </summary>
        public bool CanReadNodeAsUserOrManager(int nodeId, int userNodeId, int personId)
        {
            Log.Trace("{NodeId} {UserNodeId} {PersonId}", nodeId, userNodeId, personId);
            using (IConnectionScope scope = dbContext.GetScope())
            {
                return scope.Connection.QueryFirstOrDefault<int>(CanReadNodeAsUserOrManagerSql,
                        new { nodeId, userNodeId, personId },
                        scope.Transaction) != 0;
            }
        }
    }
}
