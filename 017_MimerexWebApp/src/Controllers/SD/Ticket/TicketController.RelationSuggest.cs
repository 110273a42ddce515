/*
 * Two JSON endpoints feed a ticket picker and branch on model.Type: "suggestion" searches for
 * candidate tickets, and "value" turns ids that are already chosen back into display items.
 * SuggestTicketForRelation serves ticket-to-ticket relations. SuggestTicketForNode serves
 * relations between tickets and nodes. Both link the action's token with
 * HttpContext.RequestAborted, so lookups stop when either one fires. Any other Type raises a
 * BadRequest CustomHttpException.
 */
using Mimerex.API.Utils;
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Models;
using Mimerex.WebApp.Models.Database;
using Microsoft.AspNetCore.Mvc;
using System.Net;

namespace Mimerex.WebApp.Controllers.SD.Ticket
{
    public partial class TicketController : Infrastructure.Controller
    {
        public async Task<JsonResult> SuggestTicketForRelation(SuggestQueryModel model, int ticketId, string mode, CancellationToken cancellationToken)
        {
            var cancellationSource = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken, HttpContext.RequestAborted);
            if (model.Type == "suggestion")
            {
                var suggests = new List<BaseTileModel>();
                // With an empty query, no search runs; the recently displayed tickets are offered
                // instead.
                if (string.IsNullOrEmpty(model.Query))
                {
                    suggests.AddRange(GetLastDisplayedTicketsList());
                }
                else
                {
                    // Each dynamic search row is mapped into a TicketsTileModel tile.
                    var suggestions = await tHdTicket.TicketSuggestionAsync(string.IsNullOrEmpty(model.Query) ? string.Empty : model.Query, null, 50, cancellationSource.Token);
                    foreach (var suggest in suggestions)
                    {
                        suggests.Add(TilesHelper.GetTileFromDynamic(typeof(TicketsTileModel), suggest));
                    }
                }

                // "Add" mode filters out the current ticket. For example, ticketId 7 removes the
                // tile with Id 7. Any other mode returns the full list.
                if (mode == "Add")
                {
                    return Json(suggests.Where(suggest => (suggest.Id != ticketId)));
                }

                return Json(suggests);
            }
            else if (model.Type == "value")
            {
                // The query is split on the first character of Delimiter only, so "12,15" with ","
                // gives "12" and "15". A part that is not numeric makes int.Parse throw below.
                var ticketIds = model.Query?.Split(model.Delimiter[0]);
                var suggests = new List<tHdTicket.SuggestTicketModel>();
                if (!string.IsNullOrEmpty(model.Query))
                {
                    foreach (var ticket in ticketIds)
                    {
                        var suggestDynamic = await tHdTicket.SpecificTicketSuggestionAsync(int.Parse(ticket), cancellationSource.Token);
                        // Ids with no matching ticket are skipped without error.
                        if (suggestDynamic != null)
                        {
                            // Names of 49 or more characters keep their first 49 characters plus
                            // "...". For example, a 60-character name becomes 52 characters.
                            suggests.Add(new tHdTicket.SuggestTicketModel()
                            {
                                Id = suggestDynamic.TicketId,
                                Name = suggestDynamic.TicketName,
                                ShortName = suggestDynamic.TicketName.Length >= 49 ? suggestDynamic.TicketName.Substring(0, 49) + "..." : suggestDynamic.TicketName,
                                NameWithTag = suggestDynamic.TicketNameWithTag
                            });
                        }
                    }
                }
                
                if (mode == "Add")
                {
                    return Json(suggests.Where(suggest => (suggest.Id != ticketId)));
                }

                return Json(suggests);
            }

            throw new CustomHttpException(HttpStatusCode.BadRequest, string.Format("Unrecognized request type {0}", model.Type));
        }


        public async Task<JsonResult> SuggestTicketForNode(SuggestQueryModel model, string nodeIds, CancellationToken cancellationToken)
        {
            var cancellationSource = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken, HttpContext.RequestAborted);
            if (model.Type == "suggestion")
            {
                // nodeIds is a comma-separated id string that becomes the node filter for the
                // search.
                var nodeIdsList = nodeIds.ToIntList(',');
                var suggestions = await tHdTicket.SuggestTicketsForNodeRelationAsync(string.IsNullOrEmpty(model.Query) ? string.Empty : model.Query, nodeIdsList, cancellationSource.Token);
                var suggests = new List<TicketsTileModel>();
                foreach (var suggest in suggestions)
                {
                    suggests.Add(TilesHelper.GetTileFromDynamic(typeof(TicketsTileModel), suggest));
                }

                return Json(suggests);
            }
            else if (model.Type == "value")
            {
                // Value mode here always returns an empty list.
                var suggests = new List<Models.Rights.SuggestUserOrGroupModel>();

                return Json(suggests);
            }

            throw new CustomHttpException(HttpStatusCode.BadRequest, string.Format("Unrecognized request type {0}", model.Type));
        }
    }
}
