/*
 * Opens an approval on a ticket and creates its approval items, each public method inside one
 * database transaction. Each entry path resolves the acting person, writes the approval row and
 * points the ticket at it, generates an unevaluated message act, creates the item that refers to
 * that act, fills the act's template and only then notifies. EnterBySchema starts from the first
 * schema step and lets automatic approval act on the new item, while EnterByPerson creates a
 * single item for a named approver. AddApprovers works on the approval already recorded on the
 * ticket and reuses the message act of its active items where one exists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Mimerex.API.Common.Model;
using Mimerex.API.Common.Model.Database;
using Mimerex.API.Common.Service;
using Mimerex.API.Common.Service.Interfaces;
using Mimerex.API.SD.Repository.Interfaces;
using Mimerex.API.SD.Service.Interfaces;
using Mimerex.Context.DB;

namespace Mimerex.API.SD.Service
{
    /// <summary>
    /// Starts an approval on a ticket (tHdTicketApproval) and creates its first approval items
    /// (tHdTicketApprovalItem), either from a schema step or for one approver; adds approvers to
    /// the running approval.
    /// </summary>
    internal class EnterApprovalService : ServiceBase, IEnterApprovalService
    {
        /// <summary>
        /// Supplies the connection scope whose transaction wraps all writes of each public method,
        /// including the ticket update inside StartApproval.
        /// </summary>
        private readonly IDbContext dbContext;
        private readonly ITicketRepository ticketRepository;
        private readonly ITicketApprovalRepository ticketApprovalRepository;
        private readonly ITicketApprovalItemRepository ticketApprovalItemRepository;
        private readonly IApprovalSchemaItemRepository approvalSchemaItemRepository;
        private readonly IApprovalService approvalService;
        private readonly IMessageTemplateService messageTemplateService;
        private readonly IActRepository actRepository;
        /// <summary>
        /// Consulted only when the caller passes no acting person or passes 0.
        /// </summary>
        private readonly ICurrentPersonService currentPersonService;
        /// <summary>
        /// Each method creates its notification service from this factory at the point where it
        /// sends.
        /// </summary>
        private readonly INotificationServiceFactory notificationServiceFactory;

        public EnterApprovalService(IDbContext dbContext, ITicketRepository ticketRepository, ITicketApprovalRepository ticketApprovalRepository,
            ITicketApprovalItemRepository ticketApprovalItemRepository, IApprovalSchemaItemRepository approvalSchemaItemRepository,
            IApprovalService approvalService, IMessageTemplateService messageTemplateService, IActRepository actRepository,
            ICurrentPersonService currentPersonService, INotificationServiceFactory notificationServiceFactory)
        {
            this.dbContext = dbContext;
            this.ticketRepository = ticketRepository;
            this.ticketApprovalRepository = ticketApprovalRepository;
            this.ticketApprovalItemRepository = ticketApprovalItemRepository;
            this.approvalSchemaItemRepository = approvalSchemaItemRepository;
            this.approvalService = approvalService;
            this.messageTemplateService = messageTemplateService;
            this.actRepository = actRepository;
            this.currentPersonService = currentPersonService;
            this.notificationServiceFactory = notificationServiceFactory;
        }

        /// <summary>
        /// Returns the id of the approval item left open, or 0 when the schema yields no step or
        /// automatic approval has already decided it.
        /// </summary>
        public int EnterBySchema(int ticketId, int schemaId, int? personId, HtmlTextModel approvalNotice, DateTime? approvalBegin = null, int? initialSchemaStep = null, bool ignoreRights = false)
        {
            Log.Trace("{TicketId} {SchemaId} {PersonId} {ApprovalBegin} {InitialSchemaStep} {IgnoreRights}", ticketId, schemaId, personId, approvalBegin, initialSchemaStep, ignoreRights);

            using (IConnectionScope scope = this.dbContext.GetScope())
            {
                scope.BeginTransaction();

                // Asks for the schema's starting item for this ticket; initialSchemaStep, when
                // given, is passed through to choose which step that is.
                var schemaItemId = this.approvalSchemaItemRepository.GetFirstBySchema(schemaId, ticketId, initialSchemaStep);
                if (!schemaItemId.HasValue)
                {
                    // Nothing has been written yet, so no approval row exists after this return
                    // and the ticket keeps its current ApprovalId.
                    scope.CommitTransaction();
                    return 0;
                }

                // The same begin time stamps the approval row, the step lookup and the item, so
                // all three agree.
                var begin = approvalBegin ?? DateTime.UtcNow;
                var actingPersonId = this.ResolvePersonId(personId);
                // The ticket must exist, because StartApproval reads its id and state without a
                // null check.
                var ticket = this.ticketRepository.GetById(ticketId);
                var approval = this.StartApproval(ticket, schemaId, actingPersonId, begin);
                // The act is created before the item because the item stores the act's id as its
                // message for approvers.
                var act = this.messageTemplateService.GenerateUnevaluatedComment(approval.iHdTicketApprovalId, ticketId, actingPersonId, ignoreRights);

                // GetStep reads the approval through tHdTicket.ApprovalId, set by StartApproval.
                var step = this.approvalSchemaItemRepository.GetStep(ticketId, schemaItemId.Value, begin);
                // The approver is passed as null so that the schema item decides who approves;
                // when no step is found the expiry becomes 0 hours.
                var item = this.approvalService.CreateApprovalItem(null, schemaItemId, step?.ExpirationHours ?? 0, begin, approval.iHdTicketApprovalId, act.iActId, ticketId, actingPersonId);
                this.EvaluateMessageForApprover(act, ticketId, approvalNotice);

                // The notification is sent before automatic approval runs, so it goes out for the
                // item even if that check then settles it.
                this.notificationServiceFactory.Create().NotifyOnTicketApprovalItem(item.iHdTicketApprovalItemId);
                // The ticket is fetched again here rather than reusing the instance that
                // StartApproval updated.
                var openItemId = this.approvalService.CheckAutomaticApproval(step, this.ticketRepository.GetById(ticketId), item.iHdTicketApprovalItemId, true);

                scope.CommitTransaction();
                return openItemId;
            }
        }

        /// <summary>
        /// Starts an approval without a schema, with one item for the given approver. A system
        /// update (sample data) sends no notification.
        /// </summary>
        public int EnterByPerson(int ticketId, int approverPersonId, double expirationHours, int? personId, HtmlTextModel approvalNotice, DateTime? approvalBegin = null, bool ignoreRights = false, bool isSystemUpdated = false)
        {
            Log.Trace("{TicketId} {ApproverPersonId} {ExpirationHours} {PersonId} {ApprovalBegin} {IgnoreRights} {IsSystemUpdated}", ticketId, approverPersonId, expirationHours, personId, approvalBegin, ignoreRights, isSystemUpdated);

            using (IConnectionScope scope = this.dbContext.GetScope())
            {
                scope.BeginTransaction();

                var begin = approvalBegin ?? DateTime.UtcNow;
                var actingPersonId = this.ResolvePersonId(personId);
                var ticket = this.ticketRepository.GetById(ticketId);
                // A null schema id records this approval as one without a schema.
                var approval = this.StartApproval(ticket, null, actingPersonId, begin);
                var act = this.messageTemplateService.GenerateUnevaluatedComment(approval.iHdTicketApprovalId, ticketId, actingPersonId, ignoreRights);

                // The expiry is taken exactly as the caller gave it, and no schema item is linked
                // to the item.
                var item = this.approvalService.CreateApprovalItem(approverPersonId, null, expirationHours, begin, approval.iHdTicketApprovalId, act.iActId, ticketId, actingPersonId);
                this.EvaluateMessageForApprover(act, ticketId, approvalNotice);

                if (!isSystemUpdated)
                {
                    // Unlike EnterBySchema, the named approver is passed along with the item id.
                    this.notificationServiceFactory.Create().NotifyOnTicketApprovalItem(item.iHdTicketApprovalItemId, approverPersonId);
                }

                scope.CommitTransaction();
                // The new item's id is returned whether or not a notification was sent.
                return item.iHdTicketApprovalItemId;
            }
        }

        /// <summary>
        /// Adds one item per approver to the ticket's running approval, sharing the message of its
        /// open items; returns how many items were created (0 when no approval runs).
        /// </summary>
        public int AddApprovers(int ticketId, IEnumerable<int> approverIds, int? personId, HtmlTextModel approvalNotice, DateTime? approvalBegin)
        {
            Log.Trace("{TicketId} {PersonId} {ApprovalBegin}", ticketId, personId, approvalBegin);

            // This read and the guard below run before any scope is opened, so an early return
            // starts no transaction.
            var ticket = this.ticketRepository.GetById(ticketId);
            // A missing ticket, a ticket with no approval or a null id list returns 0. An empty
            // list gets past this guard, may still create a message act, and then returns 0.
            if (ticket?.ApprovalId == null || approverIds == null)
            {
                return 0;
            }

            using (IConnectionScope scope = this.dbContext.GetScope())
            {
                scope.BeginTransaction();

                var begin = approvalBegin ?? DateTime.UtcNow;
                var actingPersonId = this.ResolvePersonId(personId);
                // Uses the message act of the first active item. With no active items
                // FirstOrDefault gives 0, and so does an item whose act id is 0; both lead to a
                // new act.
                var actId = this.ticketApprovalItemRepository.GetActive(ticketId).Select(i => i.MessageForApproverActId).FirstOrDefault();
                if (actId == 0)
                {
                    // Unlike the other two entry methods, this call passes no ignoreRights
                    // argument.
                    var act = this.messageTemplateService.GenerateUnevaluatedComment(ticket.ApprovalId.Value, ticketId, actingPersonId);
                    actId = act.iActId;
                    this.EvaluateMessageForApprover(act, ticketId, approvalNotice);
                }

                var created = 0;
                var notificationService = this.notificationServiceFactory.Create();
                // Distinct drops repeated ids, so for example the ids 5, 7, 5 create two items and
                // the method returns 2.
                foreach (var approverId in approverIds.Distinct())
                {
                    // Items added here get an expiry of 0 hours and no schema item.
                    var item = this.approvalService.CreateApprovalItem(approverId, null, 0, begin, ticket.ApprovalId.Value, actId, ticketId, actingPersonId);
                    notificationService.NotifyOnTicketApprovalItem(item.iHdTicketApprovalItemId, approverId);
                    created++;
                }

                scope.CommitTransaction();
                return created;
            }
        }

        private int ResolvePersonId(int? personId)
        {
            // Both null and 0 count as no person; for example, a personId of 0 resolves to the
            // current person's id.
            return personId.HasValue && personId.Value != 0 ? personId.Value : this.currentPersonService.Get().iPersonId;
        }

        /// <summary>
        /// Writes the approval row and points the ticket to it.
        /// </summary>
        private tHdTicketApproval StartApproval(tHdTicket ticket, int? schemaId, int personId, DateTime begin)
        {
            // TicketStateId keeps the state the ticket was in when this approval began.
            var approval = new tHdTicketApproval
            {
                liHdTicketApprovalHdTicketId = ticket.iHdTicketId,
                TicketStateId = ticket.TicketStateId,
                liHdTicketApprovalApprovalSchemaId = schemaId,
                dHdTicketApprovalStarted = begin,
                liHdTicketApprovalStartedPersonId = personId
            };
            // The approval's id, which the ticket link and every caller read right after this,
            // comes from this call.
            this.ticketApprovalRepository.Create(approval);

            ticket.ApprovalId = approval.iHdTicketApprovalId;
            // This update stores the new ApprovalId on the ticket, which AddApprovers later checks
            // for.
            this.ticketRepository.Update(ticket);
            return approval;
        }

        /// <summary>
        /// Fills the state's message template for approvers, with the notice given on entry, into
        /// the message act once its items exist; an empty template stays empty.
        /// </summary>
        private void EvaluateMessageForApprover(tAct act, int ticketId, HtmlTextModel approvalNotice)
        {
            // A null act returns here as well.
            if (string.IsNullOrEmpty(act?.ActHtml))
            {
                return;
            }

            // The act's own id goes into the evaluation together with the notice, and the result
            // overwrites the template text on the same act.
            act.ActHtml = this.messageTemplateService.EvaluateForApprover(act.ActHtml, ticketId, act.iActId, approvalNotice);
            this.actRepository.Update(act);
        }
    }
}
