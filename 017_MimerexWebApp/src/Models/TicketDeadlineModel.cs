/*
 * Carries the form data for changing a ticket's deadline, with a message to the requester, an
 * optional cost and a flag that suppresses notification. The numbered constructor fills in the
 * user's signature and the stored deadline, or the SLA-derived deadline when none is stored, plus
 * a fresh upload id. When automatic translation is active, it also records the requester's
 * language. Execute checks the cost, turns the message and its temporary uploads into an HTML
 * model and passes everything to the API's ChangeDeadline, keeping the returned act id.
 */
using System.ComponentModel.DataAnnotations;
using System.Globalization;

using Mimerex.API.Common.Model;
using Mimerex.API.SD;
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Infrastructure.Data;
using Mimerex.WebApp.Models.Database;
using Mimerex.WebApp.Resources;
using Mimerex.WebApp.Service.Common.Interfaces;

namespace Mimerex.WebApp.Models
{
    /// <summary>
    /// This model transfers data between view and controller when manipulating ticket in action "Deadline"
    /// This action is tied to TicketDeadlineModel.cshtml view and TicketController Deadline methods.
    /// </summary>
    public class TicketDeadlineModel : TicketActionModel
    {
        [Display(ResourceType = typeof(Localization), Name = "MessageForApplicant")]
        public string Message { get; set; }
        public bool DontNotifyUser { get; set; }
        public WorkTimeCostModel Cost { get; set; }
        public CustomDateTimeModel Deadline { get; set; }
        public Guid UniqueUploadId { get; set; }
        /// <summary>
        /// Two-letter ISO language of the requester's locale; left null unless automatic content
        /// translation is both activated and enabled.
        /// </summary>
        public string RequesterLanguageAbbr { get; set; }
        public int DeadlineActId { get; set; }

        #region Constructors
        public TicketDeadlineModel()
        {
            Cost = new WorkTimeCostModel();
        }

        public TicketDeadlineModel(int id) : base(id)
        {
            using (ConnectionScope.Get())
            {
                string signature = PersonPrincipal.CurrentPerson.DefaultEmailSignatureHtml(id, 0);
                this.Message = string.IsNullOrEmpty(signature) ? "" : "<br />" + signature;
                Cost = new WorkTimeCostModel();
                Deadline = new CustomDateTimeModel(Ticket.dHdTicketDeadline);
                // With no stored deadline, the form proposes the one computed from the ticket's
                // SLA.
                if (!Deadline.HasValue)
                {
                    Deadline.Value = Ticket.GetDeadlineAcordingSLA();
                }
                UniqueUploadId = Guid.NewGuid();
                Message = AttachmentHelper.InsertIntextImageTemporaryToHtml(Message, UniqueUploadId);
            }
            if (ActivationHelper.IsAutomaticContentTranslationActivated && Mimerex.API.Common.DbProperty.AutomaticContentTranslation_Enabled)
            {
                RequesterLanguageAbbr = new CultureInfo(Ticket.RequesterPerson.LocaleId()).TwoLetterISOLanguageName;
            }
        }
        #endregion

        /// <summary>
        /// Executes field execution by model.
        /// </summary>
        public override void Execute()
        {
            if (this.Ticket == null)
            {
                throw new Models.Exceptions.TicketNotFoundException(TicketId);
            }

            if (Cost != null && !Cost.Validate())
            {
                throw new Mimerex.API.SD.Exceptions.ValidationException(string.Empty, Localization.InvalidCostFormat);
            }

            // Process message
            Message = tAct.ProcessHtmlAndImages(Message, UniqueUploadId);
            // The attachments are read from the temporary store under the same UniqueUploadId that
            // ProcessHtmlAndImages used, so inline images and uploads travel together.
            var tds = DIContainerAccessor.Get<ITemporaryDocumentsStore>();
            var list = tds.ToApiAttachments(UniqueUploadId);
            var messageModel = new HtmlTextModel(Message, list);


            // Starts with no flags and adds NotNotifyAboutChange only when the user ticked
            // DontNotifyUser.
            Mimerex.API.SD.Ticket.ChangeDeadlineFlags flags = Mimerex.API.SD.Ticket.ChangeDeadlineFlags.None;
            if (DontNotifyUser)
            {
                flags |= Mimerex.API.SD.Ticket.ChangeDeadlineFlags.NotNotifyAboutChange;
            }
            // A null Cost is passed on as a null cost model; the returned act id is stored in
            // DeadlineActId.
            DeadlineActId = Mimerex.API.SD.Ticket.ChangeDeadline(TicketId, Deadline.Value, messageModel, Cost?.ToApiCostModel(),flags);
        }

    }
}
