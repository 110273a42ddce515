/*
 * Ticket dashboard data, tagging and the requester's ticket suggestions for search go through the
 * tickets and ticket tag repositories. Suggestions join keyword matches with similar tickets found
 * by the AI assistant, when vector search is enabled, and merge them into a list capped around
 * top. Each tile is then given an icon URL, a tile type and a link to the ticket page. On pages
 * other than the main page, the list is framed by a group header and a "more results" row.
 */
using Mimerex.API.AI;
using Mimerex.API.AI.Model;
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Models;
using Mimerex.WebApp.Models.RequesterSearch;
using Mimerex.WebApp.Models.Tickets;
using Mimerex.WebApp.Repository.SD;
using Mimerex.WebApp.Repository.SD.Interfaces;
using Mimerex.WebApp.Resources;
using Mimerex.WebApp.Service.SD.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Mimerex.WebApp.Service.SD
{
    public class TicketsService : ITicketsService
    {
        public ITicketsRepository ticketsRepository = new TicketsRepository();
        public ITicketTagRepository ticketTagRepository = new TicketTagRepository();

        public IEnumerable<TicketDashboard> GetDashboardData(bool solver)
        {
            return this.ticketsRepository.GetDashboardData(personId: PersonPrincipal.CurrentPersonId, solver: solver);
        }

        public void SetTag(int personId, int? ticketTagTypeId, IEnumerable<int> ticketIds)
        {
            this.ticketTagRepository.SetTag(personId, ticketTagTypeId, ticketIds);
        }

        public async Task<IEnumerable<BaseTileModel>> SuggestRequestersTicketsAsync(string query, int? ticketId, int top, int minimalAdditionalItemCount, bool mainPage, CancellationToken cancellationToken = default)
        {
            var result = new List<BaseTileModel>();
            var localeId = PersonPrincipal.CurrentPerson.LocaleId();
            var personId = PersonPrincipal.CurrentPersonId;

            // One extra item is fetched to detect whether more results exist. A given ticket id
            // narrows the search to that single ticket.
            var items = (await ticketsRepository.SuggestRequestersTicketsAsync(query, ticketId.HasValue ? new[] { ticketId.Value } : null, personId, localeId, top + 1, mainPage, cancellationToken)).ToList();

            var similarItems = new List<BaseTileModel>();

            // The semantic lookup runs only for a non-empty query while vector search is enabled.
            // The matching tickets are then loaded and sorted by similarity.
            if ((!string.IsNullOrEmpty(query)) && Assistant.IsComputionOfSearchingVectorEnabled())
            {
                var assistantSettings = Assistant.GetSettings();
                var similarEntities = await Assistant.GetSimilarRequestersTicketsAsync(query, personId, top, assistantSettings.SimilarTickets.SearchSimilarity, cancellationToken);
                if (similarEntities != null && similarEntities.Any())
                {
                    var additionalItems = await ticketsRepository.SuggestRequestersTicketsAsync(null, similarEntities.Select(e => e.EntityId), personId, localeId, top, mainPage, cancellationToken);

                    similarItems = EnumerableExtensions.GetSortedSimilarityList(additionalItems, similarEntities);
                }
            }

            // MergeItems combines the similar tickets into the list and reports whether results
            // exceed what is shown, which sets the "top+" count and the trailing row.
            bool moreItemsAvailable = items.MergeItems(top, minimalAdditionalItemCount, similarItems);

            if (items.Count > 0)
            {
                if (!mainPage)
                {
                    result.Add(new SearchGroupNameModel()
                    {
                        RowType = SuggestionRowType.GroupName,
                        Name = Localization.MyRequests,
                        Count = moreItemsAvailable ? $"{top}+" : items.Count.ToString(),
                        Command = "selectTab('ticket')"
                    });
                }

                foreach (var item in items.Take(top + 1))
                {
                    // The icon URL points at the section icon action and includes the icon cache
                    // parameter. Tiles without an icon tile type default to 1.
                    item.Icon.ImgUrl = UrlHelper.DefaultAction("Icon", "Section", new
                    {
                        id = item.Icon.ImgId,
                        cacheParam = CacheParams.SectionIcons.Value,
                    });
                    item.Icon.TileType = item.Icon.TileType ?? 1;
                    item.Type = TileType.Ticket;
                    item.Url = UrlHelper.Action("Index", "Ticket", new { id = item.Id });
                    result.Add(item);
                }
                // The more-results row is added only off the main page and only when more items
                // are available.
                if (!mainPage & moreItemsAvailable)
                {
                    result.Add(new SearchFindNextModel()
                    {
                        RowType = SuggestionRowType.FindNext,
                        Name = Localization.MoreResults,
                        Command = "selectTab('ticket')"
                    });
                }
            }

            return result;
        }
    }
}
