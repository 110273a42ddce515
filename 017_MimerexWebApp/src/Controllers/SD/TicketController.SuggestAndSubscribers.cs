/*
 * Serves the ticket controller's JSON and view endpoints for ticket and state pickers, read/unread
 * marking, subscriber and participant lists, and quick state changes. Both suggest actions use a
 * two-mode protocol. Type "suggestion" returns candidates for the typed query, Type "value" turns
 * an already-entered, delimiter-separated list of IDs back into display models, and any other Type
 * is rejected with a 400. Each suggest action links its own token with the request-abort token, so
 * lookups stop when the client disconnects. The other actions hand the work to tHdTicket, a model
 * class or a DI service, and answer with JSON, a partial view for AJAX callers, or a full view.
 */
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Infrastructure.Middlewares;
using Mimerex.WebApp.Models;
using Mimerex.WebApp.Models.Commands;
using Mimerex.WebApp.Models.Database;
using Mimerex.WebApp.Models.SD.RequestParticipants;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.ViewFeatures;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Mimerex.WebApp.Controllers.SD
{
    public partial class TicketController : Infrastructure.Controller
    {
        /// <summary>
        /// Removes suggestions whose Id appears in sourceTicketIDs, a comma-separated list such as
        /// "12,40", so tickets already picked for a merge are not offered again. A null or empty
        /// list returns the input unchanged. A non-numeric or empty segment, as in "12,", makes
        /// int.Parse throw.
        /// </summary>
        private List<BaseTileModel> FilterAlreadyChosen(List<BaseTileModel> suggests, string sourceTicketIDs)
        {
            if (string.IsNullOrEmpty(sourceTicketIDs)) return suggests;

            var alreadyChosenIDs = sourceTicketIDs.Split(',').Select(item => int.Parse(item)).ToList();

            // Runs one Any scan per suggestion, so 3 chosen IDs against 50 suggests is at most 150
            // comparisons. The remaining suggestions keep their order.
            return suggests.Where(suggest => !alreadyChosenIDs.Any(ticketID => suggest.Id == ticketID)).ToList();
        }

        /// <summary>
        /// for ID finding merge suggestion purposes
        /// </summary>
        public async Task<JsonResult> SuggestTicketForMerge(SuggestQueryModel model, CancellationToken cancellationToken, string sourceTicketIDs)
        {
            // The linked token is cancelled when either the caller's token or the client abort
            // fires.
            var cancellationSource = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken, this.HttpContext.RequestAborted);
            if (model.Type == "suggestion")
            {
                var suggests = new List<BaseTileModel>();
                // With no query text the picker falls back to the tickets the user last displayed
                // instead of searching.
                if (String.IsNullOrEmpty(model.Query))
                    suggests.AddRange(GetLastDisplayedTicketsList());
                else
                {
                    // Passes null as the second argument and the linked token. Each dynamic row
                    // that comes back is turned into a tile model.
                    var suggestion = await tHdTicket.TicketSuggestionAsync(model.Query, null, cancellationToken: cancellationSource.Token);
                    { 
                        foreach (var item in suggestion)
                            suggests.Add(TicketsTileModel.GetTileFromDynamic(item));
                    }
                }

                // The filter applies to both the last-displayed fallback and the search results.
                suggests = FilterAlreadyChosen(suggests, sourceTicketIDs);
                return Json(suggests);
            }
            else if (model.Type == "value")
            {
                var suggests = new List<tHdTicket.SuggestTicketModel>();
                if (!String.IsNullOrEmpty(model.Query))
                {
                    // Only the first character of Delimiter is used. For example, Query "5;9" with
                    // Delimiter ";" looks up tickets 5 and 9. Every piece goes through int.Parse,
                    // so a blank piece, as in "5;;9", throws rather than being skipped.
                    string[] strValues = model.Query.Split(model.Delimiter[0]);
                    foreach (var strValue in strValues)
                    {
                        dynamic suggest = await tHdTicket.SpecificTicketSuggestionAsync(int.Parse(strValue), cancellationSource.Token);
                        // IDs that match no ticket are dropped without error, so the result can be
                        // shorter than the input. Name and ShortName are both filled from
                        // TicketName.
                        if (suggest != null)
                            suggests.Add(new tHdTicket.SuggestTicketModel
                            {
                                Id = suggest.TicketId,
                                Name = suggest.TicketName,
                                ShortName = suggest.TicketName,
                                NameWithTag = suggest.TicketNameWithTag,
                            });
                    }
                }
                return Json(suggests);
            }
            throw new CustomHttpException(System.Net.HttpStatusCode.BadRequest, String.Format("Unrecognized request type {0}", model.Type));
        }

        public async Task<JsonResult> SuggestTicketState(SuggestQueryModel model, int? sectionId, CancellationToken cancellationToken)
        {
            // Adds performance headers for this suggest field, with sectionId included as
            // operation data only when it has a value.
            PerformanceHelper.AddPerformanceHeadersForSuggestField(Response, model, sectionId == null ? Array.Empty<Global.Performance.Models.AppOperationData>() : new[] { new Global.Performance.Models.AppOperationData("sectionId", sectionId.Value) }, this, nameof(SuggestTicketState));
            var cancellationSource = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken, this.HttpContext.RequestAborted);
            if (model.Type == "suggestion")
            {
                // Without a section there is no state list to offer, so the body is JSON null
                // rather than an empty array.
                if (sectionId != null)
                {
                    var suggests = new List<SuggestStateModel>();
                    var states = await tHdTicket.GetAvailableSectionStatesAsync(sectionId.Value, model.Query, cancellationSource.Token);
                    foreach (var state in states)
                    {
                        suggests.Add(state.GetSuggestModel());
                    }
                    return Json(suggests);
                }
                else
                    return Json(null);
            }
            else if (model.Type == "value")
            {
                var suggests = new List<SuggestStateModel>();
                if (!String.IsNullOrEmpty(model.Query))
                {
                    string[] strValues = model.Query.Split(model.Delimiter[0]);
                    foreach (var strValue in strValues)
                    {
                        TicketState suggest = null;
                        int intValue = 0;
                        // Unlike the merge picker, pieces that fail TryParse are skipped. When
                        // sectionId is missing, nothing is looked up and the result is an empty
                        // list.
                        if (int.TryParse(strValue, out intValue) && sectionId != null)
                        {
                            // Each state is loaded together with its section-local instructions
                            // for the given section.
                            suggest = await TicketState.GetWithLocalInstructionsAsync(intValue, sectionId.Value, cancellationSource.Token);
                            if (suggest != null)
                                suggests.Add(suggest.GetSuggestModel());
                        }
                    }
                }
                return Json(suggests);
            }
            throw new CustomHttpException(System.Net.HttpStatusCode.BadRequest, String.Format("Unrecognized request type {0}", model.Type));
        }

        /// <summary>
        /// Passes fullMode through unchanged and returns whatever MarkAsReadAll returns as JSON.
        /// </summary>
        public ActionResult ReadAllEvents(int ticketId, int personId, int fullMode)
        {            
            return Json(tHdTicket.MarkAsReadAll(ticketId, personId, fullMode));
        }

        public ActionResult MarkTicketAsUnread(int ticketId)
        {            
            return Json(tHdTicket.MarkAsUnreadTicket(ticketId));
        }

        public ActionResult ReadOrUnreadSingleEvent(int? actId, int? approvalItemId, int personId, int read)
        {
            // read is an int flag: exactly 1 marks the event as read, and any other value (0, 2,
            // -1) marks it as unread. actId and approvalItemId are both passed through as given.
            if (read == 1)
                return Json(tHdTicket.MarkAsReadSingleEvent(actId, approvalItemId, personId));
            else
                return Json(tHdTicket.MarkAsUnreadSingleEvent(actId, approvalItemId, personId));
        }

        #region Subscribers
        public ActionResult Subscribers(int id)
        {
            var subscriberModal = new SubscribersModel(id);
            // AJAX callers get the modal partial. Other requests get the full page built from the
            // same model.
            if (IsAjaxRequest) return PartialView("_SubscribersModal", subscriberModal);
            return View(subscriberModal);
        }

        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult UpdateSubscribers(int ticketId, string subscriberIds)
        {
            var subscriberModal = new SubscribersModel(ticketId);
            // The model parses the subscriberIds string. The response only echoes the ticket id as
            // IdValue.
            subscriberModal.UpdateSubscribers(subscriberIds);
            return Json(new { IdValue = ticketId });
        }
        #endregion

        #region Request Participants
        public ActionResult RequestParticipants(int id)
        {
            var requestParticipantModal = new RequestParticipantsModel(id);
            // The views are named by full path, so the modal and the page can be found from this
            // controller.
            if (IsAjaxRequest) return PartialView("~/Views/SD/Ticket/_RequestParticipantsModal.cshtml", requestParticipantModal);
            return View("~/Views/SD/Ticket/RequestParticipants.cshtml", requestParticipantModal);
        }

        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult UpdateRequestParticipants(int ticketId, string requestParticipantIds)
        {
            var requestParticipantModal = new RequestParticipantsModel(ticketId);
            requestParticipantModal.UpdateRequestParticipants(requestParticipantIds);
            return Json(new { IdValue = ticketId });
        }
        #endregion

        public JsonResult GetLocalizedInternalTarget(int stateId)
        {
            // Returns the state name in the current person's locale.
            var stateResult = Models.Database.TicketState.GetStateNameInPreferredLanguage(stateId, PersonPrincipal.CurrentPerson.LocaleId());
            return Json(new { LocalizedStateName = stateResult });
        }

        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult ChangeTicketStateQuick(int ticketId, int stateId)
        {
            // Sets the OK-only command bar in ViewBag and runs the change. JSON 1 is returned only
            // if Execute does not throw.
            ViewBag.Navigation = Models.Commands.CommandsWrapper.SetCommands(CommandsForPage.OnlySubmitOk, null, null, null);
            var model = new ChangeTicketStateModel(ticketId, stateId);
            model.Execute();
            return Json(1);
        }

        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult ChangeTicketStateWarning(int id, int state, bool dontShowWarningStatus)
        {
            ViewBag.Navigation = Models.Commands.CommandsWrapper.SetCommands(CommandsForPage.OnlySubmitOk, null, null, null);
            var model = new ChangeTicketStateModel(id, state);
            // When the caller asked to skip the warning, the change goes straight to the
            // status-change service from the DI container. Otherwise nothing changes yet, and the
            // client receives the rendered _TicketChangeState partial plus the ticket's Index URL
            // so it can show a confirmation.
            if (dontShowWarningStatus)
            {
                DIContainerAccessor.Get<Service.SD.Ticket.Interfaces.ITicketStatusChangeService>().ChangeTicketState(model);
                return Json(1);
            }
            else
                return Json(new
                {
                    Html = RenderPartialView("_TicketChangeState", model, new ViewDataDictionary(this.ViewData)),
                    Url = UrlHelper.DefaultAction(nameof(TicketController.Index), "Ticket", new { id }),
                });
        }
    }
}
