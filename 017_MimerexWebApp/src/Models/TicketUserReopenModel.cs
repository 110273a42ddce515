/*
 * Requester-side reopening with a reason. Construction mirrors the solver form: an HTML signature,
 * a new upload id for its inline images, and empty cost and attachments. Both constructors also
 * create a SharedPersonModel from the current person. Execute checks that the ticket exists and
 * that the cost and attachments are valid, then calls RequesterReopen and stores the returned act
 * id.
 */
using System;
using System.ComponentModel.DataAnnotations;
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Infrastructure.Data;
using Mimerex.WebApp.Models.Database;
using Mimerex.API.SD.Exceptions;
using Mimerex.WebApp.Models.Exceptions;
using Mimerex.WebApp.Resources;

namespace Mimerex.WebApp.Models
{
    public class TicketUserReopenModel : TicketActionModel
    {
        [Display(ResourceType = typeof(Mimerex.WebApp.Resources.Localization), Name = "Reason")]
        public string Message { get; set; }

        public WorkTimeCostModel Cost { get; set; }
        public AttachmentsModel Attachments { get; set; }
        public SharedPersonModel SharedPerson { get; set; }
        public Guid UniqueUploadId { get; set; }
        public int ReopenActId { get; set; }

        public TicketUserReopenModel()
        {
            Attachments = new AttachmentsModel();
            Cost = new WorkTimeCostModel();
            SharedPerson = new SharedPersonModel(PersonPrincipal.CurrentPerson);
        }

        public TicketUserReopenModel(int id) : base(id)
        {
            Cost = new WorkTimeCostModel();
            string defaultSignature = PersonPrincipal.CurrentPerson.DefaultEmailSignatureHtml(id, 0);
            Message = string.IsNullOrEmpty(defaultSignature) ? "" : ("<br />" + defaultSignature);
            Attachments = new AttachmentsModel();
            SharedPerson = new SharedPersonModel(PersonPrincipal.CurrentPerson); ;
            UniqueUploadId = Guid.NewGuid();
            Message = AttachmentHelper.InsertIntextImageTemporaryToHtml(Message, UniqueUploadId);
        }

        public override void Execute()
        {
            if (Ticket == null)
                throw new TicketNotFoundException(TicketId);

            if (Cost != null && !Cost.Validate())
                throw new API.SD.Exceptions.ValidationException(string.Empty, Localization.InvalidCostFormat);

            if (Attachments != null)
                Attachments.Validate();

            // On a shared login, the reopening person is the one picked through SharedPerson;
            // otherwise it is the current user.
            tPerson reopenPerson = PersonPrincipal.Current.IsShared ? SharedPerson.GetSharedPerson() : PersonPrincipal.CurrentPerson;
            // Two upload ids are passed: the attachments' own id and the one used for the
            // message's inline images.
            ReopenActId = Ticket.RequesterReopen(reopenPerson, Message, Ticket, Attachments.UniqueUploadId, UniqueUploadId, Cost);
        }
    }
}
