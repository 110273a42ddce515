/*
 * Validates ticket requests and hands the reads and writes to the ticket, state, act, person,
 * section and property repositories. Several methods check that the ticket exists before reaching
 * the repository, and they throw ArgumentException when it does not. Column updates are limited to
 * fixed whitelists of column names. An update saves the ticket, records a change entry for the
 * current person, and queues ticket-changed events on both the web service context and the webhook
 * context. Message-tag lookups read the tag list through a cache. Notification recipients come
 * from one SQL query built from three branches, one for each way a ticket can be assigned.
 */
using Mimerex.API.Common.Model;
using Mimerex.API.Common.Model.Database;
using static Mimerex.API.Common.Model.Database.TicketStateBehavior;
using Mimerex.API.Common.Repository.Interfaces;
using Mimerex.API.Common.Service;
using Mimerex.API.Common.Service.Interfaces;
using Mimerex.API.Context;
using Mimerex.API.Resources;
using Mimerex.API.SD.Model;
using Mimerex.API.SD.Repository.Interfaces;
using Mimerex.API.SD.Service.Interfaces;
using Mimerex.API.Utils;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Mimerex.API.SD.Service
{
    /// <summary>
    /// Dependencies arrive through the primary constructor and are used directly as captured
    /// parameters. Beyond what CacheUtil keeps for GetMessageTagCache, no state is held between
    /// calls.
    /// </summary>
    internal class TicketService(
            ITicketRepository ticketRepository,
            ITicketStateRepository ticketStateRepository,
            IActRepository actRepository,
            IMessageTemplateService messageTemplateService,
            ICustomQueryService customQueryService,
            ITicketChangeService ticketChangeService,
            IPersonRepository personRepository,
            ISectionRepository sectionRepository,
            IPropertyRepository propertyRepository,
            IWebServiceContext webServiceContext,
            ICurrentPersonService currentPersonService,
            ISectionMessageTagRepository sectionMessageTagRepository,
            ITicketAltMessageTagRepository ticketAltMessageTagRepository,
            IWebhookContext webhookContext) : ServiceBase,
            ITicketService
    {
        /// <summary>
        /// Loads the ticket and defers to the overload below, so an id the repository resolves to
        /// null yields false.
        /// </summary>
        public bool IsApprovalInProgress(int ticketId)
        {
            Log.Trace("{TicketId}", ticketId);

            tHdTicket t = ticketRepository.GetById(ticketId);
            return IsApprovalInProgress(t);
        }
        /// <summary>
        /// A null ticket counts as not in approval, and approval is judged only by ApprovalId being
        /// set.
        /// </summary>
        public bool IsApprovalInProgress(tHdTicket ticket)
        {
            Log.Trace("{IHdTicketId}", ticket?.iHdTicketId);
            return ticket?.ApprovalId != null;
        }

        public string GetStateNameInSectionLanguage(BehaviorId behaviorId, int ticketId, int sectionLanguageId)
        {
            Log.Trace("{TicketId} {SectionLanguageId}", ticketId, sectionLanguageId);

            // The state id for the behaviour on this ticket must be resolved first, because the
            // name lookup in the section language needs that id.
            int ticketStateId = ticketStateRepository.GetIdWithNullType(behaviorId, ticketId);
            return ticketStateRepository.GetNameInLanguage(ticketStateId, sectionLanguageId);
        }

        public string GetTicketNameTemplate(int sectionId)
        {
            Log.Trace("{SectionId}", sectionId);

            return ticketRepository.GetTicketNameTemplate(sectionId);
        }

        public tHdTicket GetById(int ticketId)
        {
            return ticketRepository.GetById(ticketId);
        }

        /// <summary>
        /// Builds the requester-facing text for a state change: it loads the localized template,
        /// fills in its placeholders for the ticket, then returns it either as HTML or as plain
        /// text.
        /// </summary>
        public string GetChangeStateTemplate(int ticketId, int stateId, int localeId, bool html, HtmlTextModel requesterNotice = null, bool isAfterApproval = false, int? commentActId = null)
        {
            Log.Trace("{TicketId} {StateId} {LocaleId} {Html} {IsAfterApproval} {CommentActId}", [ticketId, stateId, localeId, html, isAfterApproval, commentActId]);
            // Both the ticket and the state, the latter in the given locale, must exist before any
            // template work, and each failure throws ArgumentException.
            if (ticketRepository.GetById(ticketId) == null)
            {
                throw new ArgumentException($"Ticket with ID {ticketId} does not exist.");
            }
            if (ticketStateRepository.GetById(stateId, localeId) == null)
            {
                throw new ArgumentException($"State with ID {stateId} does not exist.");
            }

            // CultureInfo.GetCultureInfo throws CultureNotFoundException for a locale id it does
            // not know, so an invalid localeId fails here.
            CultureInfo locale = CultureInfo.GetCultureInfo(localeId);

            // A missing template becomes an empty string, so evaluation runs on empty text instead
            // of failing on null. CRLF pairs become <br> so that template line breaks survive in
            // HTML.
            string template = ticketRepository.GetTicketStateChangeTemplate(stateId, localeId) ?? "";
            template = template.Replace("\r\n", "<br>");

            // An explicit requesterNotice takes precedence; the comment act's HTML is loaded only
            // when no notice was given and commentActId has a value.
            if (requesterNotice == null && commentActId.HasValue)
            {
                string noticeText = actRepository.GetById(commentActId.Value).ActHtml;
                requesterNotice = new HtmlTextModel(noticeText, null);
            }

            string messageText = messageTemplateService.EvaluateForRequester(template, ticketId, locale, requesterNotice, isAfterApproval, false, stateId);

            // For plain-text callers, the HTML is stripped after evaluation, so any markup that
            // evaluation inserts is removed as well.
            return html
                    ? messageText
                    : HtmlUtils.StripHtml(messageText);
        }

        public IEnumerable<object> GetCustomTicketList(string columns, string filterCondition, string sorting, int localeId, int maxRecords, int? personId)
        {
            Log.Trace("{Columns} {FilterCondition} {Sorting} {LocaleId} {MaxRecords} {PersonId}", [columns, filterCondition, sorting, localeId, maxRecords, personId]);

            // The caller's column, filter and sort strings go into the query builder as given, and
            // the built query is then run as is.
            string query = customQueryService.BuildCustomTicketListQuery(columns, filterCondition, sorting, localeId, maxRecords, personId);
            return customQueryService.Run(query);
        }

        public void UpdateFts(int ticketId)
        {
            ticketRepository.UpdateFts(ticketId);
        }

        /// <summary>
        /// Validates the arguments before recording a change through the ticket change service, and
        /// returns that service's result.
        /// </summary>
        public int NewChange(int ticketId, int personId, string tableName, string columnName, object oldValue, object newValue, int? columnId = null)
        {
            Log.Trace("{TicketId} {PersonId} {TableName} {ColumnName} {OldValue} {NewValue} {ColumnId}", [ticketId, personId, tableName, columnName, oldValue, newValue, columnId]);

            if (!ticketRepository.Exists(ticketId))
            {
                throw new ArgumentException("ticketId");
            }

            // An id of 0 is rejected without a lookup; any other id must load a person record
            // whose iPersonId is non-zero.
            if (personId == 0 || personRepository.GetById(personId).iPersonId == 0)
            {
                throw new ArgumentException("personId");
            }

            // A null columnId is allowed but an explicit 0 is not, so the checks below effectively
            // only test HasValue.
            if (columnId == 0)
            {
                throw new ArgumentException("columnId");
            }

            // When exactly one of the table and column names is empty, a column id must stand in
            // for the missing one. For example, tableName "", columnName "Notice" and columnId
            // null throws "tableName", while columnId 5 passes. When both names are empty, none of
            // these checks fails.
            if (tableName.Length == 0 && columnName.Length > 0)
            {
                if (!(columnId.HasValue && columnId != 0))
                {
                    throw new ArgumentException("tableName");
                }
            }

            if (columnName.Length == 0 && tableName.Length > 0)
            {
                if (!(columnId.HasValue && columnId != 0))
                {
                    throw new ArgumentException("columnName");
                }
            }

            return ticketChangeService.NewChange(ticketId, personId, tableName, columnName, oldValue, newValue, columnId);
        }

        /// <summary>
        /// Returns null when the section has feedback turned off. Otherwise it builds a link ending
        /// in Id= and the ticket's feedback link id.
        /// </summary>
        public string GetFeedbackUrl(int ticketId)
        {
            Log.Trace("{TicketId}", ticketId);

            tHdSection section = sectionRepository.GetByTicketId(ticketId);
            // Returning here skips reading the link id and the web app URL property.
            if (!section.UseFeedback)
            {
                return null;
            }

            string feedbackLinkId = ticketRepository.GetFeedbackLinkId(ticketId);

            string webAppUrl = propertyRepository.WebAppUrl.Value;

            // With no custom URL, the default Feedback page under the web app URL is used, and a
            // slash is added only when the base lacks one.
            if (string.IsNullOrEmpty(section.CustomFeedbackUrl))
            {
                return webAppUrl + (webAppUrl.EndsWith("/") ? "" : "/") + "Feedback?Id=" + feedbackLinkId;
            }

            // An absolute custom URL is used as it is. Id is joined with "&" when the URL already
            // has a query string and with "?" otherwise.
            if (section.CustomFeedbackUrl.StartsWith("http://") || section.CustomFeedbackUrl.StartsWith("https://"))
            {
                return section.CustomFeedbackUrl + (section.CustomFeedbackUrl.Contains("?") ? "&" : "?") + "Id=" + feedbackLinkId;
            }

            // A relative custom path is appended to the web app URL. For example, the path
            // "Survey?x=1" on a base without a trailing slash gives base + "/Survey?x=1&Id=" +
            // link id.
            return webAppUrl + (webAppUrl.EndsWith("/") ? "" : "/") + section.CustomFeedbackUrl + (section.CustomFeedbackUrl.Contains("?") ? "&" : "?") + "Id=" + feedbackLinkId;
        }

        public string ForeignKeyInfo(int ticketId, string columnName)
        {
            Log.Trace("{TicketId} {ColumnName}", ticketId, columnName);
            
            // Only these seven display columns are accepted. The column is checked before the
            // ticket, so a bad name fails without a database call.
            if (!new[] { nameof(tHdTicket.SolverName), nameof(tHdTicket.SolverEmail), nameof(tHdTicket.TicketPriority), nameof(tHdTicket.SectionName), nameof(tHdTicket.SLAname), nameof(tHdTicket.FirstActText), nameof(tHdTicket.StateName) }
                .Contains(columnName))
            {
                throw new ArgumentException(string.Format(Localization.UnrecognizedOrForbiddenColumn, columnName));
            }

            if(!ticketRepository.Exists(ticketId))
            {
                throw new ArgumentException("ticketId");
            }

            return ticketRepository.ForeignKeyInfo(ticketId, columnName);
        }

        public void UpdateColumnValue(int ticketId, string columnName, string newValue)
        {
            Log.Trace("{TicketId} {ColumnName} {NewValue}", ticketId, columnName, newValue);

            // Only these ten ticket columns may be changed through this method; any other name
            // throws with the localized message.
            if (!new[] { nameof(tHdTicket.mHdTicketNotice), 
                        nameof(tHdTicket.sHdTicketGroup), 
                        nameof(tHdTicket.sHdTicketDeviceCode), 
                        nameof(tHdTicket.sHdTicketUserPhone), 
                        nameof(tHdTicket.mHdTicketUserContact), 
                        nameof(tHdTicket.sHdTicketUserMobile), 
                        nameof(tHdTicket.sHdTicketUserOffice), 
                        nameof(tHdTicket.sHdTicketUserDepartment), 
                        nameof(tHdTicket.sHdTicketUserWorkPosition), 
                        nameof(tHdTicket.sHdTicketUserCompany) }
            .Contains(columnName))
            {
                throw new ArgumentException(string.Format(Localization.UnrecognizedOrForbiddenColumn, columnName));
            }

            if (!ticketRepository.Exists(ticketId))
            {
                throw new ArgumentException("ticketId");
            }

            tHdTicket ticket = ticketRepository.GetById(ticketId);

            // The old value is read before Set so that the change entry can record both values.
            string oldValue = ticket.Get<tHdTicket, string>(columnName);
            // The object returned by Set is assigned back, so the saved ticket and the ticket sent
            // with the events are the updated instance.
            ticket = ticket.Set(columnName, newValue);
            ticketRepository.Update(ticket);

            // The change is recorded under the current person through the overload without a table
            // name, after the ticket has been saved.
            ticketChangeService.NewChange(ticketId, currentPersonService.Get().iPersonId, columnName, oldValue, newValue);

            // The changed column is qualified with the "tHdTicket." prefix, and the same event is
            // queued on both the web service and webhook contexts.
            webServiceContext.Events.AddTicketChangedEvent(ticket, "tHdTicket." + columnName);
            webhookContext.Events.AddTicketChangedEvent(ticket, "tHdTicket." + columnName);
        }

        /// <summary>
        /// Finds the people to notify about the ticket of the given act. The teams flag switches
        /// the notification channel checks, and expression is appended as an extra condition to
        /// every branch.
        /// </summary>
        public IEnumerable<tPerson> GetTicketSolverOrOperators(string expression, int actId, bool teams = false)
        {
            Log.Trace("{Expression} {ActId} {Teams}", expression, actId, teams);

            // There are three branches, one per assignment case. The first covers a ticket with no
            // solver person and no solver group, and returns the section operators for the
            // requester's roles, deduplicated with DISTINCT. The second returns the assigned
            // solver person. The third returns the members of the solver group role when the group
            // is set and no person is. The ticket conditions exclude each other, so UNION ALL
            // gives rows from one branch only. Every branch requires section membership and an
            // active, visible, enabled person. Without teams, an email is required, and a missing
            // profile value counts as opted in; with teams, the profile value must be 1.
            string sQuery = $@"
				SELECT DISTINCT P.sPersonEmail, P.sPerson, P.iPersonId, P.iPersonLocaleId, P.AzureAdObjectId
				FROM tAct A
					INNER JOIN tHdTicket HDT ON HDT.iHdTicketId = A.liActHdTicketId
					INNER JOIN tRolePerson RP ON RP.liRolePersonPersonId = HDT.liHdTicketUserPersonId
					INNER JOIN vHdSectionOperator SO ON SO.RequesterRoleId = RP.liRolePersonRoleId and HdSectionId = HDT.liHdTicketHdSectionId
					INNER JOIN tPerson P ON P.iPersonId = SO.PersonId AND P.dPersonRemoved IS NULL
					INNER JOIN tHdSection HDS ON HDS.iHdSectionId = HDT.liHdTicketHdSectionId
					INNER JOIN vHdSectionPerson AS HDSP ON HDSP.liHdSectionPersonHdSectionId = HDT.liHdTicketHdSectionId AND HDSP.liHdSectionPersonPersonId=P.iPersonId
					LEFT JOIN ProfileValue PV ON PV.ValueName = '{NotificationUtil.GetProfileValueItemName(teams)}' AND PV.PersonId=P.iPersonId AND [Backup] = 0
				WHERE A.iActId=@actId
					{(teams ? "" : "and P.sPersonEmail IS NOT NULL")} AND P.dPersonRemoved IS NULL AND P.bHidden = 0 AND P.bPersonAccountDisabled = 0
					AND HDT.liHdTicketSolverPersonId IS NULL AND HDT.SolverGroupRoleId IS NULL
					AND (PV.IntValue = 1 {(teams ? "" :"OR PV.IntValue IS NULL")})
					AND {expression}

				UNION ALL

				SELECT P.sPersonEmail, P.sPerson, P.iPersonId, P.iPersonLocaleId, P.AzureAdObjectId
				FROM tAct A
					INNER JOIN tHdTicket HDT ON HDT.iHdTicketId = A.liActHdTicketId
					INNER JOIN vHdSectionPerson HDSP ON HDSP.liHdSectionPersonHdSectionId = HDT.liHdTicketHdSectionId
					INNER JOIN tPerson P ON P.iPersonId = HDSP.liHdSectionPersonPersonId AND P.dPersonRemoved IS NULL
					INNER JOIN tHdSection HDS ON HDS.iHdSectionId = HDT.liHdTicketHdSectionId
					LEFT JOIN ProfileValue PV ON PV.ValueName = '{NotificationUtil.GetProfileValueItemName(teams)}' AND PV.PersonId=P.iPersonId AND [Backup] = 0
				WHERE A.iActId=@actId
					{(teams ? "" : "and P.sPersonEmail IS NOT NULL")} AND P.dPersonRemoved IS NULL AND P.bHidden = 0 AND P.bPersonAccountDisabled = 0
					AND liHdTicketSolverPersonId = iPersonId
					AND (PV.IntValue = 1 {(teams ? "" :"OR PV.IntValue IS NULL")})
					AND {expression}

				UNION ALL

				SELECT P.sPersonEmail, P.sPerson, P.iPersonId, P.iPersonLocaleId, P.AzureAdObjectId
				FROM tAct A
					INNER JOIN tHdTicket HDT ON HDT.iHdTicketId = A.liActHdTicketId
					INNER JOIN tRolePerson RP ON RP.liRolePersonRoleId = HDT.SolverGroupRoleId
					INNER JOIN tPerson P ON P.iPersonId = RP.liRolePersonPersonId AND P.dPersonRemoved IS NULL
					INNER JOIN vHdSectionPerson AS HDSP ON HDSP.liHdSectionPersonHdSectionId = HDT.liHdTicketHdSectionId AND HDSP.liHdSectionPersonPersonId=P.iPersonId
					INNER JOIN tHdSection HDS ON HDS.iHdSectionId = HDT.liHdTicketHdSectionId
					LEFT JOIN ProfileValue PV ON PV.ValueName = '{NotificationUtil.GetProfileValueItemName(teams)}' AND PV.PersonId=P.iPersonId AND [Backup] = 0
				WHERE A.iActId=@actId
					{(teams ? "" : "and P.sPersonEmail IS NOT NULL")} AND P.dPersonRemoved IS NULL AND P.bHidden = 0 AND P.bPersonAccountDisabled = 0

                    AND HDT.SolverGroupRoleId IS NOT NULL AND HDT.liHdTicketSolverPersonId IS NULL
					AND (PV.IntValue = 1 {(teams ? "" :"OR PV.IntValue IS NULL")})
					AND {expression}";

            // The act id goes to the repository together with the SQL text for the @actId
            // parameter.
            return ticketRepository.GetUsersFromQuery(sQuery, actId);
        }

        public tHdTicket GetByMessageTagInText(string text)
        {
            int ticketId = 0;
            // The cached tags are tried in order, the first one that parses a non-zero id from the
            // text wins, and a null result is treated as 0.
            foreach (TicketMessageTag messageTag in GetMessageTagCache())
            {
                ticketId = messageTag.GetIdFromText(text) ?? 0;
                if (ticketId != 0) break;
            }

            tHdTicket ticket = null;
            // An id of 0 means that no tag matched, and the method returns null.
            if (ticketId != 0)
            {
                ticket = ticketRepository.GetById(ticketId);

                //posibly persons hid ticketId in altMessageTag value
                if (ticket == null)
                {
                    // When no ticket has the parsed id, the alternate tag stored for that id is
                    // used, but only if its full tag text appears in the message. The ticket it
                    // points to is then loaded, and that result may still be null.
                    tHdTicketAltMessageTag altMessageTag = ticketAltMessageTagRepository.GetByTicketId(ticketId);
                    if (altMessageTag != null && text.Contains(altMessageTag.sHdTicketAltMessageTag))
                    {
                        ticket = ticketRepository.GetById(altMessageTag.liHdTicketAltMessageTagHdTicketId);
                    }
                }
            }
            return ticket;
        }

        private IEnumerable<TicketMessageTag> GetMessageTagCache()
        {
            // The type name is the cache key, and the repository's GetAll is passed as the factory
            // together with 10 as the third argument.
            return CacheUtil.GetOrCreateCachedItem(nameof(TicketMessageTag), sectionMessageTagRepository.GetAll, 10);
        }

        public bool HasClosedAllChildRequests(int ticketId)
        {
            // Non-positive ids are rejected before the existence query, and both failures report
            // the parameter name.
            if (ticketId <= 0)
                throw new ArgumentException(nameof(ticketId));

            if (!ticketRepository.Exists(ticketId))
                throw new ArgumentException(nameof(ticketId));

            return ticketRepository.HasClosedAllChildRequests(ticketId);
        }

        public void MarkAsRead(int ticketId)
        {
            Log.Trace("{TicketId}", ticketId);
            // The ticket is validated before the read mark is stored for the current person; the
            // async version below follows the same order.
            ValidateTicket(ticketId);
            ticketRepository.MarkAsRead(ticketId, currentPersonService.Get().iPersonId);
        }

        public async Task MarkAsReadAsync(int ticketId, CancellationToken cancellationToken)
        {
            Log.Trace("{TicketId}", ticketId);
            ValidateTicket(ticketId);
            await ticketRepository.MarkAsReadAsync(ticketId, currentPersonService.Get().iPersonId, cancellationToken);
        }

        /// <summary>
        /// Rejects ids below 1 without touching the database, then checks that the ticket exists.
        /// Each failure throws ArgumentException.
        /// </summary>
        private void ValidateTicket(int ticketId)
        {
            if (ticketId < 1)
            {
                throw new ArgumentException("Argument $ticketId must be greater than 0.");
            }

            if (!ticketRepository.Exists(ticketId))
            {
                throw new ArgumentException($"Ticket with ID ${ticketId} does not exist.");
            }
        }

        public void MarkAsUnread(int ticketId)
        {
            Log.Trace("{TicketId}", ticketId);
            // Runs the same two checks as ValidateTicket inline before clearing the read mark for
            // the current person.
            if (ticketId < 1)
            {
                throw new ArgumentException("Argument $ticketId must be greater than 0.");
            }

            if (!ticketRepository.Exists(ticketId))
            {
                throw new ArgumentException($"Ticket with ID ${ticketId} does not exist.");
            }

            ticketRepository.MarkAsUnread(ticketId, currentPersonService.Get().iPersonId);
        }

        public async Task<int> GetTicketCountWithInternalTargetWithinLast12MonthsAsync(CancellationToken cancellationToken = default)
        {
            Log.Trace("");
            return await ticketRepository.GetTicketCountWithInternalTargetWithinLast12MonthsAsync(cancellationToken);
        }

        public async Task<int?> GetRequesterIdAsync(int ticketId, CancellationToken cancellationToken)
        {
            Log.Trace("{TicketId}", ticketId);
            return await ticketRepository.GetRequesterIdAsync(ticketId, cancellationToken);
        }

        /// <summary>
        /// The id is passed straight to the repository, whose result is returned without further
        /// checks.
        /// </summary>
        public async Task<int> GetMergedTicketIdAsync(int id, CancellationToken cancellationToken)
        {
            Log.Trace("{Id}", id);
            return await ticketRepository.GetMergedTicketIdAsync(id, cancellationToken);
        }
    }
}
