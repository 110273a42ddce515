/*
 * Reads and writes process records (rows of the TicketType table) and their related states,
 * sections, columns and approval data through Dapper. Each method opens its own ConnectionScope
 * and passes the scope's transaction with every statement, so calls made inside one surrounding
 * transaction share it. Creating a process takes three steps: Create returns the new id,
 * CreateDefaultStates copies the shared template states onto that id, and the edit path calls
 * UpdateLocalizedProcessName before Edit. The async query methods classify a process or check
 * approval and rule-chain conditions. DuplicateProcessAsync hands the whole copy to a stored
 * procedure and reads back the new id.
 */
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using System.Data;
using Mimerex.WebApp.Models.Processes;
using Mimerex.WebApp.Repository.SD.Interfaces;
using Mimerex.WebApp.Infrastructure.Data;
using Mimerex.WebApp.Models.Database;
using System.Threading;
using System.Threading.Tasks;
using Mimerex.WebApp.ViewModels.Admin.Process;
using Dapper;

namespace Mimerex.WebApp.Repository.SD
{
    public class ProcessRepository : IProcessRepository
    {
        public async Task<EditProcessModel> GetAsync(int processId, CancellationToken cancellationToken)
        {
            using (var scope = ConnectionScope.Get())
            {
                // The alias maps TicketTypeNodeHealthImpactId onto the model's ObjectHealthImpact
                // property; QueryFirstOrDefaultAsync returns null when no process has this id.
                const string query = @"select id, TicketType, Description, TicketTypeNodeHealthImpactId ObjectHealthImpact from TicketType where id = @processId";
                var process = await scope.Connection.QueryFirstOrDefaultAsync<EditProcessModel>(new CommandDefinition(query, new { processId }, transaction: scope.Transaction, cancellationToken: cancellationToken));
                return process;
            }
        }

        public API.Common.Model.Database.TicketType GetById(int processId)
        {
            using (ScopeInfo scope = ConnectionScope.Get())
            {
                // The extra "TicketType as _TicketType" column fills the _TicketType property,
                // which Create and Edit read as the process name; the result is null for an
                // unknown id.
                return scope.Connection.QueryFirstOrDefault<API.Common.Model.Database.TicketType>(@"select *, TicketType as _TicketType from TicketType where id = @processId", new { processId }, scope.Transaction);
            }
        }

        public Models.Database.TicketType GetBySectionId(int sectionId)
        {
            using (ScopeInfo scope = ConnectionScope.Get())
            {
                // The where clause on S drops every row that has no matching section, so the left
                // join behaves like an inner join and an unknown section id yields null.
                var sql = @"select * from TicketType TT 
                               left join tHdSection S on S.TicketTypeId = TT.id where S.iHdSectionId = @sectionId";
                return scope.Connection.QueryFirstOrDefault<Models.Database.TicketType>(sql, new { sectionId }, scope.Transaction);
            }
        }

        public IEnumerable<int> GetSectionUsage(int processId)
        {
            using (ScopeInfo scope = ConnectionScope.Get())
            {
                // Returns the ids of sections bound to the process, and an empty sequence when
                // none use it. Dapper buffers Query results by default, so the rows are read
                // before the scope is disposed.
                return scope.Connection.Query<int>(@"select iHdSectionId from tHdSection where TicketTypeId = @Id;", new { Id = processId }, scope.Transaction);
            }
        }

        public int Create(Models.Database.TicketType process)
        {
            // BackResolveDeadlineHours is always set to 8 for new processes. The second statement
            // returns the identity generated by this insert, which becomes the method's result.
            const string sql = @"insert into TicketType (TicketType, Description, BackResolveDeadlineHours, TicketTypeNodeHealthImpactId) values(@name, @description, 8, @objectHealthImpact);
                            select scope_identity();";
            using (ScopeInfo scope = ConnectionScope.Get())
            {
                return scope.Connection.QueryFirstOrDefault<int>(sql, new { name = process._TicketType, description = process.Description, objectHealthImpact = process.TicketTypeNodeHealthImpactId }, scope.Transaction);
            }
        }

        public void CreateDefaultStates(int processId)
        {
            // Copies every shared template state (TicketTypeId null, not removed, behavior 1, 2, 3
            // or 11) onto the given process, keeping the order, flags and instructions. No
            // existing rows are checked, so calling it twice for one process inserts each state
            // twice.
            const string sql = @"insert into TicketState (TicketState, Description, SolverInstructions, TicketTypeId, TicketStateBehaviorId, [Order], CloseAfterSolution, SendNotificationForRequester)
select TicketState, Description, SolverInstructions, @processId as TypeId, TicketStateBehaviorId, [Order], CloseAfterSolution, SendNotificationForRequester
from TicketState where TicketTypeId is null and TicketStateBehaviorId in (1, 2, 3, 11) and Removed is null";
            using (ScopeInfo scope = ConnectionScope.Get())
            {
                scope.Connection.Execute(sql, new { processId }, scope.Transaction);
            }
        }

        public void Edit(Models.Database.TicketType process)
        {
            // Overwrites only the name, description and health impact; an id that matches no row
            // changes nothing and raises no error.
            const string sql = @"update TicketType set TicketType = @name, Description = @description, TicketTypeNodeHealthImpactId = @objectHealthImpact where id = @id";
            using (ScopeInfo scope = ConnectionScope.Get())
            {
                scope.Connection.Execute(sql, new { name = process._TicketType, description = process.Description, objectHealthImpact = process.TicketTypeNodeHealthImpactId, id = process.id }, scope.Transaction);
            }
        }

        public void UpdateLocalizedProcessName(int processId, string processName)
        {
            // Flags the localization rows of the process name only while the stored name still
            // differs from processName. The subquery finds nothing once the new name has been
            // saved, so this must run before Edit. If the name is unchanged, no row is flagged.
            const string sql = @"update tLocalization set NeedsUpdate = 1 
where (sTable = 'TicketType' and sAttribute = 'TicketType' and iRecordId = (select top 1 id from TicketType where id = @processId and TicketType != @processName))";
            using (ScopeInfo scope = ConnectionScope.Get())
            {
                scope.Connection.Execute(sql, new { processId, processName }, scope.Transaction);
            }
        }

        public IEnumerable<RelatedTicketRuleColumnViewModel> GetColumnsForRelatedTicketRule(int processId, int templateId, int? ruleId)
        {
            // The result has one row per column that the rule may copy. The first set is the
            // source process's own columns together with the new-ticket-form columns of its
            // sections. The second set is the same pair of sources for the template's section and
            // that section's process. Their INTERSECT keeps only columns present on both sides,
            // matched on id, title and column name. For example, {5, 7} against {7, 9} keeps 7. A
            // fixed list of tHdTicket columns is then always added. ToCopy is 1 when the rule
            // already stores that column; with a null ruleId the join never matches, so every
            // ToCopy is 0.
            const string sql = @"
                SELECT C.ColumnId, C.sTitle AS Title, C.sColumn AS ColumnName, CAST(CASE WHEN RTRC.ColumnId IS NULL THEN 0 ELSE 1 END AS BIT) AS ToCopy 
                FROM
                (
                    (
                        SELECT * FROM
                        (
                            SELECT TTC.ColumnId, C.sTitle, C.sColumn
                            FROM TicketTypeColumn AS TTC
                            JOIN tColumn AS C ON C.iColumnId = TTC.ColumnId 
                            WHERE C.Removed IS NULL AND TTC.TicketTypeId = @processId

                            UNION

                            SELECT NTFC.ColumnId, C.sTitle, C.sColumn
                            FROM NewTicketFormColumn AS NTFC
                            JOIN tColumn AS C ON C.iColumnId = NTFC.ColumnId
                            WHERE C.Removed IS NULL AND NTFC.SectionId IN (SELECT iHdSectionId FROM tHdSection WHERE TicketTypeId = @processId)
                        ) AS P

                        INTERSECT

                        SELECT * FROM
                        (
                            SELECT TTC.ColumnId, C.sTitle, C.sColumn
                            FROM TicketTypeColumn AS TTC
                            JOIN tColumn AS C ON C.iColumnId = TTC.ColumnId 
                            JOIN TicketTemplate AS TT ON TT.id = @templateId
                            JOIN tHdSection AS S ON S.iHdSectionId = TT.HdSectionId
                            WHERE C.Removed IS NULL AND TTC.TicketTypeId = S.TicketTypeId

                            UNION

                            SELECT NTFC.ColumnId, C.sTitle, C.sColumn
                            FROM NewTicketFormColumn AS NTFC
                            JOIN tColumn AS C ON C.iColumnId = NTFC.ColumnId 
                            JOIN TicketTemplate AS TT ON TT.id = @templateId
                            WHERE C.Removed IS NULL AND NTFC.SectionId = TT.HdSectionId
                        ) AS T
                    )

                    UNION

                    SELECT C.iColumnId, C.sTitle, C.sColumn
                    FROM tColumn AS C
                    WHERE C.Removed IS NULL AND C.sTable = 'tHdTicket' and C.sColumn in ('liHdTicketSlaId', 'sHdTicket', 'liHdTicketSolverPersonId', 'SolverGroupRoleId', '@Description', '@Attachments')
                ) AS C
                LEFT JOIN RelatedTicketRuleColumn AS RTRC ON RTRC.ColumnId = C.ColumnId AND RTRC.RelatedTicketRuleId = @ruleId
                ORDER BY C.sTitle";

            using (var scope = ConnectionScope.Get())
            {
                return scope.Connection.Query<RelatedTicketRuleColumnViewModel>(sql, new { processId, ruleId, templateId }, scope.Transaction);
            }
        }

        public IEnumerable<API.Common.Model.Database.TicketState> FindStates(string searchQuery, int processId)
        {
            using (ScopeInfo scope = ConnectionScope.Get())
            {
                // A null searchQuery returns all live states of the process. Otherwise the match
                // is a substring match that ignores case and accents. Every row has the same
                // TicketTypeId, so the result is ordered by [Order].
                return scope.Connection.Query<API.Common.Model.Database.TicketState>(@"
                    select *, TicketState as _TicketState 
                    from TicketState 
                    where TicketTypeId = @processId and Removed is null 
                        and (@searchQuery IS NULL OR TicketState LIKE '%' + @searchQuery + '%' COLLATE Latin1_General_CI_AI)
                    order by TicketTypeId desc, [Order]", new { searchQuery, processId }, scope.Transaction);
            }
        }

        public IEnumerable<API.Common.Model.Database.TicketState> FindExpiredState()
        {
            using (ScopeInfo scope = ConnectionScope.Get())
            {
                // Returns only shared template states (no process) with behavior id 9 that are not
                // removed.
                return scope.Connection.Query<API.Common.Model.Database.TicketState>(@"
                    select *, TicketState as _TicketState 
                    from TicketState 
                    where TicketTypeId is NULL and Removed is null 
                        and TicketStateBehaviorId = @id", new { id = 9 }, scope.Transaction);
            }
        }

        public IEnumerable<API.Common.Model.Database.TicketType> FindProcesses(string searchQuery)
        {
            using (ScopeInfo scope = ConnectionScope.Get())
            {
                // A null searchQuery lists every process, removed or not, ordered by name. A
                // non-null query does a case- and accent-insensitive substring match.
                return scope.Connection.Query<API.Common.Model.Database.TicketType>(@"
                    select *, TicketType as _TicketType from TicketType 
                        where @searchQuery IS NULL OR TicketType LIKE '%' + @searchQuery + '%' COLLATE Latin1_General_CI_AI
                    order by TicketType asc", new { searchQuery}, scope.Transaction);
            }
        }

        public async Task<string> GetProcessTypeAsync(int processId, CancellationToken cancellationToken)
        {
            using (ScopeInfo scope = ConnectionScope.Get())
            {
                // The CASE branches are tested in order, so the first match wins. If any ticket
                // sits in an approval state of this process, the result is
                // 'CustomTicketTypeAprovalActive', even for a process whose behavior is not 1.
                // Otherwise, a behavior other than 1 gives 'SystemTicketType'. Otherwise, the
                // result depends on whether a section uses the process: 'CustomTicketTypeUsed' if
                // one does, 'CustomTicketTypeUnused' if none does. Callers compare against these
                // exact strings.
                string query = @"select case 
                            when exists(
                                select S.TicketState 
                                    from tHdTicket T
                                    join TicketState S
                                        on T.TicketStateId = S.id
                                    where 
                                        TicketTypeId = process.id and IsApprovalState = 1
                                    group by S.TicketState) 
                            then 'CustomTicketTypeAprovalActive'
                            when process.TicketTypeBehaviorId!=1 then 'SystemTicketType'
                            when exists(
                                select * from tHdSection where TicketTypeId=process.id)
                            then 'CustomTicketTypeUsed'
                            else 'CustomTicketTypeUnused'
                            end
                            from TicketType process where process.id=@processId";
                // The result is null when no process has this id, because the select then returns
                // no row.
                string result = await scope.Connection.QueryFirstOrDefaultAsync<string>(new CommandDefinition(query, new { processId }, transaction: scope.Transaction, cancellationToken: cancellationToken));
                return result;
            }
        }

        public async Task<bool> HasTicketsInApprovalStateAsync(int stateId)
        {
            // The result is true only if the state is flagged IsApprovalState and at least one
            // ticket is in it. Tickets in a non-approval state give false. The outer select always
            // returns exactly one row, which makes QuerySingleAsync valid here.
            const string sql = @"select case when exists (
                            select * 
                                from tHdTicket T
                                join TicketState S 
                                    on T.TicketStateId = S.id
                                where 
                                    S.id = @stateId 
                                    and S.IsApprovalState = 1)
                            then 1 else 0 end";
            using (var scope = ConnectionScope.Get())
            {
                return await scope.Connection.QuerySingleAsync<bool>(sql, new { stateId }, scope.Transaction);
            }
        }

        public async Task<bool> HasOngoingApprovalAsync(int stateId)
        {
            // The result is true when a ticket in the given approval state has an approval with at
            // least one item whose result id is 1. The filters on S.id and TAI keep only rows
            // where every joined table matched.
            const string sql = @"select case when exists(
                            select *
                                from tHdTicket T
                                join TicketState S
                                    on T.TicketStateId = S.id
                                join tHdTicketApproval TA
                                    on T.iHdTicketId = TA.liHdTicketApprovalHdTicketId
                                right join tHdTicketApprovalItem TAI
                                    on TA.iHdTicketApprovalId = liHdTicketApprovalItemHdTicketApprovalId
                                where
                                    S.id = @stateId
                                    and S.IsApprovalState = 1
                                    and TAI.liHdTicketApprovalItemHdTicketApprovalItemResultId = 1)
                            then 1 else 0 end";
            using (var scope = ConnectionScope.Get())
            {
                return await scope.Connection.QuerySingleAsync<bool>(sql, new { stateId }, scope.Transaction);
            }
        }

        public async Task<Models.Database.TicketType> GetByTemplateIdAsync(int templateId)
        {
            using (ScopeInfo scope = ConnectionScope.Get())
            {
                // Goes from the template to its section and then to the section's process. A
                // removed template, or one whose section or process is missing, returns null. This
                // method takes no cancellation token.
                Models.Database.TicketType process = await scope.Connection.QueryFirstOrDefaultAsync<Models.Database.TicketType>(
                    @"SELECT t.*
                  FROM TicketTemplate tt
                  JOIN tHdSection s ON s.iHdSectionId = tt.HdSectionId
                  JOIN TicketType t ON t.id = s.TicketTypeId
                  WHERE tt.id = @templateId AND tt.RemovedDate IS NULL",
                    new { templateId },
                    scope.Transaction);

                return process;
            }
        }

        public async Task<bool> HasAutoCreationRuleChainRiskAsync(int sourceProcessId, int targetProcessId)
        {
            using (var scope = ConnectionScope.Get())
            {
                // The result is true in either of two cases. In the first, another process's
                // behavior-1 state already has a rule, with a live template, that creates tickets
                // in the source process. In the second, the target process's own behavior-1 states
                // already have such rules. For example, if process A's behavior-1 state creates
                // tickets in B, then a new rule from B to C reports a risk. The same holds if C's
                // behavior-1 state already creates tickets elsewhere. Removed states and removed
                // templates are ignored.
                const string query = @"SELECT CASE WHEN EXISTS (
                -- One level up: another process's New state already creates tickets in the source process
                SELECT 1
                FROM TicketState ts
                    JOIN RelatedTicketRule rtr ON rtr.TicketStateId = ts.id
                    JOIN TicketTemplate tt ON tt.id = rtr.TicketTemplateId AND tt.RemovedDate IS NULL
                    JOIN tHdSection s ON s.iHdSectionId = tt.HdSectionId
                WHERE s.TicketTypeId = @sourceProcessId
                    AND ts.TicketTypeId <> @sourceProcessId
                    AND ts.TicketStateBehaviorId = 1
                    AND ts.Removed IS NULL
            ) OR EXISTS (
                -- One level down: target process's New state already has auto-creation rules
                SELECT 1
                FROM TicketState ts
                    JOIN RelatedTicketRule rtr ON rtr.TicketStateId = ts.id
                    JOIN TicketTemplate tt ON tt.id = rtr.TicketTemplateId AND tt.RemovedDate IS NULL
                WHERE ts.TicketTypeId = @targetProcessId
                    AND ts.TicketStateBehaviorId = 1
                    AND ts.Removed IS NULL
            ) THEN CAST(1 AS BIT) ELSE CAST(0 AS BIT) END";

                return await scope.Connection.QueryFirstOrDefaultAsync<bool>(query,
                    new { sourceProcessId, targetProcessId }, scope.Transaction);
            }
        }

        public async Task<int> DuplicateProcessAsync(EditProcessModel process, CancellationToken cancellationToken)
        {
            using (var scope = ConnectionScope.Get())
            {
                // process.TicketType supplies the new name, while DuplicateFromProcessId names the
                // process being copied.
                var parameters = new DynamicParameters();
                parameters.Add("processId", process.DuplicateFromProcessId);
                parameters.Add("processName", process.TicketType);
                parameters.Add("processDescription", process.Description);
                parameters.Add("objectHealthImpact", process.ObjectHealthImpact);
                // An output parameter through which the stored procedure returns the id of the
                // copy.
                parameters.Add("newProcessId", dbType: DbType.Int32, direction: ParameterDirection.Output);

                await scope.Connection.ExecuteAsync(new CommandDefinition("spDuplicateProcess", parameters, transaction: scope.Transaction, cancellationToken: cancellationToken, commandType: CommandType.StoredProcedure));

                // The output value is readable only after ExecuteAsync has finished, so this read
                // must follow the call.
                return parameters.Get<int>("newProcessId");
            }
        }
    }
}
