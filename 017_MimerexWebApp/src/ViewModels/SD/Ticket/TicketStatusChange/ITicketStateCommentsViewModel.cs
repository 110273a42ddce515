/*
 * Extends the new ticket form contract with two comment blocks, one for an approver and one for a
 * requester, each holding text, attachments and its own upload id, plus the ticket itself.
 */
using Mimerex.WebApp.Models;
using Mimerex.WebApp.Models.Admin.FormEditor;
using Mimerex.WebApp.Models.Database;
using Mimerex.WebApp.Resources;
using Mimerex.WebApp.ViewModels.SD.Ticket;
using System;
using System.ComponentModel.DataAnnotations;

namespace Mimerex.WebApp.ViewModels.SD.Ticket.TicketStatusChange;

public interface ITicketStateCommentsViewModel : INewTicketFormViewModel
{
    /// <summary>
    /// The field label is the CommentForApprover entry looked up on Localization.
    /// </summary>
    [Display(ResourceType = typeof(Localization), Name = "CommentForApprover")]
    string ApprovalNotice { get; set; }
    AttachmentsModel AttachmentsForApproval { get; set; }
    Guid UniqueUploadIdForApproval { get; set; }

    [Display(ResourceType = typeof(Localization), Name = "CommentForRequester")]
    string RequesterNotice { get; set; }
    AttachmentsModel AttachmentsForRequester { get; set; }
    Guid UniqueUploadIdForRequester { get; set; }
    tHdTicket Ticket { get; set; }
}
