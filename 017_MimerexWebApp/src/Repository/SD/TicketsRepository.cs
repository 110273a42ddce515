/*
 * Builds the ticket dashboard and a requester's ticket tiles from raw SQL on a ConnectionScope's
 * connection. GetDashboardData sorts each open ticket of a solver or manager into a category by
 * its next deadline and its inactivity alerts. The solver flag changes both the access subquery
 * and an extra filter. SuggestRequestersTicketsAsync picks one of three queries, all sharing one
 * column list and one join block, and splits each row into a tile, its properties and its icon.
 */
using Mimerex.Global;
using Mimerex.WebApp.Infrastructure.Data;
using Mimerex.WebApp.Models;
using Mimerex.WebApp.Models.Tickets;
using Dapper;
using System.Collections.Generic;
using System.Data;
using System.Threading;
using System.Threading.Tasks;

namespace Mimerex.WebApp.Repository.SD
{
    public class TicketsRepository : Interfaces.ITicketsRepository
    {
        /// <summary>
        /// With solver true, returns unresolved, unremoved tickets assigned to personId, plus
        /// unassigned ones whose requester's role makes personId an operator of the ticket's
        /// section. With solver false, returns every such ticket whose requester's role makes
        /// personId a manager of its section, whoever solves it.
        /// </summary>
        public IEnumerable<TicketDashboard> GetDashboardData(int personId, bool solver)
        {
            using (ScopeInfo scope = ConnectionScope.Get())
            {
                // Read uncommitted lets the query read rows that other transactions have locked,
                // and it may then see uncommitted data. The transaction is started on the scope,
                // so the query below runs inside it.
                scope.BeginTransaction(IsolationLevel.ReadUncommitted);

                // Category is tested in order. A Deadline before now is DeadlineExceeded, and one
                // before the next UTC midnight is DeadlineToday. Otherwise an inactivity alert
                // gives Inactive, else Ok. @utcTomorrow rounds the float day value up, so 10:30
                // becomes the next midnight; at exactly midnight it equals now. A null Deadline
                // fails both comparisons and falls through to the inactivity test.
                string sqlExpression = $@"
DECLARE @utcNow DATETIME = GETUTCDATE();
DECLARE @utcTomorrow DATETIME = CONVERT(DATETIME, CEILING(CONVERT(FLOAT, @utcNow)));

SELECT
	*,
	[Category] = CASE WHEN Deadline < @utcNow THEN '{TicketDashboard.TicketDashboardTicketCategory.DeadlineExceeded}' ELSE 
		CASE WHEN Deadline < @utcTomorrow THEN '{TicketDashboard.TicketDashboardTicketCategory.DeadlineToday}' ELSE
		CASE WHEN Inactivity=1 THEN '{TicketDashboard.TicketDashboardTicketCategory.Inactive}' ELSE
		'{TicketDashboard.TicketDashboardTicketCategory.Ok}'
		END END END
FROM (
SELECT
	[RequestId] = T.iHdTicketId,
	[SLA] = tSla.sSla,
	[Service] = tHdSection.sHdSection,	
	[Deadline] = CASE 
		WHEN vHdTicket.IsNextActionInternalTarget = 0 AND vHdTicket.IsNextActionCurrentTask = 0 AND vHdTicket.NextActionDeadline IS NULL THEN NULL
        WHEN vHdTicket.IsNextActionInternalTarget = 1 THEN T.InternalTargetDeadline
        WHEN vHdTicket.IsNextActionCurrentTask = 1 THEN ttask.DueDate ELSE CASE 
			WHEN vHdTicket.IsSlaPaused = 1 THEN NULL 
			WHEN vHdTicket.SlaPause = 1 AND (tSla.nSlaReactionHours IS NULL OR T.FirstReactionActId IS NOT NULL) THEN T.ShiftedDeadline
			WHEN vHdTicket.SlaPause = 1 AND (tSla.nSlaReactionHours IS NOT NULL OR T.FirstReactionActId IS NULL) THEN T.ShiftedFirstReactionDeadline
			ELSE T.NextActionDeadline END 
		END,
    [Inactivity] = CASE WHEN EXISTS(SELECT 1 FROM TicketAlert WHERE TicketId = T.iHdTicketId AND TicketAlertTypeId = 0) THEN 1 ELSE 0 END
FROM tHdTicket T
INNER JOIN vHdTicket ON vHdTicket.liHdTicketId=T.iHdTicketId
INNER JOIN tSla ON tSla.iSlaId=T.liHdTicketSlaId
INNER JOIN tHdSection ON tHdSection.iHdSectionId=T.liHdTicketHdSectionId
{(solver ? @"
LEFT JOIN (
	SELECT DISTINCT iHdTicketId
	FROM tHdTicket
	INNER JOIN tRolePerson ON tRolePerson.liRolePersonPersonId = tHdTicket.liHdTicketUserPersonId
	INNER JOIN HdSectionOperator ON HdSectionOperator.HdSectionId=tHdTicket.liHdTicketHdSectionId AND HdSectionOperator.RequesterRoleId=tRolePerson.liRolePersonRoleId
	WHERE HdSectionOperator.PersonId=@personId
) OPERATOR ON OPERATOR.iHdTicketId = T.iHdTicketId" : @"
INNER JOIN (
	SELECT DISTINCT iHdTicketId
	FROM tHdTicket
	INNER JOIN tRolePerson ON tRolePerson.liRolePersonPersonId = tHdTicket.liHdTicketUserPersonId
	INNER JOIN HdSectionManager ON HdSectionManager.HdSectionId=tHdTicket.liHdTicketHdSectionId AND HdSectionManager.RequesterRoleId=tRolePerson.liRolePersonRoleId
	WHERE HdSectionManager.PersonId=@personId
) MANAGER ON MANAGER.iHdTicketId = T.iHdTicketId")}
LEFT JOIN TicketTask ttask ON ttask.TicketId = T.iHdTicketId AND ttask.IsCurrent = 1
WHERE T.dHdTicketRemoved IS NULL AND T.dHdTicketResolved IS NULL
   {(solver ? " AND (T.liHdTicketSolverPersonId=@personId OR (T.liHdTicketSolverPersonId IS NULL AND OPERATOR.iHdTicketId IS NOT NULL))" : "")}
) AS X";

                // Deadline is null when the ticket has no internal target, current task or
                // next-action deadline. It is the internal target deadline or the current task's
                // due date when that is the next action. Otherwise it is null while the SLA is
                // paused, a shifted deadline when SlaPause is set, or else NextActionDeadline.
                return scope.Connection.Query<TicketDashboard>(sqlExpression, new { personId }, transaction: scope.Transaction);
            }
        }

        /// <summary>
        /// Returns at most top tiles for personId. mainPage takes precedence over ticketIds, and
        /// ticketIds over query, so later arguments are ignored when an earlier mode applies.
        /// </summary>
        public async Task<IEnumerable<BaseTileModel>> SuggestRequestersTicketsAsync(
            string query,
            IEnumerable<int> ticketIds,
            int personId,
            int localeId,
            int top,
            bool mainPage,
            CancellationToken cancellationToken = default)
        {
            using ScopeInfo scope = ConnectionScope.Get();

            // Column order matters here. The split points SectionName and ImgId cut this list into
            // tile, property and icon parts, so moving a column changes which object receives it.
            string fieldsSql = @"
                t.iHdTicketId AS Id,
                t.sHdTicket AS Name,
                CASE WHEN t.dHdTicketResolved IS NULL THEN 0 ELSE 1 END AS Resolved,
                t.liHdTicketUserPersonId AS TicketUserId,
                t.dHdTicket,
                SL.HdSection AS SectionName,
                p.sPerson AS Solver,
                pR.sPerson AS Requester,
                t.sHdTicketMessageTag AS RequestTag,
                pR.PersonPortraitHash AS RequesterPortraitHash,
                tsl.TicketState AS State,
                acc.sAccount AS SolverAccount,
                sec.LibraryIconId AS ImgId,
                sec.TileColor AS BackgroundColor,
                sec.TileType";

            // The state joins are inner joins, so a ticket whose state has no name for localeId is
            // dropped. A missing solver, requester, account or section only nulls its own columns.
            string fromSql = @"
                INNER JOIN dbo.TicketState ts ON ts.id = t.TicketStateId
                INNER JOIN dbo.TicketStateLoc tsl ON tsl.TicketStateId = ts.id AND tsl.LocaleId = @localeId
                LEFT JOIN dbo.tPerson p ON p.iPersonId = t.liHdTicketSolverPersonId
                LEFT JOIN dbo.tPerson pR ON pR.iPersonId = t.liHdTicketUserPersonId
                LEFT JOIN dbo.tAccount acc ON acc.iAccountId = p.liAccountId
                LEFT JOIN dbo.HdSectionLoc SL ON SL.HdSectionId = t.liHdTicketHdSectionId AND SL.LocaleId = @localeId
                LEFT JOIN dbo.tHdSection sec ON sec.iHdSectionId = t.liHdTicketHdSectionId";

            string sqlExpression;
            // Selects tickets the person takes part in or requested; UNION lists a ticket once
            // when both apply. Open tickets sort before resolved ones, newest first within each
            // group.
            if (mainPage)
            {
                sqlExpression = $@"
                    ;WITH PersonTickets AS (
                        SELECT t.iHdTicketId
                        FROM dbo.TicketRequestParticipant TRP
                        INNER JOIN dbo.tHdTicket t ON t.iHdTicketId = TRP.TicketId
                        WHERE TRP.PersonId = @person AND t.dHdTicketRemoved IS NULL

                        UNION

                        SELECT t.iHdTicketId
                        FROM dbo.tHdTicket t
                        WHERE t.liHdTicketUserPersonId = @person AND t.dHdTicketRemoved IS NULL
                    )
                    SELECT TOP (@top) {fieldsSql}
                    FROM PersonTickets mt
                    INNER JOIN dbo.tHdTicket t ON t.iHdTicketId = mt.iHdTicketId
                    {fromSql}
                    ORDER BY Resolved, t.dHdTicket DESC";
            }
            else if (ticketIds != null)
            {
                // Selects only the listed ids that are not removed, newest first. An empty list
                // matches nothing.
                sqlExpression = $@"
                    SELECT TOP (@top) {fieldsSql}
                    FROM dbo.tHdTicket t
                    {fromSql}
                    WHERE t.iHdTicketId IN @ticketIds AND t.dHdTicketRemoved IS NULL
                    ORDER BY t.dHdTicket DESC";
            }
            else
            {
                // The same filter is added to both halves of the union, so a ticket qualifies only
                // when its FullTextSearch matches.
                string likeSql = StringLib.LikeFilterWoDiacritics("t.FullTextSearch", query);
                sqlExpression = $@"
                    ;WITH MatchingTickets AS (
                        SELECT t.iHdTicketId
                        FROM dbo.TicketRequestParticipant TRP
                        INNER JOIN dbo.tHdTicket t ON t.iHdTicketId = TRP.TicketId
                        WHERE TRP.PersonId = @person
                          AND t.dHdTicketRemoved IS NULL
                          {likeSql}

                        UNION

                        SELECT t.iHdTicketId
                        FROM dbo.tHdTicket t
                        WHERE t.liHdTicketUserPersonId = @person
                          AND t.dHdTicketRemoved IS NULL
                          {likeSql}
                    )
                    SELECT TOP (@top) {fieldsSql}
                    FROM MatchingTickets mt
                    INNER JOIN dbo.tHdTicket t ON t.iHdTicketId = mt.iHdTicketId
                    {fromSql}
                    ORDER BY t.dHdTicket DESC";
            }

            // With splitOn "SectionName,ImgId", columns before SectionName fill TicketsTileModel,
            // columns up to ImgId fill the properties, and the rest fill TileIconModel. Buffered
            // reads every row before the scope is disposed.
            var tickets = await scope.Connection.QueryAsync<TicketsTileModel, TicketsTilePropertyValuesModel, TileIconModel, TicketsTileModel>(
                new(
                    sqlExpression,
                    new
                    {
                        person = personId,
                        localeId,
                        top,
                        ticketIds = ticketIds,
                        query = $"%{query}%",
                    },
                    transaction: scope.Transaction,
                    flags: CommandFlags.Buffered | CommandFlags.Pipelined,
                    cancellationToken: cancellationToken),
                (Tile, Props, Icon) =>
                {
                    // Attaches the icon and property parts to the tile, so the caller gets one
                    // object per row.
                    Tile.Icon = Icon;
                    Tile.TicketProperties = Props;
                    return Tile;
                },
                "SectionName,ImgId");

            return tickets;
        }
    }
}
