/*
 * Builds the SQL behind the tickets grid for the signed-in person. It selects tickets with many
 * lookup tables joined in, adds computed display columns and per-ticket relation counts, and joins
 * a per-person rights source. FormatQuery runs the steps in a fixed order: filter detection sets
 * flags and pushes some predicates into the inner select, AddTables reads those flags to pick join
 * types and the rights source, and later expressions refer to the joined aliases.
 * SetWhereParameters supplies the @-values the SQL text uses. When the #rights temp table is
 * chosen, the wrap overrides surround the finished query with statements that create, fill and
 * drop it.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Mimerex.API.Common;
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Models.Tickets;
using Microsoft.AspNetCore.Html;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Rendering;
using Mimerex.API.Utils.SqlBuilder;


namespace Mimerex.WebApp.Models.Grid.Callbacks
{
    /// <summary>
    /// Inherits the inner select builder, _query, _whereParameters and the wrapping steps from
    /// OptimizedSelectCallbackResponse, and fills them with ticket-specific SQL.
    /// </summary>
    public class OptimizedTicketsSelectResponse : OptimizedSelectCallbackResponse
    {
        private const string RightsTempTableCreate = @"
create table #rights (liHdTicketId int not null primary key, Operator int, Solver int, SolverTeam int)
insert #rights (liHdTicketId, Operator, Solver, SolverTeam)
select rights.liHdTicketId, rights.Operator, rights.Solver, rights.SolverTeam
from vHdTicketPersonRead as rights WITH(NOLOCK)
where rights.liPersonId = @curPersonId and rights.liHdTicketId is not null
";

        /// <summary>
        /// Set only in DetectFilters. AddTables reads it to turn the Subscriber join from LEFT into
        /// INNER when optimization is on.
        /// </summary>
        private bool _hasSubscriberFilter; // Option 2: skip extra JOINs when no Subscriber filter
        /// <summary>
        /// Set only in DetectFilters. AddTables reads it to turn the vApprovalAuthority join into
        /// INNER, so only tickets the current person may approve remain.
        /// </summary>
        private bool _hasToApproveFilter;  // Option 2: skip extra JOINs when no ToApprove filter

        /// <summary>
        /// Takes effect only together with WebApp_TicketsGrid_Optimize. In that case AddTables
        /// left-joins vTicketPersonSolvers instead of inner-joining a read-rights source, so the
        /// rights join no longer removes rows.
        /// </summary>
        private bool _canSkipRights; // Option 2+: skip rights/solver JOIN/filter when any solver predicate present

        /// <summary>
        /// Reset and set in AddTables. AddTicketRelations and AddRightsTempTable read it, so
        /// AddTables must run first.
        /// </summary>
        private bool _useRightsTempTable; // when true, rights-filtered #rights temp table is used instead of join on main selects

        public OptimizedTicketsSelectResponse(WebGrid grid)
            : base(grid)
        {
        }

        /// <summary>
        /// This overload also persists the view settings from the callback model; the grid-only
        /// overload does not.
        /// </summary>
        public OptimizedTicketsSelectResponse(CallbackModel model, WebGrid grid)
            : base(model, grid)
        {
            if (UpdateSettings)
            {
                Mimerex.WebApp.TableViewSettings.UpdateSettings(model, grid as Mimerex.WebApp.Models.Tickets.TicketsGrid);
            }
        }

        /// <summary>
        /// Derived classes can return false to keep the constructor from writing view settings.
        /// </summary>
        protected virtual bool UpdateSettings => true;

        /// <summary>
        /// Consulted only when the solver fast path is not taken, because that branch is checked
        /// first in AddTables.
        /// </summary>
        protected virtual bool RightsTempTableEnabled => DbProperty.WebApp_TicketsGrid_RightsTempTable;

        /// <summary>
        /// The single hint name handed to the base class for this query.
        /// </summary>
        protected override IEnumerable<string> QueryHints => new[] { "NO_PERFORMANCE_SPOOL" };

        /// <summary>
        /// Order matters: DetectFilters sets flags and _innerSelect predicates that AddTables
        /// depends on. AddTables sets _useRightsTempTable, which AddTicketRelations reads. Column
        /// expressions refer to aliases such as rights, SBSCRBR, AA and PTD created by AddTables.
        /// </summary>
        protected override void FormatQuery()
        {
            // Must come first: the join types chosen in AddTables depend on the flags set here.
            DetectFilters();

            AddTables();
            AddTicketRelations();
            AddColumnExpressions();

            // Custom columns are added after the fixed expressions, on the same inner select.
            AddCustomColumns(_innerSelect);

            // Predicates added here are appended to any that DetectFilters already placed on
            // _innerSelect.
            SetWhere();
            // Registers every @-parameter the SQL fragments above refer to.
            SetWhereParameters();
        }

        /// <summary>
        /// Scans the active column filters and, for a fixed set of column/value pairs, writes the
        /// matching predicate straight into the inner select or sets a join flag. Each column
        /// matches at most one branch of the else-if chain. Filters on other columns, or other
        /// values on these columns, are not touched here. FormatQuery calls this with no argument,
        /// so no column is skipped.
        /// </summary>
        private void DetectFilters(string? skipColumnName = null)
        {
            // Fast-path check: skip all filter detection if optimization is disabled or no filters are active
            if (!DbProperty.WebApp_TicketsGrid_Optimize || !RequestedView.FilterActive)
            {
                return;
            }

            // Example: a Subscriber column filtered with "1" matches the Subscriber branch. It
            // sets _hasSubscriberFilter and _canSkipRights, and AddTables then inner-joins
            // Subscriber on the current person.
            foreach (Column column in RequestedView.Columns)
            {
                if (string.IsNullOrEmpty(column.Filter))
                {
                    continue;
                }
                // when a column has been removed from the grid or is no longer visible, ensure that its associated filter is also deactivated
                if (column.Definition.DisplayDbColumn == skipColumnName)
                {
                    continue;
                }

                string dbColumn = column.Definition.DisplayDbColumn;
                // "@me" stands for the current person and is matched only for the solver column.
                bool isMe = column.Filter == "@me";
                // A true filter may arrive either bare or quoted, so both spellings are accepted.
                bool isTrue = column.Filter == "1" || column.Filter == "\"1\"";
                // A quoted empty string selects rows where the value is missing; "NOT" plus the
                // quoted empty string, compared case-insensitively, selects rows where it is
                // present.
                bool isNull = column.Filter == "\"\"";
                bool isNotNull = string.Equals(column.Filter, "NOT \"\"", StringComparison.OrdinalIgnoreCase);

                // Option 3: Move filter logic to inner query
                if (dbColumn == "sHdTicketSolverPerson" && isMe)
                {
                    // Move filter to innerSelect instead of adding to _criteria
                    _innerSelect.Where("HDT.[liHdTicketSolverPersonId] = @curPersonId");
                    // A ticket solved by the current person is visible to them, so the read-rights
                    // join may be replaced.
                    _canSkipRights = true;
                }
                else if (dbColumn == "Subscriber" && isTrue)
                {
                    _hasSubscriberFilter = true;
                    _canSkipRights = true;
                    if (!DbProperty.WebApp_TicketsGrid_Optimize)
                    {
                        _innerSelect.Where("SBSCRBR.[PersonId] IS NOT NULL");
                    }
                }
                else if (dbColumn == "ToApprove" && isTrue)
                {
                    _hasToApproveFilter = true;
                    _canSkipRights = true;
                    if (!DbProperty.WebApp_TicketsGrid_Optimize)
                    {
                        _innerSelect.Where("AA.[liApprovalAuthorityPersonId] IS NOT NULL");
                    }
                }
                else if (dbColumn == "TicketPersonOrRequestParticipant" && isTrue)
                {
                    // Move filter to innerSelect instead of adding to _criteria
                    _innerSelect.Where("(HDT.[liHdTicketUserPersonId] = @curPersonId OR TRP.[PersonId] IS NOT NULL)");
                    // The user-or-participant test uses the TRP alias, which AddTables left-joins
                    // on the current person.
                    _canSkipRights = true;
                }
                else if (dbColumn == "ToSolve" && isTrue)
                {
                    // Move filter to innerSelect instead of adding to _criteria
                    _innerSelect.Where(@"
(
    HDT.[dHdTicketRemoved] is null  
    AND HDT.[dHdTicketResolved] is null
    AND HDT.[ClosedDate] IS NULL
    AND
    (
        HDT.[liHdTicketSolverPersonId] = @curPersonId
        OR
        (
            HDT.[liHdTicketSolverPersonId] is null
            AND EXISTS
            (
                select top 1 1 from tRolePerson where liRolePersonPersonId = @curPersonId 
                and liRolePersonRoleId = HDT.[SolverGroupRoleId]
            )
        )
        OR
        (
            HDT.[liHdTicketSolverPersonId] is null
            AND HDT.[SolverGroupRoleId] is null
            AND EXISTS(SELECT 1 FROM vHdSectionOperator WHERE PersonId = @curPersonId AND HdSectionId = HDT.liHdTicketHdSectionId)
        )
    )
)");
                    // Matches tickets that are not removed, resolved or closed and are either
                    // assigned to the person, unassigned with a solver group the person belongs
                    // to, or unassigned with no group in a section the person operates.
                    _canSkipRights = true;
                }
                else if (dbColumn == "TicketAlert" && string.Equals(column.Filter, "NOT \"\"", StringComparison.OrdinalIgnoreCase))
                {
                    // Move filter to innerSelect instead of adding to _criteria
                    _innerSelect.Where("HDT.[TopTicketAlertId] IS NOT NULL");
                }
                else if (dbColumn == "dHdTicketResolved" && isNull)
                {
                    // Move filter to innerSelect instead of adding to _criteria
                    _innerSelect.Where("HDT.[dHdTicketResolved] IS NULL");
                }
                else if (dbColumn == "dHdTicketResolved" && isNotNull)
                {
                    // Move filter to innerSelect instead of adding to _criteria
                    _innerSelect.Where("HDT.[dHdTicketResolved] IS NOT NULL");
                }
                else if (dbColumn == "nWaitingForUserHours" && isNotNull)
                {
                    // Move filter to innerSelect instead of adding to _criteria
                    _innerSelect.Where("HDT.[WaitingActId] IS NOT NULL");
                }
            }
        }

        /// <summary>
        /// Declares the base table and every join of the inner select, including the columns each
        /// join contributes. The last step chooses the rights source, whose columns (Operator,
        /// Solver, SolverTeam) the ToSolve and TicketDisplayed expressions read under the alias
        /// rights.
        /// </summary>
        protected virtual void AddTables()
        {
            // Joins filtered on @curPersonId (SBSCRBR, TRP, PTD, AA, TAG) describe the current
            // person's link to the ticket. Joins filtered on @iLocaleId pick one localized row per
            // lookup.
            _innerSelect
                .From("tHdTicket", "HDT", new[] { "iHdTicketId", "sHdTicket", "mHdTicketNotice", "liHdTicketUserPersonId", "dHdTicket", "sHdTicketGroup",
            "liHdTicketSolverPersonId", "dHdTicketReceived", "dHdTicketResolved", "ClosedDate", "dHdTicketRemoved", "sHdTicketDeviceCode", "sHdTicketUser",
            "sHdTicketUserEmail", "UserEmail2", "sHdTicketUserPhone", "UserPhone2", "sHdTicketUserMobile", "sHdTicketUserOffice", "sHdTicketUserCompany",
            "sHdTicketUserDepartment", "sHdTicketUserWorkPosition", "mHdTicketUserContact", "sHdTicketMessageTag", "sHdTicket sHdTicketForTiles", "iHdTicketSolverOrder",
            "sHdTicketWaitingForEmail", "ApprovalId", "FeedbackComment", "InternalTarget", "InternalTargetDeadline", "LastActionDate dHdTicketLastAct",
            "WorkHours nHdTicketWorkHours", "TravelHours nHdTicketTravelHours", "TravelKm nHdTicketTravelKm" })

                .LeftJoin("tHdSection", "HDS", "HDS.[iHdSectionId] = HDT.[liHdTicketHdSectionId]", new[] { "LibraryIconId SectionIconId", "TileColor", "TileType",
                    "sHdSectionHdTicketCustomWorkflowUrl sHdTicketCustomWorkflowUrl" })
                .LeftJoin("HdSectionLoc", "HDSL", "HDSL.[HdSectionId] = HDS.[iHdSectionId] AND HDSL.[LocaleId] = @iLocaleId", new[] { "HdSection sHdTicketHdSection" })
                .LeftJoin("TicketTypeLoc", "TT", "TT.[TicketTypeId] = HDS.[TicketTypeId] AND TT.[LocaleId] = @iLocaleId", new[] { "TicketType Process" })
                .LeftJoin("tSla", "SLA", "SLA.[iSlaId] = HDT.[liHdTicketSlaId]")
                .LeftJoin("SlaLoc", "SLAL", "SLAL.[SlaId] = SLA.[iSlaId] AND SLAL.[LocaleId] = @iLocaleId", new[] { "Sla sHdTicketSla" })
                .LeftJoin("TicketState", "TS", "TS.[id] = HDT.[TicketStateId]", new[] { "Order TicketStatusOrder", "IsApprovalState IsInApprovalStatus" })
                .LeftJoin("TicketStateLoc", "TSL", "TSL.[TicketStateId] = HDT.[TicketStateId] AND TSL.[LocaleId] = @iLocaleId", new[] { "TicketState" })
                .LeftJoin(@"(
    SELECT DISTINCT TTC.TicketTypeId
    FROM TicketTypeColumn AS TTC
    INNER JOIN tColumn AS C ON C.iColumnId = TTC.ColumnId
    WHERE C.sColumn = 'Priority'
)", "PriorityTTC", "PriorityTTC.[TicketTypeId] = HDS.[TicketTypeId]")
                .Join(DbProperty.WebApp_TicketsGrid_Optimize && _hasSubscriberFilter ? JoinType.Inner : JoinType.Left,
                    "Subscriber", "SBSCRBR", "SBSCRBR.[TicketId] = HDT.[iHdTicketId] AND SBSCRBR.[PersonId] = @curPersonId")
                .LeftJoin("tPerson", "PUSER", "PUSER.[iPersonId] = HDT.[liHdTicketUserPersonId]",
                    new[] { "sPerson sHdTicketUserPerson", "PersonPortraitHash", "sPersonPhone sHdTicketUserPersonPhone", "sPersonMobile sHdTicketUserPersonMobile",
                "sPersonEmail sHdTicketUserPersonEmail", "sPersonOffice sHdTicketUserPersonOffice", "sPersonDepartment sHdTicketUserPersonDepartment" })
                .LeftJoin("tAccount", "UA", "UA.[iAccountId] = PUSER.[liAccountId]", new[] { "sAccount sUserAccount" })
                .LeftJoin("tAccount", "TA", "TA.[iAccountId] = HDT.[RelatedAccountId]", new[] { "sAccount" })
                .LeftJoin("tPerson", "RFP", "RFP.[iPersonId] = HDT.[RequestedForPersonId]",
                    new[] { "iPersonId RequestedForPersonId", "PersonPortraitHash RequestedForPersonPortraitHash" })
                .LeftJoin("tPerson", "PSOLVER", "PSOLVER.[iPersonId] = HDT.[liHdTicketSolverPersonId]",
                    new[] { "sPerson sHdTicketSolverPerson", "PersonPortraitHash SolverPortraitHash", "sPersonPhone sHdTicketSolverPersonPhone", "sPersonMobile sHdTicketSolverPersonMobile",
                "sPersonEmail sHdTicketSolverPersonEmail", "sPersonOffice sHdTicketSolverPersonOffice", "sPersonDepartment sHdTicketSolverPersonDepartment" })
                .LeftJoin("tRole", "RSOLVERGROUP", "RSOLVERGROUP.[iRoleId] = HDT.[SolverGroupRoleId]", new[] { "sRole SolverGroup" })
                .LeftJoin("ColumnValueLoc", "PRI", "PRI.[ColumnValueId] = HDT.[Priority] AND PRI.[LocaleId] = @iLocaleId", new[] { "ColumnValueShort Priority" })
                .LeftJoin("tColumnValue", "PRIO", "PRIO.[iColumnValueId] = HDT.[Priority]", new[] { "nOrder PriorityOrder" })
                .LeftJoin("ColumnValueLoc", "IMP", "IMP.[ColumnValueId] = HDT.[Impact] AND IMP.[LocaleId] = @iLocaleId")
                .LeftJoin("ColumnValueLoc", "URG", "URG.[ColumnValueId] = HDT.[Urgency] AND URG.[LocaleId] = @iLocaleId")
                .LeftJoin("ColumnValueLoc", "FG", "HDT.[FeedbackGeneral] = FG.[ColumnValueId] AND FG.[LocaleId] = @iLocaleId", new[] { "ColumnValue FeedbackGeneral" })
                .LeftJoin("ColumnValueLoc", "FSS", "HDT.[FeedbackSolveSpeed] = FSS.[ColumnValueId] AND FSS.[LocaleId] = @iLocaleId", new[] { "ColumnValue FeedbackSolveSpeed" })
                .LeftJoin("ColumnValueLoc", "FE", "HDT.[FeedbackExpertise] = FE.[ColumnValueId] AND FE.[LocaleId] = @iLocaleId", new[] { "ColumnValue FeedbackExpertise" })
                .LeftJoin("ColumnValueLoc", "FP", "HDT.[FeedbackProfessionality] = FP.[ColumnValueId] AND FP.[LocaleId] = @iLocaleId", new[] { "ColumnValue FeedbackProfessionality" })
                .Join(JoinType.Left, "TicketRequestParticipant", "TRP", "TRP.[TicketId] = HDT.[iHdTicketId] and TRP.[PersonId] = @curPersonId")
                .LeftJoin("vRequestParticipant", "RP", "RP.[TicketId] = HDT.[iHdTicketId]", new[] { "ParticipantCount RequestParticipantCount" })
                .LeftJoin("tPerson", "RPP", "RPP.[iPersonId] = RP.[FirstParticipantPersonId] and RP.[ParticipantCount] = 1", new[] { "sPerson RequestParticipantName" })
                .Join(JoinType.Left, "PersonTicketDisplay", "PTD", "PTD.[TicketId] = HDT.[iHdTicketId] AND PTD.[PersonId] = @curPersonId", new[] { "LastDisplayed", "EventsNotDisplayed" })
                .Join(DbProperty.WebApp_TicketsGrid_Optimize && _hasToApproveFilter ? JoinType.Inner : JoinType.Left,
                    "vApprovalAuthority", "AA", "HDT.[ApprovalId] IS NOT NULL AND AA.[liApprovalAuthorityHdTicketId] = HDT.[iHdTicketId] AND AA.[liApprovalAuthorityPersonId] = @curPersonId")
                .LeftJoin("TicketAlert", "TALE", "TALE.id = HDT.[TopTicketAlertId]", new[] { "SeverityId TicketAlertSeverityId", "Param1" })
                .LeftJoin("TicketAlertTypeLoc", "TATL", "TATL.[TicketAlertTypeId] = TALE.[TicketAlertTypeId] AND TATL.[LocaleId] = @iLocaleId",
                    new[] { "MsgTemplateNoParams", "MsgTemplateParam1" })
                .LeftJoin("TicketAlertSeverityLoc", "TASL", "TASL.[TicketAlertSeverityId] = TALE.[SeverityId] AND TASL.[LocaleId] = @iLocaleId",
                    new[] { "TicketAlertSeverity" })
                .LeftJoin("tOpeningHours", "OH", "SLA.[liOpeningHoursId] = OH.[iOpeningHoursId]", new[] { "ActualOpeningHoursEnd", "NextOpeningHoursStart" })
                .LeftJoin("TicketTag", "TAG", "TAG.[TicketId] = HDT.[iHdTicketId] and TAG.[PersonId] = @curPersonId")
                .LeftJoin("TicketTagType", "TTT", "TTT.[id] = TAG.[TicketTagTypeId]", new[] { "id TicketTagTypeId", "Color TicketTagTypeColor" })
                .LeftJoin("TicketTagTypeLoc", "TTTL", "TTTL.[TicketTagTypeId] = TTT.[id] and TTTL.[LocaleId] = @iLocaleId", new[] { "Name TicketTagTypeName" })
                .LeftJoin(@"
(
    select
        min(id) AS id,
        TicketId,
        count(id) AS cnt
    from TicketNode
    where Removed is null
    group by TicketId
)", "TNMIN", "TNMIN.[TicketId] = HDT.[iHdTicketId]", new[] { "cnt TicketNodeCount" })
                .LeftJoin("TicketNode", "TNMIN2", "TNMIN.[id] = TNMIN2.[id]")
                .LeftJoin("tblNode", "N", "TNMIN2.[NodeId] = N.[intNodeId]", new[] { "lintIconId", "txtName" })
                .LeftJoin("vClassLoc", "C", "N.[lintClassId] = C.[lintClassId] and C.[ClassLocaleId] = @iLocaleId", new[] { "LocalizedText" })
                .LeftJoin("TicketTask", "ttask", "ttask.[TicketId] = HDT.[iHdTicketId] AND ttask.[IsCurrent] = 1", new[] { "Title", "DueDate" })
                .LeftJoin("vHdTicket", "vHdTicket", "vHdTicket.[liHdTicketId] = HDT.[iHdTicketId]", new[] { "SlaPause", "IsNextActionInternalTarget", "IsNextActionCurrentTask", "SlaPausingHours SlaPausedCurrent", "SlaPausedHours SlaPausedTotal", "NextActionStringId" })
                .LeftJoin("StringLoc", "NextActionValue", "NextActionValue.[StringId] = vHdTicket.[NextActionStringId] AND NextActionValue.[LocaleId] = @iLocaleId", new[] { "String" })
                .LeftJoin("tAct", "ASTART", "ASTART.[iActId] = HDT.[liHdTicketStartingActId]", new[] { "mActNotice mHdTicketStartingActNotice" })
                .LeftJoin("tActKind", "SAK", "ASTART.[liActKindId] = SAK.[iActKindId]", new[] { "sActKind StartingActKind" });

            // The fast path requires both the global optimize switch and a solver-type filter
            // found by DetectFilters.
            bool canUseSolverRightFilterFastPath = DbProperty.WebApp_TicketsGrid_Optimize && _canSkipRights;
            // Reset on each call so a previous FormatQuery run cannot leave the temp-table
            // wrapping switched on.
            _useRightsTempTable = false;

            string rightsTableName = "vHdTicketPersonRead";
            string rightsJoinCondition = "rights.[liHdTicketId] = HDT.[iHdTicketId] and rights.[liPersonId] = @curPersonId";
            // The default INNER join on vHdTicketPersonRead for the current person keeps only
            // tickets that person can read.
            JoinType rightsJoinType = JoinType.Inner;

            // Fast path: a LEFT join to vTicketPersonSolvers still supplies the rights columns but
            // drops no rows. Row filtering is left to the predicates DetectFilters added.
            if (canUseSolverRightFilterFastPath)
            {
                rightsTableName = "vTicketPersonSolvers";
                rightsJoinType = JoinType.Left;
            }
            else if (RightsTempTableEnabled)
            {
                // Temp table: #rights is already limited to the current person when
                // AddRightsTempTable fills it, so the join only matches on the ticket id.
                rightsTableName = "#rights"; // temp table name
                rightsJoinCondition = "rights.[liHdTicketId] = HDT.[iHdTicketId]"; //whereParameters already contains @curPersonId, so we can skip it in the condition
                _useRightsTempTable = true;
            }

            // All three sources are joined under the same alias and columns, so later expressions
            // referencing rights.[...] work in each case.
            _innerSelect.Join(rightsJoinType, rightsTableName, "rights", rightsJoinCondition,
                new[] { "Operator SectionMainSolver", "Solver SectionSolver", "SolverTeam TicketSolverOrSectionOperatorManagerSolver" });


        }

        protected virtual void AddTicketRelations(int ticketId = 0, string relationParent = "NULL", string relationLevel = "0")
        {
            // The arrow is shown only when relation browsing is on and the grid is not in tile
            // mode.
            bool showRelationsArrow = _grid.ActiveView.RelationsBrowsing && _grid.DisplayOptions.ShowTiles == false;
            bool relationsColumnsVisible = RelationsStaticModel.RelationsColumnsVisible(_grid.ActiveView);

            // skip the relation LEFT JOIN and its per-row GROUP BY when neither the arrow nor any relation column is requested
            if (!showRelationsArrow && !relationsColumnsVisible)
            {
                // Constant placeholders keep the same output columns when the relation join is
                // skipped.
                _innerSelect
                    .AddExpression("0", "showRelationsArrow")
                    .AddExpression("NULL", "guid")
                    .AddExpression("0", "relationLevel")
                    .AddExpression("NULL", "relationParent");
                return;
            }

            bool showRemoved = _grid.ShowRemoved;
            // Related tickets count only if the current person can read them. The join uses the
            // same rights source that AddTables chose.
            string rightsJoin = _useRightsTempTable ? "inner join #rights r on r.liHdTicketId = relc.RelatedTicketId" : "inner join vHdTicketPersonRead r WITH(NOLOCK) on r.liHdTicketId = relc.RelatedTicketId and r.liPersonId = @curPersonId";

            // Each relation appears twice through UNION ALL, once per end, so both tickets count
            // it. Only the begin side of a type 2 relation counts a child, and an unresolved end
            // ticket also counts as an open child. Example: ticket 5 begins a type 2 relation to
            // unresolved ticket 7 and ends one from ticket 3, giving ChildCount 1, OpenChildCount
            // 1, RelationCount 2 and, with ticketId 0, showRelationsArrow 2.
            string relJoinExpr = $@"
(
    select
        relc.TicketId,
        sum(Child) AS ChildCount,
        sum(ChildUnresolved) AS OpenChildCount,
        sum(Total) AS RelationCount,
        sum(RelationArrow) AS showRelationsArrow 
    from (
            select 
                tr.EndHdTicketId TicketId,
                tr.BeginHdTicketId RelatedTicketId,
                0 Child,
                0 ChildUnresolved,
                1 Total,
                {(ticketId == 0 ? "1" : "case when tr.BeginHdTicketId = @iHdTicketId or tr.EndHdTicketId = @iHdTicketId then 0 else 1 end")} RelationArrow
            from vTicketRelation tr
                {(ticketId == 0 ? "" : "join #t as t2 on t2.id = tr.EndHdTicketId")}
                join tHdTicket bt on bt.iHdTicketId = tr.BeginHdTicketId{(showRemoved ? "" : " and bt.dHdTicketRemoved is null")}
                join tHdTicket et on et.iHdTicketId = tr.EndHdTicketId{(showRemoved ? "" : " and et.dHdTicketRemoved is null")}

            union all

            select 
                tr.BeginHdTicketId TicketId,
                tr.EndHdTicketId RelatedTicketId,
                case when TicketRelationTypeId = 2 then 1 else 0 end Child,
                case when TicketRelationTypeId = 2 and t.dHdTicketResolved is null then 1 else 0 end ChildUnresolved,
                1 Total,
                {(ticketId == 0 ? "1" : "case when tr.BeginHdTicketId = @iHdTicketId or tr.EndHdTicketId = @iHdTicketId then 0 else 1 end")} RelationArrow
            from vTicketRelation tr
                {(ticketId == 0 ? "" : "join #t as t2 on t2.id = tr.BeginHdTicketId")}
                join tHdTicket t on t.iHdTicketId = tr.EndHdTicketId{(showRemoved ? "" : " and t.dHdTicketRemoved is null")}
                join tHdTicket tb on tb.iHdTicketId = tr.BeginHdTicketId{(showRemoved ? "" : " and tb.dHdTicketRemoved is null")}
        ) AS relc
        {rightsJoin}
    group by relc.TicketId
)
";

            // The derived table is grouped by ticket, so the LEFT join adds at most one row per
            // ticket. Tickets without relations get NULL counts.
            _innerSelect
                .LeftJoin(relJoinExpr, "rel", "rel.[TicketId] = HDT.[iHdTicketId]", new[] { "ChildCount", "RelationCount", "OpenChildCount", "showRelationsArrow" })
                .AddExpression("NEWID()", "guid")
                .AddExpression(relationLevel, "relationLevel")
                .AddExpression(relationParent, "relationParent");
        }

        protected virtual void AddColumnExpressions()
        {
            // RequestedForName uses the requested-for person's name unless that person is the
            // guest person. A NULL RequestedForPersonId makes the comparison unknown, so the
            // stored ticket user name is used.
            _innerSelect.AddExpression(
@"case
    when HDT.[RequestedForPersonId] != (SELECT TOP 1 iPersonId FROM tPerson WHERE bPersonGuest = 1) then RFP.[sPerson]
    else HDT.[sHdTicketUser]
end", "RequestedForName")
                
                .AddExpression(
@"CASE
    WHEN vHdTicket.[IsSlaPaused] = 1 THEN NULL
    WHEN vHdTicket.[SlaPause] = 1 THEN HDT.[ShiftedDeadline]
    ELSE HDT.[dHdTicketDeadline]
END", "dHdTicketDeadline")
                
                .AddExpression(
@"CASE
    WHEN CHARINDEX('/', HDSL.[HdSection]) >= 1 THEN LEFT(HDSL.[HdSection], (CHARINDEX('/', HDSL.[HdSection]) - 1))
    ELSE HDSL.HdSection
END", "sTopSection")
                
                .AddExpression(
@"ISNULL((CASE
    WHEN EXISTS (
        SELECT 1
        FROM TicketTypeColumn AS TTC
        INNER JOIN tColumn AS C ON C.iColumnId = TTC.ColumnId AND C.sColumn = 'RelatedAccountId'
        WHERE HDS.[TicketTypeId] = TTC.TicketTypeId
        )
        THEN TA.[sAccount]
    WHEN (HDT.[liHdTicketUserPersonId] IS NULL) OR (PUSER.[bPersonGuest] = 1) OR (PUSER.[bPersonShared] = 1)
        THEN HDT.[sHdTicketUserCompany]
    ELSE UA.[sAccount]
END), '')", "RelatedAccount")
                
                .AddExpression("CAST(CASE WHEN SBSCRBR.[PersonId] IS NULL THEN 0 ELSE 1 END AS BIT)", "Subscriber")
                
                // HasPriority: uses PriorityTTC subquery created in AddTables()
                // PriorityTTC has SELECT DISTINCT, so LEFT JOIN cannot multiply rows
                .AddExpression("CAST(CASE WHEN PriorityTTC.[TicketTypeId] IS NOT NULL THEN 1 ELSE 0 END AS BIT)", "HasPriority")
                
                .AddExpression("cast(IMP.[ColumnValue] as nvarchar(32))", "Impact")
                .AddExpression("cast(URG.[ColumnValue] as nvarchar(32))", "Urgency")
                .AddExpression("cast(case WHEN (HDT.[liHdTicketUserPersonId] = @curPersonId OR TRP.[PersonId] IS NOT NULL) then 1 else 0 END as bit)", "TicketPersonOrRequestParticipant")
                .AddExpression("@HaveAnySectionAnyRole", "HaveAnySectionAnyRole")
                .AddExpression("case when HDT.[iHdTicketSolverOrder] is null then 1 else 0 end", "iHdTicketSolverOrderAux")
                .AddExpression("CAST(CASE WHEN AA.[liApprovalAuthorityPersonId] IS NULL THEN 0 ELSE 1 END as bit)", "ToApprove")
                
                .AddExpression(
@"CASE WHEN TALE.[Param1] IS NULL THEN TATL.[MsgTemplateNoParams] ELSE REPLACE(TATL.[MsgTemplateParam1], '$1', TALE.[Param1]) END", "TicketAlert")
                
                .AddExpression(
@"HDT.[SumOfAllOpeningHoursIntervalsToCurrentTarget] +
CASE
    WHEN vHdTicket.[IsNextActionInternalTarget] = 1 OR vHdTicket.[IsNextActionCurrentTask] = 1
    THEN CAST(CASE
        WHEN GETUTCDATE() < OH.[ActualOpeningHoursEnd] THEN OH.[ActualOpeningHoursEnd] - GETUTCDATE()
        WHEN GETUTCDATE() > OH.[NextOpeningHoursStart] THEN OH.[NextOpeningHoursStart] - GETUTCDATE()
        ELSE 0
    END AS FLOAT) * 24.0
    ELSE CASE
        WHEN HDT.[NextActionDeadline] IS NOT NULL
        THEN CAST(CASE
            WHEN GETUTCDATE() < OH.[ActualOpeningHoursEnd] THEN OH.[ActualOpeningHoursEnd] - GETUTCDATE()
            WHEN GETUTCDATE() > OH.[NextOpeningHoursStart] THEN OH.[NextOpeningHoursStart] - GETUTCDATE()
            ELSE 0
    END AS FLOAT) * 24.0 + CASE WHEN vHdTicket.[SlaPause] = 1 THEN ISNULL(HDT.[SlaPausedHours], 0) + ISNULL(vHdTicket.[SlaPausingHours], 0) ELSE 0 END
    ELSE NULL
    END 
END
", "NextActionDeadlineHoursLeft")
                
                .AddExpression(
@"CASE WHEN vHdTicket.[IsNextActionInternalTarget] = 1 THEN HDT.[InternalTarget] 
                                  WHEN vHdTicket.[IsNextActionCurrentTask] = 1 THEN ttask.[Title] 
                                  ELSE NextActionValue.[String] END", "NextAction")
                
                .AddExpression(
@"CASE
    WHEN vHdTicket.[IsNextActionInternalTarget] = 0 AND vHdTicket.[IsNextActionCurrentTask] = 0 AND NextActionValue.[String] IS NULL THEN NULL
    WHEN vHdTicket.[IsNextActionInternalTarget] = 1 THEN HDT.[InternalTargetDeadline]
    WHEN vHdTicket.[IsNextActionCurrentTask] = 1 THEN ttask.[DueDate]
    WHEN vHdTicket.[IsSlaPaused] = 1 THEN NULL 
    WHEN vHdTicket.[SlaPause] = 1 AND (SLA.[nSlaReactionHours] IS NULL OR HDT.[FirstReactionActId] IS NOT NULL) THEN HDT.[ShiftedDeadline]
    WHEN vHdTicket.[SlaPause] = 1 AND (SLA.[nSlaReactionHours] IS NOT NULL OR HDT.[FirstReactionActId] IS NULL) THEN HDT.[ShiftedFirstReactionDeadline]
    ELSE HDT.[NextActionDeadline]
END", "NextActionDeadline")
                
                .AddExpression("CAST(vHdTicket.[IsSlaPaused] AS BIT)", "IsSlaPaused")
                .AddExpression("ROUND(vHdTicket.[nWaitingForUserHours], 2)", "nWaitingForUserHours")
                .AddExpression("ROUND(vHdTicket.[nWaitedForUserHours], 2)", "nWaitedForUserHours")
                .AddExpression("ROUND(vHdTicket.[nOpenTimeHours], 2)", "nOpenTimeHours")
                .AddExpression("ROUND(vHdTicket.[nOpenTimeWithoutWaitingHours], 2)", "nOpenTimeWithoutWaitingHours")
                .AddExpression("C.[LocalizedText] + ' ' + N.[txtName] + (case when TNMIN.[cnt] < 2 then '' else ';...(+' + CAST(TNMIN.[cnt] - 1 as nvarchar(8)) + ')' end)", "Objects")
                .AddExpression("''", "sHdTicketIcon")
                .AddExpression(
@"
CASE 
    WHEN HDT.[dHdTicketResolved] IS NULL THEN 
        CASE
            WHEN vHdTicket.[IsSlaPaused] = 1 THEN 12
            WHEN GETUTCDATE() > 
                CASE
                    WHEN vHdTicket.[SlaPause] = 1 AND (SLA.[nSlaReactionHours] IS NULL OR HDT.[FirstReactionActId] IS NOT NULL) THEN HDT.[ShiftedDeadline]
                    ELSE HDT.[NextActionDeadline]
                END THEN 1 
            WHEN HDT.[dHdTicketDeadline] IS NULL AND HDT.[liHdTicketSolverPersonId] IS NULL THEN 2 
            WHEN HDT.[liHdTicketSolverPersonId] IS NULL THEN 3 
            WHEN HDT.[dHdTicketDeadline] IS NULL THEN 4 
            ELSE 9
        END
    WHEN HDT.[ClosedDate] IS NULL THEN 10
    ELSE 11
END", "iIconOrder")
                .AddExpression(
@"
CASE
    WHEN TS.[TicketStateBehaviorId] = 3 OR TS.[TicketStateBehaviorId] = 11 THEN
        CASE
            WHEN HDT.[dHdTicketResolved] IS NULL THEN 1
            ELSE 0
        END
    WHEN TS.[TransitToAllStates] = 1 THEN 1
    WHEN TS.[IsApprovalState] = 1 THEN
    (
        SELECT COUNT(TS2.id) AS count 
        FROM TicketState AS TS2 
        WHERE 
            TS2.id in (TS.[OnApprovalStateId], TS.[OnRejectedStateId], TS.[OnCanceledStateId], TS.[OnExpiredStateId]) 
            AND TS2.TicketStateBehaviorId = 3 AND TS2.Removed IS NULL
    )
    ELSE
    (
        SELECT COUNT(TSR2.id) AS count
        FROM TicketStateRelation AS TSR2
        WHERE 
            TSR2.BeginTicketStateId = TS.[id]
            AND TSR2.EndTicketStateId =
            (
                SELECT TS3.id
                FROM TicketState AS TS3 
                WHERE
                    TS3.TicketTypeId = TS.[TicketTypeId]
                    AND TS3.TicketStateBehaviorId = 3 AND TS3.Removed IS NULL
            )
    )
END", "CanBeResolved")
                .AddExpression("DATEADD(dd, HDS.[nHdSectionUserReopenDays], HDT.[dHdTicketResolved])", "TimeForReopenByUserTo")
                .AddExpression("@curPersonId", "iCurrentPersonId")
                .AddExpression(@"cast(case
    when HDT.[dHdTicketRemoved] is null and HDT.[dHdTicketResolved] is null 
        and
        (
            (rights.[Operator] = 1 and HDT.[liHdTicketSolverPersonId] is null and HDT.[SolverGroupRoleId] is null) 
            or HDT.[liHdTicketSolverPersonId] = @curPersonId
            or
            (
                HDT.[SolverGroupRoleId] is not null 
                and exists(
                    select 1
                    from tRolePerson where liRolePersonPersonId = @curPersonId 
                    and liRolePersonRoleId = HDT.SolverGroupRoleId
                )
                and (HDT.[liHdTicketSolverPersonId] is null or HDT.[liHdTicketSolverPersonId]=@curPersonId)
            )
        )
    then 1
    else 0
end as bit)", "ToSolve")
                .AddExpression("vHdTicket.[nOpenTimeHours] - vHdTicket.[SlaPausedHours]", "OpenedWithoutSlaPause");


            // inject default NULL when RelationName is not yet part of the select
            var existing = _innerSelect.GetColumnByAlias("RelationName");
            // GetColumnByAlias returns null when no column with that alias was added yet.
            if (existing == null)
            {
                _innerSelect.AddExpression("NULL", "RelationName");
            }

            // TicketDisplayed and TicketMarkBehavior are added last and depend on the current
            // user's setting.
            AddTicketMarkBehaviorExpressions();
        }

        private void AddTicketMarkBehaviorExpressions()
        {
            // The stored setting value is cast to the enum; values matching neither named mode
            // fall to the NULL branch.
            TicketsGrid.TicketMarkBehavior ticketMarkBehavior = (TicketsGrid.TicketMarkBehavior)CurrentUserSettings.TicketMarkBehavior.Value;
            if (ticketMarkBehavior == TicketsGrid.TicketMarkBehavior.eTicketMarkBehaviorTODO)
            {
                // Without a PersonTicketDisplay row for the person, ISNULL supplies 1 before the
                // bitwise negation.
                _innerSelect.AddExpression(@"
CASE
    WHEN (HDT.[dHdTicketRemoved] is null and HDT.[ApprovalId] is null and HDT.[dHdTicketResolved] is null and 
            ((rights.[Operator] = 1 and HDT.[liHdTicketSolverPersonId] is null) or HDT.[liHdTicketSolverPersonId] = @curPersonId
            or (HDT.[liHdTicketSolverPersonId] is null and HDT.[SolverGroupRoleId] is not null and exists(select 1 from tRolePerson where liRolePersonPersonId = @curPersonId and liRolePersonRoleId = HDT.[SolverGroupRoleId]))
            ))
            OR AA.[liApprovalAuthorityPersonId] IS NOT NULL OR SBSCRBR.[PersonId] IS NOT NULL OR HDT.[liHdTicketUserPersonId] = @curPersonId 
            OR EXISTS(SELECT PersonId FROM TicketRequestParticipant where TicketId = HDT.[iHdTicketId] and PersonId = @curPersonId)
        THEN ~ISNULL(PTD.[EventsNotDisplayed], 1)
    ELSE NULL
END
", "TicketDisplayed");
            }
            else if (ticketMarkBehavior == TicketsGrid.TicketMarkBehavior.eTicketMarkBehaviorAll)
            {
                _innerSelect.AddExpression("~ISNULL(PTD.[EventsNotDisplayed], 1)", "TicketDisplayed");
            }
            else
            {
                _innerSelect.AddExpression("NULL", "TicketDisplayed");
            }

            // Echoes the parameter so each row carries the behavior the expression was built for.
            _innerSelect.AddExpression("@TicketMarkBehavior", "TicketMarkBehavior");
        }

        /// <summary>
        /// Adds the predicates that always apply to the inner select: the removed filter and the
        /// archive window.
        /// </summary>
        protected virtual void SetWhere()
        {
            // helpdesk 133857 - zapsani filtru do inner query, zbytecne se objekty spojuji cele, muze to byt extremne pomale, kdyz je treba to nejpre bbude scanovat primarni klic tabulky 
            if (!_grid.ShowRemoved)
            {
                // Applied only when the grid does not show removed tickets.
                _innerSelect.Where("HDT.[dHdTicketRemoved] IS NULL");
            }

            // Stored in the inherited field. Zero or a negative value disables the archive window.
            _archiveMonths = DbProperty.ServiceDesk_RequestArchiveMonths;
            if (_archiveFromModel == false && _archiveMonths > 0)
            {
                // Example: with 12 months, only tickets closed within the last 12 months from now
                // (UTC) or not closed at all remain. The predicate is skipped when the archive
                // setting came from the model.
                _innerSelect.Where($"(HDT.[ClosedDate] > DATEADD(MONTH, -{_archiveMonths}, GETUTCDATE()) OR HDT.[ClosedDate] IS NULL)");
            }
        }

        /// <summary>
        /// The base builds the final _query first; the temp-table statements are then wrapped
        /// around that finished text.
        /// </summary>
        protected override void WrapQuery()
        {
            base.WrapQuery();
            AddRightsTempTable();
        }

        /// <summary>
        /// Applies the same #rights wrapping to the possible-values query, since it reuses the
        /// inner select that may join #rights.
        /// </summary>
        protected override void WrapQueryForPossibleValues()
        {
            base.WrapQueryForPossibleValues();
            AddRightsTempTable();
        }

        protected void AddRightsTempTable()
        {
            if (!_useRightsTempTable)
            {
                return;
            }

            // Rows with a NULL ticket id are excluded because the liHdTicketId column is declared
            // not null and is the primary key.
            _query = @"
create table #rights (liHdTicketId int not null primary key, Operator int, Solver int, SolverTeam int)
insert #rights (liHdTicketId, Operator, Solver, SolverTeam)
select rights.liHdTicketId, rights.Operator, rights.Solver, rights.SolverTeam
from vHdTicketPersonRead as rights WITH(NOLOCK)
where rights.liPersonId = @curPersonId and rights.liHdTicketId is not null

" + _query + @"

drop table #rights
";
        }

        /// <summary>
        /// Binds every parameter the generated SQL refers to, using the current person's id, locale
        /// and role summary, the grid's ShowRemoved flag and the user's mark-behavior setting.
        /// </summary>
        protected virtual void SetWhereParameters()
        {
            var person = PersonPrincipal.CurrentPerson;

            // @curPersonId is used by the person-specific joins, the filter predicates and the
            // #rights fill statement.
            _whereParameters.Add("curPersonId", person.iPersonId, DbType.Int32);
            _whereParameters.Add("showRemoved", _grid.ShowRemoved, DbType.Boolean);
            _whereParameters.Add("iLocaleId", person.LocaleId(), DbType.Int32);
            _whereParameters.Add("TicketMarkBehavior", CurrentUserSettings.TicketMarkBehavior.Value, DbType.Int32);
            _whereParameters.Add("HaveAnySectionAnyRole", person.HaveAnySectionAnyRole(), DbType.Boolean);
        }
    }
}
