/*
 * Changes the deadline of a batch of selected tickets. The ticketIds constructor loads the tickets
 * that are not removed and drops those the current person may not handle. It also builds a message
 * from the signature, tied to a new upload id for inline images. Execute reloads and filters the
 * tickets the same way, changes each ticket whose deadline differs in its own transaction, and
 * then applies the shared cost to the acts it created.
 */
using Mimerex.API.Common.Model;
using Mimerex.API.SD;
using Mimerex.API.SD.Model;
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Infrastructure.Data;
using Mimerex.WebApp.Models.Database;
using Mimerex.WebApp.Service.Common.Interfaces;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;

namespace Mimerex.WebApp.Models
{
    public class TicketsDeadlineModel : TicketsActionModel
    {
        [Display(ResourceType = typeof(Resources.Localization), Name = "MessageForApplicant")]
        public string Message { get; set; }
        public CustomDateTimeModel Deadline {  get; set; }
        public bool DontNotifyUser {  get; set; }
        /// <summary>
        /// Set by RemoveInvalidTickets when at least one selected ticket was excluded, so the view
        /// can warn about it.
        /// </summary>
        public bool ShowWarning { get; private set; }
        /// <summary>
        /// Created in the ticketIds constructor; Execute uses it to find the images and temporary
        /// documents uploaded under the same id.
        /// </summary>
        public Guid UniqueUploadId {  get; set; }
        public UrlHelper Url { get; set; }

        public TicketsDeadlineModel() : base()
        {
            Cost = new WorkTimeCostModel();
        }

        public TicketsDeadlineModel(string ticketIds) : base(ticketIds, FillTicketList.OnlyNotRemoved)
        {
            RemoveInvalidTickets();
            var signature = Signature;
            Message = string.IsNullOrEmpty(signature) ? "" : ("<br />" + signature);
            Cost = new WorkTimeCostModel();
            UniqueUploadId = Guid.NewGuid();
            Deadline = new CustomDateTimeModel(null);
            Message = AttachmentHelper.InsertIntextImageTemporaryToHtml(Message, UniqueUploadId);
        }

        /// <summary>
        /// A ticket is excluded when its section has a custom workflow URL or the person holds none
        /// of the five listed roles on it. Removal waits until after the loop because a list cannot
        /// change while it is being enumerated.
        /// </summary>
        private void RemoveInvalidTickets()
        {
            var invalidTicketList = new List<tHdTicket>();
            foreach (var hdt in TicketList)
            {
                var hasPermission = Infrastructure.PersonPrincipal.CurrentPerson.HaveTicketRole(
                    hdTicketId: hdt.iHdTicketId,
                    roles: tPerson.TicketRoles.SectionSolver | tPerson.TicketRoles.SectionOperator | tPerson.TicketRoles.SectionManager | tPerson.TicketRoles.TicketSolver | tPerson.TicketRoles.TicketSolverGroupMember);
                if (!string.IsNullOrEmpty(hdt.Section.sHdSectionHdTicketCustomWorkflowUrl) || !hasPermission)
                {
                    invalidTicketList.Add(hdt);
                }
            }
            if (invalidTicketList.Count > 0)
            {
                ShowWarning = true;
                foreach (var hdt in invalidTicketList)
                    TicketList.Remove(hdt);
            }
        }

        public override void Execute()
        {
            using (ScopeInfo si = ConnectionScope.Get())
            {
                // The tickets are reloaded in all states and filtered again, so the exclusion
                // rules are applied at execution time rather than taken from the form.
                FillList(FillTicketList.All);
                RemoveInvalidTickets();
                var actIntList = new List<tAct>();
                Message = tAct.ProcessHtmlAndImages(Message, UniqueUploadId);
                // SilentChange is passed for every ticket when DontNotifyUser is set.
                var deadlineFlags = DontNotifyUser ? API.SD.Ticket.ChangeDeadlineFlags.SilentChange : API.SD.Ticket.ChangeDeadlineFlags.None;
                foreach (var hdt in TicketList)
                {
                    // A ticket already at the requested deadline gets no transaction, no act and
                    // no comment.
                    if (hdt.dHdTicketDeadline != Deadline.Value)
                    {
                        try
                        {
                            si.BeginTransaction();
                            var tempDocStore = Infrastructure.DIContainerAccessor.Get<ITemporaryDocumentsStore>();
                            // The attachments are read for each ticket, so every deadline comment
                            // carries the same uploaded files.
                            var attachments = tempDocStore.ToApiAttachments(UniqueUploadId);
                            HtmlTextModel comment = new HtmlTextModel(Message, attachments);
                            int actId = API.SD.Ticket.ChangeDeadline(hdt.iHdTicketId, Deadline.Value, comment, null, deadlineFlags);
                            // When no act is created, the transaction is committed before moving
                            // on to the next ticket.
                            if (actId <= 0)
                            {
                                si.CommitTransaction();
                                continue;
                            }
                            tAct act = tAct.Get(actId);
                            si.CommitTransaction();
                            actIntList.Add(act);
                        }
                        catch (Exception)
                        {
                            // Only this ticket's changes are rolled back; the exception is
                            // swallowed and the loop goes on, so the failed ticket is not
                            // reported.
                            si.RollbackTransaction();
                        }
                    }
                }
                // Cost is applied only to acts from committed changes; the list is empty when no
                // deadline changed.
                Cost.UpdateActs(actIntList);
            }
        }
    }
}
