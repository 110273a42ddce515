/*
 * Serves JSON suggestion lists for ticket pickers: "suggestion" requests return ticket tiles
 * matching the typed text, while "value" requests turn stored ticket ids back into display
 * entries. Both actions link the action's token with the request-aborted token so lookups stop
 * when the client disconnects. Any other request type raises a BadRequest CustomHttpException.
 * Relation suggestions in "Add" mode leave out the ticket being edited.
 */
using Microsoft.AspNetCore.Authorization;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using System.Web;
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json;

using Mimerex.API.Utils;
using Mimerex.WebApp;
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Infrastructure.Attributes;
using Mimerex.WebApp.Models;
using Mimerex.WebApp.Models.Database;
using Mimerex.WebApp.Models.Rights;

namespace Mimerex.WebApp.Controllers.SD
{
    public partial class TicketController : Infrastructure.Controller
    {
        public async Task<JsonResult> SuggestTicketForRelation(SuggestQueryModel model, int ticketId, string mode, CancellationToken cancellationToken)
        {
            // The linked token cancels when either the action token or HttpContext.RequestAborted
            // fires.
            var cancellationSource = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken, HttpContext.RequestAborted);

            if (model.Type == "suggestion")
            {
                List<BaseTileModel> suggests = new List<BaseTileModel>();
                if (String.IsNullOrEmpty(model.Query))
                {
                    // With no typed text, recently displayed tickets are offered instead of
                    // running a search.
                    suggests.AddRange(GetLastDisplayedTicketsList());
                }
                else
                {
                    foreach (var suggest in await tHdTicket.TicketSuggestionAsync(String.IsNullOrEmpty(model.Query) ? String.Empty : model.Query, cancellationToken: cancellationSource.Token))
                    {
                        suggests.Add(TicketsTileModel.GetTileFromDynamic(suggest));
                    }
                }

                if (mode == "Add")
                {
                    // In "Add" mode the ticket whose id equals ticketId is filtered out, so the
                    // current ticket is not offered.
                    return Json(suggests.Where(suggest => suggest.Id != ticketId));
                }
                else
                {
                    return Json(suggests);
                }
            }
            else if (model.Type == "value")
            {
                // Only the first character of Delimiter is used, so Query "12,34" with Delimiter
                // "," gives "12" and "34". A null Query leaves ticketIds null, but the check below
                // skips the loop.
                var ticketIds = model.Query?.Split(model.Delimiter[0]);
                var suggests = new List<tHdTicket.SuggestTicketModel>();
                
                if (!String.IsNullOrEmpty(model.Query))
                {
                    foreach (var ticketIdStr in ticketIds)
                    {
                        // Each id is looked up with its own awaited call, in order. Int32.Parse
                        // throws on any part that is not a number.
                        dynamic ticket = await tHdTicket.SpecificTicketSuggestionAsync(Int32.Parse(ticketIdStr), cancellationSource.Token);

                        // Ids with no matching ticket are skipped without error.
                        if (ticket != null)
                        {
                            // ShortName keeps names under 49 characters as they are. A
                            // 60-character name is cut to its first 49 characters plus "...",
                            // giving 52.
                            suggests.Add(new tHdTicket.SuggestTicketModel()
                            {
                                Id = ticket.TicketId,
                                Name = ticket.TicketName,
                                ShortName = (ticket.TicketName.Length < 49) ? ticket.TicketName : ticket.TicketName.Substring(0, 49) + "...",
                                NameWithTag = ticket.TicketNameWithTag
                            });
                        }
                    }
                }

                if (mode == "Add")
                {
                    return Json(suggests.Where(suggest => suggest.Id != ticketId));
                }
                else
                {
                    return Json(suggests);
                }
            }
            else
            {
                throw new CustomHttpException(HttpStatusCode.BadRequest, String.Format("Unrecognized request type {0}", model.Type));
            }
        }

        public async Task<JsonResult> SuggestTicketForNode(SuggestQueryModel model, string nodeIds, CancellationToken cancellationToken)
        {
            var cancellationSource = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken, HttpContext.RequestAborted);

            if (model.Type == "suggestion")
            {

                // nodeIds is read as a comma-separated list of integers.
                var intNodeIds = nodeIds.ToIntList(',');

                var suggestions = await tHdTicket.SuggestTicketsForNodeRelationAsync(string.IsNullOrEmpty(model.Query) ? String.Empty : model.Query, intNodeIds, cancellationSource.Token);

                var suggests = new List<TicketsTileModel>();
                foreach (var suggest in suggestions)
                {
                    suggests.Add(TicketsTileModel.GetTileFromDynamic(suggest));
                }

                return Json(suggests);
            }
            else if (model.Type == "value")
            {
                // For node relations, "value" requests always return an empty list.
                return Json(new List<SuggestUserOrGroupModel>());
            }
            else
            {
                throw new CustomHttpException(HttpStatusCode.BadRequest, String.Format("Unrecognized request type {0}", model.Type));
            }
        }
    }
}
