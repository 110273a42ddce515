/*
 * Supplies news tiles for a service section and builds the news rows of a search suggestion list
 * for the current person. Suggestions combine keyword matches from the repository, tenant news
 * when multitenancy is on, and items found by vector similarity when semantic search is usable.
 * MergeItems combines these lists before URLs and tile flags are set. Person, locale and
 * translation settings come from PersonPrincipal and configuration rather than from parameters.
 */
using Mimerex.API.AI.Service.Interfaces;
using Mimerex.API.Common;
using Mimerex.Global;
using Mimerex.Global.Connection;
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Models;
using Mimerex.WebApp.Models.RequesterSearch;
using Mimerex.WebApp.Models.SD.News;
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
    public class NewsService : INewsService
    {
        private readonly IAssistantActivationService assistantActivationService;
        private readonly INewsAIService newsAIService;
        private readonly INewsRepository newsRepository;
        /// <summary>
        /// This API-level news service is distinct from the INewsService this class implements and
        /// is used only to look up a news subject.
        /// </summary>
        private readonly Mimerex.API.SD.Service.Interfaces.INewsService newsService;

        public NewsService(
            IAssistantActivationService assistantActivationService,
            INewsAIService newsAIService,
            INewsRepository newsRepository,
            Mimerex.API.SD.Service.Interfaces.INewsService newsService
        )
        {
            this.assistantActivationService = assistantActivationService;
            this.newsAIService = newsAIService;
            this.newsRepository = newsRepository;
            this.newsService = newsService;
        }

        public async Task<IEnumerable<BaseTileModel>> GetBySectionIdAsync(int sectionId, CancellationToken cancellationToken = default)
        {
            // Results are scoped to the current person and locale. Translation here depends on the
            // database property alone, without the activation check that SuggestNewsAsync applies.
            IEnumerable<BaseTileModel> items = await this.newsRepository.GetBySectionIdAsync(sectionId, PersonPrincipal.CurrentPersonId, PersonPrincipal.CurrentPerson.LocaleId(), DbProperty.AutomaticContentTranslation_Enabled, 31, cancellationToken);

            foreach (BaseTileModel item in items)
            {
                // Section tiles are always shown without icons and tagged as news, whatever the
                // repository set.
                item.HideIcon = true;
                item.Type = TileType.News;
            }

            return items;
        }

        public async Task<IEnumerable<BaseTileModel>> SuggestNewsAsync(string query, int top, int minimalAdditionalItemCount, bool mainPage, CancellationToken cancellationToken = default)
        {
            var localeId = PersonPrincipal.CurrentPerson.LocaleId();
            var personId = PersonPrincipal.CurrentPersonId;
            // Translation counts as active only when the feature is both activated and enabled in
            // the database.
            var isTranslationsActivated = ActivationHelper.IsAutomaticContentTranslationActivated && DbProperty.AutomaticContentTranslation_Enabled;
            var result = new List<BaseTileModel>();
            var items = (await this.newsRepository.SuggestNewsAsync(query, personId, localeId, top + 1, mainPage, isTranslationsActivated, cancellationToken)).ToList();

            var moreResultsAvailable = false;
            if (Multitenant.IsEnabled)
            {
                var tenantNewsItems = await this.newsRepository.SuggestTenantNewsAsync(query, personId, localeId, mainPage, isTranslationsActivated, cancellationToken);

                // Main-page tenant news is ordered by Displayed, then Order, then newest first,
                // while the search page orders it by name. Tenant rows are appended after the
                // regular matches.
                tenantNewsItems = mainPage
                    ? tenantNewsItems.OrderBy(n => n.Displayed).ThenBy(n => n.Order).ThenByDescending(n => n.CreatedDate)
                    : tenantNewsItems.OrderBy(n => n.Name);

                items.AddRange(tenantNewsItems);
            }
            var similarItems = new List<RequesterSearchProviderItemsModel>();

            // Vector search runs only when the query suits semantic search and the assistant
            // allows computing search vectors; otherwise similarItems stays empty.
            if (!query.IsBadForSemanticSearch() && this.assistantActivationService.IsComputionOfSearchingVectorEnabled())
            {
                var similarEntities = await this.newsAIService.GetSimilarNewsAsync(query, personId, top, null, cancellationToken);
                if (similarEntities != null && similarEntities.Any())
                {
                    var similarNews = await this.newsRepository.SuggestNewsByIdsAsync(similarEntities.Select(e => e.EntityId), localeId, isTranslationsActivated, cancellationToken);
                    similarItems = similarNews.GetSortedSimilarityList(similarEntities);
                }
            }

            // MergeItems receives the keyword list, top, minimalAdditionalItemCount and the
            // similarity list, and its result alone decides whether more results are reported.
            moreResultsAvailable = items.MergeItems(top, minimalAdditionalItemCount, similarItems);

            // With no items the result is empty, with no group header and no more-results row.
            if (items.Count > 0)
            {
                if (!mainPage)
                {
                    // Outside the main page a group header precedes the rows. Its count reads
                    // "10+" when top is 10 and more results exist, and otherwise shows the actual
                    // item count.
                    result.Add(new SearchGroupNameModel() { RowType = SuggestionRowType.GroupName, Name = Localization.News, Count = moreResultsAvailable ? $"{top}+" : items.Count.ToString(), Command = $"selectTab('news')" });
                }

                foreach (var item in items.Take(top + 1))
                {
                    // Items with a positive ProviderId link to the provider news page and carry
                    // the provider id as ExternalId. All others link to the local news page.
                    if (item.ProviderId > 0)
                    {
                        item.Url = UrlHelper.Action("Index", "ProviderNews", new { id = item.Id, providerId = item.ProviderId });
                        item.ExternalId = item.ProviderId;
                    }
                    else
                    {
                        item.Url = UrlHelper.Action("ShowNews", "News", new { id = item.Id });
                    }

                    item.HideIcon = mainPage;
                    item.Type = TileType.News;
                    result.Add(item);
                }

                if (!mainPage & moreResultsAvailable)
                {
                    result.Add(new SearchFindNextModel() { RowType = SuggestionRowType.FindNext, Name = Localization.MoreResults, Command = $"selectTab('news')" });
                }
            }

            return result;
        }

        /// <summary>
        /// Always returns a model. Name is filled from the news subject only when an id is given
        /// and the news exists.
        /// </summary>
        public NewsDetailModel GetNewsDetail(int? id, int? providerId = null)
        {
            var newsDetail = new NewsDetailModel(id, providerId);

            if (id.HasValue)
            {
                var news = this.newsService.GetById(id.Value);
                if (news != null)
                {
                    newsDetail.Name = news.Subject;
                }
            }

            return newsDetail;
        }
    }
}
