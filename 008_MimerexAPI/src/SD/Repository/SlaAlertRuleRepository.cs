/*
 * Reads SLA alert rules and, for each kind of alert, finds the tickets a rule currently matches
 * plus per-recipient summary rows used to notify people. Every alert kind has a pair of methods.
 * One is a light query returning distinct ticket ids from a database view for the rule. The other
 * is a summary query that joins the same view to tickets, sections, the solver and the recipient
 * chosen by the rule's target role. The recipient column and its joins come from GetToRoleSelect
 * and GetToRoleJoin, which must agree on aliases and are spliced into the summary SQL text, while
 * the rule id travels as the only parameter. Each method opens its own scope from the shared
 * context, runs one command on that scope's connection and transaction, and returns rows already
 * read.
 */
using System;
using System.Collections.Generic;
using Dapper.Contrib.Extensions;
using Mimerex.API.Common.Model.Database;
using Mimerex.API.SD.Model;
using Mimerex.API.SD.Repository.Interfaces;
using Dapper;
using Mimerex.Context.DB;
using Mimerex.API.Common.Repository;

namespace Mimerex.API.SD.Repository
{
    /// <summary>
    /// Repository whose only state is the context held by the base class; each public method takes
    /// a fresh scope from it per call, so calls can come in any order and none relies on an earlier
    /// one.
    /// </summary>
    internal class SlaAlertRuleRepository : RepositoryBase, ISlaAlertRuleRepository
    {
        /// <summary>
        /// The context is kept by RepositoryBase and read here as dbContext whenever a method needs
        /// a scope.
        /// </summary>
        public SlaAlertRuleRepository(IDbContext dbContext) : base(dbContext) { }

        /// <summary>
        /// Dapper takes commandTimeout in seconds, so the ticket and summary queries below may run
        /// this long before the command fails; GetAll passes no timeout and so uses the provider
        /// default.
        /// </summary>
        private const int ExpiredTicketsCommandTimeout = 300;     // 5 min

        /// <summary>
        /// Returns every alert rule with all columns, mapped by column name onto tSlaAlertRule
        /// properties; an empty table gives an empty sequence rather than null.
        /// </summary>
        public IEnumerable<tSlaAlertRule> GetAll()
        {
            Log.Trace("");
            // Each call takes its own scope, and the command is given scope.Transaction so it runs
            // inside whatever transaction the scope holds on that connection.
            using (var scope = dbContext.GetScope())
            {
                // Dapper's Query buffers rows by default, so the result is fully read before the
                // using block disposes the scope, and the caller can enumerate it afterwards; the
                // same holds for every query below.
                return scope.Connection.Query<tSlaAlertRule>("SELECT * FROM tSlaAlertRule", transaction: scope.Transaction);
            }
        }

        /// <summary>
        /// Writes the given rule back through the generic Update inherited from RepositoryBase;
        /// nothing in this method checks or changes the rule first.
        /// </summary>
        public void Update(tSlaAlertRule rule)
        {
            Log.Trace("");
            Update<tSlaAlertRule>(rule);
        }

        /// <summary>
        /// Lists the tickets the internal-target view currently reports for one rule. DISTINCT
        /// applies to the pair of ticket id and IsCurrentTask, so a ticket whose view rows differ
        /// in IsCurrentTask comes back once per distinct value.
        /// </summary>
        public IEnumerable<SlaAlertExpiredTicket> GetExpiredTicketsInternalTarget(int ruleId)
        {
            Log.Trace("{RuleId}", ruleId);
            using (var scope = dbContext.GetScope())
            {
                // READUNCOMMITTED lets the read go ahead without waiting on locks other
                // transactions hold, so rows not yet committed can be included. The rule id is
                // bound as @ruleId rather than written into the text.
                return scope.Connection.Query<SlaAlertExpiredTicket>(@"
                    SELECT DISTINCT liHdTicketId as TicketId, IsCurrentTask
                    FROM vSlaAlertInternalTarget WITH(READUNCOMMITTED)
                    WHERE iSlaAlertRuleId=@ruleId", new { ruleId = ruleId }, transaction: scope.Transaction, commandTimeout: ExpiredTicketsCommandTimeout);
            }
        }

        /// <summary>
        /// Picks the SQL expression yielding the recipient person id for the rule's target role. It
        /// only names an alias, so the matching join from GetToRoleJoin must be spliced into the
        /// same query. For the applicant role, a ticket with no matching person falls back to a
        /// guest person chosen by TOP 1, but the summaries later keep only non-guest persons, so
        /// such rows drop out. Any other role yields NULL, which the liToPersonId IS NOT NULL
        /// filter turns into an empty result.
        /// </summary>
        private static string GetToRoleSelect(tSlaAlertRule rule) => rule.liToRoleStringId switch {
            String.eSystemRole.SYSROLE_REQUESTER_OPERATOR => "op.PersonId",
            String.eSystemRole.SYSROLE_REQUESTER_MANAGER => "man.PersonId",
            String.eSystemRole.SYSROLE_REQUESTER_SOLVER => "sol.iPersonId",
            String.eSystemRole.SYSROLE_REQUESTER_APPLICANT => "isnull(apli.iPersonId, (SELECT TOP 1 iPersonId FROM tPerson WHERE bPersonGuest = 1))",
            String.eSystemRole.SYSROLE_REQUESTER_APPROVER => "aa.liApprovalAuthorityPersonId",
            String.eSystemRole.SYSROLE_REQUESTER_OTHER => "oth.PersonId",
            String.eSystemRole.SYSROLE_SOLVERGROUP => "sg.PersonId",
            _ => "NULL",
        };

        /// <summary>
        /// Supplies the joins that define the aliases read by GetToRoleSelect, relying on the
        /// summary query's own aliases t, ad (with liSectionId) and ar. Solver adds nothing because
        /// every summary already joins sol. Other receivers come from the rule's
        /// SlaAlertRuleReceiver rows: a row with PersonId gives that person, otherwise each member
        /// of its RoleId. Operator, manager and solver-group joins pass through each role of the
        /// ticket's requester, so a requester with two roles can give two recipients. DISTINCT
        /// merges such rows only when every column matches. The default empty string pairs with the
        /// NULL select.
        /// </summary>
        private static string GetToRoleJoin(tSlaAlertRule rule) => rule.liToRoleStringId switch {
            String.eSystemRole.SYSROLE_REQUESTER_APPLICANT => "LEFT OUTER JOIN dbo.tPerson AS apli ON apli.iPersonId = t.liHdTicketUserPersonId",
            String.eSystemRole.SYSROLE_REQUESTER_OPERATOR => @"LEFT OUTER JOIN dbo.tRolePerson AS RP ON RP.liRolePersonPersonId = t.liHdTicketUserPersonId
                        LEFT OUTER JOIN dbo.vHdSectionOperator AS op ON op.HdSectionId = ad.liSectionId and op.RequesterRoleId = RP.liRolePersonRoleId",
            String.eSystemRole.SYSROLE_REQUESTER_MANAGER => @"LEFT OUTER JOIN dbo.tRolePerson AS RP ON RP.liRolePersonPersonId = t.liHdTicketUserPersonId
                        LEFT OUTER JOIN dbo.HdSectionManager AS man ON man.HdSectionId = ad.liSectionId and man.RequesterRoleId = RP.liRolePersonRoleId",
            String.eSystemRole.SYSROLE_REQUESTER_SOLVER => "",
            String.eSystemRole.SYSROLE_REQUESTER_APPROVER => "LEFT OUTER JOIN dbo.vApprovalAuthority AS aa ON aa.liApprovalAuthorityHdTicketId = t.iHdTicketId",
            String.eSystemRole.SYSROLE_REQUESTER_OTHER =>
                @"LEFT OUTER JOIN (SELECT sarr.SlaAlertRuleId, COALESCE (sarr.PersonId, rp.liRolePersonPersonId) AS PersonId
				                FROM dbo.SlaAlertRuleReceiver AS sarr 
				                LEFT OUTER JOIN dbo.tRolePerson AS rp ON rp.liRolePersonRoleId = sarr.RoleId 
				                LEFT OUTER JOIN dbo.tPerson AS p2 ON p2.iPersonId = rp.liRolePersonPersonId) AS oth ON oth.SlaAlertRuleId = ar.id",
            String.eSystemRole.SYSROLE_SOLVERGROUP =>
                @"LEFT OUTER JOIN dbo.tRolePerson AS RP ON RP.liRolePersonPersonId = t.liHdTicketUserPersonId
                        LEFT OUTER JOIN (SELECT sasg.SectionId, sasg.RequesterRoleId, srp.liRolePersonRoleId, sasg.PersonId 
				                            FROM dbo.vHdSectionAllSolverGroup sasg join tRolePerson srp ON sasg.PersonId = srp.liRolePersonPersonId
					                        ) AS sg	ON sg.SectionId = ad.liSectionId and sg.RequesterRoleId = RP.liRolePersonRoleId and sg.liRolePersonRoleId = t.SolverGroupRoleId",
            _ => "",
        };

        public IEnumerable<SlaAlertInternalTargetSummary> GetExpiredTicketsInternalTargetSummary(tSlaAlertRule rule)
        {
            Log.Trace("{Id}", rule.id);
            using (var scope = dbContext.GetScope())
            {
                // Both fragments come from the fixed strings of the two switches, keyed by the
                // same role, so their aliases line up; they are inserted into the SQL text by
                // interpolation while the rule id stays a parameter.
                var selectTo = GetToRoleSelect(rule);
                var joinTo =GetToRoleJoin(rule);
                // The innermost SELECT DISTINCT joins the view to rule, ticket, ticket view,
                // section, solver and the role joins. The next level drops rows with no recipient,
                // and the inner join to tPerson p keeps only recipients that are neither guests
                // nor disabled. The outer level keeps rows for @ruleId whose recipient has no
                // dPersonRemoved and whose SLA has a cached opening-hours interval with dTo at or
                // after now and dFrom within a day of now, in UTC. At 10:00, an interval from
                // 08:00 to 17:00 today passes, while one that ended yesterday fails.
                return scope.Connection.Query<SlaAlertInternalTargetSummary>($@"
                    SELECT alert.*
                    FROM (SELECT aux.iSlaAlertRuleId, aux.iHdTicketId, aux.sTag, aux.sHdTicket, aux.Title, aux.DueDate, aux.sHdTicketUserEmail, 
	                        aux.sHdSectionEmail, aux.sSolver, aux.liToPersonId, aux.sPortalURL, p.sPerson, 
	                        CASE WHEN p.bPersonGuest = 0 THEN p.sPersonEmail ELSE aux.sHdTicketUserEmail END AS sPersonEmail, p.iPersonLocaleId,
                            aux.IsCurrentTask
                        FROM (
	                        SELECT iSlaAlertRuleId, iHdTicketId, sTag, sHdTicket, Title, DueDate, sHdTicketUserEmail, sHdSectionEmail, sSolver, 
		                        liToPersonId, sPortalURL, IsCurrentTask
                            FROM (
		                        SELECT DISTINCT 
	                                ad.iSlaAlertRuleId, t.iHdTicketId, t.sHdTicketMessageTag AS sTag, t.sHdTicket,
			                        ad.Title, 
			                        ad.DueDate,
                                    ad.IsCurrentTask,
			                        t.sHdTicketUserEmail, s.sHdSectionEmail, sol.sPerson AS sSolver, 
			                    {selectTo} AS liToPersonId,
                                    por.WebAppURL + '/Ticket/' + CAST(t.iHdTicketId AS nvarchar(MAX)) AS sPortalURL
                                FROM dbo.vSlaAlertInternalTarget AS ad WITH(READUNCOMMITTED)
		                        INNER JOIN dbo.tSlaAlertRule AS ar ON ar.id = ad.iSlaAlertRuleId 
		                        INNER JOIN dbo.tHdTicket AS t ON t.iHdTicketId = ad.liHdTicketId 
		                        INNER JOIN dbo.vHdTicket AS v ON v.liHdTicketId=t.iHdTicketId 
		                        INNER JOIN dbo.tHdSection AS s ON s.iHdSectionId = t.liHdTicketHdSectionId 
		                        LEFT OUTER JOIN dbo.tPerson AS sol ON sol.iPersonId = t.liHdTicketSolverPersonId 
                                {joinTo}
		                        CROSS JOIN (SELECT sPropertyValue AS WebAppURL FROM tProperty WHERE sProperty = 'WebAppURL') AS por
	                        ) AS t2
                            WHERE (liToPersonId IS NOT NULL)
                        ) AS aux 
                        INNER JOIN dbo.tPerson AS p ON p.iPersonId = aux.liToPersonId and p.bPersonGuest=0 and p.bPersonAccountDisabled = 0
                    ) alert
					JOIN tSlaAlertRule AR ON AR.id = iSlaAlertRuleId
                    JOIN tSla SLA ON AR.liSlaId = SLA.iSlaId
                    LEFT JOIN tPerson per WITH(READUNCOMMITTED) ON liToPersonId = iPersonId 
                    WHERE iSlaAlertRuleId=@ruleId AND per.dPersonRemoved IS NULL
						AND EXISTS (SELECT TOP 1 1 FROM tOpeningHoursCache OHC WHERE SLA.liOpeningHoursId = OHC.liOpeningHoursId AND OHC.dTo >= GETUTCDATE() AND OHC.dFrom <= DATEADD(DAY, 1, GETUTCDATE()))", new { ruleId = rule.id }, transaction: scope.Transaction, commandTimeout: ExpiredTicketsCommandTimeout);
            }
        }

        /// <summary>
        /// Deadline counterpart of GetExpiredTicketsInternalTarget; only ticket ids are selected,
        /// so each ticket appears at most once for the rule.
        /// </summary>
        public IEnumerable<SlaAlertExpiredTicket> GetExpiredTicketsDeadline(int ruleId)
        {
            Log.Trace("{RuleId}", ruleId);
            using (var scope = dbContext.GetScope())
            {
                // Reads vSlaAlertDeadline by its iSlaAlertRuleId column with the same uncommitted
                // read, parameter binding and timeout as the internal-target query.
                return scope.Connection.Query<SlaAlertExpiredTicket>(@"
                    SELECT DISTINCT liHdTicketId as TicketId
                    FROM vSlaAlertDeadline WITH(READUNCOMMITTED)
                    WHERE iSlaAlertRuleId=@ruleId", new { ruleId = ruleId }, transaction: scope.Transaction, commandTimeout: ExpiredTicketsCommandTimeout);
            }
        }
        
        /// <summary>
        /// Per-recipient deadline summary, shaped like the internal-target summary but carrying a
        /// ticket deadline instead of title, due date and IsCurrentTask.
        /// </summary>
        public IEnumerable<SlaAlertDeadlineSummary> GetExpiredTicketsDeadlineSummary(tSlaAlertRule rule)
        {
            Log.Trace("{Id}", rule.id);
            using (var scope = dbContext.GetScope())
            {
                // Same fragment pair as in the other summaries; changing a role's select without
                // its join leaves an undefined alias, and the command fails when run.
                var selectTo = GetToRoleSelect(rule);
                var joinTo = GetToRoleJoin(rule);

                // The deadline shown depends on v.SlaPause: 1 gives t.ShiftedDeadline, while 0 or
                // NULL falls to the ELSE and gives t.dHdTicketDeadline. sPortalURL is the
                // WebAppURL property plus '/Ticket/' plus the ticket id, so a base value B and
                // ticket 42 give B/Ticket/42. Under the default CONCAT_NULL_YIELDS_NULL setting, a
                // NULL property value makes the whole URL NULL.
                return scope.Connection.Query<SlaAlertDeadlineSummary>($@"
                    SELECT alert.*
                    FROM (
	                    SELECT aux.iSlaAlertRuleId, aux.iHdTicketId, aux.sTag, aux.sHdTicket, aux.dHdTicketDeadline, aux.sHdTicketUserEmail, aux.sHdSectionEmail, 
		                    aux.sSolver, aux.liToPersonId, aux.sPortalURL, p.sPerson, 
		                    CASE WHEN p.bPersonGuest = 0 THEN p.sPersonEmail ELSE aux.sHdTicketUserEmail END AS sPersonEmail, p.iPersonLocaleId
	                    FROM (
		                    SELECT iSlaAlertRuleId, iHdTicketId, sTag, sHdTicket, dHdTicketDeadline, sHdTicketUserEmail, sHdSectionEmail, sSolver, liToPersonId, sPortalURL
		                    FROM (
			                    SELECT DISTINCT 
				                    ad.iSlaAlertRuleId, t.iHdTicketId, t.sHdTicketMessageTag AS sTag, t.sHdTicket, 
				                    CASE v.SlaPause WHEN 1 THEN t.ShiftedDeadline ELSE t.dHdTicketDeadline END dHdTicketDeadline, 
				                    t.sHdTicketUserEmail, s.sHdSectionEmail, sol.sPerson AS sSolver, 
				                    {selectTo} AS liToPersonId, 
				                    por.WebAppURL + '/Ticket/' + CAST(t.iHdTicketId AS nvarchar(MAX)) AS sPortalURL
			                    FROM dbo.vSlaAlertDeadline AS ad WITH(READUNCOMMITTED)
			                    INNER JOIN dbo.tSlaAlertRule AS ar ON ar.id = ad.iSlaAlertRuleId 
			                    INNER JOIN dbo.tHdTicket AS t ON t.iHdTicketId = ad.liHdTicketId
			                    INNER JOIN dbo.vHdTicket AS v ON v.liHdTicketId=t.iHdTicketId 
			                    INNER JOIN dbo.tHdSection AS s ON s.iHdSectionId = t.liHdTicketHdSectionId
                                LEFT OUTER JOIN dbo.tPerson AS sol ON sol.iPersonId = t.liHdTicketSolverPersonId
                                {joinTo}
			                    CROSS JOIN (SELECT sPropertyValue AS WebAppURL FROM tProperty WHERE sProperty = 'WebAppURL') AS por
		                    ) AS t2
		                    WHERE (liToPersonId IS NOT NULL)
	                    ) AS aux 
	                    INNER JOIN dbo.tPerson AS p ON p.iPersonId = aux.liToPersonId and p.bPersonGuest = 0 and p.bPersonAccountDisabled = 0
                    ) alert
                    JOIN tSlaAlertRule AR ON AR.id = iSlaAlertRuleId
                    JOIN tSla SLA ON AR.liSlaId = SLA.iSlaId
                    LEFT JOIN tPerson per WITH(READUNCOMMITTED) ON liToPersonId = iPersonId 
                    WHERE iSlaAlertRuleId=@ruleId AND per.dPersonRemoved IS NULL
	                    AND EXISTS (SELECT TOP 1 1 FROM tOpeningHoursCache OHC WHERE SLA.liOpeningHoursId = OHC.liOpeningHoursId AND OHC.dTo >= GETUTCDATE() AND OHC.dFrom <= DATEADD(DAY, 1, GETUTCDATE()))", new { ruleId = rule.id }, transaction: scope.Transaction, commandTimeout: ExpiredTicketsCommandTimeout);
            }
        }

        /// <summary>
        /// First-reaction counterpart of the id-only queries, reading vSlaAlertFirstReaction for
        /// the rule.
        /// </summary>
        public IEnumerable<SlaAlertExpiredTicket> GetExpiredTicketsFirstReaction(int ruleId)
        {
            Log.Trace("{RuleId}", ruleId);
            using (var scope = dbContext.GetScope())
            {
                // As with the other id-only queries, a rule with no rows in the view yields an
                // empty sequence.
                return scope.Connection.Query<SlaAlertExpiredTicket>(@"
                    SELECT DISTINCT liHdTicketId as TicketId
                    FROM vSlaAlertFirstReaction WITH(READUNCOMMITTED)
                    WHERE iSlaAlertRuleId=@ruleId", new { ruleId = ruleId }, transaction: scope.Transaction, commandTimeout: ExpiredTicketsCommandTimeout);
            }
        }

        /// <summary>
        /// First-reaction summary with the same recipient resolution and filters as the other
        /// summaries, using the ticket view's NextActionDeadline as its date column.
        /// </summary>
        public IEnumerable<SlaAlertFirstReactionSummary> GetExpiredTicketsFirstReactionSummary(tSlaAlertRule rule)
        {
            Log.Trace("{Id}", rule.id);
            using (var scope = dbContext.GetScope())
            {
                var selectTo = GetToRoleSelect(rule);
                var joinTo = GetToRoleJoin(rule);

                // The por subquery is cross joined. With no WebAppURL row in tProperty, the join
                // produces no rows and the method returns nothing; with two such rows, every
                // ticket and recipient pair appears once per URL. NextActionDeadline is taken from
                // vHdTicket as is, without the SlaPause switch used for deadlines.
                return scope.Connection.Query<SlaAlertFirstReactionSummary>($@"
                    SELECT alert.*
                    FROM (SELECT aux.iSlaAlertRuleId, aux.iHdTicketId, aux.sTag, aux.sHdTicket, NextActionDeadline, aux.sHdTicketUserEmail, aux.sHdSectionEmail, 
		                        aux.sSolver, aux.liToPersonId, aux.sPortalURL, p.sPerson, 
		                        CASE WHEN p.bPersonGuest = 0 THEN p.sPersonEmail ELSE aux.sHdTicketUserEmail END AS sPersonEmail, p.iPersonLocaleId
                        FROM (
	                        SELECT iSlaAlertRuleId, iHdTicketId, sTag, sHdTicket, NextActionDeadline, sHdTicketUserEmail, sHdSectionEmail, sSolver, liToPersonId, sPortalURL
                            FROM (
		                        SELECT DISTINCT 
                                    ad.iSlaAlertRuleId, t.iHdTicketId, t.sHdTicketMessageTag AS sTag, t.sHdTicket,
			                        v.NextActionDeadline, 
			                        t.sHdTicketUserEmail, s.sHdSectionEmail, sol.sPerson AS sSolver, 
			                    {selectTo} AS liToPersonId,
                                    por.WebAppURL + '/Ticket/' + CAST(t.iHdTicketId AS nvarchar(MAX)) AS sPortalURL
		                        FROM  dbo.vSlaAlertFirstReaction AS ad WITH(READUNCOMMITTED)
		                        INNER JOIN dbo.tSlaAlertRule AS ar ON ar.id = ad.iSlaAlertRuleId 
		                        INNER JOIN dbo.tHdTicket AS t ON t.iHdTicketId = ad.liHdTicketId 
		                        INNER JOIN dbo.vHdTicket AS v ON v.liHdTicketId=t.iHdTicketId
		                        INNER JOIN dbo.tHdSection AS s ON s.iHdSectionId = t.liHdTicketHdSectionId
		                        LEFT OUTER JOIN dbo.tPerson AS sol ON sol.iPersonId = t.liHdTicketSolverPersonId
                                {joinTo}
		                        CROSS JOIN (SELECT  sPropertyValue AS WebAppURL FROM tProperty WHERE sProperty = 'WebAppURL') AS por
	                        ) AS t2
	                        WHERE (liToPersonId IS NOT NULL)
                        ) AS aux 
                        INNER JOIN dbo.tPerson AS p ON p.iPersonId = aux.liToPersonId and p.bPersonGuest=0 and p.bPersonAccountDisabled = 0
                    ) alert
                    JOIN tSlaAlertRule AR ON AR.id = iSlaAlertRuleId
                    JOIN tSla SLA ON AR.liSlaId = SLA.iSlaId
                    LEFT JOIN tPerson per WITH(READUNCOMMITTED) ON liToPersonId = iPersonId 
                    WHERE iSlaAlertRuleId=@ruleId AND per.dPersonRemoved IS NULL
						AND EXISTS (SELECT TOP 1 1 FROM tOpeningHoursCache OHC WHERE SLA.liOpeningHoursId = OHC.liOpeningHoursId AND OHC.dTo >= GETUTCDATE() AND OHC.dFrom <= DATEADD(DAY, 1, GETUTCDATE()))", new { ruleId = rule.id }, transaction: scope.Transaction, commandTimeout: ExpiredTicketsCommandTimeout);
            }
        }

        /// <summary>
        /// Inactive-requester alert, read from a view whose rule column is liSlaAlertRuleId rather
        /// than iSlaAlertRuleId as in the views above.
        /// </summary>
        public IEnumerable<SlaAlertExpiredTicket> GetExpiredTicketsInactiveRequesters(int ruleId)
        {
            Log.Trace("{RuleId}", ruleId);
            using (var scope = dbContext.GetScope())
            {
                return scope.Connection.Query<SlaAlertExpiredTicket>(@"
                    SELECT DISTINCT liHdTicketId as TicketId
                    FROM vSlaAlertInactiveRequesters WITH(READUNCOMMITTED)
                    WHERE liSlaAlertRuleId=@ruleId", new { ruleId = ruleId }, transaction: scope.Transaction, commandTimeout: ExpiredTicketsCommandTimeout);
            }
        }
        
        /// <summary>
        /// Inactive-requester summary mapped onto SlaAlertInactiveUsersSummary, the type shared by
        /// all inactive-user summaries. Unlike the three summaries above, it has no vHdTicket join
        /// and carries the view's fSummarySendHour instead of a date.
        /// </summary>
        public IEnumerable<SlaAlertInactiveUsersSummary> GetExpiredTicketsInactiveRequestersSummary(tSlaAlertRule rule)
        {
            Log.Trace("{Id}", rule.id);
            using (var scope = dbContext.GetScope())
            {
                var selectTo = GetToRoleSelect(rule);
                var joinTo = GetToRoleJoin(rule);

                // liSlaAlertRuleId is renamed to iSlaAlertRuleId so the outer join to
                // tSlaAlertRule, the @ruleId filter and the mapped column use the same name as
                // elsewhere. The view is wrapped in a derived table ad exposing liSectionId, which
                // the operator, manager and solver-group joins read. Here the recipient filter
                // sits after the tPerson join, giving the same rows, because that inner join
                // already excludes NULL recipients.
                return scope.Connection.Query<SlaAlertInactiveUsersSummary>($@"
                    SELECT alert.*
                    FROM (SELECT t2.liSlaAlertRuleId as iSlaAlertRuleId, t2.fSummarySendHour, t2.iHdTicketId, t2.sTag, t2.sHdTicket, 
                            t2.sHdTicketUserEmail, t2.sHdSectionEmail, t2.sSolver, t2.liToPersonId, t2.sPortalURL, p.sPerson, 
                            CASE WHEN p.bPersonGuest = 0 THEN p.sPersonEmail ELSE t2.sHdTicketUserEmail END AS sPersonEmail, p.iPersonLocaleId
                        FROM (
	                        SELECT DISTINCT ad.liSlaAlertRuleId, ad.fSummarySendHour, t.iHdTicketId, t.sHdTicketMessageTag AS sTag, t.sHdTicket, t.sHdTicketUserEmail, 
		                        s.sHdSectionEmail, sol.sPerson AS sSolver,
			                {selectTo} AS liToPersonId,
		                        por.WebAppURL + '/Ticket/' + CAST(t.iHdTicketId AS nvarchar(MAX)) AS sPortalURL
                            FROM (
		                        SELECT liSlaAlertRuleId, liHdTicketId, liSectionId, liSlaId, fSummarySendHour
                                FROM dbo.vSlaAlertInactiveRequesters s WITH(READUNCOMMITTED)
	                        ) AS ad 
	                        INNER JOIN dbo.tSlaAlertRule AS ar ON ar.id = ad.liSlaAlertRuleId 
	                        INNER JOIN dbo.tHdTicket AS t ON t.iHdTicketId = ad.liHdTicketId 
	                        INNER JOIN dbo.tHdSection AS s ON s.iHdSectionId = t.liHdTicketHdSectionId
	                        LEFT OUTER JOIN dbo.tPerson AS sol ON sol.iPersonId = t.liHdTicketSolverPersonId
                            {joinTo} 
	                        CROSS JOIN (SELECT sPropertyValue AS WebAppURL FROM dbo.tProperty WHERE (sProperty = 'WebAppURL')) AS por
                        ) AS t2 
                        INNER JOIN dbo.tPerson AS p ON p.iPersonId = t2.liToPersonId and p.bPersonGuest=0 and p.bPersonAccountDisabled = 0
                        WHERE (t2.liToPersonId IS NOT NULL)
                    ) alert
                    JOIN tSlaAlertRule AR ON AR.id = iSlaAlertRuleId
                    JOIN tSla SLA ON AR.liSlaId = SLA.iSlaId
                    LEFT JOIN tPerson per WITH(READUNCOMMITTED) ON liToPersonId = iPersonId 
                    WHERE iSlaAlertRuleId=@ruleId AND per.dPersonRemoved IS NULL
						AND EXISTS (SELECT TOP 1 1 FROM tOpeningHoursCache OHC WHERE SLA.liOpeningHoursId = OHC.liOpeningHoursId AND OHC.dTo >= GETUTCDATE() AND OHC.dFrom <= DATEADD(DAY, 1, GETUTCDATE()))", new { ruleId = rule.id }, transaction: scope.Transaction, commandTimeout: ExpiredTicketsCommandTimeout);
            }
        }
        
        /// <summary>
        /// Inactive-approver alert: distinct ticket ids from vSlaAlertInactiveApprovers for the
        /// rule.
        /// </summary>
        public IEnumerable<SlaAlertExpiredTicket> GetExpiredTicketsInactiveApprovers(int ruleId)
        {
            Log.Trace("{RuleId}", ruleId);
            using (var scope = dbContext.GetScope())
            {
                return scope.Connection.Query<SlaAlertExpiredTicket>(@"
                    SELECT DISTINCT liHdTicketId as TicketId
                    FROM vSlaAlertInactiveApprovers WITH(READUNCOMMITTED)
                    WHERE liSlaAlertRuleId=@ruleId", new { ruleId = ruleId }, transaction: scope.Transaction, commandTimeout: ExpiredTicketsCommandTimeout);
            }
        }
        
        /// <summary>
        /// Same query as the inactive-requester summary except for the source view. With the
        /// approver target role, the recipient is aa.liApprovalAuthorityPersonId, with one
        /// candidate row per matching vApprovalAuthority row of the ticket.
        /// </summary>
        public IEnumerable<SlaAlertInactiveUsersSummary> GetExpiredTicketsInactiveApproversSummary(tSlaAlertRule rule)
        {
            Log.Trace("{Id}", rule.id);
            using (var scope = dbContext.GetScope())
            {
                var selectTo = GetToRoleSelect(rule);
                var joinTo = GetToRoleJoin(rule);

                // Example: for rule 7 with the solver target role, ticket 42 in the view gets
                // sol.iPersonId as its recipient. If the ticket has no solver, the value is NULL
                // and the ticket yields no row; if the solver is a guest, disabled or removed, the
                // row is dropped as well.
                return scope.Connection.Query<SlaAlertInactiveUsersSummary>($@"
                    SELECT alert.*
                    FROM (SELECT t2.liSlaAlertRuleId as iSlaAlertRuleId, t2.fSummarySendHour, t2.iHdTicketId, t2.sTag, t2.sHdTicket, t2.sHdTicketUserEmail, t2.sHdSectionEmail, t2.sSolver, 
	                        t2.liToPersonId, t2.sPortalURL, p.sPerson, 
                            CASE WHEN p.bPersonGuest = 0 THEN p.sPersonEmail ELSE t2.sHdTicketUserEmail END AS sPersonEmail, p.iPersonLocaleId
                        FROM (
	                        SELECT DISTINCT ad.liSlaAlertRuleId, ad.fSummarySendHour, t.iHdTicketId, t.sHdTicketMessageTag AS sTag, t.sHdTicket, t.sHdTicketUserEmail, 
		                        s.sHdSectionEmail, sol.sPerson AS sSolver,
			                {selectTo} AS liToPersonId,
		                        por.WebAppURL + '/Ticket/' + CAST(t.iHdTicketId AS nvarchar(MAX)) AS sPortalURL
                            FROM (
		                        SELECT liSlaAlertRuleId, liHdTicketId, liSectionId, liSlaId, fSummarySendHour
                                FROM dbo.vSlaAlertInactiveApprovers s WITH(READUNCOMMITTED)
	                        ) AS ad 
	                        INNER JOIN dbo.tSlaAlertRule AS ar ON ar.id = ad.liSlaAlertRuleId 
	                        INNER JOIN dbo.tHdTicket AS t ON t.iHdTicketId = ad.liHdTicketId 
	                        INNER JOIN dbo.tHdSection AS s ON s.iHdSectionId = t.liHdTicketHdSectionId 
	                        LEFT OUTER JOIN dbo.tPerson AS sol ON sol.iPersonId = t.liHdTicketSolverPersonId
                            {joinTo}
	                        CROSS JOIN (SELECT sPropertyValue AS WebAppURL FROM dbo.tProperty WHERE (sProperty = 'WebAppURL')) AS por
                        ) AS t2 
                        INNER JOIN dbo.tPerson AS p ON p.iPersonId = t2.liToPersonId and p.bPersonGuest=0 and p.bPersonAccountDisabled = 0
                        WHERE (t2.liToPersonId IS NOT NULL)
                    ) alert
                    JOIN tSlaAlertRule AR ON AR.id = iSlaAlertRuleId
                    JOIN tSla SLA ON AR.liSlaId = SLA.iSlaId
                    LEFT JOIN tPerson per WITH(READUNCOMMITTED) ON liToPersonId = iPersonId 
                    WHERE iSlaAlertRuleId=@ruleId AND per.dPersonRemoved IS NULL
						AND EXISTS (SELECT TOP 1 1 FROM tOpeningHoursCache OHC WHERE SLA.liOpeningHoursId = OHC.liOpeningHoursId AND OHC.dTo >= GETUTCDATE() AND OHC.dFrom <= DATEADD(DAY, 1, GETUTCDATE()))", new { ruleId = rule.id }, transaction: scope.Transaction, commandTimeout: ExpiredTicketsCommandTimeout);
            }
        }

        /// <summary>
        /// Inactive-operator alert, id-only variant over vSlaAlertInactiveOperators.
        /// </summary>
        public IEnumerable<SlaAlertExpiredTicket> GetExpiredTicketsInactiveOperators(int ruleId)
        {
            Log.Trace("{RuleId}", ruleId);
            using (var scope = dbContext.GetScope())
            {
                return scope.Connection.Query<SlaAlertExpiredTicket>(@"
                    SELECT DISTINCT liHdTicketId as TicketId
                    FROM vSlaAlertInactiveOperators WITH(READUNCOMMITTED)
                    WHERE liSlaAlertRuleId=@ruleId", new { ruleId = ruleId }, transaction: scope.Transaction, commandTimeout: ExpiredTicketsCommandTimeout);
            }
        }
        
        /// <summary>
        /// Summary for inactive operators, identical in shape to the other inactive-user summaries
        /// and differing only in the view named in the ad derived table.
        /// </summary>
        public IEnumerable<SlaAlertInactiveUsersSummary> GetExpiredTicketsInactiveOperatorsSummary(tSlaAlertRule rule)
        {
            Log.Trace("{Id}", rule.id);
            using (var scope = dbContext.GetScope())
            {
                var selectTo = GetToRoleSelect(rule);
                var joinTo = GetToRoleJoin(rule);

                // Because fSummarySendHour is in the DISTINCT list, a ticket and recipient pair
                // whose view rows differ in send hour is returned once per hour value.
                return scope.Connection.Query<SlaAlertInactiveUsersSummary>($@"
                    SELECT alert.*
                    FROM (SELECT t2.liSlaAlertRuleId as iSlaAlertRuleId, t2.fSummarySendHour, t2.iHdTicketId, t2.sTag, t2.sHdTicket, t2.sHdTicketUserEmail, t2.sHdSectionEmail, t2.sSolver, 
	                        t2.liToPersonId, t2.sPortalURL, p.sPerson, 
                            CASE WHEN p.bPersonGuest = 0 THEN p.sPersonEmail ELSE t2.sHdTicketUserEmail END AS sPersonEmail, p.iPersonLocaleId
                        FROM (
	                        SELECT DISTINCT ad.liSlaAlertRuleId, ad.fSummarySendHour, t.iHdTicketId, t.sHdTicketMessageTag AS sTag, t.sHdTicket, t.sHdTicketUserEmail, 
		                        s.sHdSectionEmail, sol.sPerson AS sSolver, 
			                {selectTo} AS liToPersonId,
		                        por.WebAppURL + '/Ticket/' + CAST(t.iHdTicketId AS nvarchar(MAX)) AS sPortalURL
                            FROM (
		                        SELECT liSlaAlertRuleId, liHdTicketId, liSectionId, liSlaId, fSummarySendHour
                                FROM dbo.vSlaAlertInactiveOperators s WITH(READUNCOMMITTED)
	                        ) AS ad 
	                        INNER JOIN dbo.tSlaAlertRule AS ar ON ar.id = ad.liSlaAlertRuleId 
	                        INNER JOIN dbo.tHdTicket AS t ON t.iHdTicketId = ad.liHdTicketId 
	                        INNER JOIN dbo.tHdSection AS s ON s.iHdSectionId = t.liHdTicketHdSectionId
	                        LEFT OUTER JOIN dbo.tPerson AS sol ON sol.iPersonId = t.liHdTicketSolverPersonId
                            {joinTo}
	                        CROSS JOIN (SELECT sPropertyValue AS WebAppURL FROM dbo.tProperty WHERE (sProperty = 'WebAppURL')) AS por
                        ) AS t2 
                        INNER JOIN dbo.tPerson AS p ON p.iPersonId = t2.liToPersonId and p.bPersonGuest=0 and p.bPersonAccountDisabled = 0
                        WHERE (t2.liToPersonId IS NOT NULL)
                    ) alert
                    JOIN tSlaAlertRule AR ON AR.id = iSlaAlertRuleId
                    JOIN tSla SLA ON AR.liSlaId = SLA.iSlaId
                    LEFT JOIN tPerson per WITH(READUNCOMMITTED) ON liToPersonId = iPersonId 
                    WHERE iSlaAlertRuleId=@ruleId AND per.dPersonRemoved IS NULL
						AND EXISTS (SELECT TOP 1 1 FROM tOpeningHoursCache OHC WHERE SLA.liOpeningHoursId = OHC.liOpeningHoursId AND OHC.dTo >= GETUTCDATE() AND OHC.dFrom <= DATEADD(DAY, 1, GETUTCDATE()))", new { ruleId = rule.id }, transaction: scope.Transaction, commandTimeout: ExpiredTicketsCommandTimeout);
            }
        }

        /// <summary>
        /// Inactive-solver alert, id-only variant over vSlaAlertInactiveSolvers.
        /// </summary>
        public IEnumerable<SlaAlertExpiredTicket> GetExpiredTicketsInactiveSolvers(int ruleId)
        {
            Log.Trace("{RuleId}", ruleId);
            using (var scope = dbContext.GetScope())
            {
                return scope.Connection.Query<SlaAlertExpiredTicket>(@"
                    SELECT DISTINCT liHdTicketId as TicketId
                    FROM vSlaAlertInactiveSolvers WITH(READUNCOMMITTED)
                    WHERE liSlaAlertRuleId=@ruleId", new { ruleId = ruleId }, transaction: scope.Transaction, commandTimeout: ExpiredTicketsCommandTimeout);
            }
        }

        /// <summary>
        /// Inactive-solver summary; with the solver target role, the recipient comes from the sol
        /// join every summary already has, so the role join is empty.
        /// </summary>
        public IEnumerable<SlaAlertInactiveUsersSummary> GetExpiredTicketsInactiveSolversSummary(tSlaAlertRule rule)
        {
            Log.Trace("{Id}", rule.id);
            using (var scope = dbContext.GetScope())
            {
                var selectTo = GetToRoleSelect(rule);
                var joinTo = GetToRoleJoin(rule);

                // The LEFT JOIN to per repeats the recipient lookup only to test dPersonRemoved.
                // It matches the same tPerson row that p matched, and the filter keeps recipients
                // whose removal date is NULL.
                return scope.Connection.Query<SlaAlertInactiveUsersSummary>($@"
                    SELECT alert.*
                    FROM (SELECT t2.liSlaAlertRuleId as iSlaAlertRuleId, t2.fSummarySendHour, t2.iHdTicketId, t2.sTag, t2.sHdTicket, t2.sHdTicketUserEmail, t2.sHdSectionEmail, t2.sSolver, 
	                        t2.liToPersonId, t2.sPortalURL, p.sPerson, 
                            CASE WHEN p.bPersonGuest = 0 THEN p.sPersonEmail ELSE t2.sHdTicketUserEmail END AS sPersonEmail, p.iPersonLocaleId
                        FROM (
	                        SELECT DISTINCT ad.liSlaAlertRuleId, ad.fSummarySendHour, t.iHdTicketId, t.sHdTicketMessageTag AS sTag, t.sHdTicket, t.sHdTicketUserEmail, 
		                        s.sHdSectionEmail, sol.sPerson AS sSolver,
			                {selectTo} AS liToPersonId,
		                        por.WebAppURL + '/Ticket/' + CAST(t.iHdTicketId AS nvarchar(MAX)) AS sPortalURL
                            FROM (
		                        SELECT liSlaAlertRuleId, liHdTicketId, liSectionId, liSlaId, fSummarySendHour
                                FROM dbo.vSlaAlertInactiveSolvers s WITH(READUNCOMMITTED)
	                        ) AS ad 
	                        INNER JOIN dbo.tSlaAlertRule AS ar ON ar.id = ad.liSlaAlertRuleId 
	                        INNER JOIN dbo.tHdTicket AS t ON t.iHdTicketId = ad.liHdTicketId 
	                        INNER JOIN dbo.tHdSection AS s ON s.iHdSectionId = t.liHdTicketHdSectionId
	                        LEFT OUTER JOIN dbo.tPerson AS sol ON sol.iPersonId = t.liHdTicketSolverPersonId
                            {joinTo}
	                        CROSS JOIN (SELECT sPropertyValue AS WebAppURL FROM dbo.tProperty WHERE (sProperty = 'WebAppURL')) AS por
                        ) AS t2 
                        INNER JOIN dbo.tPerson AS p ON p.iPersonId = t2.liToPersonId and p.bPersonGuest=0 and p.bPersonAccountDisabled = 0
                        WHERE (t2.liToPersonId IS NOT NULL)
                    ) alert
                    JOIN tSlaAlertRule AR ON AR.id = iSlaAlertRuleId
                    JOIN tSla SLA ON AR.liSlaId = SLA.iSlaId
                    LEFT JOIN tPerson per WITH(READUNCOMMITTED) ON liToPersonId = iPersonId 
                    WHERE iSlaAlertRuleId=@ruleId AND per.dPersonRemoved IS NULL
						AND EXISTS (SELECT TOP 1 1 FROM tOpeningHoursCache OHC WHERE SLA.liOpeningHoursId = OHC.liOpeningHoursId AND OHC.dTo >= GETUTCDATE() AND OHC.dFrom <= DATEADD(DAY, 1, GETUTCDATE()))", new { ruleId = rule.id }, transaction: scope.Transaction, commandTimeout: ExpiredTicketsCommandTimeout);
            }
        }

        /// <summary>
        /// Inactive-solver-group alert, id-only variant over vSlaAlertInactiveSolverGroups.
        /// </summary>
        public IEnumerable<SlaAlertExpiredTicket> GetExpiredTicketsInactiveSolverGroups(int ruleId)
        {
            Log.Trace("{RuleId}", ruleId);
            using (var scope = dbContext.GetScope())
            {
                return scope.Connection.Query<SlaAlertExpiredTicket>(@"
                    SELECT DISTINCT liHdTicketId as TicketId
                    FROM vSlaAlertInactiveSolverGroups WITH(READUNCOMMITTED)
                    WHERE liSlaAlertRuleId=@ruleId", new { ruleId = ruleId }, transaction: scope.Transaction, commandTimeout: ExpiredTicketsCommandTimeout);
            }
        }
        
        /// <summary>
        /// Last of the inactive-user summaries, reading vSlaAlertInactiveSolverGroups. With the
        /// solver-group target role, a recipient is a member of a solver group for the ticket's
        /// section and requester role whose role equals the ticket's SolverGroupRoleId.
        /// </summary>
        public IEnumerable<SlaAlertInactiveUsersSummary> GetExpiredTicketsInactiveSolverGroupsSummary(tSlaAlertRule rule)
        {
            Log.Trace("{Id}", rule.id);
            using (var scope = dbContext.GetScope())
            {
                var selectTo = GetToRoleSelect(rule);
                var joinTo = GetToRoleJoin(rule);

                // The opening-hours EXISTS only checks that the SLA has some cached interval
                // overlapping the span from now to one day ahead. If tOpeningHoursCache has no
                // rows for the SLA's liOpeningHoursId, the rule returns no rows whatever tickets
                // match.
                return scope.Connection.Query<SlaAlertInactiveUsersSummary>($@"
                    SELECT alert.*
                    FROM (SELECT t2.liSlaAlertRuleId as iSlaAlertRuleId, t2.fSummarySendHour, t2.iHdTicketId, t2.sTag, t2.sHdTicket, t2.sHdTicketUserEmail, t2.sHdSectionEmail, t2.sSolver, 
	                        t2.liToPersonId, t2.sPortalURL, p.sPerson, 
	                        CASE WHEN p.bPersonGuest = 0 THEN p.sPersonEmail ELSE t2.sHdTicketUserEmail END AS sPersonEmail, p.iPersonLocaleId
                        FROM (
                            SELECT DISTINCT ad.liSlaAlertRuleId, ad.fSummarySendHour, t.iHdTicketId, t.sHdTicketMessageTag AS sTag, 
                                t.sHdTicket, t.sHdTicketUserEmail, s.sHdSectionEmail, sol.sPerson AS sSolver, 
			                {selectTo} AS liToPersonId,
                                por.WebAppURL + '/Ticket/' + CAST(t.iHdTicketId AS nvarchar(MAX)) AS sPortalURL
                            FROM (
                                    SELECT liSlaAlertRuleId, liHdTicketId, liSectionId, liSlaId, fSummarySendHour
                                    FROM dbo.vSlaAlertInactiveSolverGroups s WITH(READUNCOMMITTED)
                                ) AS ad 
		                        INNER JOIN dbo.tSlaAlertRule AS ar ON ar.id = ad.liSlaAlertRuleId 
		                        INNER JOIN dbo.tHdTicket AS t ON t.iHdTicketId = ad.liHdTicketId 
		                        INNER JOIN dbo.tHdSection AS s ON s.iHdSectionId = t.liHdTicketHdSectionId 
		                        LEFT OUTER JOIN dbo.tPerson AS sol ON sol.iPersonId = t.liHdTicketSolverPersonId
                                {joinTo}
                                CROSS JOIN (SELECT sPropertyValue AS WebAppURL FROM dbo.tProperty WHERE (sProperty = 'WebAppURL')) AS por
                        ) AS t2 
                        INNER JOIN dbo.tPerson AS p ON p.iPersonId = t2.liToPersonId and p.bPersonGuest=0 and p.bPersonAccountDisabled = 0
                        WHERE t2.liToPersonId IS NOT NULL
                    ) alert
                    JOIN tSlaAlertRule AR ON AR.id = iSlaAlertRuleId
                    JOIN tSla SLA ON AR.liSlaId = SLA.iSlaId
                    LEFT JOIN tPerson per WITH(READUNCOMMITTED) ON liToPersonId = iPersonId 
                    WHERE iSlaAlertRuleId=@ruleId AND per.dPersonRemoved IS NULL
						AND EXISTS (SELECT TOP 1 1 FROM tOpeningHoursCache OHC WHERE SLA.liOpeningHoursId = OHC.liOpeningHoursId AND OHC.dTo >= GETUTCDATE() AND OHC.dFrom <= DATEADD(DAY, 1, GETUTCDATE()))", new { ruleId = rule.id }, transaction: scope.Transaction, commandTimeout: ExpiredTicketsCommandTimeout);
            }
        }
    }
}
