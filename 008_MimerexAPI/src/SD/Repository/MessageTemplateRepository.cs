/*
 * Reads ticket data from SQL Server through Dapper to feed message templates for approvers and
 * requesters. Each method opens a connection scope from the injected context, runs one query with
 * its inputs bound as named parameters inside the scope's transaction, and maps the single
 * resulting row to a model, a tuple or a string. The two larger queries join the ticket to
 * localized service, process, SLA and state views for one locale. They also join person and
 * account rows for the requester, solver and requested-for person. Smaller queries return the
 * latest approval outcome, the localized approver template for the ticket's state, and the newest
 * marked act.
 */
using Mimerex.API.SD.Model;
using Mimerex.API.SD.Repository.Interfaces;
using Mimerex.Context.DB;
using Dapper;
using System.Linq;
using static Mimerex.API.Common.Model.Database.tHdTicketApprovalItem;

namespace Mimerex.API.SD.Repository
{
    /// <summary>
    /// The primary-constructor context goes both to the base repository and into the methods, which
    /// each call GetScope on it and dispose the scope before returning, so no connection is held
    /// between calls.
    /// </summary>
    internal class MessageTemplateRepository(IDbContext dbContext) : Common.Repository.RepositoryBase(dbContext),
        IMessageTemplateRepository
    {
        /// <summary>
        /// Returns null when no row survives the joins, for example when the ticket's section,
        /// ticket type, SLA or state has no localized row for localeId, or when the requester
        /// person is missing, because those joins are inner.
        /// </summary>
        public MessageForApproverDataModel GetApprovalTemplateEvaluationData(int ticketId, int? actId, int localeId)
        {
            Log.Trace("{TicketId} {ActId} {LocaleId}", ticketId, actId, localeId);
            string sql = $@"
                        select top 1
	                        ai.dExpiration as ExpirationTime,
	                        t.iHdTicketId as TicketId,
	                        t.sHdTicket as TicketTitle,
	                        t.sHdTicketMessageTag as TicketMessageTag,
	                        ra.ActHtml as MessageForRequesterHtml,
	                        ra.iActId as MessageForRequesterActId,
	                        isnull(sa.ActHtml, replace(sa.mActNotice, CHAR(13) + CHAR(10), '<br>')) as OriginalMessageHtml,
	                        sa.iActId as OriginalMessageActId,
	                        sa.sAct as OriginalMessageSubject,
	                        p.LocalizedType as TicketServiceProcess,
	                        t.sHdTicketUserEmail as TicketRequesterEmail,
	                        t.sHdTicketUser as TicketRequesterName,
	                        s.LocalizedSection as TicketService,
	                        s.sHdSectionPhone as TicketServicePhone,
	                        solver.sPersonEmail as TicketSolverEmail,
	                        solver.sPerson as TicketSolverName,
	                        (select sPerson + (CASE WHEN sPersonEmail IS NOT NULL THEN  ( ' <' + sPersonEmail + '>; ') ELSE ('; ') END) as [text()] from tHdTicketApprovalItem ai 
								cross apply ftApprovers(ai.iHdTicketApprovalItemId)
								where ai.MessageForApproverActId=@actId
								FOR XML PATH('')
								 ) as CurrentApprovers,
                            t.FirstReactionDeadline,
                            t.dHdTicketDeadline as TicketDeadline,
                            t.Impact,
                            t.Urgency,
                            t.Priority,
                            t.RelatedAccountId,
                            ts.TicketState as TicketStatus,
                            requester.sPersonMobile as TicketRequesterMobile,
                            requester.Email2 as TicketRequesterEmail2,
                            requester.sPersonPhone as TicketRequesterPhoneToWork,
                            requester.Phone2 as TicketRequesterPhoneToWork2,
                            requester.mPersonContact as TicketRequesterOtherContacts,
                            requester.sPersonDepartment as TicketRequesterDepartment,
                            requester.sPersonWorkPosition as TicketRequesterPosition,
                            requester.sPersonOffice as TicketRequesterOffice,
                            requesterManager.sPerson as TicketRequesterManagerName,
                            requester.sPersonPersonalNumber as TicketRequesterPersonalNumber,
                            requesterAccount.sAccount as TicketRequesterAccountName,
                            solver.sPersonMobile as TicketSolverMobile,
                            solver.Email2 as TicketSolverEmail2,
                            solver.sPersonPhone as TicketSolverPhoneToWork,
                            solver.Phone2 as TicketSolverPhoneToWork2,
                            solver.mPersonContact as TicketSolverOtherContacts,
                            solver.sPersonDepartment as TicketSolverDepartment,
                            solver.sPersonWorkPosition as TicketSolverPosition,
                            solver.sPersonOffice as TicketSolverOffice,
                            solverManager.sPerson as TicketSolverManagerName,
                            solver.sPersonPersonalNumber as TicketSolverPersonalNumber,
                            solverAccount.sAccount as TicketSolverAccountName,
                            sla.LocalizedSla as TicketSLA,
                            requestedFor.sPerson as TicketRequestedForName,
                            requestedFor.sPersonMobile as TicketRequestedForMobile,
                            requestedFor.sPersonEmail as TicketRequestedForEmail,
                            requestedFor.Email2 as TicketRequestedForEmail2,
                            requestedFor.sPersonPhone as TicketRequestedForPhoneToWork,
                            requestedFor.Phone2 as TicketRequestedForPhoneToWork2,
                            requestedFor.mPersonContact as TicketRequestedForOtherContacts,
                            requestedFor.sPersonDepartment as TicketRequestedForDepartment,
                            requestedFor.sPersonWorkPosition as TicketRequestedForPosition,
                            requestedFor.sPersonOffice as TicketRequestedForOffice,
                            requestedForManager.sPerson as TicketRequestedForManagerName,
                            requestedFor.sPersonPersonalNumber as TicketRequestedForPersonalNumber,
                            requestedForAccount.sAccount as TicketRequestedForAccountName,
                            (select stuff((select ',' + td.sDocument
							   from tDocument td
							   where td.liDocumentActId = sa.iActId
							   for xml path ('')
							  ), 1, 1, ''
							)) as OriginalMessageAttachmentList
                        from 
	                        tHdTicket t
	                        left join tHdTicketApproval a on a.liHdTicketApprovalHdTicketId = t.iHdTicketId and (t.ApprovalId is null or a.iHdTicketApprovalId = t.ApprovalId)
	                        left join tHdTicketApprovalItem ai on ai.liHdTicketApprovalItemHdTicketApprovalId = a.iHdTicketApprovalId
	                        inner join vHdSectionLoc s on s.iHdSectionId = t.liHdTicketHdSectionId and s.iHdSectionLocaleId = @localeId
	                        inner join vTicketTypeLoc p on p.id = s.TicketTypeId and p.TicketTypeLocaleId = @localeId
                            inner join vSlaLoc sla on sla.iSlaId = t.liHdTicketSlaId and sla.SlaLocaleId = @localeId
                            inner join vTicketStateLoc ts on ts.id = t.TicketStateId and ts.TicketStateLocaleId = @localeId
	                        left join tAct ra on ra.liActHdTicketId = t.iHdTicketId and ra.ActOperationId = 3 -- Vyreseno
	                        left join tAct sa on sa.iActId = t.liHdTicketStartingActId
	                        left join tPerson solver on solver.iPersonId = t.liHdTicketSolverPersonId
                            inner join tPerson requester on requester.iPersonId = t.liHdTicketUserPersonId
                            left join tPerson requesterManager on requesterManager.iPersonId = requester.liPersonManagerPersonId
                            left join tPerson solverManager on solverManager.iPersonId = solver.liPersonManagerPersonId
                            left join tAccount requesterAccount on requesterAccount.iAccountId = requester.liAccountId
                            left join tAccount solverAccount on solverAccount.iAccountId = solver.liAccountId
                            left join tPerson requestedFor on requestedFor.iPersonId = t.RequestedForPersonId 
	                        left join tPerson requestedForManager on requestedForManager.iPersonId = requestedFor.liPersonManagerPersonId
	                        left join tAccount requestedForAccount on requestedForAccount.iAccountId = requestedFor.liAccountId
                        where t.iHdTicketId = @ticketId {(actId.HasValue ? "and ai.MessageForApproverActId = @actId" : "")}
                        order by ai.iHdTicketApprovalItemId desc, ra.dAct desc";

            using IConnectionScope scope = dbContext.GetScope();
            // The joins to approvals, approval items and acts can produce several rows per ticket,
            // but TOP 1 with the ORDER BY keeps the highest approval item id and then the newest
            // act. QuerySingleOrDefault therefore sees at most one row. The approval join uses the
            // ticket's ApprovalId when it is set, and otherwise accepts any approval of the
            // ticket. OriginalMessageHtml prefers the starting act's HTML and falls back to its
            // plain notice with CRLF turned into <br>. The attachment list joins document names
            // with commas via FOR XML PATH and STUFF, for example "a.pdf,b.png", and is NULL when
            // there are none.
            return scope.Connection.QuerySingleOrDefault<MessageForApproverDataModel>(sql, new { ticketId, localeId, actId }, scope.Transaction);
        }

        /// <summary>
        /// Unlike the approver query, the status text comes from the ticketStateId argument rather
        /// than the ticket's stored state, so the caller chooses which state the message describes.
        /// It returns null when nothing matches, including when that state has no localized row for
        /// localeId.
        /// </summary>
        public MessageForRequesterDataModel GetRequesterTemplateEvaluationData(int ticketId, int ticketStateId, int localeId)
        {
            Log.Trace("{TicketId} {TicketStateId} {LocaleId}", ticketId, ticketStateId, localeId);
            // No column is read from ra, so the rows it multiplies are identical and TOP 1 without
            // ORDER BY returns the same values whichever one is taken. The solver and
            // requested-for joins are left joins, so their fields come back null when the ticket
            // has no such person, while a missing requester removes the row entirely.
            const string sql = @"
                        select top 1
	                        t.iHdTicketId as TicketId,
	                        t.sHdTicket as TicketTitle,
	                        t.sHdTicketMessageTag as TicketMessageTag,
	                        isnull(sa.ActHtml, replace(sa.mActNotice, CHAR(13) + CHAR(10), '<br>')) as OriginalMessageHtml,
	                        sa.iActId as OriginalMessageActId,
	                        sa.sAct as OriginalMessageSubject,
	                        p.LocalizedType as TicketServiceProcess,
	                        t.sHdTicketUserEmail as TicketRequesterEmail,
	                        t.sHdTicketUser as TicketRequesterName,
	                        s.LocalizedSection as TicketService,
	                        s.sHdSectionPhone as TicketServicePhone,
	                        solver.sPersonEmail as TicketSolverEmail,
	                        solver.sPerson as TicketSolverName,
                            ts.TicketState as TicketStatus,
                            t.FirstReactionDeadline,
                            t.dHdTicketDeadline as TicketDeadline,
                            t.Impact,
                            t.Urgency,
                            t.Priority,
                            t.RelatedAccountId,
                            requester.sPersonMobile as TicketRequesterMobile,
                            requester.Email2 as TicketRequesterEmail2,
                            requester.sPersonPhone as TicketRequesterPhoneToWork,
                            requester.Phone2 as TicketRequesterPhoneToWork2,
                            requester.mPersonContact as TicketRequesterOtherContacts,
                            requester.sPersonDepartment as TicketRequesterDepartment,
                            requester.sPersonWorkPosition as TicketRequesterPosition,
                            requester.sPersonOffice as TicketRequesterOffice,
                            requesterManager.sPerson as TicketRequesterManagerName,
                            requester.sPersonPersonalNumber as TicketRequesterPersonalNumber,
                            requesterAccount.sAccount as TicketRequesterAccountName,
                            solver.sPersonMobile as TicketSolverMobile,
                            solver.Email2 as TicketSolverEmail2,
                            solver.sPersonPhone as TicketSolverPhoneToWork,
                            solver.Phone2 as TicketSolverPhoneToWork2,
                            solver.mPersonContact as TicketSolverOtherContacts,
                            solver.sPersonDepartment as TicketSolverDepartment,
                            solver.sPersonWorkPosition as TicketSolverPosition,
                            solver.sPersonOffice as TicketSolverOffice,
                            solverManager.sPerson as TicketSolverManagerName,
                            solver.sPersonPersonalNumber as TicketSolverPersonalNumber,
                            solverAccount.sAccount as TicketSolverAccountName,
                            sla.LocalizedSla as TicketSLA,
                            requestedFor.sPerson as TicketRequestedForName,
                            requestedFor.sPersonMobile as TicketRequestedForMobile,
                            requestedFor.sPersonEmail as TicketRequestedForEmail,
                            requestedFor.Email2 as TicketRequestedForEmail2,
                            requestedFor.sPersonPhone as TicketRequestedForPhoneToWork,
                            requestedFor.Phone2 as TicketRequestedForPhoneToWork2,
                            requestedFor.mPersonContact as TicketRequestedForOtherContacts,
                            requestedFor.sPersonDepartment as TicketRequestedForDepartment,
                            requestedFor.sPersonWorkPosition as TicketRequestedForPosition,
                            requestedFor.sPersonOffice as TicketRequestedForOffice,
                            requestedForManager.sPerson as TicketRequestedForManagerName,
                            requestedFor.sPersonPersonalNumber as TicketRequestedForPersonalNumber,
                            requestedForAccount.sAccount as TicketRequestedForAccountName
                        from 
	                        tHdTicket t
	                        inner join vHdSectionLoc s on s.iHdSectionId = t.liHdTicketHdSectionId and s.iHdSectionLocaleId = @localeId
	                        inner join vTicketTypeLoc p on p.id = s.TicketTypeId and p.TicketTypeLocaleId = @localeId
                            inner join vTicketStateLoc ts on ts.id = @ticketStateId and ts.TicketStateLocaleId = @localeId
                            inner join vSlaLoc sla on sla.iSlaId = t.liHdTicketSlaId and sla.SlaLocaleId = @localeId
	                        left join tAct ra on ra.liActHdTicketId = t.iHdTicketId and ra.ActOperationId = 3 -- Vyreseno
	                        left join tAct sa on sa.iActId = t.liHdTicketStartingActId
	                        left join tPerson solver on solver.iPersonId = t.liHdTicketSolverPersonId
                            inner join tPerson requester on requester.iPersonId = t.liHdTicketUserPersonId
                            left join tPerson requesterManager on requesterManager.iPersonId = requester.liPersonManagerPersonId
                            left join tPerson solverManager on solverManager.iPersonId = solver.liPersonManagerPersonId
                            left join tAccount requesterAccount on requesterAccount.iAccountId = requester.liAccountId
                            left join tAccount solverAccount on solverAccount.iAccountId = solver.liAccountId
                            left join tPerson requestedFor on requestedFor.iPersonId = t.RequestedForPersonId 
	                        left join tPerson requestedForManager on requestedForManager.iPersonId = requestedFor.liPersonManagerPersonId
	                        left join tAccount requestedForAccount on requestedForAccount.iAccountId = requestedFor.liAccountId
                        where t.iHdTicketId = @ticketId";

            using IConnectionScope scope = dbContext.GetScope();
            // Only the three values referenced in the SQL are passed; Dapper binds them by name to
            // @ticketId, @ticketStateId and @localeId.
            return scope.Connection.QuerySingleOrDefault<MessageForRequesterDataModel>(sql, new { ticketId, ticketStateId, localeId }, scope.Transaction);
        }

        /// <summary>
        /// Gives the outcome and the notes of an approval item from the ticket's most recently
        /// started approval. Only approvals whose state row has IsApprovalState = 1 count, and the
        /// WHERE on that flag excludes approvals with no matching state row despite the LEFT JOIN.
        /// The notes use the stored HTML when present and otherwise the plain notes with CRLF
        /// replaced by &lt;br&gt;.
        /// </summary>
        public ( ApprovalResult result, string comment ) GetRequesterTemplateApprovalResultComment(int ticketId)
        {
            Log.Trace("{TicketId}", ticketId);
            // Ordering is only by approval start time, so when one approval has several items the
            // query does not fix which of them TOP 1 returns.
            const string sql = @"
                          SELECT TOP 1 liHdTicketApprovalItemHdTicketApprovalItemResultId Result, isnull(ApprovalItemNotesHtml, replace(mHdTicketApprovalItemNotes, CHAR(13) + CHAR(10), '<br>')) Comment 
    FROM tHdTicketApproval a
    JOIN tHdTicketApprovalItem ON iHdTicketApprovalId = liHdTicketApprovalItemHdTicketApprovalId 
    LEFT JOIN TicketState ts on ts.id=a.TicketStateId
    WHERE liHdTicketApprovalHdTicketId = @ticketId
        and IsApprovalState = 1 
    ORDER BY dHdTicketApprovalStarted DESC";

            using IConnectionScope scope = dbContext.GetScope();
            // The untyped Dapper overload yields a dynamic row whose members are the column
            // aliases Result and Comment, or null when no approval qualifies.
            dynamic data = scope.Connection.QuerySingleOrDefault(sql, new { ticketId }, scope.Transaction);
            // A missing row or a NULL result id both fall back to ApprovalResult.NA. Otherwise the
            // stored result id is cast straight to the enum, so the enum values must match the ids
            // stored in that column.
            ApprovalResult result = (ApprovalResult)(data?.Result ?? ApprovalResult.NA);
            // Comment stays null both when no row exists and when both note columns are NULL, so
            // callers must handle null here.
            string comment = data?.Comment;
            return (result, comment);
        }

        /// <summary>
        /// Returns the localized approver template text for the ticket's current state in the given
        /// locale, or null when the ticket does not exist, the state is marked removed, or no
        /// localized row exists.
        /// </summary>
        public string GetMessageForApproverInLanguage(int ticketId, int localeId)
        {
            Log.Trace("{TicketId} {LocaleId}", ticketId, localeId);
            using IConnectionScope scope = dbContext.GetScope();

            // The ticket filter sits in the join condition, so the query yields only localized
            // rows of the one state that ticket currently has.
            const string sql = @"
                            select tsl.LocalizedMessageForApproverTemplate
	                            from vTicketStateLoc tsl
	                            inner join tHdTicket t on tsl.id = t.TicketStateId and t.iHdTicketId = @ticketId
	                            where tsl.Removed IS NULL and tsl.TicketStateLocaleId = @localeId
                            ";

            // QueryFirstOrDefault takes the first row without failing if several localized rows
            // match, and returns null for no rows.
            return scope.Connection.QueryFirstOrDefault<string>(sql, new { ticketId, localeId }, scope.Transaction);
        }

        /// <summary>
        /// Finds the newest act on the ticket whose ActMarkId is 1 and returns its id and HTML
        /// body. When there is none, it returns actId 0 and an empty string, so callers can test
        /// for 0 instead of null.
        /// </summary>
        public (int actId, string messageHtml) GetLatestImportantMessage(int ticketId)
        {
            Log.Trace("{TicketId}", ticketId);

            // Ordering by dAct descending makes TOP 1 the most recent qualifying act; acts sharing
            // the same timestamp are not further ordered.
            const string sql = @"
                select top 1 iActId, ActHtml
                from tAct
                where ActMarkId = 1 and liActHdTicketId = @ticketId
                order by dAct desc";

            using IConnectionScope scope = dbContext.GetScope();
            // The untyped overload gives a dynamic row exposing iActId and ActHtml by their column
            // names, or null when no act qualifies.
            dynamic data = scope.Connection.QueryFirstOrDefault(sql, new { ticketId }, scope.Transaction);

            // The explicit casts turn the dynamic members into the tuple's int and string. A
            // matching act whose ActHtml is NULL still yields its real id with a null messageHtml,
            // not an empty string.
            return data is not null ? ((int)data.iActId, (string)data.ActHtml) : (0, string.Empty);
        }
    }
}
