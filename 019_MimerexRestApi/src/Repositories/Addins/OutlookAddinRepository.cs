/*
 * Reads ticket data for the Outlook add-in straight from the database with Dapper. It covers base
 * data for a ticket, a full localized detail row, a lighter header row, the set of system mail
 * addresses, and whether a section has solver groups. Each method opens its own scope from the
 * shared context, runs one command on that scope's connection and transaction, and disposes the
 * scope when the method returns. Single-row reads use QueryFirstOrDefaultAsync, so an unknown
 * ticket, or one dropped by an inner join, comes back as null instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Mimerex.API.Common.Model.Database;
using Mimerex.Context.DB;
using Mimerex.RestApi.Models;
using Mimerex.RestApi.Repositories.Addins.Interfaces;
using Mimerex.RestApi.Repositories.Common;
using Dapper;

namespace Mimerex.RestApi.Repositories.Addins
{
    public class OutlookAddinRepository : BaseRepository, IOutlookAddinRepository
    {
        /// <summary>
        /// The context is kept by BaseRepository and used by every method to obtain a scope.
        /// </summary>
        public OutlookAddinRepository(IDbContext dbContext) : base(dbContext)
        {
        }

        /// <summary>
        /// Returns null when the ticket, its requester person or its section row is missing,
        /// because all three are inner-joined. TicketName concatenates the name and message tag
        /// with '+', so under SQL Server's default null handling a null tag makes the whole name
        /// null.
        /// </summary>
        public async Task<TicketBaseData> GetTicketBaseDataAsync(int ticketId, System.Threading.CancellationToken cancellationToken)
        {
            // Disposed at the end of the method by the using declaration, after the awaited query
            // has completed.
            using var scope = dbContext.GetScope();
            // Parameters are bound by name from the anonymous object, and the scope's transaction
            // is passed so the read runs inside it.
            return await scope.Connection.QueryFirstOrDefaultAsync<TicketBaseData>(new CommandDefinition(@"
                select 
                    t.sHdTicket + ' (' + t.sHdTicketMessageTag + ')' as TicketName, 
                    t.liHdTicketUserPersonId as TicketUserId,
                    s.LibraryIconId as TicketSectionIconId,
                    s.TileColor as TicketSectionTileColor,
                    t.liHdTicketHdSectionId as TicketSectionId
                from tHdTicket t
                inner join tPerson p on p.iPersonId = t.liHdTicketUserPersonId
                inner join tHdSection s on t.liHdTicketHdSectionId = s.iHdSectionId
                where t.iHdTicketId = @ticketId", new { ticketId }, transaction: scope.Transaction, cancellationToken: cancellationToken));
        }

        /// <summary>
        /// Localized by localeId: section, ticket type, state, priority, SLA and next-action text
        /// all come from locale-specific views. Ticket type depends on the left-joined section view
        /// and is inner-joined, as is priority. A ticket whose section or priority has no entry for
        /// the locale therefore returns null.
        /// </summary>
        public async Task<TicketDetailModel> GetTicketGeneralDataAsync(int ticketId, int localeId, CancellationToken cancellationToken)
        {
            using var scope = dbContext.GetScope();
            // NextAction shows the internal target when IsNextActionInternalTarget is 1, and the
            // localized string otherwise. Its deadline is NULL when there is neither, and the
            // internal target deadline when the target is internal. Otherwise it is NULL while the
            // SLA is paused, and ShiftedDeadline when SlaPause is set and the SLA has no reaction
            // hours or a first reaction exists. In the remaining SlaPause case it is
            // ShiftedFirstReactionDeadline, and with no pause it is NextActionDeadline. Example:
            // SlaPause 1, reaction hours 4 and no FirstReactionActId give
            // ShiftedFirstReactionDeadline.
            var q = @"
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
	                FirstTicketParticipant,
	                isnull(TicketParticipantsCount, 0) TicketParticipantsCount,
	                RequestedFor.sPerson as RequestedForPersonName,
                    rsolvergroup.sRole AS SolverGroup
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
	                left join (select TicketId, min(sPerson) as FirstTicketParticipant, count(iPersonId) as TicketParticipantsCount from TicketRequestParticipant left join tPerson on PersonId = iPersonId group by TicketId) as TRP on TRP.TicketId = hdt.iHdTicketId
	                LEFT JOIN StringLoc NextActionValue ON NextActionValue.StringId = vHdTicket.NextActionStringId AND NextActionValue.LocaleId = @localeId
                    LEFT JOIN tRole AS rsolvergroup ON rsolvergroup.iRoleId=hdt.SolverGroupRoleId
                where 
	                hdt.iHdTicketId=@ticketId";
            
            // Dapper maps each column onto the TicketDetailModel property of the same name. The
            // subscriber and participant subqueries take the alphabetically lowest person name as
            // the first entry and count only rows with a matching person. ISNULL turns a ticket
            // with none into a count of 0.
            return await scope.Connection.QueryFirstOrDefaultAsync<TicketDetailModel>(new CommandDefinition(q, new {ticketId=ticketId, localeId=localeId}, transaction: scope.Transaction, cancellationToken: cancellationToken));
        }

        /// <summary>
        /// Applies the same next-action and deadline rules as the detail query, but every join is a
        /// LEFT JOIN. A row therefore comes back whenever the ticket exists, with missing person,
        /// state or SLA values left null. It also returns the ids and OriginalDeadline that
        /// TicketHeaderModel needs.
        /// </summary>
        public async Task<TicketHeaderModel> GetTicketHeaderDataAsync(int ticketId, int localeId, CancellationToken cancellationToken)
        {
            using var scope = dbContext.GetScope();
            // dHdTicketDeadline is NULL while IsSlaPaused is 1, ShiftedDeadline while only
            // SlaPause is 1, and the stored deadline otherwise. This is the value
            // TicketHeaderModel compares with OriginalDeadline.
            var q = @"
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
	                isnull(TicketParticipantsCount, 0) TicketParticipantsCount,
                    rsolvergroup.sRole AS SolverGroup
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
	                LEFT JOIN (select TicketId, min(sPerson) as FirstTicketParticipant, count(iPersonId) as TicketParticipantsCount from TicketRequestParticipant left join tPerson on PersonId = iPersonId group by TicketId) as TRP on TRP.TicketId = hdt.iHdTicketId
                    LEFT JOIN tRole AS rsolvergroup ON rsolvergroup.iRoleId=hdt.SolverGroupRoleId
                where hdt.iHdTicketId=@ticketId";
            // Null only when no tHdTicket row has the given id.
            return await scope.Connection.QueryFirstOrDefaultAsync<TicketHeaderModel>(new CommandDefinition(q, new { ticketId=ticketId, localeId=localeId }, transaction: scope.Transaction, cancellationToken: cancellationToken));          
        }

        /// <summary>
        /// Gets aggregated registered email addresses in MIMEREX (useful for loop-prevention logic)
        /// </summary>
        /// <returns>IEnumerable of email address strings</returns>
        public async Task<IEnumerable<string>> GetSystemMailAddressListAsync()
        {
            using var scope = dbContext.GetScope();
            // UNION removes duplicates across both parts, so an address used by both a section and
            // a property appears once. It includes only sections without a removal date and with
            // an '@' in the address, plus the non-null values of three named properties. No
            // cancellation token is passed, so the caller cannot cancel this query.
            return await scope.Connection.QueryAsync<string>(new CommandDefinition(@"
                select distinct sHdSectionEmail from tHdSection
                where dHdSectionRemoved IS NULL and sHdSectionEmail like '%@%'
                
                UNION
                
                select sPropertyValue from tProperty
                where sPropertyValue is not null and 
                    (sProperty = 'Mimerex.StandardSenderAddress' OR sProperty = 'Inventory.SenderAddress' OR sProperty = 'SlaAlert.FromEmail')", transaction: scope.Transaction));
        }

        /// <summary>
        /// True when at least one rights row for the section has SolverGroup set to 1; a section
        /// with no rights rows gives false.
        /// </summary>
        public async Task<bool> SectionHasSolverGroups(int sectionId)
        {
            using var scope = dbContext.GetScope();
            // EXISTS yields a single 0 or 1 cast to bit, which ExecuteScalarAsync converts to
            // bool.
            return await scope.Connection.ExecuteScalarAsync<bool>(new CommandDefinition(@"
                SELECT CAST(
                    CASE WHEN (EXISTS(
                        SELECT *
                        FROM tHdSectionRights as sr
                        WHERE sr.liHdSectionRightsHdSectionId = @sectionId AND sr.SolverGroup = 1
                    )) THEN 1 ELSE 0 END AS bit
                )", new { sectionId }, transaction: scope.Transaction));
        }
    }
}
