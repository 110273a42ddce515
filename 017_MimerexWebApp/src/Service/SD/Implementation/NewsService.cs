/*
 * Builds news tiles and search suggestions for the current person. It combines repository rows
 * with optional tenant news and AI similarity matches, then marks each tile with its type, icon
 * flag and URL. The person's id and locale come from PersonPrincipal rather than from arguments,
 * so results depend on who is signed in. A suggestion list is put together in this order: local
 * matches, then tenant matches, then similar items merged in by MergeItems. Outside the main page
 * it is wrapped in a group header and an optional "more results" row.
 */
using Mimerex.API.AI.Model;
using Mimerex.API.AI.Service;
using Mimerex.API.Common;
using Mimerex.Global;
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Models;
using Mimerex.WebApp.Models.RequesterSearch;
using Mimerex.WebApp.Models.SD.News;
using Mimerex.WebApp.Repository.SD;
using Mimerex.WebApp.Resources;
using System.Linq;

namespace Mimerex.WebApp.Service.SD.Implementation
{
    public class NewsService : INewsService
    {
        private readonly IAssistantActivationService _assistantActivationService;
        private readonly INewsAIService _newsAIService;
        private readonly INewsRepository _newsRepository;
        /// <summary>
        /// API-level news service, separate from the INewsService this class implements; only
        /// GetNewsDetail uses it, to look up a news subject.
        /// </summary>
        private readonly API.SD.Service.INewsService _newsService;

        public NewsService(
            IAssistantActivationService assistantActivationService,
            INewsAIService newsAIService,
            INewsRepository newsRepository,
            API.SD.Service.INewsService newsService)
        {
            _assistantActivationService = assistantActivationService;
            _newsAIService = newsAIService;
            _newsRepository = newsRepository;
            _newsService = newsService;
        }

        public async Task<IEnumerable<BaseTileModel>> GetBySectionIdAsync(int sectionId, CancellationToken cancellationToken = default)
        {
            // Tiles come back already scoped to the current person and locale, with translation
            // controlled by the DbProperty switch alone; the loop below changes them in place and
            // only marks them as news with hidden icons.
            var data = await _newsRepository.GetBySectionIdAsync(sectionId, PersonPrincipal.CurrentPersonId, PersonPrincipal.CurrentPerson.LocaleId(), DbProperty.AutomaticContentTranslation_Enabled, 31, cancellationToken);
            foreach (var item in data)
            {
                item.HideIcon = true;
                item.Type = TileType.News;
            }

            return data;
        }

        public async Task<IEnumerable<BaseTileModel>> SuggestNewsAsync(string query, int top, int minimalAdditionalItemCount, bool mainPage, CancellationToken cancellationToken = default)
        {
            int localeId = PersonPrincipal.CurrentPerson.LocaleId();
            int personId = PersonPrincipal.CurrentPersonId;
            // Translation is requested only when both the ActivationHelper flag and the DbProperty
            // switch are on, unlike GetBySectionIdAsync, which passes the switch by itself.
            bool isTranslationsActivated = ActivationHelper.IsAutomaticContentTranslationActivated && DbProperty.AutomaticContentTranslation_Enabled;
            var result = new List<BaseTileModel>();
            // Asks for top + 1 rows, so with top = 5 up to 6 local rows come back; the result is
            // materialised into a list so that tenant rows can be appended to it.
            var items = (await _newsRepository.SuggestNewsAsync(query, personId, localeId, top + 1, mainPage, isTranslationsActivated, cancellationToken)).ToList();
            bool displayShowMoreButton;

            // Tenant news is appended after the local rows, and the sorting below applies only to
            // that tenant batch.
            if (Global.Connection.Multitenant.IsEnabled)
            {
                var multitenantItems = (await _newsRepository.SuggestTenantNewsAsync(query, personId, localeId, mainPage, isTranslationsActivated, cancellationToken));
                // On the main page tenant items sort by Displayed, then Order, then newest
                // CreatedDate first; on other pages they sort alphabetically by Name.
                if (mainPage)
                {
                    multitenantItems = multitenantItems.OrderBy(n => n.Displayed).ThenBy(n => n.Order).ThenByDescending(n => n.CreatedDate);
                }
                else
                {
                    multitenantItems = multitenantItems.OrderBy(n => n.Name);
                }

                items.AddRange(multitenantItems);
            }

            var similarItems = new List<RequesterSearchProviderItemsModel>();
            // The semantic lookup runs only when the query passes the StringLib check and vector
            // computation is enabled; otherwise similarItems stays empty and only keyword results
            // are merged.
            if (!StringLib.IsBadForSemanticSearch(query)
                && _assistantActivationService.IsComputionOfSearchingVectorEnabled())
            {
                var similarEntities = await _newsAIService.GetSimilarNewsAsync(query, personId, top, cancellationToken: cancellationToken);
                // A null or empty similarity result leaves similarItems empty; matching ids are
                // reloaded as tiles in the current locale and then put into similarity order with
                // sortByRanking false.
                if (similarEntities != null && similarEntities.Any())
                {
                    var similarEntityIds = similarEntities.Select(e => e.EntityId);
                    var similarItemsAll = await _newsRepository.SuggestNewsByIdsAsync(similarEntityIds, localeId, isTranslationsActivated, cancellationToken);

                    similarItems = similarItemsAll.GetSortedSimilarityList(similarEntities, sortByRanking: false);
                }
            }

            // MergeItems combines similarItems with items using top and
            // minimalAdditionalItemCount; its boolean result drives both the "+" count label and
            // the "more results" row.
            displayShowMoreButton = items.MergeItems(top, minimalAdditionalItemCount, similarItems);

            if (items.Count > 0)
            {
                // The group header appears only outside the main page. With top = 5 its count
                // reads "5+" when more results are flagged, otherwise the actual item count, such
                // as "3".
                if (!mainPage)
                {
                    result.Add(new SearchGroupNameModel
                    {
                        RowType = SuggestionRowType.GroupName,
                        Name = Localization.News,
                        Count = displayShowMoreButton ? $"{top}+" : items.Count.ToString(),
                        Command = "selectTab('news')"
                    });
                }

                // Emits at most top + 1 tiles, for example 6 when top is 5.
                foreach (var item in items.Take(top + 1))
                {
                    // A positive ProviderId routes the tile to the provider news page and copies
                    // the provider id into ExternalId; every other tile links to the local
                    // ShowNews action.
                    if (item.ProviderId > 0)
                    {
                        item.Url = UrlHelper.Action("Index", "ProviderNews", new { id = item.Id, providerId = item.ProviderId });
                        item.ExternalId = item.ProviderId;
                    }
                    else
                    {
                        item.Url = UrlHelper.Action("ShowNews", "News", new { id = item.Id });
                    }
                    // Main-page tiles hide their icon; search-list tiles keep it.
                    item.HideIcon = mainPage;
                    item.Type = TileType.News;

                    result.Add(item);
                }

                if (!mainPage && displayShowMoreButton)
                {
                    result.Add(new SearchFindNextModel()
                    {
                        RowType = SuggestionRowType.FindNext,
                        Name = Localization.MoreResults,
                        Command = "selectTab('news')"
                    });
                }
            }

            // When items is empty the result is an empty list, with no header and no "more
            // results" row.
            return result;
        }

        public NewsDetailModel GetNewsDetail(int? id, int? providerId = null)
        {
            // The model always carries the requested ids. Name is filled only when an id is given
            // and the API service returns a news item; otherwise it stays as the constructor left
            // it.
            var model = new NewsDetailModel(id, providerId);
            
            if(id.HasValue)
            {
                var news = _newsService.GetById(id.Value);
                if (news != null)
                {
                    model.Name = news.Subject;
                }
            }

            return model;
        }
    }
}
