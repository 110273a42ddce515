/*
 * Solver-side reopening of a ticket. The id constructor prefills the message with the user's HTML
 * signature and creates a new upload id for its inline images. Execute checks the ticket, cost and
 * attachments, and hands a ticket whose solver is no longer active back to the operator. It then
 * calls SolverReopen and keeps the resulting act id in ReopenActId.
 */
using Mimerex.API.SD.Exceptions;
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Infrastructure.Data;
using Mimerex.WebApp.Models.Database;
using Mimerex.WebApp.Models.Exceptions;
using Mimerex.WebApp.Resources;
using System;
using System.ComponentModel.DataAnnotations;

namespace Mimerex.WebApp.Models
{
    public class TicketReopenModel : TicketActionModel
    {
        [Display(ResourceType = typeof(Mimerex.WebApp.Resources.Localization), Name = "MessageForApplicant")]
        public string Message { get; set; }

        public bool DontNotifyUser { get; set; }
        public AttachmentsModel Attachments { get; set; }
        public WorkTimeCostModel Cost { get; set; }
        public Guid UniqueUploadId { get; set; }
        public string RequesterLanguageAbbr { get; set; }
        public int ReopenActId { get; set; }

        public TicketReopenModel()
        {
            Cost = new WorkTimeCostModel();
            Attachments = new AttachmentsModel();
        }

        public TicketReopenModel(int id) : base(id)
        {
            string defaultSignature = PersonPrincipal.CurrentPerson.DefaultEmailSignatureHtml(id, 0);
            Message = string.IsNullOrEmpty(defaultSignature) ? "" : ("<br />" + defaultSignature);
            Cost = new WorkTimeCostModel();
            Attachments = new AttachmentsModel();
            UniqueUploadId = Guid.NewGuid();
            // Runs after UniqueUploadId is set, since the signature's inline images are tied to
            // that id.
            Message = AttachmentHelper.InsertIntextImageTemporaryToHtml(Message, UniqueUploadId);
            // The requester language is filled only when translation is both activated and
            // enabled. It is the two-letter code of the requester's locale; for example, locale
            // 1033 gives "en".
            if (ActivationHelper.IsAutomaticContentTranslationActivated && API.Common.DbProperty.AutomaticContentTranslation_Enabled)
            {
                RequesterLanguageAbbr = new System.Globalization.CultureInfo(Ticket.RequesterPerson.LocaleId()).TwoLetterISOLanguageName;
            }
        }

        public override void Execute()
        {
            if (Ticket == null)
                throw new TicketNotFoundException(TicketId);

            if (Cost != null && !Cost.Validate())
                throw new API.SD.Exceptions.ValidationException(string.Empty, Localization.InvalidCostFormat);

            if(Ticket.SolverPerson != null)
            {
                if (Ticket.SolverPerson.bHidden || Ticket.SolverPerson.bPersonAccountDisabled || Ticket.SolverPerson.dPersonRemoved != null)
                {
                    // Reloads the ticket after the hand-back, so SolverReopen works on the updated
                    // solver and state instead of the cached entity.
                    Ticket.ReturnToOperatorInactiveUser();
                    Ticket = tHdTicket.Get(Ticket.iHdTicketId);
                }
            }

            if (Attachments != null)
                Attachments.Validate();

            // Notification is the inverse of DontNotifyUser. UniqueUploadId is the id the
            // signature images were registered under, separate from the attachments' upload id.
            Ticket.SolverReopen(PersonPrincipal.CurrentPerson, Message, Ticket, Attachments.UniqueUploadId, out int actId, UniqueUploadId, !DontNotifyUser, Cost);
            ReopenActId = actId;
        }
    }
}
