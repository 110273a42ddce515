/*
 * Reads service-desk ticket data from the database through Dapper. Each method opens its own
 * ConnectionScope and runs a stored procedure, a fixed SQL string or a SQL string assembled at
 * runtime on the scope's connection. Each passes the scope's transaction, then returns the mapped
 * rows or a scalar. The methods share no state. GetSuggestionsAsync is the one that assembles its
 * SQL text from condition lists, using GetSearchCondition to choose full-text or LIKE matching.
 */
using Mimerex.WebApp.Infrastructure.Data;
using Mimerex.WebApp.Models;
using Mimerex.WebApp.Repository.SD.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;
using Dapper;
using Mimerex.WebApp.Models.Database;
using Mimerex.WebApp.Models.SD.Ticket;
using System.Threading;
using System.Threading.Tasks;
using System.Data;
using Mimerex.WebApp.Models.SD.Ticket.Detail;
using Mimerex.API.Utils;
using Mimerex.WebApp.Repository;
using Mimerex.WebApp.Models.Detail;

namespace Mimerex.WebApp.Repository.SD
{
    /// <summary>
    /// Has no fields; each method gets a scope from ConnectionScope.Get and passes
    /// scope.Transaction into its query, so reads run inside whatever transaction that scope holds.
    /// </summary>
    public class TicketRepository : ITicketRepository
    {
        /// <summary>
        /// Runs spRequestCommunication and returns untyped Dapper rows, since no result type is
        /// given. The positional names map p0 to the ticket id, p1 to includeRemoved, p3 to actId
        /// and p4 to tabMode. The person supplies both the personId and the locale, and paging and
        /// search inputs go straight to the procedure. The 60-second timeout replaces the default
        /// command timeout for this call only.
        /// </summary>
        public async Task<IEnumerable<object>> GetLogAsync(int id, int? actId, bool includeRemoved, 
            int start, DetailTabMode tabMode, tPerson person, string ftsConditions = null, string query = null, int? top = null, 
            bool includeTotal = false, CancellationToken cancellationToken = default)
        {
            using (var scope = ConnectionScope.Get()) 
            {
                // Dapper buffers results by default with CommandDefinition, so the rows are fully
                // read before the scope is disposed at the end of the using block.
                var result = await scope.Connection.QueryAsync(new CommandDefinition(
                    commandText: "spRequestCommunication",
                    parameters: new 
                    {
                        p0 = id,
                        p1 = includeRemoved,
                        personId = person.iPersonId,
                        start,
                        p3 = actId,
                        p4 = tabMode,
                        localeId = person.LocaleId(),
                        ftsConditions,
                        ftsQuery = query,
                        top,
                        includeTotal
                    },
                    transaction: scope.Transaction,
                    commandTimeout: 60,
                    commandType: CommandType.StoredProcedure,
                    cancellationToken: cancellationToken
                ));
                return result;
            }
        }

        /// <summary>
        /// QueryFirstOrDefaultAsync yields null when the procedure returns no row, which matches
        /// the nullable return type.
        /// </summary>
        public async Task<TicketUnreadInfo?> GetLastUnreadActPositionAsync(int ticketId, int personId, DetailTabMode tabMode, int localeId, CancellationToken cancellationToken) 
        {
            using (var scope = ConnectionScope.Get())
            {
                var result = await scope.Connection.QueryFirstOrDefaultAsync<TicketUnreadInfo>(new CommandDefinition(
                    commandText: "spGetUnreadActPosition",
                    parameters: new { ticketId, personId, tabMode, localeId },
                    transaction: scope.Transaction,
                    commandType: CommandType.StoredProcedure,
                    cancellationToken: cancellationToken
                ));
                return result;
            }
        }

        public async Task<IEnumerable<TicketSolverHistoryModel>> GetSolverHistoryAsync(int ticketId, CancellationToken cancellationToken)
        {
            // The solver column's id is looked up by name in tColumn, so only TicketChange rows
            // that record changes to tHdTicket's solver column are returned. TOP 1 keeps the
            // subquery scalar, and with no ORDER BY the history rows come back in server order.
            const string sql = @"select ValueNewInt NewSolverId, ValueOldInt OldSolverId, ChangeDate  from TicketChange where TicketId = @ticketId and ColumnId = (select top 1 iColumnId from tColumn where sColumn = 'liHdTicketSolverPersonId' and sTable='tHdTicket')";
            using (var scope = ConnectionScope.Get())
            {
                var result = await scope.Connection.QueryAsync<TicketSolverHistoryModel>(new CommandDefinition(
                    commandText: sql,
                    parameters: new { ticketId },
                    transaction: scope.Transaction,
                    cancellationToken: cancellationToken
                ));
                return result;
            }
        }

        /// <summary>
        /// Synchronous count of tickets bound to one SLA. COUNT over the filtered column counts
        /// every matching row because the filter makes it non-null; an unused SLA gives 0.
        /// </summary>
        public int GetCountWithSla(int slaId)
        {
            const string sql =
@"
            select count(liHdTicketSlaId) from tHdTicket where liHdTicketSlaId = @slaId";

            using (var scope = ConnectionScope.Get())
            {
                return scope.Connection.QueryFirstOrDefault<int>(sql, new { slaId }, scope.Transaction);
            }
        }

        /// <summary>
        /// Synchronous count of tickets in one section, computed the same way; a section with no
        /// tickets yields 0.
        /// </summary>
        public int GetCountInSection(int sectionId)
        {
            const string sql =
@"
            select count(liHdTicketHdSectionId) from tHdTicket where liHdTicketHdSectionId = @sectionId";

            using (var scope = ConnectionScope.Get())
            {
                return scope.Connection.QueryFirstOrDefault<int>(sql, new { sectionId }, scope.Transaction);
            }
        }

        /// <summary>
        /// Counts tickets whose section belongs to the given process: the join keeps only sections
        /// whose TicketTypeId equals processId. For example, two sections of process 3 holding 4
        /// and 1 tickets give 5.
        /// </summary>
        public int GetCountWithProcess(int processId)
        {
            const string sql =
@"
            select count(t.liHdTicketHdSectionId) 
            from tHdTicket t
            join tHdSection s on s.iHdSectionId = t.liHdTicketHdSectionId and s.TicketTypeId = @processId";

            using (var scope = ConnectionScope.Get())
            {
                return scope.Connection.QueryFirstOrDefault<int>(sql, new { processId }, scope.Transaction);
            }
        }
        /// <summary>
        /// Calls Internal.spTicketInfo localized for the person and returns the first row, or null
        /// when there is none.
        /// </summary>
        public async Task<TicketDetailsModel> GetDetailsAsync(int id, tPerson person, CancellationToken cancellationToken)
        {
            using (var scope = ConnectionScope.Get()) 
            {
                return await scope.Connection.QueryFirstOrDefaultAsync<TicketDetailsModel>(new CommandDefinition(
                    commandText: "Internal.spTicketInfo",
                    parameters: new { id, localeId = person.LocaleId(), personId = person.iPersonId },
                    transaction: scope.Transaction,
                    commandType: CommandType.StoredProcedure,
                    cancellationToken: cancellationToken
                ));
            }
        }


        /// <summary>
        /// Follows TicketRelation rows from the parent (BeginHdTicketId) to each child
        /// (EndHdTicketId), skipping relations whose Removed column is set. The left joins keep
        /// children that lack a solver, a solver group or a localized section name, and leave those
        /// columns null.
        /// </summary>
        public async Task<IEnumerable<ChildTicketModel>> GetChildTicketsAsync(int parentTicketId, int localeId, CancellationToken cancellationToken)
        {
            const string sql = @"
select 
    T.iHdTicketId TicketId,
    T.sHdTicket TicketName,
    T.dHdTicketResolved ResolvedDate,
    T.liHdTicketSolverPersonId SolverId, 
    T.SolverGroupRoleId SolverGroupId, 
    T.dHdTicketDeadline DueDate,
    SL.HdSection SectionName,
    S.LibraryIconId SectionIconId,
    S.TileColor TileColor,
    S.TileType TileType,
    P.sPerson SolverName,
    P.PersonPortraitHash SolverPortraitHash,
    R.sRole SolverGroupName
from TicketRelation TR
join tHdTicket T on TR.EndHdTicketId =  T.iHdTicketId
join tHdSection S on T.liHdTicketHdSectionId = S.iHdSectionId
left join HdSectionLoc SL on T.liHdTicketHdSectionId = SL.HdSectionId and SL.LocaleId = @localeId
left join tPerson P on T.liHdTicketSolverPersonId = P.iPersonId
left join tRole R on T.SolverGroupRoleId = R.iRoleId
where TR.Removed is null and TR.BeginHdTicketId = @parentTicketId and TR.TicketRelationTypeId = @ticketRelationTypeId";

            // The using declaration disposes the scope at method exit, which comes after the
            // awaited query finishes.
            using var scope = ConnectionScope.Get();

            var result = await scope.Connection.QueryAsync<ChildTicketModel>(new CommandDefinition(
                commandText: sql,
                parameters: new { parentTicketId, localeId, ticketRelationTypeId = 2 }, //2 - child
                transaction: scope.Transaction,
                cancellationToken: cancellationToken
            ));
            return result;
        }

        /// <summary>
        /// Counts the items across all of the ticket's approvals whose dHdTicketApprovalItem is
        /// still null; a ticket without approvals gives 0.
        /// </summary>
        public async Task<int> GetApprovalsCountAsync(int ticketId, CancellationToken cancellationToken)
        {
            const string sql = @"
            select COUNT(*) from tHdTicketApprovalItem AI
            JOIN tHdTicketApproval TA ON AI.liHdTicketApprovalItemHdTicketApprovalId = TA.iHdTicketApprovalId
            WHERE TA.liHdTicketApprovalHdTicketId = @ticketId and AI.dHdTicketApprovalItem IS NULL";

            using var scope = ConnectionScope.Get();
            var result = await scope.Connection.QueryFirstOrDefaultAsync<int>(new CommandDefinition(
                commandText: sql,
                parameters: new { ticketId },
                transaction: scope.Transaction,
                cancellationToken: cancellationToken
            ));
            return result;
        }

        /// <summary>
        /// Looks a ticket up by its message tag and returns null when none matches. If several
        /// tickets share a tag, the server decides which one comes first.
        /// </summary>
        public async Task<tHdTicket?> GetByTagAsync(string tag, CancellationToken cancellationToken) 
        {
            const string sql = "SELECT * FROM tHdTicket WHERE sHdTicketMessageTag = @tag";

            using var scope = ConnectionScope.Get();
            var result = await scope.Connection.QueryFirstOrDefaultAsync<tHdTicket>(new CommandDefinition(
                commandText: sql,
                parameters: new { tag },
                transaction: scope.Transaction,
                cancellationToken: cancellationToken
            ));

            return result;
        }

        public async Task<IEnumerable<object>> GetSuggestionsAsync(string? searchText, IEnumerable<int>? similarTicketIds, 
            int personId, int localeId, bool ftsEnabled, string? whereCondition, string? orderBy, int? limit, CancellationToken cancellationToken)
        {
            var searchConditions = new List<string>();
            if (!string.IsNullOrEmpty(searchText))
                searchConditions.Add(GetSearchCondition(searchText, ftsEnabled));
            // The ids are ints, so they are written directly into the IN list; an empty sequence
            // adds no condition.
            if (similarTicketIds != null && similarTicketIds.Any())
                searchConditions.Add($"HDT.iHdTicketId IN ({string.Join(", ", similarTicketIds)})");

            // Removed tickets are filtered out in every case, whatever other conditions are
            // supplied.
            var whereConditions = new List<string>()
            {
                "HDT.dHdTicketRemoved IS NULL"
            };
            // The search conditions are joined with OR, so a text match or a listed id is enough.
            // The surrounding parentheses stop the OR from mixing with the ANDs that join the
            // outer conditions.
            if (searchConditions.Count > 0)
                whereConditions.Add("(" + string.Join(" OR ", searchConditions) + ")");
            // A caller's condition is wrapped in parentheses so that its own OR or AND operators
            // stay grouped when it is ANDed with the rest.
            if (!string.IsNullOrEmpty(whereCondition))
                whereConditions.Add($"({whereCondition})");

            // With no order given, the highest ticket ids come first.
            orderBy ??= "HDT.iHdTicketId DESC";

            // A raw interpolated string: only the WHERE and ORDER BY parts are filled in here,
            // while @personId, @localeId, @count and @searchText stay SQL parameters.
            var sql = $"""
                DECLARE @t TABLE (
                    id INT PRIMARY KEY,
                    OnlyRequester INT,
                    Operator INT
                )
                INSERT INTO @t (id, OnlyRequester, Operator)
                    SELECT liHdTicketId, OnlyRequester, Operator FROM vHdTicketPersonRead WHERE liPersonId = @personId

                SELECT TOP(@count)
                    HDT.iHdTicketId AS TicketId,
                    HDT.sHdTicket AS TicketName,
                    PR.sPerson AS TicketRequester,
                    PR.PersonPortraitHash as TicketRequesterPortraitHash,
                    PS.sPerson AS TicketSolver,
                    S.LocalizedSection AS TicketSection,
                    CASE WHEN HDT.ApprovalId IS NOT NULL THEN 1 ELSE 0 END AS TicketApproving,
                    CASE WHEN S.sHdSectionHdTicketCustomWorkflowUrl IS NOT NULL THEN 1 ELSE 0 END AS TicketCustomWorkflow,
                    HDT.liHdTicketUserPersonId TicketUserId, 
                    TS.LocalizedState TicketState,
                    S.TileType TileType,
                    S.LibraryIconId ImgId,
                    S.TileColor BackgroundColor,
                    ASo.sAccount SolverAccount, 
                    sHdTicketUserCompany RequesterAccount, 
                    HDT.sHdTicketMessageTag AS RequestTag,
                    r.OnlyRequester AS OnlyRequester,
                    r.Operator AS Operator
                FROM tHdTicket HDT
                inner join @t r on r.id = HDT.iHdTicketId
                    left join vHdSectionLoc S on HDT.liHdTicketHdSectionId = S.iHdSectionId and S.iHdSectionLocaleId  = @localeId 
                left join tPerson PR on HDT.liHdTicketUserPersonId = PR.iPersonId
                left join tPerson PS on HDT.liHdTicketSolverPersonId = PS.iPersonId
                left join tAccount ASo on PS.liAccountId = ASo.iAccountId
                left join vTicketStateLoc TS on HDT.TicketStateId = TS.id and TS.TicketStateLocaleId = @localeId
                WHERE {string.Join(" AND ", whereConditions)}
                ORDER BY {orderBy}
            """;

            using var scope = ConnectionScope.Get();

            var result = await scope.Connection.QueryAsync(new CommandDefinition(
                commandText: sql,
                parameters: new { personId, localeId, searchText, count = limit ?? 50 },
                transaction: scope.Transaction,
                cancellationToken: cancellationToken
            ));
            return result;
        }

        private static string GetSearchCondition(string expression, bool ftsEnabled)
        {
            if (ftsEnabled)
            {
                var columnNames = new string[] { "HDT.FullTextSearch" };
                string fts = SqlHelpers.FTSBuildCondition(expression, columnNames, null);
                return fts;
            }
            else
                return $"(" +
                $"HDT.FullTextSearch LIKE '%' + @searchText + '%' collate Latin1_General_CI_AI)";
        }

        /// <summary>
        /// Returns the full tHdTicket row for the id, or null when no ticket has that id.
        /// </summary>
        public async Task<tHdTicket?> GetByIdAsync(int id, CancellationToken cancellationToken)
        {
            const string sql = @"SELECT * FROM tHdTicket WHERE iHdTicketId = @id";

            using (var scope = ConnectionScope.Get())
            {
                return await scope.Connection.QueryFirstOrDefaultAsync<tHdTicket>(new CommandDefinition(
                    commandText: sql,
                    parameters: new { id },
                    transaction: scope.Transaction,
                    cancellationToken: cancellationToken));
            }
        }
    }
}
