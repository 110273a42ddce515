/*
 * Stores and queries processes, which are rows of the TicketType table, along with their states,
 * section usage, related-ticket rule columns and approval or chaining checks. Every method opens a
 * ConnectionScope and hands scope.Transaction to Dapper, so several calls can share one
 * transaction. Create returns the new identity value, and CreateDefaultStates takes that id to
 * give the process copies of the shared states. UpdateLocalizedProcessName compares against the
 * stored name, so it only has an effect while the old name is still in the table.
 */
using Dapper;
using Mimerex.API.Common.Model.Database;
using Mimerex.WebApp.Infrastructure.Data;
using Mimerex.WebApp.Models.Database;
using Mimerex.WebApp.Models.Processes;
using Mimerex.WebApp.ViewModels.Admin.Process;

namespace Mimerex.WebApp.Repository.SD.Implementation
{
    public class ProcessRepository : IProcessRepository
    {
        /// <summary>
        /// The TicketTypeNodeHealthImpactId column is aliased to ObjectHealthImpact so Dapper can
        /// map it by name onto the view model. An unknown id yields null.
        /// </summary>
        public EditProcessModel Get(int processId)
        {
            var sql = "select id, TicketType, Description, TicketTypeNodeHealthImpactId ObjectHealthImpact from TicketType where id = @processId";
            using (var scope = ConnectionScope.Get())
            {
                return scope.Connection.QueryFirstOrDefault<EditProcessModel>(sql, new { processId }, scope.Transaction);
            }
        }

        /// <summary>
        /// The extra _TicketType alias copies the TicketType column under a name the model can
        /// hold, because a C# class cannot have a member named after itself. Returns null when no
        /// row matches.
        /// </summary>
        public Mimerex.API.Common.Model.Database.TicketType GetById(int processId)
        {
            using (var scope = ConnectionScope.Get())
            {
                return scope.Connection.QueryFirstOrDefault<Mimerex.API.Common.Model.Database.TicketType>(
                    "select *, TicketType as _TicketType from TicketType where id = @processId", 
                    new { processId }, 
                    scope.Transaction);
            }
        }

        public Mimerex.WebApp.Models.Database.TicketType GetBySectionId(int sectionId)
        {
            using (var scope = ConnectionScope.Get())
            {
                // The where clause tests a column from the joined section, so only rows with a
                // matching section are kept. An unknown section id therefore gives null rather
                // than a process.
                var sql = @"select * from TicketType TT 
                               left join tHdSection S on S.TicketTypeId = TT.id where S.iHdSectionId = @sectionId";
                return scope.Connection.QueryFirstOrDefault<Mimerex.WebApp.Models.Database.TicketType>(sql, new { sectionId }, scope.Transaction);
            }
        }

        public IEnumerable<int> GetSectionUsage(int processId)
        {
            using (var scope = ConnectionScope.Get()) {
                // Dapper buffers the result by default, so the ids are already read before the
                // scope is disposed. An unused process gives an empty sequence.
                return scope.Connection.Query<int>("select iHdSectionId from tHdSection where TicketTypeId = @Id;", new { Id = processId }, scope.Transaction);
            }
        }

        public int Create(Mimerex.WebApp.Models.Database.TicketType process)
        {
            // BackResolveDeadlineHours is fixed at 8 for every new process. The second statement
            // returns the identity generated by the insert in this scope, and that value is the
            // method's result.
            var sql = @"insert into TicketType (TicketType, Description, BackResolveDeadlineHours, TicketTypeNodeHealthImpactId) values(@name, @description, 8, @objectHealthImpact);
                            select scope_identity();";
            using (var scope = ConnectionScope.Get())
            {
                return scope.Connection.QueryFirstOrDefault<int>(sql, new { name = process._TicketType, description = process.Description, objectHealthImpact = process.TicketTypeNodeHealthImpactId }, scope.Transaction);
            }
        }

        public void CreateDefaultStates(int processId)
        {
            // Copies each shared state (TicketTypeId null, not removed, behavior 1, 2, 3 or 11)
            // into the new process and keeps its text, behavior, order and flags. Nothing checks
            // for existing copies, so calling it twice for one process inserts the states twice.
            var sql = @"insert into TicketState (TicketState, Description, SolverInstructions, TicketTypeId, TicketStateBehaviorId, [Order], CloseAfterSolution, SendNotificationForRequester)
select TicketState, Description, SolverInstructions, @processId as TypeId, TicketStateBehaviorId, [Order], CloseAfterSolution, SendNotificationForRequester
from TicketState where TicketTypeId is null and TicketStateBehaviorId in (1, 2, 3, 11) and Removed is null";
            using (var scope = ConnectionScope.Get())
            {
                scope.Connection.Execute(sql, new { processId }, scope.Transaction);
            }
        }

        public void Edit(Mimerex.WebApp.Models.Database.TicketType process)
        {
            // When no row has the given id, the update changes nothing and raises no error.
            var sql = "update TicketType set TicketType = @name, Description = @description, TicketTypeNodeHealthImpactId = @objectHealthImpact where id = @id";
            using (var scope = ConnectionScope.Get())
            {
                scope.Connection.Execute(sql, new { name = process._TicketType, description = process.Description, objectHealthImpact = process.TicketTypeNodeHealthImpactId, id = process.id }, scope.Transaction);
            }
        }

        public void UpdateLocalizedProcessName(int processId, string processName)
        {
            // Flags the process-name localization only when the stored name differs from
            // processName. For example, with stored "Incident" and processName "Incidents", the
            // subquery returns the id and the row is flagged. If Edit has already saved
            // "Incidents", the subquery returns no id and nothing is flagged, so this must run
            // before Edit.
            var sql = @"update tLocalization set NeedsUpdate = 1 
where (sTable = 'TicketType' and sAttribute = 'TicketType' and iRecordId = (select top 1 id from TicketType where id = @processId and TicketType != @processName))";
            using (var scope = ConnectionScope.Get())
            {
                scope.Connection.Execute(sql, new { processId, processName }, scope.Transaction);
            }
        }

        /// <summary>
        /// Lists the columns a related-ticket rule may copy from a ticket of the process into a
        /// ticket created from the template. ToCopy is set for columns the rule already has.
        /// </summary>
        public IEnumerable<RelatedTicketRuleColumnViewModel> GetColumnsForRelatedTicketRule(int processId, int templateId, int? ruleId)
        {
            // P holds the process's columns, taken from TicketTypeColumn or from the new-ticket
            // forms of its sections. T holds the same for the template's section and that
            // section's process. INTERSECT keeps only columns found in both, so a column used only
            // by the template is left out. A fixed set of tHdTicket columns is always added; the
            // quoted '@Description' and '@Attachments' are literal column names, not parameters.
            // With a null ruleId the left join matches nothing, so every ToCopy is 0.
            var sql = @"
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

        public IEnumerable<TicketState> FindStates(string searchQuery, int processId)
        {
            using (var scope = ConnectionScope.Get())
            {
                // TicketTypeId is fixed by the filter, so in practice the rows are sorted by
                // [Order]. A null searchQuery returns all non-removed states of the process.
                return scope.Connection.Query<TicketState>(@"
                    select *, TicketState as _TicketState 
                    from TicketState 
                    where TicketTypeId = @processId and Removed is null 
                        and (@searchQuery IS NULL OR TicketState LIKE '%' + @searchQuery + '%' COLLATE Latin1_General_CI_AI)
                    order by TicketTypeId desc, [Order]", new { searchQuery, processId }, scope.Transaction);
            }
        }

        public IEnumerable<TicketState> FindExpiredState()
        {
            using (var scope = ConnectionScope.Get())
            {
                // Returns the shared, non-removed states (TicketTypeId null) whose behavior id is
                // 9. This can be none, one or several rows.
                return scope.Connection.Query<TicketState>(@"
                    select *, TicketState as _TicketState 
                    from TicketState 
                    where TicketTypeId is NULL and Removed is null 
                        and TicketStateBehaviorId = @id", new {id=9}, scope.Transaction);
            }
        }

        public IEnumerable<Mimerex.API.Common.Model.Database.TicketType> FindProcesses(string searchQuery)
        {
            using (var scope = ConnectionScope.Get())
            {
                // Uses the same null-means-all, accent- and case-insensitive substring search as
                // the state lookup, and sorts by name.
                return scope.Connection.Query<Mimerex.API.Common.Model.Database.TicketType>(@"
                    select *, TicketType as _TicketType from TicketType 
                        where @searchQuery IS NULL OR TicketType LIKE '%' + @searchQuery + '%' COLLATE Latin1_General_CI_AI
                    order by TicketType asc", new { searchQuery }, scope.Transaction);
            }
        }
        public async Task<string> GetProcessTypeAsync(int processId)
        {
            // The CASE branches are tested in order, so the first match wins. A process with
            // tickets sitting in one of its approval states reports
            // 'CustomTicketTypeAprovalActive' even if its behavior is not 1. Otherwise a behavior
            // other than 1 means 'SystemTicketType', and after that, use by any section decides
            // Used or Unused.
            var query = @"select case 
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
            using (var scope = ConnectionScope.Get())
            {
                // QueryFirstAsync throws when no TicketType has this id. Awaiting inside the using
                // block keeps the scope open until the query completes.
                return await scope.Connection.QueryFirstAsync<string>(query, new { processId }, scope.Transaction);
            }
        }

        public async Task<bool> HasTicketsInApprovalStateAsync(int stateId)
        {
            // True only if at least one ticket is currently in this state and the state is marked
            // as an approval state. A non-approval state returns false even when tickets are in
            // it.
            var query = @"select case when exists (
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
                // The CASE expression always produces exactly one row, so QuerySingleAsync does
                // not fail on an empty result.
                return await scope.Connection.QuerySingleAsync<bool>(query, new { stateId }, scope.Transaction);
            }
        }

        public async Task<bool> HasOngoingApprovalAsync(int stateId)
        {
            // True when a ticket in this approval state has an approval item whose result id is 1.
            // The where conditions on S discard rows the right join adds without a ticket, so only
            // approvals of actual tickets count.
            var query = @"select case when exists(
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
                return await scope.Connection.QuerySingleAsync<bool>(query, new { stateId }, scope.Transaction);
            }
        }
        public async Task<Mimerex.WebApp.Models.Database.TicketType> GetByTemplateIdAsync(int templateId)
        {
            // Follows template to section to process. A template with a RemovedDate, or an id that
            // matches nothing, yields null.
            var query = @"SELECT t.*
                  FROM TicketTemplate tt
                  JOIN tHdSection s ON s.iHdSectionId = tt.HdSectionId
                  JOIN TicketType t ON t.id = s.TicketTypeId
                  WHERE tt.id = @templateId AND tt.RemovedDate IS NULL";
            using (var scope = ConnectionScope.Get())
            {
                return await scope.Connection.QueryFirstOrDefaultAsync<Mimerex.WebApp.Models.Database.TicketType>(query, new { templateId }, scope.Transaction);
            }
        }
        public async Task<bool> HasAutoCreationRuleChainRiskAsync(int sourceProcessId, int targetProcessId)
        {
            using (var scope = ConnectionScope.Get())
            {
                // Returns true if either existing check finds a match. The upward check leaves out
                // rules on the source process's own states, so only another process feeding into
                // the source counts. Both checks ignore removed templates and removed states. The
                // CASE always returns one row, so the default false is never used.
                return await scope.Connection.QueryFirstOrDefaultAsync<bool>(
                    @"SELECT CASE WHEN EXISTS (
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
            ) THEN CAST(1 AS BIT) ELSE CAST(0 AS BIT) END",
                    new { sourceProcessId, targetProcessId },
                    scope.Transaction);
            }
        }
    }
}
