/*
 * Serves the ticket controller's lookup and small-action endpoints: autocomplete for tickets to
 * merge and for ticket states, read and unread marking, subscriber and request-participant
 * dialogs, a localized state name, a signature-based description body, and the reply-to-requester
 * redirect. Both suggest actions use one protocol. A SuggestQueryModel with Type "suggestion"
 * returns candidates matching Query, "value" turns the selected ids in Query back into display
 * items, and any other Type is rejected as a bad request. Both link the caller's token with
 * HttpContext.RequestAborted, so lookups stop when either fires. Most other actions build a model
 * or call a tHdTicket static and return the outcome as JSON.
 */
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Infrastructure.Attributes;
using Mimerex.WebApp.Infrastructure.Data;
using Mimerex.WebApp.Infrastructure.Middlewares;
using Mimerex.WebApp.Models;
using Mimerex.WebApp.Models.Database;
using Mimerex.WebApp.Models.SD.RequestParticipants;
using Dapper;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using Mimerex.Global.Performance.Models;

namespace Mimerex.WebApp.Controllers.SD.Ticket
{
    [AccessAuthorize(RequiredModules = AccessAuthorizeAttribute.ModulesCombination.SD)]
    public partial class TicketController : Infrastructure.Controller
    {
        /// <summary>
        /// Removes suggestions whose Id appears in the comma-separated sourceTicketIDs, so tickets
        /// already picked for the merge are not offered again. Example: suggestions with Ids 3, 5
        /// and 8 and sourceTicketIDs "5,8" leave only 3. A null or empty string returns the list
        /// unchanged, and an entry that is not an integer makes int.Parse throw.
        /// </summary>
        private List<BaseTileModel> FilterAlreadyChosen(List<BaseTileModel> suggests, string sourceTicketIDs)
        {
            if (string.IsNullOrEmpty(sourceTicketIDs))
            {
                return suggests;
            }

            var alreadyChosenIDs = sourceTicketIDs.Split(',').Select(item => int.Parse(item)).ToList();
            return suggests.Where(suggest => !alreadyChosenIDs.Any(ticketID => suggest.Id == ticketID)).ToList();
        }

        public async Task<JsonResult> SuggestTicketForMerge(SuggestQueryModel model, CancellationToken cancellationToken, string sourceTicketIDs)
        {
            // The linked source is cancelled when either the action's token or the
            // client-disconnect token is cancelled, and its token is what the lookups below
            // receive.
            var cancellationSource = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken, HttpContext.RequestAborted);

            if (model.Type == "suggestion")
            {
                // podle stringu v přijatém modelu najde další tikety jimž název vyhovuje
                var suggests = new List<BaseTileModel>();

                // With no text typed, the recently displayed tickets are offered instead of
                // running a search.
                if (string.IsNullOrEmpty(model.Query))
                {
                    suggests.AddRange(GetLastDisplayedTicketsList());
                }
                else
                {
                    foreach (var ticket in await tHdTicket.TicketSuggestionAsync(model.Query, cancellationToken: cancellationSource.Token))
                    {
                        // Each dynamic search row is mapped into a TicketsTileModel, so both
                        // branches yield the same BaseTileModel shape.
                        suggests.Add(GetTileFromDynamic(typeof(TicketsTileModel), ticket));
                    }
                }

                // Filtering runs after both sources, so already chosen tickets are dropped from
                // the recent list as well as from search hits.
                suggests = this.FilterAlreadyChosen(suggests, sourceTicketIDs);

                return Json(suggests);
            }

            if (model.Type == "value")
            {
                // Only the first character of Delimiter is used as the separator. When Query is
                // null, ids stays null, and the IsNullOrEmpty check below keeps the loop from
                // running.
                string[] ids = model.Query?.Split(model.Delimiter[0]);

                var suggests = new List<tHdTicket.SuggestTicketModel>();

                if (!string.IsNullOrEmpty(model.Query))
                {
                    foreach (var id in ids)
                    {
                        // Each id is fetched on its own and ids that yield no ticket are skipped,
                        // so the result can be shorter than the input. A non-integer id makes
                        // int.Parse throw.
                        var ticket = await tHdTicket.SpecificTicketSuggestionAsync(int.Parse(id), cancellationSource.Token);
                        if (ticket != null)
                        {
                            // ShortName receives the full ticket name, the same value as Name.
                            suggests.Add(new tHdTicket.SuggestTicketModel()
                            {
                                Id = ticket.TicketId,
                                Name = ticket.TicketName,
                                ShortName = ticket.TicketName,
                                NameWithTag = ticket.TicketNameWithTag,
                            });
                        }
                    }
                }

                return Json(suggests);
            }

            throw new CustomHttpException(HttpStatusCode.BadRequest, $"Unrecognized request type {model.Type}");

        }
        public async Task<JsonResult> SuggestTicketState(SuggestQueryModel model, int? sectionId, CancellationToken cancellationToken)
        {
            // Performance headers record the query and, when it is given, the section id as extra
            // data under this action's name.
            Response.AddPerformanceHeadersForSuggestField(model, sectionId is null ? [] : [new("sectionId", sectionId.Value)], this, nameof(SuggestTicketState));
            var cancellationSource = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken, HttpContext.RequestAborted);

            if (model.Type == "suggestion")
            {
                // States are offered only within a section. Without sectionId the response body is
                // JSON null rather than an empty list.
                if (sectionId != null)
                {
                    var suggests = new List<SuggestStateModel>();
                    // Query is passed through as the filter text, so narrowing by typed text
                    // happens inside GetAvailableSectionStatesAsync.
                    var states = await tHdTicket.GetAvailableSectionStatesAsync(sectionId.Value, model.Query, cancellationSource.Token);
                    foreach (var state in states)
                    {
                        suggests.Add(state.GetSuggestModel());
                    }
                    return Json(suggests);
                }
                else
                {
                    return Json(null);
                }
            }

            if (model.Type == "value")
            {
                var suggests = new List<SuggestStateModel>();

                if (!string.IsNullOrEmpty(model.Query))
                {
                    string[] ids = model.Query.Split(model.Delimiter[0]);

                    foreach (var id in ids)
                    {
                        TicketState state = null;
                        int stateId = 0;
                        // Ids that do not parse as integers are skipped silently. With no
                        // sectionId every id is skipped and the result is an empty list. Each
                        // state is loaded together with the section's local instructions.
                        if (int.TryParse(id, out stateId) && sectionId != null)
                        {
                            state = await TicketState.GetWithLocalInstructionsAsync(stateId, sectionId.Value, cancellationSource.Token);
                            if (state != null)
                            {
                                suggests.Add(state.GetSuggestModel());
                            }
                        }
                        
                    }
                }

                return Json(suggests);
            }

            throw new CustomHttpException(HttpStatusCode.BadRequest, $"Unrecognized request type {model.Type}");

        }


        public ActionResult ReadAllEvents(int ticketId, int personId, int fullMode)
        {
            var result = tHdTicket.MarkAsReadAll(ticketId, personId, fullMode);
            return Json(result);
        }

        public ActionResult MarkTicketAsUnread(int ticketId)
        {
            var result = tHdTicket.MarkAsUnreadTicket(ticketId);
            return Json(result);
        }

        public ActionResult ReadOrUnreadSingleEvent(int? actId, int? approvalItemId, int personId, int read)
        {
            // Only read == 1 marks the event read; every other value, including 0, marks it
            // unread. actId and approvalItemId are passed through as given.
            if (read == 1)
            {
                var result = tHdTicket.MarkAsReadSingleEvent(actId, approvalItemId, personId);
                return Json(result);
            }
            else
            {
                var result = tHdTicket.MarkAsUnreadSingleEvent(actId, approvalItemId, personId);
                return Json(result);
            }
        }


        public ActionResult Subscribers(int id)
        {
            var model = new SubscribersModel(id);

            // AJAX requests get the modal partial and other requests the full page, both built on
            // the same SubscribersModel.
            if (IsAjaxRequest)
                return PartialView("_SubscribersModal", model);

            return View(model);
        }

        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult UpdateSubscribers(int ticketId, string subscriberIds)
        {
            var model = new SubscribersModel(ticketId);
            // subscriberIds reaches the model as a raw string. The JSON response only echoes the
            // ticket id back.
            model.UpdateSubscribers(subscriberIds);

            return Json(new { ticketId });
        }

        public ActionResult RequestParticipants(int id)
        {
            // Uses the same modal-or-page split as Subscribers, but with explicit view paths under
            // Views/SD/Ticket.
            var model = new RequestParticipantsModel(id);

            if (IsAjaxRequest)
                return PartialView("~/Views/SD/Ticket/_RequestParticipantsModal.cshtml", model);

            return View("~/Views/SD/Ticket/RequestParticipants.cshtml", model);
        }

        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult UpdateRequestParticipants(int ticketId, string requestParticipantIds)
        {
            var model = new RequestParticipantsModel(ticketId);
            model.UpdateRequestParticipants(requestParticipantIds);

            return Json(new { ticketId });
        }

        public JsonResult GetLocalizedInternalTarget(int stateId)
        {
            // Resolves the state's name in the current person's locale and returns it as the
            // localizedName property.
            var localizedName = TicketState.GetStateNameInPreferredLanguage(stateId, PersonPrincipal.CurrentPerson.LocaleId());
            return Json(new { localizedName = localizedName });
        }

        //vrací ticket popis v html formě včetně signaturu
        public JsonResult GetTicketDescriptionWithSignature(string uniqueUploadId)
        {
            // Without a signature, body stays empty and none of the HTML processing below runs.
            var currentUserSignature = PersonPrincipal.CurrentPerson.DefaultEmailSignatureHtml(); //Get signature from logged in person
            var body = String.Empty;
            if (!string.IsNullOrEmpty(currentUserSignature))
            {
                // A line break and an empty paragraph are placed before the signature, so the
                // signature sits below the description text.
                body = "<br /> <p />" + currentUserSignature;

                // The same HTML is passed as both inputs with an empty document list. Only the
                // rewritten HTML from the out parameter is kept.
                tAct.GetAttachmentsNotImagesWithCID(body, body, new List<tDocument>(), out var newActHtml);
                body = newActHtml;

                // uniqueUploadId must be a valid GUID string or the Guid constructor throws. The
                // GUID links the inline images to the temporary upload.
                body = AttachmentHelper.InsertIntextImageTemporaryToHtml(body, new Guid(uniqueUploadId));
            }

            // The HTML is serialized to a JSON string and then passed to Json, so the client
            // receives that JSON text encoded once more as a string. For example, an empty body
            // arrives as a string containing two quote characters.
            return Json(JsonConvert.SerializeObject(body));
        }
        public ActionResult ReplyToRequester(int ticketId)
        {
            int? actId;
            // zkusí najít email ticketu, na který odpovídáme od odeslaného v ticketu nebo od uživatele, který připojil žádost
            using (var scope = ConnectionScope.Get())
            {
                // Picks the newest act on the ticket, ordered by dAct, that has a sender and in
                // which either requester address stored on the ticket appears. The address may be
                // the sender or may appear inside To, ToEmail or Cc; acts of kind 9 are excluded.
                // LIKE with surrounding % matches an address as a substring of fields holding
                // several addresses.
                var query = @"
            select top 1 ta.iActId 
                    from tHdTicket hdt
            inner join tAct ta on ta.liActHdTicketId = hdt.iHdTicketId
                    where hdt.iHdTicketId = @ticketId
            and (ta.sActFrom is not null
                or ta.sActFromEmail is not null)
                and (ta.sActFromEmail = hdt.sHdTicketUserEmail 
                or ta.sActTo like '%'+hdt.sHdTicketUserEmail+'%'
                or ta.sActToEmail like '%'+hdt.sHdTicketUserEmail+'%' 
                or ta.sActCc like '%'+hdt.sHdTicketUserEmail+'%'
                or ta.sActFromEmail = hdt.UserEmail2
                or ta.sActTo like '%'+hdt.UserEmail2+'%'
                or ta.sActToEmail like '%'+hdt.UserEmail2+'%' 
                or ta.sActCc like '%'+hdt.UserEmail2+'%')
                and ta.liActKindId != 9
            order by ta.dAct desc";

                // FirstOrDefault over int? gives null when no act matches, and that null selects
                // the fallback below.
                actId = scope.Connection.Query<int?>(query, new { ticketId }, scope.Transaction).FirstOrDefault();
            }

            // When the query found an act, to stays null and only the act id and the ReplyToAll
            // mode are passed on.
            string to = null;

            if (!actId.HasValue)
            {
                // Fallback: the ticket's starting act becomes the act being answered, and a
                // recipient is built from person and ticket data.
                var act = tHdTicket.GetStartingAct(ticketId);
                actId = act.iActId;

                var ticket = tHdTicket.Get(ticketId);
                var requester = tPerson.Get(ticket.liHdTicketUserPersonId);

                // v první řadě vyplní email na žadatele ticketu
                if (!string.IsNullOrEmpty(requester.sPersonEmail))
                {
                    // Recipients take the form of a display name, the address in angle brackets,
                    // and a trailing semicolon. The primary email is preferred over Email2.
                    to = $"{requester.sPerson} <{requester.sPersonEmail}>;";
                }
                else if (!string.IsNullOrEmpty(requester.Email2))
                {
                    to = $"{requester.sPerson} <{requester.Email2}>;";
                }

                // pokud zakládal ticket někdo jiný, pokusí se najít email tvůrce/žadatele, na který lze odpovědět
                if (act.CreatedByPersonId != null && act.CreatedByPersonId != requester.iPersonId)
                {
                    // When someone other than the requester created the starting act, the ticket's
                    // stored user email, or else the creator's email, replaces the requester
                    // address. If both are empty, the earlier value stays.
                    var person = tPerson.Get(act.CreatedByPersonId.Value);

                    if (!string.IsNullOrEmpty(ticket.sHdTicketUserEmail))
                    {
                        to = $"{ticket.sHdTicketUser} <{ticket.sHdTicketUserEmail}>;";
                    }
                    else if (!string.IsNullOrEmpty(person.sPersonEmail))
                    {
                        to = $"{person.sPerson} <{person.sPersonEmail}>;";
                    }
                }
            }

            // Hands off to the Act controller's New email form, with the chosen act id passed as
            // hdTicketId.
            return RedirectToAction("New", "Act", new
            {
                hdTicketId = actId,
                kind = tActKind.ActKind.Email,
                mode = "ReplyToAll",
                to,
                fromTicket = true
            });
        }
    }
}
