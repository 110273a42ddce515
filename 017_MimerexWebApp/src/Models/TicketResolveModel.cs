/*
 * Holds the form data for resolving a ticket. This covers the requester notice with its
 * attachments, an optional back-dated resolve time and the cost. It also covers the approver
 * comment with its own attachments and upload id, and the columns that must be filled for the
 * Solved state. The id constructor loads those required columns, prefills the notice with the
 * user's HTML signature plus a new upload id for its inline images, and proposes the ticket's
 * suggested resolve date.
 */
using Mimerex.API.Common.Model.Database;
using Mimerex.API.SD;
using Mimerex.API.SD.Model;
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Infrastructure.Data;
using Mimerex.WebApp.Models.Database;
using Mimerex.WebApp.Models.Exceptions;
using Mimerex.WebApp.Models.SD.Ticket;
using Dapper.Contrib.Extensions;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace Mimerex.WebApp.Models
{
    public class TicketResolveModel : RequiredColumnsModel
    {
        #region Resolve

        [Display(ResourceType = typeof(Mimerex.WebApp.Resources.Localization), Name = "MessageForApplicant")]
        public string RequesterNotice { get; set; }

        public int ResolvedActId;
        public bool AutomaticClose { get; set; }

        public AttachmentsModel AttachmentsForRequester { get; set; }
        public bool BackResolveUsed { get; set; }
        public CustomDateTimeModel BackResolveDate { get; set; }
        public WorkTimeCostModel Cost { get; set; }

        public Guid UniqueUploadIdForRequester { get; set; }
        public bool HasClosedAllChildRequests { get; set; }
        public string RequesterLanguageAbbr { get; set; }

        #endregion Resolve

        #region ApprovalNotice

        [Display(ResourceType = typeof(Mimerex.WebApp.Resources.Localization), Name = "CommentForApprover")]
        public string ApprovalNotice { get; set; }

        public AttachmentsModel AttachmentsForApproval { get; set; }
        public Guid UniqueUploadIdForApproval { get; set; }

        #endregion ApprovalNotice

        #region ShowCommentForApproval

        public bool ShowCommentForApproval { get; set; }

        #endregion ShowCommentForApproval

        public string ServiceLanguageAbbr { get; set; }

        public TicketResolveModel()
        {
            Cost = new WorkTimeCostModel();
        }

        public TicketResolveModel(int ticketId) : base(ticketId)
        {
            HasClosedAllChildRequests = true;
            LoadStuff();
            string defaultSignature = PersonPrincipal.CurrentPerson.DefaultEmailSignatureHtml(ticketId, 0);
            RequesterNotice = string.IsNullOrEmpty(defaultSignature) ? "" : ("<br />" + defaultSignature);
            Cost = new WorkTimeCostModel();
            AttachmentsForRequester = new AttachmentsModel();
            BackResolveDate = new CustomDateTimeModel(Ticket.SuggestResolveDate, true, false);
            UniqueUploadIdForRequester = Guid.NewGuid();
            // Runs after UniqueUploadIdForRequester is set, since the signature's inline images
            // are tied to that id.
            RequesterNotice = AttachmentHelper.InsertIntextImageTemporaryToHtml(RequesterNotice, UniqueUploadIdForRequester);
        }

        public override void Execute()
        {
        }

        /// <summary>
        /// Replaces Required with a new empty list on every call. It then asks RequiredColumns for
        /// the Solved behavior before the base loading runs.
        /// </summary>
        public override void LoadStuff()
        {
            Required = new List<tColumn>();
            RequiredColumns(TicketStateBehavior.BehaviorId.Solved);
            base.LoadStuff();
        }
    }

}
