/*
 * Resolves a batch of tickets with one shared message. The id constructor loads non-removed
 * tickets, proposes a back-resolve date from the first ticket, and seeds the message with the
 * signature. Execute reloads the tickets, validates cost and attachments, and builds one HTML
 * message carrying attachments from both upload ids. It then resolves each ticket in its own
 * transaction and collects the created acts. The cost is applied to those acts at the end. Most
 * per-ticket failures are rolled back and only raise a flag, but a back-resolve failure aborts the
 * batch.
 */
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Infrastructure.Data;
using Mimerex.WebApp.Models.Database;
using Mimerex.WebApp.Resources;
using Mimerex.WebApp.Service.Common.Interfaces;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using Mimerex.API.Common.Model;
using Mimerex.API.SD.Exceptions;
using ValidationException = Mimerex.API.SD.Exceptions.ValidationException;

namespace Mimerex.WebApp.Models
{
    public class TicketsResolveModel : TicketsActionModel
    {
        [Display(ResourceType = typeof(Localization), Name = "MessageForApplicant")]
        public string Message { get; set; }
        public AttachmentsModel Attachments { get; set; }

        public bool BackResolveUsed { get; set; }
        public CustomDateTimeModel BackResolveDate { get; set; }

        public Guid UniqueUploadId { get; set; }

        public UrlHelper Url { get; set; }

        public bool DontNotifyUser { get; set; }

        public bool ShowTicketStateCannotBeChangedMessage { get; set; }

        /// <summary>
        /// True only when every ticket allows back resolution; an empty ticket list also gives
        /// true.
        /// </summary>
        public bool BackResolutionEnabled
        {
            get
            {
                foreach (tHdTicket ticket in TicketList)
                {
                    if (!ticket.BackResolutionEnabled)
                        return false;
                }
                return true;
            }
        }

        /// <summary>
        /// Here the seed message is empty, so Message ends up as an empty string.
        /// </summary>
        public TicketsResolveModel() : base()
        {
            string message = "";
            Message = String.IsNullOrEmpty(message) ? "" : "<br />" + message;

            Cost = new WorkTimeCostModel();
            Attachments = new AttachmentsModel();
            UniqueUploadId = Guid.NewGuid();
            ShowTicketStateCannotBeChangedMessage = false;
        }

        /// <summary>
        /// Reads the first ticket, so at least one non-removed ticket must match the ids.
        /// </summary>
        public TicketsResolveModel(string ticketIds) : base(ticketIds, FillTicketList.OnlyNotRemoved)
        {
            tHdTicket ticket = TicketList[0];

            BackResolveDate = new CustomDateTimeModel(ticket.SuggestResolveDate, true);

            string message = Signature;
            // A non-empty signature is placed after a line break so typed text goes above it; an
            // empty signature leaves Message empty.
            Message = String.IsNullOrEmpty(message) ? "" : "<br />" + message;

            Cost = new WorkTimeCostModel();
            Attachments = new AttachmentsModel();
            UniqueUploadId = Guid.NewGuid();

            // Inline images in the signature are copied to temporary storage under UniqueUploadId
            // so the editor can show them.
            Message = AttachmentHelper.InsertIntextImageTemporaryToHtml(Message, UniqueUploadId);
            ShowTicketStateCannotBeChangedMessage = false;
        }

        public override void Execute()
        {
            using (var connScope = ConnectionScope.Get())
            {
                // Reloads the ticket list with every ticket, not only the non-removed ones used by
                // the constructor.
                FillList(FillTicketList.All);
                if (Cost != null && !Cost.Validate())
                {
                    throw new ValidationException(string.Empty, Localization.InvalidCostFormat);
                }

                Attachments?.Validate();
                Message = tAct.ProcessHtmlAndImages(Message, UniqueUploadId);
                var documentsStore = DIContainerAccessor.Get<ITemporaryDocumentsStore>();
                var allAttachments = documentsStore.ToApiAttachments(Attachments.UniqueUploadId);
                // Merges uploaded attachments with inline images; Union drops duplicates by the
                // items' default equality.
                allAttachments = allAttachments.Union(documentsStore.ToApiAttachments(UniqueUploadId));
                var htmlMessage = new HtmlTextModel(Message, allAttachments);

                if (BackResolveDate != null)
                {
                    // The checkbox decides whether the date is used at all; when unchecked, the
                    // posted date is ignored.
                    BackResolveDate.HasValue = BackResolveUsed;
                }

                List<tAct> acts = new List<tAct>();

                foreach (tHdTicket ticket in TicketList)
                {
                    try
                    {
                        connScope.BeginTransaction();
                        int actId = tHdTicket.ResolveTicket(ticket, PersonPrincipal.CurrentPersonId, htmlMessage, null, BackResolveDate?.Value, !DontNotifyUser);
                        // An act id of 0 or below means no resolve act was created, so that
                        // ticket's changes are rolled back.
                        if (actId > 0)
                        {
                            tAct act = tAct.Get(actId);
                            connScope.CommitTransaction();
                            acts.Add(act);
                        }
                        else
                        {
                            connScope.RollbackTransaction();
                        }
                    }
                    catch (BackResolveException backResolveEx)
                    {
                        // Rethrowing here stops the whole batch; tickets resolved earlier stay
                        // committed.
                        throw new ValidationException(string.Empty, backResolveEx.Message);
                    }
                    catch (System.Exception ex)
                    {
                        // These failures set a flag for the view. Every caught exception is rolled
                        // back and the loop continues with the next ticket.
                        if(ex is RequiredFieldsException || ex is ValidationException || ex is CantResolveTicketInsufficientRightsException)
                        {
                            ShowTicketStateCannotBeChangedMessage = true;
                        }
                        connScope.RollbackTransaction();
                    }
                }

                // Applies the entered work time and cost only to the acts of tickets that were
                // actually resolved.
                Cost.UpdateActs(acts);
            }
        }
    }
}
