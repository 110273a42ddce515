/*
 * Carries one approver's decision (accept, reject or cancel) on a ticket approval from the web
 * form into the approval service. The ticket constructor or SetByApprovalItemId fills the ticket,
 * the result and a starting message holding the current person's signature, plus a fresh upload id
 * for inline images. Execute then, in one transaction, processes the message HTML, gathers
 * temporary attachments under both upload ids and calls Approval.Approve, Reject or Cancel
 * according to the result. ExecuteBySystem runs the same path with a localized automatic-approval
 * text and the system person as approver.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Transactions;
using Mimerex.API.Common.Model;
using Mimerex.API.Common.Model.Database;
using Mimerex.API.SD;
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Infrastructure.Data;
using Mimerex.WebApp.Models.Database;
using Mimerex.WebApp.Models.Exceptions;
using Mimerex.WebApp.Resources;
using Mimerex.WebApp.Service.Common.Interfaces;
using Mimerex.WebApp.Shared.Enums;
using Dapper;
using Microsoft.AspNetCore.Html;
using Newtonsoft.Json;
using AttachmentHelper = Mimerex.WebApp.Infrastructure.AttachmentHelper;
using Exceptions = Mimerex.WebApp.Models.Exceptions;

namespace Mimerex.WebApp.Models
{
    /// <summary>
    /// Class will call approval process for selected ticket
    /// </summary>
    public class TicketApprovalModel : TicketMessageSignatureModel
    {
        /// <summary>
        /// Set only by ExecuteBySystem and never reset, so any later Execute on the same instance
        /// also runs as the system.
        /// </summary>
        private bool _system;

        [Display(ResourceType = typeof (Localization), Name = "Comments")]
        public override string Message { get; set; }

        public Guid UniqueUploadId { get; set; }

        /// <summary>
        /// Approval item id, witch will be approved
        /// </summary>
        public int ApprovalItemId { get; set; }

        public AttachmentsModel Attachments { get; set; }
        /// <summary>
        /// These three values reach Approval.Approve only when the result is Accepted; Rejected and
        /// Canceled ignore them.
        /// </summary>
        public bool FinishApproval;
        public int? NextApprovalSchemaItemId;
        public int? ApproverPersonId;
        /// <summary>
        /// Written by GetTicketClosing with the state the approval result would move the ticket to.
        /// </summary>
        private int? newStateId {  get; set;}
        private string _approvalItemPerson {  get; set;}
        public string ApprovalItemPerson
        {
            get
            {
                // Null means not loaded yet; if the query finds no row the field stays null, so
                // the query runs again on each access.
                if(_approvalItemPerson == null)
                {
                    _approvalItemPerson = getApprovalItemPerson();
                }
                return _approvalItemPerson;
            }
        }
        /// <summary>
        /// Approval result (accepted/rejected/canceled)
        /// </summary>
        public ApprovalResult ApprovalResultTicket { get; set; }

        public int ApprovalId { get; set; }

        public string ServiceLanguageAbbr { get; set; }

        public TicketApprovalModel()
        {
            Attachments = new AttachmentsModel();
            _approvalItemPerson = null;
        }

        public TicketApprovalModel(ApprovalResult ApprovalResult)
        {
            Attachments = new AttachmentsModel();
            ApprovalResultTicket = ApprovalResult;
            _approvalItemPerson = null;
        }

        public TicketApprovalModel(int ticketId, ApprovalResult ApprovalResult) : base(ticketId)
        {
            Attachments = new AttachmentsModel();

            ApprovalResultTicket = ApprovalResult;

            // A new id per model keeps this form's inline images apart; Execute later reads
            // temporary attachments stored under it.
            UniqueUploadId = Guid.NewGuid();
            String signature = GetApproverSignatureHtml(ticketId);
            // The leading line break puts the signature on its own line below the comment; with no
            // signature the message starts empty.
            this.Message = string.IsNullOrEmpty(signature) ? "" : "<br />" + signature;
            this.Message = AttachmentHelper.InsertIntextImageTemporaryToHtml(this.Message, UniqueUploadId);
            _approvalItemPerson = null;
        }

        public void SetByApprovalItemId(int approvalItemId)
        {
            ApprovalItemId = approvalItemId;
            // The stored result id is cast straight to ApprovalResult, so the enum values must
            // match the ids in the approval item table.
            tHdTicketApprovalItem approvalItem = DIContainerAccessor.Get<Mimerex.API.SD.Service.Interfaces.IApprovalService>().GetApprovalItemById(approvalItemId);
            ApprovalResultTicket = (ApprovalResult)approvalItem.liHdTicketApprovalItemHdTicketApprovalItemResultId;
            ApprovalId = approvalItem.liHdTicketApprovalItemHdTicketApprovalId;
            // Resolved by query; when no approval row matches, FirstOrDefault yields 0.
            TicketId = getRelatedTicketId(approvalItemId);

            UniqueUploadId = Guid.NewGuid();

            // Must run after TicketId is set above, because the signature is built for that
            // ticket.
            String signature = GetApproverSignatureHtml(TicketId);
            this.Message = string.IsNullOrEmpty(signature) ? "" : "<br />" + signature;
            this.Message = AttachmentHelper.InsertIntextImageTemporaryToHtml(this.Message, UniqueUploadId);

            if (ActivationHelper.IsAutomaticContentTranslationActivated)
            {
                if (API.Common.DbProperty.AutomaticContentTranslation_Enabled)
                {
                    var languageId = this.Ticket.Section.DefaultLanguageId;
                    // The section's default language id, or the database default locale, is read
                    // as a culture id; for example 1033 gives "en".
                    ServiceLanguageAbbr = new System.Globalization.CultureInfo(languageId.HasValue ? languageId.GetValueOrDefault() : tLocale.GetDefaultDbLocaleId()).TwoLetterISOLanguageName;
                }                
            }
        }

        public bool GetTicketClosing()
        {
            // A null result means the approval result changes no state, so the ticket cannot
            // close.
            newStateId = this.Ticket.ApprovalChangeState(ApprovalResultTicket);
            if (newStateId == null)
                return false;

            Mimerex.API.Common.Model.Database.TicketState state = API.SD.TicketState.GetById(newStateId.Value);
            // True when the target state has closed behavior or closes after solution.
            return state.TicketStateBehaviorId == (int)TicketStateBehaviorEnum.Closed || state.CloseAfterSolution;
        }

        public static String GetApproverSignatureHtml(Int32 ticketId)
        {
            using var connScope = ConnectionScope.Get();
            string signature = PersonPrincipal.CurrentPerson.DefaultEmailSignatureHtml(ticketId, 0);
            if (string.IsNullOrEmpty(signature))
                signature = Mimerex.Hd.Db.GetGeneratedSignature(connScope.LegacyConnection, connScope.LegacyTransaction, PersonPrincipal.CurrentPersonId, true);
            // Any existing signature class is stripped before every div gets the "sign
            // mimerex-user-signature" class, so a signature already carrying the class does not
            // end up with a second class attribute on its div.
            signature = signature.Replace("class=\"mimerex-user-signature\"", string.Empty);
            signature = signature.Replace("<div", "<div class=\"sign mimerex-user-signature\"");
            return signature;
        }

        /// <exception cref="TicketNotFoundException">Thrown when TicketId doesn't exists</exception>
        /// <exception cref="Exceptions.RequiredFieldsException">Thrown when required attribute is missing</exception>
        public override void Execute()
        {
            if (Ticket == null)
                throw new TicketNotFoundException(TicketId);

            using var connScope = ConnectionScope.Get();
            // The message processing, attachment gathering and approval call share this
            // transaction; if anything throws, CommitTransaction below is never reached.
            connScope.BeginTransaction();

            if (_system)
            {
                // The system path discards any typed message and uses the requester-approval text
                // in the section's language.
                Message = Localization.ResourceManager.GetString("ApprovedAutomaticallyByRequester", Ticket.Section.SectionLanguage());
            }
            else
            {
                Message = tAct.ProcessHtmlAndImages(Message, UniqueUploadId);
            }

            if (null != this.Attachments)
                this.Attachments.Validate();

            IEnumerable<API.Common.Model.IAttachment> attachments = null;

            var tempDocStore = DIContainerAccessor.Get<ITemporaryDocumentsStore>();

            // Union merges the message's inline images with the files from the attachments form,
            // dropping equal entries found under both ids.
            attachments = tempDocStore.ToApiAttachments(UniqueUploadId)
                .Union(tempDocStore.ToApiAttachments(this.Attachments.UniqueUploadId));

            var message = new HtmlTextModel(Message, attachments);

            try
            {
                switch (ApprovalResultTicket)
                {
                    case ApprovalResult.Accepted:
                        // On the system path the system person replaces ApproverPersonId as
                        // approver.
                        Approval.Approve(Ticket.iHdTicketId,
                        message,
                        _system ? tPerson.GetSystemPerson().iPersonId : ApproverPersonId,
                        NextApprovalSchemaItemId,
                        FinishApproval,
                        false
                        );
                        break;
                    case ApprovalResult.Rejected:
                        Approval.Reject(Ticket.iHdTicketId, message, null, false);
                        break;
                    case ApprovalResult.Canceled:
                        Approval.Cancel(Ticket.iHdTicketId);
                        break;
                    default:
                        // Thrown inside the try but not caught below, so it propagates unchanged
                        // and the transaction is not committed.
                        throw new NotImplementedException($"Operation {ApprovalResultTicket} not implemented for approval result.");
                }
            }
            catch (API.SD.Exceptions.RequiredFieldsException e)
            {
                // The service exception is rethrown as the web-layer type, keeping its field list
                // and adding a localized message.
                throw new Exceptions.RequiredFieldsException(e.Fields, Localization.MissingRequiredColumnsApprovalNoLink);
            }

            connScope.CommitTransaction();
        }

        public void ExecuteBySystem()
        {
            _system = true;
            // Execute reads the flag set just above, so the order of these two lines matters.
            Execute();
        }

        private int getRelatedTicketId(int approvalItemId)
        {
            using var connScope = ConnectionScope.Get();

            var ticketId = connScope.Connection.Query<int>(@"
                select a.liHdTicketApprovalHdTicketId 
                from tHdTicketApproval a
                inner join tHdTicketApprovalItem i on i.liHdTicketApprovalItemHdTicketApprovalId = a.iHdTicketApprovalId
                where i.iHdTicketApprovalItemId = @approvalItemId", new { approvalItemId }, connScope.Transaction).FirstOrDefault();

            return ticketId;
        }

        private string getApprovalItemPerson()
        {
            using var connScope = ConnectionScope.Get();

            // Returns null when the approval item or its person does not exist.
            var personName = connScope.Connection.Query<string>(@"
                select p.sPerson
                from tPerson p
                inner join tHdTicketApprovalItem ai on ai.liHdTicketApprovalItemPersonId = p.iPersonId
                where ai.iHdTicketApprovalItemId = @approvalItemId", new { approvalItemId = ApprovalItemId }, connScope.Transaction).FirstOrDefault();

            return personName;
        }
    }
}
