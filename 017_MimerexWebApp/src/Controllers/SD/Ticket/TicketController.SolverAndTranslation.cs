/*
 * Serves three JSON endpoints of the ticket controller. One reports whether the current user can
 * solve a ticket in a chosen section and solver group. One translates a message together with a
 * translated header, formatted by the ticket service. One returns a ticket template's column map,
 * extended with HTML links for the attachments copied from that template into a temporary upload
 * store identified by the client's upload id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using Mimerex.WebApp.Service.SD.Ticket.Interfaces;
using Mimerex.WebApp.Infrastructure.Attributes;
using Microsoft.AspNetCore.Authentication.OpenIdConnect;
using Microsoft.AspNetCore.Authentication;
using Mimerex.WebApp.Service.Common.Interfaces;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Net.Http.Headers;
using Newtonsoft.Json;
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Models.SD;
using Mimerex.WebApp.Models.Chatbot;
using Mimerex.WebApp.Models.Database;
using Mimerex.WebApp.Models.Common;
using Mimerex.WebApp.Models.Exceptions;
using Mimerex.WebApp.Resources;
using Mimerex.API.SD.Model;

namespace Mimerex.WebApp.Controllers.SD.Ticket
{
    public partial class TicketController : Infrastructure.Controller
    {
        /// <summary>
        /// Read access to the ticket is checked first and failure throws a Forbidden exception, so
        /// none of the section or group lookups run for a user who cannot read it.
        /// </summary>
        public JsonResult GetTicketSolverSituationForSection(int sectionId, int ticketId, int groupId)
        {
            if (!PersonPrincipal.CurrentPerson.CanReadTicket(ticketId))
                throw new CustomHttpException(HttpStatusCode.Forbidden, string.Format(Localization.AccessDeniedText, ticketId));

            tHdTicket ticket = tHdTicket.Get(ticketId);

            bool isPersonAllowedToSectionSolving = PersonPrincipal.CurrentPerson.HaveSectionAnyRole(sectionId);

            bool isSectionHaveSolver = ticket.SolverPerson != null;

            string ticketSolverName = ticket.SolverPerson?.sPerson ?? Localization.NoSolverCurrently;

            // A positive id means the section has a single solver; zero or a negative result
            // counts as no single solver.
            bool isSectionHaveOnlySolver = API.SD.Section.GetOnlySolverId(ticketId, sectionId) > 0;

            // A groupId of 0 means no group was chosen, so the flag stays true. Otherwise the
            // group must appear in the section's regular or exceptional solver groups, both looked
            // up for the ticket's requester, with null entries skipped.
            bool isSectionHaveValidSolverGroup = true;
            if (groupId != 0)
            {
                isSectionHaveValidSolverGroup = tRole.GetSectionSolverGroups(sectionId, ticket.RequesterPerson.iPersonId)
                    .Any(o => o != null && o.Id == groupId) ||
                    tRole.GetSectionExceptionalSolverGroups(sectionId, ticket.RequesterPerson.iPersonId)
                    .Any(o => o != null && o.Id == groupId);
            }

            // These property names, spelled as they stand, are the response shape, so renaming one
            // changes what the JSON carries.
            return Json(new
            {
                IsPersonAllowedToSolveTicketInSelectedSection = isPersonAllowedToSectionSolving,
                IstSectionHaveSolver = isSectionHaveSolver,
                TicketSolverName = ticketSolverName,
                IsSectionHaveOnlySolver = isSectionHaveOnlySolver,
                IstSectionHaveValidGroup = isSectionHaveValidSolverGroup
            });
        }

        /// <summary>
        /// With automatic translation switched off, the message comes back unchanged and without
        /// the header. When the caller sets isMessageTooLong, the translation service is never
        /// called.
        /// </summary>
        public ActionResult TranslateMessage(string message, string toLanguage, bool isMessageTooLong)
        {
            if (!ActivationHelper.IsAutomaticContentTranslationActivated)
            {
                return Json(message);
            }

            var messageHeader = $"{Localization.PreviousTextWasAutomaticallyTranslated} {Localization.OriginalText}";

            if (isMessageTooLong)
            {
                return Json(ticketService.FormatTicketTranslatedMessageForCKE(Localization.CantTranslateTextIsTooLong, messageHeader));
            }

            try
            {
                // Message and header go in one request, so the result order matters: index 0 is
                // the translated message and index 1 the translated header.
                var translations = API.Common.Translations.Translate(new List<string> { message, messageHeader }, toLanguage);
                return Json(ticketService.FormatTicketTranslatedMessageForCKE(translations[0], translations[1]));
            }
            catch (API.Common.Exceptions.TranslationRequestLenghtExceeded)
            {
                // A length-exceeded error yields the same text as the isMessageTooLong path, and
                // any other failure yields an apology text. In both cases the header stays
                // untranslated.
                return Json(ticketService.FormatTicketTranslatedMessageForCKE(Localization.CantTranslateTextIsTooLong, messageHeader));
            }
            catch (Exception)
            {
                return Json(ticketService.FormatTicketTranslatedMessageForCKE(Localization.WeApologizeCheckBack, messageHeader));
            }
        }
        [HttpGet]
        public JsonResult GetTicketTemplateColumns(int ticketTemplateId, string attachmentsUniqueUploadId)
        {
            // The template columns form the starting map. Each attachment is then added under the
            // key "$Attachment-File" plus its OriginalId, overwriting any column with that key.
            Dictionary<string, string> result = tHdTicket.GetTicketTemplateColumnsMap(ticketTemplateId);

            // The upload id must parse as a GUID, or the Guid constructor throws before any
            // attachment is copied.
            var attachments = temporaryDocumentsStore.CopyFromTemplate(new Guid(attachmentsUniqueUploadId), ticketTemplateId);
            foreach (var attachment in attachments)
            {
                // An empty Url marks a stored file, which gets a download link and a size;
                // otherwise the attachment is an external link.
                if (string.IsNullOrEmpty(attachment.Value.Url))
                {
                    string fileSizeInKB;
                    // A missing document gives -1, which the chain below turns into an empty size
                    // text.
                    long documentLength = attachment.Value.oDocument != null ? attachment.Value.oDocument.Length : -1;

                    // Integer division truncates: 1536 bytes gives 1536/1024 = 1, so "(1 kB)";
                    // 3,000,000 bytes gives 2 MB, not 2.86.
                    if (documentLength < 0)
                        fileSizeInKB = "";
                    else if (documentLength < 1024)
                        fileSizeInKB = "(" + documentLength + " B)";
                    else if (documentLength < (1048576))
                        fileSizeInKB = "(" + documentLength / 1024 + " kB)";
                    else
                        fileSizeInKB = "(" + documentLength / 1048576 + " MB)";

                    // The download href targets the temporary document action with the attachment
                    // key and upload id. The file name is HTML-encoded before it goes into the
                    // markup.
                    string attachmentLink = "<span >" + "<a tabindex=\"1\" class=\"download\" href=\"" + UrlHelper.DefaultAction(nameof(DocumentController.Temporary), "Document", new
                    {
                        id = attachment.Key.ToString(),
                        uniqueId = attachmentsUniqueUploadId
                    });

                    attachmentLink += "\">" + WebUtility.HtmlEncode(attachment.Value.sDocument) + "</a>" + fileSizeInKB;
                    // The delete anchor stores the removal URL in data-rmhref, and its onclick
                    // handler removeTemp receives the anchor itself.
                    attachmentLink += "<a href=\"#\" tabindex=\"1\" class=\"delete\" data-rmhref=\"" + UrlHelper.DefaultAction(nameof(DocumentController.RemoveTemporary), "Document", new { id = attachment.Key.ToString(), uniqueId = attachmentsUniqueUploadId });
                    attachmentLink += "\" onclick=\"removeTemp(this); return false;\">";
                    attachmentLink += "<div class=\"icon-after-text dismiss_20_regular\"></div></a>";
                    attachmentLink += "<br />";
                    attachmentLink += "</span>";

                    result["$Attachment-File" + attachment.Value.OriginalId] = attachmentLink;
                }
                else
                {
                    // The URL is encoded once and used as both the href and the visible link text.
                    string encodedUrl = WebUtility.HtmlEncode(attachment.Value.Url);
                    string attachmentLink = "<span>" + "<a tabindex=\"1\" class=\"download\" href=\"" + encodedUrl + "\">" + encodedUrl + "</a>" + Localization.LinkAttachment;
                    attachmentLink += "<a href=\"#\" tabindex=\"1\" class=\"delete\" data-rmhref=\"" + UrlHelper.DefaultAction(nameof(DocumentController.RemoveTemporary), "Document", new { id = attachment.Key.ToString(), uniqueId = attachmentsUniqueUploadId });
                    attachmentLink += "\"onclick=\"removeTemp(this); return false; \">";
                    attachmentLink += "<div class=\"icon-after-text dismiss_20_regular\"></div></a>";
                    attachmentLink += "<br />";
                    attachmentLink += "</span>";

                    result["$Attachment-File" + attachment.Value.OriginalId] = attachmentLink;
                }
            }

            // The map is serialized to a string before Json wraps it, so the response is a JSON
            // string holding JSON, and the client must parse it twice.
            return Json(JsonConvert.SerializeObject(result));
        }
    }
}
