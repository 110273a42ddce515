/*
 * Builds the SQL Server text for a grid of tHdTicket rows and fills in its relation placeholders.
 * BaseQuery returns a select that still contains [$...$] marks. QueryForTable returns that text
 * unchanged. QueryForRows first renames the browsing and join marks to their row variants, then
 * resolves all relation marks through ReplaceRelationsMarksInQuery. That method picks among the
 * static SQL fragments in the private fields, based on whether relation browsing is on and whether
 * any relation count column is visible. GetCustomViewParameters reads one result row back by its
 * column aliases and turns it into a custom view parameter set.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Mimerex.WebApp.Models.Grid.Callbacks
{
    public class RelationsStaticModel
    {
        /// <summary>
        /// Browsing columns for the top level: the arrow count comes from the rel join, each row
        /// gets a fresh NEWID() guid, level 0 and no parent. The trailing comma is required because
        /// the fragment sits in the middle of the select list, just ahead of CanBeResolved.
        /// </summary>
        private static string _relationsBrowsingEnabled = @"
rel.RelationArrowCnt as showRelationsArrow,
NEWID() as guid,
0 AS relationLevel,
null as relationParent,";

        /// <summary>
        /// Same four aliases as the enabled fragment, but as constants, so the result shape does
        /// not change when browsing is off and no rel join is present. The constant 0 for
        /// showRelationsArrow makes GetCustomViewParameters report relationsBrowsing as false.
        /// </summary>
        private static string _relationsBrowsingDisabled = @"
0 AS showRelationsArrow,
null as guid,
0 AS relationLevel,
null as relationParent,";

        private static string _relationsBrowsingRowsSelect = @"
    rel.RelationArrowCnt  as showRelationsArrow,
    NEWID() as guid,
    @parentGuid as relationParent,
    @relationLevel as relationLevel,";

        /// <summary>
        /// Count columns read from the rel alias; they resolve only when the relations join is also
        /// in the query, which ReplaceRelationsMarksInQuery ensures by inserting the join whenever
        /// these columns are visible.
        /// </summary>
        private static string _relationsSelectQuery = @"rel.ChildCnt as ChildCount,
    rel.TotalCnt as RelationCount,
    rel.ChildUnresolvedCnt as OpenChildCount,";

        /// <summary>
        /// NULL columns with the same aliases as the count fragment, for a select carrying a
        /// [$Relations_nullSelect$] mark; BaseQuery has no such mark, so this only affects other
        /// query text passed to ReplaceRelationsMarksInQuery.
        /// </summary>
        private static string _relationsNullSelectQuery = @"NULL AS ChildCount,
	NULL AS RelationCount,
	NULL AS OpenChildCount,";

        private static string _relationsJoinQuery = @"LEFT JOIN (
		select 
			relc.TicketId,
			sum(Child) ChildCnt,
			sum(ChildUnresolved) ChildUnresolvedCnt,
			sum(Total) TotalCnt,
            sum(RelationArrow) RelationArrowCnt 
		from (
				select 
					tr.EndHdTicketId TicketId,
					tr.BeginHdTicketId RelatedTicketId,
					0 Child,
					0 ChildUnresolved,
					1 Total,
				    case when tr.BeginHdTicketId = @iHdTicketId or tr.EndHdTicketId = @iHdTicketId  then 0 else 1 end RelationArrow
				from vTicketRelation tr
                    join tHdTicket bt on bt.iHdTicketId = tr.BeginHdTicketId and (bt.dHdTicketRemoved is null or @showRemoved=1)
				    join tHdTicket et on et.iHdTicketId = tr.EndHdTicketId and (et.dHdTicketRemoved is null or @showRemoved=1)

				union all

				select 
					tr.BeginHdTicketId TicketId,
					tr.EndHdTicketId RelatedTicketId,
					case when TicketRelationTypeId=2 then 1 else 0 end Child,
					case when TicketRelationTypeId=2 and t.dHdTicketResolved is null then 1 else 0 end ChildUnresolved,
					1 Total,
                    case when tr.BeginHdTicketId = @iHdTicketId or tr.EndHdTicketId = @iHdTicketId  then 0 else 1 end RelationArrow
				from vTicketRelation tr
					join tHdTicket t on t.iHdTicketId=tr.EndHdTicketId and (t.dHdTicketRemoved is null or @showRemoved=1)
					join tHdTicket tb on tb.iHdTicketId=tr.BeginHdTicketId and (tb.dHdTicketRemoved is null or @showRemoved=1)
			) relc
			join vHdTicketPersonRead r WITH(NOLOCK) on r.liHdTicketId=relc.RelatedTicketId and r.liPersonId=@curPersonId
		group by relc.TicketId
) rel on rel.TicketId=HDT.iHdTicketId";

        public static string QueryForRows(string selectCustomColumns)
        {
            var query = BaseQuery(selectCustomColumns);

            // The generic marks are renamed before filling; if ReplaceRelationsMarksInQuery ran
            // first it would fill them with the top-level fragments and these renames would then
            // match nothing.
            query = query.Replace("[$Relations_browsing$]", "[$Relations_browsing_rows$]");
            query = query.Replace("[$Relations_join$]", "[$Relations_join_rows$]");

            // Both flags are passed as true, so row queries always carry the count columns and the
            // parameterised join, whatever the view shows.
            query = ReplaceRelationsMarksInQuery(query, true, true);

            return query;
        }

        /// <summary>
        /// True if any one of the three aliases produced by _relationsSelectQuery is a visible
        /// column; these names have to stay in step with that fragment.
        /// </summary>
        public static bool RelationsColumnsVisible(View view)
        {
            return view.IsColumnVisible("ChildCount") || view.IsColumnVisible("RelationCount") || view.IsColumnVisible("OpenChildCount");
        }

        /// <summary>
        /// Fills no marks, so the returned text still holds [$...$] placeholders and is not valid
        /// SQL until they are replaced.
        /// </summary>
        public static string QueryForTable(string selectCustomColumns)
        {
            return BaseQuery(selectCustomColumns);
        }

        /// <summary>
        /// Fills the relation and browsing marks by plain string replacement, which hits every
        /// occurrence and leaves all other [$...$] marks untouched. A null relationsBrowsing counts
        /// as disabled. The join is inserted when either the count columns or browsing are needed,
        /// since both select fragments read from rel.
        /// </summary>
        public static string ReplaceRelationsMarksInQuery(string query, bool? relationsBrowsing, bool relationsColumnsVisible)
        {
            var browsingEnabled = relationsBrowsing.HasValue && relationsBrowsing.Value;

            //Relations count
            query = query.Replace("[$Relations_select$]", relationsColumnsVisible ? _relationsSelectQuery : string.Empty);
            // Columns visible gives the NULL placeholders; otherwise the mark is removed, so the
            // trailing comma inside the fragment is the only separator this mark contributes.
            query = query.Replace("[$Relations_nullSelect$]", relationsColumnsVisible ? _relationsNullSelectQuery : string.Empty);
            // At table level @iHdTicketId becomes the literal 0, and only in the join fragment.
            // The RelationArrow test then reads begin = 0 or end = 0, so every relation whose ids
            // are not 0 adds 1: a row related to two readable rows gets RelationArrowCnt 2. The
            // @iHdTicketId in BaseQuery's own tr join stays a parameter.
            query = query.Replace("[$Relations_join$]", (relationsColumnsVisible || browsingEnabled) ? _relationsJoinQuery.Replace("@iHdTicketId", "0") : string.Empty);
            // The row variant keeps @iHdTicketId, so relations touching that row add 0. For
            // example, a row linked to the @iHdTicketId row and to one other readable row gets
            // RelationArrowCnt 1.
            query = query.Replace("[$Relations_join_rows$]", (relationsColumnsVisible || browsingEnabled) ? _relationsJoinQuery : string.Empty);

            //Browsing
            query = query.Replace("[$Relations_browsing_rows$]", _relationsBrowsingRowsSelect);
            // The null browsing mark always gets the disabled constants, whatever the flags.
            query = query.Replace("[$Relations_browsing_null$]", _relationsBrowsingDisabled);
            // With browsing off, the disabled fragment keeps the same four aliases without
            // referring to rel, which may be absent.
            query = query.Replace("[$Relations_browsing$]", browsingEnabled ? _relationsBrowsingEnabled : _relationsBrowsingDisabled);

            return query;
        }

        public static string BaseQuery(string selectCustomColumns)
        {
            // With OptimizeGrids set, the core joins become LEFT joins and the rights view is
            // joined last, filtered by rights.liHdTicketId is not null. Otherwise everything is
            // INNER joined, which also drops rows lacking a section, SLA, state or person. Values:
            // iIconOrder is 12 when unresolved and SLA-paused, 1 past the current deadline, 10
            // resolved but unclosed, 11 closed. sTopSection maps 'A/B/C' to 'A'. Three linked
            // nodes append ';...(+2)'. NextActionDeadlineHoursLeft casts datetime differences to
            // float days and multiplies by 24.
            return $@"select 
    tr.Relation as RelationName,tr.TrId,
    HDT.iHdTicketId,
	HDT.sHdTicket,
	HDT.mHdTicketNotice,
	HDT.liHdTicketUserPersonId,
	HDT.dHdTicket,
    rights.Operator SectionMainSolver,
    cast(case WHEN (HDT.liHdTicketUserPersonId = @curPersonId OR TRP.PersonId IS NOT NULL) then 1 else 0 END as bit) TicketPersonOrRequestParticipant,
    RPP.sPerson as RequestParticipantName,
    RP.ParticipantCount as RequestParticipantCount,
    rights.Solver SectionSolver,
    rights.SolverTeam TicketSolverOrSectionOperatorManagerSolver,   
	CASE WHEN vHdTicket.IsSlaPaused = 1 THEN NULL 
        WHEN vHdTicket.SlaPause = 1 THEN HDT.ShiftedDeadline
		ELSE HDT.dHdTicketDeadline END AS dHdTicketDeadline,
	TSL.TicketState,
    TS.[Order] TicketStatusOrder,
    TS.IsApprovalState IsInApprovalStatus,
    HasPriority = CAST(CASE WHEN PriorityTTC.TicketTypeId IS NOT NULL THEN 1 ELSE 0 END AS BIT),
	HDT.sHdTicketGroup,
	HDT.liHdTicketSolverPersonId,
	HDT.dHdTicketReceived,
	HDT.dHdTicketResolved,
    HDT.ClosedDate,
	HDT.dHdTicketRemoved,
	HDT.sHdTicketDeviceCode,
	HDT.sHdTicketUser,
	HDT.sHdTicketUserEmail,
	HDT.UserEmail2,
	HDT.sHdTicketUserPhone,
	HDT.UserPhone2,
	HDT.sHdTicketUserMobile,
	HDT.sHdTicketUserOffice,
	HDT.sHdTicketUserCompany,
	HDT.sHdTicketUserDepartment,
	HDT.sHdTicketUserWorkPosition,
	HDT.mHdTicketUserContact,
	PRI.ColumnValueShort [Priority],
	PRIO.nOrder PriorityOrder,
	HDT.iHdTicketSolverOrder,
	HDT.sHdTicketWaitingForEmail,
	HDT.ApprovalId,
    FG.ColumnValue AS FeedbackGeneral,
    FSS.ColumnValue AS FeedbackSolveSpeed,
	FE.ColumnValue AS FeedbackExpertise,
	FP.ColumnValue AS FeedbackProfessionality,
	HDT.FeedbackComment,
	CASE WHEN @TicketMarkBehavior = 0 THEN NULL
         WHEN @TicketMarkBehavior = 1 OR @TicketMarkBehavior is null THEN 
              CASE WHEN (HDT.dHdTicketRemoved is null and HDT.ApprovalId is null and HDT.dHdTicketResolved is null and 
                         ((rights.Operator = 1 and HDT.liHdTicketSolverPersonId is null) or HDT.liHdTicketSolverPersonId=@curPersonId
                            or (HDT.liHdTicketSolverPersonId is null and HDT.SolverGroupRoleId is not null and exists(select top 1 1 from tRolePerson where liRolePersonPersonId = @curPersonId and liRolePersonRoleId = HDT.SolverGroupRoleId))
                         ))
                         OR AA.liApprovalAuthorityPersonId IS NOT NULL OR SBSCRBR.PersonId IS NOT NULL OR HDT.liHdTicketUserPersonId = @curPersonId 
						 OR TRP.PersonId IS NOT NULL THEN ~ISNULL(PTD.EventsNotDisplayed,1)
                   ELSE NULL
              END
         ELSE ~ISNULL(PTD.EventsNotDisplayed,1)
    END AS TicketDisplayed,
    TicketMarkBehavior = @TicketMarkBehavior,
    HaveAnySectionAnyRole = @HaveAnySectionAnyRole,
	case when iHdTicketSolverOrder is null then 1 else 0 end as iHdTicketSolverOrderAux,
	HDSL.HdSection AS sHdTicketHdSection,
    HDT.sHdTicketMessageTag,
    HDT.sHdTicket sHdTicketForTiles,
    HDS.LibraryIconId SectionIconId,
    HDS.TileColor,
    HDS.TileType,
	HDS.sHdSectionHdTicketCustomWorkflowUrl AS sHdTicketCustomWorkflowUrl,
	sTopSection =
		CASE WHEN CHARINDEX('/',HDSL.HdSection) >= 1 THEN
			LEFT(HDSL.HdSection, (CHARINDEX('/', HDSL.HdSection) - 1))
		ELSE 
			HDSL.HdSection
		END,
	SLAL.Sla AS sHdTicketSla,
	PUSER.sPerson AS sHdTicketUserPerson,
	PUSER.PersonPortraitHash AS PersonPortraitHash,
	PUSER.sPersonPhone AS sHdTicketUserPersonPhone,
	PUSER.sPersonMobile AS sHdTicketUserPersonMobile,
	PUSER.sPersonEmail AS sHdTicketUserPersonEmail,
	PUSER.sPersonOffice AS sHdTicketUserPersonOffice,
	PUSER.sPersonDepartment AS sHdTicketUserPersonDepartment,
	PSOLVER.sPerson AS sHdTicketSolverPerson,
    PSOLVER.PersonPortraitHash AS SolverPortraitHash,
	PSOLVER.sPersonPhone AS sHdTicketSolverPersonPhone,
	PSOLVER.sPersonMobile AS sHdTicketSolverPersonMobile,
	PSOLVER.sPersonEmail AS sHdTicketSolverPersonEmail,
	PSOLVER.sPersonOffice AS sHdTicketSolverPersonOffice,
	PSOLVER.sPersonDepartment AS sHdTicketSolverPersonDepartment,
    RSOLVERGROUP.sRole AS SolverGroup,
	ASTART.mActNotice AS mHdTicketStartingActNotice,
	WorkHours as nHdTicketWorkHours,
	TravelHours as nHdTicketTravelHours,
	TravelKm as nHdTicketTravelKm,
	C.LocalizedText + ' ' + N.txtName + (case when TNMIN.cnt < 2 then '' else ';...(+' + CAST(TNMIN.cnt - 1 as nvarchar(8)) + ')' end) as Objects,
    N.lintIconId,
	UA.sAccount sUserAccount,
    HDT.InternalTarget,
    HDT.InternalTargetDeadline,
	NextAction = CASE WHEN vHdTicket.IsNextActionInternalTarget = 1 THEN HDT.InternalTarget
                    WHEN vHdTicket.IsNextActionCurrentTask = 1 THEN ttask.Title
                    ELSE NextActionValue.String END,
	NextActionDeadlineHoursLeft = HDT.SumOfAllOpeningHoursIntervalsToCurrentTarget +
		CASE WHEN vHdTicket.IsNextActionInternalTarget = 1 OR vHdTicket.IsNextActionCurrentTask = 1
			THEN CAST(CASE WHEN GETUTCDATE() < ActualOpeningHoursEnd THEN ActualOpeningHoursEnd - GETUTCDATE()
						WHEN GETUTCDATE() > NextOpeningHoursStart THEN NextOpeningHoursStart - GETUTCDATE()
						ELSE 0
					END AS FLOAT) * 24.0
			ELSE CASE WHEN HDT.NextActionDeadline IS NOT NULL
					THEN CAST(CASE WHEN GETUTCDATE() < ActualOpeningHoursEnd THEN ActualOpeningHoursEnd - GETUTCDATE()					
								WHEN GETUTCDATE() > NextOpeningHoursStart THEN NextOpeningHoursStart - GETUTCDATE()
								ELSE 0	
							END AS FLOAT) * 24.0 + CASE WHEN SlaPause = 1 THEN ISNULL(HDT.SlaPausedHours,0) + ISNULL(SlaPausingHours,0) ELSE 0 END
					ELSE NULL
			END
		END,
    CAST (vHdTicket.IsSlaPaused AS BIT) IsSlaPaused,
	CASE WHEN vHdTicket.IsNextActionInternalTarget = 0 AND vHdTicket.IsNextActionCurrentTask = 0 AND NextActionValue.String IS NULL THEN NULL
         WHEN vHdTicket.IsNextActionInternalTarget = 1 THEN HDT.InternalTargetDeadline
         WHEN vHdTicket.IsNextActionCurrentTask = 1 THEN ttask.DueDate
         WHEN vHdTicket.IsSlaPaused = 1 THEN NULL
         WHEN vHdTicket.SlaPause = 1 AND (SLA.nSlaReactionHours IS NULL OR HDT.FirstReactionActId IS NOT NULL) THEN HDT.ShiftedDeadline
         WHEN vHdTicket.SlaPause = 1 AND (SLA.nSlaReactionHours IS NOT NULL OR HDT.FirstReactionActId IS NULL) THEN HDT.ShiftedFirstReactionDeadline
		 ELSE HDT.NextActionDeadline END AS NextActionDeadline,
	ROUND(nWaitingForUserHours, 2) AS nWaitingForUserHours,
	ROUND(nWaitedForUserHours, 2) AS nWaitedForUserHours,
	ROUND(nOpenTimeHours, 2) AS nOpenTimeHours,
	ROUND(nOpenTimeWithoutWaitingHours, 2) AS nOpenTimeWithoutWaitingHours,
	'' AS sHdTicketIcon,
    CAST (CASE WHEN SBSCRBR.PersonId IS NULL THEN 0 ELSE 1 END AS BIT) Subscriber,
    CAST (CASE WHEN rights.liPersonId IS NULL THEN 0 ELSE 1 END AS BIT) Reader,
	CASE 
	    WHEN HDT.dHdTicketResolved IS NULL
    THEN 
	    CASE
            WHEN vHdTicket.IsSlaPaused = 1
        THEN
            12
        ELSE
            CASE 
		        WHEN GETUTCDATE()>CASE WHEN vHdTicket.SlaPause = 1 AND (SLA.nSlaReactionHours IS NULL OR HDT.FirstReactionActId IS NOT NULL) THEN HDT.ShiftedDeadline ELSE HDT.NextActionDeadline END
	        THEN 
		        1 
	        ELSE 
		        CASE 
			        WHEN HDT.dHdTicketDeadline IS NULL AND HDT.liHdTicketSolverPersonId IS NULL 
		        THEN 
			        2 
		        ELSE 
			        CASE 
				        WHEN HDT.liHdTicketSolverPersonId IS NULL 
			        THEN 
				        3 
			        ELSE 
				        CASE 
					        WHEN HDT.dHdTicketDeadline IS NULL 
				        THEN 
					        4 
				        ELSE 
					        9 
				        END 
			        END 
		        END
	        END
        END
    ELSE 
	    CASE 
			WHEN HDT.ClosedDate IS NULL
		THEN
			10                           
		ELSE
			11
		END
    END AS iIconOrder,
	HDT.LastActionDate AS dHdTicketLastAct,
	TT.TicketType as Process,
	cast(IMP.ColumnValue as nvarchar(32)) Impact,
	cast(URG.ColumnValue as nvarchar(32)) Urgency,
	[$Relations_select$]
    [$Relations_browsing$]
	CanBeResolved = CASE WHEN TS.TicketStateBehaviorId = 3 OR TS.TicketStateBehaviorId = 11
		THEN
			CASE WHEN (HDT.dHdTicketResolved IS NULL)
				THEN 1
				ELSE 0
			END
		ELSE 
			CASE WHEN TS.TransitToAllStates = 1
				THEN 1
				ELSE
					CASE WHEN TS.IsApprovalState = 1
						THEN 
							(SELECT COUNT(TS2.id) AS count 
								FROM TicketState TS2 
								WHERE 
									TS2.id in (TS.OnApprovalStateId, TS.OnRejectedStateId, TS.OnCanceledStateId, TS.OnExpiredStateId) 
									AND TS2.TicketStateBehaviorId = 3 AND TS2.Removed IS NULL
							)
						ELSE
							(SELECT COUNT(TSR2.id) AS count 
								FROM TicketStateRelation TSR2 
								WHERE 
									TSR2.BeginTicketStateId = TS.id 
									AND TSR2.EndTicketStateId = (SELECT TS3.id 
																					FROM TicketState TS3 
																					WHERE 
																						TS3.TicketTypeId = TS.TicketTypeId 
																						AND TS3.TicketStateBehaviorId = 3 AND TS3.Removed IS NULL)
							)
					END
			END
	END,
	DATEADD(dd, HDS.nHdSectionUserReopenDays, HDT.dHdTicketResolved) as TimeForReopenByUserTo,
	RelatedAccount = ISNULL((CASE WHEN EXISTS (SELECT id FROM TicketTypeColumn TTC INNER JOIN tColumn C ON C.iColumnId = TTC.ColumnId AND C.sColumn = 'RelatedAccountId' WHERE HDS.TicketTypeId = TTC.TicketTypeId)
				THEN TA.sAccount
				ELSE									
					CASE WHEN
							(HDT.liHdTicketUserPersonId  IS NULL) OR (PUSER.bPersonGuest = 1) OR (PUSER.bPersonShared = 1)									
							THEN HDT.sHdTicketUserCompany
							ELSE UA.sAccount
					END
	END),''),
	@curPersonId as iCurrentPersonId,
cast(case when HDT.dHdTicketRemoved is null  
		and HDT.dHdTicketResolved is null 
		and ((rights.Operator = 1 and HDT.liHdTicketSolverPersonId is null and HDT.SolverGroupRoleId is null)
			or (HDT.liHdTicketSolverPersonId=@curPersonId) 
            or (HDT.SolverGroupRoleId is not null and exists(select top 1 1 from tRolePerson where liRolePersonPersonId = @curPersonId and liRolePersonRoleId = HDT.SolverGroupRoleId))) then 1 else 0 end as bit) ToSolve,
    ToApprove = CAST(CASE WHEN AA.liApprovalAuthorityPersonId IS NULL THEN 0 ELSE 1 END as bit),
    vHdTicket.SlaPausingHours as SlaPausedCurrent,
    vHdTicket.SlaPausedHours as SlaPausedTotal,
    vHdTicket.nOpenTimeHours - vHdTicket.SlaPausedHours as OpenedWithoutSlaPause,
    SAK.sActKind as StartingActKind,
    CASE WHEN TALE.Param1 IS NULL THEN TATL.MsgTemplateNoParams ELSE REPLACE(TATL.MsgTemplateParam1, '$1', TALE.Param1) END as TicketAlert,
    TALE.SeverityId TicketAlertSeverityId,
    TASL.TicketAlertSeverity,
    RFP.iPersonId as RequestedForPersonId,
    case when RequestedForPersonId != (SELECT TOP 1 iPersonId FROM tPerson WHERE bPersonGuest = 1) then RFP.sPerson else HDT.sHdTicketUser end as RequestedForName,
    RFP.PersonPortraitHash as RequestedForPersonPortraitHash,
    TTT.Color as TicketTagTypeColor,
    TTTL.Name as TicketTagTypeName,
	TTT.id as TicketTagTypeId
    {selectCustomColumns}
from 
    tHdTicket AS HDT
    {(Mimerex.API.Common.DbProperty.OptimizeGrids ? @"
	LEFT JOIN vHdTicket ON vHdTicket.liHdTicketId = HDT.iHdTicketId
	LEFT JOIN tHdSection HDS on HDS.iHdSectionId=HDT.liHdTicketHdSectionId
	LEFT JOIN tSla SLA on SLA.iSlaId=HDT.liHdTicketSlaId
    LEFT JOIN TicketState TS on TS.id = HDT.TicketStateId
	LEFT JOIN tPerson AS PUSER ON PUSER.iPersonId=HDT.liHdTicketUserPersonId
    LEFT JOIN tPerson AS RFP ON RFP.iPersonId = HDT.RequestedForPersonId" : @"
	INNER JOIN vHdTicketPersonRead rights WITH (NOLOCK) on rights.liHdTicketId=HDT.iHdTicketId and rights.liPersonId=@curPersonId
	INNER JOIN vHdTicket ON vHdTicket.liHdTicketId = HDT.iHdTicketId
	INNER JOIN tHdSection HDS on HDS.iHdSectionId=HDT.liHdTicketHdSectionId
	INNER JOIN tSla SLA on SLA.iSlaId=HDT.liHdTicketSlaId
	INNER JOIN TicketState TS on TS.id = HDT.TicketStateId
	INNER JOIN tPerson AS PUSER ON PUSER.iPersonId=HDT.liHdTicketUserPersonId
    INNER JOIN tPerson AS RFP ON RFP.iPersonId = HDT.RequestedForPersonId
    ")}
    [$tHdTicketCust_join$]
	[$tPersonCust_CPUSER_join$]
	[$tHdSectionCust_join$]
	[$tSlaCust_join$]
	LEFT JOIN tPerson AS PSOLVER ON PSOLVER.iPersonId=HDT.liHdTicketSolverPersonId
    LEFT JOIN tRole AS RSOLVERGROUP ON RSOLVERGROUP.iRoleId=HDT.SolverGroupRoleId
	LEFT JOIN HdSectionLoc HDSL on HDSL.HdSectionId=HDS.iHdSectionId and HDSL.LocaleId=@iLocaleId
	LEFT JOIN SlaLoc SLAL on SLAL.SlaId=SLA.iSlaId and SLAL.LocaleId=@iLocaleId
	LEFT JOIN TicketTypeLoc TT on TT.TicketTypeId=HDS.TicketTypeId AND TT.LocaleId=@iLocaleId
	LEFT JOIN TicketStateLoc TSL on TSL.TicketStateId = HDT.TicketStateId and TSL.LocaleId = @iLocaleId
	LEFT JOIN (
		SELECT DISTINCT TTC.TicketTypeId
		FROM TicketTypeColumn TTC
		INNER JOIN tColumn C ON C.iColumnId = TTC.ColumnId
		WHERE C.sColumn = 'Priority'
	) PriorityTTC ON PriorityTTC.TicketTypeId = HDS.TicketTypeId
	LEFT JOIN Subscriber AS SBSCRBR ON SBSCRBR.TicketId = HDT.iHdTicketId AND SBSCRBR.PersonId = @curPersonId
	LEFT JOIN ColumnValueLoc PRI on PRI.ColumnValueId=HDT.Priority AND PRI.LocaleId=@iLocaleId
	LEFT JOIN tColumnValue PRIO on PRIO.iColumnValueId=HDT.Priority
	LEFT JOIN ColumnValueLoc IMP on IMP.ColumnValueId=HDT.Impact AND IMP.LocaleId=@iLocaleId
	LEFT JOIN ColumnValueLoc URG on URG.ColumnValueId=HDT.Urgency AND URG.LocaleId=@iLocaleId
	[$Relations_join$]
	LEFT JOIN TicketRequestParticipant TRP on TRP.TicketId = HDT.iHdTicketId and TRP.PersonId = @curPersonId
	LEFT JOIN vRequestParticipant RP on RP.TicketId = HDT.iHdTicketId
	LEFT JOIN tPerson RPP on RPP.iPersonId = RP.FirstParticipantPersonId and RP.ParticipantCount = 1
	[$tPersonCust_CPSOLVER_join$]
	LEFT JOIN tAccount UA ON UA.iAccountId = PUSER.liAccountId
	LEFT JOIN tAccount TA ON TA.iAccountId = HDT.RelatedAccountId
	[$tAccountCust_join$]
	LEFT JOIN tAct AS ASTART ON ASTART.iActId=HDT.liHdTicketStartingActId
    LEFT JOIN tActKind AS SAK ON ASTART.liActKindId = SAK.iActKindId
	LEFT JOIN ColumnValueLoc FG ON HDT.FeedbackGeneral = FG.ColumnValueId AND FG.LocaleId=@iLocaleId
	LEFT JOIN ColumnValueLoc FSS ON HDT.FeedbackSolveSpeed = FSS.ColumnValueId AND FSS.LocaleId=@iLocaleId
	LEFT JOIN ColumnValueLoc FE ON HDT.FeedbackExpertise = FE.ColumnValueId AND FE.LocaleId=@iLocaleId
	LEFT JOIN ColumnValueLoc FP ON HDT.FeedbackProfessionality = FP.ColumnValueId AND FP.LocaleId=@iLocaleId
	LEFT JOIN PersonTicketDisplay AS PTD ON PTD.TicketId = HDT.iHdTicketId AND PTD.PersonId = @curPersonId    
	LEFT JOIN vApprovalAuthority AA WITH(NOLOCK) ON NOT HDT.ApprovalId IS NULL AND AA.liApprovalAuthorityHdTicketId=HDT.iHdTicketId AND AA.liApprovalAuthorityPersonId=@curPersonId
	LEFT JOIN StringLoc NextActionValue ON NextActionValue.StringId = vHdTicket.NextActionStringId AND NextActionValue.LocaleId=@iLocaleId
    LEFT JOIN TicketAlert TALE ON TALE.id = HDT.TopTicketAlertId
    LEFT JOIN TicketAlertTypeLoc TATL ON TATL.TicketAlertTypeId = TALE.TicketAlertTypeId AND TATL.LocaleId=@iLocaleId
    LEFT JOIN TicketAlertSeverityLoc TASL ON TASL.TicketAlertSeverityId = TALE.SeverityId AND TASL.LocaleId=@iLocaleId
	LEFT JOIN tOpeningHours ON SLA.liOpeningHoursId = tOpeningHours.iOpeningHoursId
	LEFT JOIN TicketTag TAG ON TAG.TicketId = HDT.iHdTicketId and TAG.PersonId = @curPersonId
    LEFT JOIN TicketTagType TTT ON TTT.id = TAG.TicketTagTypeId
    LEFT JOIN TicketTagTypeLoc TTTL ON TTTL.TicketTagTypeId = TTT.id and TTTL.LocaleId = @iLocaleId
    LEFT JOIN (
		select tr.id TrId, tr.EndHdTicketId TrTicketId, trt.LocalizedBeginName Relation from vTicketRelation tr
			join vTicketRelationTypeLoc trt on trt.id=tr.TicketRelationTypeId and trt.RelationTypeLocaleId = @iLocaleId
		where tr.BeginHdTicketId=@iHdTicketId
		union
		select tr.id TrId, tr.BeginHdTicketId, trt.LocalizedEndName from vTicketRelation tr
			join vTicketRelationTypeLoc trt on trt.id=tr.TicketRelationTypeId and trt.RelationTypeLocaleId = @iLocaleId
		where tr.EndHdTicketId=@iHdTicketId
	) tr on tr.TrTicketId=HDT.iHdTicketId
    LEFT JOIN (select min(id) id, TicketId, count(id) cnt from TicketNode where Removed is null group by TicketId) TNMIN ON TNMIN.TicketId = HDT.iHdTicketId
	LEFT JOIN TicketNode TNMIN2 on TNMIN.id = TNMIN2.id
	LEFT JOIN tblNode N on TNMIN2.NodeId = N.intNodeId
	LEFT JOIN vClassLoc C on N.lintClassId = C.lintClassId and C.ClassLocaleId = @iLocaleId
    LEFT JOIN TicketTask ttask on ttask.TicketId = HDT.iHdTicketId AND ttask.IsCurrent = 1
{(Mimerex.API.Common.DbProperty.OptimizeGrids ? "LEFT JOIN vHdTicketPersonRead rights WITH (NOLOCK) on rights.liHdTicketId=HDT.iHdTicketId and rights.liPersonId=@curPersonId" : string.Empty)}
WHERE {(Mimerex.API.Common.DbProperty.OptimizeGrids ? "rights.liHdTicketId is not null AND" : "")} 
    (HDT.dHdTicketRemoved IS NULL OR @showRemoved=1)
    and (HDT.iHdTicketId != @parentTicketId)
    AND (HDT.iHdTicketId IN (SELECT #t.id FROM #t))";
        }

        internal static Dictionary<string, object> GetCustomViewParameters(IDictionary<string, object> rowData, bool browsingEnabled)
        {
            return new Dictionary<string, object>
            {
                { "type", "Ticket" },
                { "name", (string)rowData["sHdTicket"] },
                { "entityId", (int)rowData["iHdTicketId"] },
                { "browsingEnabled", browsingEnabled },
                { "relationsBrowsing", (int?)rowData["showRelationsArrow"] > 0 },
                { "relationLevel", (int)rowData["relationLevel"] }
            };
        }
    }
}
