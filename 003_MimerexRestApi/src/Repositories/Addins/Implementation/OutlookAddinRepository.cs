/*
 * Reads help desk ticket data and system sender addresses with Dapper, each method opening its own
 * connection scope from the shared db context and running inside its transaction.
 * GetTicketBaseData returns a small tuple of name, requester and section look;
 * GetTicketGeneralData and GetTicketHeaderData return a full and a header-sized model for one
 * ticket in a given locale, computing next action and deadlines with the same CASE rules.
 * GetSystemMailAddresses lists the addresses the system sends from. The methods share no state and
 * can be called in any order.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Mimerex.Context.DB;
using Mimerex.Rest.Api.Models;
using Mimerex.Rest.Api.Repositories.Common.Implementation;
using Dapper;

namespace Mimerex.Rest.Api.Repositories.Addins.Implementation
{
    public class OutlookAddinRepository : BaseRepository, IOutlookAddinRepository
    {
        #region Public methods
        public OutlookAddinRepository(IDbContext dbContext) : base(dbContext)
        {
        }

        /// <summary>
        /// The name is the message tag, a space and the ticket text, so tag "#12" and text "Printer
        /// down" give "#12 Printer down"; the inner joins mean a row only comes back when the
        /// requester person and the section both exist.
        /// </summary>
        public (string ticketName, int ticketUserPersonId, string ticketUserName, int libraryIconId, int pageHeaderColorId) GetTicketBaseData(int ticketId)
        {
            // Columns without an alias keep their source names on the dynamic row, so the
            // section's TileColor is what ends up as pageHeaderColorId.
            dynamic rec;
            string ticketName, ticketUserName;
            int ticketUserPersonId, libraryIconId, pageHeaderColorId;

            using (IConnectionScope scope = dbContext.GetScope())
            {
                rec = scope.Connection.Query(@"
select t.sHdTicketMessageTag + ' ' + t.sHdTicket as ticketName, t.liHdTicketUserPersonId, p.sPerson as ticketUserName, s.LibraryIconId, s.TileColor
from tHdTicket t
inner join tPerson p on p.iPersonId = t.liHdTicketUserPersonId
inner join tHdSection s on t.liHdTicketHdSectionId = s.iHdSectionId
where t.iHdTicketId = @ticketId", new { ticketId }, scope.Transaction).FirstOrDefault();
                // Each assignment converts the dynamic column value at run time, so the database
                // column types must fit the declared string and int locals.
                ticketName = rec.ticketName;
                ticketUserPersonId = rec.liHdTicketUserPersonId;
                ticketUserName = rec.ticketUserName;
                libraryIconId = rec.LibraryIconId;
                pageHeaderColorId = rec.TileColor;            
            }
            return (ticketName, ticketUserPersonId, ticketUserName ,libraryIconId, pageHeaderColorId);
        }

        /// <summary>
        /// Returns null when no row matches: besides an unknown id, the inner joins on the
        /// calculated ticket view, the localized ticket type and the localized priority drop
        /// tickets lacking any of them in this locale.
        /// </summary>
        public TicketDetailModel GetTicketGeneralData(int ticketId, int localeId)
        {
            // For NextActionDeadline with an external next action whose text exists, IsSlaPaused
            // 0, SlaPause 1, reaction hours 4 and no first reaction yet, the first SlaPause branch
            // fails and ShiftedFirstReactionDeadline is returned; the RequesterOnly variants skip
            // the internal-target branch, and the subscriber and participant subqueries give the
            // alphabetically lowest person name and the count of found persons, so Ann and Bob
            // yield Ann and 2, with 0 when there are none.
            var sql =
@"
select
	hdt.*,
	hds.LocalizedSection sHdSection,
	hds.LocalizedSectionShort sHdSectionShort,
	hds.LocalizedSectionDesc mHdSectionDesc,
	hds.sHdSectionEmail,
	TS.LocalizedState TicketState,
	hds.sHdSectionUserShowFields,
	psolver.sPerson as sHdTicketSolverPerson,
	HDTP.LocalizedColumnValueShort as Priority,
	HDTP.nOrder as PriorityOrder,
	NextAction = CASE WHEN vHdTicket.IsNextActionInternalTarget = 1 THEN hdt.InternalTarget ELSE NextActionValue.String END,
	NextActionForRequesterOnly = NextActionValue.String,
	CASE WHEN vHdTicket.IsNextActionInternalTarget = 0 AND NextActionValue.String IS NULL THEN NULL
			WHEN vHdTicket.IsNextActionInternalTarget = 1 THEN hdt.InternalTargetDeadline ELSE CASE WHEN vHdTicket.IsSlaPaused = 1 THEN NULL 
			WHEN vHdTicket.SlaPause = 1 AND (vSlaLoc.nSlaReactionHours IS NULL OR hdt.FirstReactionActId IS NOT NULL) THEN hdt.ShiftedDeadline
			WHEN vHdTicket.SlaPause = 1 AND (vSlaLoc.nSlaReactionHours IS NOT NULL OR hdt.FirstReactionActId IS NULL) THEN hdt.ShiftedFirstReactionDeadline
			ELSE hdt.NextActionDeadline END END AS NextActionDeadline,
	CASE WHEN vHdTicket.IsSlaPaused = 1 THEN NULL 
			WHEN vHdTicket.SlaPause = 1 AND (vSlaLoc.nSlaReactionHours IS NULL OR hdt.FirstReactionActId IS NOT NULL) THEN hdt.ShiftedDeadline
			WHEN vHdTicket.SlaPause = 1 AND (vSlaLoc.nSlaReactionHours IS NOT NULL OR hdt.FirstReactionActId IS NULL) THEN hdt.ShiftedFirstReactionDeadline
			ELSE hdt.NextActionDeadline END AS NextActionDeadlineForRequesterOnly,
	CASE WHEN vHdTicket.IsSlaPaused = 1 THEN NULL 
				WHEN vHdTicket.SlaPause = 1 THEN hdt.ShiftedDeadline
				ELSE hdt.dHdTicketDeadline END AS dHdTicketDeadline,            
	vSlaLoc.LocalizedSla AS sHdTicketSla,
	vSlaLoc.iSlaId AS iSlaId,
	astart.mActNotice as mHdTicketStartingActNotice,
	ISNULL(hdt.WorkHours, 0) as nHdTicketWorkHours,
	ISNULL(hdt.TravelHours, 0) as nHdTicketTravelHours,
	ISNULL(hdt.TravelKm, 0) as nHdTicketTravelKm,
	hdt.sHdTicketGroup as sHdTicketGroup,
	hdtc.bHdTicketUserOpenProtected,
	userAccount.sAccount AS sUserAccount,
	[dbo].[fRelatedCompany](hdt.iHdTicketId) as RelatedAccount,
	tt.id as TicketProcessId,
	tt.LocalizedType as processOnTicket,
	hds.sHdSectionHdTicketCustomWorkflowUrl as sHdTicketCustomWorkflowUrl,
	vHdTicket.SlaPause,
	vHdTicket.IsSlaPaused,
	vHdTicket.IsNextActionInternalTarget,
	FirstSubscriber,
	isnull(SubscribersCount, 0) SubscribersCount,
	FirstRequestParticipant,
	isnull(RequestParticipantsCount, 0) RequestParticipantsCount,
	RequestedFor.sPerson as RequestedForPersonName
from 
	tHdTicket as hdt
	LEFT JOIN vHdTicket ON vHdTicket.liHdTicketId = hdt.iHdTicketId
	inner join vHdTicketCalc as hdtc on hdtc.iHdTicketId=hdt.iHdTicketId
	left join vHdSectionLoc as hds on hds.iHdSectionId=hdt.liHdTicketHdSectionId and hds.iHdSectionLocaleId = @localeId
	inner join vTicketTypeLoc as tt on tt.id = hds.TicketTypeId AND tt.TicketTypeLocaleId = @localeId
	LEFT JOIN vTicketStateLoc TS ON TS.id = hdt.TicketStateId AND TS.TicketStateLocaleId = @localeId
	left join tPerson as psolver on psolver.iPersonId=hdt.liHdTicketSolverPersonId
	LEFT JOIN tPerson AS pUser ON pUser.iPersonId = hdt.liHdTicketUserPersonId
	LEFT JOIN tAccount AS userAccount ON userAccount.iAccountId = pUser.liAccountId
	LEFT JOIN tPerson AS RequestedFor ON RequestedFor.iPersonId = hdt.RequestedForPersonId
	INNER JOIN vColumnValueLoc AS HDTP ON HDTP.iColumnValueId=hdt.Priority AND HDTP.ColumnValueLocaleId = @localeId
	left join vSlaLoc on vSlaLoc.iSlaId=hdt.liHdTicketSlaId AND vSlaLoc.SlaLocaleId = @localeId
	left join tAct as astart on astart.iActId=hdt.liHdTicketStartingActId
	left join (select TicketId, min(sPerson) as FirstSubscriber, count(iPersonId) as SubscribersCount from Subscriber left join tPerson on PersonId = iPersonId group by TicketId) as S on S.TicketId = hdt.iHdTicketId
	left join (select TicketId, min(sPerson) as FirstRequestParticipant, count(iPersonId) as RequestParticipantsCount from TicketRequestParticipant left join tPerson on PersonId = iPersonId group by TicketId) as TRP on TRP.TicketId = hdt.iHdTicketId
	LEFT JOIN StringLoc NextActionValue ON NextActionValue.StringId = vHdTicket.NextActionStringId AND NextActionValue.LocaleId = @localeId
where 
	hdt.iHdTicketId=@ticketId";

            using (IConnectionScope scope = dbContext.GetScope())
            {
                // Dapper maps columns to TicketDetailModel properties by name, which is why the
                // SQL aliases columns such as sHdSection and nHdTicketWorkHours.
                TicketDetailModel model = scope.Connection.Query<TicketDetailModel>(sql, new { ticketId, localeId }, scope.Transaction).FirstOrDefault();
                return model;
            }
        }

        /// <summary>
        /// Uses the same next-action and deadline rules as GetTicketGeneralData, adds both
        /// requester and solver accounts and exposes the stored NextActionDeadline as
        /// RawNextActionDeadline beside the computed one.
        /// </summary>
        public TicketHeaderModel GetTicketHeaderData(int ticketId, int localeId)
        {
            // All joins here are LEFT joins, so a row is returned for any existing ticket id and
            // missing people, state or SLA data come back as nulls.
            var sql = @"
select
	TS.LocalizedState TicketState,
	pUser.sPerson as Requester,  
	userAccount.sAccount AS RequesterAccount,
	psolver.sPerson as Solver,
	solverAccount.sAccount AS SolverAccount,
	NextAction = CASE WHEN vHdTicket.IsNextActionInternalTarget = 1 THEN hdt.InternalTarget ELSE NextActionValue.String END,
    NextActionForRequesterOnly = NextActionValue.String,
	    CASE WHEN vHdTicket.IsNextActionInternalTarget = 0 AND NextActionValue.String IS NULL THEN NULL
			    WHEN vHdTicket.IsNextActionInternalTarget = 1 THEN hdt.InternalTargetDeadline ELSE CASE WHEN vHdTicket.IsSlaPaused = 1 THEN NULL 
			    WHEN vHdTicket.SlaPause = 1 AND (vSlaLoc.nSlaReactionHours IS NULL OR hdt.FirstReactionActId IS NOT NULL) THEN hdt.ShiftedDeadline
			    WHEN vHdTicket.SlaPause = 1 AND (vSlaLoc.nSlaReactionHours IS NOT NULL OR hdt.FirstReactionActId IS NULL) THEN hdt.ShiftedFirstReactionDeadline
			    ELSE hdt.NextActionDeadline END END AS NextActionDeadline,
	    CASE WHEN vHdTicket.IsSlaPaused = 1 THEN NULL 
			    WHEN vHdTicket.SlaPause = 1 AND (vSlaLoc.nSlaReactionHours IS NULL OR hdt.FirstReactionActId IS NOT NULL) THEN hdt.ShiftedDeadline
			    WHEN vHdTicket.SlaPause = 1 AND (vSlaLoc.nSlaReactionHours IS NOT NULL OR hdt.FirstReactionActId IS NULL) THEN hdt.ShiftedFirstReactionDeadline
			    ELSE hdt.NextActionDeadline END AS NextActionDeadlineForRequesterOnly,
	    CASE WHEN vHdTicket.IsSlaPaused = 1 THEN NULL 
				    WHEN vHdTicket.SlaPause = 1 THEN hdt.ShiftedDeadline
				    ELSE hdt.dHdTicketDeadline END AS dHdTicketDeadline,
	vHdTicket.SlaPause,
	vHdTicket.IsSlaPaused,
	vHdTicket.IsNextActionInternalTarget,
    hdt.iHdTicketId,
    hdt.FirstReactionActId,
    hdt.WaitingActId,
    hdt.OriginalDeadline,
    hdt.NextActionDeadline AS RawNextActionDeadline,
	isnull(RequestParticipantsCount, 0) RequestParticipantsCount
from 
	tHdTicket as hdt
	LEFT JOIN vHdTicket ON vHdTicket.liHdTicketId = hdt.iHdTicketId
	LEFT JOIN vTicketStateLoc TS ON TS.id = hdt.TicketStateId AND TS.TicketStateLocaleId = @localeId
	LEFT JOIN tPerson as psolver on psolver.iPersonId=hdt.liHdTicketSolverPersonId
	LEFT JOIN tPerson AS pUser ON pUser.iPersonId = hdt.liHdTicketUserPersonId
	LEFT JOIN tAccount AS userAccount ON userAccount.iAccountId = pUser.liAccountId
	LEFT JOIN tAccount AS solverAccount ON solverAccount.iAccountId = psolver.liAccountId
	LEFT JOIN vSlaLoc on vSlaLoc.iSlaId=hdt.liHdTicketSlaId AND vSlaLoc.SlaLocaleId = @localeId
	LEFT JOIN tOpeningHours oh ON vSlaLoc.liOpeningHoursId = oh.iOpeningHoursId
	LEFT JOIN StringLoc NextActionValue ON NextActionValue.StringId = vHdTicket.NextActionStringId AND NextActionValue.LocaleId = @localeId
	LEFT JOIN (select TicketId, min(sPerson) as FirstRequestParticipant, count(iPersonId) as RequestParticipantsCount from TicketRequestParticipant left join tPerson on PersonId = iPersonId group by TicketId) as TRP on TRP.TicketId = hdt.iHdTicketId
where hdt.iHdTicketId=@ticketId";

            using (IConnectionScope scope = dbContext.GetScope())
            {
                // FirstOrDefault gives null when the ticket id does not exist.
                TicketHeaderModel model = scope.Connection.Query<TicketHeaderModel>(sql, new { ticketId, localeId }, scope.Transaction).FirstOrDefault();
                return model;
            }
        }

        /// <summary>
        /// Collects the email addresses of sections that are not removed and contain an '@', plus
        /// the values of three named sender settings.
        /// </summary>
        public async Task<IEnumerable<string>> GetSystemMailAddresses()
        {
            using (IConnectionScope scope = dbContext.GetScope())
            {
                // UNION removes duplicates across both parts, so an address used both by a section
                // and by a setting appears once; the result has no defined order and no parameters
                // are needed.
                IEnumerable<string> list = await scope.Connection.QueryAsync<string>(new CommandDefinition(@"
                    select distinct sHdSectionEmail from tHdSection
                    where dHdSectionRemoved IS NULL and sHdSectionEmail like '%@%'
                    UNION
                    select sPropertyValue from tProperty
                    where sProperty = 'Mimerex.StandardSenderAddress' OR sProperty = 'Inventory.SenderAddress' OR sProperty = 'SlaAlert.FromEmail'", null, scope.Transaction));

                return list;
            }
        }
        #endregion
    }
}
