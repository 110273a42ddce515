/*
 * Answers three ticket-page requests as JSON: the solver situation of a ticket for a chosen
 * section and solver group, an automatic translation of a message formatted for the editor, and
 * the number of a ticket's relations counted for the current person. The solver lookup answers 403
 * for a ticket the current person cannot read, while translation falls back to a localized notice
 * when it cannot translate.
 */
using System.Collections.Generic;
using System.Linq;
using Mimerex.API;
using Mimerex.API.SD;
using Mimerex.WebApp.Controllers.Common;
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Resources;
using Mimerex.WebApp.Models;
using Mimerex.WebApp.Service.SD;
using Mimerex.WebApp.Infrastructure.Attributes;
using Microsoft.AspNetCore.Mvc;
using Mimerex.WebApp.Models.Database;
using Mimerex.WebApp.Models.Commands;
using Mimerex.API.Common;
using Mimerex.API.Common.Exceptions;

namespace Mimerex.WebApp.Controllers.SD
{
    public partial class TicketController : Infrastructure.Controller
    {
        public JsonResult GetTicketSolverSituationForSection(int sectionId, int ticketId, int groupId)
        {
            // Read access is checked before the ticket is loaded, so an unreadable id ends in 403
            // without touching the ticket.
            if (!PersonPrincipal.CurrentPerson.CanReadTicket(ticketId))
            {
                throw new CustomHttpException(System.Net.HttpStatusCode.Forbidden, string.Format(Localization.AccessDeniedText, ticketId));
            }
            var ticket = tHdTicket.Get(ticketId);
            bool isSectionSolver = PersonPrincipal.CurrentPerson.HaveSectionAnyRole(sectionId);
            bool haveTicketAnyPushedSolver = ticket.SolverPerson != null;
            string ticketSolverNameOrNone = ticket.SolverPerson?.sPerson ?? Localization.NoSolverCurrently;
            // Any id above zero from GetOnlySolverId sets this flag; zero or less leaves it false.
            bool isUserOnlySectionTicketSolver = DIContainerAccessor.Get<global::Mimerex.API.SD.Service.Interfaces.ISectionService>().GetOnlySolverId(ticketId, sectionId) > 0;
            // A groupId of 0 means no group was chosen, so the flag stays true.
            bool isRequesterInSelectedSolverGroup = true;
            if (groupId != 0)
            {
                // The group counts if its id is among the requester's ordinary or exceptional
                // solver groups for the section; null entries are skipped and each Id is read
                // dynamically as an int.
                isRequesterInSelectedSolverGroup = tRole.GetSectionSolverGroups(sectionId, ticket.RequesterPerson.iPersonId, false, "").Any(o => o != null && (int)((dynamic)o).Id == groupId) ||
                    tRole.GetSectionExceptionalSolverGroups(sectionId, ticket.RequesterPerson.iPersonId, false, "").Any(o => o != null && (int)((dynamic)o).Id == groupId);
            }

            return Json(new
            {
                isSectionSolver,
                haveTicketAnyPushedSolver,
                ticketSolverNameOrNone,
                isUserOnlySectionTicketSolver,
                isRequesterInSelectedSolverGroup
            });
        }

        public ActionResult TranslateMessage(string message, string toLanguage, bool isMessageTooLong)
        {
            // this is just a safeguard against buggy requests that might appear
            if (!ActivationHelper.IsAutomaticContentTranslationActivated)
                return Json(message);

            // The suffix is translated in the same call as the message, so the result holds the
            // message at index 0 and the suffix at index 1.
            string suffix = Localization.PreviousTextWasAutomaticallyTranslated + " " + Localization.OriginalText;

            // A message flagged as too long skips the translation call and keeps the untranslated
            // suffix.
            if (isMessageTooLong)
                return Json(ticketService.FormatTicketTranslatedMessageForCKE(Localization.CantTranslateTextIsTooLong, suffix));

            try
            {
                List<string> translationResult = Translations.Translate(new List<string> { message, suffix }, toLanguage);
                return Json(ticketService.FormatTicketTranslatedMessageForCKE(translationResult[0], translationResult[1]));
            }
            catch (TranslationRequestLenghtExceeded)
            {
                return Json(ticketService.FormatTicketTranslatedMessageForCKE(Localization.CantTranslateTextIsTooLong, suffix));
            }
            catch
            {
                // Any other failure gives the apology text, again with the untranslated suffix.
                return Json(ticketService.FormatTicketTranslatedMessageForCKE(Localization.WeApologizeCheckBack, suffix));
            }
        }

        public async System.Threading.Tasks.Task<ActionResult> GetRelationsCount(int ticketId)
        {
            // A ticket id of zero or less answers 0 without querying the repository.
            if (ticketId > 0)
            {
                return Json(await DIContainerAccessor.Get<global::Mimerex.API.SD.Repository.Interfaces.ITicketRelationRepository>()
                    .GetCountAsync(ticketId, PersonPrincipal.CurrentPersonId, HttpContext.RequestAborted));
            }

            return Json(0);
        }
    }
}
