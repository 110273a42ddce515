/*
 * Reads and writes ticket workflow states and the rows that hang off them: localized names,
 * approval outcome targets, allowed transitions, custom column values, transition form layout and
 * script extensions. Every method opens a scope from the injected database context and runs Dapper
 * or Dapper.Contrib calls on that scope's connection and transaction. Because of this, a
 * surrounding unit of work is shared whenever the context hands out the same scope. Localized
 * reads go through the vTicketStateLoc view filtered by a locale id, while writes target the
 * TicketState base table and its related tables directly. No state is kept between calls apart
 * from the fixed GetById query text.
 */
using Mimerex.API.Common.Model.Database;
using Mimerex.API.Common.Repository;
using Mimerex.API.SD.Model;
using Mimerex.API.SD.Model.XmlExport;
using Mimerex.API.SD.Repository.Interfaces;
using Mimerex.Context.DB;
using Dapper;
using Dapper.Contrib.Extensions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using BehaviorId = Mimerex.API.Common.Model.Database.TicketStateBehavior.BehaviorId;

namespace Mimerex.API.SD.Repository
{
    using TicketState = Mimerex.API.Common.Model.Database.TicketState;
    /// <summary>
    /// Repository over the TicketState table and its related tables; it holds no per-call state, so
    /// each method can be called on its own in any order.
    /// </summary>
    internal class TicketStateRepository : RepositoryBase, ITicketStateRepository
    {
        /// <summary>
        /// Shared by GetById and GetByIdAsync so both return the same shape: the localized view row
        /// plus the two template columns, which are read from the base table joined on the same id.
        /// The state name is aliased to _TicketState because the model keeps the name there, as
        /// Insert's parameter mapping shows.
        /// </summary>
        string GetByIdQuery = @"select TS.*, TS.TicketState as _TicketState,
       T.CustomMessageForApproverTemplate,
       T.CustomNotificationForRequesterTemplate
from dbo.vTicketStateLoc TS
inner join dbo.TicketState T on T.id = TS.id
where TS.id = @ticketStateId and TS.TicketStateLocaleId = @localeId";

        /// <summary>
        /// Only passes the context to the base class, which owns the dbContext used by every
        /// method.
        /// </summary>
        public TicketStateRepository(IDbContext dbContext) : base(dbContext)
        {

        }

        /// <summary>
        /// Returns the id of the state with the given behavior, preferring one bound to the
        /// ticket's type over a type-independent one (TicketTypeId NULL).
        /// </summary>
        public int GetIdWithNullType(BehaviorId behavior, int? ticketId)
        {
            Log.Trace("{Behavior} {TicketId}", behavior, ticketId);

            using (var scope = dbContext.GetScope())
            {
                // The ticket join is not tied to ts, so it only supplies the section's
                // TicketTypeId for the filter. On SQL Server, NULLs sort last under DESC, so a
                // typed match wins over the NULL-typed one. If ticketId is null or unknown,
                // s.TicketTypeId is NULL and only type-independent states can match. With no
                // match, FirstOrDefault yields 0.
                return scope.Connection.Query<int>(@"
                    SELECT TOP 1 
	                    ts.id 
                    FROM TicketState ts 
                    left join tHdTicket t on t.iHdTicketId=@TicketId
                    left join tHdSection s ON t.liHdTicketHdSectionId=s.iHdSectionId
                    WHERE ts.TicketStateBehaviorId=@TicketStateBehaviorId 
	                AND (
		                ts.TicketTypeId IS NULL 
		                OR ts.TicketTypeId=s.TicketTypeId
	                )
                    ORDER BY ts.TicketTypeId DESC",
                    new { TicketStateBehaviorId = (int)behavior, TicketId = ticketId }, scope.Transaction).FirstOrDefault();
            }
        }

        /// <summary>
        /// Finds the state a ticket should move to after an approval step, by following one of four
        /// target columns on the ticket's current state.
        /// </summary>
        public TicketState GetStateAfterApprovalStep(tHdTicketApprovalItem.ApprovalResult approvalResult, int ticketId)
        {
            // The query ends with "TS." so the switch below completes the join with the column for
            // the approval result, e.g. Rejected gives "TSN.id = TS.OnRejectedStateId".
            StringBuilder queryStr = new StringBuilder(@"
                            select TSN.*
                            from TicketState TS
                            left join tHdTicket HDT on HDT.iHdTicketId = @ticketId
                            left join TicketState TSN on TSN.id = TS.");

            switch (approvalResult)
            {
                case tHdTicketApprovalItem.ApprovalResult.Accepted:
                    queryStr.Append("OnApprovalStateId");
                    break;
                case tHdTicketApprovalItem.ApprovalResult.Rejected:
                    queryStr.Append("OnRejectedStateId");
                    break;
                case tHdTicketApprovalItem.ApprovalResult.Canceled:
                    queryStr.Append("OnCanceledStateId");
                    break;
                case tHdTicketApprovalItem.ApprovalResult.Expired:
                    queryStr.Append("OnExpiredStateId");
                    break;
                default:
                    // Any other enum value stops before a query is built, because no target column
                    // exists for it.
                    throw new NotImplementedException($"Operation {approvalResult} is not implemented for approval result.");
            }
            // TS is the ticket's current state and must not be removed; TSN, the target state, is
            // read through a left join, so a state without a target for this result still yields a
            // row.
            queryStr.Append(" where TS.id = HDT.TicketStateId and TS.Removed IS NULL");
            using (var scope = dbContext.GetScope())
            {
                return scope.Connection.QueryFirstOrDefault<TicketState>(queryStr.ToString(), new { ticketId }, scope.Transaction);
            }
        }

        /// <summary>
        /// Lists the states the table function returns for the ticket, as full base-table rows
        /// sorted by their configured Order.
        /// </summary>
        public IEnumerable<TicketState> GetAvailable(tHdTicket ticket)
        {
            using (var scope = dbContext.GetScope())
            {
                return scope.Connection.Query<TicketState>(@"SELECT TS.*
                    FROM ftTicketStateListIncResolved(@ticketId) SL
                    JOIN TicketState TS ON SL.id = TS.id
                    ORDER BY TS.[Order] ASC", new { ticketId = ticket.iHdTicketId }, scope.Transaction);
            }
        }

        /// <summary>
        /// Returns the localized name of a state, or null when no localized row matches.
        /// </summary>
        public string GetNameInLanguage(int ticketStateId, int languageId)
        {
            Log.Trace("{TicketStateId} {LanguageId}", ticketStateId, languageId);

            using (IConnectionScope scope = dbContext.GetScope())
            {
                // The locale comes from the first non-null of the passed id, the DefaultLanguageId
                // property, and the database's own locale id.
                return scope.Connection.Query<string>(@"
                        SELECT TS.LocalizedState
                        FROM vTicketStateLoc TS
                        WHERE TS.id = @ticketStateId AND (TS.TicketStateLocaleId = COALESCE(@iLocaleId, (SELECT iPropertyValue FROM tProperty WHERE sProperty = 'DefaultLanguageId'), (select iDbLocaleId from tDb)))",
                    new { ticketStateId, iLocaleId = languageId }, scope.Transaction)
                    .FirstOrDefault();
            }
        }

        /// <summary>
        /// Synchronous lookup of a state's localized row plus its two templates; returns null when
        /// the id or locale has no row.
        /// </summary>
        public TicketState GetById(int ticketStateId, int localeId)
        {
            Log.Trace("{TicketStateId}, {LocaleId}", ticketStateId, localeId);

            using (IConnectionScope scope = dbContext.GetScope())
            {
                return scope.Connection.Query<TicketState>(GetByIdQuery, new { ticketStateId, localeId }, scope.Transaction)
                    .FirstOrDefault();
            }
        }


        /// <summary>
        /// Same as GetById, but passes the token through a CommandDefinition so the query can be
        /// cancelled.
        /// </summary>
        public async Task<TicketState> GetByIdAsync(int ticketStateId, int localeId, CancellationToken cancellationToken)
        {
            Log.Trace("{TicketStateId}, {LocaleId}", ticketStateId, localeId);
            using (IConnectionScope scope = dbContext.GetScope())
            {
                return await scope.Connection.QueryFirstOrDefaultAsync<TicketState>(new CommandDefinition(
                    GetByIdQuery, new { ticketStateId, localeId }, scope.Transaction, cancellationToken: cancellationToken));
            }
        }

        /// <summary>
        /// Returns the state with the given behavior in the process (ticket type) of the given
        /// section, localized. Its solver group role is kept only when that section grants the role
        /// both solver-group and solver rights.
        /// </summary>
        public TicketState GetByStateId(BehaviorId behavior, int sectionId, int localeId)
        {
            Log.Trace("{Behavior} {SectionId} {LocaleId}", behavior, sectionId, localeId);

            using (var scope = dbContext.GetScope())
            {
                // The CASE column is placed after TS.* so Dapper's multi-mapping can split there.
                // Columns before SolverGroupRoleIdChecked map to TicketState, and that column maps
                // to int?.
                return scope.Connection.Query<TicketState>(@"
                    SELECT TS.TicketState as _TicketState, TS.*,
	                    SolverGroupRoleIdChecked = CASE WHEN TS.SolverGroupRoleId IS NOT NULL AND EXISTS(SELECT TOP 1 1 FROM tHdSectionRights SR WHERE SR.SolverGroup = 1 AND SR.Solver = 1 AND SR.liHdSectionRightsRoleId = TS.SolverGroupRoleId AND SR.liHdSectionRightsHdSectionId = @sectionId) 
		                    THEN TS.SolverGroupRoleId 
		                    ELSE NULL 
	                    END
                    FROM vTicketStateLoc TS
                        INNER JOIN TicketType TT ON TT.id = TS.TicketTypeId
                        INNER JOIN tHdSection S ON S.TicketTypeId = TT.id AND S.iHdSectionId = @sectionId
                    WHERE TS.TicketStateBehaviorId = @BehaviorId AND TS.TicketStateLocaleId = @localeId AND TS.Removed IS NULL",
                    new[] { typeof(TicketState), typeof(int?) },
                    types => 
                    {
                        // The checked value replaces the SolverGroupRoleId already read from TS.*,
                        // so a role the section does not grant becomes null. For example, role 5
                        // without SolverGroup = 1 and Solver = 1 for the section ends up null.
                        var state = (TicketState)types[0];
                        state.SolverGroupRoleId = types[1] as int?;
                        return state;
                    },
                    new { BehaviorId = (int)behavior, sectionId, localeId }, scope.Transaction, true, splitOn: "SolverGroupRoleIdChecked").FirstOrDefault();
            }
        }

        /// <summary>
        /// Returns any one non-removed state with the given behavior, regardless of ticket type and
        /// without localization; which one is picked among several is not ordered.
        /// </summary>
        public TicketState GetSystemStateByBehaviorId(BehaviorId behavior)
        {
            Log.Trace("{Behavior}", behavior);

            using (var scope = dbContext.GetScope())
            {
                return scope.Connection.Query<TicketState>(@"
                    SELECT TOP 1 TS.TicketState as _TicketState, TS.*
                    FROM TicketState TS
                    WHERE TS.TicketStateBehaviorId = @BehaviorId AND TS.Removed IS NULL",
                    new { BehaviorId = (int)behavior }, scope.Transaction).FirstOrDefault();
            }
        }

        /// <summary>
        /// Delegates to the spStateReqCol stored procedure; newTicket defaults to true and is
        /// passed through unchanged.
        /// </summary>
        public IEnumerable<StateRequiredColumnModel> GetRequiredFields(int ticketId, int stateId, int localeId, bool newTicket = true)
        {
            Log.Trace("{TicketId} {StateId} {LocaleId} {NewTicket}", ticketId, stateId, localeId, newTicket);

            // The using declaration disposes the scope when the method returns; Dapper's Query
            // buffers by default, so the rows are read before that.
            using var scope = dbContext.GetScope();
            return scope.Connection.Query<StateRequiredColumnModel>("spStateReqCol", new { ticketId, stateId, localeId, newTicket }, scope.Transaction, commandType: System.Data.CommandType.StoredProcedure);
        }

        /// <summary>
        /// Returns the ticket's current state in the given locale, or null if the ticket has no
        /// state, the state is removed, or it has no row for that locale.
        /// </summary>
        public TicketState GetCurrentByTicketId(int ticketId, int localeId)
        {
            Log.Trace("{TicketId} {LocaleId}", ticketId, localeId);

            using (var scope = dbContext.GetScope())
            {
                return scope.Connection.Query<TicketState>(@"
  SELECT TS.TicketState as _TicketState, TS.*
	FROM vTicketStateLoc TS
		INNER JOIN tHdTicket t on TS.id = t.TicketStateId
	WHERE t.iHdTicketId = @ticketId AND TS.TicketStateLocaleId = @localeId AND TS.Removed IS NULL",
                new { ticketId, localeId }, scope.Transaction).FirstOrDefault();
            }
        }

        /// <summary>
        /// Lists the states of the new section's process, but only when the move between sections
        /// changes the ticket type. When both sections share a type, the != is false and nothing is
        /// returned; if either type is NULL, the comparison is unknown and nothing is returned
        /// either.
        /// </summary>
        public IEnumerable<TicketState> GetNewIfProcessChanged(int oldSectionId, int newSectionId)
        {
            Log.Trace("{OldSectionId} {NewSectionId}", oldSectionId, newSectionId);

            using (var scope = dbContext.GetScope())
            {
                return scope.Connection.Query<TicketState>(@"
                SELECT TS.*
                FROM tHdSection THS
                LEFT JOIN TicketType TT ON THS.TicketTypeId = TT.id
                LEFT JOIN TicketState TS ON TT.id = TS.TicketTypeId
                WHERE THS.iHdSectionId = @newSectionId AND TS.Removed IS NULL
	                AND 
	                (SELECT TicketTypeId FROM tHdSection WHERE iHdSectionId = @oldSectionId) 
	                != (SELECT TicketTypeId FROM tHdSection WHERE iHdSectionId = @newSectionId)", new { oldSectionId, newSectionId }, scope.Transaction);
            }
        }

        /// <summary>
        /// Finds a state by its localized name, ranking candidates by how well their ticket type
        /// fits the ticket.
        /// </summary>
        public TicketState GetByName(int ticketId, string stateName, int localeId)
        {
            Log.Trace("{TicketId} {StateName} {LocaleId}", ticketId, stateName, localeId);

            using (var scope = dbContext.GetScope())
            {
                // The ticket's type is read once into a variable. The ORDER BY ranks a same-type
                // state 0, a type-independent state 1 and any other type 2. For a ticket of type 3
                // and a name used by types 3 and NULL, the type-3 state is returned.
                return scope.Connection.Query<TicketState>(@"
DECLARE @thisTicketTypeId int = (SELECT S.TicketTypeId FROM tHdTicket T	LEFT JOIN tHdSection S ON T.liHdTicketHdSectionId = S.iHdSectionId WHERE iHdTicketId = @ticketId)

SELECT TOP 1 *, TS.TicketState _TicketState
FROM vTicketStateLoc TS
WHERE TS.TicketState = @stateName AND TS.TicketStateLocaleId = @localeId
ORDER BY (SELECT CASE WHEN TS.TicketTypeId = @thisTicketTypeId THEN 0
		WHEN TS.TicketTypeId IS NULL THEN 1
		ELSE 2 END AS tt) ASC",
                new { ticketId, stateName, localeId }, scope.Transaction).FirstOrDefault();
            }
        }

        /// <summary>
        /// Matches the name against the base table column within one process; the first matching
        /// row is returned, or null.
        /// </summary>
        public TicketState GetByNameFromProcess(int ticketTypeId, string stateName)
        {
            Log.Trace("{TicketTypeId} {StateName}", ticketTypeId, stateName);

            using (var scope = dbContext.GetScope())
            {
                return scope.Connection.QueryFirstOrDefault<TicketState>(@"
                SELECT * 
                FROM TicketState
                WHERE TicketTypeId = @ticketTypeId AND TicketState = @stateName", new { ticketTypeId, stateName }, scope.Transaction);
            }
        }

        /// <summary>
        /// True when the state is an active approval state whose approval does not start by itself.
        /// It must also either allow transitions to all states or have none of the four approval
        /// outcome targets set.
        /// </summary>
        public bool IsAdHocApprovalEnabled(int stateId)
        {
            Log.Trace("{StateId}", stateId);

            using (var scope = dbContext.GetScope())
            {
                // EXISTS wrapped in CASE always yields exactly one row, so ExecuteScalar gets 1 or
                // 0 and never null.
                return scope.Connection.ExecuteScalar<bool>(@"
                select case when exists(
	                select 1 from TicketState 
	                where 
		                IsApprovalState = 1 
		                AND ApprovalAutoStart = 0 
		                AND (TransitToAllStates=1 OR (OnRejectedStateId IS NULL AND OnCanceledStateId IS NULL AND OnApprovalStateId IS NULL AND OnExpiredStateId IS NULL))
		                AND id=@stateId
                        AND Removed IS NULL
						)
	                then 1 else 0 end as AdHocEnabled", new { stateId }, scope.Transaction);
            }
        }

        /// <summary>
        /// Follows TicketStateRelation edges from the given begin state; target states that are
        /// removed are dropped by the join condition.
        /// </summary>
        public IEnumerable<TicketState> GetAllowedTransitions(int stateId)
        {
            Log.Trace("{StateId}", stateId);

            using (var scope = dbContext.GetScope())
            {
                return scope.Connection.Query<TicketState>(@"
                    SELECT TS.*
                    FROM TicketStateRelation SR JOIN TicketState TS ON SR.EndTicketStateId = TS.id AND TS.Removed IS NULL
                    WHERE SR.BeginTicketStateId = @stateId", new { stateId }, scope.Transaction);
            }
        }


        /// <summary>
        /// Inserts a new state and returns its generated id; the name comes from _TicketState, and
        /// CustomField1 and ApprovalPersonId are always written as null.
        /// </summary>
        public int Insert(TicketState state)
        {
            Log.Trace("{State}", state);

            using (var scope = dbContext.GetScope())
            {
                // scope_identity() is read in the same batch, so it returns the identity created
                // by this insert; Dapper converts its numeric result to int.
                return scope.Connection.QueryFirstOrDefault<int>(@"
insert into TicketState (TicketTypeId, TicketState, [Description], SolverInstructions, [Order], TicketStateBehaviorId, CustomField1, 
    TransitToAllStates, ApprovalAutoStart, IsApprovalState,
    ApprovalSchemaId, ApprovalPersonId, ApprovalExpirationHours, CloseAfterSolution, CustomMessageForApproverTemplate, SendNotificationForRequester, CustomNotificationForRequesterTemplate, PauseSla, 
    DisplayCommandMoveToService, DisplayCommandAssignToSolver, DisplayCommandNewObject, DisplayCommandMoveObjects)
values (@TicketTypeId, @TicketState, @Description, @SolverInstructions, @Order, @TicketStateBehaviorId, null, @TransitToAllStates,
    @ApprovalAutoStart, @IsApprovalState,
    @ApprovalSchemaId, null, @ApprovalExpirationHours, @CloseAfterSolution, @CustomMessageForApproverTemplate, @SendNotificationForRequester, @CustomNotificationForRequesterTemplate, @PauseSla,
    @DisplayCommandMoveToService, @DisplayCommandAssignToSolver, @DisplayCommandNewObject, @DisplayCommandMoveObjects);

select scope_identity()", new
                {
                    state.TicketTypeId,
                    TicketState = state._TicketState,
                    state.Description,
                    state.SolverInstructions,
                    state.Order,
                    state.TicketStateBehaviorId,
                    state.TransitToAllStates,
                    state.ApprovalAutoStart,
                    state.IsApprovalState,
                    state.ApprovalSchemaId,
                    state.ApprovalExpirationHours,
                    state.CloseAfterSolution,
                    state.CustomMessageForApproverTemplate,
                    state.SendNotificationForRequester,
                    state.CustomNotificationForRequesterTemplate,
                    state.PauseSla,
                    state.DisplayCommandMoveToService,
                    state.DisplayCommandAssignToSolver,
                    state.DisplayCommandNewObject,
                    state.DisplayCommandMoveObjects
                }, scope.Transaction);
            }
        }

        /// <summary>
        /// Writes the four approval outcome targets that GetStateAfterApprovalStep follows, for the
        /// state whose id is on the passed object.
        /// </summary>
        public void UpdateAllowedTransition(TicketState ticketState)
        {
            Log.Trace("{TicketState}", ticketState);

            using (var scope = dbContext.GetScope())
            {
                // All four columns are overwritten, so a null on the object clears that target.
                scope.Connection.Query(@"
                    update TicketState
                    set 
                        OnRejectedStateId = @OnRejectedStateId, 
                        OnApprovalStateId = @OnApprovalStateId, 
                        OnCanceledStateId = @OnCanceledStateId, 
                        OnExpiredStateId = @OnExpiredStateId 
                    where 
                        id = @NewTicketStateId", new
                {
                    ticketState.OnRejectedStateId,
                    ticketState.OnApprovalStateId,
                    ticketState.OnCanceledStateId,
                    ticketState.OnExpiredStateId,
                    NewTicketStateId = ticketState.id
                }, scope.Transaction);
            }
        }

        /// <summary>
        /// Dapper.Contrib builds the insert from the TicketStateRelation type's mapping.
        /// </summary>
        public void AddRelation(TicketStateRelation relation)
        {
            Log.Trace("{Relation}", relation);

            using (var scope = dbContext.GetScope())
            {
                scope.Connection.Insert(relation, scope.Transaction);
            }
        }

        /// <summary>
        /// All rows share the filtered TicketTypeId, so the ordering amounts to the states'
        /// configured Order.
        /// </summary>
        public IEnumerable<TicketState> GetFromProcess(int processId)
        {
            Log.Trace("{ProcessId}", processId);

            using (var scope = dbContext.GetScope())
            {
                return scope.Connection.Query<TicketState>(@"
                    select TS.*, TS.TicketState as _TicketState 
                    from TicketState TS 
                    where TicketTypeId = @processId and Removed is null 
                    order by TicketTypeId desc, [Order]", new { processId }, scope.Transaction);
            }
        }

        /// <summary>
        /// Clears the role from every state that references it, removed states included, so no
        /// state keeps a solver group pointing at that role.
        /// </summary>
        public void RemoveSolverGroupFromAll(int roleId)
        {
            Log.Trace("{RoleId}", roleId);

            using (var scope = dbContext.GetScope())
            {
                scope.Connection.Execute("update TicketState set SolverGroupRoleId = NULL where SolverGroupRoleId = @roleId", new { roleId }, scope.Transaction);
            }
        }

        /// <summary>
        /// Walks ticket, section, process and states to return the non-removed states of the
        /// ticket's process that pause SLA, each with its localized name in the given locale.
        /// </summary>
        public IEnumerable<TicketState> GetSlaPausingStates(int ticketId, int localeId)
        {
            Log.Trace("{TicketId} {LocaleId}", ticketId, localeId);

            using (var scope = dbContext.GetScope())
            {
                return scope.Connection.Query<TicketState>(@"
                    select sl.LocalizedState, ts.*
                    from tHdTicket t 
                    join tHdSection s on t.liHdTicketHdSectionId = s.iHdSectionId
                    join TicketType tt on s.TicketTypeId = tt.id
                    join TicketState ts on ts.TicketTypeId = tt.id
                    join vTicketStateLoc sl on sl.id = ts.id
                    where ts.PauseSla = 1 and t.iHdTicketId = @ticketId and TicketStateLocaleId = @localeId and ts.Removed is null",
                new { ticketId, localeId }, scope.Transaction);
            }
        }

        /// <summary>
        /// Returns the state's custom column row as column-name/value pairs through Dapper's
        /// dynamic row, or null when the state has no row.
        /// </summary>
        public IDictionary<string, object> GetCustomColumnsValues(int stateId)
        {
            Log.Trace("{StateId}", stateId);

            using (var scope = dbContext.GetScope())
            {
                return scope.Connection.QueryFirstOrDefault(@"SELECT TOP 1 * FROM TicketStateCust WHERE TicketStateId = @stateId",
                    new { stateId }, scope.Transaction) as IDictionary<string, object>;
            }
        }

        /// <summary>
        /// Sets one custom column for one state; the column name has to be spliced into the SQL
        /// text because parameters cannot name columns.
        /// </summary>
        public void UpdateCustomColumnValue(ColumnValue columnValue)
        {
            Log.Trace("{ColumnValue}", columnValue);

            using (var scope = dbContext.GetScope())
            {
                // Each "]" in the name is doubled, so the name stays inside the bracketed
                // identifier; the value and state id are passed as parameters.
                scope.Connection.Query(@"
                    update TicketStateCust
                    set [" + columnValue.ColumnName?.Replace("]", "]]") + @"] = @value
                    where TicketStateId = @entityId",
                new
                {
                    columnValue.Value,
                    columnValue.EntityId
                }, scope.Transaction);
            }
        }

        /// <summary>
        /// Reads the state's transition form field placements; the SQL does not sort them, so
        /// callers must order by Order if needed.
        /// </summary>
        public IEnumerable<TicketStateFormColumnXmlModel> GetTicketStateFormColumns(int stateId)
        {
            Log.Trace("{StateId}", stateId);

            using (var scope = dbContext.GetScope())
            {
                return scope.Connection.Query<TicketStateFormColumnXmlModel>(@"
                select ColumnId, [Order], [Column], [Required]
                from TicketStatusTransitionFormColumn
                where StatusId = @stateId",
                new
                {
                    stateId
                }, scope.Transaction);
            }
        }

        /// <summary>
        /// Reads the state's transition form sections, unsorted, with their generated Id.
        /// </summary>
        public IEnumerable<TicketStateFormSectionXmlModel> GetTicketStateFormSections(int stateId)
        {
            Log.Trace("{StateId}", stateId);

            using (var scope = dbContext.GetScope())
            {
                return scope.Connection.Query<TicketStateFormSectionXmlModel>(@"
                select Id, Name, [Order], [Expand]
                from TicketStatusTransitionFormSection
                where StatusId = @stateId",
                new
                {
                    stateId
                }, scope.Transaction);
            }
        }

        /// <summary>
        /// Reads the state's transition form text blocks, unsorted, with their generated Id.
        /// </summary>
        public IEnumerable<TicketStateFormTextBlockXmlModel> GetTicketStateFormTextBlocks(int stateId)
        {
            Log.Trace("{StateId}", stateId);

            using (var scope = dbContext.GetScope())
            {
                return scope.Connection.Query<TicketStateFormTextBlockXmlModel>(@"
                select Id, TextHtml, [Order], [Column], ColSpan
                from TicketStatusTransitionFormTextBlock
                where StatusId = @stateId",
                new
                {
                    stateId
                }, scope.Transaction);
            }
        }

        /// <summary>
        /// The column id is supplied by the caller instead of being read from col, and nothing is
        /// returned, unlike the section and text block inserts below.
        /// </summary>
        public void InsertTicketStateFormColumn(int stateId, TicketStateFormColumnXmlModel col, int newColumnId)
        {
            Log.Trace("{StateId}, {ColumnId}", stateId, newColumnId);

            using (var scope = dbContext.GetScope())
            {
                scope.Connection.Execute(@"
                insert into TicketStatusTransitionFormColumn (StatusId, ColumnId, [Order], [Column], [Required])
                values (@stateId, @columnId, @order, @column, @required)",
                new
                {
                    stateId,
                    columnId = newColumnId,
                    col.Order,
                    col.Column,
                    col.Required
                }, scope.Transaction);
            }
        }

        /// <summary>
        /// Inserts a form section and returns its new identity; QuerySingle expects exactly the one
        /// row that SCOPE_IDENTITY() produces.
        /// </summary>
        public int InsertTicketStateFormSection(int stateId, TicketStateFormSectionXmlModel sec)
        {
            Log.Trace("{StateId}", stateId);

            using (var scope = dbContext.GetScope())
            {
                return scope.Connection.QuerySingle<int>(@"
                insert into TicketStatusTransitionFormSection (StatusId, Name, [Order], [Expand])
                values (@stateId, @name, @order, @expand);
                select SCOPE_IDENTITY();",
                new
                {
                    stateId,
                    name = sec.Name,
                    order = sec.Order,
                    expand = sec.Expand
                }, scope.Transaction);
            }
        }

        /// <summary>
        /// Inserts a form text block and returns its new identity, in the same way as
        /// InsertTicketStateFormSection.
        /// </summary>
        public int InsertTicketStateFormTextBlock(int stateId, TicketStateFormTextBlockXmlModel tb)
        {
            Log.Trace("{StateId}", stateId);

            using (var scope = dbContext.GetScope())
            {
                return scope.Connection.QuerySingle<int>(@"
                insert into TicketStatusTransitionFormTextBlock (StatusId, TextHtml, [Order], [Column], ColSpan)
                values (@stateId, @textHtml, @order, @column, @colSpan);
                select SCOPE_IDENTITY();",
                new
                {
                    stateId,
                    textHtml = tb.TextHtml,
                    order = tb.Order,
                    column = tb.Column,
                    colSpan = tb.ColSpan
                }, scope.Transaction);
            }
        }

        /// <summary>
        /// Requiring the StatusId match means a text block id belonging to another state updates
        /// nothing.
        /// </summary>
        public void UpdateTicketStateFormTextBlock(int stateId, int textBlockId, string textHtml)
        {
            Log.Trace("{StateId}, {TextBlockId}", stateId, textBlockId);

            using (var scope = dbContext.GetScope())
            {
                scope.Connection.Execute(@"
                update TicketStatusTransitionFormTextBlock set TextHtml = @textHtml
                where Id = @textBlockId and StatusId = @stateId",
                new
                {
                    stateId,
                    textBlockId,
                    textHtml
                }, scope.Transaction);
            }
        }

        /// <summary>
        /// Returns the state's script extension row, or null when none exists.
        /// </summary>
        public FormScriptExtension GetTicketStateFormScriptExtension(int stateId)
        {
            Log.Trace("{StateId}", stateId);

            using (var scope = dbContext.GetScope())
            {
                return scope.Connection.QueryFirstOrDefault<FormScriptExtension>(@"
                select * from FormScriptExtension where StatusId = @stateId", new { stateId }, scope.Transaction);
            }
        }

        /// <summary>
        /// Dapper.Contrib's Insert returns the generated key as long, which is narrowed to int
        /// here.
        /// </summary>
        public int InsertTicketStateFormScriptExtension(FormScriptExtension extension)
        {
            Log.Trace("");

            using (var scope = dbContext.GetScope())
            {
                return (int)scope.Connection.Insert(extension, scope.Transaction);
            }
        }

        /// <summary>
        /// Checks whether the approver message for an approval state contains the
        /// CommentForApprover placeholder.
        /// </summary>
        public async Task<bool> IsCommentForApproverEnabledForStateAsync(int stateId, CancellationToken cancellationToken)
        {
            Log.Trace("{StateId}", stateId);

            using (var scope = dbContext.GetScope())
            {
                // ISNULL falls back to a fixed tString entry when the state has no custom
                // template. Because that join is inner, a missing entry, a removed state or a
                // non-approval state all yield no row and a null result.
                string template = await scope.Connection.ExecuteScalarAsync<string>(new CommandDefinition(@"
    select ISNULL(ts.CustomMessageForApproverTemplate, DefaultMsg.mString) as template
    from TicketState ts
    JOIN tString DefaultMsg on DefaultMsg.iStringId = 72
    where ts.id = @stateId and ts.Removed IS NULL and ts.IsApprovalState = 1", new { stateId }, scope.Transaction, cancellationToken: cancellationToken));

                // Null is turned into an empty string, so every no-row case above returns false
                // instead of throwing.
                template ??= string.Empty;

                // The placeholder is compared in its wrapped template form, not as the bare name.
                return template.Contains(TemplateExtensions.Wrap("CommentForApprover"));
            }

        }

        /// <summary>
        /// Checks the requester notification template for the CommentForRequester placeholder; only
        /// states with SendNotificationForRequester = 1 are considered.
        /// </summary>
        public async Task<bool> IsCommentForRequesterEnabledForStateAsync(int stateId, CancellationToken cancellationToken)
        {
            Log.Trace("{StateId}", stateId);

            using (var scope = dbContext.GetScope())
            {
                // QuerySingleOrDefault returns null when nothing matches, including when the fixed
                // tString entry used as the default template is absent.
                string template = await scope.Connection.QuerySingleOrDefaultAsync<string>(new CommandDefinition(@"
select ISNULL(ts.CustomNotificationForRequesterTemplate, DefaultMsg.mString) as template
from TicketState ts
JOIN tString DefaultMsg on DefaultMsg.iStringId = 79
where ts.id = @stateId and ts.Removed IS NULL and ts.SendNotificationForRequester = 1", new { stateId }, scope.Transaction, cancellationToken: cancellationToken));
                
                // The null check makes a missing row or template return false.
                return template != null && template.Contains(TemplateExtensions.Wrap("CommentForRequester"));
            }
        }

        /// <summary>
        /// True when the state's transition form has at least one field, section or text block.
        /// </summary>
        public async Task<bool> HaveAnyRequiredOrIsFormDefinedColumnsAsync(int stateId, CancellationToken cancellationToken)
        {
            Log.Trace("{StateId}", stateId);

            using (var scope = dbContext.GetScope())
            {
                // Each branch yields at most one row containing 1, and UNION removes duplicates,
                // so the result is one row when any of the three tables matches and none
                // otherwise. No row gives the bool default, false.
                return await scope.Connection.QueryFirstOrDefaultAsync<bool>(new CommandDefinition(@"
SELECT Top 1 1
FROM TicketStatusTransitionFormColumn TSTFC 
WHERE   TSTFC.StatusId = @stateId

union 

SELECT Top 1 1
FROM TicketStatusTransitionFormSection TSTFC 
WHERE   TSTFC.StatusId = @stateId

union 

SELECT Top 1 1
FROM TicketStatusTransitionFormTextBlock TSTFC 
WHERE   TSTFC.StatusId = @stateId", new { stateId }, scope.Transaction, cancellationToken: cancellationToken));
            }
        }
    }
}
