/*
 * Reopens a batch of selected tickets on behalf of the current person. The ticketIds constructor
 * prepares a message from the signature with a new upload id, along with cost and attachments.
 * Execute reloads the tickets, prepares the cost and validates the attachments once, then reopens
 * each ticket the person may reopen. A ticket whose solver is hidden, disabled or removed is first
 * handed back to the operator. Refused reopens and exceptions are counted as skipped tickets.
 */
using Mimerex.API.Common.Model;
using Mimerex.API.SD;
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Infrastructure.Data;
using static Mimerex.WebApp.Infrastructure.Data.DelayedNotification;
using Mimerex.WebApp.Models.Database;
using Mimerex.WebApp.Service.Common.Interfaces;
using System;
using System.ComponentModel.DataAnnotations;

namespace Mimerex.WebApp.Models
{
    public class TicketsReopenModel : TicketsActionModel
    {
        [Display(ResourceType = typeof(Resources.Localization), Name = "MessageForApplicant")]
        public string Message { get; set; }
        public AttachmentsModel Attachments { get; set; }
        public Guid UniqueUploadId { get; set; }
        public UrlHelper Url { get; set; }
        public CumulativeError Error { get; set; }

        public TicketsReopenModel() : base()
        {
            Cost = new WorkTimeCostModel();
            Attachments = new AttachmentsModel();
            // Only a skip template is given, so the counts appear in SkippedMsg.
            Error = new CumulativeError(null, Resources.Localization.SomeRequestsCouldntBeOpened);
        }

        public TicketsReopenModel(string ticketIds) : base(ticketIds, FillTicketList.OnlyNotRemoved)
        {
            var signature = Signature;
            Message = string.IsNullOrEmpty(signature) ? "" : ("<br />" + signature);
            Cost = new WorkTimeCostModel();
            Attachments = new AttachmentsModel();
            UniqueUploadId = Guid.NewGuid();
            Message = AttachmentHelper.InsertIntextImageTemporaryToHtml(Message, UniqueUploadId);
            Error = new CumulativeError(null, Resources.Localization.SomeRequestsCouldntBeOpened);
        }

        public override void Execute()
        {
            FillList(FillTicketList.All);
            Error.Tickets = TicketList.Count;
            WorkTimeCostModel workTimeCost = null;
            if (Cost != null)
                workTimeCost = Cost.SplitToMultipleTickets(TicketList.Count);
            Attachments?.Validate();

            foreach (var hdt in TicketList)
            {
                try
                {
                    // Tickets that cannot be reopened are left out without being counted as
                    // skipped.
                    if (!hdt.CanReopen(PersonPrincipal.CurrentPersonId))
                        continue;

                    var caa = new CustomAutoAction(hdt.iHdTicketId, PersonPrincipal.CurrentPersonId);
                    if (hdt.SolverPerson != null && (hdt.SolverPerson.bHidden || hdt.SolverPerson.bPersonAccountDisabled || hdt.SolverPerson.dPersonRemoved != null))
                    {
                        hdt.ReturnToOperatorInactiveUser();
                        // The solver id and order are read back from the database so the in-memory
                        // ticket matches the change before it is reopened.
                        var dbHdt = Models.Database.tHdTicket.Get(hdt.iHdTicketId);
                        hdt.liHdTicketSolverPersonId = dbHdt.liHdTicketSolverPersonId;
                        hdt.iHdTicketSolverOrder = dbHdt.iHdTicketSolverOrder;
                    }

                    // Two upload ids are passed: the AttachmentsModel's and the model's own, which
                    // is the one used for the message's inline images.
                    if (!hdt.SolverReopen(PersonPrincipal.CurrentPerson, Message, hdt, Attachments.UniqueUploadId, out int newSolverId, UniqueUploadId, true, workTimeCost))
                        Error.AddSkipReason(null);
                }
                catch (Exception)
                {
                    // The template is already set, so AddSkipReason(null) here and after a refused
                    // reopen only raises SkippedTickets.
                    Error.AddSkipReason(null);
                }
            }
        }
    }
}
