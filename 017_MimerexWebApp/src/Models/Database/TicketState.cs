/*
 * Maps dbo.TicketState for Dapper.Contrib and adds queries on workflow states. These queries pick
 * a state id by behavior for a ticket or section, read localized state data, list allowed
 * transitions through TicketStateRelation and decide whether a state change needs a window. Every
 * query takes its connection from ConnectionScope.Get() and passes scope.Transaction, so it joins
 * any transaction the scope already holds. Localized reads use vTicketStateLoc filtered by a
 * locale id, and they fill the Localized* properties from that view's columns.
 */
using Mimerex.API.Common.Model.Database;
using Mimerex.API.SD.Model;
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Infrastructure.Data;
using Mimerex.WebApp.Models.SD.Ticket;
using Dapper;
using Dapper.Contrib.Extensions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Mimerex.WebApp.Models.Database
{
    [Table("dbo.TicketState")]
    public class TicketState
    {
        public virtual bool ApprovalAutoStart { get; set; }
        public virtual double? ApprovalExpirationHours { get; set; }
        public virtual int? ApprovalPersonId { get; set; }
        public virtual int? ApprovalSchemaId { get; set; }
        public virtual bool CloseAfterSolution { get; set; }
        public virtual int? CustomField1 { get; set; }
        public virtual string CustomMessageForApproverTemplate { get; set; }
        public virtual string CustomNotificationForRequesterTemplate { get; set; }
        public virtual string Description { get; set; }
        public virtual bool DisplayCommandAssignToSolver { get; set; }
        public virtual bool DisplayCommandMoveObjects { get; set; }
        public virtual bool DisplayCommandMoveToService { get; set; }
        public virtual bool DisplayCommandNewObject { get; set; }
        [Key]
        public virtual int id { get; set; }
        public virtual bool IsApprovalState { get; set; }
        public virtual int? OnApprovalStateId { get; set; }
        public virtual int? OnCanceledStateId { get; set; }
        public virtual int? OnExpiredStateId { get; set; }
        public virtual int? OnRejectedStateId { get; set; }
        public virtual int Order { get; set; }
        public virtual bool PauseSla { get; set; }
        public virtual DateTime? Removed { get; set; }
        public virtual bool SendNotificationForRequester { get; set; }
        public virtual int? SolverGroupRoleId { get; set; }
        public virtual string SolverInstructions { get; set; }
        /// <summary>
        /// The queries alias the TicketState column to _TicketState because a C# member cannot have
        /// the same name as its enclosing class.
        /// </summary>
        public virtual string _TicketState { get; set; }
        public virtual int TicketStateBehaviorId { get; set; }
        public virtual int? TicketTypeId { get; set; }
        public virtual bool TransitToAllStates { get; set; }

		/// <summary>
		/// Only the vTicketStateLoc queries (Get and GetWithLocalInstructionsAsync) fill these, so
		/// instances from GetAllowedTransitions leave them null.
		/// </summary>
		public string LocalizedState { get; set; }
		public string LocalizedDescription { get; set; }
		public string LocalizedInstructions { get; set; }
		public bool ApprovalCommentForApproverEnabled { get; set; }

		/// <summary>
		/// Builds a suggestion from the id and the localized name and instructions.
		/// SolverGroupRoleId is copied only when advanced workflow is activated; otherwise the
		/// model keeps its own default.
		/// </summary>
		public SuggestStateModel GetSuggestModel()
        {
			SuggestStateModel model = new SuggestStateModel(id, LocalizedState, LocalizedInstructions);
			if (ActivationHelper.IsSDAdvancedWorkflowActivated)
			{
				model.SolverGroupRoleId = this.SolverGroupRoleId;
			}

			return model;
		}

		/// <summary>
		/// The || operators short-circuit, so each later database check runs only if the earlier
		/// ones are false. The approver check matches by LocalizedState, so the state should come
		/// from a localized read; with a null name the SQL equality matches no row and that branch
		/// is false.
		/// </summary>
		public static bool ShowStateChangeWindow(int ticketId, TicketState state) => HaveAnyRequiredOrIsFormDefinedColumns(state.id)
			|| (state.ApprovalAutoStart && IsCommentForApproverEnabledForState(ticketId, state.LocalizedState))
            || (state.SendNotificationForRequester && ChangeTicketStateModel.IsCommentForRequesterEnabledForState(ticketId, state.id));

		/// <summary>
		/// Left joins resolve the ticket's section and ticket type. With canBeNullType, states with
		/// no ticket type also qualify. ORDER BY TicketTypeId DESC sorts NULLs last in SQL Server,
		/// so a type-specific state wins: for global state 5 and state 9 of type 2, a ticket in a
		/// type-2 section gets 9. With a null or unknown ticketId, only global states match. The
		/// method returns 0 when nothing matches.
		/// </summary>
		public static int GetTicketStateIdByBehavior(TicketStateBehavior.BehaviorId behavior, int? ticketId, bool canBeNullType = true)
        {
            using (var scope = ConnectionScope.Get())
            {
                if (canBeNullType)
                {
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
                        AND ts.Removed IS NULL
                        ORDER BY ts.TicketTypeId DESC",
                        new { TicketStateBehaviorId = (int)behavior, TicketId = ticketId },
                        scope.Transaction
                    ).FirstOrDefault();
                }
                else
                {
                    // Only states whose type equals the ticket's section type qualify, so a null
                    // or unknown ticketId yields 0.
                    return scope.Connection.Query<int>(@"
                        SELECT TOP 1 
	                        ts.id 
                        FROM TicketState ts 
                        left join tHdTicket t on t.iHdTicketId=@TicketId
                        left join tHdSection s ON t.liHdTicketHdSectionId=s.iHdSectionId
                        WHERE ts.TicketStateBehaviorId=@TicketStateBehaviorId AND ts.TicketTypeId=s.TicketTypeId AND ts.Removed IS NULL
                        ORDER BY ts.TicketTypeId DESC",
                        new { TicketStateBehaviorId = (int)behavior, TicketId = ticketId },
                        scope.Transaction
                    ).FirstOrDefault();
                }
            }
        }

        /// <summary>
        /// The inner joins require the section to exist and to have a ticket type, so states with
        /// no type never match. The method returns the first matching non-removed state id, or 0 if
        /// there is none.
        /// </summary>
        public static int GetTicketStateId(TicketStateBehavior.BehaviorId behavior, int sectionId)
        {
            using (var scope = ConnectionScope.Get())
            {
                return scope.Connection.Query<int>(@"
                    SELECT TS.id
                    FROM TicketState TS
	                    INNER JOIN TicketType TT ON TT.id = TS.TicketTypeId
	                    INNER JOIN tHdSection S ON S.TicketTypeId = TT.id AND S.iHdSectionId = @SectionId
                    WHERE TS.TicketStateBehaviorId = @BehaviorId AND TS.Removed IS NULL",
                    new { BehaviorId = (int)behavior, SectionId = sectionId },
                    scope.Transaction
                ).FirstOrDefault();
            }
        }

        /// <summary>
        /// Returns the non-removed end states of every TicketStateRelation row that starts at this
        /// instance's id. Dapper's default buffering loads the rows before the scope is disposed.
        /// The rows come from the raw table, so the Localized* properties stay null.
        /// </summary>
        public IEnumerable<TicketState> GetAllowedTransitions()
        {
            using (ScopeInfo scope = ConnectionScope.Get())
            {
                string sql = @"
                    SELECT TS.*
                    FROM TicketStateRelation SR JOIN TicketState TS ON SR.EndTicketStateId = TS.id AND TS.Removed IS NULL
                    WHERE SR.BeginTicketStateId = @stateId";
                return scope.Connection.Query<TicketState>(
                    sql,
                    new { stateId = this.id },
                    scope.Transaction
                );
            }
        }

        /// <summary>
        /// Reads the state in the current person's locale. It returns null when the id is unknown
        /// or the view has no row for that locale.
        /// </summary>
        public static TicketState Get(int Id)
        {
            using (var scope = ConnectionScope.Get())
            {
                return scope.Connection.Query<TicketState>(
                    @"
                SELECT *, TicketState _TicketState
                FROM vTicketStateLoc
                WHERE id = @Id AND TicketStateLocaleId = @iLocaleId",
                    new { Id = Id, iLocaleId = PersonPrincipal.CurrentPerson.LocaleId() },
                    scope.Transaction
                ).FirstOrDefault();
            }
        }

        /// <summary>
        /// Returns false for an unknown id, because FirstOrDefault on bool gives false.
        /// </summary>
        public static bool GetCloseAfterSolution(int Id)
        {
            using (var scope = ConnectionScope.Get())
            {
                return scope.Connection.Query<bool>(
                    @"
                SELECT CloseAfterSolution
                FROM TicketState
                WHERE id = @Id",
                    new { Id = Id },
                    scope.Transaction
                ).FirstOrDefault();
            }
        }

        public static bool HaveAnyRequiredOrIsFormDefinedColumns(int id)
        {
            using (var scope = ConnectionScope.Get())
            {
                return scope.Connection.Query<bool>(@"
SELECT TOP 1 1 
FROM TicketStatusTransitionFormColumn TSTFC
JOIN TicketState TS ON TS.id = TSTFC.StatusId
JOIN tColumn C ON C.iColumnId = TSTFC.ColumnId
WHERE   TSTFC.StatusId = @id
        AND (
                TS.TicketStateBehaviorId <> 3
                OR C.sColumn <> '@CommentForRequester'
            )

union 

SELECT Top 1 1
FROM TicketStatusTransitionFormSection TSTFC 
WHERE   TSTFC.StatusId= @id

union 

SELECT Top 1 1
FROM TicketStatusTransitionFormTextBlock TSTFC 
WHERE   TSTFC.StatusId= @id",
                    new { id = id },
                    scope.Transaction
                ).FirstOrDefault();
            }
        }

        /// <summary>
        /// The state name and description come in the current person's locale. The solver
        /// instructions come from tLocalization in the section's default language, falling back to
        /// the state's own SolverInstructions. SolverGroupRoleId is returned only if that role
        /// holds solver-group rights in the section; otherwise it is NULL. The method returns null
        /// when no row matches.
        /// </summary>
        public static async Task<TicketState> GetWithLocalInstructionsAsync(int id, int sectionId, CancellationToken cancellationToken)
        {
            using (var scope = ConnectionScope.Get())
            {
                return await scope.Connection.QueryFirstOrDefaultAsync<TicketState>(new CommandDefinition(@"
                SELECT ts.id, ts.TicketTypeId, ts.TicketState _TicketState, ts.LocalizedState, ts.LocalizedDescription, ISNULL(tLoc.mLocalization, ts.SolverInstructions) AS [LocalizedInstructions],
                    ts.[Order], ts.TicketStateBehaviorId, SolverGroupRoleId = CASE WHEN ts.SolverGroupRoleId IS NOT NULL AND EXISTS(SELECT TOP 1 1 FROM tHdSectionRights SR WHERE SR.SolverGroup = 1 AND SR.liHdSectionRightsRoleId = ts.SolverGroupRoleId AND SR.liHdSectionRightsHdSectionId = @sectionId) 
		                THEN ts.SolverGroupRoleId 
		                ELSE NULL 
	                END
                FROM vTicketStateLoc AS ts
                LEFT JOIN dbo.tLocalization AS tLoc ON tLoc.sTable = 'TicketState' AND tLoc.sAttribute = 'SolverInstructions' AND tLoc.iRecordId = id 
                    AND tLoc.iLocaleId = (select DefaultLanguageId from tHdSection where iHdSectionId = @sectionId)
                WHERE id = @id AND TicketStateLocaleId = @iLocaleId",
                    new { id = id, iLocaleId = PersonPrincipal.CurrentPerson.LocaleId(), sectionId = sectionId },
                    scope.Transaction, flags: CommandFlags.Buffered, cancellationToken: cancellationToken)
                );
            }
        }

        /// <summary>
        /// Returns null when the state has no row for that locale.
        /// </summary>
        public static string GetStateNameInPreferredLanguage(int ticketStateId, int localeId)
        {
            using (var scope = ConnectionScope.Get())
            {
                return scope.Connection.Query<string>(
                    @"
                SELECT TS.LocalizedState
                FROM vTicketStateLoc TS
                WHERE TS.id = @ticketStateId AND TS.TicketStateLocaleId = @localeId",
                    new { ticketStateId, localeId },
                    scope.Transaction
                ).FirstOrDefault();
            }
        }

        /// <summary>
        /// Uses the LCID of the ticket's section language, or the database default locale when the
        /// section or its language is missing. The state can match by localized or base name, but
        /// it must be a non-removed approval state of the ticket's section type. The method reports
        /// whether the approver template contains the Wrap() form of CommentForApprover.
        /// </summary>
        public static bool IsCommentForApproverEnabledForState(int ticketId, string state)
        {
            string template = null;
            int localeId = tHdSection.GetByTicket(ticketId)?.SectionLanguage()?.LCID ?? tLocale.GetDefaultDbLocaleId();

            using (var scope = ConnectionScope.Get())
            {
                template = scope.Connection.ExecuteScalar<string>(
                    @"select ts.LocalizedMessageForApproverTemplate as template
                    from vTicketStateLoc ts
                    inner
                    join tHdSection s on s.TicketTypeId = ts.TicketTypeId
                    inner join tHdTicket t on t.liHdTicketHdSectionId = s.iHdSectionId
                    where t.iHdTicketId = @ticketId and (ts.LocalizedState = @state or ts.TicketState = @state) and ts.Removed IS NULL and ts.IsApprovalState = 1 and ts.TicketStateLocaleId = @sectionLocaleId",
                    new { ticketId, state, sectionLocaleId = localeId },
                    scope.Transaction
                );

                // ExecuteScalar gives null when no row matches, and the empty string makes
                // Contains return false instead of throwing.
                template ??= string.Empty;
            }

            return template.Contains("CommentForApprover".Wrap());
        }
    }
}
