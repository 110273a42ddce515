/*
 * Serves requester search suggestions as JSON. A valid query is logged first. If the query holds a
 * ticket message tag for a ticket the current person can read, only that ticket is looked up.
 * Otherwise news, knowledge base articles, tickets, services and an asset check run concurrently,
 * all sharing one cancellation token. The results are collected in a RequesterSearchIndexModel,
 * which may also get an assistant entry and assets. The model is then flattened into a list whose
 * first element is the tab tile, followed by the suggestion tiles.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Mvc;
using Mimerex.API.Common;
using Mimerex.API.SD;
using Mimerex.API.Common.Model.Database;
using Mimerex.API.Utils;
using Mimerex.WebApp.Service.SD.Interfaces;
using Mimerex.WebApp.Service.AM.Interfaces;
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Infrastructure.Attributes;
using Mimerex.WebApp.Infrastructure.Middlewares;
using Mimerex.WebApp.Models;
using Mimerex.WebApp.Models.RequesterSearch;
using Mimerex.WebApp.Resources;

namespace Mimerex.WebApp.Controllers.SD;

[AccessAuthorize(RequiredModules = AccessAuthorizeAttribute.ModulesCombination.SD)]
public class RequesterSearchController : Infrastructure.Controller
{
    private readonly ISearchLogService searchLogService;
    private readonly ISectionService sectionService;
    private readonly INewsService newsService;
    private readonly IKnowledgeBaseService knowledgeBaseService;
    private readonly ITicketsService ticketsService;
    private readonly IObjectsService objectsService;

    public RequesterSearchController(
        ISearchLogService searchLogService,
        ISectionService sectionService,
        INewsService newsService,
        IKnowledgeBaseService knowledgeBaseService,
        ITicketsService ticketsService,
        IObjectsService objectsService)
        : base("main", AppIds.SD)
    {
        this.searchLogService = searchLogService;
        this.sectionService = sectionService;
        this.newsService = newsService;
        this.knowledgeBaseService = knowledgeBaseService;
        this.ticketsService = ticketsService;
        this.objectsService = objectsService;
    }

    public async Task<JsonResult> SuggestSearchItems(SuggestQueryModel model, CancellationToken cancellationToken)
    {
        // Linking the two tokens means every service call below stops when either the action's
        // token fires or the client aborts the request.
        var cancellationSource = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken, this.HttpContext.RequestAborted);

        PerformanceHelper.AddPerformanceHeadersForSuggestField(Response, model, [], this, "SuggestSearchItems");

        var resultModel = new RequesterSearchIndexModel();

        // A null model, any type other than "suggestion", or a blank query returns a single
        // NoQuery tile without the tab tile, and nothing is logged.
        if (model == null || model.Type != "suggestion" || string.IsNullOrWhiteSpace(model.Query))
        {
            return Json(new List<BaseTileModel>() { new BaseTileModel() { RowType = SuggestionRowType.NoQuery } });
        }

        // The query is logged before searching, so queries that find nothing are still recorded.
        LogSearch(model.Query);

        var exactTicket = Ticket.GetByMessageTagInText(model.Query);
        // If a tagged ticket exists but the person cannot read it, the query falls through to the
        // full search below instead of failing.
        if (exactTicket != null && PersonPrincipal.CurrentPerson.CanReadTicket(exactTicket.iHdTicketId))
        {
            // Requests just that ticket id, with 1 and 0 as the counts. The other categories stay
            // empty.
            resultModel.Tickets.AddRange(await ticketsService.SuggestRequestersTicketsAsync(null, exactTicket.iHdTicketId, 1, 0, false, cancellationSource.Token));
        }
        else
        {
            string textToSearch = model.Query;
            // The same two counts are passed to every suggest call in this branch.
            int searchCount = 30;
            int minimalAdditionalItemCount = 5;

            var newsTask = ForkHelper.ForkAsync(() => newsService.SuggestNewsAsync(textToSearch, searchCount, minimalAdditionalItemCount, false, cancellationSource.Token));
            var knowledgeTask = ForkHelper.ForkAsync(() => knowledgeBaseService.SuggestArticlesAsync(textToSearch, searchCount, minimalAdditionalItemCount, false, cancellationSource.Token));
            var ticketsTask = ForkHelper.ForkAsync(() => ticketsService.SuggestRequestersTicketsAsync(textToSearch, null, searchCount, minimalAdditionalItemCount, false, cancellationSource.Token));
            var sectionsTask = ForkHelper.ForkAsync(() => sectionService.SuggestServicesForRequesterAsync(textToSearch, searchCount, minimalAdditionalItemCount, false, cancellationSource.Token));
            var hasAssetsTask = ForkHelper.ForkAsync(() => objectsService.HaveAnyEntrustedAssets(cancellationSource.Token));

            // Waiting on all five tasks at once lets them run in parallel. Any failure surfaces
            // here, and the awaits below only read results that are already finished.
            await Task.WhenAll(newsTask, knowledgeTask, ticketsTask, sectionsTask, hasAssetsTask);

            resultModel.News.AddRange(await newsTask);
            resultModel.Knowledge.AddRange(await knowledgeTask);
            resultModel.Tickets.AddRange(await ticketsTask);
            resultModel.Sections.AddRange(await sectionsTask);

            // The assistant group needs both the activation flag and the database setting. It adds
            // a header tile and then one result tile.
            if (ActivationHelper.IsAIAgentActivated && DbProperty.AzureOpenAI_Enabled)
            {
                resultModel.AIBot.Add(new SearchGroupNameModel()
                {
                    RowType = SuggestionRowType.GroupName,
                    Name = Localization.MimerexSmall,
                    Count = "",
                    IconName = "chat_sparkle_20_regular",
                    Command = "selectTab('aibot')"
                });

                if (DbProperty.Assistant_AutomaticSearchResponse_Enabled)
                {
                    resultModel.AIBot.Add(new AIPreviewTileModel()
                    {
                        RowType = SuggestionRowType.Result,
                        Name = model.Query
                    });
                }
                else
                {
                    // The link opens the portal with chatbot=true. The query is cached under
                    // "ChatbotQuery", keyed by the current person id, for one hour.
                    resultModel.AIBot.Add(new AIBotTileModel()
                    {
                        RowType = SuggestionRowType.Result,
                        Url = UrlHelper.Action("Index", "Portal", new { chatbot = true }),
                        HideIcon = true,
                        Name = Localization.AskMimerex + ": \"" + model.Query + "\""
                    });
                    CacheUtil.UpdateOrCreateCachedDictionaryItem<int, string>("ChatbotQuery", PersonPrincipal.CurrentPersonId, model.Query, System.TimeSpan.FromHours(1));
                }
            }

            // Searching assets depends on the check's result, so it runs after the parallel batch
            // rather than inside it.
            if (await hasAssetsTask)
            {
                resultModel.Assets.AddRange(await objectsService.SuggestMyAssetsAsync(textToSearch, searchCount, minimalAdditionalItemCount, false, cancellationSource.Token));
                resultModel.Tabs.HasUserAnyAssets = true;
            }
        }

        // Called only after every list, including assets, has been filled.
        resultModel.CreateTabs(30);

        // The capacity is one more than the suggestion count, so the tab tile always sits at index
        // zero.
        List<BaseTileModel> suggestResult = new List<BaseTileModel>(1 + resultModel.Suggests.Count) { resultModel.Tabs };
        suggestResult.AddRange(resultModel.Suggests);

        return Json(suggestResult);
    }

    /// <summary>
    /// Writes one search log entry with the current person id, the UTC time and the raw query text.
    /// </summary>
    private void LogSearch(string query)
    {
        var searchLog = new SearchLog()
        {
            PersonId = PersonPrincipal.CurrentPersonId,
            TimeStamp = DateTime.UtcNow,
            _Query = query
        };

        searchLogService.Create(searchLog);
    }
}
