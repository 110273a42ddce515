/*
 * Looks up a ticket approval item by id and derives two values from it: the HTML of the act it
 * names as the approvers' message, and the time the item started, with a fallback time from the
 * caller. A third method hands a schema item id straight to the schema item repository. All three
 * repositories are injected once through the constructor and are only read by these methods.
 */
using System;
using Mimerex.API.Common.Model.Database;
using Mimerex.API.Common.Service;
using Mimerex.API.SD.Repository.Interfaces;
using Mimerex.API.SD.Service.Interfaces;

namespace Mimerex.API.SD.Service
{
    /// <summary>
    /// Reads single approval steps (tHdTicketApprovalItem) and their schema items.
    /// </summary>
    internal class ApprovalItemService : ServiceBase, IApprovalItemService
    {
        private readonly ITicketApprovalItemRepository ticketApprovalItemRepository;
        private readonly IApprovalSchemaItemRepository approvalSchemaItemRepository;
        private readonly IActRepository actRepository;

        public ApprovalItemService(ITicketApprovalItemRepository ticketApprovalItemRepository, IApprovalSchemaItemRepository approvalSchemaItemRepository, IActRepository actRepository)
        {
            this.ticketApprovalItemRepository = ticketApprovalItemRepository;
            this.approvalSchemaItemRepository = approvalSchemaItemRepository;
            this.actRepository = actRepository;
        }

        /// <summary>
        /// The message for approvers is the act the approval item points to
        /// (MessageForApproverActId), filled in when the approval was entered; empty when the item
        /// or its act is missing.
        /// </summary>
        public string GetActualMessageForApproverForApprovalStep(int ticketId, int approvalItemId, int? personId, int localeId, bool showButtons = false, bool preserveButtonElements = false)
        {
            Log.Trace("{TicketId} {ApprovalItemId} {PersonId} {LocaleId} {ShowButtons} {PreserveButtonElements}", ticketId, approvalItemId, personId, localeId, showButtons, preserveButtonElements);

            // The ticket, person, locale and button arguments reach only the trace line above; the
            // lookup itself uses the item id alone.
            var approvalItem = this.ticketApprovalItemRepository.GetById(approvalItemId);
            // An act id of 0 means no message act was recorded, so no act lookup is made for it.
            if (approvalItem == null || approvalItem.MessageForApproverActId == 0)
            {
                return string.Empty;
            }

            // An act that no longer exists, or one whose HTML is null, also gives an empty string,
            // so callers never receive null.
            return this.actRepository.GetById(approvalItem.MessageForApproverActId)?.ActHtml ?? string.Empty;
        }

        public DateTime GetApprovalItemStarted(int approvalItemId, DateTime? approvalStarted)
        {
            var approvalItem = this.ticketApprovalItemRepository.GetById(approvalItemId);
            // A Started value equal to default(DateTime) counts as not set and falls through to
            // the caller's time.
            if (approvalItem != null && approvalItem.Started != default)
            {
                return approvalItem.Started;
            }

            // With no usable item time and a null approvalStarted, this returns default(DateTime)
            // rather than throwing.
            return approvalStarted.GetValueOrDefault();
        }

        public tApprovalSchemaItem GetApprovalSchemaItemById(int approvalSchemaItemId)
        {
            // Whatever the repository returns for an unknown id reaches the caller unchanged.
            return this.approvalSchemaItemRepository.GetById(approvalSchemaItemId);
        }
    }
}
